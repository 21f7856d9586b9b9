/*
 * Keeps a WPF rich text box of song text in step with playback and with user settings. During
 * playback, text key frames tie start times to block (paragraph) indexes, and three overlay lines
 * are placed from them: a moving time marker, plus the top and bottom edges of the current block.
 * Fitting changes the font size one step at a time until no block wraps, or until the next step
 * would wrap. It shares the bCancelRTFTextFitting and isRTFFittingText flags with cancellation and
 * passes fit, cancel, hide and invert calls on to the pop-out window when one exists. The settings
 * handlers write values into AppConfig, then refresh the controls and overlay lines that depend on
 * them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;

namespace BackingTrackWorkstation
{
    public partial class dorrivioWinPerformanceMain : Window
    {
        private void UpdateRTFOverlay(TimeSpan CurrentTime)
        {
            if (!playbackReady)
            {
                HideRTFOverlay();
                return;
            }

            // With fewer than two key frames there is no interval to interpolate. This check also
            // keeps the NumKeyFrames - 1 index below at 1 or more.
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 2)
            {
                HideRTFOverlay();
                return;
            }

            RichTextBox myRichTextBox;
            Line myLineTimeScale;
            Line myLineCurrentTextTop;
            Line myLineCurrentTextBottom;

            myRichTextBox = rtfBox1;
            myLineTimeScale = this.RTFTimeScaleLine;
            myLineCurrentTextTop = this.RTFCurrentLineTop;
            myLineCurrentTextBottom = this.RTFCurrentLineBottom;

            // A document with fewer than two blocks hides the overlay instead of positioning it.
            if (myRichTextBox.Document.Blocks.Count < 2)
            {
                HideRTFOverlay();
                return;
            }

            // Interpolate values for time scale
            if (CurrentTime.TotalSeconds < dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime.TotalSeconds)
            {
                // The time is clamped to the span from the first key frame to the last, so the
                // interpolation below never extrapolates before the first frame or after the last.
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime;
            }
            if (CurrentTime.TotalSeconds > dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime.TotalSeconds)
            {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime;
            }

            int CurrentKeyFrame = dorrivioSong1.TextKeyFrameList.GetKeyFrameIndex(CurrentTime);
            int NextKeyFrame;
            // The last key frame has no successor, so it pairs with itself. The interval is then
            // 0, FullLineSongLength stays 0, Lines stays 0, and the marker rests at the top of the
            // target block.
            if (CurrentKeyFrame < dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1)
            {
                NextKeyFrame = CurrentKeyFrame + 1;
            }
            else
            {
                NextKeyFrame = CurrentKeyFrame;
            }
            int CurrentKeyFrameLineNumber = dorrivioSong1.TextKeyFrameList.KeyFrames[CurrentKeyFrame].LineNumber;
            int NextKeyFrameLineNumber = dorrivioSong1.TextKeyFrameList.KeyFrames[NextKeyFrame].LineNumber;
            double CurrentKeyFrameTime = dorrivioSong1.TextKeyFrameList.KeyFrames[CurrentKeyFrame].StartTime.TotalSeconds;
            // Despite its name, this holds the length of the interval between the two frames in
            // seconds, not an absolute time.
            double NextKeyFrameTime = dorrivioSong1.TextKeyFrameList.KeyFrames[NextKeyFrame].StartTime.TotalSeconds - CurrentKeyFrameTime;
            int NumberOfLines = NextKeyFrameLineNumber - CurrentKeyFrameLineNumber;
            double FullLineSongLength = NextKeyFrameTime;
            // When both frames name the same line, NumberOfLines is 0 and the whole interval
            // counts as one line. This also avoids a division by zero.
            if (NumberOfLines != 0)
            {
                FullLineSongLength = NextKeyFrameTime / NumberOfLines;
            }

            int TargetLine = dorrivioSong1.TextKeyFrameList.GetLineNumber(CurrentTime);
            int UseTargetLine = TargetLine;
            // Key frame line numbers can exceed the document's block count. Clamping to the last
            // block keeps the ElementAt calls below from going out of range.
            if (TargetLine >= rtfBox1.Document.Blocks.Count)
            {
                TargetLine = myRichTextBox.Document.Blocks.Count - 1;
            }
            if (UseTargetLine >= rtfBox1.Document.Blocks.Count)
            {
                UseTargetLine = myRichTextBox.Document.Blocks.Count - 1;
            }

            // The target line's start time is computed as the frame time plus a whole number of
            // per-line lengths. Example from above: (4 - 2) * 5 + 10 = 20 s.
            double TargetLineStartTime = ((TargetLine - CurrentKeyFrameLineNumber) * FullLineSongLength + CurrentKeyFrameTime);
            double Lines = 0;
            if (FullLineSongLength != 0)
            {
                // Lines is the fraction of the target line already played: (22 - 20) / 5 = 0.4.
                // When the target line was clamped, the fraction can exceed 1, and the position
                // then falls below that block.
                Lines = (CurrentTime.TotalSeconds - TargetLineStartTime) / FullLineSongLength;
            }

            // Get Height of Target Line
            Block blockTarget = myRichTextBox.Document.Blocks.ElementAt(TargetLine);
            // The character rects of the block's first and last characters bound it vertically.
            // They are compared with ViewportHeight below, so a block scrolled out of view gives a
            // top below 0 or past the viewport height.
            Rect rcLineTargetStart = blockTarget.ContentStart.GetCharacterRect(LogicalDirection.Forward);
            Rect rcLineTargetEnd = blockTarget.ContentEnd.GetCharacterRect(LogicalDirection.Backward);

            // Get Height of Proceding Line
            Block blockProceed = myRichTextBox.Document.Blocks.ElementAt(UseTargetLine);
            Rect rcLineProceedStart = blockProceed.ContentStart.GetCharacterRect(LogicalDirection.Forward);

            // Calculate some wierd Target Position between rcLine.Top and rcLine.Top+rcLine.Height //
            double targetPos = ((rcLineTargetEnd.Bottom - rcLineTargetStart.Top) * Lines) + rcLineTargetStart.Top;

            // The marker is drawn only when its setting is on and the position lies inside the
            // visible viewport. Otherwise it is collapsed to a zero-length line and hidden.
            if ((AppConfig.isRTFTimeScaleLineOn) && (targetPos >= 0) && (targetPos < myRichTextBox.ViewportHeight))
            {
                // Move Time Scale Line
                myLineTimeScale.X1 = 0;
                myLineTimeScale.X2 = myRichTextBox.ViewportWidth;
                myLineTimeScale.Y1 = targetPos;
                myLineTimeScale.Y2 = targetPos;
                myLineTimeScale.Visibility = Visibility.Visible;
            }
            else
            {
                // Hide the Time Scale Marker
                myLineTimeScale.X1 = 0;
                myLineTimeScale.X2 = 0;
                myLineTimeScale.Y1 = 0;
                myLineTimeScale.Y2 = 0;
                myLineTimeScale.Visibility = Visibility.Hidden;
            }

            // Active Key Frame Overlay
            if (dorrivioSong1.TextKeyFrameList.KeyFrames[CurrentKeyFrame].IsTextLineHighlightOn)
            {
                // Show Current Text HighLighter
                if ((AppConfig.isRTFCurrentTextLineOn) && (rcLineTargetStart.Top >= 0) && (rcLineTargetStart.Top < myRichTextBox.ViewportHeight))
                {
                    // Move Current Text Line Top
                    myLineCurrentTextTop.X1 = 0;
                    myLineCurrentTextTop.X2 = myRichTextBox.ViewportWidth;
                    myLineCurrentTextTop.Y1 = rcLineTargetStart.Top;
                    myLineCurrentTextTop.Y2 = rcLineTargetStart.Top;
                    myLineCurrentTextTop.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hide the Current Text Line Top
                    myLineCurrentTextTop.X1 = 0;
                    myLineCurrentTextTop.X2 = 0;
                    myLineCurrentTextTop.Y1 = 0;
                    myLineCurrentTextTop.Y2 = 0;
                    myLineCurrentTextTop.Visibility = Visibility.Hidden;
                }

                // The top and bottom edges are tested separately, so a block that is partly
                // scrolled out still shows whichever edge is visible.
                if ((AppConfig.isRTFCurrentTextLineOn) && (rcLineTargetEnd.Bottom >= 0) && (rcLineTargetEnd.Bottom < myRichTextBox.ViewportHeight))
                {
                    // Move Current Text Line Bottom
                    myLineCurrentTextBottom.X1 = 0;
                    myLineCurrentTextBottom.X2 = myRichTextBox.ViewportWidth;
                    myLineCurrentTextBottom.Y1 = rcLineTargetEnd.Bottom;
                    myLineCurrentTextBottom.Y2 = rcLineTargetEnd.Bottom;
                    myLineCurrentTextBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hide the Current Text Line Bottom
                    myLineCurrentTextBottom.X1 = 0;
                    myLineCurrentTextBottom.X2 = 0;
                    myLineCurrentTextBottom.Y1 = 0;
                    myLineCurrentTextBottom.Y2 = 0;
                    myLineCurrentTextBottom.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Hide the Current Text Line Markers
                myLineCurrentTextTop.X1 = 0;
                // Reached when the current key frame has highlighting switched off. Both edge
                // lines are cleared whatever the isRTFCurrentTextLineOn setting is.
                myLineCurrentTextTop.X2 = 0;
                myLineCurrentTextTop.Y1 = 0;
                myLineCurrentTextTop.Y2 = 0;
                myLineCurrentTextTop.Visibility = Visibility.Hidden;

                myLineCurrentTextBottom.X1 = 0;
                myLineCurrentTextBottom.X2 = 0;
                myLineCurrentTextBottom.Y1 = 0;
                myLineCurrentTextBottom.Y2 = 0;
                myLineCurrentTextBottom.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Collapses all three overlay lines to zero length at the origin and hides them.
        /// UpdateRTFOverlay calls it on each early exit, and fitTextToWidth calls it before
        /// resizing, so no marker is left pointing at a stale layout.
        /// </summary>
        private void HideRTFOverlay()
        {
            Line myLineTimeScale;
            Line myLineCurrentTextTop;
            Line myLineCurrentTextBottom;
            if (AppConfig.IsRTFPopOutWindowShownPM)
            {
                myLineTimeScale = this.RTFTimeScaleLine;
                myLineCurrentTextTop = this.RTFCurrentLineTop;
                myLineCurrentTextBottom = this.RTFCurrentLineBottom;
            }
            else
            {
                myLineTimeScale = this.RTFTimeScaleLine;
                myLineCurrentTextTop = this.RTFCurrentLineTop;
                myLineCurrentTextBottom = this.RTFCurrentLineBottom;
            }

            myLineTimeScale.X1 = 0;
            myLineTimeScale.X2 = 0;
            myLineTimeScale.Y1 = 0;
            myLineTimeScale.Y2 = 0;
            myLineTimeScale.Visibility = Visibility.Hidden;

            myLineCurrentTextTop.X1 = 0;
            myLineCurrentTextTop.X2 = 0;
            myLineCurrentTextTop.Y1 = 0;
            myLineCurrentTextTop.Y2 = 0;
            myLineCurrentTextTop.Visibility = Visibility.Hidden;

            myLineCurrentTextBottom.X1 = 0;
            myLineCurrentTextBottom.X2 = 0;
            myLineCurrentTextBottom.Y1 = 0;
            myLineCurrentTextBottom.Y2 = 0;
            myLineCurrentTextBottom.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Resizes the whole document so that, for the result to count as fitted, no block wraps
        /// onto a second visual line. The box is made editable only while the font editing commands
        /// run, and the pop-out is fitted after the main box.
        /// </summary>
        private void fitTextToWidth()
        {
            if (isRTFFittingText)
            {
                // cancel current RTF display fitting. Fitting runs on this thread, so a flag
                // still set here was left by a run that ended early and is cleared, not waited on.
                bCancelRTFTextFitting = true;
                isRTFFittingText = false;
            }

            // The cancel flag is cleared here, so an earlier cancelRTFTextFitting call cannot
            // abort this run. isRTFFittingText marks the run as busy.
            bCancelRTFTextFitting = false;
            isRTFFittingText = true;

            if (rtfBox1.Document.Blocks.Count < 1)
            {
                isRTFFittingText = false;
                return;
            }

            // Freeze Overlay
            HideRTFOverlay();
            // When the pop-out window exists, it also hides its own overlay during the resize.
            if (dorrivioWinPerformanceRTFPopout1 != null)
            {
                dorrivioWinPerformanceRTFPopout1.HideRTFOverlay();
            }

            // Enable Modify RTF
            rtfBox1.IsReadOnly = false;

            // The current state picks the direction. If any block wraps, the text shrinks until
            // none wraps; otherwise it grows until one wraps, then steps back.
            if (textIsWrapping(rtfBox1.Document))
            {
                reduceTextToFitWidth();
            }
            else
            {
                enlargeTextToFitWidth();
            }

            // Lock RTF
            rtfBox1.IsReadOnly = true;
            // The pop-out is fitted only when this run was not cancelled, and it runs its own
            // fitting pass.
            if ((!bCancelRTFTextFitting) && (dorrivioWinPerformanceRTFPopout1 != null))
            {
                dorrivioWinPerformanceRTFPopout1.fitTextToWidth();
            }

            // The busy flag is cleared on every path that reaches the end, including a run that
            // was cancelled partway.
            isRTFFittingText = false;
        }
        /// <summary>
        /// Selects the whole document so that each IncreaseFontSize step applies to all text. The
        /// loop stops when some block wraps or when the first character reaches MaxFontHeight. One
        /// DecreaseFontSize step follows in both cases, so the result ends one step below where the
        /// loop stopped. A cancel returns without that step or the caret reset.
        /// </summary>
        private void enlargeTextToFitWidth()
        {
            if (bCancelRTFTextFitting) { return; }
            if (rtfBox1.Document.Blocks.Count < 1)
            {
                return;
            }

            // Select All
            rtfBox1.SelectAll();

            bool exit = false;
            while (exit == false)
            {
                if (bCancelRTFTextFitting) { return; }

                // Increase Text Size Until Wrapping

                EditingCommands.IncreaseFontSize.Execute(null, rtfBox1);

                if (textIsWrapping(rtfBox1.Document))
                {
                    exit = true;
                }

                // Only the first character of the first block is measured, standing in for the
                // font size of the whole document.
                Block block = rtfBox1.Document.Blocks.ElementAt(0);
                Rect rcTest = block.ContentStart.GetCharacterRect(LogicalDirection.Forward);
                if (rcTest.Height >= AppConfig.MaxFontHeight)
                {
                    exit = true;
                }
            }

            // Decrease Text so there is no wrap
            EditingCommands.DecreaseFontSize.Execute(null, rtfBox1);

            // Move Cursor to Beginning of first block
            rtfBox1.Selection.Select(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentStart);
        }
        /// <summary>
        /// The mirror of enlargeTextToFitWidth, stepping the font down. The loop stops at the first
        /// size where nothing wraps, so no step back is needed. At the MinFontHeight limit, text
        /// may still wrap.
        /// </summary>
        private void reduceTextToFitWidth()
        {
            if (bCancelRTFTextFitting) { return; }
            if (rtfBox1.Document.Blocks.Count < 1)
            {
                return;
            }

            // Select All
            rtfBox1.SelectAll();

            bool exit = false;
            while (exit == false)
            {
                if (bCancelRTFTextFitting) { return; }

                // Decrease Text Size Until no Wrapping
                EditingCommands.DecreaseFontSize.Execute(null, rtfBox1);

                if (!textIsWrapping(rtfBox1.Document))
                {
                    exit = true;
                }

                Block block = rtfBox1.Document.Blocks.ElementAt(0);
                Rect rcTest = block.ContentStart.GetCharacterRect(LogicalDirection.Forward);
                if (rcTest.Height <= AppConfig.MinFontHeight)
                {
                    exit = true;
                }
            }

            // Move Cursor to Beginning of first block
            rtfBox1.Selection.Select(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentStart);
        }
        /// <summary>
        /// Reports whether any block wraps and stops at the first one found. While a cancel is
        /// pending it reports false, which ends the reduce loop at once.
        /// </summary>
        private bool textIsWrapping(FlowDocument doc)
        {
            if (bCancelRTFTextFitting) { return false; }
            if (doc.Blocks.Count < 1)
            {
                return false;
            }

            TextPointer tpStart;
            TextPointer tpEnd;

            BlockCollection blockCollection = doc.Blocks;
            for (int Loop = 0; Loop < blockCollection.Count; Loop++)
            {
                if (bCancelRTFTextFitting) { return false; }

                tpStart = rtfBox1.Document.Blocks.ElementAt(Loop).ContentStart;
                tpEnd = rtfBox1.Document.Blocks.ElementAt(Loop).ContentEnd;

                if (textIsWrapping(tpStart, tpEnd))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// In a single visual line, the last character's top equals the first character's top, so
        /// end.Top - start.Bottom is about minus the line height (e.g. -30), which is below -2.
        /// When the range spans two visual lines, the last top is about the first bottom, the
        /// difference is near 0, and the range counts as wrapping. The 2-unit margin allows for
        /// rounding.
        /// </summary>
        private bool textIsWrapping(TextPointer tpStart, TextPointer tpEnd)
        {
            if (bCancelRTFTextFitting) { return false; }
            Rect rectStartLine = tpStart.GetCharacterRect(LogicalDirection.Forward);  // Position for start of line
            Rect rectEndLine = tpEnd.GetCharacterRect(LogicalDirection.Backward);   // Position for end of line
            double errorSensitivity = -2.0f;

            if ((rectEndLine.Top - rectStartLine.Bottom) > errorSensitivity)            // Line with wrapped text
            {
                // A newline inside the block also produces a second visual line without any
                // wrapping. The range is therefore split at the first newline and each part is
                // tested on its own. Recursion on the second part handles any further newlines.
                int index = new TextRange(tpStart, tpEnd).Text.IndexOf("\n");           // Check for some special cases
                if (index >= 0)
                {
                    // special cases - values for the first and second line are same when \n else different
                    // index counts characters, not positions, so the newline is found by caret stops.
                    TextPointer afterNewline;                                           // Position of \n
                    // As used here, afterNewline ends the first part, and the returned pointer
                    // begins the part after the newline.
                    TextPointer pastNewline = dorrivioWinEditRTFPopOut.getPositionPastNewline(tpStart, out afterNewline);  // Position after \n
                    if (textIsWrapping(tpStart, afterNewline)) return true;             // Check for textIsWrapping() without \n .. if wrapped output true

                    if (bCancelRTFTextFitting) { return false; }
                    tpStart = pastNewline;                                              // Revert \n from TextPointer
                    if (textIsWrapping(tpStart, tpEnd)) return true;                    // Check for textIsWrapping() without \n .. if wrapped output true

                    // Both parts fit on one line each, so the second visual line came only from
                    // the explicit newline.
                    return false;                                                       // Simple new line
                }
                else
                {
                    return true;                                                        // no special case .. A usual wrapped line.
                }

            }
            else
            {
                return false;                                                           // No wrapped text.
            }
        }
        /// <summary>
        /// Sets the flag that the fitting loops and wrap checks poll at each step, hides the busy
        /// indicator and passes the cancel on to the pop-out.
        /// </summary>
        private void cancelRTFTextFitting()
        {
            // cancel current RTF display fitting
            bCancelRTFTextFitting = true;

            // Hide Busy Indicator
            stkRTFStatus.Visibility = Visibility.Hidden;

            if (dorrivioWinPerformanceRTFPopout1 != null)
            {
                dorrivioWinPerformanceRTFPopout1.cancelRTFTextFitting();
            }
        }
        /// <summary>
        /// The timer is disabled first, so it acts as a one-shot and cannot tick again while
        /// fitting runs. Fitting comes before colour inversion, and the busy indicator is hidden
        /// only after both.
        /// </summary>
        private void RTFTimer1_Tick(object sender, EventArgs e)
        {
            RTFTimer1.IsEnabled = false;

            if (dorrivioSetlist1.AutoFitTextToWidth)
            {
                fitTextToWidth();
            }

            if (dorrivioSetlist1.InvertTextColors)
            {
                invertTextColors();
            }

            // Hide Busy Indicator
            stkRTFStatus.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Walks the document's context positions and inverts the foreground colour of each text
        /// run, then inverts the box background. Only red, green and blue are inverted, and alpha
        /// is kept. Example: (200, 30, 0) becomes (55, 225, 255). Running this twice restores the
        /// original colours, because 255 - (255 - x) = x.
        /// </summary>
        private void invertTextColors()
        {
            for (TextPointer position = rtfBox1.Document.ContentStart;
                    position != null;
                    position = position.GetNextContextPosition(LogicalDirection.Forward))
            {
                // Check if this is a text position
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text &&
                    position.GetTextInRun(LogicalDirection.Forward).Length > 0)
                {
                    // Find the next text position.
                    TextPointer nextPosition = position.GetNextContextPosition(LogicalDirection.Forward);

                    // Create a textrange from position and nextPosition.
                    TextRange selection = new TextRange(position, nextPosition);

                    // Apply a format for the selected text, like foreground.
                    Brush brush = (Brush)selection.GetPropertyValue(TextElement.ForegroundProperty);
                    Color color = ((SolidColorBrush)brush).Color;
                    color.B = (byte)(255 - color.B);
                    color.G = (byte)(255 - color.G);
                    color.R = (byte)(255 - color.R);
                    brush = new SolidColorBrush(color);
                    selection.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
                }
            }

            Brush bkBrush = rtfBox1.Background;
            Color bkColor = ((SolidColorBrush)bkBrush).Color;
            bkColor.B = (byte)(255 - bkColor.B);
            bkColor.G = (byte)(255 - bkColor.G);
            bkColor.R = (byte)(255 - bkColor.R);
            bkBrush = new SolidColorBrush(bkColor);
            rtfBox1.Background = bkBrush;
            // The inverted background is written back to AppConfig, so saved settings keep the
            // current background.
            AppConfig.RTFBackgroundR = bkColor.R;
            AppConfig.RTFBackgroundG = bkColor.G;
            AppConfig.RTFBackgroundB = bkColor.B;

            if (dorrivioWinPerformanceRTFPopout1 != null)
            {
                // The pop-out is asked to invert using the song's TextBackgroundColor.
                dorrivioWinPerformanceRTFPopout1.invertTextColors(dorrivioSong1.TextBackgroundColor);
            }
        }
        /// <summary>
        /// Returns the plain text of the block at the given index. It returns an empty string for a
        /// negative index or an index at or past the block count.
        /// </summary>
        private string GetRTFLine(int lineNumber)
        {
            string s = "";

            if (lineNumber < 0) return s;

            FlowDocument myFlowDoc;
            if (AppConfig.IsRTFPopOutWindowShownPM)
            {
                myFlowDoc = rtfBox1.Document;
            }
            else
            {
                myFlowDoc = rtfBox1.Document;
            }

            if (lineNumber < myFlowDoc.Blocks.Count)
            {
                TextPointer tpStart = myFlowDoc.Blocks.ElementAt(lineNumber).ContentStart;
                TextPointer tpEnd = myFlowDoc.Blocks.ElementAt(lineNumber).ContentEnd;

                s = new TextRange(tpStart, tpEnd).Text;
            }

            return s;
        }
        /// <summary>
        /// Stops playback before the dialog opens. The dialog starts at the current config file's
        /// folder and name when that file exists; otherwise at the user folder, or the
        /// application's base directory if there is none. An error while preparing the dialog is
        /// shown, and the dialog still opens.
        /// </summary>
        private void mnuImportSettings_Click(object sender, RoutedEventArgs e)
        {
            StopPlayback();

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = dorrivioBTWConstants.AppConfigFileExtFilter;

            try
            {
                if (File.Exists(AppConfig.Filename))
                {
                    openFileDialog1.InitialDirectory = new FileInfo(AppConfig.Filename).Directory.FullName;
                    string sFilename = System.IO.Path.GetFileName(AppConfig.Filename);
                    openFileDialog1.FileName = sFilename;
                }
                else
                {
                    // File Open Dialog
                    // Opening Directory & Filename
                    if (Directory.Exists(AppConfig.BTWUserFolder))
                    {
                        openFileDialog1.InitialDirectory = AppConfig.BTWUserFolder;
                    }
                    else
                    {
                        openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    openFileDialog1.FileName = AppConfig.Filename;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "File Directory Error...");
            }

            if (openFileDialog1.ShowDialog() == true)
            {
                LoadAppConfig(openFileDialog1.FileName);
            }
        }
        /// <summary>
        /// The settings are applied to the window only when LoadCFG reports success. On failure it
        /// returns false and changes nothing in the window.
        /// </summary>
        private bool LoadAppConfig(string sFilename)
        {
            if (AppConfig.LoadCFG(sFilename) == false)
            {
                return false;
            }

            applyAppConfig();
            return true;
        }
        /// <summary>
        /// An existing config file is overwritten without a prompt. Without one, the Save As path
        /// runs instead.
        /// </summary>
        private void mnuSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(AppConfig.Filename))
            {
                SaveAppConfig(AppConfig.Filename);
            }
            else
            {
                SaveAppConfigAs();
            }
        }
        private void mnuSaveSettingsAs_Click(object sender, RoutedEventArgs e)
        {
            SaveAppConfigAs();
        }
        /// <summary>
        /// Suggests the current config's base name with the config extension, or the song name when
        /// no config file exists. It returns false when the dialog is cancelled, and otherwise
        /// returns the save result.
        /// </summary>
        private bool SaveAppConfigAs()
        {
            // File Save Dialog
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            string myFilter = dorrivioBTWConstants.AppConfigFileExtFilter;
            saveFileDialog1.Filter = myFilter;
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.OverwritePrompt = true;
            saveFileDialog1.Title = "Save App Config...";

            // Opening Directory & Filename
            if (File.Exists(AppConfig.Filename))
            {
                try
                {
                    saveFileDialog1.InitialDirectory = new FileInfo(AppConfig.Filename).Directory.FullName;
                    string sBaseName = System.IO.Path.GetFileNameWithoutExtension(AppConfig.Filename);
                    saveFileDialog1.FileName = sBaseName + dorrivioBTWConstants.AppConfigFileExt;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Filename: " + AppConfig.Filename + " Error: " + ex.Message, "File Directory Error...");
                }
            }
            else
            {
                // Opening Directory & Filename
                if (Directory.Exists(AppConfig.BTWUserFolder))
                {
                    saveFileDialog1.InitialDirectory = AppConfig.BTWUserFolder;
                }
                else
                {
                    saveFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                saveFileDialog1.FileName = dorrivioSong1.SongName + dorrivioBTWConstants.AppConfigFileExt;
            }

            bool? fResults = saveFileDialog1.ShowDialog();
            if (fResults != true) return false;

            string sFilename = saveFileDialog1.FileName;
            return SaveAppConfig(sFilename);
        }
        private bool SaveAppConfig(string sFilename)
        {
            // The success message appears only when SaveCFG returns true; a false result returns
            // without a message here.
            if (AppConfig.SaveCFG(sFilename))
            {
                MessageBox.Show("App Config Saved Successfully");
                return true;
            }

            return false;
        }
        /// <summary>
        /// Each of these four handlers sets one overlay flag, then calls the parameterless
        /// UpdateRTFOverlay so the change shows at once.
        /// </summary>
        private void chkSettingsShowRTFTimeLine_Checked(object sender, RoutedEventArgs e)
        {
            AppConfig.isRTFTimeScaleLineOn = true;
            UpdateRTFOverlay();
        }
        private void chkSettingsShowRTFTimeLine_Unchecked(object sender, RoutedEventArgs e)
        {
            AppConfig.isRTFTimeScaleLineOn = false;
            UpdateRTFOverlay();
        }
        private void chkSettingsHighlightCurrentText_Checked(object sender, RoutedEventArgs e)
        {
            AppConfig.isRTFCurrentTextLineOn = true;
            UpdateRTFOverlay();
        }
        private void chkSettingsHighlightCurrentText_Unchecked(object sender, RoutedEventArgs e)
        {
            AppConfig.isRTFCurrentTextLineOn = false;
            UpdateRTFOverlay();
        }
        /// <summary>
        /// AppConfigName already follows every text change, so the Enter and LostFocus handlers
        /// assign the same value again.
        /// </summary>
        private void txtSettingsName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                AppConfig.AppConfigName = txtSettingsName.Text;
            }
        }
        private void txtSettingsName_LostFocus(object sender, RoutedEventArgs e)
        {
            AppConfig.AppConfigName = txtSettingsName.Text;
        }
        private void txtSettingsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            AppConfig.AppConfigName = txtSettingsName.Text;
        }
        /// <summary>
        /// The defaults are reset in AppConfig before the two refresh calls run.
        /// </summary>
        private void btnSettingsDefaultTextRTFTimeline_Click(object sender, RoutedEventArgs e)
        {
            AppConfig.ResetDefaultRTFTimeLineProperties();
            ApplyAppConfig_RTFTimeline();
            SetRTFTimeScaleLineProperties();
        }
        /// <summary>
        /// The input is checked on each key release. Example: with MaxFontHeight 72, "3" is applied
        /// at once, while "0.5" is ignored until Enter, which shows "Valid Input Range: 1-72" and
        /// puts back the stored width, e.g. "3.0".
        /// </summary>
        private void txtSettingsTextRTFTimelineWidth_KeyUp(object sender, KeyEventArgs e)
        {
            double sVal;
            if (Double.TryParse(txtSettingsTextRTFTimelineWidth.Text, out sVal))
            {
                if ((sVal >= 1) && (sVal <= AppConfig.MaxFontHeight))
                {
                    // update config file with new value
                    AppConfig.RTFTimeScaleLineWidth = sVal;

                    SetRTFTimeScaleLineProperties();

                    return;
                }
            }

            if (e.Key == Key.Enter)
            {
                MessageBox.Show("Valid Input Range: 1-" + AppConfig.MaxFontHeight.ToString("0"));

                // Get Current File Value
                txtSettingsTextRTFTimelineWidth.IsEnabled = false;
                txtSettingsTextRTFTimelineWidth.Text = AppConfig.RTFTimeScaleLineWidth.ToString("0.0");
                txtSettingsTextRTFTimelineWidth.IsEnabled = true;
            }
        }
        /// <summary>
        /// IsEnabled works as a re-entry guard: any ValueChanged raised while this handler runs
        /// returns at once. The slider value is treated as a transparency percentage. Example: 25
        /// gives (75 / 100) * 255 = 191.25, stored as alpha 191; 100 gives alpha 0.
        /// </summary>
        private void sldSettingsTextRTFTimelineTrans_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sldSettingsTextRTFTimelineTrans.IsEnabled == false)
                return;

            sldSettingsTextRTFTimelineTrans.IsEnabled = false;

            double myValue = ((100 - sldSettingsTextRTFTimelineTrans.Value) / 100) * 255;
            AppConfig.RTFTimeScaleLineA = (byte)myValue;
            ApplyAppConfig_RTFTimeline();

            SetRTFTimeScaleLineProperties();

            sldSettingsTextRTFTimelineTrans.IsEnabled = true;
        }
        private void btnRTFTimelineColor_Click(object sender, RoutedEventArgs e)
        {
            // The picker opens with the button's current background colour. Only red, green and
            // blue are copied back, so alpha stays at the slider's value.
            Color col = (btnRTFTimelineColor.Background as SolidColorBrush).Color;

            dorrivioColorPicker1 = new dorrivioColorPicker(col);
            dorrivioColorPicker1.ShowDialog();

            if (dorrivioColorPicker1.DialogResult == true)
            {
                AppConfig.RTFTimeScaleLineR = (byte)dorrivioColorPicker1.Color1.R;
                AppConfig.RTFTimeScaleLineG = (byte)dorrivioColorPicker1.Color1.G;
                AppConfig.RTFTimeScaleLineB = (byte)dorrivioColorPicker1.Color1.B;
                ApplyAppConfig_RTFTimeline();

                SetRTFTimeScaleLineProperties();
            }
        }
        private void btnSettingsDefaultCurrentTextLine_Click(object sender, RoutedEventArgs e)
        {
            AppConfig.ResetDefaultRTFCurrentTextLineProperties();
            ApplyAppConfig_RTFCurrentTextLine();

            SetRTFCurrentTextLineProperties();
        }
        private void txtSettingsCurrentTextLineWidth_KeyUp(object sender, KeyEventArgs e)
        {
            double sVal;
            if (Double.TryParse(txtSettingsCurrentTextLineWidth.Text, out sVal))
            {
                // Same validation pattern as the timeline width: valid values apply on key
                // release, and invalid ones are reported only on Enter.
                if ((sVal >= 1) && (sVal <= AppConfig.MaxFontHeight))
                {
                    AppConfig.RTFCurrentTextLineWidth = sVal;
                    SetRTFCurrentTextLineProperties();

                    return;
                }
            }

            if (e.Key == Key.Enter)
            {
                MessageBox.Show("Valid Input Range: 1-" + AppConfig.MaxFontHeight.ToString("0"));

                // Get Current File Value
                txtSettingsCurrentTextLineWidth.IsEnabled = false;
                txtSettingsCurrentTextLineWidth.Text = AppConfig.RTFCurrentTextLineWidth.ToString("0.0");
                txtSettingsCurrentTextLineWidth.IsEnabled = true;
            }
        }
        private void sldSettingsRTFCurrentTextLineTrans_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sldSettingsRTFCurrentTextLineTrans.IsEnabled == false)
                return;

            sldSettingsRTFCurrentTextLineTrans.IsEnabled = false;

            // Same percentage-to-alpha conversion as the timeline slider, so a value of 40 gives
            // alpha 153.
            double myValue = ((100 - sldSettingsRTFCurrentTextLineTrans.Value) / 100) * 255;
            AppConfig.RTFCurrentTextLineA = (byte)myValue;

            ApplyAppConfig_RTFCurrentTextLine();

            SetRTFCurrentTextLineProperties();

            sldSettingsRTFCurrentTextLineTrans.IsEnabled = true;
        }
        private void btnRTFCurrentTextLineColor_Click(object sender, RoutedEventArgs e)
        {
            Color col = (btnRTFCurrentTextLineColor.Background as SolidColorBrush).Color;

            dorrivioColorPicker1 = new dorrivioColorPicker(col);
            dorrivioColorPicker1.ShowDialog();

            if (dorrivioColorPicker1.DialogResult == true)
            {
                AppConfig.RTFCurrentTextLineR = (byte)dorrivioColorPicker1.Color1.R;
                AppConfig.RTFCurrentTextLineG = (byte)dorrivioColorPicker1.Color1.G;
                AppConfig.RTFCurrentTextLineB = (byte)dorrivioColorPicker1.Color1.B;
                ApplyAppConfig_RTFCurrentTextLine();

                SetRTFCurrentTextLineProperties();
            }
        }
        /// <summary>
        /// The slider value becomes a fraction, e.g. 40 gives 0.4. The text is re-scrolled to the
        /// key frame target, and the overlay is recomputed, because scrolling moves every block's
        /// rect.
        /// </summary>
        private void sldSettingsTextTargetScrollPos_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sldSettingsTextTargetScrollPos.IsEnabled = false;

            double scrollTargetScaleFactor = sldSettingsTextTargetScrollPos.Value / 100;

            // update config file with new value
            AppConfig.RTFScrollToScaleFactor = scrollTargetScaleFactor;
            ApplyAppConfig_RTFTargetScrollPos();

            ScrollRTFToKeyFrameTarget();

            UpdateRTFOverlay();

            sldSettingsTextTargetScrollPos.IsEnabled = true;
        }
        private void btnSettingsDefaultTextTargetScrollPos_Click(object sender, RoutedEventArgs e)
        {
            AppConfig.ResetDefaultRTFScrollToPosFactor();
            ApplyAppConfig_RTFTargetScrollPos();

            ScrollRTFToKeyFrameTarget();

            UpdateRTFOverlay();
        }
        private void btnSettingsDefaultMinFontSize_Click(object sender, RoutedEventArgs e)
        {
            AppConfig.ResetDefaultFontSizeMin();
            ApplyAppConfig_FontSizeLimits();
        }
        /// <summary>
        /// MinFontHeight is the lower stop of reduceTextToFitWidth. Values from 1 to MaxFontHeight
        /// are accepted.
        /// </summary>
        private void txtSettingsMinFontSize_KeyUp(object sender, KeyEventArgs e)
        {
            double sVal;
            if (Double.TryParse(txtSettingsMinFontSize.Text, out sVal))
            {
                if ((sVal >= 1) && (sVal <= AppConfig.MaxFontHeight))
                {
                    AppConfig.MinFontHeight = sVal;
                    ApplyAppConfig_FontSizeLimits();

                    return;
                }
            }

            if (e.Key == Key.Enter)
            {
                MessageBox.Show("Valid Input Range: 1-" + AppConfig.MaxFontHeight.ToString("0"));

                // Get Current File Value
                txtSettingsMinFontSize.IsEnabled = false;
                txtSettingsMinFontSize.Text = AppConfig.MinFontHeight.ToString("0.0");
                txtSettingsMinFontSize.IsEnabled = true;
            }
        }
        /// <summary>
        /// MaxFontHeight caps enlargeTextToFitWidth and is also the upper bound for each width and
        /// minimum-size input.
        /// </summary>
        private void btnSettingsDefaultMaxFontSize_Click(object sender, RoutedEventArgs e)
        {
            AppConfig.ResetDefaultFontSizeMax();

            ApplyAppConfig_FontSizeLimits();
        }
    }
}
