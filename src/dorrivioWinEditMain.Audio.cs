/*
 * The window's audio side: it lists NAudio WaveOut devices in a combo box, opens an MP3 or WAV
 * file as a reader wrapped in a WaveChannel32 that waveOut plays, and runs play, pause, stop and
 * short scrub bursts while switching the editing controls on and off. playbackReady is set true
 * only after a load succeeds, and nearly every method returns early without it. Position reads add
 * wall-clock time between buffer updates, using lastAudioTimeSpan and lastAudioTimeTick, which
 * SetCurrentPlaybackPosition also resets. A loaded file is followed by initWaveformBitmap, which
 * builds the bitmap and cursor line, and UpdateWaveform, which scales them. Mouse presses, drags
 * and releases on the canvas then move the play position or retime key frames.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.IO;
using NAudio.Wave;

namespace BackingTrackWorkstation
{
    /// <summary>
    /// Interaction logic for dorrivioWinEditMain.xaml
    /// </summary>
    public partial class dorrivioWinEditMain : Window
    {

        //////////// AUDIO METHODS ///////////

        // The device list methods are static, so the performance window uses them too.
        public static bool GetDeviceList(ComboBox comboBox1)
        {
            // Items are added in device index order, so a combo box index equals a WaveOut device
            // number; SelectAudioDevice relies on this when it sets SelectedIndex.
            try
            {
                comboBox1.Items.Clear();

                int n = getDeviceCount();

                // Covers both zero devices and the -1 that getDeviceCount returns after an error.
                if (n <= 0)
                {
                    comboBox1.Text = "No Audio Output Devices Available";
                    return false;
                }

                for (int i = 0; i < n; i++)
                {
                    string sDeviceName = getDeviceName(i);

                    // A device whose name could not be read still gets a placeholder item, so the
                    // items after it keep their index alignment.
                    if (sDeviceName != "")
                    {
                        comboBox1.Items.Add(sDeviceName);
                    }
                    else
                    {
                        comboBox1.Items.Add("Unknown Device " + i.ToString() + " Error");
                    }

                }


                return true;

            }
            catch (Exception ex)
            {
                // After the dialog, control falls through to the final return false.
                MessageBox.Show("Could not get list of audio devices. Error: " + ex.Message, "Audio Device Error...");
            }

            return false;
        }

        private void btnAudioDeviceListRefresh_Click(object sender, RoutedEventArgs e)
        {
            refreshAudioDeviceList();
        }

        private void refreshAudioDeviceList()
        {
            // The saved index is read before the list is rebuilt and then clamped to the new
            // count. Example: saved index 3 with only 2 devices now gives n1 = 1. With no devices
            // n1 becomes -1, and SelectAudioDevice rejects it and clears the saved name.
            int n1 = AppConfig.AudioDeviceIndex;

            GetDeviceList(this.cmbAudioDevice);

            int n2 = getDeviceCount();

            if (n1 >= n2)
            {
                n1 = n2 - 1;
            }

            SelectAudioDevice(n1);

        }

        internal static int getDeviceCount()
        {
            try
            {
                // An error is reported here and turned into -1, so callers that test for a count
                // of zero or less treat it as having no devices.
                return WaveOut.DeviceCount;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not get the number of audio devices. Error: " + ex.Message, "Audio Device Error...", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return (-1);
        }

        internal static String getDeviceName(int iIndex)
        {
            try
            {
                String sDeviceName = "";

                // The index is checked against the live device count, so a device removed since
                // the list was built yields an empty name instead of a GetCapabilities call.
                int n = getDeviceCount();

                if (iIndex < 0 || iIndex >= n)
                {
                    return sDeviceName;
                }

                WaveOutCapabilities capabilities = WaveOut.GetCapabilities(iIndex);
                sDeviceName = capabilities.ProductName;

                return sDeviceName;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not get the name of audio device index: " + iIndex.ToString() + ".  Error: " + ex.Message, "Audio Device Error...", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The empty string doubles as the failure value; GetDeviceList and SelectAudioDevice
            // both test for it.
            return "";
        }


        public bool SelectAudioDevice(int iAudioDeviceIndex)
        {
            // The saved index is cleared first, so a rejected index leaves -1 stored instead of
            // the previous device.
            AppConfig.AudioDeviceIndex = -1;

            int n = getDeviceCount();

            if (iAudioDeviceIndex < 0 || iAudioDeviceIndex >= n)
            {
                AppConfig.AudioDeviceName = "";
                return false;
            }

            AppConfig.AudioDeviceIndex = iAudioDeviceIndex;
            AppConfig.AudioDeviceName = getDeviceName(AppConfig.AudioDeviceIndex);

            // An empty name stops here before waveOut is touched.
            if (AppConfig.AudioDeviceName == "")
                return false;


            // WaveOut opens its device in Init, so once a file is loaded the channel is
            // initialised again on the new device. While playing, it is stopped, reinitialised and
            // restarted, so sound moves to the new output from where the channel stands.
            waveOut.DeviceNumber = AppConfig.AudioDeviceIndex;

            if (playbackReady)
            {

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

            // change the selected device - this will call the cmbAudioDevice_SelectionChanged function
            // so the IsEnabled boolean is used to force the selection

            cmbAudioDevice.IsEnabled = false;
            cmbAudioDevice.SelectedIndex = AppConfig.AudioDeviceIndex;
            cmbAudioDevice.IsEnabled = true;

            // The volume is applied again so the new output gets the current level and the slider
            // and text box show it.
            SetAudioVolume(AppConfig.AudioVolume);

            return true;

        }

        public bool LoadAudioFile(String sFilename)
        {
            try
            {

                // A missing file is reported here and leaves the previous load state as it was.
                if (!System.IO.File.Exists(sFilename))
                {
                    MessageBox.Show("File does not exist: " + sFilename, "Load Audio File Error...", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                FileInfo fInfo = new FileInfo(sFilename);

                // The extension is matched in any case, and any other one leaves no type from an
                // earlier file in place.
                audioDataType = AUDIODATA_TYPE.None;
                if (fInfo.Extension.ToLower() == ".mp3")
                {
                    audioDataType = AUDIODATA_TYPE.MP3;
                }

                if (fInfo.Extension.ToLower() == ".wav")
                {
                    audioDataType = AUDIODATA_TYPE.WAV;
                }

                // Any false result, whether from an extension other than .mp3 or .wav or from a
                // read that failed inside loadAudioFile, ends below with the type reset and
                // playbackReady false.
                if (loadAudioFile(sFilename) == true)
                {
                    return true;
                }


                audioDataType = AUDIODATA_TYPE.None;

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
                // Cleared first, so a failure at any later step leaves the gated methods inert and
                // no half-built channel is used.
                playbackReady = false;

                if (audioDataType == AUDIODATA_TYPE.None)
                {
                    return false;
                }

                // Each reader is wrapped in a WaveChannel32. waveOut plays that channel, and the
                // position, length and scrub methods read its CurrentTime and TotalTime.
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

                // The channel stays at full gain; the user's volume and mute act on waveOut
                // through SetAudioVolume.
                waveChannel.Volume = 1.0f;


                // The device has to be set before Init, because Init opens it.
                waveOut.DeviceNumber = AppConfig.AudioDeviceIndex;

                waveOut.Init(waveChannel);

                SetAudioVolume(AppConfig.AudioVolume);

                // Set only after Init and the volume step have both succeeded.
                playbackReady = true;

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could Not Load Audio File: " + sFilename + ".  Error: " + ex.Message, "Audio File Error...");
            }

            return false;
        }

        private String getSongTitle(String sFilename)
        {
            // Gives the file name with its extension, or an empty string when the file does not
            // exist.
            String sSongTitle = "";

            if (System.IO.File.Exists(sFilename))
            {
                FileInfo f1 = new FileInfo(sFilename);
                sSongTitle = f1.Name;
            }


            return sSongTitle;
        }

        private TimeSpan GetCurrentPlaybackPosition_NoInterpolation()
        {
            if (!playbackReady)
                return new TimeSpan(0);

            // Raw channel time. It changes only when a buffer is handed on, so between updates it
            // lags real playback.
            return waveChannel.CurrentTime;
        }


        public TimeSpan GetCurrentPlaybackPosition()
        {
            // introductin of Interpolation into the CurrentTime of the 
            // audio playback.  waveOut.GetTime() does not get with it in 
            // regards to returning a TimeSpan that has increasing 
            // milliseconds but the seconds are the same.
            // So the GetTime() function essentially has a distinct
            // granularity.
            // The waveChannel.currentTime returns a valid TimeSpan
            // but it is only updated after every current buffer is
            // sent to the output.  So the delay per buffer is 
            // essentially the granularity.
            // the distinct granularity in the GetTimeFunction is 
            // more than the buffer delay.   Overall the 
            // waveChannel.CurrentTime delay is usually right around
            // 30 milliseonds.  Therefore, the granualarity
            // has been boosted to 15 milliseconds give or take.

            if (!playbackReady)
                return new TimeSpan(0);


            // get the time of the current buffer being played
            // This value gets updated only after every buffer is
            // written to the audio output stream.


            TimeSpan ts1 = waveChannel.CurrentTime;

            // if this is the first time after the ts is updated
            // then set up the interpolation

            if (ts1 != lastAudioTimeSpan)
            {
                // A new channel time becomes the base for interpolation, stamped with the
                // wall-clock moment it was first seen, and is returned unchanged.
                lastAudioTimeSpan = ts1;
                lastAudioTimeTick = DateTime.Now;

                return ts1;
            }




            // Between updates while playing, the wall-clock time since the base is added. Example:
            // the channel last reported 12.000 s and 20 ms have passed, so 12.020 s is returned.
            // When paused or stopped, the raw channel time is returned.
            if (waveOut.PlaybackState == PlaybackState.Playing)
            {
                TimeSpan elapsedSinceUpdate = DateTime.Now - lastAudioTimeTick;
                return lastAudioTimeSpan + elapsedSinceUpdate;
            }


            return ts1;

        }

        public void SetCurrentPlaybackPosition(TimeSpan PlaybackPos)
        {
            if (!playbackReady)
                return;

            // Moving the channel and restarting the interpolation base together keeps the next
            // read from adding time measured from the old base.
            waveChannel.CurrentTime = PlaybackPos;

            lastAudioTimeSpan = PlaybackPos;
            lastAudioTimeTick = DateTime.Now;


        }

        private TimeSpan GetAudioLength()
        {
            if (!playbackReady)
                return new TimeSpan(0);

            // Zero when nothing is loaded; getWaveformTime and the mouse-down seek scale canvas x
            // by this length.
            return waveChannel.TotalTime;
        }


        public void StartPlayback()
        {
            if (!playbackReady)
                return;

            // Playback starts with no RTF scroll lead.
            rtfScrollAhead = 0;  // rtf scrolling lags the audio by this amount in seconds...

            // Spins on the calling thread until a running scrub clears isScrubbing. The Play
            // failure paths also clear it.
            while (isScrubbing)
            {
                // don't start playing if scrubbing hasn't finished.
            };


            // timer1 runs only during playback; PausePlayback, StopPlayback and an error stop turn
            // it off.
            timer1.Start();

            // Device controls are locked so the output cannot be switched mid-play, and the
            // visible RTF box (pop-out or main) is made read-only until pause or stop.
            cmbAudioDevice.IsEnabled = false;
            btnAudioDeviceListRefresh.IsEnabled = false;

            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                dorrivioWinEditRTFPopOut1.rtfBox1.IsReadOnly = true;
            }
            else
            {
                rtfBox1.IsReadOnly = true;
            }

            btnPlay.IsEnabled = false;
            btnPause.IsEnabled = true;
            btnRewind.IsEnabled = true;

            try
            {
                waveOut.Play();
            }
            catch (Exception ex)
            {
                // On failure the device list is rebuilt and StopPlayback puts the controls back
                // before the error is shown.
                refreshAudioDeviceList();
                StopPlayback();

                MessageBox.Show("***CHECK AUDIO DEVICES***  Error Message Detail: " + ex.Message, "AUDIO PLAYBACK ERROR");
                // Clears the scrub flag so a failed Play does not leave StartPlayback or StartScrub
                // waiting on it forever.
                isScrubbing = false;  // abort whatever scrubbing cycle might be running
            }

        }

        public void PausePlayback()
        {
            timer1.Stop();

            if (playbackReady)
            {
                // Stopping waveOut leaves the channel position where it is, so Play resumes from
                // it; StopPlayback instead rewinds to zero.
                waveOut.Stop();
                // Brings the displayed position in line with the paused channel time.
                updateAudioPos();
            }

            cmbAudioDevice.IsEnabled = true;
            btnAudioDeviceListRefresh.IsEnabled = true;

            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                dorrivioWinEditRTFPopOut1.rtfBox1.IsReadOnly = false;
            }
            else
            {
                rtfBox1.IsReadOnly = false;
            }


            btnPlay.IsEnabled = true;
            btnPause.IsEnabled = false;
            btnRewind.IsEnabled = true;

        }

        public void StopPlayback()
        {
            timer1.Stop();

            rtfScrollAhead = 0;


            if (playbackReady)
            {
                waveOut.Stop();
                // Rewinds the channel to its first byte, then the cursor display and the waveform
                // scroll return to the start.
                waveChannel.Position = 0;

                updateAudioPos();

                scrollViewWaveform.ScrollToHome();
            }

            cmbAudioDevice.IsEnabled = true;
            btnAudioDeviceListRefresh.IsEnabled = true;

            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                dorrivioWinEditRTFPopOut1.rtfBox1.IsReadOnly = false;
            }
            else
            {
                rtfBox1.IsReadOnly = false;
            }


            btnPlay.IsEnabled = true;
            btnPause.IsEnabled = false;
            btnRewind.IsEnabled = true;

        }

        // This function is the GUI which intializes and updates the values of
        // the audio sliders.  The volume will be set and is used 
        // when in playback mode.  The volume is set at the waveOut level
        // because this is the output stream.

        private void SetAudioVolume(float vol)
        {

            // The volume runs from 0 to 1 and is shown ×100. Example: 0.75 puts the slider at 75
            // and the text at "75". When muted, the output is set to 0 but the stored volume is
            // kept and still shown, with both controls disabled so it cannot be changed until
            // unmuted. The null checks let this run before the window's controls or config exist.
            if (AppConfig == null)
                return;

            AppConfig.AudioVolume = vol;

            if (AppConfig.AudioIsMuted == true)
            {
                if (waveOut != null)
                    waveOut.Volume = 0.0f;

                if (sldAudioVolume != null)
                {
                    sldAudioVolume.IsEnabled = false;
                    sldAudioVolume.Value = AppConfig.AudioVolume * 100.0f;
                }

                if (txtAudioVolume != null)
                {
                    txtAudioVolume.IsEnabled = false;
                    txtAudioVolume.Text = sldAudioVolume.Value.ToString("0");
                }


                return;
            }



            if (waveOut != null)
                waveOut.Volume = AppConfig.AudioVolume;

            if (sldAudioVolume != null)
            {
                // The value is written while the slider is disabled and then re-enabled, the same
                // pattern SelectAudioDevice uses for the combo box.
                sldAudioVolume.IsEnabled = false;

                sldAudioVolume.Value = AppConfig.AudioVolume * 100.0f;

                sldAudioVolume.IsEnabled = true;
            }

            if (txtAudioVolume != null)
            {
                txtAudioVolume.IsEnabled = false;
                txtAudioVolume.Text = (AppConfig.AudioVolume * 100.0f).ToString("0");

                txtAudioVolume.IsEnabled = true;
            }


        }

        public void StartScrub()
        {
            if (!playbackReady)
                return;

            // A scrub already running is not restarted.
            if (isScrubbing)
                return;


            isScrubbing = true;

            double d = waveChannel.CurrentTime.TotalSeconds;   // cursor position (time in seconds)

            DateTime timeStart = DateTime.Now;
            // Example: an AudioScrubLength of 0.25 plays about 250 ms of audio from the current
            // channel position.
            TimeSpan scrubLength = TimeSpan.FromSeconds(AppConfig.AudioScrubLength);   // scrub somewhat after the cursor
            DateTime timeEnd = timeStart + scrubLength;

            try
            {
                waveOut.Play();
            }
            catch (Exception ex)
            {
                refreshAudioDeviceList();
                StopPlayback();

                MessageBox.Show("***CHECK AUDIO DEVICES***  Error Message Detail: " + ex.Message, "AUDIO PLAYBACK ERROR");
                isScrubbing = false;  // abort whatever scrubbing cycle might be running

                return;
            }

            // Busy-waits on the wall clock, blocking the calling thread for the whole scrub; there
            // is no sleep or timer.
            while (DateTime.Now < timeEnd)
            {
                // keep playing for the scrub amount
            }

            // The channel is left advanced by the scrub; cnvWaveformMouseDown sets the position
            // back afterwards.
            waveOut.Stop();

            isScrubbing = false;

        }



        private void drawWaveform()
        {
            if (!playbackReady)
                return;

            // Runs on the worker thread started in initWaveformBitmap and renders the file at the
            // configured maximum pixels per second.
            dorrivioImageWaveform.DrawWaveform(dorrivioSong1.AudioFilename, AppConfig.AudioWaveformMaxPixelsPerSecond);
        }

        private void clearWaveformBitmap()
        {
            // Replaces the waveform with a black 100×100 placeholder. Bgr32 is 32 bits, so 4 bytes
            // per pixel, a 400-byte stride and a 40,000-byte buffer. Clearing the canvas drops the
            // cursor and markers, and zoom is disabled until a new bitmap exists.
            waveformIsReady = false;

            PixelFormat p = PixelFormats.Bgr32;
            int width = 100;
            int height = 100;
            int bytesPerPixel = (p.BitsPerPixel + 7) / 8;
            int stride = width * bytesPerPixel;
            byte[] pixelData = new byte[stride * height];

            bmpWaveform = BitmapSource.Create(width, height, 96.0, 96.0, p, null, pixelData, stride);
            dorrivioImageWaveform = new dorrivioImageWPF(bmpWaveform);

            // fill to black
            dorrivioImageWaveform.Fill(0, 0, 0);
            dorrivioImageWaveform.CopyTo(ref bmpWaveform);

            imgWaveform.Source = bmpWaveform;

            cnvWaveform.Children.Clear();


            btnAudioZoomIn.IsEnabled = false;
            btnAudioZoomOut.IsEnabled = false;
            btnAudioZoomFit.IsEnabled = false;
            btnAudioZoomDefault.IsEnabled = false;


        }


        private void initWaveformBitmap()
        {
            if (!playbackReady)
                return;

            waveformIsReady = false;

            PixelFormat p = PixelFormats.Bgr32;
            // Width is song seconds × pixels per second. Example: 180 s at 100 px/s gives 18,000
            // px, a 72,000-byte stride and 7,200,000 bytes for the 100-row buffer.
            int width = (int)(waveChannel.TotalTime.TotalSeconds * AppConfig.AudioWaveformMaxPixelsPerSecond);
            int height = 100;

            int bytesPerPixel = (p.BitsPerPixel + 7) / 8;
            int stride = width * bytesPerPixel;
            byte[] pixelData = new byte[stride * height];

            bmpWaveform = BitmapSource.Create(width, height, 96.0, 96.0, p, null, pixelData, stride);
            dorrivioImageWaveform = new dorrivioImageWPF(bmpWaveform);

            // fill to black
            dorrivioImageWaveform.Fill(0, 0, 0);
            dorrivioImageWaveform.CopyTo(ref bmpWaveform);

            imgWaveform.Source = bmpWaveform;

            // The waveform is drawn only when the expander is open; the bitmap stays black
            // otherwise.
            if (expWaveform.IsExpanded)
            {

                // load the waveform in another thread to prevent the 
                // load from hanging up the UI

                // show the waveform load in progress
                timerWaveFormLoad.Start();
                // The header and timerWaveFormLoad show that the background draw is in progress.
                expWaveform.Header = "Waveform Loading...";

                Thread threadWaveformLoad;
                threadWaveformLoad = new Thread(drawWaveform);
                threadWaveformLoad.Start();

            }

            // The audio cursor is a Line on cnvWaveform at audioCursorPosition, running the full
            // viewport height and coloured from the config; its own mouse handlers let it be
            // grabbed directly.
            audioCursor = new Line();
            Brush lineBrush = new SolidColorBrush(Color.FromArgb(AppConfig.AudioCursorLineA, AppConfig.AudioCursorLineR, AppConfig.AudioCursorLineG, AppConfig.AudioCursorLineB));
            audioCursor.Stroke = lineBrush;
            audioCursor.StrokeThickness = AppConfig.AudioCursorLineWidth;
            audioCursor.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

            audioCursor.X1 = audioCursorPosition;
            audioCursor.X2 = audioCursorPosition;
            audioCursor.Y1 = 0;
            audioCursor.Y2 = scrollViewWaveform.ViewportHeight;

            audioCursor.MouseMove += new MouseEventHandler(audioCursor_MouseMove);
            audioCursor.MouseDown += new MouseButtonEventHandler(audioCursor_MouseDown);
            audioCursor.MouseUp += new MouseButtonEventHandler(audioCursor_MouseUp);

            // set the mouse cursor when its on audioCursor red bar
            audioCursor.Cursor = Cursors.ScrollWE;


            // Clearing the canvas removes the previous cursor and any key-frame markers before the
            // new cursor is added; UpdateWaveform puts the markers back.
            cnvWaveform.Children.Clear();
            cnvWaveform.Children.Add(audioCursor);


            btnAudioZoomIn.IsEnabled = true;
            btnAudioZoomOut.IsEnabled = true;
            btnAudioZoomFit.IsEnabled = true;
            btnAudioZoomDefault.IsEnabled = true;




        }

        private void UpdateWaveform()
        {
            if (!playbackReady)
                return;


            // The layout is updated first so the viewport sizes read below are current.
            this.UpdateLayout();

            double yScale = scrollViewWaveform.ViewportHeight / bmpWaveform.PixelHeight;
            // Example: a 900 px viewport over an 18,000 px bitmap gives a fit of 0.05. A zoom of
            // 0.02 is raised to 0.05, so the waveform never shows narrower than the viewer.
            double xScaleFit = scrollViewWaveform.ViewportWidth / bmpWaveform.PixelWidth;       // xScale to fit waveform to width of scroll viewer

            // if the current waveform xscale is smaller than the
            // displayable fit, then set it to the fit amount.
            // The fit amount changes by the the size of the window.
            // Try experimenting with widening the window with a 
            // small waveform and then shrink the window... the small
            // waveform is fit appropriately and taken care of here.

            audioWaveformXScale = (audioWaveformXScale > xScaleFit) ? audioWaveformXScale : xScaleFit;

            // Only the scale entries are set, stretching the 100-row bitmap to the viewport height
            // and its width by the zoom.
            Matrix m = imgWaveform.LayoutTransform.Value;
            m.M11 = audioWaveformXScale;
            m.M12 = 0;

            m.M21 = 0;
            m.M22 = yScale;

            imgWaveform.LayoutTransform = new MatrixTransform(m);

            updateAudioCursor();

            ////// SONG EDIT SPECIFIC CODE ////////////////////


            // reset the textKeyFrame cursors on the waveform
            ResetTextKeyFrameCursorAll();

            // reset the dmxKeyFrame cursors on the waveform
            ResetDMXKeyFrameCursorAll();

            // Markers are rebuilt for both lists, but only the active tab's are shown: tab 0 shows
            // text key frames, tab 1 DMX key frames.
            if (tabEditMain.SelectedIndex == 0)
            {
                HideDMXKeyFrameCursors();
                ShowTextKeyFrameCursors();
            }

            if (tabEditMain.SelectedIndex == 1)
            {
                HideTextKeyFrameCursors();
                ShowDMXKeyFrameCursors();
            }

            ////// END OF SONG EDIT SPECIFIC CODE /////////////





        }

        private void ZoomInWaveform()
        {
            // 1.25 and 0.8 are reciprocals, so zooming in and then out returns to the same scale
            // unless the fit minimum raised it in between.
            audioWaveformXScale *= 1.25;
            UpdateWaveform();

        }

        private void ZoomOutWaveform()
        {
            audioWaveformXScale *= 0.8;
            UpdateWaveform();
        }

        private void ZoomFitWaveform()
        {
            // Sets the scale so the whole bitmap spans the viewport width.
            audioWaveformXScale = scrollViewWaveform.ViewportWidth / bmpWaveform.PixelWidth; // xScale to fit waveform to width of scroll viewer
            UpdateWaveform();
        }

        private void ZoomDefaultWaveform()
        {
            // Shows each bitmap pixel at half width, which UpdateWaveform still raises to the fit
            // scale if that is larger.
            audioWaveformXScale = 0.5;
            UpdateWaveform();
        }

        private void updateAudioScrollBar()
        {
            // Auto-scrolls only while playing with the waveform open, keeping the cursor near a
            // marker one fifth of the way into the viewport.
            if (!playbackReady)
                return;

            if (expWaveform.IsExpanded == false)
                return;

            if (waveOut.PlaybackState != PlaybackState.Playing)
                return;

            // Truncated to whole pixels. Example: a 1000 px viewport gives 200.
            double viewPointerPos = (int)(scrollViewWaveform.ViewportWidth / 5.0);


            double cursorDelta = audioCursorPosition - scrollViewWaveform.HorizontalOffset;

            if (cursorDelta < viewPointerPos)
                return;

            if (cursorDelta > viewPointerPos)
            {
                // The gap beyond the marker is closed in steps divided by
                // AudioWaveformScrollDelay. Example: offset 1000, cursor 1300 and delay 4 give a
                // delta of 300 and a new offset of 1000 + 100/4 = 1025.
                double newOffset = scrollViewWaveform.HorizontalOffset + (cursorDelta - viewPointerPos) / AppConfig.AudioWaveformScrollDelay;
                double cursorPixelDelta = audioCursorPosition - lastCursorPixelPosition;

                // If the new offset is below the cursor's movement since lastCursorPixelPosition,
                // the view jumps by that movement instead.
                if (newOffset < cursorPixelDelta)
                {
                    newOffset = scrollViewWaveform.HorizontalOffset + cursorPixelDelta;
                }

                // and the maximum offset is this much below the audio cursor...
                if ((audioCursorPosition - newOffset) < viewPointerPos)
                    newOffset = scrollViewWaveform.HorizontalOffset + (cursorDelta - viewPointerPos);

                scrollViewWaveform.ScrollToHorizontalOffset(newOffset);

            }

        }


        private void moveAudioScrollBarToCurrentPos()
        {
            if (!playbackReady)
                return;

            if (expWaveform.IsExpanded == false)
                return;


            double viewPointerPos = (int)(scrollViewWaveform.ViewportWidth / 5.0);
            double cursorDelta = audioCursorPosition - scrollViewWaveform.HorizontalOffset;
            // Unlike the stepped auto-scroll, this jumps at once so the cursor sits on the
            // one-fifth marker.
            double newOffset = scrollViewWaveform.HorizontalOffset + (cursorDelta - viewPointerPos);

            scrollViewWaveform.ScrollToHorizontalOffset(newOffset);

        }

        private void cnvWaveformMouseMove(double x, double y)
        {
            // The last mouse coordinates are saved even when no audio is loaded.
            iLastMouseX = x;
            iLastMouseY = y;

            if (!playbackReady)
                return;

            // Hover inside the pixel tolerance highlights the cursor and arms a cursor drag.
            // Outside it, the cursor is reset and all three mouse modes are cleared.
            if (Math.Abs(audioCursorPosition - x) <= AppConfig.AudioCursorMousePixelTolerance)
            {
                audioCursor.Stroke = Brushes.YellowGreen;
                audioCursor.StrokeThickness = 3;
                imgWaveform.Cursor = Cursors.ScrollWE;

                cursorMouseMode = dorrivioMouseMode.MouseMove;

            }
            else
            {
                audioCursor.Stroke = Brushes.Yellow;
                audioCursor.StrokeThickness = 1;
                imgWaveform.Cursor = Cursors.Cross;

                cursorMouseMode = dorrivioMouseMode.None;

                TextKeyFrameMouseMode = dorrivioMouseMode.None;
                DMXKeyFrameMouseMode = dorrivioMouseMode.None;
            }



        }

        /// <summary>
        /// A press is checked in order: first the audio cursor, then the markers of the active tab,
        /// and otherwise the press is a seek at the click position.
        /// </summary>
        private void cnvWaveformMouseDown(double x, double y)
        {

            iLastMouseX = x;
            iLastMouseY = y;

            if (!playbackReady)
                return;


            // Grabbing the cursor only arms the drag; the position changes in
            // cnvWaveformMouseDrag.
            if (Math.Abs(audioCursorPosition - x) <= AppConfig.AudioCursorMousePixelTolerance)
            {
                audioCursor.Stroke = Brushes.YellowGreen;
                audioCursor.StrokeThickness = 3;
                imgWaveform.Cursor = Cursors.ScrollWE;

                cursorMouseMode = dorrivioMouseMode.MouseDown;

                return;
            }

            if (tabEditMain.SelectedIndex == 0)
            {

                TextKeyFrameMouseMode = dorrivioMouseMode.None;
                imgWaveform.Cursor = Cursors.Cross;

                // The first marker in list order within the tolerance wins. Shift extends a range
                // to it, Ctrl adds it, and a plain click selects it alone.
                for (int c = 0; c < dorrivioSong1.TextKeyFrameList.NumKeyFrames; c++)
                {
                    if (Math.Abs(dorrivioSong1.TextKeyFrameList.KeyFrames[c].cursorX - x) <= AppConfig.AudioCursorMousePixelTolerance)
                    {

                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            AddTextKeyFrameRangeToSelection(c);
                        }
                        else
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            AddTextKeyFrameToSelection(c);
                        }
                        else
                        {
                            SelectTextKeyFrame(c);
                        }

                        TextKeyFrameMouseMode = dorrivioMouseMode.MouseDown;

                        audioCursor.Stroke = Brushes.Yellow;
                        audioCursor.StrokeThickness = 1;
                        imgWaveform.Cursor = Cursors.ScrollWE;

                        cursorMouseMode = dorrivioMouseMode.None;

                        return;

                    }
                }
            }

            if (tabEditMain.SelectedIndex == 1)
            {

                DMXKeyFrameMouseMode = dorrivioMouseMode.None;
                imgWaveform.Cursor = Cursors.Cross;

                for (int c = 0; c < dorrivioSong1.DMXKeyFrameList.NumKeyFrames; c++)
                {
                    if (Math.Abs(dorrivioSong1.DMXKeyFrameList.KeyFrames[c].cursorX - x) <= AppConfig.AudioCursorMousePixelTolerance)
                    {

                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            AddDMXKeyFrameRangeToSelection(c);
                        }
                        else
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            AddDMXKeyFrameToSelection(c);
                        }
                        else
                        {
                            SelectDMXKeyFrame(c);
                        }

                        DMXKeyFrameMouseMode = dorrivioMouseMode.MouseDown;

                        audioCursor.Stroke = Brushes.Yellow;
                        audioCursor.StrokeThickness = 1;
                        imgWaveform.Cursor = Cursors.ScrollWE;

                        cursorMouseMode = dorrivioMouseMode.None;

                        return;

                    }
                }
            }

            // A click on empty waveform drops any key-frame selection on both lists before
            // seeking.
            if (SelectedTextKeyFrameIndex.Length > 0)
            {
                SelectedTextKeyFrameIndex = new int[0];
                ResetTextKeyFrameList();
            }

            if (SelectedDMXKeyFrameIndex.Length > 0)
            {
                SelectedDMXKeyFrameIndex = new int[0];
                ResetDMXKeyFrameList();
            }



            cursorMouseMode = dorrivioMouseMode.MouseDown;

            audioCursor.Stroke = Brushes.YellowGreen;
            audioCursor.StrokeThickness = 3;
            imgWaveform.Cursor = Cursors.ScrollWE;

            TimeSpan audioLength = GetAudioLength();
            // x is taken as a fraction of the canvas width. Example: x = 450 on a 900 px canvas in
            // a 200 s song gives 100 s.
            TimeSpan newPlaybackPos = TimeSpan.FromSeconds(x / this.cnvWaveform.ActualWidth * audioLength.TotalSeconds);
            SetCurrentPlaybackPosition(newPlaybackPos);

            updateAudioPos();

            StartScrub();

            // StartScrub plays forward for the scrub length, so the position is set again
            // afterwards to leave the playhead where the user clicked rather than where the scrub
            // ended.
            SetCurrentPlaybackPosition(newPlaybackPos);

        }

        // The time at a waveform x position; the canvas width is the scale, so zoom is folded in.
        private TimeSpan getWaveformTime(double x)
        {
            // Clamped so drags past either edge stop at the ends. Example: x = -10 gives 0, and x
            // = 1200 on a 900 px canvas gives the full length.
            double dFraction = Math.Clamp(x / this.cnvWaveform.ActualWidth, 0.0, 1.0);
            return TimeSpan.FromSeconds(dFraction * GetAudioLength().TotalSeconds);
        }

        /// <summary>
        /// A drag moves the audio cursor with the play position, or moves the grabbed key-frame
        /// marker; the marker's new time is set when the button is released.
        /// </summary>
        private void cnvWaveformMouseDrag(double x, double y)
        {
            iLastMouseX = x;
            iLastMouseY = y;

            if (!playbackReady)
                return;

            // A cursor press turns into a drag that seeks continuously; it takes priority over
            // key-frame drags.
            if ((cursorMouseMode == dorrivioMouseMode.MouseDown) || (cursorMouseMode == dorrivioMouseMode.MouseDrag))
            {
                cursorMouseMode = dorrivioMouseMode.MouseDrag;
                SetCurrentPlaybackPosition(getWaveformTime(x));
                updateAudioPos();
                return;
            }

            // Only the first selected key frame's marker moves, by its offset from cursorX. Its
            // stored time changes only on release.
            if (((TextKeyFrameMouseMode == dorrivioMouseMode.MouseDown) || (TextKeyFrameMouseMode == dorrivioMouseMode.MouseDrag)) && (SelectedTextKeyFrameIndex.Length > 0))
            {
                TextKeyFrameMouseMode = dorrivioMouseMode.MouseDrag;
                dorrivioTextKeyFrame TextKeyFrame = dorrivioSong1.TextKeyFrameList.KeyFrames[SelectedTextKeyFrameIndex[0]];
                Canvas.SetLeft(TextKeyFrame.Cursor, x - TextKeyFrame.cursorX);
                return;
            }

            if (((DMXKeyFrameMouseMode == dorrivioMouseMode.MouseDown) || (DMXKeyFrameMouseMode == dorrivioMouseMode.MouseDrag)) && (SelectedDMXKeyFrameIndex.Length > 0))
            {
                DMXKeyFrameMouseMode = dorrivioMouseMode.MouseDrag;
                dorrivioDMXKeyFrame DMXKeyFrame = dorrivioSong1.DMXKeyFrameList.KeyFrames[SelectedDMXKeyFrameIndex[0]];
                Canvas.SetLeft(DMXKeyFrame.Cursor, x - DMXKeyFrame.cursorX);
            }
        }

        /// <summary>
        /// Ends a press or drag: a dragged key frame takes the time under the mouse (with an undo
        /// snapshot), then all three mouse modes go back to None.
        /// </summary>
        private void cnvWaveformMouseUp(double x, double y)
        {
            iLastMouseX = x;
            iLastMouseY = y;

            if (playbackReady && (TextKeyFrameMouseMode == dorrivioMouseMode.MouseDrag) && (SelectedTextKeyFrameIndex.Length > 0))
            {
                // The undo snapshot is a copy of the song taken before the time changes.
                songUndo = new dorrivioBTWSong(dorrivioSong1);
                undoMode = dorrivioUndoMode.TextKeyFrame;
                mnuUndo.Header = "Undo Text Key Frame Change";
                mnuUndo.IsEnabled = true;

                // SetTimeTrackIndex returns the frame's new index, which replaces the selected one
                // so the selection follows the frame.
                SelectedTextKeyFrameIndex[0] = dorrivioSong1.TextKeyFrameList.SetTimeTrackIndex(SelectedTextKeyFrameIndex[0], getWaveformTime(x));
                ResetTextKeyFrameList();
                SongSaveNeeded(true);
            }

            if (playbackReady && (DMXKeyFrameMouseMode == dorrivioMouseMode.MouseDrag) && (SelectedDMXKeyFrameIndex.Length > 0))
            {
                songUndo = new dorrivioBTWSong(dorrivioSong1);
                undoMode = dorrivioUndoMode.DMXKeyFrame;
                mnuUndo.Header = "Undo DMX Key Frame Change";
                mnuUndo.IsEnabled = true;

                SelectedDMXKeyFrameIndex[0] = dorrivioSong1.DMXKeyFrameList.SetTimeTrackIndex(SelectedDMXKeyFrameIndex[0], getWaveformTime(x));
                ResetDMXKeyFrameList();
                SongSaveNeeded(true);
            }

            // All modes are cleared on every release, so the next drag needs a fresh press.
            cursorMouseMode = dorrivioMouseMode.None;
            TextKeyFrameMouseMode = dorrivioMouseMode.None;
            DMXKeyFrameMouseMode = dorrivioMouseMode.None;
        }

        // Runs after every waveOut stop (pause, stop, scrub, device change); only a stop caused by
        // an error is reported, and playback is never restarted here.
        private void PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                // Only the timer and the device and play controls are reset here before the error
                // is shown.
                timer1.Stop();

                cmbAudioDevice.IsEnabled = true;
                btnAudioDeviceListRefresh.IsEnabled = true;
                btnPlay.IsEnabled = true;
                btnPause.IsEnabled = false;

                MessageBox.Show("***CHECK AUDIO DEVICES***  Error Message Detail: " + e.Exception.Message, "AUDIO PLAYBACK ERROR");
            }
        }

        private void muteFadeOutTimer1_Tick(object sender, EventArgs e)
        {
            // Each tick moves the fade one step toward silence; the timer stops when StepFade
            // returns true.
            if (dorrivioPanicMute.StepFade(waveOut, waveChannel, AppConfig, true))
            {
                muteFadeOutTimer1.Stop();
            }
        }

        private void muteFadeInTimer1_Tick(object sender, EventArgs e)
        {
            // Same stepping as the fade-out, with false passed to fade back in; the timer stops
            // once StepFade returns true.
            if (dorrivioPanicMute.StepFade(waveOut, waveChannel, AppConfig, false))
            {
                muteFadeInTimer1.Stop();
            }
        }
    }
}
