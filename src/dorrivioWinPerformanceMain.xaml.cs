using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Ink;  
using System.Windows.Shapes;
using System.Windows.Threading;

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
        AUDIODATA_TYPE             audioDataType = AUDIODATA_TYPE.UNKNOWN;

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
        dorrivioUndoMode                undoMode = dorrivioUndoMode.UNDO_OFF;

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
        dorrivioMouseMode mouseMode = dorrivioMouseMode.NONE;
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
            initSignalSpeedComboBox(AppConfig.DMX.iSignalSpeed);


            // Head-position and other operations don't work properly unless specifically called from and
            // after the app is shown
            
            
            setDMXBrightness(AppConfig.DMX.DMXBrightness);
        }




        void ApplyAppConfig_Gamepad()
        {
            // Called during construction, and again from Window_Loaded when gamepad control is
            // enabled.
            initGamepad();
        }
    }
}
