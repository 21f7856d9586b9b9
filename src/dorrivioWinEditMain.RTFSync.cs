/*
 * Keeps the editor's rich text box in step with song playback and with the song's text key frames.
 * Each key frame pairs a start time with a block (paragraph) index. Between two consecutive
 * frames, the time is spread evenly over the blocks they span, giving a seconds-per-line rate.
 * That rate drives both the auto-scroll and the overlay lines drawn over the box. Every method
 * works on either the docked rtfBox1 or the pop-out's box, chosen by
 * AppConfig.IsRTFPopOutWindowShownEM, so that flag must be set before text moves between them.
 * Moving text goes through CopyRTFDocument, with the save flags captured before and restored
 * after.
 */
using System.Linq;
using System.Windows.Shapes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Documents;

namespace BackingTrackWorkstation
{
    /// <summary>
    /// Interaction logic for dorrivioWinEditMain.xaml
    /// </summary>
    public partial class dorrivioWinEditMain : Window
    {
        #region RTF Sync Settings

        /// <summary>
        /// Scrolls the active box so the playback point sits a fixed fraction down the viewport,
        /// set by RTFScrollToScaleFactor. The playback point is interpolated between the top of the
        /// current block and the top of the next one. The line maths matches
        /// UpdateRTFOverlay(TimeSpan), so the scroll and the overlay agree.
        /// </summary>
        private void ScrollRTFToKeyFrameTarget(TimeSpan CurrentTime)
        {
            // Nothing to align until playback is ready, and a span needs at least two key frames
            // to give a start and an end.
            if (!playbackReady)
            {
                return;
            }
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 2)
            {
                return;
            }
            RichTextBox vRTFBox;

            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                vRTFBox = dorrivioWinEditRTFPopOut1.rtfBox1;
            }
            else
            {
                vRTFBox = rtfBox1;
            }

            // With fewer than two blocks, there is no next line to interpolate toward.
            if (vRTFBox.Document.Blocks.Count < 2)
            {
                return;
            }

            // The time is clamped into the first-to-last key frame range, so the index lookup and
            // the per-line rate below never run past either end of the list.
            if (CurrentTime.TotalSeconds < dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime.TotalSeconds)
            {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime;
            }

            if (CurrentTime.TotalSeconds > dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime.TotalSeconds)
            {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime;
            }

            int vCurrentIndex = dorrivioSong1.TextKeyFrameList.GetKeyFrameIndex(CurrentTime);
            int vNextIndex;

            // At the last frame the span closes on itself, so vTotalTime and vTotalLines both
            // become 0 further down.
            if (vCurrentIndex < dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1)
            {
                vNextIndex = vCurrentIndex + 1;
            }
            else
            {
                vNextIndex = vCurrentIndex;
            }

            int vFromLine = dorrivioSong1.TextKeyFrameList.KeyFrames[vCurrentIndex].LineNumber;
            int vToLine = dorrivioSong1.TextKeyFrameList.KeyFrames[vNextIndex].LineNumber;
            double vFromTime= dorrivioSong1.TextKeyFrameList.KeyFrames[vCurrentIndex].StartTime.TotalSeconds;
            double vTotalTime = dorrivioSong1.TextKeyFrameList.KeyFrames[vNextIndex].StartTime.TotalSeconds - vFromTime;

            int vTotalLines = vToLine - vFromLine;
            double vSecondsPerLine = vTotalTime;

            // If both frames sit on the same line, the whole span's time counts as one line, and
            // the division by zero is avoided.
            if (vTotalLines != 0)
            {
                vSecondsPerLine = vTotalTime / vTotalLines;
            }

            int vCurrentTextLineNum = dorrivioSong1.TextKeyFrameList.GetLineNumber(CurrentTime);
            int vNextTextLineNum = vCurrentTextLineNum + 1;

            // The line from the key frame list can exceed the edited document, so both indices are
            // clamped to the last block. At the last block, the current and next rectangles
            // coincide and the scroll stops moving.
            if (vCurrentTextLineNum >= vRTFBox.Document.Blocks.Count)
            {
                vCurrentTextLineNum = vRTFBox.Document.Blocks.Count - 1;
            }

            if (vNextTextLineNum >= vRTFBox.Document.Blocks.Count)
            {
                vNextTextLineNum = vRTFBox.Document.Blocks.Count - 1;
            }

            double vLineStartTime = ((vCurrentTextLineNum - vFromLine) * vSecondsPerLine) + vFromTime;
            double vCurrentLineElapsedPortion = 0;

            // Two frames at the same time give a rate of 0, so the portion stays 0 and the current
            // line's top is used unchanged.
            if (vSecondsPerLine != 0)
            {
                 vCurrentLineElapsedPortion = (CurrentTime.TotalSeconds - vLineStartTime) / vSecondsPerLine;
            }

