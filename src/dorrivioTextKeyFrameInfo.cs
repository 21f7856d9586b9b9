/*
 * Holds one text keyframe's start time, line number and text as strings, with its highlight flag.
 */
namespace BackingTrackWorkstation
{
	public class dorrivioTextKeyFrameInfo
	{
		public string	StartTime { get; set; }
		public string	LineNumber { get; set; }
		public string	TextLine { get; set; }
		public bool		IsTextLineHighlightOn { get; set; }

		public dorrivioTextKeyFrameInfo()
		{ }
	}
}
