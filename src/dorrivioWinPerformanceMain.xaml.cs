using NAudio.Wave;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using static BackingTrackWorkstation.dorrivioWinEditMain;

// NOTES
// =====
// Main Setlist
// ------------
// For whatever reason, the SelectedIndex property didn't work for the main Setlist datagrid.  So I had to
// create the 'SelectedSetlistSongIndex[]' array to store the indexes of the selected rows in the datagrid
// (via the dtgSetlist_PreviewMouseLeftButtonDown() event).  Because the Datagrid is set to readonly, the
// user cannot click on individual rows, and cannot do ctrl-click, so every time the Setlist Selected Song
// changes, the 'SelectedSetlistSongIndex[]' array is reset to an empty array.
//
// Also, because the 'SelectedSetlistSongIndex' array gets cleared during refresh, the 'SetlistSongInfoList'
// array (of 'dorrivioSetlistInfo* objects) is used to hold the (new) song name and current LEN and POS-
// information for the songs that are currently selected.
//
// Cannot drag/drop a selected row to the trash icon to delete it.  Had to create explicit Delete button instead.
//
// I've tried Binding the 'Selected' property to a 'SelectedSetlistSongIndex' property but that does not work
//
// Any functionality in the various 'mnuSetlist_*' event handlers are the ones that should automatically
// trigger a Save Setlist (e.g. Remove, Replace, Move, Selection-Reordering, etc.), even if the context menu cannot
// be shown due to a tab-change.  In those instances, there needs to be a flag that the tabbed-window is not the
// current/open window - so the Save should be triggered when the tabbed window is visible again.
//
// Adding Song to Setlist
// ----------------------
// On the surface, you would think that when adding a new song to an existing Setlist, the song should be added
// after the selected row in Setlist.  HOWEVER, because the row selector that is being tracked is not where
// the cursor actually is, it's practically random (given individual mouse movements) as to exactly where in
// Setlist the new song is added.  So, I added the 'chkSetlistAddSelectedAfter' checkbox (see "Add Setlist
// Song Settings" on the Main window) that controls the action.  Checked (the default) means that the song
// is added after the selected song and unchecked means that it should be added at the end of the Setlist.
// There isn't any good way to insert it at the exact spot in the Setlist at this time.
//
// Edit Mode Song File Data
// ------------------------
// When displaying the individual song file data, I haven't been able to get binding to work for the DMX
// stuff.  So at the moment, the 'btnUpdateFileEditor' 'Edit' button must be pressed prior to OK'ing a file-
// editing change.
//
// Global Associations
// -------------------
// Had to create the 'setSelectedSetlistSongIndex' property (that also updates the global variables)
// because for some reason, the corresponding entries on the menu items remain disabled/dimmed if their
// bindings are the SelectedItems collection of the datagrid.
//
// Checkboxes/Toggle-Buttons --> Leave Unchanged
// ---------------------------------------------
// This option is available only in 'Confirm Setlist Data Changes' settings whenever multiple songs are
// selected because the underlying data for the file is checked (-1 or 0 or 1) rather than boolean
// (false or true).
//
// One additional thing:  in addition to the Checkboxes, the Volume was set to a ComboBox with an extra
// empty list item at the top.  If the empty list item is left selected, it means 'Leave Unchanged'.
//
// Time Point MultiApply
// ---------------------
// I tried doing this in 'dorrivioSetlist.mnuSetlist_Click', but it seemed to pair to the underlying file-
// level POS entries.  That was a problem because as we track text changes in each read of the song, if
// we change the re-read file, the tracked line changes aren't properly updated.  So I moved this to the
// main code-behind file, to go after the tracked lines have been completely re-read.


namespace BackingTrackWorkstation
{
    /// <summary>
    /// Interaction logic for dorrivioWinPerformanceMain.xaml
    /// </summary>
    public partial class dorrivioWinPerformanceMain : Window
    {
        public dorrivioBTWAppConfig    AppConfig;


        // Track RTF Panel configuration
        //
        bool isRTFFullScreen = false;
        bool isControlPanelCollapsed = false;

        dorrivioWinPerformanceRTFPopout dorrivioWinPerformanceRTFPopout1;


        // Audio
        //
        NAudio.Wave.Mp3FileReader  mp3Reader = null;
        NAudio.Wave.WaveFileReader wavReader = null;
        NAudio.Wave.WaveChannel32  waveChannel = null;

        NAudio.Wave.WaveOut        waveOut = null;
        AUDIODATA_TYPE             audioDataType = AUDIODATA_TYPE.None;

        DispatcherTimer            timer1 = null;
        bool                       playbackReady = false;

        double                     audioPlaybackPositionFactor = 0d;

        DispatcherTimer            muteFadeOutTimer1;
        DispatcherTimer            muteFadeInTimer1;


        DateTime                   lastAudioTimeTick = DateTime.MinValue;
        TimeSpan                   lastAudioTimeSpan = TimeSpan.Zero;



        // Define a setlist file
        //
        dorrivioSetlist                 dorrivioSetlist1 = new dorrivioSetlist();
        dorrivioSetlist                 setlistUndo;
        bool                       isSetlistSaveNeeded = false;
        bool                       isSetlistDatagridUpdating = false;
        dorrivioUndoMode                undoMode = dorrivioUndoMode.None;

        dorrivioBTWSong                 dorrivioSong1;

        dorrivioColorPicker             dorrivioColorPicker1;

        private int[]              SelectedSetlistSongIndex = new int[0];
        private dorrivioSetlistSongInfo[] SetlistSongInfoList = new dorrivioSetlistSongInfo[0];

        bool                       isRTFAutoScrolling = false;

        static bool                isRTFUpdating = false;
        bool                       isRTFFittingText = false;
        bool                       bCancelRTFTextFitting = false;

        DispatcherTimer            RTFTimer1;

        System.Windows.Shapes.Line RTFTimeScaleLine = new System.Windows.Shapes.Line();
        System.Windows.Shapes.Line RTFCurrentLineTop = new System.Windows.Shapes.Line();
        System.Windows.Shapes.Line RTFCurrentLineBottom = new System.Windows.Shapes.Line();

        double                     rtfScrollAhead = 0d;


        // Setup DMX
        //
        dorrivioDMX                     dorrivioDMX1;
        DispatcherTimer            timerBlackoutFlash;
        System.Windows.Media.Brush brshDMXBlackoutDefaultBrush;


        // Download current song list on application open
        //
        bool bLoading = false;

        // Keyboard handling
        //
        DateTime LastButtonPressTime = DateTime.Now;
        DispatcherTimer gamepadTimer;
        bool bPanicMuteOn = false;