            Rect rtfCurrentTextLineRect;
            // GetCharacterRect returns tops relative to the visible area. The code adds
            // VerticalOffset below to turn them into offsets within the whole document.
            rtfCurrentTextLineRect = vRTFBox.Document.Blocks.ElementAt(vCurrentTextLineNum).ContentStart.GetCharacterRect(LogicalDirection.Forward);
            Rect rtfNextTextLineRect;
            rtfNextTextLineRect = vRTFBox.Document.Blocks.ElementAt(vNextTextLineNum).ContentStart.GetCharacterRect(LogicalDirection.Forward);



            double vViewportTarget = vRTFBox.ViewportHeight * AppConfig.RTFScrollToScaleFactor;
            double vCurrentLineScrollOffset = rtfCurrentTextLineRect.Top + vRTFBox.VerticalOffset;
            // Linear blend between the two tops. For example, a current top at 300, a next top at
            // 340 and a portion of 0.5 give 320.
            double vNextLineScrollOffset  = (rtfNextTextLineRect.Top + vRTFBox.VerticalOffset - vCurrentLineScrollOffset)*vCurrentLineElapsedPortion  + vCurrentLineScrollOffset;

            // Subtracting the target height puts the point that far down the viewport. With
            // ViewportHeight 400 and a factor of 0.25, the target is 100, so the box scrolls to
            // 220.
            double vScrollViewTargetOffset = vNextLineScrollOffset - vViewportTarget;

            // The bottom of the last character, as a document offset, caps the target, so the
            // scroll never asks for space past the end of the text.
            Rect r2 = vRTFBox.Document.ContentEnd.GetCharacterRect(LogicalDirection.Backward);
            var vVerticalLimit = r2.Bottom + vRTFBox.VerticalOffset;

            if (vScrollViewTargetOffset > vVerticalLimit)
            {
                vScrollViewTargetOffset = vVerticalLimit;
            }

