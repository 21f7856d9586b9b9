/*
 * Handles the main editor window's lifecycle, keyboard shortcuts, audio panel and waveform mouse
 * input, and passes most work to helpers defined elsewhere in the partial class. On load it sets
 * up the lyric text editor, resets every unsaved-change flag and, if configured, starts DMX
 * output. On close it stops playback and devices, asks about each kind of unsaved data, and then
 * saves window layout and config. During playback, timer1 calls updateAudioPos, which derives a
 * 0–1 position factor that moves the scrub slider, the waveform cursor, the text scroll and the
 * DMX output together. The waveform is drawn on a background thread, and timerWaveFormLoad polls
 * its progress.
 */
using NAudio.Wave;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BackingTrackWorkstation
{
    public partial class dorrivioWinEditMain : Window
    {
        /// <summary>
        /// Runs once when the window has loaded. It builds the initial editor state and then clears
        /// the unsaved-change flags, so the setup itself never counts as an edit.
        /// </summary>
        private void dorrivioWinEditMain1_Loaded(object sender, RoutedEventArgs e)
        {
            // set RTF Window pop-out or In-line
            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                // The configuration decides where the text editor lives: in a separate pop-out
                // window or in an inline panel. Later steps write to whichever editor was chosen
                // here.
                ShowRTFPopOut();
            }
            else
            {
                ShowRTFPanel();
            }

            // update song info
            updateSongInfo_All();

            // set RTF colour and font
            SetRTFTextColor(Color.FromRgb(AppConfig.RTFTextColorR, AppConfig.RTFTextColorG, AppConfig.RTFTextColorB));
            // Colours are stored in the config as separate R, G and B bytes and are combined here.
            SetRTFBackgroundColor(Color.FromRgb(AppConfig.RTFBackgroundR, AppConfig.RTFBackgroundG, AppConfig.RTFBackgroundB));

            // do not save this initial set-up
            isSaveNeeded = false;
            // Both flags are cleared because the song-info and colour calls above may have set
            // them.
            isRTFSaveNeeded = false;

            // set focus to song name textbox
            txtSongName.Focus();

            // clear RTF text edit box
            if (!AppConfig.IsRTFPopOutWindowShownEM)
            {
                // The inline editor gets its first font entry selected, an empty document, and the
                // first installed system typeface.
                cmbRtfFont.SelectedIndex = 0;
                rtfBox1.Document.Blocks.Clear();
                rtfBox1.Document.FontFamily = Fonts.SystemTypefaces.ElementAt(0).FontFamily;
            }
            else
            {
                // The same reset is applied to the pop-out editor's own combo box and text box,
                // because that editor is the active one in this branch.
                dorrivioWinEditRTFPopOut1.cmbRtfFont.SelectedIndex = 0;
                dorrivioWinEditRTFPopOut1.rtfBox1.Document.Blocks.Clear();
                dorrivioWinEditRTFPopOut1.rtfBox1.Document.FontFamily = Fonts.SystemTypefaces.ElementAt(0).FontFamily;
            }

            // The save-state helpers are called again after the text box is cleared, since
            // clearing the document can count as a change.
            RTFSaveNeeded(false);
            SongSaveNeeded(false);
            EnumerateCMBNote();
            EnumerateCMBTransition();

            // The repeat checkbox is disabled while its value is loaded from the sequence and
            // enabled again afterwards. Change handlers in this file follow the same rule and
            // ignore changes while their control is disabled.
            chkRepeat.IsEnabled = false;
            if (dorrivioDMXSeq1.bRepeat)
            {
                chkRepeat.IsChecked = true;
            }
            else
            {
                chkRepeat.IsChecked = false;
            }
            chkRepeat.IsEnabled = true;

            // The sequence name is loaded the same way: the save flag is cleared first, and the
            // text box is disabled while its text is set.
            _setDMXSeqSaveNeeded(false);
            txtDMXSeqName.IsEnabled = false;
            txtDMXSeqName.Text = dorrivioDMXSeq1.sName;
            txtDMXSeqName.IsEnabled = true;

            // init DMX controller 
            if (AppConfig.DMX.bDMXon)
            {
                // The DMX device is started only if it is not already running. The default scene
                // is shown in either case whenever DMX is enabled in the config.
                if (!bDMXon())
                {
                    startDMX();
                }
                ShowDefaultScene();
            }
        }
        /// <summary>
        /// Handles the close request. Setting e.Cancel aborts the close. Playback, DMX and the
        /// gamepad are stopped before any save prompt, so they are already stopped even if a prompt
        /// below cancels the close.
        /// </summary>
        private void dorrivioWinEditMain1_Closing(object sender, CancelEventArgs e)
        {
            // Stop Song playback
            StopPlayback();

            // Stop DMX Device
            stopDMX();

            // Release Gamepad Resources
            if (AppConfig.Gamepad != null)
            {
                // The gamepad is disconnected only when one has been configured.
                AppConfig.Gamepad.Disconnect();
            }

            // check for unsaved RTF
            if (isRTFSaveNeeded)
            {
                // The text prompt works differently from the others. After Yes the text is saved
                // and the close is still cancelled, so the window stays open. After Cancel the
                // close is aborted. After No the close goes on to the next check.
                MessageBoxResult result = MessageBox.Show("Changes have been made to the text. Do you want to save the Text File?", "Save Text Changes?", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    if (SaveRTF())
                    {
                        MessageBox.Show(dorrivioSong1.TextFileTitle + " saved successfully.", "Text File Saved...");
                    }
                    e.Cancel = true;
                    return;
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // check for unsaved song
            if (isSaveNeeded)
            {
                // For the song, set list, scene and sequence prompts, Yes saves and lets the close
                // continue, Cancel aborts the close, and No moves on without saving.
                MessageBoxResult result = MessageBox.Show("Do you want to save song changes?", "Save Song Changes...", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    // If the song has no existing file yet, Save As is used so that the user can
                    // pick a path.
                    if (File.Exists(dorrivioSong1.SongDataFilename))
                    {
                        saveBTWSong(dorrivioSong1.SongDataFilename);
                    }
                    else
                    {
                        saveBTWSongAs();
                    }
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // check for unsaved setlist
            if (isSetlistSaveNeeded)
            {
                MessageBoxResult result = MessageBox.Show("Do you want to save set list changes?", "Save Set List Changes...", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    saveSetlist();
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // check for unsaved DMX scene
            if (isDMXSceneSaveNeeded)
            {
                MessageBoxResult result = MessageBox.Show("Do you want to save DMX scene changes?", "Save DMX Scene Changes...", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    // The same existing-file test chooses between a direct save and Save As for
                    // the DMX scene.
                    if (File.Exists(dorrivioDMXScene1.sFilename))
                    {
                        SaveDMXScene(dorrivioDMXScene1.sFilename);
                    }
                    else
                    {
                        SaveDMXSceneAs();
                    }
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // check for unsaved DMX sequence
            if (isDMXSeqSaveNeeded)
            {
                MessageBoxResult result = MessageBox.Show("Do you want to save DMX sequence changes?", "Save DMX Sequence Changes...", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    // The DMX sequence also goes through the same direct-save or Save As choice.
                    if (File.Exists(dorrivioDMXSeq1.sFilename))
                    {
                        SaveDMXSeq(dorrivioDMXSeq1.sFilename);
                    }
                    else
                    {
                        SaveDMXSeqAs();
                    }
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // issue a stop command
            waveOut.Stop();
            // The output device is stopped and disposed only after every prompt has agreed to
            // close. A cancelled close therefore leaves the audio output usable.
            waveOut.Dispose();

            // capture form position and size
            AppConfig.CaptureMainWindowEM(this);
            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                AppConfig.CapturePopOutWindowEM(dorrivioWinEditRTFPopOut1);
            }

            // write-out config settings
            AppConfig.AppConfigName = "User App Config";
            // The config name is set to "User App Config" before it is written.
            AppConfig.WriteCFG();

            // close the pop-out RTF Editing window
            if (dorrivioWinEditRTFPopOut1 != null)
            {
                // The pop-out window is closed last, after its position has been captured above.
                dorrivioWinEditRTFPopOut1.Close();
            }
        }
        /// <summary>
        /// Keyboard shortcuts are handled on key release. Ctrl combinations are tested first. Media
        /// keys come next and work whatever has focus. Plain keys such as Space and the arrow keys
        /// are handled only when no text-entry field has focus.
        /// </summary>
        private void dorrivioWinEditMain1_KeyUp(object sender, KeyEventArgs e)
        {
            // Either Ctrl key counts. The checks inside look at the selected tab, so the same
            // letter does different things on different tabs.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                // exit
                if (e.Key == Key.Q)
                {
                    if (dorrivioImageWaveform != null)
                    {
                        // Before the window closes, IsWaveformDrawCancelled is set on the waveform
                        // renderer, which the background draw thread reads.
                        dorrivioImageWaveform.IsWaveformDrawCancelled = true;
                    }
                    this.Close();
                }

                // undo
                if (e.Key == Key.Z)
                {
                    Undo();
                    e.Handled = true;
                }

                // add text/lyrics key frame
                if (tabEditMain.SelectedIndex == 0)
                {
                    if (e.Key == Key.K)
                    {
                        // On tab 0, the text/lyrics tab, Ctrl+K adds a text key frame at the
                        // current position.
                        addTextKeyFrame();
                    }
                }

                // add dmx key frame
                if (tabEditMain.SelectedIndex == 1)
                {
                    // On tab 1, the DMX tab, Ctrl+C, Ctrl+V and Ctrl+K copy, paste and add DMX key
                    // frames.
                    if (e.Key == Key.C)
                    {
                        CopyDMXKeyframes();
                        e.Handled = true;
                    }
                    if (e.Key == Key.V)
                    {
                        PasteDMXKeyframes();
                        e.Handled = true;
                    }
                    if (e.Key == Key.K)
                    {
                        addDMXKeyFrame();
                        e.Handled = true;
                    }
                }
            }

            // play
            if (e.Key == Key.MediaPlayPause)
            {
                // Each transport key does nothing until audio has been loaded and playbackReady is
                // set.
                if (!playbackReady)
                {
                    return;
                }
                // The play/pause media key toggles between play and pause based on the output
                // device's current state.
                if (waveOut.PlaybackState == PlaybackState.Playing)
                {
                    PausePlayback();
                }
                else
                {
                    StartPlayback();
                }
                e.Handled = true;
            }

            // stop
            if (e.Key == Key.MediaStop)
            {
                if (!playbackReady)
                {
                    return;
                }
                StopPlayback();
                e.Handled = true;
            }

            // play
            if (e.Key == Key.Play)
            {
                if (!playbackReady)
                {
                    return;
                }
                StartPlayback();
                e.Handled = true;
            }

            // pause
            if (e.Key == Key.Pause)
            {
                if (!playbackReady)
                {
                    return;
                }
                PausePlayback();
                e.Handled = true;
            }

            // selectNextSong
            if (e.Key == Key.MediaNextTrack)
            {
                selectNextSong();
                e.Handled = true;
            }

            // selectPrevSong
            if (e.Key == Key.MediaPreviousTrack)
            {
                selectPrevSong();
                e.Handled = true;
            }

            // Once a text-entry field has focus, handling stops here so that Space, arrows and
            // Page keys go to typing. The text box is skipped only while it is editable; when it
            // is read-only the shortcuts below still apply.
            if (txtAudioFile.IsFocused)
            {
                return;
            }
            if (txtAudioVolume.IsFocused)
            {
                return;
            }
            if (txtSongName.IsFocused)
            {
                return;
            }
            if (txtTempo.IsFocused)
            {
                return;
            }
            if (txtTextName.IsFocused)
            {
                return;
            }
            if (rtfBox1.IsFocused && !rtfBox1.IsReadOnly)
            {
                return;
            }

            // play
            if (e.Key == Key.Space)
            {
                if (!playbackReady)
                {
                    return;
                }
                // Space toggles play and pause, like the play/pause media key.
                if (waveOut.PlaybackState == PlaybackState.Playing)
                {
                    PausePlayback();
                }
                else
                {
                    StartPlayback();
                }
                e.Handled = true;
            }

            // stop
            if (e.Key == Key.Left)
            {
                // The Left arrow calls StopPlayback, the same as the Stop media key.
                if (!playbackReady)
                {
                    return;
                }
                StopPlayback();
                e.Handled = true;
            }

            // play
            if (e.Key == Key.Play)
            {
                if (!playbackReady)
                {
                    return;
                }
                StartPlayback();
                e.Handled = true;
            }

            // pause
            if (e.Key == Key.Pause)
            {
                if (!playbackReady)
                {
                    return;
                }
                PausePlayback();
                e.Handled = true;
            }

            // selectNextSong
            if (e.Key == Key.Down || e.Key == Key.PageDown)
            {
                // Down/PageDown and Up/PageUp move through the song list, the same as the next and
                // previous track media keys.
                selectNextSong();
                e.Handled = true;
            }

            // selectPrevSong
            if (e.Key == Key.Up || e.Key == Key.PageUp)
            {
                selectPrevSong();
                e.Handled = true;
            }

            // init main window
            if (e.Key == Key.F2)
            {
                // F2 puts the main window back to its initial rectangle.
                initNewMainWindowRect();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Saves the text first and then the song. The song is saved straight to its file if that
        /// file exists, and otherwise goes through Save As.
        /// </summary>
        private void mnuSaveAll_Click(object sender, RoutedEventArgs e)
        {

            SaveRTF();
            if (File.Exists(dorrivioSong1.SongDataFilename))
            {
                saveBTWSong(dorrivioSong1.SongDataFilename);
            }
            else
            {
                saveBTWSongAs();
            }
        }
        private void mnuImportAudio_Click(object sender, RoutedEventArgs e)
        {
            ImportAudioFile_dlg();
        }
        private void grdAudioControlsGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Row 1 of grdMainGrid holds the audio panel. Its height is copied to the config
            // whenever the panel resizes, so the height persists.
            AppConfig.AudioPanelGridLength = getAudioPanelSize();
        }
        /// <summary>
        /// A double-click on the splitter sets the audio row to 175 pixels when the waveform is
        /// shown, or 50 pixels when it is collapsed.
        /// </summary>
        private void grdHorizSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (expWaveform.IsExpanded)
            {
                setAudioPanelSize(new GridLength(175));
            }
            else
            {
                setAudioPanelSize(new GridLength(50));
            }

        }
        private void setAudioPanelSize(GridLength PanelSize)
        {
            grdMainGrid.RowDefinitions[1].Height = PanelSize;
        }
        private GridLength getAudioPanelSize()
        {
            return grdMainGrid.RowDefinitions[1].Height;
        }
        private void mnuUndo_Click(object sender, RoutedEventArgs e)
        {
            Undo();
        }
        /// <summary>
        /// Applies the single stored undo snapshot chosen by undoMode. Song fields come from
        /// songUndo, and set list and DMX data come from their own undo copies. Each Set call
        /// restores one kind of data.
        /// </summary>
        private void Undo()
        {
            if (undoMode == dorrivioUndoMode.Tempo)
            {
                SetTempo(songUndo.Tempo);
            }
            else if (undoMode == dorrivioUndoMode.SongName)
            {
                SetSongName(songUndo.SongName);
            }
            else if (undoMode == dorrivioUndoMode.AudioFile)
            {
                // Undoing an audio change reloads the earlier file through importAudioFile. That
                // call takes a new snapshot, so a second undo switches back again.
                importAudioFile(songUndo.AudioFilename);
            }
            else if (undoMode == dorrivioUndoMode.TextFileTitle)
            {
                SetTextFileTitle(songUndo.TextFileTitle);
            }
            else if (undoMode == dorrivioUndoMode.TextKeyFrame)
            {
                // The line count is restored with the keyframes since the keyframes refer to text
                // line positions. It is read first, because SetTextKeyFrames re-takes songUndo.
                int iUndoTextLineCount = songUndo.TextLineCount;
                SetTextKeyFrames(songUndo.TextKeyFrameList);
                dorrivioSong1.TextLineCount = iUndoTextLineCount;
            }
            else if (undoMode == dorrivioUndoMode.DMXKeyFrame)
            {
                // DMX key frames are restored from the same song snapshot as the text fields.
                SetDMXKeyFrames(songUndo.DMXKeyFrameList);
            }
            else if (undoMode == dorrivioUndoMode.Setlist)
            {
                SetSetlist(setlistUndo);
            }

            // venue
            else if (undoMode == dorrivioUndoMode.DMXVenueSettings)
            {
                SetDMXVenueSettings(dorrivioVenueDMXSettingsUndo);
            }
            else if (undoMode == dorrivioUndoMode.DMXScene)
            {
                SetDMXScene(dorrivioDMXSceneUndo);
            }
            else if (undoMode == dorrivioUndoMode.DMXSeq)
            {
                SetDMXSeq(dorrivioDMXseqUndo);
            }
            else if (undoMode == dorrivioUndoMode.DMXDefaultScene)
            {
                // After the default scene is restored, it is sent to the lights again and its name
                // is shown with the name box disabled, so the change is not taken as a user edit.
                SetDMXDefaultScene(dorrivioDMXDefaultSceneUndo);
                ShowDefaultScene();
                txtDMXSceneName.IsEnabled = false;
                txtDMXSceneName.Text = AppConfig.DMX.DefaultDMXScene.sName;
                txtDMXSceneName.IsEnabled = true;
            }
        }
        private void mnuAppInfo_Click(object sender, RoutedEventArgs e)
        {
            dorrivioWinAppInfo AppInfoDialog = new dorrivioWinAppInfo();
            AppInfoDialog.ShowDialog();
        }
        private void tabEditMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            showKeyFrameCursors();
        }
        /// <summary>
        /// Only the selected tab's key-frame cursors are shown: tab 0 shows text cursors, tab 1
        /// shows DMX cursors, and any other tab hides both. An index of -1, meaning no tab is
        /// selected, leaves the cursors as they are.
        /// </summary>
        private void showKeyFrameCursors()
        {
            if (tabEditMain.SelectedIndex < 0)
            {
                return;
            }

            if (tabEditMain.SelectedIndex == 0)
            {
                HideDMXKeyFrameCursors();
                ShowTextKeyFrameCursors();

            }
            else if (tabEditMain.SelectedIndex == 1)
            {
                HideTextKeyFrameCursors();
                ShowDMXKeyFrameCursors();
            }
            else
            {
                HideTextKeyFrameCursors();
                HideDMXKeyFrameCursors();
            }

        }
        private void BtnLoadAudioFile_Click(object sender, RoutedEventArgs e)
        {
            ImportAudioFile_dlg();
        }
        private void txtAudioFile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ImportAudioFile_dlg();
        }
        /// <summary>
        /// Playback is stopped before the file picker opens. The picker starts in the folder of the
        /// current audio file with that file preselected. If there is no current file it tries the
        /// audio folder, then the user folder, then the application folder.
        /// </summary>
        private void ImportAudioFile_dlg()
        {
            StopPlayback();

            // identify audio file
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Audio files (*.mp3);(*.wav)|*.mp3;*.wav|All files (*.*)|*.*";
            try
            {
                if (File.Exists(dorrivioSong1.AudioFilename))
                {
                    dlg.InitialDirectory = new FileInfo(dorrivioSong1.AudioFilename).Directory.FullName;
                    string strFilename = System.IO.Path.GetFileName(dorrivioSong1.AudioFilename);
                    dlg.FileName = strFilename;
                }
                else
                {
                    if (Directory.Exists(AppConfig.BTWAudioFilesFolder))
                    {
                        dlg.InitialDirectory = AppConfig.BTWAudioFilesFolder;
                    }
                    else if (Directory.Exists(AppConfig.BTWUserFolder))
                    {
                        dlg.InitialDirectory = AppConfig.BTWUserFolder;
                    }
                    else
                    {
                        dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    dlg.FileName = dorrivioSong1.AudioFileTitle;
                }
            }
            catch (Exception ex)
            {
                // An error while working out the folder is shown to the user, but the dialog still
                // opens, using whatever settings were applied.
                MessageBox.Show("Error: " + ex.Message, "File Directory Error...");
            }
            // ShowDialog returns a nullable bool, and a null result counts as cancelled.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                importAudioFile(dlg.FileName);
            }
        }
        /// <summary>
        /// Loads an audio file and makes the song use it. It returns false and changes nothing if
        /// LoadAudioFile fails.
        /// </summary>
        private bool importAudioFile(string filename)
        {
            bool playbackReadyPrev = playbackReady;
            if (LoadAudioFile(filename))
            {
                // update undo object
                if (playbackReadyPrev)
                {
                    songUndo = new dorrivioBTWSong(dorrivioSong1);
                    undoMode = dorrivioUndoMode.AudioFile;
                    mnuUndo.Header = "Undo Audio File Change";
                    mnuUndo.IsEnabled = true;
                }

                // set song title and filename
                dorrivioSong1.AudioFilename = filename;
                dorrivioSong1.AudioFileTitle = getSongTitle(filename);
                txtAudioFile.Text = dorrivioSong1.AudioFileTitle;

                // set song name if not set
                if (dorrivioSong1.SongName == "")
                {
                    // When the song has no name, it is named after the audio title with its last
                    // four characters removed. For example, "Intro.mp3" becomes "Intro".
                    txtSongName.Text = dorrivioSong1.AudioFileTitle.Substring(0, dorrivioSong1.AudioFileTitle.Length - 4);
                    dorrivioSong1.SongName = txtSongName.Text;
                }

                // set text filename title if not set
                if (dorrivioSong1.TextFileTitle == "")
                {
                    // An empty text title is filled the same way and drawn in the alert colour to
                    // show it has not been saved.
                    txtTextName.Text = dorrivioSong1.AudioFileTitle.Substring(0, dorrivioSong1.AudioFileTitle.Length - 4);
                    dorrivioSong1.TextFileTitle = txtTextName.Text;
                    txtTextName.Foreground = new SolidColorBrush(Color.FromRgb(AppConfig.TextColorAlertR, AppConfig.TextColorAlertG, AppConfig.TextColorAlertB));
                }

                // set song length in song
                dorrivioSong1.SetSongLength(GetAudioLength());

                // init waveform image
                initWaveformBitmap();

                // show waveform if closed
                if (!expWaveform.IsExpanded)
                {
                    expWaveform.IsExpanded = true;
                }
                // A layout pass is forced so that element sizes include the waveform that may have
                // just been expanded, before the key-frame lists and cursors are rebuilt.
                this.UpdateLayout();

                // update text key-frame cues
                updateAutoAddedTextKeyFrames();

                ResetTextKeyFrameList();
                ResetDMXKeyFrameList();
                showKeyFrameCursors();

                // Any successful load marks the song as unsaved and turns its name text to the
                // alert colour.
                isSaveNeeded = true;
                txtSongName.Foreground = new SolidColorBrush(Color.FromRgb(AppConfig.TextColorAlertR, AppConfig.TextColorAlertG, AppConfig.TextColorAlertB));
                return true;
            }
            return false;
        }
        private void CmbAudioDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Device changes made while the combo box is disabled, such as programmatic fills, are
            // ignored.
            if (cmbAudioDevice.IsEnabled)
            {
                SelectAudioDevice(cmbAudioDevice.SelectedIndex);
            }
        }
        private void SldAudioVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sldAudioVolume.IsEnabled)
            {
                // The slider's 0–100 range is scaled to a 0–1 volume. For example, 80 becomes 0.8.
                SetAudioVolume((float)(sldAudioVolume.Value / 100d));
            }
        }
        /// <summary>
        /// Toggles the stored mute flag, swaps the button glyph, and applies the stored volume
        /// again after the flag change.
        /// </summary>
        private void BtnMute_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.AudioIsMuted)
            {
                AppConfig.AudioIsMuted = false;
                btnMute.Content = "\uE15D";
            }
            else
            {
                AppConfig.AudioIsMuted = true;
                btnMute.Content = "\uE198";
            }
            SetAudioVolume(AppConfig.AudioVolume);
        }
        /// <summary>
        /// Accepts only a whole number from 0 to 100. For example, "65" becomes 0.65. Anything else
        /// puts the text back to the stored volume, so 0.4 is shown as "40".
        /// </summary>
        private void TxtAudioVolume_LostFocus(object sender, RoutedEventArgs e)
        {
            int intValue;
            if (Int32.TryParse(txtAudioVolume.Text, out intValue))
            {
                if (intValue >= 0 && intValue <= 100)
                {
                    SetAudioVolume(intValue / 100f);
                    return;
                }
            }
            txtAudioVolume.IsEnabled = false;
            txtAudioVolume.Text = (AppConfig.AudioVolume * 100f).ToString("0");
            txtAudioVolume.IsEnabled = true;
        }
        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            // After any transport button is used with audio loaded, keyboard focus moves from the
            // button to the waveform expander.
            StartPlayback();
            if (playbackReady)
            {
                expWaveform.Focus();
            }
        }
        private void BtnPause_Click(object sender, RoutedEventArgs e)
        {
            PausePlayback();
            if (playbackReady)
            {
                expWaveform.Focus();
            }
        }
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            StopPlayback();
            if (playbackReady)
            {
                expWaveform.Focus();
            }
        }
        private void btnRewind_Click(object sender, RoutedEventArgs e)
        {
            StopPlayback();
            if (playbackReady)
            {
                expWaveform.Focus();
            }
        }
        /// <summary>
        /// A mouse-down on the rewind button stops playback straight away, without waiting for the
        /// click.
        /// </summary>
        private void btnRewind_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StopPlayback();
            if (playbackReady)
            {
                expWaveform.Focus();
            }
        }
        /// <summary>
        /// Seeks when the user moves the scrub slider. It ignores programmatic updates, which
        /// happen while the slider is disabled, and any change during playback.
        /// </summary>
        private void SldAudioScrub_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!sldAudioScrub.IsEnabled)
            {
                return;
            }
            if (waveOut.PlaybackState == PlaybackState.Playing)
            {
                return;
            }
            sldAudioScrub.IsEnabled = false;
            TimeSpan audioLength = GetAudioLength();
            // The slider value is a percentage of the track. For example, 25 on a 200-second track
            // gives 50 seconds.
            TimeSpan newPosition = TimeSpan.FromSeconds((sldAudioScrub.Value / 100) * audioLength.TotalSeconds);
            SetCurrentPlaybackPosition(newPosition);
            updateAudioPos();
            StartScrub();
            // The position is set once before updateAudioPos so the display matches the slider,
            // and set again after StartScrub so the stored position is still the slider target.
            SetCurrentPlaybackPosition(newPosition);
            sldAudioScrub.IsEnabled = true;
        }
        private void SldAudioScrub_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!sldAudioScrub.IsEnabled)
            {
                return;
            }
            // Playback is paused on mouse press, because the ValueChanged handler ignores changes
            // while audio is playing.
            if (waveOut.PlaybackState == PlaybackState.Playing)
            {
                PausePlayback();
            }
        }
        private void ExpWaveform_Expanded(object sender, RoutedEventArgs e)
        {
            // Without loaded audio the expander closes again at once, so the waveform can only be
            // opened once audio is loaded.
            if (!playbackReady)
            {
                expWaveform.IsExpanded = false;
                sldAudioScrub.Focus();
                return;
            }
            if (!waveformIsReady)
            {
                // The first time the waveform is opened, drawWaveform runs on a worker thread and
                // the load timer shows its progress. Later expansions reuse the finished bitmap.
                timerWaveFormLoad.Start();
                expWaveform.Header = "Waveform Loading...";

                Thread t1 = new Thread(drawWaveform);
                t1.Start();
                this.Focus();
            }
            // A row shorter than 125 pixels is enlarged to 175 so that the waveform is visible.
            if (grdMainGrid.RowDefinitions[1].Height.Value < 125)
            {
                grdMainGrid.RowDefinitions[1].Height = new GridLength(175);
            }
        }
        private void ExpWaveform_Collapsed(object sender, RoutedEventArgs e)
        {
            expWaveform.Header = "Show Waveform...";
            // When the waveform is collapsed, the audio row shrinks to 75 pixels and focus moves
            // to the scrub slider.
            grdMainGrid.RowDefinitions[1].Height = new GridLength(75);
            sldAudioScrub.Focus();
        }
        private void ScrollViewWaveform_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateWaveform();
        }
        private void btnAudioZoomIn_Click(object sender, RoutedEventArgs e)
        {
            ZoomInWaveform();
        }
        private void btnAudioZoomOut_Click(object sender, RoutedEventArgs e)
        {
            ZoomOutWaveform();
        }
        private void btnAudioZoomFit_Click(object sender, RoutedEventArgs e)
        {
            ZoomFitWaveform();
        }
        private void btnAudioZoomDefault_Click(object sender, RoutedEventArgs e)
        {
            ZoomDefaultWaveform();
        }
        /// <summary>
        /// A click on the waveform pauses playback, keeping the current position, and then starts
        /// the press in the canvas mouse logic.
        /// </summary>
        private void imgWaveform_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (waveOut.PlaybackState == PlaybackState.Playing)
            {
                PausePlayback();
            }
            mouseMode = dorrivioMouseMode.MouseDown;
            Point pos = e.GetPosition(cnvWaveform);
            cnvWaveformMouseDown(pos.X, pos.Y);
        }
        /// <summary>
        /// When the mouse leaves the waveform, the cursor is drawn as a 1-pixel yellow line again
        /// and the cursor mouse mode is reset.
        /// </summary>
        private void imgWaveform_MouseLeave(object sender, MouseEventArgs e)
        {
            audioCursor.Stroke = Brushes.Yellow;
            audioCursor.StrokeThickness = 1;
            cursorMouseMode = dorrivioMouseMode.None;
        }
        private void imgWaveform_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseMode = dorrivioMouseMode.MouseUp;
            Point pos = e.GetPosition(cnvWaveform);
            cnvWaveformMouseUp(pos.X, pos.Y);
        }
        /// <summary>
        /// Builds press, drag and release events from mouse moves, so that a button change missed
        /// by the down or up handlers is still tracked. A move with the button held and no press in
        /// progress counts as a new press. A later held move counts as a drag. A move without the
        /// button after a press or drag counts as a release.
        /// </summary>
        private void imgWaveform_MouseMove(object sender, MouseEventArgs e)
        {
            // get current mouse position
            Point pos = e.GetPosition(cnvWaveform);

            // test for same position, no update, return
            if (pos.X == iLastMouseX && pos.Y == iLastMouseY)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (mouseMode == dorrivioMouseMode.None || mouseMode == dorrivioMouseMode.MouseMove || mouseMode == dorrivioMouseMode.MouseUp)
                {
                    mouseMode = dorrivioMouseMode.MouseDown;
                    cnvWaveformMouseDown(pos.X, pos.Y);
                }
                else
                {
                    mouseMode = dorrivioMouseMode.MouseDrag;
                    cnvWaveformMouseDrag(pos.X, pos.Y);
                }
            }
            else
            {
                if (mouseMode == dorrivioMouseMode.MouseDown)
                {
                    mouseMode = dorrivioMouseMode.MouseUp;
                    cnvWaveformMouseUp(pos.X, pos.Y);
                }
                else if (mouseMode == dorrivioMouseMode.MouseDrag)
                {
                    mouseMode = dorrivioMouseMode.MouseUp;
                    cnvWaveformMouseUp(pos.X, pos.Y);
                }
                else
                {
                    mouseMode = dorrivioMouseMode.MouseMove;
                    cnvWaveformMouseMove(pos.X, pos.Y);
                }
            }
        }
        /// <summary>
        /// Uses the same state logic as imgWaveform_MouseMove, because the cursor line sits on top
        /// of the waveform and receives its own mouse events.
        /// </summary>
        private void audioCursor_MouseMove(object sender, MouseEventArgs e)
        {
            // get current mouse position
            Point pos = e.GetPosition(cnvWaveform);

            // test for same position, no update, return
            if (pos.X == iLastMouseX && pos.Y == iLastMouseY)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (mouseMode == dorrivioMouseMode.None || mouseMode == dorrivioMouseMode.MouseMove || mouseMode == dorrivioMouseMode.MouseUp)
                {
                    mouseMode = dorrivioMouseMode.MouseDown;
                    cnvWaveformMouseDown(pos.X, pos.Y);
                }
                else
                {
                    mouseMode = dorrivioMouseMode.MouseDrag;
                    cnvWaveformMouseDrag(pos.X, pos.Y);
                }
            }
            else
            {
                if (mouseMode == dorrivioMouseMode.MouseDown)
                {
                    mouseMode = dorrivioMouseMode.MouseUp;
                    cnvWaveformMouseUp(pos.X, pos.Y);
                }
                else if (mouseMode == dorrivioMouseMode.MouseDrag)
                {
                    mouseMode = dorrivioMouseMode.MouseUp;
                    cnvWaveformMouseUp(pos.X, pos.Y);
                }
                else
                {
                    mouseMode = dorrivioMouseMode.MouseMove;
                    cnvWaveformMouseMove(pos.X, pos.Y);
                }
            }
        }
        /// <summary>
        /// Unlike a click on the waveform, pressing on the cursor line stops playback instead of
        /// pausing it.
        /// </summary>
        private void audioCursor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (waveOut.PlaybackState == PlaybackState.Playing)
            {
                StopPlayback();
            }
            mouseMode = dorrivioMouseMode.MouseDown;
            Point pos = e.GetPosition(cnvWaveform);
            cnvWaveformMouseDown(pos.X, pos.Y);
        }
        private void audioCursor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseMode = dorrivioMouseMode.MouseUp;
            Point pos = e.GetPosition(cnvWaveform);
            cnvWaveformMouseUp(pos.X, pos.Y);
        }
        /// <summary>
        /// Each tick updates the position display and everything that follows the playback
        /// position.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            updateAudioPos();
        }
        /// <summary>
        /// Polls the background draw for progress. It copies the partly drawn bitmap on each tick
        /// so that the image fills in as it goes. For example, a progress of 0.42 shows "Waveform
        /// Loading: 42%...". When progress reaches 1 the timer stops and the waveform is marked
        /// ready.
        /// </summary>
        private void timerWaveFormLoad_Tick(object sender, EventArgs e)
        {
            if (!waveformIsReady)
            {
                waveformLoadProgress = dorrivioImageWaveform.WaveformDrawProgress;
                expWaveform.Header = "Waveform Loading: " + (waveformLoadProgress * 100).ToString("0") + "%...";
                dorrivioImageWaveform.CopyTo(ref bmpWaveform);
                imgWaveform.Source = bmpWaveform;
                if (waveformLoadProgress >= 1)
                {
                    timerWaveFormLoad.Stop();
                    waveformIsReady = true;
                    expWaveform.Header = "Waveform";
                }
            }
            else
            {
                timerWaveFormLoad.Stop();
            }
        }
        /// <summary>
        /// Updates the time label, the slider, the cursor, the scrollbar, the text scroll, the text
        /// overlay and the DMX output from the current position. Playback stops once the end of the
        /// track is reached.
        /// </summary>
        private void updateAudioPos()
        {
            if (!playbackReady) return;
            TimeSpan currentPosition = GetCurrentPlaybackPosition();
            TimeSpan totalPosition = GetAudioLength();
            lblAudioPos.Content = currentPosition.ToString(@"m\:ss\.ff") + @" / " + totalPosition.ToString(@"m\:ss\.ff");
            // The position factor is the fraction of the track already played. For example, 30 s
            // out of 120 s gives 0.25, which puts the slider at 25.
            audioPlaybackPositionFactor = currentPosition.TotalSeconds / totalPosition.TotalSeconds;
            if (sldAudioScrub.IsEnabled)
            {
                // The slider is disabled while its value is set, so its ValueChanged handler does
                // not take this update as a user seek.
                sldAudioScrub.IsEnabled = false;
                sldAudioScrub.Value = audioPlaybackPositionFactor * 100;
                sldAudioScrub.IsEnabled = true;
            }
            updateAudioCursor();
            updateAudioScrollBar();
            ScrollRTFToKeyFrameTarget(currentPosition);
            UpdateRTFOverlay(currentPosition);
            UpdateDMXOutput(currentPosition);

            if (currentPosition >= totalPosition)
            {
                StopPlayback();
            }
        }
        /// <summary>
        /// Moves the vertical cursor line to match the position factor. This happens only while the
        /// waveform is expanded.
        /// </summary>
        private void updateAudioCursor()
        {
            if (!playbackReady) return;
            if (expWaveform.IsExpanded)
            {
                lastCursorPixelPosition = audioCursorPosition;
                // The x position scales the factor by the image width times the zoom factor. For
                // example, 0.25 × 800 px × 2 gives 400 px. The previous x is kept in
                // lastCursorPixelPosition.
                audioCursorPosition = audioPlaybackPositionFactor * (imgWaveform.ActualWidth * audioWaveformXScale);
                audioCursor.X1 = audioCursorPosition;
                audioCursor.X2 = audioCursorPosition;
                audioCursor.Y1 = 0;
                // The line runs from the top to the bottom of the visible viewport height.
                audioCursor.Y2 = scrollViewWaveform.ViewportHeight;
            }
        }
    }
}