        // Mouse Mode
        //
        dorrivioMouseMode mouseMode = dorrivioMouseMode.None;
        double iLastMouseX = 0d;
        double iLastMouseY = 0d;




        /*******************
         * Initialization
         *******************/

        public dorrivioWinPerformanceMain()
        {
            // InitializeComponent must come first; applyAppConfig and the timers below touch named
            // XAML controls.
            InitializeComponent();

            dorrivioSong1 = new dorrivioBTWSong();


            // Attach to the audio player/ driver and events
            //
            waveOut = new NAudio.Wave.WaveOut();
            // PlaybackStopped is hooked once here, on the single WaveOut instance that lives for
            // the whole window.
            waveOut.PlaybackStopped += PlaybackStopped;

            GetDeviceList(cmbAudioDevice);


            // Initialize the audio progress timer bar
            //
            timer1 = new DispatcherTimer();
            // A 30 ms tick drives the progress display at about 33 updates per second; the fade
            // timers use the same rate.
            timer1.Interval = TimeSpan.FromSeconds(0.03);
            timer1.Tick += timer1_Tick;


            // Initialize the Mute Fade Timers
            //
            muteFadeOutTimer1 = new DispatcherTimer();
            muteFadeOutTimer1.Interval = TimeSpan.FromSeconds(0.03);
            muteFadeOutTimer1.Tick += muteFadeOutTimer1_Tick;


            muteFadeInTimer1 = new DispatcherTimer();
            muteFadeInTimer1.Interval = TimeSpan.FromSeconds(0.03);
            muteFadeInTimer1.Tick += muteFadeInTimer1_Tick;


            // Start to setup the app default (not user) configuration
            //
            AppConfig = new dorrivioBTWAppConfig();
            // The pop-out is built before applyAppConfig because that method sets its saved rect.
            dorrivioWinPerformanceRTFPopout1 = new dorrivioWinPerformanceRTFPopout(AppConfig);


            // Initialize the DMX controller stuff
            //
            dorrivioDMX1 = new dorrivioDMX();


            // Read the configuration file if it exists, then apply the settings
            //
            applyAppConfig();


            // Setup the RichTextBox control
            //
            initRtfBox();


            // Setup the delta scrolling timer
            //
            RTFTimer1 = new DispatcherTimer();
            RTFTimer1.Interval = TimeSpan.FromSeconds(0.5);
            RTFTimer1.Tick += RTFTimer1_Tick;


            // Load all the songs from the song directory
            //
            ReloadSetlist_All();


            // Setup the DMX blackout flasher
            //
            timerBlackoutFlash = new DispatcherTimer();
            timerBlackoutFlash.Tick += flashChkBlackout;
            timerBlackoutFlash.Interval = TimeSpan.FromSeconds(0.5);
            // The checkbox's original foreground is kept so flashing can restore it.
            brshDMXBlackoutDefaultBrush = chkDMXBlackout.Foreground;
            setChkDMXBlackout();
            
        }


        // Initialize app
        //
        void initNewMainWindowRect()
        {
            // CenterScreen only affects the initial show; the explicit Left, Top, Width and Height
            // below set the rect whenever this runs, including on F2.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.Left = 10;
            this.Top = 0;
            // Leaves a 10-unit margin each side and 40 units of height below the maximized work
            // area.
            this.Width = SystemParameters.MaximizedPrimaryScreenWidth - 20;
            this.Height = SystemParameters.MaximizedPrimaryScreenHeight - 40;

            // The new rect is captured right away so a later save keeps it.
            AppConfig.CaptureMainWindowPM(this);
        }


        // Apply the application configuration
        //
        void applyAppConfig()
        {
            // A non-empty name means a saved config was read; an empty name takes the first-run
            // path with the default window rect and device 0.
            if (AppConfig.AppConfigName != "")
            {
                this.Left = AppConfig.MainWindowRectPM.Left;
                this.Top = AppConfig.MainWindowRectPM.Top;
                this.Width = AppConfig.MainWindowRectPM.Width;
                this.Height = AppConfig.MainWindowRectPM.Height;

                this.WindowState = AppConfig.MainWindowStatePM;
                this.Visibility = AppConfig.MainWindowVisiblePM;


                setRTFPanelSize(AppConfig.RTFPanelGridLengthPM);
                setControlPanelSize(AppConfig.PMControlGridLength);


                dorrivioWinPerformanceRTFPopout1.Left = AppConfig.RTFPopOutWindowRectPM.Left;
                dorrivioWinPerformanceRTFPopout1.Top = AppConfig.RTFPopOutWindowRectPM.Top;
                dorrivioWinPerformanceRTFPopout1.Width = AppConfig.RTFPopOutWindowRectPM.Width;
                dorrivioWinPerformanceRTFPopout1.Height = AppConfig.RTFPopOutWindowRectPM.Height;


                // Sometimes the Audio device may not be available, so have to check for it an try again
                //
                if (cmbAudioDevice.Items.Count > 0)
                {
                    // Device indexes can shift between sessions, so the saved index is trusted
                    // only if its name still matches the saved device name.
                    string testDeviceName = getDeviceName(AppConfig.AudioDeviceIndex);

                    // Yes, the test device is correct
                    if (AppConfig.AudioDeviceName == testDeviceName)
                    {
                        SelectAudioDevice(AppConfig.AudioDeviceIndex);
                    }

                    // No, the test device is incorrect - search all the devices for a name match
                    else
                    {
                        bool bFound = false;
                        // The loop does not break, so if several devices share the name, the last
                        // match is selected.
                        for (int iCounter = 0; iCounter < cmbAudioDevice.Items.Count; iCounter++)
                        {
                            string deviceName = getDeviceName(iCounter);

                            if (AppConfig.AudioDeviceName == deviceName)
                            {
                                SelectAudioDevice(iCounter);
                                bFound = true;
                            }
                        }

                        // Find the first available device if the original is not found
                        if (!bFound)
                        {
                            // Falls back to device 0 when the saved name is gone; this branch only
                            // runs when the list has at least one item.
                            SelectAudioDevice(0);
                        }
                    }
                }


                // Volume is applied even when no device was selected because the device list was
                // empty.
                SetAudioVolume(AppConfig.AudioVolume);
            }
            else
            {
                initNewMainWindowRect();

                SelectAudioDevice(0);
                SetAudioVolume(AppConfig.AudioVolume);
            }


            // Initialize the settings
            //
            txtSettingsName.IsEnabled = false;
            txtSettingsName.Text = AppConfig.AppConfigName;
            txtSettingsName.IsEnabled = true;


            ApplyAppConfig_RTFTimeline();
            ApplyAppConfig_RTFCurrentTextLine();
            ApplyAppConfig_RTFTargetScrollPos();
            ApplyAppConfig_FontSizeLimits();
            ApplyAppConfig_UserFileFolders();
            ApplyAppConfig_DMXSetup();
            ApplyAppConfig_Gamepad();
        }
        
        
        // Update the Performance screen settings when the window loads
        //
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyAppConfig_RTFPanelSize();
            ApplyAppConfig_ControlPanelSize();


