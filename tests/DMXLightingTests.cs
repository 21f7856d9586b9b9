using System;
using System.Threading;
using Xunit;

namespace BackingTrackWorkstation.Tests
{
    /// <summary>
    /// The lighting rules: note lengths, a sequence's frame at a time, and a scene sent to the
    /// interface. dorrivioDMX keeps its frame in static fields, so these run in one class.
    /// </summary>
    public class DMXLightingTests
    {
        /// <summary>
        /// Places devices back to back. For makeVenue(2, 4) the first device takes channels 1–2 and
        /// the second starts at 1 + 2 = 3 and takes channels 3–6. Every device is marked RGB, so a
        /// test that needs a non-colour device clears the flag afterwards.
        /// </summary>
        private static dorrivioVenueDMXSettings makeVenue(params int[] iChannelsPerDevice)
        {
            dorrivioVenueDMXSettings venue = new dorrivioVenueDMXSettings();
            int iStart = 1;
            foreach (int iNum in iChannelsPerDevice)
            {
                dorrivioDMXdevice device = new dorrivioDMXdevice();
                device.SetNumChannels(iNum);
                device.iStartChannel = iStart;
                device.bRGB = true;
                iStart += iNum;
                venue.AddDMXDevice(device);
            }
            return venue;
        }

        /// <summary>
        /// Fills the first preset only, so tests with two devices set Preset[1] themselves.
        /// </summary>
        private static dorrivioDMXScene makeScene(dorrivioVenueDMXSettings venue, byte bValue)
        {
            dorrivioDMXScene scene = new dorrivioDMXScene(venue);
            scene.Preset[0].SetAllChannels(bValue);
            return scene;
        }

        [Fact]
        public void GetBeatSeconds_ScalesTheWholeNoteByTheNoteAndDot()
        {
            // At 120 a whole note lasts 2 s, and the default length gives a quarter of it, 0.5 s.
            // A dotted eighth is 2 / 8 × 1.5 = 0.375 s, and a quad whole note is 4 × 2 = 8 s. The
            // last line halves the tempo, so the whole note is 4 s and the half note 2 s.
            Assert.Equal(0.5, new dorrivioDMXSceneLength().GetBeatSeconds(120));
            Assert.Equal(0.375, new dorrivioDMXSceneLength(dorrivioDMXSceneLength.DMX_SCENE_LENGTH_BEAT.DOTTED_EIGHTH_NOTE).GetBeatSeconds(120));
            Assert.Equal(8.0, new dorrivioDMXSceneLength(dorrivioDMXSceneLength.DMX_SCENE_LENGTH_BEAT.QUAD_WHOLE_NOTE).GetBeatSeconds(120));
            Assert.Equal(4.0, new dorrivioDMXSceneLength(dorrivioDMXSceneLength.DMX_SCENE_LENGTH_BEAT.DOUBLE_WHOLE_NOTE).GetBeatSeconds(120));
            Assert.Equal(2.0, new dorrivioDMXSceneLength(dorrivioDMXSceneLength.DMX_SCENE_LENGTH_BEAT.HALF_NOTE).GetBeatSeconds(60));
        }

        [Fact]
        public void GetFrame_CutRepeatsAndHoldsWithoutRepeat()
        {
            dorrivioVenueDMXSettings venue = makeVenue(3);
            dorrivioDMXSequence seq = new dorrivioDMXSequence();
            seq.StartTime = TimeSpan.FromSeconds(1);
            dorrivioDMXScene scene0 = makeScene(venue, 0);
            dorrivioDMXScene scene1 = makeScene(venue, 100);
            seq.AddDMXScene(scene0, -1);
            seq.AddDMXScene(scene1, -1);

            // The sequence starts at 1 s, so an earlier time still yields scene 0. Each
            // quarter-note scene lasts 0.5 s at 120. At 1.6 s, 0.6 s in, scene 1 is playing and
            // comes back as the very same object. At 2.1 s, 1.1 s in, time has wrapped past the 1
            // s cycle to the first scene.
            Assert.Equal(0, seq.GetFrame(TimeSpan.FromSeconds(0.5), 120, venue).Preset[0].DMXValue[0]);
            Assert.Same(scene1, seq.GetFrame(TimeSpan.FromSeconds(1.6), 120, venue));
            Assert.Same(seq.SceneList[0], seq.GetFrame(TimeSpan.FromSeconds(2.1), 120, venue));

            // Without repeat, 8 s into a 1 s sequence holds the last scene, and a sequence with no
            // scenes yields null.
            seq.bRepeat = false;
            Assert.Same(scene1, seq.GetFrame(TimeSpan.FromSeconds(9), 120, venue));
            Assert.Null(new dorrivioDMXSequence().GetFrame(TimeSpan.Zero, 120, venue));
        }

