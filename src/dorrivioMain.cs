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

    /// <summary>
    /// The panic mute fade that the editor's and the performance window's fade timers step every
    /// 30 ms. Both sides fade the output volume to silence and back to AppConfig.AudioVolume; one
    /// side alone is faded by panning the channel away from it (WaveChannel32 silences the left
    /// side at Pan 1).
    /// </summary>
    public static class dorrivioPanicMute
    {
        // Returns true when the fade is complete.
        public static bool StepFade(WaveOut waveOut, WaveChannel32 waveChannel, dorrivioBTWAppConfig AppConfig, bool bFadeOut)
        {
            if (AppConfig.bMuteLeftOnPanic && AppConfig.bMuteRightOnPanic)
            {
                float fTarget = bFadeOut ? 0.0f : AppConfig.AudioVolume;
                float fVolume = stepToward(waveOut.Volume, fTarget);
                waveOut.Volume = fVolume;
                return fVolume == fTarget;
            }

            if (waveChannel == null || !(AppConfig.bMuteLeftOnPanic || AppConfig.bMuteRightOnPanic))
            {
                return true;
            }

            float fPanTarget = 0.0f;
            if (bFadeOut)
            {
                fPanTarget = AppConfig.bMuteLeftOnPanic ? 1.0f : -1.0f;
            }
            float fPan = stepToward(waveChannel.Pan, fPanTarget);
            waveChannel.Pan = fPan;
            return fPan == fPanTarget;
        }

        // One fade step from fValue toward fTarget, landing on the target when it is within a step.
        private static float stepToward(float fValue, float fTarget)
        {
            const float fStep = 0.05f;
            return (System.Math.Abs(fTarget - fValue) <= fStep) ? fTarget : fValue + System.Math.Sign(fTarget - fValue) * fStep;
        }
    }
}