            if (AppConfig.IsRTFPopOutWindowShownPM)
            {
                ShowRTFPopOut();
            }


            // This needs to be the last step because it involves brushes and contexts not yet loaded
            SetRTFBackgroundColor(Color.FromRgb(AppConfig.RTFBackgroundR, AppConfig.RTFBackgroundG, AppConfig.RTFBackgroundB));


            if (AppConfig.DMX.bDMXon)
            {
                // Starts DMX only when it is not already running, then shows the default scene.
                if (!bDMXon()) startDMX();

                ShowDefaultScene();
            }


            if (AppConfig.bGamepadOn)
            {
                initGamepad();
            }
            else
            {
                // Clears the combo box and sets it to a placeholder text while gamepad control is
                // off.
                cmbGamepad.IsEnabled = false;
                cmbGamepad.Items.Clear();
                cmbGamepad.Text = "No Controllers Detected";
                cmbGamepad.SelectedIndex = -1;

                chkGamepadOn.IsEnabled = false;
                chkGamepadOn.IsChecked = false;
                chkGamepadOn.IsEnabled = true;
            }
        }





        /*******************
         * Handle App Close
         *******************/

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Playback is stopped before DMX and the gamepad are shut down, and before the config
            // is written.
            StopPlayback();


            // Turn off that odd red DMX blackout light when finished
            //
            stopDMX();


            // Disconnect the gamepad - part of shutdown process
            //
            if (AppConfig.Gamepad != null)
            {
                AppConfig.Gamepad.Disconnect();
            }


            // Window geometry is captured before WriteCFG so the saved config holds this session's
            // layout.
            AppConfig.CaptureMainWindowPM(this);
            AppConfig.RTFPanelGridLengthPM = new GridLength(grdTopHalf.ColumnDefinitions[2].ActualWidth);
            if (!isControlPanelCollapsed)
            {
                AppConfig.PMControlGridLength = new GridLength(grdMainGrid.RowDefinitions[2].ActualHeight);
            }

            if (AppConfig.IsRTFPopOutWindowShownPM &&
                dorrivioWinPerformanceRTFPopout1 != null)
            {
                // The pop-out rect is saved only while it is shown, so a hidden pop-out keeps its
                // last saved rect.
                AppConfig.CapturePopOutWindowPM(dorrivioWinPerformanceRTFPopout1);
            }


            // WaveOut is disposed here and never recreated, so no playback call may run after
            // closing.
            waveOut.Stop();
            waveOut.Dispose();


            // Setting a non-empty name makes the next start take the saved-config path in
            // applyAppConfig.
            AppConfig.AppConfigName = "User App Config";
            AppConfig.WriteCFG();