        [Fact]
        public void GetFrame_FadeBlendsToTheNextSceneAndPulsesRampColourOnly()
        {
            dorrivioVenueDMXSettings venue = makeVenue(4);
            dorrivioDMXSequence seq = new dorrivioDMXSequence();
            seq.Transition = dorrivioDMXSequence.DMX_TRANSITION.FADE;
            seq.AddDMXScene(makeScene(venue, 255), -1);
            seq.AddDMXScene(makeScene(venue, 0), -1);

            // Half way through scene 0 (quarter = 0.5 s at 120): 255 -> 127 by truncation.
            Assert.Equal(127, seq.GetFrame(TimeSpan.FromSeconds(0.25), 120, venue).Preset[0].DMXValue[0]);
            // Repeating: the last scene fades back to the first.
            Assert.Equal(127, seq.GetFrame(TimeSpan.FromSeconds(0.75), 120, venue).Preset[0].DMXValue[0]);
            // Not repeating: the last scene holds.
            seq.bRepeat = false;
            Assert.Equal(0, seq.GetFrame(TimeSpan.FromSeconds(5), 120, venue).Preset[0].DMXValue[0]);

            // Scene 1 now holds 200, and 0.625 s is 0.125 s into scene 1, a quarter of its 0.5 s.
            // Only the first three channels pulse: down gives 200 × (1 − 0.25) = 150 and up gives
            // 200 × 0.25 = 50. The fourth channel stays at 200.
            seq.SceneList[1].Preset[0].SetAllChannels(200);
            seq.bRepeat = true;
            seq.Transition = dorrivioDMXSequence.DMX_TRANSITION.PULSE_DOWN;
            dorrivioDMXScene down = seq.GetFrame(TimeSpan.FromSeconds(0.625), 120, venue);
            Assert.Equal(new byte[] { 150, 150, 150, 200 }, down.Preset[0].DMXValue);
            seq.Transition = dorrivioDMXSequence.DMX_TRANSITION.PULSE_UP;
            dorrivioDMXScene up = seq.GetFrame(TimeSpan.FromSeconds(0.625), 120, venue);
            Assert.Equal(new byte[] { 50, 50, 50, 200 }, up.Preset[0].DMXValue);
        }

        [Fact]
        public void ShowScene_SendsEachDeviceAtItsStartChannelWithBrightnessOnColour()
        {
            // Device 0 (channels 1–2, RGB) gets 200 and device 1 (channels 3–6, not RGB) gets 80.
            // Brightness 0.5 scales only the RGB device, so the frame reads 100, 100 and then 80
            // four times. Channel 7, which no device owns, stays 0.
            dorrivioVenueDMXSettings venue = makeVenue(2, 4);
            venue.DMXDevice[1].bRGB = false;
            venue.DMXBrightness = 0.5;
            dorrivioDMXScene scene = makeScene(venue, 200);
            scene.Preset[1].SetAllChannels(80);

            dorrivioDMX dmx = new dorrivioDMX();
            dorrivioDMX.ftdiDeviceCount = 1;
            dmx.SetDMXType(dorrivioDMX.DMX_TYPE.OPEN_DMX);
            dorrivioDMX.Ftdi1.LastWritten = new byte[0];
            Assert.True(dmx.StartDMX(0));
            scene.ShowScene(dmx, venue);

            byte[] frame = new byte[0];
            // Frames are written asynchronously after StartDMX. The loop polls every 20 ms, for
            // about 2 s at most, until a full 513-byte frame (index 0 plus 512 channels) carries
            // the 80 at channel 3.
            for (int i = 0; i < 100 && (frame.Length != 513 || frame[3] != 80); i++)
            {
                Thread.Sleep(20);
                frame = dorrivioDMX.Ftdi1.LastWritten;
            }
            // Output is stopped before the asserts, so it stops even when one of them fails.
            dmx.StopDMX();
            Assert.Equal(513, frame.Length);
            Assert.Equal(new byte[] { 100, 100, 80, 80, 80, 80, 0 }, frame[1..8]);
        }

        [Fact]
        public void ShowScene_SendsOnlyDevicesAndChannelsTheVenueHas()
        {
            // The scene is built for two devices of 4 and 2 channels but shown on a venue with one
            // 2-channel device. Only channels 1–2 get 9, and channels 3–6 keep the 0 left by the
            // clear. The static buffer is read directly, without starting an interface.
            dorrivioDMXScene scene = new dorrivioDMXScene(makeVenue(4, 2));
            scene.Preset[0].SetAllChannels(9);
            scene.Preset[1].SetAllChannels(9);
            Array.Clear(dorrivioDMX.buffer);

            scene.ShowScene(new dorrivioDMX(), makeVenue(2));

            Assert.Equal(new byte[] { 9, 9, 0, 0, 0, 0 }, dorrivioDMX.buffer[1..7]);
        }

        [Fact]
        public void VenueForAControllerNotFound_KeepsTheDefaultNameAndSignalSpeed()
        {
            // The count is static, so it is set to zero here rather than left from an earlier
            // test.
            dorrivioDMX.ftdiDeviceCount = 0;

            dorrivioVenueDMXSettings venue = new dorrivioVenueDMXSettings(new dorrivioDMX(), 0);

            Assert.Equal("None", venue.sControllerName);
            Assert.Equal("DMX_Venue_Settings", venue.sDMXVenueName);
            Assert.Equal(20, venue.iSignalSpeed);
        }

        [Fact]
        public void DMXKeyFrameCopy_HasItsOwnSequence()
        {
            // Changing the copy's repeat flag and transition must leave the original's sequence at
            // its defaults, repeat on and CUT, so each copied key frame needs a sequence of its
            // own.
            dorrivioDMXKeyFrameList list = new dorrivioDMXKeyFrameList();
            list.AddKeyFrame(new dorrivioDMXKeyFrame(TimeSpan.FromSeconds(2)));

            dorrivioDMXKeyFrameList copy = new dorrivioDMXKeyFrameList(list);
            copy.KeyFrames[0].DMXSequence.bRepeat = false;
            copy.KeyFrames[0].DMXSequence.Transition = dorrivioDMXSequence.DMX_TRANSITION.PULSE_UP;

            Assert.True(list.KeyFrames[0].DMXSequence.bRepeat);
            Assert.Equal(dorrivioDMXSequence.DMX_TRANSITION.CUT, list.KeyFrames[0].DMXSequence.Transition);
        }
    }
}
