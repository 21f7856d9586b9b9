using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

using NAudio.Wave;


namespace BackingTrackWorkstation
{
    /// <summary>
    /// dorrivioWinEditMain class
    /// </summary>
    public partial class dorrivioWinEditMain : Window
    {
        #region Audio Playback Variables

        private Mp3FileReader mp3Reader;   // for reading MP3
        private WaveFileReader wavReader; // for reading WAV
        private WaveChannel32 waveChannel; //creates waveChannel object for mute function
        /// <summary>
        /// Must stay a WaveOut instance. The property will not accept another output type.
        /// </summary>
        private WaveOut waveOut;          // Required to be a WaveOut object only.  You cannot set the property to another type

        AUDIODATA_TYPE audioDataType;

        DispatcherTimer timer1;   // Use the .NET Framework 4.0 System.Windows.Threading.DispatcherTimer You can't add a .NET Forms Timer!

        bool playbackReady;        // true if playable data is preset.
        bool isScrubbing;        // Set true when the sldAudioTimer slider is being scrubbed

        #endregion
        #region Waveform Variables

        bool waveformIsReady = false;
        DispatcherTimer timerWaveFormLoad;
        double waveformLoadProgress = 0.0;

        BitmapSource bmpWaveform;
        dorrivioImageWPF dorrivioImageWaveform;

        double audioWaveformXScale = 0.5;

        // Define Audio Cursor fields

        double audioCursorPosition = 0.0;
        /// <summary>
        /// Scales the playback position to the waveform's pixel width when the audio cursor is
        /// placed.
        /// </summary>
        double audioPlaybackPositionFactor;

        double lastCursorPixelPosition = 0.0;

        DispatcherTimer muteFadeOutTimer1;   // Use the .NET Framework 4.0 System.Windows.Threading.DispatcherTimer You can't add a .NET Forms Timer!
        DispatcherTimer muteFadeInTimer1;  // Timer is used only for controlling mute fade in.

        Line audioCursor;  // use from the Shapes library (must be added manually)

        dorrivioMouseMode mouseMode;
        dorrivioMouseMode cursorMouseMode;
        double iLastMouseX;
        double iLastMouseY;

        bool bMouseUpdating;   // set true in the mouseDown and mouseMove events, set false in mouseUp.

        DateTime lastAudioTimeTick;
        TimeSpan lastAudioTimeSpan;
        #endregion

        public dorrivioBTWAppConfig AppConfig;

        dorrivioWinEditRTFPopOut dorrivioWinEditRTFPopOut1;

        dorrivioBTWSong dorrivioSong1;
        dorrivioBTWSong songUndo;
        dorrivioUndoMode undoMode;
        bool isSaveNeeded;  // Indicates if a song has been changed and BTW save is needed



        dorrivioColorPicker dorrivioColorPicker1;

        #region Editor RTF variables

        bool isRTFSaveNeeded;   // will be set in rtfBox1_TextChanged.

        bool isRTFAutoScrolling;   // flag to keep RTFtextbox from scrolling when text is typed.
        /// <summary>
        /// Static, so the flag is shared by every instance of this window rather than kept per
        /// window.
        /// </summary>
        static bool isRTFUpdating = false;
        double rtfScrollAhead;  // Used in auto scrolling text to bring the text in from the bottom.

        Line RTFTimeScaleLine = new Line();
        Line RTFCurrentLineTop = new Line();
        Line RTFCurrentLineBottom = new Line();
        #endregion

        #region Editor Text KeyFrame variables
        dorrivioTextKeyFrameInfo[] TextKeyFrameInfoList;
        bool isTextKeyFrameListUpdating;


        /// <summary>
        /// Starts as an empty array rather than null, so code that walks the selection can treat
        /// "nothing selected" without a null check.
        /// </summary>
        int[] SelectedTextKeyFrameIndex = new int[0];
        dorrivioMouseMode TextKeyFrameMouseMode;
        #endregion

        #region Editor Setlist variables
        dorrivioSetlist dorrivioSetlist1 = new dorrivioSetlist();

        dorrivioSetlist setlistUndo;
        bool isSetlistSaveNeeded;  // Indicates if setlist has been changed and BTW save is needed

        bool isSetlistDatagridUpdating = false;