            // The pop-out is a separate window, so it is closed explicitly with the main window.
            if (dorrivioWinPerformanceRTFPopout1 != null)
            {
                dorrivioWinPerformanceRTFPopout1.Close();
            }
        }





        // SECTION:  Handle the hot-key preview events to control audio playback
        //
        // See also:  https://stackoverflow.com/questions/29875763/keydown-event-is-not-firing-for-volumeup-key


        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ProcessKeyUp(ref e);
        }


        // Handle keyboard commands
        //
        void ProcessKeyUp(ref System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+Q closes the window, but processing continues with the checks below.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) ||
                e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.Q)
                {
                    Close();
                }
            }


            // Process Play/Pause key
            //
            if (e.Key == Key.Space ||
                e.Key == Key.MediaPlayPause)
            {
                // Transport keys are ignored until a track is loaded and playbackReady is set.
                if (!playbackReady) return;

                if (waveOut.PlaybackState == PlaybackState.Playing)
                    PausePlayback();
                else
                    StartPlayback();
            }


            // Process Stop/Rewind key
            //
            if (e.Key == Key.Left ||
                e.Key == Key.MediaStop)
            {
                if (!playbackReady) return;

                StopPlayback();
            }


            // Process Play key
            //
            if (e.Key == Key.Play)
            {
                if (!playbackReady) return;

                StartPlayback();
            }


            // Process Pause key
            //
            if (e.Key == Key.Pause)
            {
                if (!playbackReady) return;

                PausePlayback();
            }



            // With the track past its start, the first press rewinds to the top; only a press at
            // position 0 moves to the previous song.
            if (e.Key == Key.Up ||
                e.Key == Key.PageUp ||
                e.Key == Key.MediaPreviousTrack)
            {
                // Rewind the song instead
                //
                if (playbackReady &&
                    waveChannel.Position > 0)
                {
                    StopPlayback();
                    e.Handled = true;

                    return;
                }


                // Go to previous track
                //
                if (dtgSetlist.Items.Count > 1)
                {
                    // Clamps at the first row instead of wrapping around.
                    if (dtgSetlist.SelectedIndex > 0)
                    {
                        dtgSetlist.SelectedIndex--;
                    }
                    else
                    {
                        dtgSetlist.SelectedIndex = 0;
                    }
                }

                // Focus goes back to the play button so the next Space press is not taken by the
                // data grid.
                btnPlay.Focus();
            }



            if (e.Key == Key.Down ||
                e.Key == Key.PageDown ||
                e.Key == Key.MediaNextTrack)
            {
                if (dtgSetlist.Items.Count > 1)
                {
                    // Clamps at the last row instead of wrapping around.
                    if (dtgSetlist.SelectedIndex < (dtgSetlist.Items.Count - 1))
                    {
                        dtgSetlist.SelectedIndex++;
                    }
                    else
                    {
                        dtgSetlist.SelectedIndex = dtgSetlist.Items.Count - 1;
                    }
                }

                btnPlay.Focus();
            }



            // Reset the main window position and size
            //
            if (e.Key == Key.F2)
            {
                initNewMainWindowRect();

                e.Handled = true;
            }
            


            // Every key-up ends up handled, including keys with no mapping, so none bubble
            // further; the early returns above skip this line.
            e.Handled = true;
        }




        private void ApplyAppConfig_RTFTargetScrollPos()
        {
            sldSettingsTextTargetScrollPos.IsEnabled = false;
            // The config keeps a 0..1 factor and the slider shows percent, so 0.25 is shown as 25.
            sldSettingsTextTargetScrollPos.Value = AppConfig.RTFScrollToScaleFactor * 100;
            sldSettingsTextTargetScrollPos.ToolTip = "Current Value = " + (AppConfig.RTFScrollToScaleFactor * 100).ToString("0") + "%  (0 = top / 25= middle of top half  / 50 = middle / 100 = bottom)";
            sldSettingsTextTargetScrollPos.IsEnabled = true;
        }





        void ApplyAppConfig_RTFTimeline()
        {
            chkSettingsShowRTFTimeLine.IsEnabled = false;
            if (AppConfig.isRTFTimeScaleLineOn)
                chkSettingsShowRTFTimeLine.IsChecked = true;
            else
                chkSettingsShowRTFTimeLine.IsChecked = false;
            chkSettingsShowRTFTimeLine.IsEnabled = true;


            txtSettingsTextRTFTimelineWidth.IsEnabled = false;
            txtSettingsTextRTFTimelineWidth.Text = AppConfig.RTFTimeScaleLineWidth.ToString("0.0");
            txtSettingsTextRTFTimelineWidth.IsEnabled = true;


            btnRTFTimelineColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)AppConfig.RTFTimeScaleLineR, (byte)AppConfig.RTFTimeScaleLineG, (byte)AppConfig.RTFTimeScaleLineB));


            sldSettingsTextRTFTimelineTrans.IsEnabled = false;
            // Stored alpha runs 0..255 (opaque at 255), but the slider shows transparency in
            // percent. Example: A = 64 gives (1 - 64/255) * 100 ≈ 74.9%.
            double d = (1d - (double)(AppConfig.RTFTimeScaleLineA) / 255) * 100;
            sldSettingsTextRTFTimelineTrans.Value = d;
            sldSettingsTextRTFTimelineTrans.ToolTip = "Current Value = " + d.ToString("0") + "%  (0 = opaque / 100 = transparent)";
            sldSettingsTextRTFTimelineTrans.IsEnabled = true;
        }





        void ApplyAppConfig_RTFCurrentTextLine()
        {
            chkSettingsHighlightCurrentText.IsEnabled = false;
            if (AppConfig.isRTFCurrentTextLineOn)
                chkSettingsHighlightCurrentText.IsChecked = true;
            else
                chkSettingsHighlightCurrentText.IsChecked = false;
            chkSettingsHighlightCurrentText.IsEnabled = true;


            txtSettingsCurrentTextLineWidth.IsEnabled = false;
            txtSettingsCurrentTextLineWidth.Text = AppConfig.RTFCurrentTextLineWidth.ToString("0.0");
            txtSettingsCurrentTextLineWidth.IsEnabled = true;


            btnRTFCurrentTextLineColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)AppConfig.RTFCurrentTextLineR, (byte)AppConfig.RTFCurrentTextLineG, (byte)AppConfig.RTFCurrentTextLineB));


            sldSettingsRTFCurrentTextLineTrans.IsEnabled = false;
            // Same alpha-to-transparency conversion as the timeline line: A = 255 shows 0%, A = 0
            // shows 100%.
            double d = (1d - (double)(AppConfig.RTFCurrentTextLineA) / 255) * 100;
            sldSettingsRTFCurrentTextLineTrans.Value = d;
            sldSettingsRTFCurrentTextLineTrans.ToolTip = "Current Value = " + d.ToString("0") + "%  (0 = opaque / 100 = transparent)";
            sldSettingsRTFCurrentTextLineTrans.IsEnabled = true;
        }





        private void ApplyAppConfig_FontSizeLimits()
        {
            txtSettingsMinFontSize.IsEnabled = false;
            txtSettingsMinFontSize.Text = AppConfig.MinFontHeight.ToString("0.0");
            txtSettingsMinFontSize.IsEnabled = true;


            txtSettingsMaxFontSize.IsEnabled = false;
            txtSettingsMaxFontSize.Text = AppConfig.MaxFontHeight.ToString("0.0");
            txtSettingsMaxFontSize.IsEnabled = true;
        }





        private void ApplyAppConfig_UserFileFolders()
        {
            txtSettingsBTWUserFolder.IsEnabled = false;
            txtSettingsBTWUserFolder.Text = AppConfig.BTWUserFolder;
            txtSettingsBTWUserFolder.IsEnabled = true;


            txtSettingsBTWUserSongsFolder.IsEnabled = false;
            txtSettingsBTWUserSongsFolder.Text = AppConfig.BTWSongsFolder;
            txtSettingsBTWUserSongsFolder.IsEnabled = true;


            txtSettingsBTWUserAudioFolder.IsEnabled = false;
            txtSettingsBTWUserAudioFolder.Text = AppConfig.BTWAudioFilesFolder;
            txtSettingsBTWUserAudioFolder.IsEnabled = true;


            txtSettingsBTWUserTextFolder.IsEnabled = false;
            txtSettingsBTWUserTextFolder.Text = AppConfig.BTWTextFilesFolder;
            txtSettingsBTWUserTextFolder.IsEnabled = true;
        }





        void ApplyAppConfig_RTFPanelSize()
        {
            // Falls back to an even split when the saved RTF width is under 25 or would leave less
            // than 25 for the left column. Example: ActualWidth 1000 with saved 300 gives columns
            // of 695, 5 and 300.
            if (grdTopHalf.ActualWidth - (AppConfig.RTFPanelGridLengthPM.Value + 5) < 25 || AppConfig.RTFPanelGridLengthPM.Value < 25)
            {
                // Both star columns get the same weight, so the panels split the space equally
                // whatever the absolute numbers.
                grdTopHalf.ColumnDefinitions[0].Width = new GridLength((grdTopHalf.ActualWidth / 2) - 5, GridUnitType.Star);
                grdTopHalf.ColumnDefinitions[1].Width = new GridLength(5);
                grdTopHalf.ColumnDefinitions[2].Width = new GridLength((grdTopHalf.ActualWidth / 2) - 5, GridUnitType.Star);
            }
            else
            {
                grdTopHalf.ColumnDefinitions[1].Width = new GridLength(5);
                grdTopHalf.ColumnDefinitions[0].Width = new GridLength(grdTopHalf.ActualWidth - (AppConfig.RTFPanelGridLengthPM.Value + 5), GridUnitType.Star);
                grdTopHalf.ColumnDefinitions[2].Width = new GridLength(AppConfig.RTFPanelGridLengthPM.Value, GridUnitType.Star);
            }
        }





        void ApplyAppConfig_ControlPanelSize()
        {
            // Needs room for the 50-unit fallback panel plus the 5-unit splitter plus 1; below
            // that the row arithmetic would yield zero or negative lengths.
            if (grdMainGrid.ActualHeight < 50 + 5 + 1)
            {
                return;  // Not enough room to size the panels
            }


            // Falls back to a 50-unit control panel when the saved height is under 25 or would
            // leave less than 25 for the top row. Example: ActualHeight 600 with saved 580 leaves
            // 600 - 585 = 15, so the fallback applies.
            if (grdMainGrid.ActualHeight - (AppConfig.PMControlGridLength.Value + 5) < 25 ||
                AppConfig.PMControlGridLength.Value < 25)
            {
                // Star units act as proportions, so 545 : 50 on a 600-high grid gives the top row
                // roughly ten times the control panel's share.
                grdMainGrid.RowDefinitions[0].Height = new GridLength(grdMainGrid.ActualHeight - 50 - 5, GridUnitType.Star);
                grdMainGrid.RowDefinitions[1].Height = new GridLength(5);
                grdMainGrid.RowDefinitions[2].Height = new GridLength(50, GridUnitType.Star);
            }
            else
            {
                grdMainGrid.RowDefinitions[0].Height = new GridLength(grdMainGrid.ActualHeight - (AppConfig.PMControlGridLength.Value + 5), GridUnitType.Star);
                grdMainGrid.RowDefinitions[1].Height = new GridLength(5);
                grdMainGrid.RowDefinitions[2].Height = new GridLength(AppConfig.PMControlGridLength.Value, GridUnitType.Star);
            }


            // Determine if the Control Panel Section needs to be collapsed on init
            //
            chkShowTouchScreenControlsOn.IsEnabled = false;
            chkShowTouchScreenControlsOn.IsChecked = AppConfig.bShowTouchscreenControls;
            chkShowTouchScreenControlsOn.IsEnabled = true;


            if (!AppConfig.bShowTouchscreenControls)
            {
                collapseControlPanel();
            }
        }





        void ApplyAppConfig_DMXSetup()
        {
            cmbDMXControllerType.Items.Clear();


            // It takes some iteration for this to work because the controller center setting
            // needs to be applied first, before the controller type.  However, after the controller
            // type is applied, we must recalibrate where the controller center setting is in
            // the list.


            // First, add the controller types (OpenDMX is the default)
            //
            dorrivioDMX.DMX_TYPE controllerType;
            // OpenDMX is added first, so SelectedIndex 0 makes it the default until venue settings
            // are applied.
            controllerType = dorrivioDMX.DMX_TYPE.OPEN_DMX;
            cmbDMXControllerType.Items.Add(controllerType);


            controllerType = dorrivioDMX.DMX_TYPE.ENTTEC_DMX_PRO;
            cmbDMXControllerType.Items.Add(controllerType);
            // Disabled so its handler doesn't store this default over the saved controller type.
            cmbDMXControllerType.IsEnabled = false;
            cmbDMXControllerType.SelectedIndex = 0;


            // Controllers are enumerated before venue settings are applied, since those settings
            // choose among them.
            enumerateDMXControllers();  // If the DMX isn't installed, flags the ON-checkbox


            applyVenueDMXSettings();    // Doesn't seem to work if called earlier (doesn't recall the last setting - used to report 'Show Full Brightness Default')


            txtDMXVenueName.IsEnabled = false;
            txtDMXVenueName.Text = AppConfig.DMX.sDMXVenueName;
            txtDMXVenueName.IsEnabled = true;


            txtDMXSceneName.IsEnabled = false;
            txtDMXSceneName.Text = AppConfig.DMX.DefaultDMXScene.sName;
            txtDMXSceneName.IsEnabled = true;
            initSignalSpeedComboBox(AppConfig.DMX.iSignalSpeed);


            // Head-position and other operations don't work properly unless specifically called from and
            // after the app is shown
            
            
            setDMXBrightness(AppConfig.DMX.DMXBrightness);
        }




        void ApplyAppConfig_Gamepad()
        {
            // Called during construction, and again from Window_Loaded when gamepad control is
            // enabled.
            if (AppConfig.bGamepadOn)
            {
                initGamepad();
            }
        }





        /*******************
         * Audio Playback
         *******************/

        public bool SelectAudioDevice(int iAudioDeviceIndex)
        {
            // The index is cleared first so any early return leaves no stale device index in the
            // config.
            AppConfig.AudioDeviceIndex = -1;

            int n = getDeviceCount();

            if (iAudioDeviceIndex < 0 || iAudioDeviceIndex >= n)
            {
                AppConfig.AudioDeviceName = "";
                return false;
            }

            AppConfig.AudioDeviceIndex = iAudioDeviceIndex;
            AppConfig.AudioDeviceName = getDeviceName(AppConfig.AudioDeviceIndex);

            if (AppConfig.AudioDeviceName == "")
                return false;


            waveOut.DeviceNumber = AppConfig.AudioDeviceIndex;

            if (playbackReady)
            {
                // A WaveOut device number only takes effect on Init, so playback is stopped,
                // re-initialised on the new device, and restarted.
                if (waveOut.PlaybackState == PlaybackState.Playing)
                {
                    waveOut.Stop();
                    waveOut.Init(waveChannel);
                    waveOut.Play();
                }
                else
                {
                    waveOut.Init(waveChannel);
                }
            }

            // The box is disabled around the change so CmbAudioDevice_SelectionChanged ignores it.
            cmbAudioDevice.IsEnabled = false;
            cmbAudioDevice.SelectedIndex = AppConfig.AudioDeviceIndex;
            cmbAudioDevice.IsEnabled = true;

            SetAudioVolume(AppConfig.AudioVolume);

            return true;
        }


        public bool LoadAudioFile(String sFilename)
        {
            try
            {
                if (!System.IO.File.Exists(sFilename))
                {
                    MessageBox.Show("File does not exist: " + sFilename, "Load Audio File Error...", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                FileInfo fInfo = new FileInfo(sFilename);

                audioDataType = AUDIODATA_TYPE.None;
                if (fInfo.Extension.ToLower() == ".mp3")
                {
                    audioDataType = AUDIODATA_TYPE.MP3;
                }

                if (fInfo.Extension.ToLower() == ".wav")
                {
                    audioDataType = AUDIODATA_TYPE.WAV;
                }

                if (loadAudioFile(sFilename) == true)
                {
                    return true;
                }

                MessageBox.Show("Invalid Audio File Type: " + fInfo.Extension + "  Filename: " + sFilename, "Load Audio File Error...");

                audioDataType = AUDIODATA_TYPE.None;
                playbackReady = false;

                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could Not Load Audio File: " + sFilename + ".  Error: " + ex.Message, "Audio File Error...");
            }
            return false;
        }


        private bool loadAudioFile(String sFilename)
        {
            try
            {
                // Cleared first so that any exception during reader creation or Init leaves
                // playback marked as not ready.
                playbackReady = false;

                if (audioDataType == AUDIODATA_TYPE.None)
                {
                    return false;
                }

                if (audioDataType == AUDIODATA_TYPE.MP3)
                {
                    mp3Reader = new Mp3FileReader(sFilename);
                    waveChannel = new WaveChannel32(mp3Reader);
                }
                else  // WAV
                {
                    wavReader = new WaveFileReader(sFilename);
                    waveChannel = new WaveChannel32(wavReader);
                }

                waveChannel.Volume = 1.0f;

                // Device number must be set before Init, because Init opens the device.
                waveOut.DeviceNumber = AppConfig.AudioDeviceIndex;

                waveOut.Init(waveChannel);

                SetAudioVolume(AppConfig.AudioVolume);

                playbackReady = true;

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could Not Load Audio File: " + sFilename + ".  Error: " + ex.Message, "Audio File Error...");
            }

            return false;
        }


        public TimeSpan GetCurrentPlaybackPosition()
        {
            // waveChannel.CurrentTime only moves once per buffer, so between buffers the time is
            // interpolated from the wall clock while playing.
            if (!playbackReady)
                return new TimeSpan(0);

            TimeSpan ts1 = waveChannel.CurrentTime;

            if (ts1 != lastAudioTimeSpan)
            {
                lastAudioTimeSpan = ts1;
                lastAudioTimeTick = DateTime.Now;

                return ts1;
            }

            if (waveOut.PlaybackState == PlaybackState.Playing)
            {
                TimeSpan elapsedSinceUpdate = DateTime.Now - lastAudioTimeTick;
                return lastAudioTimeSpan + elapsedSinceUpdate;
            }

            return ts1;
        }


        public void StartPlayback()
        {
            if (!playbackReady)
                return;

            rtfScrollAhead = 0;  // rtf scrolling lags the audio by this amount in seconds...
            dorrivioWinPerformanceRTFPopout1.rtfScrollAhead = 0;

            timer1.Start();

            cmbAudioDevice.IsEnabled = false;

            try
            {
                waveOut.Play();
            }
            catch (Exception ex)
            {
                GetDeviceList(cmbAudioDevice);
                StopPlayback();

                MessageBox.Show("***CHECK AUDIO DEVICES***  Error Message Detail: " + ex.Message, "AUDIO PLAYBACK ERROR");
            }
        }


        public void PausePlayback()
        {
            timer1.Stop();

            if (playbackReady)
            {
                // Stop keeps the stream position, so the next Play resumes from here.
                waveOut.Stop();
                updateAudioPos();
            }

            cmbAudioDevice.IsEnabled = true;
        }


        public void StopPlayback()
        {
            timer1.Stop();

            rtfScrollAhead = 0;
            dorrivioWinPerformanceRTFPopout1.rtfScrollAhead = 0;

            if (playbackReady)
            {
                waveOut.Stop();
                // Rewinds to the start, then redraws lyrics, overlay and lights for time zero.
                waveChannel.Position = 0;
                updateAudioPos();
            }

            cmbAudioDevice.IsEnabled = true;
        }


        // The volume is set at the waveOut level because this is the output stream; when muted the
        // output is silent but the stored volume is kept.
        private void SetAudioVolume(float vol)
        {
            if (AppConfig == null)
                return;

            AppConfig.AudioVolume = vol;

            if (waveOut != null)
            {
                waveOut.Volume = AppConfig.AudioIsMuted ? 0.0f : AppConfig.AudioVolume;
            }
        }


        // Runs after every waveOut stop; only a stop caused by an error is reported.
        private void PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                timer1.Stop();
                cmbAudioDevice.IsEnabled = true;

                MessageBox.Show("***CHECK AUDIO DEVICES***  Error Message Detail: " + e.Exception.Message, "AUDIO PLAYBACK ERROR");
            }
        }


        private void timer1_Tick(object sender, EventArgs e)
        {
            updateAudioPos();
        }


        private void updateAudioPos()
        {
            if (!playbackReady) return;

            TimeSpan currentPosition = GetCurrentPlaybackPosition();
            TimeSpan totalPosition = waveChannel.TotalTime;

            audioPlaybackPositionFactor = currentPosition.TotalSeconds / totalPosition.TotalSeconds;

            // Text scrolling, overlay and DMX output all follow the same position read at this
            // tick.
            ScrollRTFToKeyFrameTarget(currentPosition);
            UpdateRTFOverlay(currentPosition);

            if (AppConfig.IsRTFPopOutWindowShownPM)
            {
                dorrivioWinPerformanceRTFPopout1.ScrollRTFToKeyFrameTarget(currentPosition, dorrivioSong1);
                dorrivioWinPerformanceRTFPopout1.UpdateRTFOverlay(currentPosition, dorrivioSong1);
            }

            UpdateDMXOutput(currentPosition);

            // WaveChannel32 pads the end with silence, so the end of the song is found here.
            if (currentPosition >= totalPosition)
            {
                StopPlayback();
            }
        }


        // Sends the song's DMX key frames to the lights at the play time; with nothing to time
        // against, the venue's default scene is shown.
        private void UpdateDMXOutput(TimeSpan CurrentTime)
        {
            if (!bDMXon())
            {
                return;
            }

            if (!playbackReady || bLoading || dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1)
            {
                ShowDefaultScene();
                return;
            }

            if (CurrentTime.TotalSeconds < dorrivioSong1.DMXKeyFrameList.KeyFrames[0].StartTime.TotalSeconds)
            {
                CurrentTime = dorrivioSong1.DMXKeyFrameList.KeyFrames[0].StartTime;
            }
            int iIndex = dorrivioSong1.DMXKeyFrameList.GetKeyFrameIndex(CurrentTime);

            if (dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].DMXSequence.iNumScenes <= 0) { return; }
            dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].DMXSequence.StartTime = dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].StartTime;
            dorrivioDMXScene dorrivioDMXScene1 = dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].DMXSequence.GetFrame(CurrentTime, dorrivioSong1.Tempo, AppConfig.DMX);

            dorrivioDMXScene1.ShowScene(dorrivioDMX1, AppConfig.DMX);
        }


        private void muteFadeOutTimer1_Tick(object sender, EventArgs e)
        {
            if (dorrivioPanicMute.StepFade(waveOut, waveChannel, AppConfig, true))
            {
                muteFadeOutTimer1.Stop();
            }
        }


        private void muteFadeInTimer1_Tick(object sender, EventArgs e)
        {
            if (dorrivioPanicMute.StepFade(waveOut, waveChannel, AppConfig, false))
            {
                muteFadeInTimer1.Stop();
            }
        }




        /*******************
         * Gamepad
         *******************/

        // Reads USB selections and checks for detected controllers.
        private void initGamepad()
        {
            if (gamepadTimer != null) { gamepadTimer.Stop(); }
            if (AppConfig.Gamepad != null) { AppConfig.Gamepad.Disconnect(); }
            if (AppConfig.Gamepad.DeviceCount < 1)
            {
                cmbGamepad.IsEnabled = false;
                cmbGamepad.Items.Clear();
                cmbGamepad.Text = "No Controllers Detected";
                cmbGamepad.SelectedIndex = -1;
                chkGamepadOn.IsEnabled = false;
                chkGamepadOn.IsChecked = false;
                chkGamepadOn.IsEnabled = true;
                return;
            }

            cmbGamepad.IsEnabled = false;
            cmbGamepad.Items.Clear();
            cmbGamepad.Text = "Select Footswitch Controller...";
            for (int i = 0; i < AppConfig.Gamepad.DeviceCount; ++i) { cmbGamepad.Items.Add(AppConfig.Gamepad.GetDeviceName(i)); }
            int iIndex = 0;
            if (AppConfig.GamepadSelectedIndex < AppConfig.Gamepad.DeviceCount) { iIndex = AppConfig.GamepadSelectedIndex; }
            selectGamepad(iIndex);

            AppConfig.bGamepadOn = true;
            cmbGamepad.IsEnabled = true;
            chkGamepadOn.IsEnabled = false;
            chkGamepadOn.IsChecked = true;
            chkGamepadOn.IsEnabled = true;

            // The footswitch is polled every 50 ms.
            gamepadTimer = new DispatcherTimer();
            gamepadTimer.Interval = TimeSpan.FromSeconds(.05);
            gamepadTimer.Tick += gamepadTimer_Tick;
            gamepadTimer.Start();
        }


        private bool selectGamepad(int iIndex)
        {
            if (AppConfig.Gamepad == null) { return false; }
            if (iIndex >= AppConfig.Gamepad.DeviceCount) { return false; }

            if (AppConfig.Gamepad.SelectDevice(iIndex))
            {
                cmbGamepad.IsEnabled = false;
                cmbGamepad.SelectedIndex = iIndex;
                cmbGamepad.IsEnabled = true;
                AppConfig.GamepadSelectedIndex = AppConfig.Gamepad.GetDeviceIndex();
                return true;
            }
            return false;
        }


        private void chkGamepadOn_Checked(object sender, RoutedEventArgs e)
        {
            if (!chkGamepadOn.IsEnabled) { return; }
            initGamepad();
        }


        private void chkGamepadOn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!chkGamepadOn.IsEnabled) { return; }
            if (gamepadTimer != null) { gamepadTimer.Stop(); }
            if (AppConfig.Gamepad != null) { AppConfig.Gamepad.Disconnect(); }
            cmbGamepad.IsEnabled = false;
            AppConfig.bGamepadOn = false;
        }


        private void cmbGamepad_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!cmbGamepad.IsEnabled) { return; }
            if (cmbGamepad.SelectedIndex < 0) { return; }
            int iIndex = cmbGamepad.SelectedIndex;
            if (!selectGamepad(iIndex))
            {
                MessageBox.Show($"Could Not Initiate Controller: {iIndex}");
            }
        }


        // While playing: START pauses, MUTE toggles the panic mute, NEXT and PREV scroll the text.
        private void updateGamepadPlaying()
        {
            if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.START))
            {
                if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.25) { return; } // DEBOUNCE this button
                while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.START))
                {
                    AppConfig.Gamepad.ClearPresses();
                }
                PausePlayback();
                LastButtonPressTime = DateTime.Now;
                return;
            }
            if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.MUTE))
            {
                if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.35) { return; } // DEBOUNCE this button
                while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.MUTE))
                {
                    AppConfig.Gamepad.ClearPresses();
                }
                togglePanicMute();
                LastButtonPressTime = DateTime.Now;
                return;
            }
            if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.NEXT))
            {
                if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.35) { return; } // DEBOUNCE this button
                while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.NEXT))
                {
                    AppConfig.Gamepad.ClearPresses();
                }
                ScrollAhead();
                return;
            }
            if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.PREV))
            {
                if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.35) { return; } // DEBOUNCE this button
                while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.PREV))
                {
                    AppConfig.Gamepad.ClearPresses();
                }
                ScrollBack();
                return;
            }

            AppConfig.Gamepad.ClearPresses();
        }


        // While stopped: START plays, MUTE toggles the panic mute, NEXT loads the next song, PREV
        // rewinds the song or, at its start, loads the previous one.
        private void updateGamepadStopped()
        {
            if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.START))
            {
                if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.25) { return; } // DEBOUNCE this button
                while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.START))
                {
                    AppConfig.Gamepad.ClearPresses();
                }
                StartPlayback();
                LastButtonPressTime = DateTime.Now;
                return;
            }
            if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.MUTE))
            {
                if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.35) { return; } // DEBOUNCE this button
                while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.MUTE))
                {
                    AppConfig.Gamepad.ClearPresses();
                }
                togglePanicMute();
                LastButtonPressTime = DateTime.Now;
                return;
            }
            if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.NEXT))
            {
                if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.25) { return; } // DEBOUNCE this button
                while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.NEXT))
                {
                    AppConfig.Gamepad.ClearPresses();
                }
                // A new selection loads its song (dtgSetlist_SelectionChanged).
                StopPlayback();
                selectNextSong();
                LastButtonPressTime = DateTime.Now;
                return;
            }
            if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.PREV))
            {
                if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.25) { return; } // DEBOUNCE this button
                while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.PREV))
                {
                    AppConfig.Gamepad.ClearPresses();
                }
                if (playbackReady && waveChannel.Position > 0)
                {
                    StopPlayback();
                    LastButtonPressTime = DateTime.Now;
                    return;
                }
                StopPlayback();
                selectPrevSong();
            }
            AppConfig.Gamepad.ClearPresses();
        }


        private void togglePanicMute()
        {
            bPanicMuteOn = !bPanicMuteOn;
            if (bPanicMuteOn)
            {
                muteFadeInTimer1.Stop();
                muteFadeOutTimer1.Start();
            }
            else
            {
                muteFadeOutTimer1.Stop();
                muteFadeInTimer1.Start();
            }
        }


        // Moves the text scroll ahead by a tenth of the visible height, in both text boxes.
        private void ScrollAhead()
        {
            if (AppConfig.IsRTFPopOutWindowShownPM)
            {
                dorrivioWinPerformanceRTFPopout1.ScrollAhead();
            }
            if (rtfBox1.Document.ContentEnd.GetCharacterRect(LogicalDirection.Backward).Bottom > rtfBox1.ViewportHeight + 2.0)
            {
                rtfScrollAhead += rtfBox1.ViewportHeight / 10.0;
            }
        }


        private void ScrollBack()
        {
            if (AppConfig.IsRTFPopOutWindowShownPM)
            {
                dorrivioWinPerformanceRTFPopout1.ScrollBack();
            }
            if (rtfBox1.VerticalOffset > 0.0)
            {
                rtfScrollAhead -= rtfBox1.ViewportHeight / 10.0;
            }
        }


        private void gamepadTimer_Tick(object sender, EventArgs e)
        {
            // Stopped while the handlers run, so a second tick can't start before the first ends.
            gamepadTimer.Stop();
            if (playbackReady && (waveOut.PlaybackState == PlaybackState.Playing))
            {
                updateGamepadPlaying();
            }
            else
            {
                updateGamepadStopped();
            }
            AppConfig.Gamepad.ClearPresses();
            gamepadTimer.Start();
        }




        /*******************
         * Panels and Text Pop-Out
         *******************/

        // A value of 1 resets the text and set list columns to equal widths.
        private void setRTFPanelSize(GridLength PanelSize)
        {
            if (PanelSize.Value == 1)
            {
                grdTopHalf.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                grdTopHalf.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                grdTopHalf.ColumnDefinitions[2].Width = PanelSize;
            }
        }


        private void setControlPanelSize(GridLength PanelSize)
        {
            grdMainGrid.RowDefinitions[2].Height = PanelSize;
        }


        // Hides the touch-screen control panel and its splitter.
        private void collapseControlPanel()
        {
            grdMainGrid.RowDefinitions[1].Height = new GridLength(0);
            grdMainGrid.RowDefinitions[2].Height = new GridLength(0);
            isControlPanelCollapsed = true;
        }


        private void chkShowTouchScreenControlsOn_Checked(object sender, RoutedEventArgs e)
        {
            if (!chkShowTouchScreenControlsOn.IsEnabled) { return; }
            AppConfig.bShowTouchscreenControls = true;
            isControlPanelCollapsed = false;
            ApplyAppConfig_ControlPanelSize();
        }


        private void chkShowTouchScreenControlsOn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!chkShowTouchScreenControlsOn.IsEnabled) { return; }
            // The panel height is kept before it is collapsed, so showing it again restores it.
            AppConfig.PMControlGridLength = new GridLength(grdMainGrid.RowDefinitions[2].ActualHeight);
            AppConfig.bShowTouchscreenControls = false;
            collapseControlPanel();
        }


        private void mnuShowRTFPopOut_Click(object sender, RoutedEventArgs e)
        {
            ShowRTFPopOut();
        }


        // A pop-out window that has been closed can't be shown again, so a new one is made, placed
        // where the last one was, and given the current song's text.
        private void ShowRTFPopOut()
        {
            dorrivioWinPerformanceRTFPopout1.Close();
            dorrivioWinPerformanceRTFPopout1 = new dorrivioWinPerformanceRTFPopout(AppConfig);
            dorrivioWinPerformanceRTFPopout1.WindowClosingEvent += RTFPopOutClosing;
            dorrivioWinPerformanceRTFPopout1.WindowSizeChangedEvent += RTFPopOutSizeChanged;
            dorrivioWinPerformanceRTFPopout1.WindowKeyUpEvent += RTFPopOutKeyUp;

            dorrivioWinPerformanceRTFPopout1.Left = AppConfig.RTFPopOutWindowRectPM.Left;
            dorrivioWinPerformanceRTFPopout1.Top = AppConfig.RTFPopOutWindowRectPM.Top;
            dorrivioWinPerformanceRTFPopout1.Width = AppConfig.RTFPopOutWindowRectPM.Width;
            dorrivioWinPerformanceRTFPopout1.Height = AppConfig.RTFPopOutWindowRectPM.Height;

            AppConfig.IsRTFPopOutWindowShownPM = true;
            dorrivioWinPerformanceRTFPopout1.Show();

            // The pop-out loads text only while shown, so the song's text is imported again now.
            if (File.Exists(dorrivioSong1.TextFilename))
            {
                importRTF(dorrivioSong1.TextFilename);
                updateSongInfo_All();
            }
        }


        private void RTFPopOutClosing()
        {
            AppConfig.CapturePopOutWindowPM(dorrivioWinPerformanceRTFPopout1);
            AppConfig.IsRTFPopOutWindowShownPM = false;
        }


        private void RTFPopOutSizeChanged()
        {
            if (dorrivioSetlist1.AutoFitTextToWidth)
            {
                dorrivioWinPerformanceRTFPopout1.fitTextToWidth();
            }
        }


        private void RTFPopOutKeyUp(object sender, KeyEventArgs e)
        {
            ProcessKeyUp(ref e);
        }


        // Shows the paths of the set list and of the song, audio and text files in use.
        private void updateFilePaths()
        {
            lblFilePathSetlist.Content = "Setlist: " + dorrivioSetlist1.SetlistFilename;
            lblFilePathSongFile.Content = "Song File: " + dorrivioSong1.SongDataFilename;
            lblFilePathAudio.Content = "Audio File: " + dorrivioSong1.AudioFilename;
            lblFilePathText.Content = "Text File: " + dorrivioSong1.TextFilename;
        }


        // Keeps automatically added key frames attached to the text edges: the first follows the
        // first line, and the last is pinned to the song length and the final line.
        private void updateAutoAddedTextKeyFrames()
        {
            FlowDocument rtfDocument = rtfBox1.Document;

            if (rtfDocument.Blocks.Count < 2)
            {
                return;
            }

            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1)
            {
                dorrivioSong1.TextKeyFrameList = new dorrivioTextKeyFrameList();
            }

            if (dorrivioSong1.TextKeyFrameList.KeyFrames[0].IsAutoAddedKeyframe)
            {
                dorrivioSong1.TextKeyFrameList.KeyFrames[0].LineText = GetRTFLine(0);
            }

            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 2)
            {
                string tmpLineText = GetRTFLine(rtfDocument.Blocks.Count - 1);
                dorrivioSong1.TextKeyFrameList.AddKeyFrame(new dorrivioTextKeyFrame(dorrivioSong1.SongLength, rtfDocument.Blocks.Count - 1, true, tmpLineText, false));
                return;
            }
            int lastKeyFrame = dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1;

            if (dorrivioSong1.TextKeyFrameList.KeyFrames[lastKeyFrame].IsAutoAddedKeyframe)
            {
                dorrivioSong1.TextKeyFrameList.KeyFrames[lastKeyFrame].LineNumber = rtfDocument.Blocks.Count - 1;
                dorrivioSong1.TextKeyFrameList.KeyFrames[lastKeyFrame].StartTime = dorrivioSong1.SongLength;
                dorrivioSong1.TextKeyFrameList.KeyFrames[lastKeyFrame].LineText = GetRTFLine(dorrivioSong1.TextKeyFrameList.KeyFrames[lastKeyFrame].LineNumber);
            }
        }
    }
}
