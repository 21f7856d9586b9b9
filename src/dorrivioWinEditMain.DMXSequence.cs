/*
 * Drives the editor's DMX sequence tab and the DMX keyframes attached to the song. The sequence
 * being edited, dorrivioDMXSeq1, is an ordered list of scenes that share one beat length. Each
 * edit handler first stores an undo snapshot in dorrivioDMXseqUndo, then changes the sequence and
 * marks it as needing a save, which appears as a trailing "*" in the name box. A position slider
 * gives each scene 10 units, and the scene list, slider, info list and lights follow one another;
 * IsEnabled toggles keep values set from code from being treated as user edits. Playback runs on
 * seqTimer and seqStopwatch: each tick fetches the frame at the elapsed time and sends it to the
 * lights when bDMXon() is true, while keyframe grid rows and waveform cursors are rebuilt from
 * dorrivioSong1 after every keyframe change.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BackingTrackWorkstation
{
    public partial class dorrivioWinEditMain : Window
    {
        /// <summary>
        /// Asks for a file name and saves the sequence there. The dialog opens in the folder of the
        /// sequence's current file when that file exists, and otherwise in the configured sequence
        /// folder. After the dialog closes, the chosen file's name becomes the sequence name, and
        /// then SaveDMXSeq writes the file.
        /// </summary>
        private void SaveDMXSeqAs()

        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // Filter to include DMX sequence files and all other files

            string f = dorrivioBTWConstants.DMXSequenceFileExtFilter;
            // The all-files choice is appended after the sequence filter, so FilterIndex 1 selects
            // the sequence filter.
            f += "|All files (*.*)|*.*";
            saveFileDialog.Filter = f;
            saveFileDialog.FilterIndex = 1;                 // index is 1-based
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.Title = "Save DMX Sequence...";

            // File.Exists returns false for an empty or missing path, so a sequence that was never
            // saved takes the else branch.
            if (System.IO.File.Exists(dorrivioDMXSeq1.sFilename))
            {
                try
                {
                    // If building the FileInfo or reading its directory throws, the catch only
                    // shows the message, and the dialog still opens.
                    saveFileDialog.InitialDirectory = new System.IO.FileInfo(dorrivioDMXSeq1.sFilename).Directory.FullName;
                    string vtFilename = dorrivioDMXSeq1.sName;
                    saveFileDialog.FileName = vtFilename + dorrivioBTWConstants.DMXSequenceFileExt;
                }

                catch (Exception e)

                {
                    System.Windows.MessageBox.Show("Filename: " + dorrivioDMXSeq1.sFilename +
                        " Error: " + e.Message, "File Directory Error...");

                }
            }
            else
            {
                saveFileDialog.InitialDirectory = AppConfig.BTWDMXSequenceFolder;

                string vtFilename = dorrivioDMXSeq1.sName;
                saveFileDialog.FileName = vtFilename + dorrivioBTWConstants.DMXSequenceFileExt;
            }

            // The proposed name falls back through three sources: "NewSequence", then the stored
            // sequence name when it is not empty, then the name box with its trailing "*" removed.
            // The box wins only when its text ends with "*". For example, "Intro*" gives "Intro",
            // while an unmarked "Intro" leaves the stored name in place.
            string fileInfoName = "NewSequence";
            if (dorrivioDMXSeq1.sName != "")

            {
                fileInfoName = dorrivioDMXSeq1.sName;
            }
            if (txtDMXSeqName.Text != "" && txtDMXSeqName.Text != "*")
            {
                if (txtDMXSeqName.Text.EndsWith("*"))
                {
                    fileInfoName = txtDMXSeqName.Text.Substring(0, txtDMXSeqName.Text.Length - 1);
                }
            }
            // This assignment replaces the FileName set in either branch above, so the name
            // settled here is the one the dialog proposes.
            saveFileDialog.FileName = fileInfoName + dorrivioBTWConstants.DMXSequenceFileExt;

            // Process presentation dialog box and retrieve filename selected
            // Note: in WPF, Show method returns nullable bool? instead of bool as with WinForms

            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }
            String fileName = saveFileDialog.FileName;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);

            // remove the .dsq extension
            fileInfoName = fileInfo.Name.Substring(0, fileInfo.Name.Length - 4);

            // _setSeqName writes the name into both the sequence and the name box, which also
            // drops any "*". The save-needed flag is cleared only if SaveDMXSeq succeeds. For a
            // chosen "Intro.dsq", the sequence name becomes "Intro".
            _setSeqName(fileInfoName);

            // save special DMX sequence format
            SaveDMXSeq(fileName);

        }

        /// <summary>
        /// Stores the path on the sequence before saving, so the path stays recorded even when Save
        /// returns false. Only a successful save clears the save-needed flag and shows the
        /// confirmation, and mnuSaveDMXSeq_Click checks that flag afterwards.
        /// </summary>
        private void SaveDMXSeq(string filename)

        {
            dorrivioDMXSeq1.sFilename = filename;

            if (dorrivioDMXSeq1.Save(filename))

            {
                _setDMXSeqSaveNeeded(false);
                System.Windows.MessageBox.Show(dorrivioDMXSeq1.sName + " has been saved");
            }

        }

        /// <summary>
        /// Applies a new beat length to the sequence. The IsEnabled check lets EnumerateCMBNote
        /// fill and preselect the box without running this handler, and the bUpdatingDMXSceneList
        /// check skips changes made while the scene list is being rebuilt.
        /// </summary>
        private void CmbNoteLength_SelectionChanged(object sender, SelectionChangedEventArgs e)

        {
            if (cmbNoteLength.IsEnabled == false) return;
            if (bUpdatingDMXSceneList == true) return;

            // The snapshot is taken before the change, so Undo restores the previous beat length.
            // Each edit replaces the single stored snapshot.
            dorrivioDMXseqUndo = new dorrivioDMXSequence(dorrivioDMXSeq1);
            undoMode = dorrivioUndoMode.DMXSeq;
            mnuUndo.Header = "Undo DMX Sequence Change";
            mnuUndo.IsEnabled = true;

            dorrivioDMXSeq1.SceneLength.Beat = (dorrivioDMXSceneLength.DMX_SCENE_LENGTH_BEAT)cmbNoteLength.SelectedIndex;
            _setDMXSeqSaveNeeded(true);
        }

        /// <summary>
        /// Applies a new transition type, with the same guards and undo snapshot as the beat-length
        /// handler. When DMX output is on, it also recomputes seqCurrentTime from the slider and
        /// resets StartTime, but it sends no scene to the lights.
        /// </summary>
        private void CmbTransition_SelectionChanged(object sender, SelectionChangedEventArgs e)

        {
            if (cmbTransition.IsEnabled == false) return;
            if (bUpdatingDMXSceneList == true) return;

            dorrivioDMXseqUndo = new dorrivioDMXSequence(dorrivioDMXSeq1);
            undoMode = dorrivioUndoMode.DMXSeq;
            mnuUndo.Header = "Undo DMX Sequence Change";
            mnuUndo.IsEnabled = true;

            dorrivioDMXSeq1.Transition = (dorrivioDMXSequence.DMX_TRANSITION)cmbTransition.SelectedIndex;
            _setDMXSeqSaveNeeded(true);

            if (bDMXon())
            {
                // Stops here before any position is computed against an empty sequence.
                if (dorrivioDMXSeq1.iNumScenes < 1)
                {
                    return;
                }
                // Total length is the seconds per scene from GetBeatSeconds times the scene count,
                // and the slider's share of its Maximum picks a point within it. For 4 scenes of
                // 0.5 s with the slider at 20 of 40, delta is 2 s and seqCurrentTime becomes 1 s.
                double delta = (dorrivioDMXSeq1.SceneLength.GetBeatSeconds(dorrivioDMXSeq1.Tempo)) * dorrivioDMXSeq1.iNumScenes;
                double noteLength = sldSeqPosition.Value / sldSeqPosition.Maximum;
                seqCurrentTime = TimeSpan.FromSeconds(delta * noteLength);
                dorrivioDMXSeq1.StartTime = TimeSpan.Zero;

            }

        }

        /// <summary>
        /// Unchecking and checking are handled separately but the same way, apart from the value
        /// written. SetDMXSeq disables the box while it sets IsChecked, so loading a sequence stops
        /// at the IsEnabled check here.
        /// </summary>
        private void ChkRepeat_Unchecked(object sender, RoutedEventArgs e)

        {
            if (chkRepeat.IsEnabled == false) return;

            if (bUpdatingDMXSceneList == true) return;

            dorrivioDMXseqUndo = new dorrivioDMXSequence(dorrivioDMXSeq1);
            undoMode = dorrivioUndoMode.DMXSeq;
            mnuUndo.Header = "Undo DMX Sequence Change";
            mnuUndo.IsEnabled = true;

            dorrivioDMXSeq1.bRepeat = false;
            _setDMXSeqSaveNeeded(true);
        }

        /// <summary>
        /// Counterpart of ChkRepeat_Unchecked. seqTimer_Tick reads bRepeat to decide whether
        /// playback wraps or stops after the last scene.
        /// </summary>
        private void ChkRepeat_Checked(object sender, RoutedEventArgs e)

        {
            if (chkRepeat.IsEnabled == false) return;
            if (bUpdatingDMXSceneList == true) return;

            dorrivioDMXseqUndo = new dorrivioDMXSequence(dorrivioDMXSeq1);
            undoMode = dorrivioUndoMode.DMXSeq;
            mnuUndo.Header = "Undo DMX Sequence Change";
            mnuUndo.IsEnabled = true;

            dorrivioDMXSeq1.bRepeat = true;
            _setDMXSeqSaveNeeded(true);
        }

        /// <summary>
        /// Loads one or more scene files and inserts copies of them after the selected scene. Every
        /// file is loaded and checked before the sequence changes, so a failed load or a declined
        /// venue warning leaves the sequence and its undo snapshot as they were.
        /// </summary>
        private void btnAddScene_Click(object sender, RoutedEventArgs e)
        {

            // select DMX Scene file
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            string f = dorrivioBTWConstants.DMXSceneFileExtFilter;
            f += "|All files (*.*)|*.*";
            openFileDialog.Filter = f;
            openFileDialog.FilterIndex = 1;                 // index is 1-based
            openFileDialog.Title = "Load DMX Scene...";
            openFileDialog.Multiselect = true;

            // lastSeqSceneFolder remembers where scenes were last picked. Until it is set, the
            // configured scene folder is used.
            if (lastSeqSceneFolder != "")

            {
                try

                {
                    openFileDialog.InitialDirectory = lastSeqSceneFolder;
                }

                catch (Exception e1)

                {
                    System.Windows.MessageBox.Show("Folder: " + lastSeqSceneFolder +
                        " Error: " + e1.Message, "File Directory Error...");

                }
            }
            else
            {
                openFileDialog.InitialDirectory = AppConfig.BTWDMXSceneFolder;
            }

            // Process presentation dialog box and retrieve filename selected
            // Note: in WPF, Show method returns nullable bool? instead of bool as with WinForms
            if (openFileDialog.ShowDialog() != true)
            {
                return;

            }

            // With Multiselect on, FileNames holds every chosen file, and the scenes are inserted
            // in that order.
            int iNumAdd = openFileDialog.FileNames.Length;
            if (iNumAdd < 1) return;

            dorrivioDMXScene[] DMXSceneAdd;
            DMXSceneAdd = new dorrivioDMXScene[iNumAdd];

            for (int i = 0; i < iNumAdd; i++)
            {
                // for each filename selected...
                // create a new DMX object
                DMXSceneAdd[i] = new dorrivioDMXScene(AppConfig.DMX);

                String fileName = openFileDialog.FileNames[i];
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);

                // load special DMX scene format
                if (DMXSceneAdd[i].Load(fileName) == false)
                {
                    return;
                }
                // A device-count mismatch is accepted only after the user confirms. The copy below
                // then takes only the devices that both sides have.
                if (AppConfig.DMX.iNumDMXDevices != DMXSceneAdd[i].iNumDevices)
                {
                    // inform the user only if the venue size is different
                    if (System.Windows.MessageBox.Show(
                        "Scene file contains a different number of " +
                        "DMX devices than in the current venue setup. " +
                        "Do you want to continue loading the scene?",
                        "DMX Venue Mismatch...", System.Windows.MessageBoxButton.OKCancel) !=
                        MessageBoxResult.OK)
                    {
                        return;
                    }
                }

                // Updated only after a file passes both checks, so if a later file stops the loop,
                // the folder of the files already accepted is still kept.
                lastSeqSceneFolder = new System.IO.FileInfo(fileName).Directory.FullName;
            }

            // The snapshot is taken only after all files are validated, so a cancelled add keeps
            // the previous undo state.
            dorrivioDMXseqUndo = new dorrivioDMXSequence(dorrivioDMXSeq1);
            undoMode = dorrivioUndoMode.DMXSeq;
            mnuUndo.Header = "Undo DMX Sequence Change";
            mnuUndo.IsEnabled = true;

            // insert is the index after which new scenes go: the selected scene, or the last scene
            // when nothing is selected, or 0 for an empty sequence. Each scene is added at insert
            // + 1. For example, with 5 scenes, scene 1 selected and two files, the new scenes go
            // to 2 and 3, and insert ends at 3.
            int insert = lstDMXScene.SelectedIndex;
            if (insert < 0)
            {
                insert = dorrivioDMXSeq1.iNumScenes - 1;
            }
            if (dorrivioDMXSeq1.iNumScenes < 1)
            {
                insert = 0;
            }

            for (int d = 0; d < iNumAdd; d++)

            {
                // Each added scene is a new object sized by the current venue, and it receives the
                // names and values copied from the loaded file.
                dorrivioDMXSeqScene1 = new dorrivioDMXScene(AppConfig.DMX);
                dorrivioDMXSeqScene1.sName = DMXSceneAdd[d].sName;
                dorrivioDMXSeqScene1.sFilename = DMXSceneAdd[d].sFilename;

                // Devices and channels are copied only up to the smaller of the two counts. For a
                // venue of 8 devices and a file with 6, devices 6 and 7 keep whatever the new
                // scene was constructed with.
                for (int j = 0; j < dorrivioDMXSeqScene1.iNumDevices; j++)

                {
                    if (j >= DMXSceneAdd[d].iNumDevices) break;

                    dorrivioDMXSeqScene1.Preset[j].sName = DMXSceneAdd[d].Preset[j].sName;

                    for (int k = 0; k < dorrivioDMXSeqScene1.Preset[j].iNumChannels; k++)

                    {
                        if (k >= DMXSceneAdd[d].Preset[j].iNumChannels) break;
                        dorrivioDMXSeqScene1.Preset[j].DMXValue[k] = DMXSceneAdd[d].Preset[j].DMXValue[k];
                    }
                }
                insert++;
                dorrivioDMXSeq1.AddDMXScene(dorrivioDMXSeqScene1, insert);
            }

            // Clamps insert to the last valid index before it is used to select and show a scene.
            if (insert > dorrivioDMXSeq1.iNumScenes - 1)
            {
                insert = dorrivioDMXSeq1.iNumScenes - 1;
            }

            // The list is rebuilt first so SelectedIndex refers to the new items when
            // SelectionChanged is raised.
            _updateDMXSceneList();
            lstDMXScene.SelectedIndex = insert;


            if (bDMXon())
            {
                dorrivioDMXSeq1.SceneList[insert].ShowScene(dorrivioDMX1, AppConfig.DMX);
            }

            _setDMXSeqSaveNeeded(true);
        }

        /// <summary>
        /// Deletes the selected scene and selects the scene that took its place, or the new last
        /// scene when the last one was removed. For example, with 3 scenes and index 2 deleted,
        /// index 1 is selected. Nothing happens when the list is empty or has no selection.
        /// </summary>
        private void btnDeleteScene_Click(object sender, RoutedEventArgs e)

        {
            if (lstDMXScene.Items.Count < 1)
            {
                return;
            }

            int select = lstDMXScene.SelectedIndex;
            if (select < 0)

            {
                return;
            }

            dorrivioDMXseqUndo = new dorrivioDMXSequence(dorrivioDMXSeq1);
            undoMode = dorrivioUndoMode.DMXSeq;
            mnuUndo.Header = "Undo DMX Sequence Change";
            mnuUndo.IsEnabled = true;

            dorrivioDMXSeq1.DeleteDMXScene(select);
            _updateDMXSceneList();

            if (lstDMXScene.Items.Count >= 1)

            {
                if (select >= lstDMXScene.Items.Count)
                {
                    select = lstDMXScene.Items.Count - 1;
                }

                lstDMXScene.IsEnabled = false;
                lstDMXScene.SelectedIndex = select;
                lstDMXScene.IsEnabled = true;

                if (bDMXon())
                {
                    dorrivioDMXSeq1.SceneList[select].ShowScene(dorrivioDMX1, AppConfig.DMX);
                }
            }
            _setDMXSeqSaveNeeded(true);
        }

        /// <summary>
        /// Swaps the selected scene with the one above it and keeps it selected at its new index.
        /// Index 0, and lists with fewer than 2 scenes, are left alone.
        /// </summary>
        private void BtnMoveSceneUp_Click(object sender, RoutedEventArgs e)

        {
            if (lstDMXScene.Items.Count < 2)
            {
                return;
            }

            int select = lstDMXScene.SelectedIndex;
            if (select < 1)

            {
                return;
            }

            dorrivioDMXseqUndo = new dorrivioDMXSequence(dorrivioDMXSeq1);
            undoMode = dorrivioUndoMode.DMXSeq;
            mnuUndo.Header = "Undo DMX Sequence Change";
            mnuUndo.IsEnabled = true;

            dorrivioDMXSeq1.SwapDMXScenes(select, select - 1);
            _updateDMXSceneList();

            select--;
            lstDMXScene.SelectedIndex = select;

            if (bDMXon())
            {
                dorrivioDMXSeq1.SceneList[select].ShowScene(dorrivioDMX1, AppConfig.DMX);
            }

            _setDMXSeqSaveNeeded(true);
        }

        /// <summary>
        /// Mirror of BtnMoveSceneUp_Click. The last scene cannot move down, so a selection at
        /// Items.Count - 1 returns before any undo snapshot is taken.
        /// </summary>
        private void BtnMoveSceneDown_Click(object sender, RoutedEventArgs e)

        {
            if (lstDMXScene.Items.Count < 2)
            {
                return;
            }

            int select = lstDMXScene.SelectedIndex;
            if (select < 0)
            {
                return;
            }

            if (select >= lstDMXScene.Items.Count - 1)

            {
                return;
            }

            dorrivioDMXseqUndo = new dorrivioDMXSequence(dorrivioDMXSeq1);
            undoMode = dorrivioUndoMode.DMXSeq;
            mnuUndo.Header = "Undo DMX Sequence Change";
            mnuUndo.IsEnabled = true;

            dorrivioDMXSeq1.SwapDMXScenes(select, select + 1);
            _updateDMXSceneList();

            select++;
            lstDMXScene.SelectedIndex = select;

            if (bDMXon() == true)

            {
                dorrivioDMXSeq1.SceneList[select].ShowScene(dorrivioDMX1, AppConfig.DMX);
            }

            _setDMXSeqSaveNeeded(true);
        }

        /// <summary>
        /// Keeps the slider, the info list and the lights in step with the chosen scene. It does
        /// nothing during playback, because the tick drives the position then. An empty sequence or
        /// a cleared selection just empties the info list.
        /// </summary>
        private void LstDMXScene_SelectionChanged(object sender, SelectionChangedEventArgs e)

        {
            if (bSeqRunning == true) return;

            if (dorrivioDMXSeq1.iNumScenes < 1)

            {
                // nothing to do if no scenes exist
                lstDMXSceneInfo.Items.Clear();
                return;
            }

            int select = lstDMXScene.SelectedIndex;
            if (select < 0)

            {
                lstDMXSceneInfo.Items.Clear();
                return;
            }

            // update slider
            sldSeqPosition.IsEnabled = false;
            // Each scene starts at its index times 10 on the slider. The slider is disabled during
            // the write, so sldSeqPosition_ValueChanged returns at its IsEnabled check instead of
            // handling this change again.
            sldSeqPosition.Value = select * 10;
            sldSeqPosition.IsEnabled = true;

            _updateDMXSceneInfoList();

            // _updateDMXSceneInfoList already skips an out-of-range index, and this check keeps
            // such an index from being shown on the lights.
            if (select >= dorrivioDMXSeq1.iNumScenes)

            {
                System.Windows.MessageBox.Show("Selected scene index is out of range");
                return;
            }

            if (bDMXon() == true)
            {
                if (dorrivioDMXSeq1.iNumScenes < 1)
                {
                    return;
                }
                // Uses the same position-to-time conversion as CmbTransition_SelectionChanged. The
                // slider sits at the scene's start, so for scene 2 of 4 at 0.5 s per scene,
                // seqCurrentTime is 1 s. The listed scene itself is sent, not a frame from
                // GetFrame.
                double delta = (dorrivioDMXSeq1.SceneLength.GetBeatSeconds(dorrivioDMXSeq1.Tempo)) * dorrivioDMXSeq1.iNumScenes;
                double noteLength = sldSeqPosition.Value / sldSeqPosition.Maximum;
                seqCurrentTime = TimeSpan.FromSeconds(delta * noteLength);
                dorrivioDMXSeq1.StartTime = TimeSpan.Zero;
                dorrivioDMXSeq1.SceneList[select].ShowScene(dorrivioDMX1, AppConfig.DMX);
            }
        }

        /// <summary>
        /// Maps a user-moved slider to a scene and shows the frame at that exact position. Writes
        /// made while the slider is disabled are ignored, which covers playback ticks and
        /// LstDMXScene_SelectionChanged.
        /// </summary>
        private void sldSeqPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)

        {
            if (bSeqRunning == true) return;

            if (sldSeqPosition.IsEnabled == false) return;
            if (dorrivioDMXSeq1.iNumScenes < 1)
            {
                // nothing to do if no scenes exist
                return;
            }

            // The scene index is the slider value divided by 10 and truncated, except that the
            // very end of the slider maps back to scene 0. With 4 scenes (Maximum 40), a value of
            // 35 gives 3 and 40 gives 0.
            int select = 0;
            if (sldSeqPosition.Value < sldSeqPosition.Maximum)
            {
                select = (int)(sldSeqPosition.Value / 10);
            }

            // select the matching entry in the scene list
            lstDMXScene.IsEnabled = false;
            lstDMXScene.SelectedIndex = select;
            lstDMXScene.IsEnabled = true;
            _updateDMXSceneInfoList();

            if (select >= dorrivioDMXSeq1.iNumScenes)
            {
                System.Windows.MessageBox.Show("Selected scene index is out of range");
                return;
            }

            // show DMX scene
            if (bDMXon())
            {
                if (dorrivioDMXSeq1.iNumScenes < 1)
                {
                    return;
                }
                double delta = (dorrivioDMXSeq1.SceneLength.GetBeatSeconds(dorrivioDMXSeq1.Tempo)) * dorrivioDMXSeq1.iNumScenes;
                double noteLength = sldSeqPosition.Value / sldSeqPosition.Maximum;
                seqCurrentTime = TimeSpan.FromSeconds(delta * noteLength);
                dorrivioDMXSeq1.StartTime = TimeSpan.Zero;

                // Unlike the scene-list handler, this asks GetFrame for the frame at the computed
                // time, so a position inside a scene is passed on as a time rather than rounded to
                // the scene's start.
                dorrivioDMXSeqScene1 = dorrivioDMXSeq1.GetFrame(seqCurrentTime, dorrivioDMXSeq1.Tempo, AppConfig.DMX);
                dorrivioDMXSeqScene1.ShowScene(dorrivioDMX1, AppConfig.DMX);
            }
        }

        /// <summary>
        /// Starts playback at time zero of the sequence, whatever the slider shows, and needs at
        /// least two scenes. The slider is disabled so the tick's position updates skip its
        /// handler, and the scene info list is cleared while playing.
        /// </summary>
        private void BtnPlaySeq_Click(object sender, RoutedEventArgs e)

        {
            if (dorrivioDMXSeq1.iNumScenes < 2)

            {
                return;
            }

            btnPlaySeq.IsEnabled = false;
            btnPauseSeq.IsEnabled = true;
            btnRewindSeq.IsEnabled = true;
            sldSeqPosition.IsEnabled = false;

            dorrivioDMXSeq1.StartTime = TimeSpan.Zero;

            seqStopwatch.Reset();
            seqStopwatch.Start();
            seqCurrentTime = seqStopwatch.Elapsed;
            // Sets one tick per DMX signal frame; for example, a signal speed of 40 gives a 25 ms
            // interval.
            seqTimer.Interval = TimeSpan.FromSeconds(1.0 / dorrivioDMX1.GetSignalSpeed());
            seqTimer.Start();
            bSeqRunning = true;
            lstDMXSceneInfo.Items.Clear();
        }

        /// <summary>
        /// Stops the timer and stopwatch and leaves the slider where playback left it.
        /// BtnPlaySeq_Click resets the stopwatch, so the next play starts again at zero.
        /// </summary>
        private void btnPauseSeq_Click(object sender, RoutedEventArgs e)

        {
            seqTimer.Stop();
            seqStopwatch.Stop();
            bSeqRunning = false;
            btnPlaySeq.IsEnabled = true;
            btnPauseSeq.IsEnabled = false;
            btnRewindSeq.IsEnabled = true;
            sldSeqPosition.IsEnabled = true;

        }

        /// <summary>
        /// Stops playback and moves the slider to 0. The slider is already enabled, so if it was
        /// not already at 0, its handler runs and shows the first scene when there are scenes.
        /// </summary>
        private void btnRewindSeq_Click(object sender, RoutedEventArgs e)

        {
            seqTimer.Stop();
            seqStopwatch.Stop();
            bSeqRunning = false;
            btnPlaySeq.IsEnabled = true;
            btnPauseSeq.IsEnabled = false;
            btnRewindSeq.IsEnabled = true;
            sldSeqPosition.IsEnabled = true;

            sldSeqPosition.Value = 0;

        }

        /// <summary>
        /// Stops playback and moves the slider to the start of the next scene, wrapping to the
        /// first after the last. For example, with 3 scenes and the slider at 25, next is 3, which
        /// wraps to 0.
        /// </summary>
        private void btnNextScene_Click(object sender, RoutedEventArgs e)

        {
            seqTimer.Stop();
            seqStopwatch.Stop();
            bSeqRunning = false;
            btnPlaySeq.IsEnabled = true;
            btnPauseSeq.IsEnabled = false;
            btnRewindSeq.IsEnabled = true;
            sldSeqPosition.IsEnabled = true;

            int next = (int)((sldSeqPosition.Value / 10) + 1);
            if (next >= dorrivioDMXSeq1.iNumScenes)
            {
                next = 0;
            }

            sldSeqPosition.Value = next * 10;
        }

        /// <summary>
        /// Shared stop routine, used by SetDMXSeq and by seqTimer_Tick when a non-repeating
        /// sequence ends. The pause, rewind and next handlers set the same fields inline.
        /// </summary>
        private void stopSeqSetup()
        {
            seqTimer.Stop();
            seqStopwatch.Stop();
            bSeqRunning = false;
            btnPlaySeq.IsEnabled = true;
            btnPauseSeq.IsEnabled = false;
            btnRewindSeq.IsEnabled = true;
            sldSeqPosition.IsEnabled = true;

        }

        private void btnAddDMXKeyFrame_Click(object sender, RoutedEventArgs e)

        {
            addDMXKeyFrame();
        }

        // main function to add a new DMX keyframe
        private void addDMXKeyFrame()
        {
            // Keyframe start times come from the playback position, so nothing can be added until
            // audio is ready.
            if (playbackReady == false)

            {
                System.Windows.MessageBox.Show("Audio needs to be loaded before adding key frames.");
                return;
            }

            // The whole song is snapshotted for undo, because the keyframe list lives inside it.
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.DMXKeyFrame;
            mnuUndo.Header = "Undo DMX Key Frame Change";
            mnuUndo.IsEnabled = true;

            // An empty keyframe list is replaced with a new one before the sequence is added.
            if (dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1)

            {
                dorrivioSong1.DMXKeyFrameList = new dorrivioDMXKeyFrameList();
            }

            // load DMX sequence into a keyframe
            if (loadSequence() == false)

            {
                return;
            }

            // refresh the list view
            ResetDMXKeyFrameList();

            // flag that a save is necessary to preserve changes
            SongSaveNeeded(true);

            // set cursor focus to main window so key presses are
            // not interpreted as part of data entries
            btnPlay.Focus();

        }

        private void btnDeleteDMXKeyFrame_Click(object sender, RoutedEventArgs e)

        {
            // Removes every keyframe listed in SelectedDMXKeyFrameIndex, then clears that
            // selection.
            if (dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1)
            {
                return;
            }

            if (SelectedDMXKeyFrameIndex.Length < 1)
            {
                System.Windows.MessageBox.Show("Please select keyframes to be deleted.");
                return;
            }

            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.DMXKeyFrame;
            mnuUndo.Header = "Undo DMX Key Frame Change";
            mnuUndo.IsEnabled = true;

            // Cursors are removed while their keyframes are still in the list.
            // ClearDMXKeyFrameCursors finds cursors only through the list, so deleting first would
            // leave the deleted frames' cursors on the canvas.
            ClearDMXKeyFrameCursors();

            // sort the selected indices (Bubblesort)
            if (SelectedDMXKeyFrameIndex.Length > 1)
            {
                // Sorts the indexes in ascending order in place. For example, 4, 1, 2 becomes 1,
                // 2, 4, and the loop below then deletes 4, then 2, then 1.
                for (int i = 0; i < (SelectedDMXKeyFrameIndex.Length - 1); i++)
                {
                    for (int j = 0; j < (SelectedDMXKeyFrameIndex.Length - 1); j++)
                    {
                        if (SelectedDMXKeyFrameIndex[j] > SelectedDMXKeyFrameIndex[j + 1])
                        {
                            int iTemp = SelectedDMXKeyFrameIndex[j];
                            SelectedDMXKeyFrameIndex[j] =
                                SelectedDMXKeyFrameIndex[j + 1];
                            SelectedDMXKeyFrameIndex[j + 1] = iTemp;
                        }
                    }
                }
            }

            // delete sorted indices
            // Note: delete from end of array so indices are not changed
            for (int i = SelectedDMXKeyFrameIndex.Length - 1; i >= 0; i--)
            {
                int select = SelectedDMXKeyFrameIndex[i];
                dorrivioSong1.DMXKeyFrameList.Delete(select);
            }

            // Emptied so ResetDMXKeyFrameList reselects no rows.
            SelectedDMXKeyFrameIndex = new int[0];
            ResetDMXKeyFrameList();

            SongSaveNeeded(true);
        }

        // select a DMX sequence file and add it as a keyframe at the current playback position
        private bool loadSequence()
        {
            // Returns true only after the keyframe is added and the grid refreshed. A cancelled
            // dialog or a failed load returns false and leaves the list unchanged.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            string f = dorrivioBTWConstants.DMXSequenceFileExtFilter;
            f += "|All files (*.*)|*.*";
            openFileDialog.Filter = f;
            openFileDialog.FilterIndex = 1;                 // index is 1-based
            openFileDialog.Title = "Load DMX Sequence...";

            // The dialog starts at the sequence file of the keyframe held in dorrivioDMXKeyframe1,
            // when that file exists.
            if (System.IO.File.Exists(dorrivioDMXKeyframe1.DMXSequence.sFilename))
            {
                try
                {
                    openFileDialog.InitialDirectory = new System.IO.FileInfo(dorrivioDMXKeyframe1.DMXSequence.sFilename).Directory.FullName;
                    string seqFilename = System.IO.Path.GetFileNameWithoutExtension(dorrivioDMXKeyframe1.DMXSequence.sFilename);
                    openFileDialog.FileName = seqFilename + dorrivioBTWConstants.DMXSequenceFileExt;
                }

                catch (Exception e1)

                {
                    System.Windows.MessageBox.Show("Filename: " + dorrivioDMXKeyframe1.DMXSequence.sFilename +
                        " Error: " + e1.Message, "File Directory Error...");

                }
            }
            else
            {
                openFileDialog.InitialDirectory = AppConfig.BTWDMXSequenceFolder;
            }

            if (openFileDialog.ShowDialog() != true)
            {
                return false;
            }

            String fileName = openFileDialog.FileName;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);

            // the new keyframe starts at the current playback position
            TimeSpan startTime = GetCurrentPlaybackPosition();
            // A new keyframe object is created for each load, so the one added to the list is not
            // reused by the next call.
            dorrivioDMXKeyframe1 = new dorrivioDMXKeyFrame(startTime);

            if (dorrivioDMXKeyframe1.DMXSequence.Load(fileName) == false)
            {
                return false;
            }

            // The grid is rebuilt here, and addDMXKeyFrame rebuilds it again after this returns
            // true.
            dorrivioSong1.DMXKeyFrameList.AddKeyFrame(dorrivioDMXKeyframe1);
            ResetDMXKeyFrameList();
            return true;
        }

        /// <summary>
        /// Replaces the song's keyframes with a copy of the given list. It first takes an undo
        /// snapshot and removes the old cursors, which can be reached only through the old list.
        /// </summary>
        private void SetDMXKeyFrames(dorrivioDMXKeyFrameList dmxKeyFrameList)

        {
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.DMXKeyFrame;
            mnuUndo.Header = "Undo DMX Key Frame Change";
            mnuUndo.IsEnabled = true;

            ClearDMXKeyFrameCursors();

            dorrivioSong1.DMXKeyFrameList = new dorrivioDMXKeyFrameList(dmxKeyFrameList);
            ResetDMXKeyFrameList();
        }

        private void ResetDMXKeyFrameList()
        {
            // isDMXKeyFrameListUpdating stays true for the whole rebuild, and the grid is disabled
            // while its rows are cleared and re-added.
            isDMXKeyFrameListUpdating = true;
            dtgDMXKeyFrames.IsEnabled = false;

            ClearDMXKeyFrameCursors();

            dtgDMXKeyFrames.Items.Clear();
            // One info row is made per keyframe and rebuilt from scratch each time. The grid shows
            // these rows, not the keyframes themselves.
            DMXKeyFrameInfoList = new dorrivioDMXKeyFrameInfo[dorrivioSong1.DMXKeyFrameList.NumKeyFrames];

            for (int i = 0; i < dorrivioSong1.DMXKeyFrameList.NumKeyFrames; i++)
            {
                DMXKeyFrameInfoList[i] = new dorrivioDMXKeyFrameInfo();
                // Formats minutes, seconds and hundredths with no hour field, so 83.456 s shows as
                // 1:23.45.
                DMXKeyFrameInfoList[i].StartTime =
                    dorrivioSong1.DMXKeyFrameList.KeyFrames[i].StartTime.ToString("m\\:ss\\.ff");

                DMXKeyFrameInfoList[i].SeqName =
                    dorrivioSong1.DMXKeyFrameList.KeyFrames[i].DMXSequence.sName;

                DMXKeyFrameInfoList[i].Repeat =
                    dorrivioSong1.DMXKeyFrameList.KeyFrames[i].DMXSequence.bRepeat;

                DMXKeyFrameInfoList[i].Beat =
                    (int)dorrivioSong1.DMXKeyFrameList.KeyFrames[i].DMXSequence.SceneLength.Beat;

                DMXKeyFrameInfoList[i].Transition =
                    (int)dorrivioSong1.DMXKeyFrameList.KeyFrames[i].DMXSequence.Transition;

                dtgDMXKeyFrames.Items.Add(DMXKeyFrameInfoList[i]);

                // Reselects the rows whose index appears in SelectedDMXKeyFrameIndex, so a rebuild
                // keeps the selection those indexes describe.
                bool bSelect = false;
                for (int j = 0; j < SelectedDMXKeyFrameIndex.Length; j++)
                {
                    if (SelectedDMXKeyFrameIndex[j] == i) bSelect = true;
                }

                if (bSelect == true)
                {
                    dtgDMXKeyFrames.SelectedItems.Add(dtgDMXKeyFrames.Items[i]);
                }
            }

            ResetDMXKeyFrameCursorAll();

            dtgDMXKeyFrames.UpdateLayout();
            dtgDMXKeyFrames.IsEnabled = true;
            isDMXKeyFrameListUpdating = false;
        }

        private void ClearDMXKeyFrameCursors()

        {
            // The null checks let this run before the canvas or the song exist.
            if (cnvWaveform == null) return;
            if (dorrivioSong1 == null) return;

            // remove cursors from the Canvas
            for (int i = 0; i < dorrivioSong1.DMXKeyFrameList.NumKeyFrames; i++)
            {
                // A keyframe may own a cursor and an array of beat markers on the canvas, and null
                // entries are skipped. The keyframes keep their references to these objects after
                // removal.
                if (dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor != null)

                {
                    cnvWaveform.Children.Remove(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor);
                }

                if (dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker != null)

                {
                    for (int j = 0; j < dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker.Length; j++)
                    {
                        if (dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j] != null)
                        {
                            cnvWaveform.Children.Remove(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks unsaved sequence changes by appending a single "*" to the shown name, as
        /// _setDMXSceneSaveNeeded does for scenes. SaveDMXSeqAs strips this marker.
        /// </summary>
        private void _setDMXSeqSaveNeeded(bool bSaveNeeded)
        {
            // Passing false only updates the flag. The "*" stays until _setSeqName rewrites the
            // name box.
            isDMXSeqSaveNeeded = bSaveNeeded;
            if (bSaveNeeded)
            {
                // The EndsWith check keeps repeated edits from adding a second marker.
                if (!txtDMXSeqName.Text.EndsWith("*"))
                {
                    txtDMXSeqName.IsEnabled = false;
                    txtDMXSeqName.Text += "*";
                    txtDMXSeqName.IsEnabled = true;
                }
            }
        }

        private void _setSeqName(string sName)
        {
            // Writing the whole text replaces any "*" that _setDMXSeqSaveNeeded added.
            dorrivioDMXSeq1.sName = sName;
            txtDMXSeqName.IsEnabled = false;
            txtDMXSeqName.Text = dorrivioDMXSeq1.sName;
            txtDMXSeqName.IsEnabled = true;
        }

        /// <summary>
        /// Lists the sequence's scenes by name. Each scene spans 10 units of the position slider.
        /// </summary>
        private void _updateDMXSceneList()
        {
            // While this flag is set, the note-length, transition and repeat handlers return
            // early.
            bUpdatingDMXSceneList = true;

            lstDMXScene.Items.Clear();
            DMXSceneList = new dorrivioDMXSceneInfo[dorrivioDMXSeq1.iNumScenes];
            for (int i = 0; i < dorrivioDMXSeq1.iNumScenes; i++)
            {
                DMXSceneList[i] = new dorrivioDMXSceneInfo();
                // Names are shown numbered from 1; for example, index 0 named Intro reads "1:
                // Intro".
                DMXSceneList[i].Name = (i + 1).ToString() + ": " + dorrivioDMXSeq1.SceneList[i].sName;
                lstDMXScene.Items.Add(DMXSceneList[i]);
            }

            sldSeqPosition.IsEnabled = false;
            sldSeqPosition.Maximum = dorrivioDMXSeq1.iNumScenes * 10;
            // Stays disabled during playback, because the tick writes to the slider then.
            sldSeqPosition.IsEnabled = !bSeqRunning;

            bUpdatingDMXSceneList = false;
        }

        /// <summary>
        /// Lists each device of the selected scene with its preset name, or its channel values
        /// when the preset has no name.
        /// </summary>
        private void _updateDMXSceneInfoList()
        {
            bUpdatingDMXSceneInfoList = true;

            lstDMXSceneInfo.Items.Clear();
            int select = lstDMXScene.SelectedIndex;
            // A selection outside the scene list leaves the info list empty.
            if ((select >= 0) && (select < dorrivioDMXSeq1.iNumScenes))
            {
                dorrivioDMXScene DMXScene = dorrivioDMXSeq1.SceneList[select];
                DMXSceneInfoList = new dorrivioDMXSceneInfoList[DMXScene.iNumDevices];
                for (int i = 0; i < DMXScene.iNumDevices; i++)
                {
                    string sDevicePreset = DMXScene.Preset[i].sName;
                    if (sDevicePreset == "")
                    {
                        for (int j = 0; j < DMXScene.Preset[i].iNumChannels; j++)
                        {
                            // An unnamed preset is shown as its channel values, for example "[255]
                            // [0] [128] ".
                            sDevicePreset += "[" + DMXScene.Preset[i].DMXValue[j].ToString() + "] ";
                        }
                    }
                    DMXSceneInfoList[i] = new dorrivioDMXSceneInfoList();
                    // Devices beyond the venue's device count get an empty device name.
                    DMXSceneInfoList[i].DeviceName = (i < AppConfig.DMX.iNumDMXDevices) ? AppConfig.DMX.DMXDevice[i].sName : "";
                    DMXSceneInfoList[i].DevicePreset = sDevicePreset;
                    lstDMXSceneInfo.Items.Add(DMXSceneInfoList[i]);
                }
            }

            bUpdatingDMXSceneInfoList = false;
        }

        /// <summary>
        /// The handlers cast SelectedIndex straight to the enum, so the items are added in enum
        /// order.
        /// </summary>
        private void EnumerateCMBNote()
        {
            // The box is disabled while it is refilled and preselected.
            // CmbNoteLength_SelectionChanged therefore returns at its IsEnabled check, taking no
            // undo snapshot and setting no save mark.
            cmbNoteLength.IsEnabled = false;
            cmbNoteLength.Items.Clear();
            foreach (dorrivioDMXSceneLength.DMX_SCENE_LENGTH_BEAT Beat in Enum.GetValues(typeof(dorrivioDMXSceneLength.DMX_SCENE_LENGTH_BEAT)))
            {
                cmbNoteLength.Items.Add(Beat);
            }
            cmbNoteLength.SelectedIndex = (int)dorrivioDMXSeq1.SceneLength.Beat;
            cmbNoteLength.IsEnabled = true;
        }

        private void EnumerateCMBTransition()
        {
            // Uses the same disabled refill as EnumerateCMBNote, so CmbTransition_SelectionChanged
            // does not treat the preselection as an edit.
            cmbTransition.IsEnabled = false;
            cmbTransition.Items.Clear();
            foreach (dorrivioDMXSequence.DMX_TRANSITION Transition in Enum.GetValues(typeof(dorrivioDMXSequence.DMX_TRANSITION)))
            {
                cmbTransition.Items.Add(Transition);
            }
            cmbTransition.SelectedIndex = (int)dorrivioDMXSeq1.Transition;
            cmbTransition.IsEnabled = true;
        }

        /// <summary>
        /// Shows a copy of the given sequence in the sequence tab. The current one is kept for
        /// undo first, as SetDMXVenueSettings does for the venue.
        /// </summary>
        private void SetDMXSeq(dorrivioDMXSequence DMXSeq)
        {
            // Playback is stopped first, so the timer is not left running against the sequence
            // being replaced.
            stopSeqSetup();

            dorrivioDMXseqUndo = new dorrivioDMXSequence(dorrivioDMXSeq1);
            undoMode = dorrivioUndoMode.DMXSeq;
            mnuUndo.Header = "Undo DMX Sequence Change";
            mnuUndo.IsEnabled = true;

            dorrivioDMXSeq1 = new dorrivioDMXSequence(DMXSeq);

            _setSeqName(dorrivioDMXSeq1.sName);
            EnumerateCMBNote();
            EnumerateCMBTransition();
            // Disabled while IsChecked is set, so the Checked and Unchecked handlers return at
            // their IsEnabled check.
            chkRepeat.IsEnabled = false;
            chkRepeat.IsChecked = dorrivioDMXSeq1.bRepeat;
            chkRepeat.IsEnabled = true;

            // Rebuilding the list also sets the slider Maximum for the new scene count. No scene
            // is selected, so the info list is cleared.
            _updateDMXSceneList();
            lstDMXSceneInfo.Items.Clear();
        }

        /// <summary>
        /// Plays the sequence by its stopwatch: the frame at the elapsed time goes to the lights
        /// and the slider follows. A sequence that doesn't repeat stops after its last scene.
        /// </summary>
        private void seqTimer_Tick(object sender, EventArgs e)
        {
            if (!bSeqRunning) return;
            if (dorrivioDMXSeq1.iNumScenes < 1) return;

            // Time is read from the stopwatch rather than counted in ticks, so the position stays
            // right even when ticks arrive late.
            seqCurrentTime = seqStopwatch.Elapsed;
            dorrivioDMXSeqScene1 = dorrivioDMXSeq1.GetFrame(seqCurrentTime, dorrivioDMXSeq1.Tempo, AppConfig.DMX);
            if (bDMXon())
            {
                dorrivioDMXSeqScene1.ShowScene(dorrivioDMX1, AppConfig.DMX);
            }

            // dPassed counts how many full passes have elapsed. With 4 scenes of 0.5 s the cycle
            // is 2 s, so at 3.2 s dPassed is 1.6. A repeating sequence then puts the slider at 0.6
            // of its Maximum (24 of 40), and a non-repeating one stops.
            double cycle = dorrivioDMXSeq1.SceneLength.GetBeatSeconds(dorrivioDMXSeq1.Tempo) * dorrivioDMXSeq1.iNumScenes;
            double dPassed = seqCurrentTime.TotalSeconds / cycle;
            // The frame is sent above before this check, so a non-repeating sequence shows the
            // last frame it reached before stopping.
            if (!dorrivioDMXSeq1.bRepeat && (dPassed >= 1.0))
            {
                stopSeqSetup();
                return;
            }

            // The slider is disabled while playing, so its handler ignores this.
            sldSeqPosition.Value = (dPassed - Math.Floor(dPassed)) * sldSeqPosition.Maximum;
        }

        /// <summary>
        /// Loads a user-chosen sequence file and makes it the sequence being edited.
        /// </summary>
        private void mnuLoadDMXSeq_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            string f = dorrivioBTWConstants.DMXSequenceFileExtFilter;
            f += "|All files (*.*)|*.*";
            openFileDialog.Filter = f;
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Load DMX Sequence...";
            // When the configured folder is missing, the dialog keeps its own default folder.
            if (System.IO.Directory.Exists(AppConfig.BTWDMXSequenceFolder))
            {
                openFileDialog.InitialDirectory = AppConfig.BTWDMXSequenceFolder;
            }

            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }

            // The file is read into a new sequence, so a failed load leaves the current one as it
            // was.
            dorrivioDMXSequence DMXSeq = new dorrivioDMXSequence();
            if (!DMXSeq.Load(openFileDialog.FileName))
            {
                return;
            }
            // The path is recorded only after a successful load, so mnuSaveDMXSeq_Click can save
            // back to this file.
            DMXSeq.sFilename = openFileDialog.FileName;

            SetDMXSeq(DMXSeq);
            // SetDMXSeq has already taken an undo snapshot of the replaced sequence, and the newly
            // loaded one starts with no pending changes.
            _setDMXSeqSaveNeeded(false);
        }

        /// <summary>
        /// Saves in place when the sequence's recorded file still exists, and falls back to Save As
        /// otherwise, such as for a sequence that was never saved.
        /// </summary>
        private void mnuSaveDMXSeq_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(dorrivioDMXSeq1.sFilename))
            {
                SaveDMXSeq(dorrivioDMXSeq1.sFilename);
            }
            else
            {
                SaveDMXSeqAs();
            }
            // Once saved, the name is shown again without the "*" marker.
            if (!isDMXSeqSaveNeeded)
            {
                _setSeqName(dorrivioDMXSeq1.sName);
            }
        }

        /// <summary>
        /// Always asks for a file name, even when the sequence already has one.
        /// </summary>
        private void mnuSaveDMXSeqAs_Click(object sender, RoutedEventArgs e)
        {
            SaveDMXSeqAs();
        }
    }

}