        int[] SelectedSetlistSongIndex = new int[0];
        dorrivioSetlistSongInfo[] SetlistSongInfoList = new dorrivioSetlistSongInfo[0];
        DispatcherTimer timerPackageSetlist;
        #endregion

        #region Editor DMX variables

        dorrivioDMX dorrivioDMX1;

        // DMX Scene variables
        dorrivioDMXScene dorrivioDMXScene1;
        bool isDMXSceneSaveNeeded;

        ObservableCollection<dorrivioDMXDeviceChannelInfo> DMXChannelList = new ObservableCollection<dorrivioDMXDeviceChannelInfo>();
        dorrivioDMXDeviceInfo[] DMXDeviceList;
        bool bUpdatingDMXDeviceList;
        bool bUpdatingDMXChannelList;

        DispatcherTimer timerBlackoutFlash;
        System.Windows.Media.Brush brshDMXBlackoutDefaultBrush;  // temporarily store the default color of the label while flashing.

        // DMX Sequence Variables
        public dorrivioDMXSequence dorrivioDMXSeq1;
        bool isDMXSeqSaveNeeded;
        public dorrivioDMXScene dorrivioDMXSeqScene1;
        bool bUpdatingDMXSceneList;
        bool bUpdatingDMXSceneInfoList;


        dorrivioDMXSceneInfo[] DMXSceneList;
        dorrivioDMXSceneInfoList[] DMXSceneInfoList;

        TimeSpan seqCurrentTime;    // The current position in the seq timing.
        Stopwatch seqStopwatch = new Stopwatch();    // Used for timing the sequence and playback.
        bool bSeqRunning;
        DispatcherTimer seqTimer;   // checks the signal speed and calls sendDMXPacketNow during playback
        string lastSeqSceneFolder = "";  // used by the seq dataGrid to remember the last loaded folder.

        bool bLoading;     // indicates that data is being retrieved from a file

        dorrivioDMXKeyFrameInfo[] DMXKeyFrameInfoList;  // Copy of dorrivioDMXKeyFrame structure for the datagrid display
        bool isDMXKeyFrameListUpdating; // True if the DMX KeyFrame List is being updated

        /// <summary>
        /// An empty buffer means nothing has been copied yet, so a paste adds no keyframes.
        /// </summary>
        dorrivioDMXKeyFrame[] copiedDMXKeyFrame = new dorrivioDMXKeyFrame[0];  // copy buffer for the Keyframe Copy and Paste buttons

        #region DMX Undo Variables

        int[] SelectedDMXKeyFrameIndex = new int[0];

        dorrivioDMXKeyFrame dorrivioDMXKeyframe1;

        dorrivioVenueDMXSettings dorrivioVenueDMXSettingsUndo;
        dorrivioDMXScene dorrivioDMXSceneUndo;
        dorrivioDMXSequence dorrivioDMXseqUndo;
        dorrivioDMXScene dorrivioDMXDefaultSceneUndo;

        dorrivioMouseMode DMXKeyFrameMouseMode;

        #endregion
        #endregion

        #region Gamepad Variables
        DispatcherTimer gamepadTimer;
        /// <summary>
        /// After one button event is handled, further gamepad button events are ignored until the
        /// call-up timeout re-enables them. This stops a single press from firing repeatedly.
        /// </summary>
        bool bGamepadButtonsEnabled = true;  // Disables gamepad button events after one occurrence until they are re-enabled after the gamepad call-up timeout.
        DateTime LastButtonPressTime = DateTime.Now;

        bool bPanicMuteOn;
        #endregion

        #region Constructor