            // The flag is raised only for the duration of the scroll call. rtfBox1_ScrollChanged
            // returns early while it is set, so scrolls driven by code do not trigger an overlay
            // redraw from there.
            isRTFAutoScrolling = true;
            vRTFBox.ScrollToVerticalOffset(vScrollViewTargetOffset + rtfScrollAhead);
            isRTFAutoScrolling = false;
        }

        /// <summary>
        /// Edits in the docked text box mark the text and song unsaved and re-align the key frames,
        /// as the pop-out's box does. Loads and copies made by code are skipped.
        /// </summary>
        private void rtfBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isRTFUpdating)
            {
                return;
            }
            // Realignment runs first, so the key frames already match the new text when the song
            // and text are marked unsaved.
            RTFTextChanged();
            SongSaveNeeded(true);
            RTFSaveNeeded(true);
        }

        /// <summary>
        /// The event handler forwards to a parameterless overload. The pop-out also reaches that
        /// overload through its rtfBox1_ScrollChangedEvent, so both boxes share one path.
        /// </summary>
        private void rtfBox1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            rtfBox1_ScrollChanged();
        }
        private void rtfBox1_ScrollChanged()
        {
            // Only scrolls not made by ScrollRTFToKeyFrameTarget redraw the overlay, for example
            // when the user drags the scrollbar.
            if (isRTFAutoScrolling)
            {
                return;
            }
            UpdateRTFOverlay();
        }

        /// <summary>
        /// Reads the playback position itself, for callers that have no time at hand, such as
        /// scroll events and the pop-out toggles.
        /// </summary>
        private void UpdateRTFOverlay()
        {
            if(!playbackReady)
            {
                HideRTFOverlay();
                return;
            }
            TimeSpan vCurrentTime = GetCurrentPlaybackPosition();
            UpdateRTFOverlay(vCurrentTime);
        }

        /// <summary>
        /// Draws three Line shapes over the active box. A time-scale line moves down through the
        /// current block as its share of time elapses. A top and a bottom line bracket the block
        /// when its key frame asks for highlighting. Every early exit hides all three, so stale
        /// lines never stay on screen.
        /// </summary>
        private void UpdateRTFOverlay(TimeSpan CurrentTime)
        {
            if (!playbackReady)
            {
                HideRTFOverlay();
                return;
            }
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 2)
            {
                HideRTFOverlay();

                return;
            }
            RichTextBox vRTFBox;
            Line vRTFTimeScaleLine;
            Line vRTFCurrentLineTop;
            Line vRTFCurrentLineBottom;

            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                vRTFBox = dorrivioWinEditRTFPopOut1.rtfBox1;
                vRTFTimeScaleLine = dorrivioWinEditRTFPopOut1.RTFTimeScaleLine;
                vRTFCurrentLineTop = dorrivioWinEditRTFPopOut1.RTFCurrentLineTop;
                vRTFCurrentLineBottom = dorrivioWinEditRTFPopOut1.RTFCurrentLineBottom;
            }
            else
            {
                vRTFBox = rtfBox1;
                vRTFTimeScaleLine= RTFTimeScaleLine;
                vRTFCurrentLineTop = RTFCurrentLineTop; 
                vRTFCurrentLineBottom = RTFCurrentLineBottom;
            }
            if (vRTFBox.Document.Blocks.Count < 2)
            {
                HideRTFOverlay();
                return;
            }

            // Same clamping and per-line rate as ScrollRTFToKeyFrameTarget, so the overlay tracks
            // the same position the scroll aims at.
            if (CurrentTime.TotalSeconds < dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime.TotalSeconds)
            {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime;
            }
            if (CurrentTime.TotalSeconds > dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime.TotalSeconds)
            {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime;
            }

            int vCurrentIndex = dorrivioSong1.TextKeyFrameList.GetKeyFrameIndex(CurrentTime);
            int vNextIndex;

            if (vCurrentIndex < dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1)
            {
                vNextIndex = vCurrentIndex + 1;
            }
            else
            {
                vNextIndex = vCurrentIndex;
            }

            int vFromLine = dorrivioSong1.TextKeyFrameList.KeyFrames[vCurrentIndex].LineNumber;
            int vToLine = dorrivioSong1.TextKeyFrameList.KeyFrames[vNextIndex].LineNumber;
            double vFromTime = dorrivioSong1.TextKeyFrameList.KeyFrames[vCurrentIndex].StartTime.TotalSeconds;
            double vTotalTime = dorrivioSong1.TextKeyFrameList.KeyFrames[vNextIndex].StartTime.TotalSeconds - vFromTime;

            int vTotalLines = vToLine - vFromLine;
            double vSecondsPerLine = vTotalTime;

            if (vTotalLines != 0)
            {
                vSecondsPerLine = vTotalTime / vTotalLines;
            }

            int vCurrentTextLineNum = dorrivioSong1.TextKeyFrameList.GetLineNumber(CurrentTime);
            int vCurrentTextLineZeroBased = vCurrentTextLineNum;
            if(vCurrentTextLineNum >= vRTFBox.Document.Blocks.Count) 
            {
                
                vCurrentTextLineNum = vRTFBox.Document.Blocks.Count - 1;
            }

            if (vCurrentTextLineZeroBased >= vRTFBox.Document.Blocks.Count)
            {

                vCurrentTextLineZeroBased = vRTFBox.Document.Blocks.Count - 1;
            }



            double vLineStartTime = ((vCurrentTextLineNum - vFromLine) * vSecondsPerLine) + vFromTime;
            double vCurrentLineElapsedPortion = 0;

            if (vSecondsPerLine != 0)
            {
                vCurrentLineElapsedPortion = (CurrentTime.TotalSeconds - vLineStartTime) / vSecondsPerLine;
            }


            Rect rtfCurrentTextLineRect;
            Rect rtfCurrentTextLineRectRight;
            // The start of the block gives its top edge. The end of the block, read backward,
            // gives the bottom of its last character, so the pair covers a block that wraps onto
            // several visual lines.
            rtfCurrentTextLineRect = vRTFBox.Document.Blocks.ElementAt(vCurrentTextLineNum).ContentStart.GetCharacterRect(LogicalDirection.Forward);
            rtfCurrentTextLineRectRight = vRTFBox.Document.Blocks.ElementAt(vCurrentTextLineNum).ContentEnd.GetCharacterRect(LogicalDirection.Backward);

            Rect rtfNextTextLineRect;
            rtfNextTextLineRect = vRTFBox.Document.Blocks.ElementAt(vCurrentTextLineZeroBased).ContentStart.GetCharacterRect(LogicalDirection.Forward);


            // Example: a block top of 120, a bottom of 168 and a portion of 0.25 put the
            // time-scale line at 12 + 120 = 132.
            double vTimeScaleLineTmp = (rtfCurrentTextLineRectRight.Bottom - rtfCurrentTextLineRect.Top) * vCurrentLineElapsedPortion + rtfCurrentTextLineRect.Top;





            // The line is drawn only when enabled and inside the range from 0 up to
            // ViewportHeight. Otherwise it is collapsed to zero length and hidden, so it never
            // draws outside the box.
            if (AppConfig.isRTFTimeScaleLineOn && vTimeScaleLineTmp >= 0 && vTimeScaleLineTmp < vRTFBox.ViewportHeight)
            {
                vRTFTimeScaleLine.X1 = 0;
                vRTFTimeScaleLine.X2 = vRTFBox.ViewportWidth;
                vRTFTimeScaleLine.Y1 = vTimeScaleLineTmp;
                vRTFTimeScaleLine.Y2 = vTimeScaleLineTmp;
                vRTFTimeScaleLine.Visibility = Visibility.Visible;
            }
            else
            {
                vRTFTimeScaleLine.X1 = 0;
                vRTFTimeScaleLine.X2 = 0;
                vRTFTimeScaleLine.Y1 = 0;
                vRTFTimeScaleLine.Y2 = 0;
                vRTFTimeScaleLine.Visibility = Visibility.Hidden;
            }




            // The highlight choice comes from the frame that opens the current span. The top and
            // bottom brackets are tested separately, so one can stay visible while the other has
            // scrolled out of view.
            if (dorrivioSong1.TextKeyFrameList.KeyFrames[vCurrentIndex].IsTextLineHighlightOn)
            {
                if (AppConfig.isRTFCurrentTextLineOn && rtfCurrentTextLineRect.Top >= 0 && rtfCurrentTextLineRect.Top < vRTFBox.ViewportHeight)
                {
                    vRTFCurrentLineTop.X1 = 0;
                    vRTFCurrentLineTop.X2 = vRTFBox.ViewportWidth;
                    vRTFCurrentLineTop.Y1 = rtfCurrentTextLineRect.Top;
                    vRTFCurrentLineTop.Y2 = rtfCurrentTextLineRect.Top;
                    vRTFCurrentLineTop.Visibility = Visibility.Visible;
                }
                else
                {
                    vRTFCurrentLineTop.X1 = 0;
                    vRTFCurrentLineTop.X2 = 0;
                    vRTFCurrentLineTop.Y1 = 0;
                    vRTFCurrentLineTop.Y2 = 0;
                    vRTFCurrentLineTop.Visibility = Visibility.Hidden;
                }

                if (AppConfig.isRTFCurrentTextLineOn && rtfCurrentTextLineRectRight.Bottom >= 0 && rtfCurrentTextLineRectRight.Bottom < vRTFBox.ViewportHeight)
                {
                    vRTFCurrentLineBottom.X1 = 0;
                    vRTFCurrentLineBottom.X2 = vRTFBox.ViewportWidth;
                    vRTFCurrentLineBottom.Y1 = rtfCurrentTextLineRectRight.Bottom;
                    vRTFCurrentLineBottom.Y2 = rtfCurrentTextLineRectRight.Bottom;
                    vRTFCurrentLineBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    vRTFCurrentLineBottom.X1 = 0;
                    vRTFCurrentLineBottom.X2 = 0;
                    vRTFCurrentLineBottom.Y1 = 0;
                    vRTFCurrentLineBottom.Y2 = 0;
                    vRTFCurrentLineBottom.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                vRTFCurrentLineTop.X1 = 0;
                vRTFCurrentLineTop.X2 = 0;
                vRTFCurrentLineTop.Y1 = 0;
                vRTFCurrentLineTop.Y2 = 0;
                vRTFCurrentLineTop.Visibility = Visibility.Hidden;

                vRTFCurrentLineBottom.X1 = 0;
                vRTFCurrentLineBottom.X2 = 0;
                vRTFCurrentLineBottom.Y1 = 0;
                vRTFCurrentLineBottom.Y2 = 0;
                vRTFCurrentLineBottom.Visibility = Visibility.Hidden;

            }

        }

        /// <summary>
        /// Zeroes and hides all three overlay lines of whichever box is active. The pop-out also
        /// calls this through HideRTFOverlayEvent.
        /// </summary>
        private void HideRTFOverlay()
        {

            Line vRTFTimeScaleLine;
            Line vRTFCurrentLineTop;
            Line vRTFCurrentLineBottom;


            if (AppConfig.IsRTFPopOutWindowShownEM)
            {

                vRTFTimeScaleLine = dorrivioWinEditRTFPopOut1.RTFTimeScaleLine;
                vRTFCurrentLineTop = dorrivioWinEditRTFPopOut1.RTFCurrentLineTop;
                vRTFCurrentLineBottom = dorrivioWinEditRTFPopOut1.RTFCurrentLineBottom;
            }
            else
            {

                vRTFTimeScaleLine = RTFTimeScaleLine;
                vRTFCurrentLineTop = RTFCurrentLineTop;
                vRTFCurrentLineBottom = RTFCurrentLineBottom;
            }




            vRTFTimeScaleLine.X1 = 0;
            vRTFTimeScaleLine.X2 = 0;
            vRTFTimeScaleLine.Y1 = 0;
            vRTFTimeScaleLine.Y2 = 0;
            vRTFTimeScaleLine.Visibility = Visibility.Hidden;

            vRTFCurrentLineTop.X1 = 0;
            vRTFCurrentLineTop.X2 = 0;
            vRTFCurrentLineTop.Y1 = 0;
            vRTFCurrentLineTop.Y2 = 0;
            vRTFCurrentLineTop.Visibility = Visibility.Hidden;

            vRTFCurrentLineBottom.X1 = 0;
            vRTFCurrentLineBottom.X2 = 0;
            vRTFCurrentLineBottom.Y1 = 0;
            vRTFCurrentLineBottom.Y2 = 0;
            vRTFCurrentLineBottom.Visibility = Visibility.Hidden;
        }

        #endregion

        #region dorrivioWinEditRTFPopOut form
        private void btnEditRTFPopOut_Click(object sender, RoutedEventArgs e)
        {
            ShowRTFPopOut();
        }

        /// <summary>
        /// ShowRTFPanel is subscribed to the pop-out's WindowClosingEvent in ShowRTFPopOut. It is
        /// called directly here only when no pop-out is held.
        /// </summary>
        private void btnEditRTFClosePopOut_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioWinEditRTFPopOut1 != null)
            {
                dorrivioWinEditRTFPopOut1.Close();
            }
            else
            {
                ShowRTFPanel();
            }
        }
        /// <summary>
        /// The column width is remembered only while docked. ShowRTFPopOut sets the flag before
        /// shrinking the column to the button's width, so that shrink cannot overwrite the saved
        /// width.
        /// </summary>
        private void grdEditRTFPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!(AppConfig.IsRTFPopOutWindowShownEM))
            {
                AppConfig.RTFPanelGridLengthEM = getRTFPanelSize();
            }
        }

        private void grdSplitterVertical_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!(AppConfig.IsRTFPopOutWindowShownEM))
            {
                // A 1-star length takes the reset branch in setRTFPanelSize, which splits the two
                // side columns equally.
                setRTFPanelSize(new GridLength(1, GridUnitType.Star));
            }
        }
        private void ShowRTFPopOut()
        {
            // The docked width is saved before the column shrinks, so ShowRTFPanel can restore it.
            AppConfig.RTFPanelGridLengthEM = getRTFPanelSize();

            

            // The flag must flip before the copy and the refreshes below, because GetRTFLine,
            // RTFTextChanged and the overlay methods pick their box from it.
            AppConfig.IsRTFPopOutWindowShownEM = true;
            setRTFPanelSize(new GridLength(btnEditRTFClosePopOut.Width));
            grdEditRTFPanel.Visibility = Visibility.Hidden;
            btnEditRTFClosePopOut.Visibility = Visibility.Visible;
            grdSplitterVertical.IsEnabled = false;
            // Any earlier pop-out is closed first, so dorrivioWinEditRTFPopOut1 holds only the new
            // instance.
            if (dorrivioWinEditRTFPopOut1 != null)
            {
                dorrivioWinEditRTFPopOut1.Close();
            }
            dorrivioWinEditRTFPopOut1 = new dorrivioWinEditRTFPopOut(AppConfig, dorrivioSong1);

            // These subscriptions route the pop-out's edits, saves, colour changes and scrolls
            // back into this window's handlers. The key frames and save state then update as they
            // would for the docked box.
            dorrivioWinEditRTFPopOut1.WindowClosingEvent += ShowRTFPanel;
            dorrivioWinEditRTFPopOut1.SongSaveNeededEvent += SongSaveNeeded;
            dorrivioWinEditRTFPopOut1.RTFTextChangedEvent += RTFTextChanged;
            dorrivioWinEditRTFPopOut1.RTFSaveNeededEvent += RTFSaveNeeded;
            dorrivioWinEditRTFPopOut1.SetTextFileTitleEvent += SetTextFileTitle;
            dorrivioWinEditRTFPopOut1.TextFileLoadedEvent += TextFileLoadedInPopout;
            dorrivioWinEditRTFPopOut1.SaveTextFileEvent += saveRTF;
            dorrivioWinEditRTFPopOut1.SetTextColorEvent += SetRTFTextColor;
            dorrivioWinEditRTFPopOut1.SetRTFBackgroundColorEvent += SetRTFBackgroundColor;


            dorrivioWinEditRTFPopOut1.rtfBox1_ScrollChangedEvent += rtfBox1_ScrollChanged;
            dorrivioWinEditRTFPopOut1.HideRTFOverlayEvent += HideRTFOverlay;

            // The pop-out reopens at the geometry stored in AppConfig.RTFPopOutWindowRectEM.
            // ShowRTFPanel hands the pop-out to CapturePopOutWindowEM when it closes.
            dorrivioWinEditRTFPopOut1.Left = AppConfig.RTFPopOutWindowRectEM.Left;
            dorrivioWinEditRTFPopOut1.Top = AppConfig.RTFPopOutWindowRectEM.Top;
            dorrivioWinEditRTFPopOut1.Width = AppConfig.RTFPopOutWindowRectEM.Width;
            dorrivioWinEditRTFPopOut1.Height = AppConfig.RTFPopOutWindowRectEM.Height;

            
            dorrivioWinEditRTFPopOut1.btnBackgroundColor.Background = btnBackgroundColor.Background;
            dorrivioWinEditRTFPopOut1.rtfBox1.Background = rtfBox1.Background;
            dorrivioWinEditRTFPopOut1.btnTextColor.Background = btnTextColor.Background;


            

            // The save flags are captured before the copy and reapplied after it. Moving text
            // between boxes then leaves the unsaved state exactly as it was.
            bool isSaveNeededPopOut = this.isSaveNeeded;
            bool isRTFSaveNeededPopOut = this.isRTFSaveNeeded;
            CopyRTFDocument(rtfBox1.Document, dorrivioWinEditRTFPopOut1.rtfBox1.Document);
            SongSaveNeeded(isSaveNeededPopOut);
            RTFSaveNeeded(isRTFSaveNeededPopOut);
            dorrivioWinEditRTFPopOut1.txtTextName.Text = txtTextName.Text;
            dorrivioWinEditRTFPopOut1.txtTextName.Foreground = txtTextName.Foreground;

            // The toolbar, scroll position and overlay are refreshed only after the pop-out is
            // shown, working on its box, which the flag now selects.
            dorrivioWinEditRTFPopOut1.Show();
            dorrivioWinEditRTFPopOut1.updateRtfToolbar();
            ScrollRTFToKeyFrameTarget();
            UpdateRTFOverlay();

        }

        /// <summary>
        /// Copies the whole source document into the target: it saves the source as RTF into a
        /// memory stream, empties the target, then loads the stream at the target's end. The static
        /// isRTFUpdating flag is held for the whole copy, so the text-changed handlers skip the
        /// load.
        /// </summary>
        static public void CopyRTFDocument(FlowDocument from, FlowDocument to)
        {
            isRTFUpdating = true;
            TextRange from_all = new TextRange(from.ContentStart, from.ContentEnd);
            MemoryStream stream_from = new MemoryStream();
            from_all.Save(stream_from, DataFormats.Rtf);
            // The stream is rewound after saving. Otherwise the load would start reading at its
            // end.
            stream_from.Position = 0;
            to.Blocks.Clear();
            // After Clear, the target's start and end meet, so loading at ContentEnd fills the
            // empty document.
            TextRange to_all = new TextRange(to.ContentEnd, to.ContentEnd);
            to_all.Load(stream_from, DataFormats.Rtf);
            stream_from.Close();
            isRTFUpdating = false;
        }

        /// <summary>
        /// Reverses ShowRTFPopOut. It runs as the pop-out's WindowClosingEvent handler, and reads
        /// the pop-out's geometry, colours and text back into the docked panel.
        /// </summary>
        private void ShowRTFPanel()
        {
            AppConfig.CapturePopOutWindowEM(dorrivioWinEditRTFPopOut1);

            

            setRTFPanelSize(AppConfig.RTFPanelGridLengthEM);
            // The flag is cleared before the copy, so the toolbar, scroll and overlay calls that
            // follow work on rtfBox1.
            AppConfig.IsRTFPopOutWindowShownEM = false;
            grdSplitterVertical.IsEnabled = true;
            btnEditRTFClosePopOut.Visibility = Visibility.Hidden;
            grdEditRTFPanel.Visibility = Visibility.Visible;

            btnBackgroundColor.Background = dorrivioWinEditRTFPopOut1.btnBackgroundColor.Background;
            rtfBox1.Background = dorrivioWinEditRTFPopOut1.rtfBox1.Background;
            btnTextColor.Background = dorrivioWinEditRTFPopOut1.btnTextColor.Background;


            bool isSaveNeededMain = this.isSaveNeeded;
            bool isRTFSaveNeededMain = this.isRTFSaveNeeded;
            CopyRTFDocument(dorrivioWinEditRTFPopOut1.rtfBox1.Document, rtfBox1.Document);
            SongSaveNeeded(isSaveNeededMain);
            RTFSaveNeeded(isRTFSaveNeededMain);

            updateRtfToolbar();
            ScrollRTFToKeyFrameTarget();
            UpdateRTFOverlay();
        }

        /// <summary>
        /// A length whose value is exactly 1 is treated as a reset: both side columns become 1 star
        /// and split the space equally. Any other value sets only column 2. A saved width of
        /// exactly 1 pixel also takes the reset branch.
        /// </summary>
        private void setRTFPanelSize(GridLength PanelSize)
        {
            if (PanelSize.Value == 1)
            {
                grdBottomHalf.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                grdBottomHalf.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                grdBottomHalf.ColumnDefinitions[2].Width = PanelSize;

            }
        }

        private GridLength getRTFPanelSize()
        {
            return grdBottomHalf.ColumnDefinitions[2].Width;
        }


        /// <summary>
        /// Re-aligns the text key frames after an edit. It compares the new block count with
        /// dorrivioSong1.TextLineCount, the count recorded after the previous edit. On an equal
        /// count, each frame's stored text is refreshed from its line. When blocks were added or
        /// removed, each frame whose line text changed searches nearby blocks for its old text and
        /// moves there. Frames that cannot be matched keep their line, take the new text, and
        /// trigger a warning.
        /// </summary>
        private void RTFTextChanged()
        {
            if (isRTFUpdating)
            {
                return;
            }
            RichTextBox vrtfBox;
            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                // The pop-out's own update flag also blocks realignment while the pop-out loads
                // text.
                if (dorrivioWinEditRTFPopOut1.isRTFUpdating)
                {
                    return;
                }
                vrtfBox = dorrivioWinEditRTFPopOut1.rtfBox1;
            }
            else
            {
                vrtfBox = rtfBox1;
            }
            if (vrtfBox.Document.Blocks.Count < 1)
            {
                
                return;
            }

            // Without key frames, only the count is recorded, as the baseline for the next edit.
            if ((dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1) )
            {
                dorrivioSong1.TextLineCount = vrtfBox.Document.Blocks.Count;
                return;
            }

            // Auto-added frames are refreshed before the comparison, so they already follow the
            // first and last blocks.
            updateAutoAddedTextKeyFrames();

            bool isTextMismatch = false;
            bool updateKeyFrames = false;
            if (vrtfBox.Document.Blocks.Count == dorrivioSong1.TextLineCount)
            {
                // A negative result from GetSelectedTextBlockIndex ends the pass early, before
                // TextLineCount is updated.
                var count = GetSelectedTextBlockIndex(vrtfBox);
                if (count < 0)
                {
                    return;
                }
                for (int i = 0; i < dorrivioSong1.TextKeyFrameList.NumKeyFrames; i++)
                {
                    int vListIndex = dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineNumber;
                    string tmpText = GetRTFLine(vListIndex);
                    
                    if (dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText != tmpText)
                    {
                        dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText = tmpText;
                        updateKeyFrames = true;
                    }
                }
            }
            if (vrtfBox.Document.Blocks.Count - dorrivioSong1.TextLineCount > 0)
            {

                GetSelectedTextBlockIndex(vrtfBox);

                for (int i = 0; i < dorrivioSong1.TextKeyFrameList.NumKeyFrames; i++)

                {
                    int vListIndex = dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineNumber;

                    string tmpText = GetRTFLine(vListIndex);
                            
                        

                   
                    if (dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText != tmpText)
                    {
                        bool any_block_match = false;
                        for (int j = vrtfBox.Document.Blocks.Count - dorrivioSong1.TextLineCount + 1, k = 0; k <= j ; k++)
                        {
                            string tmpText2 = GetRTFLine(vListIndex + k);

                            if (dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText == tmpText2)
                            {
                                dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineNumber = vListIndex + k;
                                any_block_match = true;
                                // Setting k past j ends the search at the first match.
                                k = j + 1;
                            }
                        }

                        if(!any_block_match)
                        {
                            dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText = tmpText;
                            isTextMismatch = true;
                        }

                        updateKeyFrames = true;
                       
                    }
                }
            }
            if (vrtfBox.Document.Blocks.Count < dorrivioSong1.TextLineCount)
            {
                GetSelectedTextBlockIndex(vrtfBox);
                for (int i = 0; i < dorrivioSong1.TextKeyFrameList.NumKeyFrames; i++)

                {
                    int vListIndex = dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineNumber;

                    string tmpText = GetRTFLine(vListIndex);

                    if (dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText != tmpText)
                    {
                        bool any_block_match = false;
                        // Mirror of the forward search. Blocks were removed, so the frame's text
                        // is looked for on earlier lines. GetRTFLine returns an empty string for
                        // negative indices.
                        for (int j = dorrivioSong1.TextLineCount - vrtfBox.Document.Blocks.Count + 1, k = 0; k <= j; k++)
                        {
                            string tmpText2 = GetRTFLine(vListIndex - k);

                            if (dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText == tmpText2)
                            {
                                dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineNumber = vListIndex - k;
                                any_block_match = true;
                                k = j + 1;
                            }
                        }

                        if (!any_block_match)
                        {
                            dorrivioSong1.TextKeyFrameList.KeyFrames[i].LineText = tmpText;
                            isTextMismatch = true;
                        }

                        updateKeyFrames = true;

                    }
                }
            }

            // The list is reset only when some frame actually changed.
            if (updateKeyFrames)
            {
                ResetTextKeyFrameList();
            }

            if (isTextMismatch)
            {
                // A pending text key frame undo is dropped when frames could not be matched, and
                // the user is told to check the frames by hand.
                if(undoMode == dorrivioUndoMode.TextKeyFrame)
                {
                    undoMode = dorrivioUndoMode.None;
                    mnuUndo.Header = "Undo";
                    mnuUndo.IsEnabled = false;

                }
                MessageBox.Show("One or more text key frames could not be automatically aligned to changed text. Check text key frames.");

            }

            // The new block count becomes the baseline for the next comparison.
            dorrivioSong1.TextLineCount = vrtfBox.Document.Blocks.Count;




        }

        /// <summary>
        /// Keeps auto-added key frames tied to the document. If the first frame is auto-added, it
        /// takes the text of block 0. If the list then holds fewer than two frames, a frame is
        /// appended at SongLength on the last block. Otherwise, if the last frame is auto-added, it
        /// moves to the last block and to SongLength.
        /// </summary>
        private void updateAutoAddedTextKeyFrames()
        {

            FlowDocument rtfDocument;


            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                rtfDocument= dorrivioWinEditRTFPopOut1.rtfBox1.Document;
            }
            else
            {
                rtfDocument = rtfBox1.Document;
            }

            // With fewer than two blocks there is no separate last line, so nothing is adjusted.
            if (rtfDocument.Blocks.Count < 2)
            {
                return;
            }

           
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1)
            {
                dorrivioSong1.TextKeyFrameList = new dorrivioTextKeyFrameList();
            }
            // hold on to the first key frame autoadjusting with the first line of text.

            if (dorrivioSong1.TextKeyFrameList.KeyFrames[0].IsAutoAddedKeyframe)
            {
                dorrivioSong1.TextKeyFrameList.KeyFrames[0].LineText = GetRTFLine(0);
                ResetTextKeyFrameList();
            }

            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 2)
            {
                // The appended frame takes the song's end time and the final block's index, so a
                // single key frame still gets a span to interpolate across.
                string tmpLineText =GetRTFLine(rtfDocument.Blocks.Count - 1);
                dorrivioSong1.TextKeyFrameList.AddKeyFrame(new dorrivioTextKeyFrame(dorrivioSong1.SongLength, rtfDocument.Blocks.Count - 1, true, tmpLineText, false));
                ResetTextKeyFrameList();
                return;
            }
            int lastKeyFrame = dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1;

            if (dorrivioSong1.TextKeyFrameList.KeyFrames[lastKeyFrame].IsAutoAddedKeyframe)
            {
                // An auto-added last frame follows lines added or removed at the end of the text,
                // and follows changes to the song length.
                dorrivioSong1.TextKeyFrameList.KeyFrames[lastKeyFrame].LineNumber = rtfDocument.Blocks.Count - 1;
                dorrivioSong1.TextKeyFrameList.KeyFrames[lastKeyFrame].StartTime = dorrivioSong1.SongLength;
                dorrivioSong1.TextKeyFrameList.KeyFrames[lastKeyFrame].LineText = GetRTFLine(dorrivioSong1.TextKeyFrameList.KeyFrames[lastKeyFrame].LineNumber);
            }
        }




        /// <summary>
        /// Returns the text of one block in the active document. A negative index, or one past the
        /// end, returns an empty string, so the realignment searches can probe beyond the document
        /// without an index check.
        /// </summary>
        private string GetRTFLine(int lineNumber)
        {
            string retString = "";
            if (lineNumber  < 0 )
            {
                return retString;
            }
            FlowDocument documentPointer;
            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                documentPointer = dorrivioWinEditRTFPopOut1.rtfBox1.Document;
            }
            else
            {
                documentPointer = rtfBox1.Document;
            }

            if (lineNumber < documentPointer.Blocks.Count)
            {
                TextPointer ContentStartPointer 
                    = documentPointer.Blocks.ElementAt(lineNumber).ContentStart;

                TextPointer ContentEndPointer 
                    = documentPointer.Blocks.ElementAt(lineNumber).ContentEnd;
                retString = new TextRange(ContentStartPointer, ContentEndPointer).Text;
            }

                return retString;
        }
        /// <summary>
        /// Same lookup with a length cap. Example: a maximum of 10 on a 14-character line returns
        /// its first 10 characters plus "...". Callers must pass a non-negative index; an index
        /// past the end returns an empty string.
        /// </summary>
        private string GetRTFLine(int lineNumber, int maxLength)
        {

            // assume the line number is found. The parent methods iterate carefully
            string retString = "";

            FlowDocument documentPointer;

            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                documentPointer = dorrivioWinEditRTFPopOut1.rtfBox1.Document;
            }
            else
            {
                documentPointer = rtfBox1.Document;
            }

            if (lineNumber < documentPointer.Blocks.Count)
            {
                TextPointer ContentStartPointer 
                    = documentPointer.Blocks.ElementAt(lineNumber).ContentStart;

                TextPointer ContentEndPointer 
                    = documentPointer.Blocks.ElementAt(lineNumber).ContentEnd;
                string TempText = new TextRange(ContentStartPointer, ContentEndPointer).Text;
                if (TempText.Length > maxLength)
                {
                    retString = TempText.Substring(0, maxLength) + "...";
                }
                else
                {
                    retString = TempText;
                }
                
            }

            return retString;
        }

        #endregion

        
    }
}
