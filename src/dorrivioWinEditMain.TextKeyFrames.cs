/*
 * Manages text key frames: each one ties a playback time to one line (block) of the rich text.
 * Three views are kept in step: the song's TextKeyFrameList, the rows of dtgTextKeyFrames, and a
 * polygon marker per key frame on cnvWaveform, with the selection held as row indices in
 * SelectedTextKeyFrameIndex. Each editing handler first copies the song into songUndo, then
 * changes the list, rebuilds grid and markers through ResetTextKeyFrameList, flags the song as
 * needing a save and refreshes the text overlay. The isTextKeyFrameListUpdating flag keeps the
 * grid's selection handler from overwriting SelectedTextKeyFrameIndex while rows and selections
 * are being rebuilt in code. Mouse events on markers are passed on to the waveform canvas handlers
 * in canvas coordinates.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Media;

namespace BackingTrackWorkstation
{
    public partial class dorrivioWinEditMain : Window
    {
        /// <summary>
        /// Rebuilds the grid from the song's key frames. Each row shows the highlight flag, the
        /// start time as m:ss.ff (65.25 s gives "1:05.25"), the line number, and the line text.
        /// Text longer than TextKeyFrameMaxTextLength is cut and gets "..." added; with a limit of
        /// 10, a 14 character line shows its first 10 characters plus "...". Rows whose index is in
        /// SelectedTextKeyFrameIndex are reselected, and every marker is then rebuilt.
        /// </summary>
        void ResetTextKeyFrameList()
        {
            // Set before rows are cleared and reselected so that the SelectionChanged events
            // raised here do not replace SelectedTextKeyFrameIndex.
            isTextKeyFrameListUpdating = true;
            dtgTextKeyFrames.IsEnabled = false;
            ClearTextKeyFrameCursors();
            dtgTextKeyFrames.Items.Clear();

            // The row objects are made fresh on each rebuild and hold only display strings; edits
            // go to the song's key frames, not to these rows.
            TextKeyFrameInfoList = new dorrivioTextKeyFrameInfo[dorrivioSong1.TextKeyFrameList.NumKeyFrames];

            for (int i = 0; i < dorrivioSong1.TextKeyFrameList.NumKeyFrames; i++)
            {
                TextKeyFrameInfoList[i] = new dorrivioTextKeyFrameInfo();
                TextKeyFrameInfoList[i].IsTextLineHighlightOn = dorrivioSong1.TextKeyFrameList.KeyFrames[i].IsTextLineHighlightOn;
                TextKeyFrameInfoList[i].StartTime = dorrivioSong1.TextKeyFrameList.KeyFrames[i].StartTime.ToString(@"m\:ss\.ff");
                TextKeyFrameInfoList[i].LineNumber = dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineNumber.ToString();

                string sTextLine = "";

                if (dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText.Length > AppConfig.TextKeyFrameMaxTextLength)
                {
                    sTextLine = dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText.Substring(0, AppConfig.TextKeyFrameMaxTextLength) + "...";
                }
                else
                {
                    sTextLine = dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText;
                }

                TextKeyFrameInfoList[i].TextLine = sTextLine;
                dtgTextKeyFrames.Items.Add(TextKeyFrameInfoList[i]);

                bool IsInList = false;

                // Selected indices past the end of the list never match a row; they are dropped
                // from the grid but stay in the array.
                for (int j = 0; j < SelectedTextKeyFrameIndex.Length; j++)
                {
                    if (SelectedTextKeyFrameIndex[j] == i)
                    {
                        IsInList = true;
                    }
                }

                if (IsInList)
                {
                    // Items[i] is the row just added, since rows are added in key-frame order.
                    dtgTextKeyFrames.SelectedItems.Add(dtgTextKeyFrames.Items[i]);
                }
            }

            ResetTextKeyFrameCursorAll();

            dtgTextKeyFrames.UpdateLayout();

            dtgTextKeyFrames.IsEnabled = true;
            isTextKeyFrameListUpdating = false;
        }

        /// <summary>
        /// Sets the highlight flag of the grid's SelectedIndex row from the checkbox state. With
        /// several rows selected, only that one row changes. Markers are redrawn and the overlay
        /// refreshed afterwards.
        /// </summary>
        private void chkTextKeyFrameOn_Click(System.Object sender, RoutedEventArgs e)
        {
            int iIndex = dtgTextKeyFrames.SelectedIndex;
            if (iIndex < 0)
            {
                return;
            }

            if (iIndex >= dorrivioSong1.TextKeyFrameList.NumKeyFrames)
            {
                MessageBox.Show("Error: Selected Text Key Frame index is greater than number of Key Frames");
                return;
            }

            // songUndo holds a copy of the song taken before this change, and undoMode tells the
            // undo command which kind of change it was. Any later edit replaces the copy.
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.TextKeyFrame;
            mnuUndo.Header = "Undo Text Key Frame Change";
            mnuUndo.IsEnabled = true;

            if ((sender as CheckBox).IsChecked.Value)
            {
                dorrivioSong1.TextKeyFrameList.KeyFrames[iIndex].IsTextLineHighlightOn = true;
            }
            else
            {
                dorrivioSong1.TextKeyFrameList.KeyFrames[iIndex].IsTextLineHighlightOn = false;
            }

            ResetTextKeyFrameCursorAll();
            SongSaveNeeded(true);

            UpdateRTFOverlay();
        }

        /// <summary>
        /// Replaces the whole key-frame list as one undoable change, then rebuilds the grid and
        /// markers and refreshes the overlay.
        /// </summary>
        void SetTextKeyFrames(dorrivioTextKeyFrameList textKeyFrameList)
        {
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.TextKeyFrame;
            mnuUndo.Header = "Undo Text Key Frame Change";
            mnuUndo.IsEnabled = true;

            ClearTextKeyFrameCursors();
            // The given list is wrapped in a new dorrivioTextKeyFrameList rather than assigned, and the
            // old markers are removed first while the old list still holds them.
            dorrivioSong1.TextKeyFrameList = new dorrivioTextKeyFrameList(textKeyFrameList);

            ResetTextKeyFrameList();
            UpdateRTFOverlay();
        }

        void btnAddTextKeyFrame_Click(object sender, RoutedEventArgs e)
        {
            addTextKeyFrame();
        }

        /// <summary>
        /// Adds a key frame at the current playback time, tied to the block that holds the text
        /// caret. Audio and text must both be loaded. The pop-out window's text box is used when it
        /// is shown; otherwise the main one is used. The new key frame's text comes from GetRTFLine
        /// for that block index.
        /// </summary>
        void addTextKeyFrame()
        {
            if (playbackReady == false)
            {
                MessageBox.Show("Audio needs to be loaded before adding key frames.");
                return;
            }

            RichTextBox rtfBoxActive;

            if (AppConfig.IsRTFPopOutWindowShownEM == true)
            {
                rtfBoxActive = dorrivioWinEditRTFPopOut1.rtfBox1;
            }
            else
            {
                rtfBoxActive = rtfBox1;
            }

            if (rtfBoxActive.Document.Blocks.Count < 1)
            {
                MessageBox.Show("Text needs to be loaded before adding key frames.");
                return;
            }

            TimeSpan TSCurPlayPos = GetCurrentPlaybackPosition();
            // -1 means the caret's line lies within no block's vertical span.
            int iLineNumber = GetSelectedTextBlockIndex(rtfBoxActive);
            if (iLineNumber < 0)
            {
                MessageBox.Show("Place Text Cursor to the desired Key Frame Position.");
                return;
            }

            string sText = GetRTFLine(iLineNumber);

            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.TextKeyFrame;
            mnuUndo.Header = "Undo Text Key Frame Change";
            mnuUndo.IsEnabled = true;

            dorrivioSong1.TextKeyFrameList.AddKeyFrame(new dorrivioTextKeyFrame(TSCurPlayPos, iLineNumber, false, sText, true));
            // TextLineCount is refreshed from the active box because the line-number handlers use
            // it as the upper bound.
            dorrivioSong1.TextLineCount = rtfBoxActive.Document.Blocks.Count;

            ResetTextKeyFrameList();
            SongSaveNeeded(true);
            UpdateRTFOverlay();

            // Return focus back to the play button so that the space bar can be used to trigger play
            btnPlay.Focus();
        }

        /// <summary>
        /// Deletes every selected key frame as one undoable change. Their markers are removed from
        /// the canvas as well.
        /// </summary>
        void btnDeleteTextKeyFrame_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1)
            {
                return;
            }

            if (SelectedTextKeyFrameIndex.Length < 1)
            {
                return;
            }

            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.TextKeyFrame;
            mnuUndo.Header = "Undo Text Key Frame Change";
            mnuUndo.IsEnabled = true;

            // Sorts the selected indices ascending with adjacent swaps, so {5, 2, 7} becomes {2,
            // 5, 7} and deletion below runs 7, 5, 2.
            if (SelectedTextKeyFrameIndex.Length > 1)
            {
                for (int i = 0; i < SelectedTextKeyFrameIndex.Length - 1; i++)
                {
                    for (int j = 0; j < SelectedTextKeyFrameIndex.Length - 1; j++)
                    {
                        if (SelectedTextKeyFrameIndex[j] > SelectedTextKeyFrameIndex[j + 1])
                        {
                            int tmp = SelectedTextKeyFrameIndex[j];
                            SelectedTextKeyFrameIndex[j] = SelectedTextKeyFrameIndex[j + 1];
                            SelectedTextKeyFrameIndex[j + 1] = tmp;
                        }
                    }
                }
            }

            // Delete the greatest index first, then work up
            // Otherwise we will shift indices before they are used to delete
            for (int i = SelectedTextKeyFrameIndex.Length - 1; i >= 0; i--)
            {
                int iIndex = SelectedTextKeyFrameIndex[i];
                // The marker is taken off the canvas while the key frame can still be reached by
                // its index.
                cnvWaveform.Children.Remove(dorrivioSong1.TextKeyFrameList.KeyFrames[iIndex].Cursor);
                dorrivioSong1.TextKeyFrameList.Delete(iIndex);
            }

            // The old indices point at removed or shifted rows, so the selection is emptied before
            // the rebuild.
            SelectedTextKeyFrameIndex = new int[0];
            ResetTextKeyFrameList();
            ResetTextKeyFrameCursorAll();
            SongSaveNeeded(true);
            UpdateRTFOverlay();
        }

        /// <summary>
        /// Moves the start time of exactly one selected key frame to the current playback position.
        /// </summary>
        private void btnSetTextKeyFrameTime_Click(object sender, RoutedEventArgs e)
        {
            if (playbackReady == false)
            {
                MessageBox.Show("Audio needs to be loaded before setting key frame time.");
                return;
            }

            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1)
            {
                return;
            }

            if (dtgTextKeyFrames.SelectedItems.Count > 1)
            {
                MessageBox.Show("Select Only 1 Text Key Frame to Set Time");
                return;
            }

            int iIndex = dtgTextKeyFrames.SelectedIndex;
            if (iIndex < 0)
            {
                MessageBox.Show("Select Text Key Frame");
                return;
            }

            if (iIndex >= dorrivioSong1.TextKeyFrameList.NumKeyFrames)
            {
                MessageBox.Show("Error: Selected Text Key Frame index is greater than number of Key Frames");
                return;
            }

            TimeSpan TSCurPlayPos = GetCurrentPlaybackPosition();
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.TextKeyFrame;
            mnuUndo.Header = "Undo Text Key Frame Change";
            mnuUndo.IsEnabled = true;

            // SetTimeTrackIndex returns an index for the changed key frame, and that index
            // replaces the first selected index so the rebuilt grid selects that row.
            SelectedTextKeyFrameIndex[0] = dorrivioSong1.TextKeyFrameList.SetTimeTrackIndex(iIndex, TSCurPlayPos);
            ResetTextKeyFrameList();
            SongSaveNeeded(true);
            UpdateRTFOverlay();
        }

        /// <summary>
        /// Moves the selected key frames to other lines by the same amount. The amount comes from
        /// the grid's SelectedIndex row and the block holding the caret. Each moved key frame gets
        /// the text of its new line.
        /// </summary>
        void btnSetTextKeyFrameLineNumber_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1)
            {
                return;
            }

            int iIndex = dtgTextKeyFrames.SelectedIndex;
            if (iIndex < 0)
            {
                MessageBox.Show("Select Text Key Frame");
                return;
            }

            if (iIndex >= dorrivioSong1.TextKeyFrameList.NumKeyFrames)
            {
                MessageBox.Show("Error: Selected Text Key Frame index is greater than number of Key Frames");
                return;
            }

            RichTextBox rtfBoxActive;

            if (AppConfig.IsRTFPopOutWindowShownEM == true)
            {
                rtfBoxActive = dorrivioWinEditRTFPopOut1.rtfBox1;
            }
            else
            {
                rtfBoxActive = rtfBox1;
            }

            if (rtfBoxActive.Document.Blocks.Count < 1)
            {
                MessageBox.Show("Text needs to be loaded before adding key frames.");
                return;
            }

            int iTextLineNum = GetSelectedTextBlockIndex(rtfBoxActive);
            if (iTextLineNum < 0)
            {
                MessageBox.Show("Place Text Cursor to the desired Key Frame Position.");
                return;
            }

            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.TextKeyFrame;
            mnuUndo.Header = "Undo Text Key Frame Change";
            mnuUndo.IsEnabled = true;

            // Calculate offset of the text line number for the current selected text key frame
            // Then apply this offset to the other selected text key frames
            int iLineNumberOffset = iTextLineNum - dorrivioSong1.TextKeyFrameList.KeyFrames[iIndex].LineNumber;
            for (int i = 0; i < SelectedTextKeyFrameIndex.Length; i++)
            {
                int iTextKeyFrameIndex = SelectedTextKeyFrameIndex[i];
                int iTextLineNumber = dorrivioSong1.TextKeyFrameList.KeyFrames[iTextKeyFrameIndex].LineNumber + iLineNumberOffset;

                // Key frames whose target line falls outside 0 to TextLineCount - 1 are left
                // unchanged; the rest still move.
                if ((iTextLineNumber < dorrivioSong1.TextLineCount) && (iTextLineNumber >= 0))
                {
                    string sText = GetRTFLine(iTextLineNumber);
                    dorrivioSong1.TextKeyFrameList.SetLineText(iTextKeyFrameIndex, iTextLineNumber, sText);
                }
            }

            ResetTextKeyFrameList();
            SongSaveNeeded(true);
            UpdateRTFOverlay();
        }

        /// <summary>
        /// Moves each selected key frame down one line and takes that line's text. A key frame
        /// already on the last line, TextLineCount - 1, stays put.
        /// </summary>
        private void btnLineNumberPlusOne_Click(System.Object sender, RoutedEventArgs e)
        {
            // Check for at least 1 selected text key frame
            if (SelectedTextKeyFrameIndex.Length < 1)
            {
                return;
            }

            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.TextKeyFrame;
            mnuUndo.Header = "Undo Text Key Frame Change";
            mnuUndo.IsEnabled = true;

            // The button stays disabled until the list, markers and overlay have been refreshed.
            btnLineNumberPlusOne.IsEnabled = false;

            // Go through the selected text key frames, and increment all of them
            for (int i = 0; i < SelectedTextKeyFrameIndex.Length; i++)
            {
                // Line number cannot be TextLineCount, meaning there is no text line after the last text line
                if (dorrivioSong1.TextKeyFrameList.KeyFrames[SelectedTextKeyFrameIndex[i]].LineNumber < (dorrivioSong1.TextLineCount - 1))
                {
                    int iKFIndex = SelectedTextKeyFrameIndex[i];
                    int iLineNumber = dorrivioSong1.TextKeyFrameList.KeyFrames[iKFIndex].LineNumber + 1;

                    string sText = GetRTFLine(iLineNumber);
                    dorrivioSong1.TextKeyFrameList.SetLineText(iKFIndex, iLineNumber, sText);
                }
            }

            ResetTextKeyFrameList();
            SongSaveNeeded(true);
            UpdateRTFOverlay();

            btnLineNumberPlusOne.IsEnabled = true;
        }

        /// <summary>
        /// Moves each selected key frame up one line and takes that line's text. It is the mirror
        /// of the plus-one handler.
        /// </summary>
        private void btnLineNumberMinusOne_Click(System.Object sender, RoutedEventArgs e)
        {
            // Check for at least 1 selected text key frame
            if (SelectedTextKeyFrameIndex.Length < 1)
            {
                return;
            }

            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.TextKeyFrame;
            mnuUndo.Header = "Undo Text Key Frame Change";
            mnuUndo.IsEnabled = true;

            btnLineNumberMinusOne.IsEnabled = false;

            // Go through the selected text key frames, and decrement all of them
            for (int i = 0; i < SelectedTextKeyFrameIndex.Length; i++)
            {
                // Line number cannot be less than 1
                // rtfBox1.Document.Blocks is 0 based, but the first text line is 1
                if (dorrivioSong1.TextKeyFrameList.KeyFrames[SelectedTextKeyFrameIndex[i]].LineNumber > 1)
                {
                    int iKFIndex = SelectedTextKeyFrameIndex[i];
                    int iLineNumber = dorrivioSong1.TextKeyFrameList.KeyFrames[iKFIndex].LineNumber - 1;

                    string sText = GetRTFLine(iLineNumber);
                    dorrivioSong1.TextKeyFrameList.SetLineText(iKFIndex, iLineNumber, sText);
                }
            }

            ResetTextKeyFrameList();
            SongSaveNeeded(true);
            UpdateRTFOverlay();

            btnLineNumberMinusOne.IsEnabled = true;
        }

        /// <summary>
        /// Empties the selection, then rebuilds the grid so no rows are selected and all markers
        /// return to the configured alpha.
        /// </summary>
        void btnDeselectTextKeyFrames_Click(System.Object sender, RoutedEventArgs e)
        {
            isTextKeyFrameListUpdating = true;
            SelectedTextKeyFrameIndex = new int[0];
            ResetTextKeyFrameList();
            isTextKeyFrameListUpdating = false;
        }

        /// <summary>
        /// Returns the index of the first block whose vertical span contains the top of the caret's
        /// visual line, or -1 for an empty document or no match. A block matches when its start top
        /// is at or above the caret line's top and its end bottom is at or below it. The parameter
        /// is used here, not the field of the same name.
        /// </summary>
        private int GetSelectedTextBlockIndex(System.Windows.Controls.RichTextBox rtfBox1)
        {
            if (rtfBox1.Document.Blocks.Count > 0)
            {
                // Measuring the start of the caret's visual line, rather than the caret itself,
                // gives a wrapped paragraph one answer whichever of its lines holds the caret.
                Rect RectPosStart = rtfBox1.CaretPosition.GetLineStartPosition(0).GetCharacterRect(LogicalDirection.Forward);

                for (int i = 0; i < rtfBox1.Document.Blocks.Count; i++)
                {
                    Rect RectBlockStart = rtfBox1.Document.Blocks.ElementAt(i).ContentStart.GetCharacterRect(LogicalDirection.Forward);

                    if (RectBlockStart.Top <= RectPosStart.Top)
                    {
                        Rect RectBlockEnd = rtfBox1.Document.Blocks.ElementAt(i).ContentEnd.GetCharacterRect(LogicalDirection.Backward);
                        if (RectPosStart.Top <= RectBlockEnd.Bottom)
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Turns mouse movement over a marker into the canvas's down, drag, up and move calls, so
        /// dragging on a marker behaves like dragging on the waveform.
        /// </summary>
        void TextKeyFrameCursor_MouseMove(object sender, MouseEventArgs e)
        {
            // Positions are taken relative to cnvWaveform so the canvas handlers get the same
            // coordinates as their own events.
            Point TBMousePos = e.GetPosition(cnvWaveform);
            if ((TBMousePos.X == iLastMouseX) && (TBMousePos.Y == iLastMouseY))
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A pressed button seen while no press is in progress counts as a new press; while
                // a press or drag is in progress it counts as a drag.
                if ((mouseMode == dorrivioMouseMode.None) || (mouseMode == dorrivioMouseMode.MouseMove) || (mouseMode == dorrivioMouseMode.MouseUp))
                {
                    mouseMode = dorrivioMouseMode.MouseDown;
                    cnvWaveformMouseDown(TBMousePos.X, TBMousePos.Y);
                }
                else
                {
                    mouseMode = dorrivioMouseMode.MouseDrag;
                    cnvWaveformMouseDrag(TBMousePos.X, TBMousePos.Y);
                }
            }
            else
            {
                // Releasing the button after a press or a drag ends it with a mouse up; otherwise
                // this is a plain move.
                if (mouseMode == dorrivioMouseMode.MouseDown)
                {
                    mouseMode = dorrivioMouseMode.MouseUp;
                    cnvWaveformMouseUp(TBMousePos.X, TBMousePos.Y);
                }
                else if (mouseMode == dorrivioMouseMode.MouseDrag)
                {
                    mouseMode = dorrivioMouseMode.MouseUp;
                    cnvWaveformMouseUp(TBMousePos.X, TBMousePos.Y);
                }
                else
                {
                    mouseMode = dorrivioMouseMode.MouseMove;
                    cnvWaveformMouseMove(TBMousePos.X, TBMousePos.Y);
                }
            }
        }

        /// <summary>
        /// Playback is stopped before the press is passed to the canvas handler.
        /// </summary>
        void TextKeyFrameCursor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (waveOut.PlaybackState == NAudio.Wave.PlaybackState.Playing)
            {
                StopPlayback();
            }

            mouseMode = dorrivioMouseMode.MouseDown;
            Point TBMousePos = e.GetPosition(cnvWaveform);
            cnvWaveformMouseDown(TBMousePos.X, TBMousePos.Y);
        }

        void TextKeyFrameCursor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseMode = dorrivioMouseMode.MouseUp;
            Point TBMousePos = e.GetPosition(cnvWaveform);
            cnvWaveformMouseUp(TBMousePos.X, TBMousePos.Y);
        }

        /// <summary>
        /// Builds one brush from the configured key-frame line colour with the given alpha and uses
        /// it for both outline and fill. Selected markers get 255, fully opaque.
        /// </summary>
        void SetPolygonTransparency(Polygon pg1, byte val)
        {
            SolidColorBrush TmpBrush1 = new SolidColorBrush(Color.FromArgb(val, (byte)AppConfig.TextKeyFrameLineR, (byte)AppConfig.TextKeyFrameLineG, (byte)AppConfig.TextKeyFrameLineB));
            pg1.Stroke = TmpBrush1;
            pg1.Fill = TmpBrush1;
        }

        /// <summary>
        /// Makes iIndex the only selected key frame. It does nothing while a rebuild is in
        /// progress.
        /// </summary>
        void SelectTextKeyFrame(int iIndex)
        {
            if (isTextKeyFrameListUpdating == true)
            {
                return;
            }

            SelectedTextKeyFrameIndex = [iIndex];

            // The grid row is selected only when it exists; SelectedTextKeyFrameIndex is set
            // either way.
            if ((dtgTextKeyFrames != null) && (iIndex < dtgTextKeyFrames.Items.Count))
            {
                dtgTextKeyFrames.IsEnabled = false;
                dtgTextKeyFrames.SelectedIndex = iIndex;
                dtgTextKeyFrames.IsEnabled = true;
            }

            ResetTextKeyFrameList();
            isTextKeyFrameListUpdating = false;
        }

        /// <summary>
        /// Appends iIndex to the selection unless it is already there. The array is copied into one
        /// a single element longer, and the grid and markers are then rebuilt.
        /// </summary>
        void AddTextKeyFrameToSelection(int iIndex)
        {
            for (int i = 0; i < SelectedTextKeyFrameIndex.Length; i++)
            {
                if (SelectedTextKeyFrameIndex[i] == iIndex)
                {
                    // Item is already selected, so leave it at that
                    return;
                }
            }

            int iLength = SelectedTextKeyFrameIndex.Length;
            int[] iTmp = new int[iLength];

            // Save old SelectedTextKeyFrameIndex
            for (int i = 0; i < iLength; i++)
            {
                iTmp[i] = SelectedTextKeyFrameIndex[i];
            }

            // Create a larger SelectedTextKeyFrameIndex array, and copy the old elements back
            SelectedTextKeyFrameIndex = new int[iLength + 1];

            for (int i = 0; i < iLength; i++)
            {
                SelectedTextKeyFrameIndex[i] = iTmp[i];
            }

            SelectedTextKeyFrameIndex[iLength] = iIndex;

            ResetTextKeyFrameList();
        }

        /// <summary>
        /// Shift-style selection: extends the selection from the smallest selected index to iIndex.
        /// With nothing usable selected, it falls back to selecting iIndex alone.
        /// </summary>
        void AddTextKeyFrameRangeToSelection(int iIndex)
        {
            if (SelectedTextKeyFrameIndex.Length < 1)
            {
                SelectTextKeyFrame(iIndex);
                return;
            }

            // Find the smallest already selected index
            int iMinIndex = dorrivioSong1.TextKeyFrameList.NumKeyFrames;

            for (int i = 0; i < SelectedTextKeyFrameIndex.Length; i++)
            {
                if (SelectedTextKeyFrameIndex[i] < iMinIndex)
                {
                    iMinIndex = SelectedTextKeyFrameIndex[i];
                }
            }

            if (iMinIndex >= dorrivioSong1.TextKeyFrameList.NumKeyFrames)
            {
                SelectTextKeyFrame(iIndex);
                return;
            }

            // Add all keyframe cursors in between minindex and iIndex
            if (iMinIndex < iIndex)
            {
                for (int i = iMinIndex; i <= iIndex; i++)
                {
                    AddTextKeyFrameToSelection(i);
                }
            }
            // Example: selection {5}, clicked 2, adds 2, 3 and 4; 5 is already selected. Each
            // addition rebuilds the grid.
            if (iMinIndex > iIndex)
            {
                for (int i = iIndex; i < iMinIndex; i++)
                {
                    AddTextKeyFrameToSelection(i);
                }
            }
        }

        /// <summary>
        /// Takes every key frame's marker off the canvas; the marker objects stay attached to their
        /// key frames.
        /// </summary>
        void ClearTextKeyFrameCursors()
        {
            if (cnvWaveform == null)
            {
                return;
            }

            if (dorrivioSong1 == null)
            {
                return;
            }

            for (int i = 0; i < dorrivioSong1.TextKeyFrameList.NumKeyFrames; i++)
            {
                if (dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor != null)
                {
                    cnvWaveform.Children.Remove(dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor);
                }
            }
        }

        /// <summary>
        /// Redraws all markers from scratch. Markers are drawn only when audio is loaded and key
        /// frames exist.
        /// </summary>
        void ResetTextKeyFrameCursorAll()
        {
            if (cnvWaveform == null)
            {
                return;
            }

            if (dorrivioSong1 == null)
            {
                return;
            }

            ClearTextKeyFrameCursors();

            if (playbackReady == false)
            {
                return;
            }

            if (dorrivioSong1.TextKeyFrameList == null)
            {
                return;
            }
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1)
            {
                return;
            }

            TimeSpan TotalAudioLength = GetAudioLength();

            for (int i = 0; i < dorrivioSong1.TextKeyFrameList.NumKeyFrames; i++)
            {
                TimeSpan TimeTrigger = dorrivioSong1.TextKeyFrameList.KeyFrames[i].StartTime;

                // A marker's X is its share of the audio length times the scaled waveform width.
                // Example: 30 s into 120 s audio, an 800 px image and a scale of 2 give 0.25 ×
                // 1600 = 400.
                double dX = (TimeTrigger.TotalSeconds / TotalAudioLength.TotalSeconds) * (imgWaveform.ActualWidth * audioWaveformXScale);

                dorrivioSong1.TextKeyFrameList.KeyFrames[i].InitCursor(dX, scrollViewWaveform.ViewportHeight, AppConfig);
                // Handlers are attached to the cursor that InitCursor has just set up on each
                // pass, so markers answer to mouse events after every redraw.
                dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor.MouseMove += TextKeyFrameCursor_MouseMove;
                dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor.MouseDown += TextKeyFrameCursor_MouseDown;
                dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor.MouseUp += TextKeyFrameCursor_MouseUp;

                cnvWaveform.Children.Add(dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor);

                bool IsSelected = false;

                for (int j = 0; j < SelectedTextKeyFrameIndex.Length; j++)
                {
                    if (SelectedTextKeyFrameIndex[j] == i)
                    {
                        IsSelected = true;
                    }
                }

                // Selected markers are fully opaque; the others use the configured alpha
                // TextKeyFrameLineA.
                if (IsSelected == true)
                {
                    SetPolygonTransparency(dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor, 255);
                }
                else
                {
                    SetPolygonTransparency(dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor, (byte)AppConfig.TextKeyFrameLineA);
                }
            }
        }

        /// <summary>
        /// Copies the grid's selection into SelectedTextKeyFrameIndex by row position, then
        /// re-tints the markers without rebuilding the grid.
        /// </summary>
        void dtgTextKeyFrames_SelectionChanged(System.Object sender, SelectionChangedEventArgs e)
        {
            if (isTextKeyFrameListUpdating == true)
            {
                return;
            }

            int iSelTextKFCnt = dtgTextKeyFrames.SelectedItems.Count;
            SelectedTextKeyFrameIndex = new int[iSelTextKFCnt];

            for (int i = 0; i < iSelTextKFCnt; i++)
            {
                // IndexOf gives the row position, which matches the key-frame index because rows
                // are added in list order.
                SelectedTextKeyFrameIndex[i] = dtgTextKeyFrames.Items.IndexOf(dtgTextKeyFrames.SelectedItems[i]);
            }


            for (int i = 0; i < dorrivioSong1.TextKeyFrameList.NumKeyFrames; i++)
            {
                // Markers are only made once audio is loaded
                if (dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor == null)
                {
                    continue;
                }

                bool IsSelected = false;

                for (int j = 0; j < SelectedTextKeyFrameIndex.Length; j++)
                {
                    if (SelectedTextKeyFrameIndex[j] == i)
                    {
                        IsSelected = true;
                    }
                }

                if (IsSelected == true)
                {
                    SetPolygonTransparency(dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor, 255);
                }
                else
                {
                    SetPolygonTransparency(dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor, (byte)AppConfig.TextKeyFrameLineA);
                }
            }
        }

        /// <summary>
        /// Hides markers without taking them off the canvas, so ShowTextKeyFrameCursors can bring
        /// them back without a rebuild.
        /// </summary>
        void HideTextKeyFrameCursors()
        {
            if (cnvWaveform == null)
            {
                return;
            }

            if (dorrivioSong1 == null)
            {
                return;
            }

            if (playbackReady == false)
            {
                return;
            }
            if (dorrivioSong1.TextKeyFrameList == null)
            {
                return;
            }
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1)
            {
                return;
            }

            for (int i = 0; i < dorrivioSong1.TextKeyFrameList.NumKeyFrames; i++)
            {
                if (dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor != null)
                {
                    dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Makes any existing markers visible again; no markers are created here.
        /// </summary>
        void ShowTextKeyFrameCursors()
        {
            if (cnvWaveform == null)
            {
                return;
            }

            if (dorrivioSong1 == null)
            {
                return;
            }
            if (playbackReady == false)
            {
                return;
            }
            if (dorrivioSong1.TextKeyFrameList == null)
            {
                return;
            }
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1)
            {
                return;
            }

            for (int i = 0; i < dorrivioSong1.TextKeyFrameList.NumKeyFrames; i++)
            {
                if (dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor != null)
                {
                    dorrivioSong1.TextKeyFrameList.KeyFrames[i].Cursor.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Double-clicking a row seeks playback to that key frame, then updates the position
        /// display and scrolls the waveform view to the new position.
        /// </summary>
        void dtgTextKeyFrames_MouseDoubleClick(System.Object sender, MouseButtonEventArgs e)
        {
            if (playbackReady == false)
            {
                return;
            }

            if (dorrivioSong1 == null)
            {
                return;
            }
            if (dorrivioSong1.TextKeyFrameList == null)
            {
                return;
            }
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1)
            {
                return;
            }

            int iIndex = dtgTextKeyFrames.SelectedIndex;

            if (iIndex < 0)
            {
                return;
            }

            if (iIndex >= dorrivioSong1.TextKeyFrameList.NumKeyFrames)
            {
                return;
            }

            // The seek target is 0.025 s after the start time; a key frame at 12.5 s seeks to
            // 12.525 s.
            double dTmp = dorrivioSong1.TextKeyFrameList.KeyFrames[iIndex].StartTime.TotalSeconds + 0.025;

            SetCurrentPlaybackPosition(TimeSpan.FromSeconds(dTmp));

            updateAudioPos();
            moveAudioScrollBarToCurrentPos();


        }
    }
}