        /// <summary>
        /// dorrivioWinEditMain Constructor
        /// </summary>
        public dorrivioWinEditMain()
        {
            InitializeComponent();

            dorrivioSong1 = new dorrivioBTWSong();
            songUndo = new dorrivioBTWSong();

            // NAudio Output Object creation and config
            waveOut = new WaveOut();
            // Subscribed here and again where NewBTWSong replaces the WaveOut, so the handler runs
            // for every stop, whether playback ends or is stopped.
            waveOut.PlaybackStopped += PlaybackStopped;

            GetDeviceList(cmbAudioDevice);

            #region Create required Audio Timers - one for the main Audio, one for muting
            timer1 = new DispatcherTimer();
            // 0.03 s gives about 33 ticks per second, enough for the cursor and position display
            // to move smoothly during playback.
            timer1.Interval = TimeSpan.FromSeconds(0.03);   // make it fast enough to smoothly animate
            timer1.Tick += timer1_Tick;   // Updates for audio position and checks for mute button left and right pedal status

            timerWaveFormLoad = new DispatcherTimer();   // Timer will update the dataGrid and Waveform load dialog box progress
            // 0.1 s gives 10 progress updates per second, often enough for the load dialog without
            // adding much UI work.
            timerWaveFormLoad.Interval = TimeSpan.FromSeconds(0.1);  // make it fast enough to smoothly animate.
            timerWaveFormLoad.Tick += timerWaveFormLoad_Tick;  // waveform progress update (10x per second)

            muteFadeOutTimer1 = new DispatcherTimer();   // Use the .NET Framework 4.0 System.Windows.Threading.DispatcherTimer You can't add a .NET Forms Timer!
            muteFadeOutTimer1.Interval = TimeSpan.FromSeconds(0.03);   // make it fast enough to smoothly animate
            muteFadeOutTimer1.Tick += muteFadeOutTimer1_Tick;

            muteFadeInTimer1 = new DispatcherTimer();   // Use the .NET Framework 4.0 System.Windows.Threading.DispatcherTimer You can't add a .NET Forms Timer!
            muteFadeInTimer1.Interval = TimeSpan.FromSeconds(0.03);   // make it fast enough to smoothly animate
            muteFadeInTimer1.Tick += muteFadeInTimer1_Tick;

            #endregion creation and config of audio timers

            timerPackageSetlist = new DispatcherTimer();   // Timer will update the label and ProgressBar of the package process status.
            timerPackageSetlist.Interval = TimeSpan.FromSeconds(0.1);  // make it fast enough to smoothly animate.
            timerPackageSetlist.Tick += timerPackageSetlist_Tick;

            #region fields needed for the audio cursor and zooming functions

            mouseMode = dorrivioMouseMode.None;  // Default, No mode specified
            cursorMouseMode = dorrivioMouseMode.None;
            iLastMouseX = 0;
            iLastMouseY = 0;

            // audioCursorPosition is set in the timer_tick event.
            #endregion fields needed for the audio cursor and zooming functions

            AppConfig = new dorrivioBTWAppConfig();

            // The pop-out receives the same dorrivioSong1 instance the editor edits, so wherever
            // dorrivioSong1 is replaced with a new object the pop-out must be handed it too.
            dorrivioWinEditRTFPopOut1 = new dorrivioWinEditRTFPopOut(AppConfig, dorrivioSong1);


            dorrivioDMX1 = new dorrivioDMX();

            // AppConfig must be constructed before any DMX scene, because every scene and the
            // venue settings are built from AppConfig.DMX.
            dorrivioDMXScene1 = new dorrivioDMXScene(AppConfig.DMX);   // Used as the current DMX Scene

            dorrivioDMXSeq1 = new dorrivioDMXSequence();   // Used to store DMX Sequence
            dorrivioDMXSeqScene1 = new dorrivioDMXScene(AppConfig.DMX);   // Used as the current DMX Scene above for temp use with sequence

            bUpdatingDMXSceneList = false;
            bUpdatingDMXSceneInfoList = false;

            // Update the Font and Size ComboBoxes in the RTF Menu
            dorrivioWinEditRTFPopOut.initFontComboBox(cmbRtfFont, rtfBox1);
            dorrivioWinEditRTFPopOut.initFontSizeComboBox(cmbRtfFontSize);
            initRtfBox();      // Loads in the buttons and default text for the rEdit control on the Text update form.

            // applyAppConfig runs after the font, size and RTF controls exist, so settings it
            // applies to them have targets to land on.
            applyAppConfig();
            ReloadSetlist_All();

            timerBlackoutFlash = new DispatcherTimer();   // causes the blackout "OFF" button to flash - visual indicator to turn on DMX
            timerBlackoutFlash.Tick += flashChkBlackout;
            // 0.5 s per tick gives one full on/off flash cycle per second.
            timerBlackoutFlash.Interval = TimeSpan.FromSeconds(.5);
            // Captured before setChkDMXBlackout and before any flash tick, so the flashing label
            // can be returned to its original foreground.
            brshDMXBlackoutDefaultBrush = chkDMXBlackout.Foreground;
            setChkDMXBlackout();


            seqTimer = new DispatcherTimer();
            // The sequence timer ticks once per DMX packet: a signal speed of 40 gives an interval
            // of 1/40 = 0.025 s. A signal speed of zero would make the division infinite, so
            // GetSignalSpeed must return a positive value here.
            seqTimer.Interval = seqTimer.Interval = TimeSpan.FromSeconds(1.0 / dorrivioDMX1.GetSignalSpeed());  // make it fast enough to smoothly animate.
            seqTimer.Tick += seqTimer_Tick;  // seq Ticks along as the sequence occurs.
            bSeqRunning = false;

            // Scratch keyframe used only for comparison, to detect whether the edited values
            // differ from the stored ones.
            dorrivioDMXKeyframe1 = new dorrivioDMXKeyFrame();      // This is a temporary dorrivioDMXKeyframe object to test if the values have changed.

            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);   // Used in undo for Edit DMX Setup DataGrid
            dorrivioDMXSceneUndo = new dorrivioDMXScene(AppConfig.DMX);   // Used as the current DMX Scene above for temp use with sequence
            dorrivioDMXseqUndo = new dorrivioDMXSequence();   // Used to store DMX Sequence
            dorrivioDMXDefaultSceneUndo = new dorrivioDMXScene(AppConfig.DMX);

        }
        #endregion Constructor

