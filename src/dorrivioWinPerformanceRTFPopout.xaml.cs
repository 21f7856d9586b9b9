using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BackingTrackWorkstation {
    public partial class dorrivioWinPerformanceRTFPopout : Window {
        public dorrivioWinPerformanceRTFPopout(dorrivioBTWAppConfig appConfig) {
            InitializeComponent();

            // Each event starts with an empty handler attached, so raising it never meets a null
            // list even if no owner subscribes.
            WindowClosingEvent += new WindowClosingCallbackDelegate(doNothing);
            WindowSizeChangedEvent += new WindowSizeChangedCallbackDelegate(doNothing);

            AppConfig = appConfig;

            initRtfBox();
        }

        public delegate void WindowClosingCallbackDelegate();
        public delegate void WindowSizeChangedCallbackDelegate();
        public delegate void WindowKeyUpCallbackDelegate(object sender, KeyEventArgs e);

        public event WindowClosingCallbackDelegate? WindowClosingEvent;
        public event WindowSizeChangedCallbackDelegate? WindowSizeChangedEvent;
        public event WindowKeyUpCallbackDelegate? WindowKeyUpEvent;

        public dorrivioBTWAppConfig AppConfig;

        Line RTFTimeScaleLine = new Line();
        Line RTFCurrentLineTop = new Line();
        Line RTFCurrentLineBottom = new Line();

        private bool isRTFAutoScrolling = false;
        private static bool isRTFUpdating = false;
        private bool isRTFFittingText = false;

        private bool bCancelRTFTextFitting = false;

        public double rtfScrollAhead = 0d;

        private void rtfBox1_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (this.WindowState == WindowState.Maximized) {
                this.WindowState = WindowState.Normal;
                this.WindowStyle = WindowStyle.SingleBorderWindow;
            }
            else {
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
            }
        }

        public void SetRTFBackgroundColor(Color color1) {
            Brush b1 = new SolidColorBrush(color1);

            if (rtfBox1 != null) {
                rtfBox1.Background = b1;
            }
        }

        private void doNothing() { }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (WindowClosingEvent != null) {
                this.WindowClosingEvent();
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (WindowSizeChangedEvent != null) {
                this.WindowSizeChangedEvent();
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e) {
            WindowKeyUpEvent?.Invoke(sender, e);
        }

        private void initRtfBox() {
            // A new RichTextBox holds one empty paragraph, so First() has a block here. Its zero
            // margin keeps block tops aligned with the text line positions used for scrolling and
            // the overlay.
            rtfBox1.Document.Blocks.First().Margin = new Thickness(0);

            // The colours come from the saved config. SetRTFTextColor writes them back unchanged.
            SetRTFTextColor(Color.FromRgb(AppConfig.RTFTextColorR, AppConfig.RTFTextColorG, AppConfig.RTFTextColorB));
            SetRTFBackgroundColor(Color.FromRgb(AppConfig.RTFBackgroundR, AppConfig.RTFBackgroundG, AppConfig.RTFBackgroundB));

            // The overlay lines are rebuilt from scratch, so the canvas must not keep lines left
            // from an earlier call.
            cnvRTF.Children.Clear();        // clear all overlays

            // time scale line
            RTFTimeScaleLine = new Line();
            SetRTFTimeScaleLineProperties();
            RTFTimeScaleLine.X1 = 0;
            RTFTimeScaleLine.Y1 = 0;
            RTFTimeScaleLine.X2 = 0;
            RTFTimeScaleLine.Y2 = 0;
            // The lines start hidden and zero-length until UpdateRTFOverlay places them.
            RTFTimeScaleLine.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(RTFTimeScaleLine);

            // Text highlight overlay
            RTFCurrentLineTop = new Line();
            RTFCurrentLineBottom = new Line();
            SetRTFCurrentTextLineProperties();
            RTFCurrentLineTop.X1 = 0;
            RTFCurrentLineTop.Y1 = 0;
            RTFCurrentLineTop.X2 = 0;
            RTFCurrentLineTop.Y2 = 0;
            RTFCurrentLineTop.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(RTFCurrentLineTop);
            RTFCurrentLineBottom.X1 = 0;
            RTFCurrentLineBottom.Y1 = 0;
            RTFCurrentLineBottom.X2 = 0;
            RTFCurrentLineBottom.Y2 = 0;
            RTFCurrentLineBottom.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(RTFCurrentLineBottom);
        }

        public void SetRTFTextColor(Color color1) {
            Brush targetBrush = new SolidColorBrush(color1);

            if (rtfBox1 != null) {
                // The brush goes on the control, so text loaded later shows it, and through the
                // current selection when there are blocks.
                if (rtfBox1.Document.Blocks.Count < 1) {
                    rtfBox1.Foreground = targetBrush;
                }
                else {
                    rtfBox1.Foreground = targetBrush;
                    rtfBox1.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, targetBrush);
                }
                rtfBox1.Focus();
            }

            // The chosen colour is stored in the config even when the box is null.
            AppConfig.RTFTextColorR = color1.R;
            AppConfig.RTFTextColorG = color1.G;
            AppConfig.RTFTextColorB = color1.B;
        }

        public void SetRTFTimeScaleLineProperties() {
            Brush b1 = new SolidColorBrush(Color.FromArgb(AppConfig.RTFTimeScaleLineA, AppConfig.RTFTimeScaleLineR, AppConfig.RTFTimeScaleLineG, AppConfig.RTFTimeScaleLineB));
            RTFTimeScaleLine.Stroke = b1;
            RTFTimeScaleLine.StrokeThickness = AppConfig.RTFTimeScaleLineWidth;
            RTFTimeScaleLine.HorizontalAlignment = HorizontalAlignment.Center;
        }

        public void SetRTFCurrentTextLineProperties() {
            Brush b1 = new SolidColorBrush(Color.FromArgb(AppConfig.RTFCurrentTextLineA, AppConfig.RTFCurrentTextLineR, AppConfig.RTFCurrentTextLineG, AppConfig.RTFCurrentTextLineB));
            RTFCurrentLineTop.Stroke = b1;
            RTFCurrentLineTop.StrokeThickness = AppConfig.RTFCurrentTextLineWidth;
            RTFCurrentLineTop.HorizontalAlignment = HorizontalAlignment.Center;

            RTFCurrentLineBottom.Stroke = b1;
            RTFCurrentLineBottom.StrokeThickness = AppConfig.RTFCurrentTextLineWidth;
            RTFCurrentLineBottom.HorizontalAlignment = HorizontalAlignment.Center;
        }

        // Scroll the text to the position for the current time.
        public void ScrollRTFToKeyFrameTarget(TimeSpan CurrentTime, dorrivioBTWSong dorrivioSong1) {
            // A hidden window skips all layout work. Character rects are only meaningful while the
            // box is shown.
            if (!this.IsVisible) {
                return;
            }

            int iKeyFrame, iLineNum;
            int iKeyNext, iLinesNext;
            double dStartTimeKeyNow, dStartTimeKeyNext, dTimeDiff, dLinesDiff, dTargetTimePerLine;
            double scrollPos;

            // Interpolation needs a current and a following key frame.
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 2) {
                return;
            }
            // At least two blocks are needed because the start of the next line is read as the end
            // of the current one.
            if (rtfBox1.Document.Blocks.Count < 2) {
                return;
            }

            RichTextBox currRTF = rtfBox1;
            
            // Make sure time is within range of keyframes
            if (CurrentTime.TotalSeconds < dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime.TotalSeconds) {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime;
            }
            if (CurrentTime.TotalSeconds > dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime.TotalSeconds) {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime;
            }

            // Find key frames surrounding current time
            iKeyFrame = dorrivioSong1.TextKeyFrameList.GetKeyFrameIndex(CurrentTime);
            // At the last key frame the "next" frame is the same frame, so the time and line
            // differences become zero.
            if (iKeyFrame < dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1) {
                iKeyNext = iKeyFrame + 1;
            }
            else { // if at last key frame, don't go beyond end of song
                iKeyNext = iKeyFrame;   
            }

            iLinesNext = dorrivioSong1.TextKeyFrameList.KeyFrames[iKeyNext].LineNumber;
            iLineNum = dorrivioSong1.TextKeyFrameList.KeyFrames[iKeyFrame].LineNumber;
            dStartTimeKeyNow = dorrivioSong1.TextKeyFrameList.KeyFrames[iKeyFrame].StartTime.TotalSeconds;
            dStartTimeKeyNext = dorrivioSong1.TextKeyFrameList.KeyFrames[iKeyNext].StartTime.TotalSeconds;
            dTimeDiff = dStartTimeKeyNext - dStartTimeKeyNow;
            dLinesDiff = (double)(iLinesNext - iLineNum);

            // Calculate time per text line, needed to prevent divide by zero error
            dTargetTimePerLine = dTimeDiff;
            if (dLinesDiff != 0) {
                dTargetTimePerLine = dTimeDiff / dLinesDiff;
            }

            int iLineNow = dorrivioSong1.TextKeyFrameList.GetLineNumber(CurrentTime);
            int iLineNext = iLineNow + 1;   // next text line number
            // Don't go past end of text
            if (iLineNow >= rtfBox1.Document.Blocks.Count) {
                iLineNow = rtfBox1.Document.Blocks.Count - 1;
            }
            if (iLineNext >= rtfBox1.Document.Blocks.Count) {
                iLineNext = rtfBox1.Document.Blocks.Count - 1;
            }

            // This is the moment the current line began. With the numbers above, at 22 s on line
            // 4: tKey = (4-2)*5 + 10 = 20 s, so percentOfLine = (22-20)/5 = 0.4.
            double tKey = (iLineNow - iLineNum) * dTargetTimePerLine + dStartTimeKeyNow;
            double percentOfLine = 0d;

            // With a zero time per line the position stays at the start of the line.
            if (dTargetTimePerLine != 0d) {
                percentOfLine = (CurrentTime.TotalSeconds - tKey) / dTargetTimePerLine;
            }

            // Calculate current target scroll position
            Rect rtTextStart = currRTF.Document.Blocks.ElementAt(iLineNow).ContentStart.GetCharacterRect(LogicalDirection.Forward);
            Rect rtTextEnd = currRTF.Document.Blocks.ElementAt(iLineNext).ContentStart.GetCharacterRect(LogicalDirection.Forward);
            // Character rects are relative to the viewport. Adding VerticalOffset turns them into
            // document positions that can be passed to ScrollToVerticalOffset.
            double textStartTop = rtTextStart.Top + currRTF.VerticalOffset;
            double textEndTop = rtTextEnd.Top + currRTF.VerticalOffset;      // at start of next text line

            // The position moves smoothly between the tops of this line and the next one.
            // Subtracting a fraction of the viewport keeps the current line that far down the
            // window instead of at the very top.
            scrollPos = (textEndTop - textStartTop) * percentOfLine + textStartTop
                - (rtfBox1.ViewportHeight * AppConfig.RTFScrollToScaleFactor);

            // calculate bounds on scroll position
            Rect rtEnd = currRTF.Document.ContentEnd.GetCharacterRect(LogicalDirection.Backward);
            double textBottom = rtEnd.Bottom + currRTF.VerticalOffset;
            // The position is capped at the bottom of the text so scrolling does not run past the
            // end.
            if (scrollPos > textBottom) {
                scrollPos = textBottom;
            }

            // Scroll to new position
            isRTFAutoScrolling = true;
            // The manual offset from ScrollAhead/ScrollBack is added after the cap, so a user
            // nudge still applies at the end of the text.
            currRTF.ScrollToVerticalOffset(scrollPos + rtfScrollAhead);
            isRTFAutoScrolling = false;
        }

        // Load text file.
        public bool ImportRTF(string filename) {
            // While the window is hidden nothing is loaded, yet success is reported.
            if (!this.IsVisible) {
                return true;
            }
            return loadRTF(filename);
        }

        private Boolean loadRTF(string filename) {
            try {
                if (File.Exists(filename)) {
                    isRTFUpdating = true;
                    // The document is emptied before loading. A file whose extension is neither
                    // ".rtf" nor ".txt", in any case, therefore leaves the box empty but still
                    // returns true.
                    rtfBox1.Document.Blocks.Clear();
                    TextRange tr1 = new TextRange(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentEnd);

                    using (FileStream fs1 = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
                        FileInfo info1 = new FileInfo(filename);
                        if (info1.Extension.ToLower() == ".rtf") {
                            tr1.Load(fs1, DataFormats.Rtf);
                        }
                        if (info1.Extension.ToLower() == ".txt") {
                            tr1.Load(fs1, DataFormats.Text);
                        }
                        fs1.Close();
                    }
                    isRTFUpdating = false;
                    return true;
                }
                else {
                    MessageBox.Show("Text File: " + filename, "Text File Does Not Exist...");
                }

            }
            catch (Exception exp) {
                isRTFUpdating = false;
                MessageBox.Show("Could Not Import Text File."
                    + " Error: " + exp.Message, "Text File Read Error...");
            }
            return false;
        }

        public void UpdateRTFOverlay(TimeSpan CurrentTime, dorrivioBTWSong dorrivioSong1) {
            int iKeyFrame, iLineNum;
            int iKeyNext, iLinesNext;
            double dStartTimeKeyNow, dStartTimeKeyNext, dTimeDiff, dLinesDiff, dTargetTimePerLine;

            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 2) {
                HideRTFOverlay();
                return;
            }

            RichTextBox currRTF = rtfBox1;
            Line lineRTFScaleLine = RTFTimeScaleLine;
            Line lineRTFCurrentLineTop = RTFCurrentLineTop;
            Line lineRTFCurrentLineBottom = RTFCurrentLineBottom;

            // Verify there is text	
            if (currRTF.Document.Blocks.Count < 2) {
                HideRTFOverlay();
                return;
            }

            // Make sure current time is within range of keyframes
            if (CurrentTime.TotalSeconds < dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime.TotalSeconds) {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime;
            }
            if (CurrentTime.TotalSeconds > dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime.TotalSeconds) {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime;
            }


            // Find key frame at or just before current time
            iKeyFrame = dorrivioSong1.TextKeyFrameList.GetKeyFrameIndex(CurrentTime);
            // Make sure there is a next key frame
            if (iKeyFrame < dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1) {
                iKeyNext = iKeyFrame + 1;
            }
            else {
                iKeyNext = iKeyFrame;	// if at last key frame, don't go beyond end
            }

            // Get line number of current key frame
            iLineNum = dorrivioSong1.TextKeyFrameList.KeyFrames[iKeyFrame].LineNumber;

            // Get line number of next key frame, if any
            iLinesNext = dorrivioSong1.TextKeyFrameList.KeyFrames[iKeyNext].LineNumber;

            dStartTimeKeyNow = dorrivioSong1.TextKeyFrameList.KeyFrames[iKeyFrame].StartTime.TotalSeconds;
            dStartTimeKeyNext = dorrivioSong1.TextKeyFrameList.KeyFrames[iKeyNext].StartTime.TotalSeconds;
            dTimeDiff = dStartTimeKeyNext - dStartTimeKeyNow;

            dLinesDiff = (double)(iLinesNext - iLineNum);

            // Calculate time per text line, needed to prevent divide by zero error
            dTargetTimePerLine = dTimeDiff;
            if (dLinesDiff != 0) {
                dTargetTimePerLine = dTimeDiff / dLinesDiff;
            }

            int iLineNow = dorrivioSong1.TextKeyFrameList.GetLineNumber(CurrentTime);
            // In the overlay, "next" is the same line, because only the current line's own top and
            // bottom are measured.
            int iLineNext = iLineNow;

            // Don't go past end of text
            if (iLineNow >= rtfBox1.Document.Blocks.Count) {
                iLineNow = currRTF.Document.Blocks.Count - 1;
            }
            if (iLineNext >= rtfBox1.Document.Blocks.Count) {
                iLineNext = currRTF.Document.Blocks.Count - 1;
            }

            double tKey = (iLineNow - iLineNum) * dTargetTimePerLine + dStartTimeKeyNow;
            double percentOfLine = 0d;

            if (dTargetTimePerLine != 0d) {
                percentOfLine = (CurrentTime.TotalSeconds - tKey) / dTargetTimePerLine;
            }


            // Calculate time scale line position
            Rect rtTextStartNow = currRTF.Document.Blocks.ElementAt(iLineNow).ContentStart.GetCharacterRect(LogicalDirection.Forward);
            Rect rtTextEndNow = currRTF.Document.Blocks.ElementAt(iLineNow).ContentEnd.GetCharacterRect(LogicalDirection.Backward);

            Rect rtTextStartNext = currRTF.Document.Blocks.ElementAt(iLineNext).ContentStart.GetCharacterRect(LogicalDirection.Forward);

            // These rects are not offset by VerticalOffset, so they stay in viewport coordinates,
            // which is what the canvas lines need.
            double dLineTopNow = rtTextEndNow.Bottom;
            double yPercentOfLine = dLineTopNow - rtTextStartNow.Top;
            // The time-scale line sweeps from the line's top to its bottom. Example: top 100,
            // bottom 140, 0.4 of the way gives y = 116.
            double yTimeScale = yPercentOfLine * percentOfLine + rtTextStartNow.Top;

            // The line is hidden when turned off or when its y falls outside the visible area.
            if (AppConfig.isRTFTimeScaleLineOn && yTimeScale >= 0 && yTimeScale < currRTF.ViewportHeight) {
                lineRTFScaleLine.X1 = 0;
                lineRTFScaleLine.X2 = currRTF.ViewportWidth;
                lineRTFScaleLine.Y1 = yTimeScale;
                lineRTFScaleLine.Y2 = yTimeScale;
                lineRTFScaleLine.Visibility = Visibility.Visible;
            }
            else {
                lineRTFScaleLine.X1 = 0;
                lineRTFScaleLine.X2 = 0;
                lineRTFScaleLine.Y1 = 0;
                lineRTFScaleLine.Y2 = 0;
                lineRTFScaleLine.Visibility = Visibility.Hidden;
            }

            // hilite current text line if on
            if (dorrivioSong1.TextKeyFrameList.KeyFrames[iKeyFrame].IsTextLineHighlightOn) {
                if (AppConfig.isRTFCurrentTextLineOn && rtTextStartNow.Top >= 0 && rtTextStartNow.Top < currRTF.ViewportHeight) {
                    lineRTFCurrentLineTop.X1 = 0;
                    lineRTFCurrentLineTop.X2 = currRTF.ViewportWidth;
                    lineRTFCurrentLineTop.Y1 = rtTextStartNow.Top;       // top line
                    lineRTFCurrentLineTop.Y2 = rtTextStartNow.Top;
                    lineRTFCurrentLineTop.Visibility = Visibility.Visible;
                }
                else {
                    lineRTFCurrentLineTop.X1 = 0;
                    lineRTFCurrentLineTop.X2 = 0;
                    lineRTFCurrentLineTop.Y1 = 0;
                    lineRTFCurrentLineTop.Y2 = 0;
                    lineRTFCurrentLineTop.Visibility = Visibility.Hidden;
                }
                if (AppConfig.isRTFCurrentTextLineOn && rtTextEndNow.Bottom >= 0 && rtTextEndNow.Bottom < currRTF.ViewportHeight) {
                    lineRTFCurrentLineBottom.X1 = 0;
                    lineRTFCurrentLineBottom.X2 = currRTF.ViewportWidth;
                    lineRTFCurrentLineBottom.Y1 = rtTextEndNow.Bottom;      // bottom line
                    lineRTFCurrentLineBottom.Y2 = rtTextEndNow.Bottom;
                    lineRTFCurrentLineBottom.Visibility = Visibility.Visible;
                }
                else {
                    lineRTFCurrentLineBottom.X1 = 0;
                    lineRTFCurrentLineBottom.X2 = 0;
                    lineRTFCurrentLineBottom.Y1 = 0;
                    lineRTFCurrentLineBottom.Y2 = 0;
                    lineRTFCurrentLineBottom.Visibility = Visibility.Hidden;
                }
            }
            else {
                lineRTFCurrentLineTop.X1 = 0;
                lineRTFCurrentLineTop.X2 = 0;
                lineRTFCurrentLineTop.Y1 = 0;
                lineRTFCurrentLineTop.Y2 = 0;
                lineRTFCurrentLineTop.Visibility = Visibility.Hidden;
                lineRTFCurrentLineBottom.X1 = 0;
                lineRTFCurrentLineBottom.X2 = 0;
                lineRTFCurrentLineBottom.Y1 = 0;
                lineRTFCurrentLineBottom.Y2 = 0;
                lineRTFCurrentLineBottom.Visibility = Visibility.Hidden;
            }
        }

        public void HideRTFOverlay() {
            Line lineRTFScaleLine = RTFTimeScaleLine;
            Line lineRTFCurrentLineTop = RTFCurrentLineTop;
            Line lineRTFCurrentLineBottom = RTFCurrentLineBottom;

            lineRTFScaleLine.X1 = 0;
            lineRTFScaleLine.X2 = 0;
            lineRTFScaleLine.Y1 = 0;
            lineRTFScaleLine.Y2 = 0;
            lineRTFScaleLine.Visibility = Visibility.Hidden;

            lineRTFCurrentLineTop.X1 = 0;
            lineRTFCurrentLineTop.X2 = 0;
            lineRTFCurrentLineTop.Y1 = 0;
            lineRTFCurrentLineTop.Y2 = 0;
            lineRTFCurrentLineTop.Visibility = Visibility.Hidden;

            lineRTFCurrentLineBottom.X1 = 0;
            lineRTFCurrentLineBottom.X2 = 0;
            lineRTFCurrentLineBottom.Y1 = 0;
            lineRTFCurrentLineBottom.Y2 = 0;
            lineRTFCurrentLineBottom.Visibility = Visibility.Hidden;
        }

        // -----scale lines to actual display width--------
        public void fitTextToWidth() {

            // Fitting measures laid-out text, which has no valid geometry while the window is
            // hidden.
            if (!this.IsVisible) {
                return;
            }

            // A fit already in progress is asked to cancel. Fitting runs on this thread, so a flag
            // still set here was left by a run that ended early and is cleared, not waited on.
            if (isRTFFittingText) {
                bCancelRTFTextFitting = true;
                isRTFFittingText = false;
            }
            bCancelRTFTextFitting = false;
            isRTFFittingText = true;

            if (rtfBox1.Document.Blocks.Count < 1) {//not an error if called when no lines of text
                isRTFFittingText = false;
                return;
            }

            // Make RTF Box temporarily writable
            rtfBox1.IsReadOnly = false;

            // Determine if need to shrink or expand
            if (this.textIsWrapping(rtfBox1.Document)) {
                // shrink the text to fit
                this.reduceTextToFitWidth();
            }
            else {
                // expand anyway to fit
                this.enlargeTextToFitWidth();
            }

            // restore read-only
            rtfBox1.IsReadOnly = true;
            isRTFFittingText = false;
        }

        private void enlargeTextToFitWidth() {

            if (bCancelRTFTextFitting) {
                return;
            }
            if (rtfBox1.Document.Blocks.Count < 1) {//not an error if called when no lines of text
                return;
            }

            rtfBox1.SelectAll();
            Boolean bFlag1 = false;
            while (!bFlag1) {

                if (bCancelRTFTextFitting) {
                    return;
                }

                // The size grows one step at a time until any line wraps or the first character
                // reaches MaxFontHeight.
                EditingCommands.IncreaseFontSize.Execute(null, rtfBox1);
                // Test if text needs to be resized
                if (this.textIsWrapping(rtfBox1.Document)) {
                    bFlag1 = true;  // done when text is wrapping
                }
                // Make sure not above max allowed
                if (rtfBox1.Document.Blocks.ElementAt(0).ContentStart.GetCharacterRect(LogicalDirection.Forward).Height >= AppConfig.MaxFontHeight) {
                    bFlag1 = true;  // done when max height reached
                }
            }
            // Restore text size that fits
            EditingCommands.DecreaseFontSize.Execute(null, rtfBox1);

            // Deslect all text
            rtfBox1.Selection.Select(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentStart);
        }


        private void reduceTextToFitWidth() {

            if (bCancelRTFTextFitting) {
                return;
            }

            if (rtfBox1.Document.Blocks.Count < 1) {//not an error if called when no lines of text
                return;
            }

            rtfBox1.SelectAll();
            Boolean bFlag1 = false;
            while (!bFlag1) {

                if (bCancelRTFTextFitting) {
                    return;
                }

                // Shrinking stops at the first size where nothing wraps, or at MinFontHeight, even
                // if text still wraps there.
                EditingCommands.DecreaseFontSize.Execute(null, rtfBox1);
                // Test if text needs to shrink any more
                if (!this.textIsWrapping(rtfBox1.Document)) {
                    bFlag1 = true;  // done when text is not wrapping
                }
                // Make sure not below min allowed
                if (rtfBox1.Document.Blocks.ElementAt(0).ContentStart.GetCharacterRect(LogicalDirection.Forward).Height <= AppConfig.MinFontHeight) {
                    bFlag1 = true;  // done when min height reached
                }
            }

            // Deslect all text
            rtfBox1.Selection.Select(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentStart);
        }


        //        Regarding your line-offset problem, comparing the y-offset of successive positions will give an indication but may not be reliable. 
        //        Conceptually you should compare each successive position with the position of the end of the block, however the TextPointer API doesn't
        //        give you full-featured access to the coordinate of the end of the block (I don't know why this functity isn't provided).
        //        As an expedient I compare each char in the block with successive char in the remainder of the block, e.g comparing the y-offset of 
        //        tpStart with the y-offset of tpEnd and iterating through each char in the block until tpStart reaches tpEnd .

        private Boolean textIsWrapping(FlowDocument doc) {
            if (bCancelRTFTextFitting) {
                return false;
            }
            if (doc.Blocks.Count < 1) {//not an error if called when no lines of text
                return false;
            }

            for (int i = 0; i < doc.Blocks.Count; i++) {

                if (bCancelRTFTextFitting) {
                    return false;
                }

                TextPointer tpStart = rtfBox1.Document.Blocks.ElementAt(i).ContentStart;        // iterates through blocks
                TextPointer tpEnd = rtfBox1.Document.Blocks.ElementAt(i).ContentEnd;
                if (this.textIsWrapping(tpStart, tpEnd)) {
                    return true;
                }
            }
            return false;
        }

        private Boolean textIsWrapping(TextPointer tpStart, TextPointer tpEnd) {
            if (bCancelRTFTextFitting) {
                return false;
            }
            // A block wraps if its last character sits at least a line below its first. The -2
            // tolerance absorbs small rounding differences in the rects of characters on the same
            // line.
            double dY1 = tpStart.GetCharacterRect(LogicalDirection.Forward).Bottom;
            if (tpEnd.GetCharacterRect(LogicalDirection.Backward).Top - dY1 > -2) {
                // A block that spans several lines only because of hard line breaks is not
                // wrapping. It is split at the first "\n" and each part is tested on its own.
                int cr = new TextRange(tpStart, tpEnd).Text.IndexOf("\n");
                if (cr >= 0) {
                    // cr counts characters, not positions, so the break is found by caret stops;
                    // the stop before it ends the first part.
                    TextPointer tp1;
                    TextPointer tp2 = dorrivioWinEditRTFPopOut.getPositionPastNewline(tpStart, out tp1);
                    if (this.textIsWrapping(tpStart, tp1)) {
                        return true;
                    }

                    if (bCancelRTFTextFitting) {
                        return false;
                    }

                    // The rest of the block is tested from just past the break.
                    tpStart = tp2;
                    if (this.textIsWrapping(tpStart, tpEnd)) {
                        return true;
                    }
                    return false;
                }
                else {
                    // Several lines with no break inside means the text really wraps.
                    return true;
                }
            }
            return false;
        }

        public void cancelRTFTextFitting() {
            bCancelRTFTextFitting = true;
        }

        public void invertTextColors(Color BackgroundColor) {
            if (!this.IsVisible) {
                return;
            }
            // Assume colors are byte. Subtract each from 255.
            TextPointer navigator = rtfBox1.Document.ContentStart;
            // Only text runs are recoloured. Each run's foreground is replaced by its complement,
            // e.g. (30,200,255) becomes (225,55,0).
            while (navigator != null) {
                if (navigator.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text
                    && navigator.GetTextInRun(LogicalDirection.Forward).Length > 0) {
                    TextPointer navigator2 = navigator.GetNextContextPosition(LogicalDirection.Forward);
                    TextRange tr = new TextRange(navigator, navigator2);
                    Brush b = (Brush)tr.GetPropertyValue(TextElement.ForegroundProperty);

                    // The cast expects every run to have a solid-colour foreground.
                    Color c = ((SolidColorBrush)b).Color;
                    c.B = (byte)(255 - c.B);
                    c.G = (byte)(255 - c.G);
                    c.R = (byte)(255 - c.R);

                    b = new SolidColorBrush(c);
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty, b);
                }
                navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
            }
            // The background is inverted from the colour passed in, not from the box's current
            // brush. Only the background is saved to the config. Inverted text colours are not
            // saved.
            Color c1 = BackgroundColor;
            c1.B = (byte)(255 - c1.B);
            c1.G = (byte)(255 - c1.G);
            c1.R = (byte)(255 - c1.R);
            Brush b1 = new SolidColorBrush(c1);
            rtfBox1.Background = b1;
            AppConfig.RTFBackgroundR = c1.R;
            AppConfig.RTFBackgroundG = c1.G;
            AppConfig.RTFBackgroundB = c1.B;

        }

        public void ScrollAhead() {
            RichTextBox currRTF = rtfBox1;
            // Each manual nudge is a tenth of the visible height and adds to rtfScrollAhead, which
            // ScrollRTFToKeyFrameTarget applies on its next call.
            double scrollAmt = currRTF.ViewportHeight / 10d;
            Rect rtEnd = currRTF.Document.ContentEnd.GetCharacterRect(LogicalDirection.Backward);
            double textBottom = rtEnd.Bottom;
            // The nudge is added only while the text still extends more than 2 units below the
            // viewport.
            if (textBottom > currRTF.ViewportHeight + 2) {//not at bottom already
                this.rtfScrollAhead += scrollAmt;
            }
        }

        public void ScrollBack() {
            RichTextBox currRTF = rtfBox1;
            double scrollAmt = currRTF.ViewportHeight / 10d;
            // Nudging back stops once the view is at the top.
            if (currRTF.VerticalOffset > 0) {//not at top already
                this.rtfScrollAhead -= scrollAmt;
            }
        }
    }
}
