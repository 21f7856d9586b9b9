using NAudio.Wave;

namespace BackingTrackWorkstation
{

    public enum AUDIODATA_TYPE
    {
        /// <summary>
        /// None is 0, the default for an unset value.
        /// </summary>
        None,
        WAV,
        MP3
    }

    public enum dorrivioMouseMode
    {
        None,
        MouseMove,
        MouseDown,
        MouseDrag,
        MouseUp
    }

    public enum dorrivioUndoMode
    {
        /// <summary>
        /// None is 0, the default meaning no undo step.
        /// </summary>
        None,
        Tempo,
        SongName,
        AudioFile,
        TextFileTitle,
        TextKeyFrame,
        DMXKeyFrame,
        Setlist,
        DMXVenueSettings,
        DMXScene,
        DMXSeq,
        DMXDefaultScene
    }
}