        //------------------------------------------------
        //  Events functions section
        //------------------------------------------------

        // General Functions

        private void updateSongInfo_All()
        {
            // Loads the data from dorrivioSong1 object. Typically don't call this when textboxes are changed may be for loading in from other sources
            // the control values are set from this class.
            // this is also the source of information that waveform settings on the form are related to (font size, paragraph space etc.
            txtSongName.IsEnabled = false;  // set false so TextChanged won't be false triggered.
            // Each control is disabled while its text is assigned, so its TextChanged handler does
            // not treat the load as a user edit and flag a save. The same pattern follows for the
            // other fields.
            txtSongName.Text = dorrivioSong1.SongName;
            txtSongName.IsEnabled = true;

            txtAudioFile.IsEnabled = false;  // set false so TextChanged won't be false triggered.
            txtAudioFile.Text = dorrivioSong1.AudioFileTitle;
            txtAudioFile.IsEnabled = true;


            txtTempo.IsEnabled = false;  // set false so TextChanged won't be false triggered.
            txtTempo.Text = dorrivioSong1.Tempo.ToString("0.00");
            txtTempo.IsEnabled = true;

            cmdUpTempo.IsEnabled = true;
            cmdDownTempo.IsEnabled = true;

            txtTextName.IsEnabled = false;  // set false so TextChanged won't be false triggered.
            txtTextName.Text = dorrivioSong1.TextFileTitle;
            txtTextName.IsEnabled = true;

            // Applying the color also sets its alpha to the high value of 99, so the color read
            // back can differ from the stored one in alpha.
            SetRTFBackgroundColor(dorrivioSong1.TextBackgroundColor);   // triggers the color change on the rEdit control and "sets" the value to the high(99) Alpha

        }

        //------------------Menu Functions   
        #region mnuFile_Click events

        private void mnuSaveSongAs_Click(object sender, RoutedEventArgs e)
        {
            // The name typed in the box may not have been committed yet, so it is applied before
            // saving under a new name.
            if (txtSongName.Text != dorrivioSong1.SongName)  // reset song name to name in field.
            {
                SetSongName(txtSongName.Text);
            }

            // Unsaved text must be handled first. Until the text file is saved, the song cannot
            // change its path.
            if (isRTFSaveNeeded)  // See if the Text File needs saving.  If text isn't saved the whole Song can't change it's path.
            {
                if (System.Windows.MessageBox.Show("Changes have been made to the text. Do you want to save the Text File?", "Save Text Changes?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The success message appears only when SaveRTF returns true. If the user says
                    // no or the save fails, the song save still goes ahead.
                    if (SaveRTF())
                    {
                        System.Windows.MessageBox.Show(dorrivioSong1.TextFileTitle + " saved successfully.", "Text File Saved...");
                    }
                }
            }

            // Runs whatever the text prompt's outcome was, including when the text stayed unsaved.
            saveBTWSongAs();

        }




        #endregion fileMenu events
    }
}
