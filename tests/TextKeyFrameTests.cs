/*
 * Checks frame lookup and line interpolation in a lyric key-frame list whose frames are added out
 * of time order.
 */
using System;
using Xunit;

namespace BackingTrackWorkstation.Tests
{
    /// <summary>
    /// The lyric line shown at a playback time.
    /// </summary>
    public class TextKeyFrameTests
    {
        [Fact]
        public void GetLineNumber_FindsTheFrameAndInterpolatesTheLine()
        {
            dorrivioTextKeyFrameList list = new dorrivioTextKeyFrameList();
            list.AddKeyFrame(new dorrivioTextKeyFrame(TimeSpan.FromSeconds(20), 8, false, "", true));
            list.AddKeyFrame(new dorrivioTextKeyFrame(TimeSpan.FromSeconds(10), 4, false, "", true));

            Assert.Equal(0, list.GetKeyFrameIndex(TimeSpan.FromSeconds(5)));
            Assert.Equal(1, list.GetKeyFrameIndex(TimeSpan.FromSeconds(10)));
            Assert.Equal(2, list.GetKeyFrameIndex(TimeSpan.FromSeconds(30)));
            Assert.Equal(6, list.GetLineNumber(TimeSpan.FromSeconds(15)));
            Assert.Equal(8, list.GetLineNumber(TimeSpan.FromSeconds(30)));

            list.AddKeyFrame(new dorrivioTextKeyFrame(TimeSpan.FromSeconds(20), 9, false, "", true));
            Assert.Equal(9, list.GetLineNumber(TimeSpan.FromSeconds(20)));
        }
    }
}
