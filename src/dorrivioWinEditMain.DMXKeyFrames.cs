/*
 * Draws the song's DMX key frames onto the waveform canvas and keeps them in step with the key
 * frame grid. Each key frame gets a cursor at its start time and a row of beat markers up to the
 * next key frame or the end of the audio. Highlighting depends on the shared
 * SelectedDMXKeyFrameIndex array, which grid selection, canvas clicks and range selection all
 * rewrite. Cursor mouse events go through the mouseMode state into the canvas handlers. The
 * isDMXKeyFrameListUpdating flag is raised while code changes the grid, so selection and combo
 * handlers ignore the events those changes fire. Each edit first stores one undo snapshot of the
 * whole song, then marks the song as needing a save.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using NAudio.Wave;

namespace BackingTrackWorkstation
{
    /// <summary>
    /// Interaction logic for dorrivioWinEditMain.xaml
    /// </summary>
    public partial class dorrivioWinEditMain : Window
    {
        /// <summary>
        /// Rebuilds every key frame cursor and beat marker from the current song, so it must be
        /// called again after any change to start times, tempo, scene length, repeat or zoom.
        /// </summary>
        private void ResetDMXKeyFrameCursorAll()
        {
            if (cnvWaveform == null) return;
            if (dorrivioSong1 == null) return;

            // Clearing happens before the playback check, so with no audio loaded the old markers
            // are removed and none are drawn.
            ClearDMXKeyFrameCursors();

            if (playbackReady == false) return;

            if (dorrivioSong1.DMXKeyFrameList == null) return;
            if (dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1) return;

            // Positions are fractions of the audio length scaled to the zoomed image width; if the
            // audio length were zero the division would not give a usable position.
            TimeSpan tsAudioLength = GetAudioLength();

            for (int i = 0; i < dorrivioSong1.DMXKeyFrameList.NumKeyFrames; i++)
            {
                TimeSpan tsStartTime = dorrivioSong1.DMXKeyFrameList.KeyFrames[i].StartTime;

                // Example: a key frame at 30 s in 120 s of audio, with a 800 px image and an X
                // scale of 2, gives 0.25 × 1600 = 400 px.
                double xStart = (tsStartTime.TotalSeconds / tsAudioLength.TotalSeconds) * (imgWaveform.ActualWidth * audioWaveformXScale);

                dorrivioSong1.DMXKeyFrameList.KeyFrames[i].InitCursor(xStart, scrollViewWaveform.ViewportHeight, AppConfig);

                // Handlers are attached to the cursor that InitCursor has just left on the key
                // frame, so drags that start on a cursor reach the same canvas mouse logic as
                // drags on the waveform.
                dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor.MouseMove += new System.Windows.Input.MouseEventHandler(DMXKeyFrameCursor_MouseMove);
                dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor.MouseDown += new System.Windows.Input.MouseButtonEventHandler(DMXKeyFrameCursor_MouseDown);
                dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor.MouseUp += new System.Windows.Input.MouseButtonEventHandler(DMXKeyFrameCursor_MouseUp);

                cnvWaveform.Children.Add(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor);

                // Spacing between beat markers is one scene length at the song tempo, turned into
                // pixels with the same scale as the start position.
                double dDMXKeyFrameBeatSeconds = dorrivioSong1.DMXKeyFrameList.KeyFrames[i].DMXSequence.SceneLength.GetBeatSeconds(dorrivioSong1.Tempo);
                double xBeat = (dDMXKeyFrameBeatSeconds / tsAudioLength.TotalSeconds) * (imgWaveform.ActualWidth * audioWaveformXScale);

                // A key frame's markers stop at the next key frame's start, which assumes the list
                // is in start time order; the last key frame runs to the end of the audio.
                TimeSpan tsEndTime = tsAudioLength;
                if (i < dorrivioSong1.DMXKeyFrameList.NumKeyFrames - 1)
                {
                    tsEndTime = dorrivioSong1.DMXKeyFrameList.KeyFrames[i + 1].StartTime;
                }
                // The sequence start must be copied from the key frame before counting steps,
                // because getSequenceTotalSteps reads the sequence's own StartTime.
                dorrivioSong1.DMXKeyFrameList.KeyFrames[i].DMXSequence.StartTime = dorrivioSong1.DMXKeyFrameList.KeyFrames[i].StartTime;
                int iTotalSteps = getSequenceTotalSteps(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].DMXSequence, tsEndTime);

                dorrivioSong1.DMXKeyFrameList.KeyFrames[i].InitBeatMarkers(xStart, iTotalSteps, xBeat, scrollViewWaveform.ViewportHeight, AppConfig);
                for (int j = 0; j < dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker.Length; j++)
                {
                    cnvWaveform.Children.Add(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j]);
                }

                // A key frame is highlighted when its index appears anywhere in
                // SelectedDMXKeyFrameIndex; this test and the alpha values must match the ones in
                // dtgDMXKeyFrames_SelectionChanged.
                Boolean bSelect = false;
                for (int j = 0; j < SelectedDMXKeyFrameIndex.Length; j++)
                {
                    if (SelectedDMXKeyFrameIndex[j] == i)
                        bSelect = true;
                }
                // Selected frames draw the cursor fully opaque and markers at 192; unselected
                // frames use the configured alpha and half of it for markers, e.g. 128 gives 64.
                if (bSelect == true)
                {
                    SetDMXPolygonTransparency(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor, 255);
                    for (int j = 0; j < dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker.Length; j++)
                    {
                        SetDMXBeatMarkerPolygonTransparency(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j], 192);
                    }
                }
                else
                {
                    SetDMXPolygonTransparency(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor, AppConfig.DMXKeyFrameLineA);
                    for (int j = 0; j < dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker.Length; j++)
                    {
                        SetDMXBeatMarkerPolygonTransparency(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j], (byte)(AppConfig.DMXKeyFrameLineA/2));
                    }
                }

            }

        }

        /// <summary>
        /// Counts how many beat markers a sequence needs between its start and seqEndTime, capped
        /// by its scene count when it does not repeat.
        /// </summary>
        private int getSequenceTotalSteps(dorrivioDMXSequence dorrivioDMXSeq1, TimeSpan seqEndTime)
        {
            int iSteps;
            // The cast truncates toward zero, so a partial beat before the end time is dropped.
            iSteps = (int)((seqEndTime.TotalSeconds - dorrivioDMXSeq1.StartTime.TotalSeconds) / dorrivioDMXSeq1.SceneLength.GetBeatSeconds(dorrivioSong1.Tempo));
            // One is added so the step at the start time itself is counted. Example: start 10 s,
            // end 22 s, 2 s per scene gives 12 / 2 = 6, then 7 steps.
            iSteps = iSteps + 1;

            // A non-repeating sequence with 4 scenes in that 7-step span returns 4; a repeating
            // one returns all 7.
            if (dorrivioDMXSeq1.bRepeat == false && dorrivioDMXSeq1.iNumScenes < iSteps)
                return dorrivioDMXSeq1.iNumScenes;
            else
                return iSteps;
        }

        /// <summary>
        /// Each call builds a new brush from the configured key frame colour with the given alpha
        /// and uses it for both outline and fill.
        /// </summary>
        private void SetDMXPolygonTransparency(System.Windows.Shapes.Polygon pg1, byte val)
        {
            System.Windows.Media.Brush brush1 = new SolidColorBrush(System.Windows.Media.Color.FromArgb(val,
                AppConfig.DMXKeyFrameLineR,
                AppConfig.DMXKeyFrameLineG,
                AppConfig.DMXKeyFrameLineB));
            pg1.Stroke = brush1;
            pg1.Fill = brush1;
        }
        /// <summary>
        /// Same as SetDMXPolygonTransparency but uses the beat marker colour.
        /// </summary>
        private void SetDMXBeatMarkerPolygonTransparency(System.Windows.Shapes.Polygon pg1, byte val)
        {
            System.Windows.Media.Brush brush1 = new SolidColorBrush(System.Windows.Media.Color.FromArgb(val,
                AppConfig.DMXBeatMarkerLineR,
                AppConfig.DMXBeatMarkerLineG,
                AppConfig.DMXBeatMarkerLineB));
            pg1.Stroke = brush1;
            pg1.Fill = brush1;
        }
        /// <summary>
        /// Hides cursors and markers without removing them from the canvas, so
        /// ShowDMXKeyFrameCursors can bring back the same shapes; null shapes are skipped.
        /// </summary>
        private void HideDMXKeyFrameCursors()
        {
            if (cnvWaveform == null) return;
            if (dorrivioSong1 == null) return;
            if (playbackReady == false) return;
            if (dorrivioSong1.DMXKeyFrameList == null) return;
            if (dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1) return;

            for (int i = 0; i < dorrivioSong1.DMXKeyFrameList.NumKeyFrames; i++)
            {
                if (dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor != null)
                {
                    dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor.Visibility = System.Windows.Visibility.Hidden;
                }
                if (dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker != null)
                {
                    for (int j = 0; j < dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker.Length; j++)
                    {
                        if (dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j] != null)
                        {
                            dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j].Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Makes visible again the shapes left on each key frame by the last
        /// ResetDMXKeyFrameCursorAll, with the same guards as HideDMXKeyFrameCursors.
        /// </summary>
        private void ShowDMXKeyFrameCursors()
        {
            if (cnvWaveform == null) return;
            if (dorrivioSong1 == null) return;
            if (playbackReady == false) return;
            if (dorrivioSong1.DMXKeyFrameList == null) return;
            if (dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1) return;

            for (int i = 0; i < dorrivioSong1.DMXKeyFrameList.NumKeyFrames; i++)
            {
                if (dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor != null)
                {
                    dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor.Visibility = System.Windows.Visibility.Visible;
                }
                if (dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker != null)
                {
                    for (int j = 0; j < dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker.Length; j++)
                    {
                        if (dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j] != null)
                        {
                            dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j].Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Rebuilds SelectedDMXKeyFrameIndex from the grid and recolours the canvas shapes to
        /// match.
        /// </summary>
        private void dtgDMXKeyFrames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection events fired while code is refilling or changing the grid, so the
            // array those methods set is not overwritten.
            if (isDMXKeyFrameListUpdating) return;

            int iSelectedItemCount = dtgDMXKeyFrames.SelectedItems.Count;
            SelectedDMXKeyFrameIndex = new int[iSelectedItemCount];

            for (int i = 0; i < iSelectedItemCount; i++)
            {
                // Row positions come from the grid's collection view, so this assumes row order
                // equals key frame order in DMXKeyFrameList.
                SelectedDMXKeyFrameIndex[i] = ((CollectionView)dtgDMXKeyFrames.Items).IndexOf(dtgDMXKeyFrames.SelectedItems[i]);

            }

            // Only the colours change here; shapes are reused, which needs them to have been built
            // by ResetDMXKeyFrameCursorAll for every key frame.
            for (int i = 0; i < dorrivioSong1.DMXKeyFrameList.NumKeyFrames; i++)
            {

                Boolean bSelect = false;
                for (int j = 0; j < SelectedDMXKeyFrameIndex.Length; j++)
                {
                    if (SelectedDMXKeyFrameIndex[j] == i)
                        bSelect = true;
                }
                if (bSelect == true)
                {
                    SetDMXPolygonTransparency(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor, 255);
                    for (int j = 0; j < dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker.Length; j++)
                    {
                        SetDMXBeatMarkerPolygonTransparency(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j], 192);
                    }
                }
                else
                {
                    SetDMXPolygonTransparency(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].Cursor, AppConfig.DMXKeyFrameLineA);
                    for (int j = 0; j < dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker.Length; j++)
                    {
                        SetDMXBeatMarkerPolygonTransparency(dorrivioSong1.DMXKeyFrameList.KeyFrames[i].BeatMarker[j], (byte)(AppConfig.DMXKeyFrameLineA/2));
                    }
                }

            }

        }

        /// <summary>
        /// Turns mouse moves over a cursor into the canvas down, drag, up or move calls, using
        /// mouseMode to tell the first move with the button held from later ones.
        /// </summary>
        private void DMXKeyFrameCursor_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Point pt = e.GetPosition(cnvWaveform);

            //Handle situation where screen cursor did not and mouse did not move
            if (pt.X == iLastMouseX && pt.Y == iLastMouseY) return;

            //Handle mouse button down to move
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // The first move with the left button held, coming from a rest state, counts as a
                // press; every later held move counts as a drag.
                if (mouseMode == dorrivioMouseMode.None || mouseMode == dorrivioMouseMode.MouseMove || mouseMode == dorrivioMouseMode.MouseUp)
                {
                    mouseMode = dorrivioMouseMode.MouseDown;
                    cnvWaveformMouseDown(pt.X, pt.Y);
                }
                else
                {
                    mouseMode = dorrivioMouseMode.MouseDrag;
                    cnvWaveformMouseDrag(pt.X, pt.Y);
                }
                return;
            }

            // A move with the button released while still in the down or drag state ends that
            // gesture with an up call.
            if (mouseMode == dorrivioMouseMode.MouseDown)
            {
                mouseMode = dorrivioMouseMode.MouseUp;
                cnvWaveformMouseUp(pt.X,pt.Y);
                return;
            }

            if (mouseMode == dorrivioMouseMode.MouseDrag)
            {
                mouseMode = dorrivioMouseMode.MouseUp;
                cnvWaveformMouseUp(pt.X, pt.Y);
                return;
            }

            // Only a plain move with no button and no open gesture reaches the canvas move
            // handler.
            mouseMode = dorrivioMouseMode.MouseMove;

            cnvWaveformMouseMove(pt.X, pt.Y);

        }
        /// <summary>
        /// Stops playback when the press happens during playing, then passes the press to the
        /// canvas in canvas coordinates.
        /// </summary>
        private void DMXKeyFrameCursor_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (waveOut.PlaybackState == PlaybackState.Playing)
            {
                StopPlayback();
            }
            mouseMode = dorrivioMouseMode.MouseDown;
            System.Windows.Point pt = e.GetPosition(cnvWaveform);
            cnvWaveformMouseDown(pt.X, pt.Y);
        }
        /// <summary>
        /// Passes the release to the canvas in canvas coordinates and closes the gesture state.
        /// </summary>
        private void DMXKeyFrameCursor_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mouseMode = dorrivioMouseMode.MouseUp;
            System.Windows.Point pt = e.GetPosition(cnvWaveform);
            cnvWaveformMouseUp(pt.X, pt.Y);
        }
        /// <summary>
        /// Replaces the whole selection with one key frame and moves the grid row to it when that
        /// row exists.
        /// </summary>
        private void SelectDMXKeyFrame(int iIndex)
        {
            if (isDMXKeyFrameListUpdating) return;

            SelectedDMXKeyFrameIndex = new int[1];
            SelectedDMXKeyFrameIndex[0] = iIndex;
            // An index past the grid rows still becomes the selection array, but the grid is left
            // unchanged.
            if (dtgDMXKeyFrames != null && iIndex < dtgDMXKeyFrames.Items.Count)
            {
                // The grid is disabled around the SelectedIndex change and enabled again right
                // after.
                dtgDMXKeyFrames.IsEnabled = false;
                dtgDMXKeyFrames.SelectedIndex = iIndex;
                dtgDMXKeyFrames.IsEnabled = true;
            }
            isDMXKeyFrameListUpdating = false;
            return;
        }
        /// <summary>
        /// Appends one index to the selection in the order it was added, ignoring duplicates;
        /// example: [3, 5] plus 4 gives [3, 5, 4].
        /// </summary>
        private void AddDMXKeyFrameToSelection(int iIndex)
        {

            //Check if track already selected
            for (int i = 0; i < SelectedDMXKeyFrameIndex.Length; i++)
            {
                if (SelectedDMXKeyFrameIndex[i] == iIndex)
                {
                    return;
                }
            }

            // The old array is copied out and back into a new array one longer, since arrays
            // cannot grow in place.
            int iCurrentLength = SelectedDMXKeyFrameIndex.Length;
            int[] iIndexList = new int[iCurrentLength];
            for (int i = 0; i < iCurrentLength; i++)
            {
                iIndexList[i] = SelectedDMXKeyFrameIndex[i];
            }

            SelectedDMXKeyFrameIndex = new int[iCurrentLength + 1];

            for (int i = 0; i < iCurrentLength; i++)
            {
                SelectedDMXKeyFrameIndex[i] = iIndexList[i];
            }

            SelectedDMXKeyFrameIndex[iCurrentLength] = iIndex;

            // The list refresh runs once per added index, so a range selection refreshes once for
            // each key frame in the range.
            ResetDMXKeyFrameList();
        }
        /// <summary>
        /// Extends the selection from the lowest selected index to iIndex, falling back to a single
        /// selection when nothing usable is selected.
        /// </summary>
        private void AddDMXKeyFrameRangeToSelection(int iIndex)
        {
            if (SelectedDMXKeyFrameIndex.Length < 1)
            {
                SelectDMXKeyFrame(iIndex);
                return;
            }
            // NumKeyFrames acts as a start value above any valid index, so the minimum search
            // finds the lowest selected index.
            int iSelectedStart = dorrivioSong1.DMXKeyFrameList.NumKeyFrames;
            for (int i = 0; i < SelectedDMXKeyFrameIndex.Length; i++)
            {
                if (SelectedDMXKeyFrameIndex[i] < iSelectedStart)
                {
                    iSelectedStart = SelectedDMXKeyFrameIndex[i];
                }
            }
            // If no selected index is below NumKeyFrames, the selection holds only stale indices
            // and is replaced by iIndex.
            if (iSelectedStart >= dorrivioSong1.DMXKeyFrameList.NumKeyFrames)
            {
                SelectDMXKeyFrame(iIndex);
                return;
            }
            // Example: with {4, 6} selected, clicking 8 adds 4 to 8, the existing entries being
            // ignored as duplicates.
            if (iSelectedStart < iIndex)
            {
                for (int i = iSelectedStart; i <= iIndex; i++)
                {
                    AddDMXKeyFrameToSelection(i);
                }

            }
            // Clicking 2 with {4, 6} selected adds 2 and 3; the anchor 4 is already selected, so
            // the loop stops before it.
            if (iSelectedStart > iIndex)
            {
                for (int i = iIndex; i < iSelectedStart; i++)
                {
                    AddDMXKeyFrameToSelection(i);
                }
            }

        }

        /// <summary>
        /// Clears the selection with the updating flag raised so grid selection events fired during
        /// the refresh do not rebuild it.
        /// </summary>
        private void btnDeselectDMXKeyFrames_Click(object sender, RoutedEventArgs e)
        {
            isDMXKeyFrameListUpdating = true;
            SelectedDMXKeyFrameIndex = new int[0];
            ResetDMXKeyFrameList();
            isDMXKeyFrameListUpdating = false;
        }

        /// <summary>
        /// Moves playback to the double-clicked key frame and scrolls the waveform there.
        /// </summary>
        private void dtgDMXKeyFrames_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (playbackReady == false) return;
            if (dorrivioSong1 == null) return;
            if (dorrivioSong1.DMXKeyFrameList == null) return;
            if (dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1) return;

            int iIndex = dtgDMXKeyFrames.SelectedIndex;
            if (iIndex < 0) return;
            if (iIndex >= dorrivioSong1.DMXKeyFrameList.NumKeyFrames) return;

            // The position lands 25 ms after the key frame start rather than exactly on it.
            double time = dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].StartTime.TotalSeconds + 0.025;
            SetCurrentPlaybackPosition(TimeSpan.FromSeconds(time));

            updateAudioPos();
            moveAudioScrollBarToCurrentPos();
        }

        /// <summary>
        /// Moves one selected key frame to the current playback position after storing an undo
        /// snapshot.
        /// </summary>
        private void btnSetDMXKeyFrameTime_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1) return;

            if (playbackReady == false)
            {
                System.Windows.MessageBox.Show("Audio needs to be loaded before setting key frame time.");
                return;
            }

            int iIndex = dtgDMXKeyFrames.SelectedIndex;
            if (iIndex < 0)
            {
                System.Windows.MessageBox.Show("Select DMX Key Frame");
                return;
            }

            if (iIndex >= dorrivioSong1.DMXKeyFrameList.NumKeyFrames)
            {
                System.Windows.MessageBox.Show("Error: Selected Text Key Frame index is greater than number of Key Frames");
                return;
            }

            // Only one key frame may move at a time, since only one new index is written back.
            if (dtgDMXKeyFrames.SelectedItems.Count > 1)
            {
                System.Windows.MessageBox.Show("Select Only 1 DMX Key Frame to Set Time");
                return;
            }

            // Undo Song Update
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            // The snapshot holds the whole song and replaces any earlier one, so only the latest
            // change can be undone.
            undoMode = dorrivioUndoMode.DMXKeyFrame;
            mnuUndo.Header = "Undo DMX Key Frame Change";
            mnuUndo.IsEnabled = true;

            TimeSpan ts1 = GetCurrentPlaybackPosition();
            // SetTimeTrackIndex returns the key frame's index after the time change, and the
            // selection is set to it so the highlight follows the moved frame.
            SelectedDMXKeyFrameIndex[0] = dorrivioSong1.DMXKeyFrameList.SetTimeTrackIndex(iIndex, ts1);

            ResetDMXKeyFrameList();

            SongSaveNeeded(true);

        }

        /// <summary>
        /// Sets or clears the repeat flag of the selected key frame's sequence from the row's check
        /// box, then redraws the markers, since repeat changes the step count.
        /// </summary>
        private void chkDMXKeyFrameRepeat_Click(object sender, RoutedEventArgs e)
        {
            if (isDMXKeyFrameListUpdating) return;

            int iIndex = dtgDMXKeyFrames.SelectedIndex;
            if (iIndex < 0) return;

            if (iIndex >= dorrivioSong1.DMXKeyFrameList.NumKeyFrames)
            {
                System.Windows.MessageBox.Show("Error: Selected DMX Key Frame index is greater than number of Key Frames");
                return;
            }
            // Undo Song Update
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.DMXKeyFrame;
            mnuUndo.Header = "Undo DMX Key Frame Change";
            mnuUndo.IsEnabled = true;

            CheckBox chkBox = sender as CheckBox;

            // The flag is raised while the song changes so grid events fired by the change are
            // ignored.
            isDMXKeyFrameListUpdating = true;

            if (chkBox.IsChecked.Value)
            {
                dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].DMXSequence.bRepeat = true;
            }
            else
            {
                dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].DMXSequence.bRepeat = false;
            }

            isDMXKeyFrameListUpdating = false;

            // Only the canvas is redrawn; the grid already shows the check box state the user set.
            ResetDMXKeyFrameCursorAll();

            SongSaveNeeded(true);

        }

        /// <summary>
        /// Stores the transition chosen in the row's combo box on the selected key frame's
        /// sequence.
        /// </summary>
        private void CmbKeyframeTransition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDMXKeyFrameListUpdating) return;
            // A row's combo box takes its value from the binding when the row is first shown;
            // only a change from an earlier choice is the user's.
            if (e.RemovedItems.Count == 0) return;

            int iIndex = dtgDMXKeyFrames.SelectedIndex;
            if (iIndex < 0) return;
            if (iIndex >= dorrivioSong1.DMXKeyFrameList.NumKeyFrames)
            {
                System.Windows.MessageBox.Show("Error: Selected DMX Key Frame index is greater than number of Key Frames");
                return;
            }

            if (sender == null) return;

            // Undo Song Update
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.DMXKeyFrame;
            mnuUndo.Header = "Undo DMX Key Frame Change";
            mnuUndo.IsEnabled = true;

            ComboBox cmb1 = sender as ComboBox;

            isDMXKeyFrameListUpdating = true;

            // The combo box position is cast straight to the enum, so the item order in the combo
            // box must match the enum's value order.
            int newStartIndex = cmb1.SelectedIndex;
            dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].DMXSequence.Transition = (dorrivioDMXSequence.DMX_TRANSITION)(newStartIndex);

            isDMXKeyFrameListUpdating = false;

            ResetDMXKeyFrameCursorAll();

            SongSaveNeeded(true);

        }
        /// <summary>
        /// Stores the chosen scene length beat on the selected key frame's sequence; this changes
        /// marker spacing and step counts, hence the redraw.
        /// </summary>
        private void cmbDMXKeyframeBeat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDMXKeyFrameListUpdating) return;
            // A row's combo box takes its value from the binding when the row is first shown;
            // only a change from an earlier choice is the user's.
            if (e.RemovedItems.Count == 0) return;

            int iIndex = dtgDMXKeyFrames.SelectedIndex;
            if (iIndex < 0) return;
            if (iIndex >= dorrivioSong1.DMXKeyFrameList.NumKeyFrames)
            {
                System.Windows.MessageBox.Show("Error: Selected DMX Key Frame index is greater than number of Key Frames");
                return;
            }

            if (sender == null) return;

            // Undo Song Update
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.DMXKeyFrame;
            mnuUndo.Header = "Undo DMX Key Frame Change";
            mnuUndo.IsEnabled = true;

            ComboBox cmb1 = sender as ComboBox;

            isDMXKeyFrameListUpdating = true;

            // As with transitions, the combo item order must match DMX_SCENE_LENGTH_BEAT's value
            // order.
            int newBeatIndex = cmb1.SelectedIndex;
            dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].DMXSequence.SceneLength.Beat = (dorrivioDMXSceneLength.DMX_SCENE_LENGTH_BEAT)(newBeatIndex);

            isDMXKeyFrameListUpdating = false;

            ResetDMXKeyFrameCursorAll();

            SongSaveNeeded(true);

        }

        /// <summary>
        /// Loads a sequence file and puts a copy of it into every selected key frame, keeping each
        /// frame's own transition, scene length and repeat setting.
        /// </summary>
        private void btnReplaceDMXSeq_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1) return;

            if (SelectedDMXKeyFrameIndex.Length < 1) { System.Windows.MessageBox.Show("Please select keyframes to be replaced."); return; }

            OpenFileDialog dlg = new OpenFileDialog();

            string sFilters = dorrivioBTWConstants.DMXSequenceFileExtFilter;
            sFilters += "|All files (*.*)|*.*";
            dlg.Filter = sFilters;
            dlg.FilterIndex = 1;

            dlg.Title = "Load DMX Sequence...";

            // The dialog opens in the folder of dorrivioDMXKeyframe1's sequence file when that
            // file exists, otherwise in the configured sequence folder.
            if (File.Exists(dorrivioDMXKeyframe1.DMXSequence.sFilename) == true)
            {
                try
                {
                    dlg.InitialDirectory = (new FileInfo(dorrivioDMXKeyframe1.DMXSequence.sFilename)).Directory.FullName;
                    string sBaseFile = System.IO.Path.GetFileNameWithoutExtension(dorrivioDMXKeyframe1.DMXSequence.sFilename);
                    dlg.FileName = sBaseFile + dorrivioBTWConstants.DMXSequenceFileExt;

                }
                catch (Exception E)
                {
                    System.Windows.MessageBox.Show("Filename: " + (dorrivioDMXKeyframe1.DMXSequence.sFilename) + " Error: " + E.Message, "File Directory Error...");
                }
            }
            else
            {
                dlg.InitialDirectory = AppConfig.BTWDMXSequenceFolder;

            }
            bool? result = dlg.ShowDialog();

            if (result != true)
            {
                return;
            }

            string sFilename = dlg.FileName;

            FileInfo fi = new FileInfo(sFilename);

            dorrivioDMXSequence dorrivioSeqNew = new dorrivioDMXSequence();

            // No undo snapshot is stored and nothing changes when the file fails to load.
            if (dorrivioSeqNew.Load(sFilename) == false) return;

            // Undo Song Update
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.DMXKeyFrame;
            mnuUndo.Header = "Undo DMX Key Frame Change";
            mnuUndo.IsEnabled = true;

            isDMXKeyFrameListUpdating = true;
            dtgDMXKeyFrames.IsEnabled = false;

            // A copy of the old sequence is taken before it is overwritten, so its settings can be
            // put onto the new one.
            for (int i = SelectedDMXKeyFrameIndex.Length - 1; i >= 0; i--)
            {
                int index = SelectedDMXKeyFrameIndex[i];
                // Each key frame gets its own copy of the loaded sequence rather than sharing one
                // object.
                dorrivioDMXSequence dorrivioDSq1 = new dorrivioDMXSequence(dorrivioSong1.DMXKeyFrameList.KeyFrames[index].DMXSequence);
                dorrivioSong1.DMXKeyFrameList.KeyFrames[index].DMXSequence = new dorrivioDMXSequence(dorrivioSeqNew);
                dorrivioSong1.DMXKeyFrameList.KeyFrames[index].DMXSequence.Transition = dorrivioDSq1.Transition;
                dorrivioSong1.DMXKeyFrameList.KeyFrames[index].DMXSequence.SceneLength = dorrivioDSq1.SceneLength;
                dorrivioSong1.DMXKeyFrameList.KeyFrames[index].DMXSequence.bRepeat = dorrivioDSq1.bRepeat;
            }

            ResetDMXKeyFrameList();

            SongSaveNeeded(true);

            dtgDMXKeyFrames.IsEnabled = true;
            isDMXKeyFrameListUpdating = false;
        }

        private void btnCopyDMXKeyFrames_Click(object sender, RoutedEventArgs e)
        {
            CopyDMXKeyframes();
        }

        /// <summary>
        /// Copies the selected key frames into copiedDMXKeyFrame in start order and enables Paste.
        /// </summary>
        private void CopyDMXKeyframes()
        {
            if (dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1) return;

            if (SelectedDMXKeyFrameIndex.Length < 1) { System.Windows.MessageBox.Show("Please select keyframes to copy."); return; }

            isDMXKeyFrameListUpdating = true;
            dtgDMXKeyFrames.IsEnabled = false;

            // Check that selected key frame are chronological. Otherwise reorder
            if (SelectedDMXKeyFrameIndex.Length > 1)
            {
                // A bubble sort puts the selected indices in ascending order in place, e.g. [5, 2,
                // 7] becomes [2, 5, 7], so the first copied frame is the earliest and the later
                // ones keep positive offsets from it.
                for(int i = 0; i < SelectedDMXKeyFrameIndex.Length - 1; i++)
                {
                    for (int j = 0; j < SelectedDMXKeyFrameIndex.Length - 1 - i; j++)
                    {
                        if (SelectedDMXKeyFrameIndex[j] > SelectedDMXKeyFrameIndex[j + 1])
                        {
                            int temp = SelectedDMXKeyFrameIndex[j];
                            SelectedDMXKeyFrameIndex[j] = SelectedDMXKeyFrameIndex[j + 1];
                            SelectedDMXKeyFrameIndex[j + 1] = temp;
                        }
                    }
                }
            }

            // Each entry is a copy, so later edits to the song do not change what is pasted.
            copiedDMXKeyFrame = new dorrivioDMXKeyFrame[SelectedDMXKeyFrameIndex.Length];

            for (int i = 0; i < SelectedDMXKeyFrameIndex.Length; i++)
            {
                int index = SelectedDMXKeyFrameIndex[i];
                copiedDMXKeyFrame[i] = new dorrivioDMXKeyFrame(dorrivioSong1.DMXKeyFrameList.KeyFrames[index]);
            }


            dtgDMXKeyFrames.IsEnabled = true;
            isDMXKeyFrameListUpdating = false;
            btnPasteDMXKeyFrames.IsEnabled = true;

        }

        private void btnPasteDMXKeyFrames_Click(object sender, RoutedEventArgs e)
        {
            PasteDMXKeyframes();
        }

        /// <summary>
        /// Pastes the copied key frames at the playback position, keeping their spacing in time
        /// relative to the first one.
        /// </summary>
        private void PasteDMXKeyframes()
        {

            // Does nothing until something has been copied.
            if (copiedDMXKeyFrame.Length < 1) return;

            if (playbackReady == false)
            {
                System.Windows.MessageBox.Show("Audio needs to be loaded.");
                return;
            }

            // Undo Song Update
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.DMXKeyFrame;
            mnuUndo.Header = "Undo DMX Key Frame Change";
            mnuUndo.IsEnabled = true;

            TimeSpan ts1 = GetCurrentPlaybackPosition();

            // The first copied frame lands exactly at the playback position and is added without a
            // song length check.
            dorrivioDMXKeyFrame newDMXKeyFrame = new dorrivioDMXKeyFrame(copiedDMXKeyFrame[0]);
            newDMXKeyFrame.StartTime = ts1;
            dorrivioSong1.DMXKeyFrameList.AddKeyFrame(newDMXKeyFrame);

            for (int i = 1; i < copiedDMXKeyFrame.Length; i++)
            {
                newDMXKeyFrame = new dorrivioDMXKeyFrame(copiedDMXKeyFrame[i]);

                // Each later frame keeps its offset from the first: copies at 10, 14 and 20 s
                // pasted at 60 s land at 60, 64 and 70 s.
                double timeDiff = copiedDMXKeyFrame[i].StartTime.TotalSeconds - copiedDMXKeyFrame[0].StartTime.TotalSeconds + ts1.TotalSeconds;
                 
                TimeSpan ts2 = TimeSpan.FromSeconds(timeDiff);

                // Frames that would start after the song length are dropped; the others are still
                // added.
                if (ts2 <= dorrivioSong1.SongLength)
                {
                    newDMXKeyFrame.StartTime = ts2;
                    dorrivioSong1.DMXKeyFrameList.AddKeyFrame(newDMXKeyFrame);
                }
            }
            // All added frames show up in the list and on the canvas only after this refresh.
            ResetDMXKeyFrameList();

            SongSaveNeeded(true);
        }

    }

}
