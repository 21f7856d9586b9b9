/*
 * Drives the rich text editor in the edit window: the font, size and color controls push their
 * values onto the box's current selection, or onto the box itself while the document has no
 * blocks, and each selection change reads the selection's formatting back into those controls.
 * Find-and-format and find-and-delete routines walk the document run by run, matching either the
 * selected text or a bracket pair taken from its outer characters. Fit-to-width steps the font
 * size of the whole text up or down with the editing commands until a wrapping test, based on
 * character rectangles, flips or a height limit from AppConfig is reached. Text and background
 * colors are mirrored into AppConfig, the song and the pop-out window when it is shown. Saving and
 * loading go through a TextRange over the shown document, in RTF or plain text chosen by file
 * extension, and then update the song's file name and the save flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BackingTrackWorkstation
{
	public partial class dorrivioWinEditMain : Window
	{
        /// <summary>
        /// Applies the chosen font item's family, weight and stretch. An index below zero returns
        /// at once. With no blocks in the document the values also become the box's own defaults.
        /// In every other case they go to the current selection only, and focus goes back to the
        /// text box.
        /// </summary>
        private void CmbRtfFont_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbRtfFont.SelectedIndex < 0) return;
            ComboBoxItem selection = (ComboBoxItem)cmbRtfFont.SelectedItem;

            if (rtfBox1.Document.Blocks.Count < 1)
            {
                rtfBox1.FontFamily = selection.FontFamily;
                rtfBox1.FontWeight = selection.FontWeight;
                rtfBox1.FontStretch = selection.FontStretch;
            }
            rtfBox1.Selection.ApplyPropertyValue(FontFamilyProperty, selection.FontFamily);
            rtfBox1.Selection.ApplyPropertyValue(FontWeightProperty, selection.FontWeight);
            rtfBox1.Selection.ApplyPropertyValue(FontStretchProperty, selection.FontStretch);
            rtfBox1.Focus();
        }
        /// <summary>
        /// Takes the size from the selected item when there is one, and otherwise from the typed
        /// text. Text that does not parse as a number, such as "12pt", returns without any change.
        /// For example, an item showing "14" gives 14.0, which is applied to the selection, or to
        /// the box itself when the document is empty.
        /// </summary>
        private void CmbRtfFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            double size = rtfBox1.FontSize;
            string strSize = cmbRtfFontSize.Text;
            if (cmbRtfFontSize.SelectedIndex > -1)
            {
                strSize = cmbRtfFontSize.SelectedItem.ToString();
            }
            try
            {
                size = double.Parse(strSize);
            }
            catch (FormatException) { return; }

            if (rtfBox1.Document.Blocks.Count < 1)
            {
                rtfBox1.FontSize = size;
            }
            else
            {
                rtfBox1.Selection.ApplyPropertyValue(FontSizeProperty, size);
            }
            rtfBox1.Focus();
        }
        /// <summary>
        /// Tab, Enter and Return only hand focus back to the text box. Every other key re-reads the
        /// typed text, so the size follows the typing as it happens.
        /// </summary>
        private void CmbRtfFontSize_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == System.Windows.Input.Key.Tab) || (e.Key == System.Windows.Input.Key.Enter) || (e.Key == System.Windows.Input.Key.Return))
            {
                rtfBox1.Focus();
                return;
            }
            cmbRTFFontSizeUpdate();
        }
        /// <summary>
        /// Follows the same path as the selection-changed handler but reads only the typed text and
        /// leaves focus in the combo. Typing "12" first applies size 1 after the "1" and then size
        /// 12 after the "2".
        /// </summary>
        private void cmbRTFFontSizeUpdate()
        {
            double size = rtfBox1.FontSize;
            string strSize = cmbRtfFontSize.Text;
            try
            {
                size = double.Parse(strSize);
            }
            catch (FormatException) { return; }

            if (rtfBox1.Document.Blocks.Count < 1)
            {
                rtfBox1.FontSize = size;
            }
            else
            {
                rtfBox1.Selection.ApplyPropertyValue(FontSizeProperty, size);
            }
        }
        /// <summary>
        /// Sets a zero margin on each top-level block, which removes the spacing between
        /// paragraphs. Blocks nested inside other blocks are not reached by this loop.
        /// </summary>
        private void btnRtfNoSpaceAfter_Click(object sender, RoutedEventArgs e)
        {
            foreach (Block block in rtfBox1.Document.Blocks)
            {
                block.Margin = new Thickness(0);
            }
        }
        private void btnRTFFitTextToWidth_Click(object sender, RoutedEventArgs e)
        {
            fitTextToWidth();
        }
        private void RtfBox1_SelectionChanged(object sender, RoutedEventArgs e)
        {
            updateRtfToolbar();
        }
        /// <summary>
        /// Reads the selection's formatting into the toolbar. When a selection mixes values,
        /// GetPropertyValue returns DependencyProperty.UnsetValue, so the casts below throw and the
        /// catch blocks blank the matching control.
        /// </summary>
        private void updateRtfToolbar()
        {
            if (rtfBox1.Selection != null)
            {
                string sSel = "";
                try
                {
                    FontFamily fontFamily = (FontFamily)rtfBox1.Selection.GetPropertyValue(FontFamilyProperty);
                    FontWeight fontWeight = (FontWeight)rtfBox1.Selection.GetPropertyValue(FontWeightProperty);
                    FontStretch fontStretch = (FontStretch)rtfBox1.Selection.GetPropertyValue(FontStretchProperty);
                    // Builds the displayed font name from the family and adds the weight and
                    // stretch only when they are unusual. For example, Arial at SemiBold with
                    // normal stretch gives "Arial SemiBold", while Arial Bold gives just "Arial".
                    sSel = fontFamily.Source;
                    if (fontWeight != FontWeights.Normal && fontWeight != FontWeights.Bold)
                    {
                        sSel += " " + fontWeight.ToString();
                    }
                    if (fontStretch != FontStretches.Normal)
                    {
                        sSel += " " + fontStretch.ToString();
                    }
                    // The combo is only updated when the name differs, so moving the caret within
                    // the same font does not reselect the item on every selection change.
                    if (cmbRtfFont.Text != sSel)
                    {
                        cmbRtfFont.Text = sSel;
                        setCmbRtfFontSelection(fontFamily, fontWeight, fontStretch);
                    }
                }
                catch
                {
                    // The casts fail before sSel is assigned, so a mixed font selection leaves the
                    // combo text empty.
                    if (cmbRtfFont.Text != sSel)
                    {
                        cmbRtfFont.Text = sSel;
                    }
                }
                string size = "";
                try
                {
                    // The size text is compared with each item's ToString, so 12.0 gives "12" and
                    // matches an item "12". A size that no item shows, such as 13.5, is written
                    // into the combo as typed text with no item selected.
                    double dSize = (double)rtfBox1.Selection.GetPropertyValue(FontSizeProperty);
                    size = dSize.ToString();

                    bool isFound = false;
                    for (int i = 0; i < cmbRtfFontSize.Items.Count; i++)
                    {
                        if (cmbRtfFontSize.Items[i].ToString() == size)
                        {
                            // When several items match, the loop keeps going and the last matching
                            // index stays selected.
                            cmbRtfFontSize.IsEnabled = false;
                            cmbRtfFontSize.SelectedIndex = i;
                            cmbRtfFontSize.IsEnabled = true;
                            isFound = true;
                        }
                    }
                    if (isFound == false)
                    {
                        cmbRtfFontSize.IsEnabled = false;
                        cmbRtfFontSize.Text = size;
                        cmbRtfFontSize.SelectedIndex = -1;
                        cmbRtfFontSize.IsEnabled = true;
                    }
                }
                catch
                {
                    cmbRtfFontSize.IsEnabled = false;
                    cmbRtfFontSize.Text = size;
                    cmbRtfFontSize.SelectedIndex = -1;
                    cmbRtfFontSize.IsEnabled = true;
                }
                try
                {
                    // A mixed text color fails the cast, and the color button keeps its previous
                    // brush.
                    Brush textBrush = (Brush)rtfBox1.Selection.GetPropertyValue(ForegroundProperty);
                    btnTextColor.Background = textBrush;
                }
                catch
                {
                }
                // Cut and copy are enabled on every selection change, including an empty caret
                // selection.
                btnRtfCut.IsEnabled = true;
                btnRtfCopy.IsEnabled = true;
                rtfBox1.Focus();
            }
        }
        /// <summary>
        /// Selects the font item whose family, weight and stretch all compare equal to the
        /// selection's. When no item matches, the current selection is left as it is. When several
        /// match, the last one wins.
        /// </summary>
        void setCmbRtfFontSelection(FontFamily selFontFamily, FontWeight selFontWeight, FontStretch selFontStretch)
        {
            for (int i = 0; i < cmbRtfFont.Items.Count; i++)
            {
                ComboBoxItem item = (ComboBoxItem)cmbRtfFont.Items[i];
                if ((item.FontFamily == selFontFamily) && 
                    (item.FontWeight == selFontWeight) && 
                    (item.FontStretch == selFontStretch))
                {
                    cmbRtfFont.IsEnabled = false;
                    cmbRtfFont.SelectedIndex = i;
                    cmbRtfFont.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// Copies the selection's formatting to other occurrences of the selected text. Each text
        /// run is searched separately with IndexOf, so an occurrence that crosses a formatting
        /// boundary between runs is not found. The text color comes from the color button, which
        /// holds the last chosen text color, and not from the selection.
        /// </summary>
        void copyPropertiesToSameText()
        {
            string findText = rtfBox1.Selection.Text;
            Brush textBrush = btnTextColor.Background as SolidColorBrush;
            object selFontFamily = rtfBox1.Selection.GetPropertyValue(FontFamilyProperty);
            object selFontWeight = rtfBox1.Selection.GetPropertyValue(FontWeightProperty);
            object selFontStretch = rtfBox1.Selection.GetPropertyValue(FontStretchProperty);
            object selFontStyle = rtfBox1.Selection.GetPropertyValue(FontStyleProperty);
            TextDecorationCollection selTextDecorations = rtfBox1.Selection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
            object selFontSize = rtfBox1.Selection.GetPropertyValue(FontSizeProperty);
            TextPointer pointer = rtfBox1.Document.ContentStart;
            while (pointer != null)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    int offset = pointer.GetTextInRun(LogicalDirection.Forward).IndexOf(findText);
                    if (offset >= 0)
                    {
                        // The pointer moves to the match start so that the range covers exactly
                        // the matched characters. The walk then continues from there to the next
                        // context position.
                        pointer = pointer.GetPositionAtOffset(offset);
                        TextPointer end = pointer.GetPositionAtOffset(findText.Length);
                        TextRange textrange = new TextRange(pointer, end);

                        textrange.ApplyPropertyValue(ForegroundProperty, textBrush);
                        // Family, weight, stretch, style and size go through the pop-out's helper.
                        // Foreground and decorations are applied directly to the range.
                        dorrivioWinEditRTFPopOut.applySelectionProperty(textrange, FontFamilyProperty, selFontFamily);
                        dorrivioWinEditRTFPopOut.applySelectionProperty(textrange, FontWeightProperty, selFontWeight);
                        dorrivioWinEditRTFPopOut.applySelectionProperty(textrange, FontStretchProperty, selFontStretch);
                        dorrivioWinEditRTFPopOut.applySelectionProperty(textrange, FontStyleProperty, selFontStyle);
                        textrange.ApplyPropertyValue(Inline.TextDecorationsProperty, selTextDecorations);
                        dorrivioWinEditRTFPopOut.applySelectionProperty(textrange, FontSizeProperty, selFontSize);
                    }
                }
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }
        }
        /// <summary>
        /// Removes occurrences of the selected text, searching each run on its own as the
        /// formatting copy does. After a deletion the walk resumes from the deletion point.
        /// </summary>
        void deleteSameText()
        {
            string findText = rtfBox1.Selection.Text;
            TextPointer pointer = rtfBox1.Document.ContentStart;

            while (pointer != null)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    int offset = pointer.GetTextInRun(LogicalDirection.Forward).IndexOf(findText);
                    if (offset >= 0)
                    {
                        pointer = pointer.GetPositionAtOffset(offset);
                        pointer.DeleteTextInRun(findText.Length);
                    }
                }
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }
        }
        /// <summary>
        /// Formats every bracketed span that sits inside one run like the selection. The brackets
        /// are the first and last non-space characters of the selection. For example, selecting
        /// "[chorus]" gives "[" and "]", so in the run "play [intro] now" the text "[intro]" gets
        /// the formatting. A selection shorter than two characters returns at once.
        /// </summary>
        void copySettingsToBracketedText()
        {
            string findText = rtfBox1.Selection.Text;
            if (findText.Length  < 2) return;
            
            Brush textBrush = btnTextColor.Background as SolidColorBrush;
            object selFontFamily = rtfBox1.Selection.GetPropertyValue(FontFamilyProperty);
            object selFontWeight = rtfBox1.Selection.GetPropertyValue(FontWeightProperty);
            object selFontStretch = rtfBox1.Selection.GetPropertyValue(FontStretchProperty);
            object selFontStyle = rtfBox1.Selection.GetPropertyValue(FontStyleProperty);
            TextDecorationCollection selTextDecorations = rtfBox1.Selection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
            object selFontSize = rtfBox1.Selection.GetPropertyValue(FontSizeProperty);
            TextPointer pointer = rtfBox1.Document.ContentStart;

            string startBracket = getStartBracket(findText);
            string endBracket = getEndBracket(findText);

            while (pointer != null)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string textRun = pointer.GetTextInRun(LogicalDirection.Forward);
                    int startOffset = textRun.IndexOf(startBracket);
                    if (startOffset >= 0)
                    {
                        TextPointer startPoint = pointer.GetPositionAtOffset(startOffset);

                        
                        // The search for the closing bracket starts one character after the
                        // opening one. This lets a pair made of the same character, such as "*x*",
                        // still match.
                        int endOffset = textRun.IndexOf(endBracket, startOffset + 1);
                        if (endOffset >= 0)
                        {
                            // The +1 puts the end of the range after the closing bracket, so the
                            // brackets themselves are formatted as well.
                            TextPointer endPoint = pointer.GetPositionAtOffset(endOffset+1);
                            TextRange textrange = new TextRange(startPoint, endPoint);
                            textrange.ApplyPropertyValue(ForegroundProperty, textBrush);
                            dorrivioWinEditRTFPopOut.applySelectionProperty(textrange, FontFamilyProperty, selFontFamily);
                            dorrivioWinEditRTFPopOut.applySelectionProperty(textrange, FontWeightProperty, selFontWeight);
                            dorrivioWinEditRTFPopOut.applySelectionProperty(textrange, FontStretchProperty, selFontStretch);
                            dorrivioWinEditRTFPopOut.applySelectionProperty(textrange, FontStyleProperty, selFontStyle);
                            textrange.ApplyPropertyValue(Inline.TextDecorationsProperty, selTextDecorations);
                            dorrivioWinEditRTFPopOut.applySelectionProperty(textrange, FontSizeProperty, selFontSize);
                            // Jumping to the end of the span keeps the walk from searching the
                            // span it has just formatted.
                            pointer = endPoint;
                        }

                      
                    }
                }
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }
        }
        /// <summary>
        /// Deletes bracketed spans in the same way, with the brackets taken from the selection's
        /// outer non-space characters and at least two characters required.
        /// </summary>
        void deleteBracketedText()
        {
            string findText = rtfBox1.Selection.Text;

            if (findText.Length < 2) return;
            TextPointer pointer = rtfBox1.Document.ContentStart;
            string startBracket = getStartBracket(findText);
            string endBracket = getEndBracket(findText);
            while (pointer != null)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string textRun = pointer.GetTextInRun(LogicalDirection.Forward);
                    int startOffset = textRun.IndexOf(startBracket);
                    if (startOffset >= 0)
                    {
                        TextPointer startPoint = pointer.GetPositionAtOffset(startOffset);


                        int endOffset = textRun.IndexOf(endBracket, startOffset + 1);
                        if (endOffset >= 0)
                        {
                            // Deletes from the opening bracket through the closing one, inclusive.
                            // In "a [x] b", start 2 and end 4 give 4 - 2 + 1 = 3 characters, which
                            // removes "[x]".
                            startPoint.DeleteTextInRun(endOffset - startOffset + 1);
                        }


                    }
                }
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }
        }
        /// <summary>
        /// Returns the first character that is not a space, as a one-character string, or "" when
        /// the text is empty or all spaces. Only the space character is skipped, so a tab or line
        /// break can become the bracket.
        /// </summary>
        string getStartBracket(string textRun)
        {
            for (int i = 0;i<textRun.Length;i++)
            {
                if (textRun[i].ToString() != " ")
                {
                    return textRun[i].ToString();
                }
            }
            return "";
        }
        /// <summary>
        /// Mirror of getStartBracket that scans from the end. A selection ending in a paragraph
        /// break therefore yields a line-break character rather than the visible closing bracket.
        /// </summary>
        string getEndBracket(string textRun)
        {
            for (int i = textRun.Length-1; i >= 0; i--)
            {
                if (textRun[i].ToString() != " ")
                {
                    return textRun[i].ToString();
                }
            }
            return "";
        }
        /// <summary>
        /// Returns true at the first run whose foreground color equals the box's background color,
        /// alpha included. The zero-width range at the run's start reads the formatting in effect
        /// there. Both brushes are cast to SolidColorBrush, so another brush type throws.
        /// </summary>
        bool rtfTextColorMatchesBackground()
        {
            Color backgroundColor = ((SolidColorBrush)rtfBox1.Background).Color;
            TextPointer pointer = rtfBox1.Document.ContentStart;
            while (pointer != null)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    TextRange lookAtRange = new TextRange(pointer, pointer);
                    Brush textBrush = rtfBox1.Selection.GetPropertyValue(ForegroundProperty) as Brush;
                    if (((SolidColorBrush)lookAtRange.GetPropertyValue(ForegroundProperty)).Color == backgroundColor)
                    {

                        return true;
                    }
                }
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }
            return false;
        }
        /// <summary>
        /// Picks the direction from the current state: text that wraps now is shrunk, and text that
        /// fits is grown. A document with no blocks is left alone.
        /// </summary>
        private void fitTextToWidth()
        {
            if (rtfBox1.Document.Blocks.Count < 1) return;
            if (textIsWrapping(rtfBox1.Document))
            {
                reduceTextToFitWidth();
            }
            else
            {
                enlargeTextToFitWidth();
            }
        }
        /// <summary>
        /// Selects all the text and raises the size one command step at a time. It stops once any
        /// block wraps or the first character of the first block reaches AppConfig.MaxFontHeight.
        /// One step back then undoes the last increase. For example, if wrapping starts at the
        /// fifth increase, the text ends four steps above its starting size.
        /// </summary>
        private void enlargeTextToFitWidth()
        {
            if (rtfBox1.Document.Blocks.Count < 1) return;
            rtfBox1.SelectAll();
            bool found = false;
            while (found == false)
            {
                EditingCommands.IncreaseFontSize.Execute(null, rtfBox1);
                if (textIsWrapping(rtfBox1.Document))
                {
                    found = true;
                }
                if (rtfBox1.Document.Blocks.ElementAt(0).ContentStart.GetCharacterRect(LogicalDirection.Forward).Height >= AppConfig.MaxFontHeight)
                {
                    found = true;
                }
            }
            EditingCommands.DecreaseFontSize.Execute(null, rtfBox1);
            // Collapses the selection to the start of the document so the text is no longer
            // highlighted.
            rtfBox1.Selection.Select(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentStart);
        }
        /// <summary>
        /// Lowers the size until no block wraps or the first character's height is at or below
        /// AppConfig.MinFontHeight. No step back follows, because the last step is the first size
        /// that fits.
        /// </summary>
        private void reduceTextToFitWidth()
        {
            if (rtfBox1.Document.Blocks.Count < 1) return;
            rtfBox1.SelectAll();
            bool found = false;
            while (found == false)
            {
                EditingCommands.DecreaseFontSize.Execute(null, rtfBox1);
                if (!textIsWrapping(rtfBox1.Document))
                {
                    found = true;
                }
                if (rtfBox1.Document.Blocks.ElementAt(0).ContentStart.GetCharacterRect(LogicalDirection.Forward).Height <= AppConfig.MinFontHeight)
                {
                    found = true;
                }
            }
            rtfBox1.Selection.Select(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentStart);
        }
        /// <summary>
        /// Reports whether any block spans more than one visual line. A document with no blocks
        /// counts as not wrapping.
        /// </summary>
        private bool textIsWrapping(FlowDocument doc)
        {
            if (doc.Blocks.Count < 1) return false;
            for (int i = 0; i < doc.Blocks.Count; i++)
            {
                TextPointer tpStart = rtfBox1.Document.Blocks.ElementAt(i).ContentStart;
                TextPointer tpEnd = rtfBox1.Document.Blocks.ElementAt(i).ContentEnd;
                if (textIsWrapping(tpStart, tpEnd)) return true;
            }
            return false;
        }
        /// <summary>
        /// Compares the bottom of the first character with the top of the last one. On a single
        /// line the end's top lies well above the start's bottom, for example 4 - 20 = -16, which
        /// gives false. On a lower line the difference is at least about zero, for example 22 - 20
        /// = 2, and the -2 allows a slight overlap. A multi-line range without a line break is
        /// wrapping. A range with one is split at the break, and each piece is tested again.
        /// </summary>
        private bool textIsWrapping(TextPointer tpStart, TextPointer tpEnd)
        {
            double start_bottom = tpStart.GetCharacterRect(LogicalDirection.Forward).Bottom;
            double end_top = tpEnd.GetCharacterRect(LogicalDirection.Backward).Top;
            if (end_top - start_bottom > -2)
            {
                int newlineIndex = new TextRange(tpStart, tpEnd).Text.IndexOf("\n");

                if (newlineIndex >= 0)
                {
                    // The index counts characters, not positions, so the newline is found by caret
                    // stops; the stop before it ends the first piece.
                    TextPointer newTpEnd;
                    TextPointer tpAfterNewline = dorrivioWinEditRTFPopOut.getPositionPastNewline(tpStart, out newTpEnd);
                    if (textIsWrapping(tpStart, newTpEnd))
                    {
                        return true;
                    }
                    else
                    {
                        // Goes on from just past the newline, the start of the next line, to check
                        // the rest of the range.
                        tpStart = tpAfterNewline;

                        if (textIsWrapping(tpStart, tpEnd))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else { return true; }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Opens the color picker seeded with the button's current color. A cancelled dialog
        /// returns without any change.
        /// </summary>
        private void btnTextColor_Click(object sender, RoutedEventArgs e)
        {
            Color selcolor = ((SolidColorBrush)btnTextColor.Background).Color;
            dorrivioColorPicker1 = new dorrivioColorPicker(selcolor);
            dorrivioColorPicker1.ShowDialog();
            if (dorrivioColorPicker1.DialogResult != true) return;
            Color color1 = dorrivioColorPicker1.Color1;
            SetRTFTextColor(color1);
        }
        /// <summary>
        /// Shows the color on the button and applies it to the selection, or to the box itself
        /// while the document is empty. It then stores R, G and B in AppConfig. Alpha is not
        /// stored.
        /// </summary>
        public void SetRTFTextColor(Color color1)
        {
            SolidColorBrush solidBrush = new SolidColorBrush(color1);
            btnTextColor.Background = solidBrush;
            if (rtfBox1 != null)
            {
                if (rtfBox1.Document.Blocks.Count < 1)
                {
                    rtfBox1.Foreground = solidBrush;
                }
                else
                {
                    rtfBox1.Selection.ApplyPropertyValue(ForegroundProperty, solidBrush);
                }
                rtfBox1.Focus();
            }
            AppConfig.RTFTextColorR = color1.R;
            AppConfig.RTFTextColorG = color1.G;
            AppConfig.RTFTextColorB = color1.B;
        }
        private void btnBackgroundColor_Click(object sender, RoutedEventArgs e)
        {
            Color selcolor = ((SolidColorBrush)btnBackgroundColor.Background).Color;
            dorrivioColorPicker1 = new dorrivioColorPicker(selcolor);
            dorrivioColorPicker1.ShowDialog();
            if (dorrivioColorPicker1.DialogResult != true) return;
            Color color1 = dorrivioColorPicker1.Color1;
            SetRTFBackgroundColor(color1);
        }

        /// <summary>
        /// Applies the color to the button, the box and the pop-out while it is shown, and also to
        /// the song and to AppConfig's R, G and B. The box gets its own brush instance, separate
        /// from the button's.
        /// </summary>
        public void SetRTFBackgroundColor(Color color1)
        {
            SolidColorBrush solidBrush = new SolidColorBrush(color1);
            btnBackgroundColor.Background = solidBrush;
            if (rtfBox1 != null)
            {
                rtfBox1.Background = new SolidColorBrush(color1);
            }
            if (AppConfig.IsRTFPopOutWindowShownEM == true)
            {
                dorrivioWinEditRTFPopOut1.SetRTFBackgroundColor(color1);
            }
            dorrivioSong1.TextBackgroundColor = color1;
            AppConfig.RTFBackgroundR = color1.R;
            AppConfig.RTFBackgroundG = color1.G;
            AppConfig.RTFBackgroundB = color1.B;
        }
        /// <summary>
        /// Builds the time line's stroke from AppConfig's alpha and color components.
        /// RTFTimeScaleLine must already exist, which is why initRtfBox calls this only after
        /// creating it.
        /// </summary>
        public void SetRTFTimeScaleLineProperties()
        {
            SolidColorBrush solidBrush = new SolidColorBrush(
            Color.FromArgb(AppConfig.RTFTimeScaleLineA,
                            AppConfig.RTFTimeScaleLineR,
                            AppConfig.RTFTimeScaleLineG,
                            AppConfig.RTFTimeScaleLineB));
            RTFTimeScaleLine.Stroke = solidBrush;
            RTFTimeScaleLine.StrokeThickness = AppConfig.RTFTimeScaleLineWidth;
            RTFTimeScaleLine.HorizontalAlignment = HorizontalAlignment.Center;
        }
        /// <summary>
        /// Styles both current-line markers with one shared brush and width from AppConfig. Both
        /// lines must exist before this runs.
        /// </summary>
        public void SetRTFCurrentTextLineProperties()
        {
            SolidColorBrush solidBrush = new SolidColorBrush(
              Color.FromArgb(AppConfig.RTFCurrentTextLineA,
                              AppConfig.RTFCurrentTextLineR,
                              AppConfig.RTFCurrentTextLineG,
                              AppConfig.RTFCurrentTextLineB));
            RTFCurrentLineTop.Stroke = solidBrush;
            RTFCurrentLineTop.StrokeThickness = AppConfig.RTFCurrentTextLineWidth;
            RTFCurrentLineTop.HorizontalAlignment = HorizontalAlignment.Center;
            RTFCurrentLineBottom.Stroke = solidBrush;
            RTFCurrentLineBottom.StrokeThickness = AppConfig.RTFCurrentTextLineWidth;
            RTFCurrentLineBottom.HorizontalAlignment = HorizontalAlignment.Center;
        }
        private void txtTextName_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        /// <summary>
        /// Commits the typed name when focus leaves and the name differs from the song's title. The
        /// check is skipped while the box is disabled, which is the state setTextFile leaves it in
        /// during its own update.
        /// </summary>
        private void txtTextName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTextName.IsEnabled == false) { return; }
            if (txtTextName.Text != dorrivioSong1.TextFileTitle)
            {
                SetTextFileTitle(txtTextName.Text);
            }
        }
        /// <summary>
        /// Enter commits the name in the same way as losing focus does.
        /// </summary>
        private void txtTextName_KeyUp(object sender, KeyEventArgs e)
        {
            if (txtTextName.IsEnabled == false) { return; }
            if (e.Key == Key.Enter)
            {
                if (txtTextName.Text != dorrivioSong1.TextFileTitle)
                {
                    SetTextFileTitle(txtTextName.Text);
                }
            }
        }
        /// <summary>
        /// Takes the undo snapshot before the title changes, so that undo restores the old name.
        /// The title change marks both the text and the song as needing a save.
        /// </summary>
        private void SetTextFileTitle(string sTextFileTitle)
        {
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.TextFileTitle;
            mnuUndo.Header = "Undo Text File Name Change";
            mnuUndo.IsEnabled = true;
            dorrivioSong1.TextFileTitle = sTextFileTitle;
            txtTextName.Text = sTextFileTitle;
            if (AppConfig.IsRTFPopOutWindowShownEM == true)
            {
                dorrivioWinEditRTFPopOut1.txtTextName.Text = dorrivioSong1.TextFileTitle;
            }
            RTFSaveNeeded(true);
            SongSaveNeeded(true);
        }
        /// <summary>
        /// Colors the title with the alert color while there are unsaved text changes and black
        /// once saved, in both this window and the pop-out when it is shown.
        /// </summary>
        private void RTFSaveNeeded(bool bSaveNeeded)
        {
            isRTFSaveNeeded = bSaveNeeded;
            SolidColorBrush solidBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            if (isRTFSaveNeeded == true)
            {
                solidBrush = new SolidColorBrush(
                Color.FromRgb(AppConfig.TextColorAlertR,
                                AppConfig.TextColorAlertG,
                                AppConfig.TextColorAlertB));
            }
            txtTextName.Foreground = solidBrush;
            if (AppConfig.IsRTFPopOutWindowShownEM == true)
            {
                dorrivioWinEditRTFPopOut1.txtTextName.Foreground = solidBrush;
            }
        }
        /// <summary>
        /// Does nothing until playback is ready, and otherwise scrolls the text to the key frame
        /// for the current playback position.
        /// </summary>
        private void ScrollRTFToKeyFrameTarget()
        {
            if(playbackReady == false) { return; }
            TimeSpan curSpan = GetCurrentPlaybackPosition();
            ScrollRTFToKeyFrameTarget(curSpan);
        }

        /// <summary>
        /// Saves over the current text file when it exists; otherwise it asks for a name.
        /// </summary>
        private bool SaveRTF()
        {
            if (File.Exists(dorrivioSong1.TextFilename))
            {
                return saveRTF(dorrivioSong1.TextFilename);
            }
            return saveRTF_Dlg();
        }
        /// <summary>
        /// Offers a combined filter plus separate RTF and text filters. For an existing file the
        /// dialog opens in its folder with its name. Otherwise it tries the text files folder, then
        /// the user folder, then the application folder, and uses the song's text title as the
        /// name.
        /// </summary>
        private bool saveRTF_Dlg()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // Modify save file dialog box filter
            string strFilter;
            strFilter = "Text Files (*.rtf; *.txt)|*.rtf;*.txt";
            strFilter = strFilter + "|Rich Text Files (*.rtf)|*.rtf";
            strFilter = strFilter + "|Text files (*.txt)|*.txt";
            dlg.Filter = strFilter;

            bool? bResult;
            try
            {
                if (File.Exists(dorrivioSong1.TextFilename))
                {
                    dlg.InitialDirectory = new FileInfo(dorrivioSong1.TextFilename).Directory.FullName;
                    string sStrippedFN;
                    sStrippedFN = System.IO.Path.GetFileName(dorrivioSong1.TextFilename);
                    dlg.FileName = sStrippedFN;
                }
                else
                {
                    if(Directory.Exists(AppConfig.BTWTextFilesFolder))
                    {
                        dlg.InitialDirectory = AppConfig.BTWTextFilesFolder;
                    }
                    else if(Directory.Exists(AppConfig.BTWUserFolder))
                    {
                        dlg.InitialDirectory = AppConfig.BTWUserFolder;
                    }
                    else
                    {
                        dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    dlg.FileName = dorrivioSong1.TextFileTitle;
                }
            }
            catch (Exception e)
            {
                // A failure while choosing the starting folder is reported, but the dialog still
                // opens with its defaults. Cancelling it returns false.
                MessageBox.Show("Error: " + e.Message, "File Directory Error...");
            }
            bResult = dlg.ShowDialog();
            if (bResult == true)
            {
                // Save file
                return saveRTF(dlg.FileName);
            }
            return false;
        }

        /// <summary>
        /// Writes the text being shown (the pop-out's while it is open) as RTF for ".rtf" and as
        /// plain text for ".txt", mirroring the load side, then records the file in the song.
        /// </summary>
        private bool saveRTF(string sTextFile)
        {
            try
            {
                RichTextBox vRTFBox = AppConfig.IsRTFPopOutWindowShownEM ? dorrivioWinEditRTFPopOut1.rtfBox1 : rtfBox1;
                TextRange textrange = new TextRange(vRTFBox.Document.ContentStart, vRTFBox.Document.ContentEnd);
                // FileMode.Create truncates an existing file before writing.
                using (FileStream fileStream = new FileStream(sTextFile, FileMode.Create))
                {
                    // Only ".txt", compared case-insensitively, is written as plain text. Any
                    // other extension, such as ".doc", is written as RTF.
                    if (new FileInfo(sTextFile).Extension.ToLower() == ".txt")
                    {
                        textrange.Save(fileStream, DataFormats.Text);
                    }
                    else
                    {
                        textrange.Save(fileStream, DataFormats.Rtf);
                    }
                }
                // The song's file name and the saved state are updated only after the write
                // succeeds. On failure the unsaved flag stays as it was.
                setTextFile(sTextFile);
                RTFSaveNeeded(false);
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Could Not Save Text File." + " Error: " + e.Message, "Text File Save Error...");
            }
            return false;
        }

        /// <summary>
        /// Loads a text file into the text being shown, then re-aligns the key frames to it.
        /// </summary>
        private bool importRTF(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    MessageBox.Show("Text File: " + filename, "Text File Does Not Exist...");
                    return false;
                }

                RichTextBox vRTFBox = AppConfig.IsRTFPopOutWindowShownEM ? dorrivioWinEditRTFPopOut1.rtfBox1 : rtfBox1;
                // isRTFUpdating is raised while the box is cleared and refilled, and it is lowered
                // on both the success path and the error path.
                isRTFUpdating = true;
                vRTFBox.Document.Blocks.Clear();
                TextRange textrange = new TextRange(vRTFBox.Document.ContentStart, vRTFBox.Document.ContentEnd);
                using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    FileInfo info = new FileInfo(filename);
                    if (info.Extension.ToLower() == ".rtf")
                    {
                        textrange.Load(fileStream, DataFormats.Rtf);
                    }
                    // An extension other than ".rtf" or ".txt" loads nothing, and the empty
                    // document is still recorded as the song's file.
                    if (info.Extension.ToLower() == ".txt")
                    {
                        textrange.Load(fileStream, DataFormats.Text);
                    }
                }
                isRTFUpdating = false;

                setTextFile(filename);
                RTFTextChanged();
                return true;
            }
            catch (Exception e)
            {
                isRTFUpdating = false;
                MessageBox.Show("Could Not Import Text File." + " Error: " + e.Message, "Text File Read Error...");
            }
            return false;
        }

        /// <summary>
        /// The pop-out has loaded a text file: the song takes its name, and the song, not the
        /// text, now needs saving.
        /// </summary>
        private void TextFileLoadedInPopout(string sTextFile)
        {
            setTextFile(sTextFile);
            RTFSaveNeeded(false);
            SongSaveNeeded(true);
            updateFilePaths();
        }

        // Records a text file as the song's, and shows its name here and in the pop-out.
        private void setTextFile(string sTextFile)
        {
            dorrivioSong1.TextFilename = sTextFile;
            // FileInfo.Name keeps the extension, so a full path ending in "intro.rtf" gives the
            // title "intro.rtf".
            dorrivioSong1.TextFileTitle = new FileInfo(sTextFile).Name;
            // The box is disabled around the write, so the name handlers, which return while it is
            // disabled, do not treat the new text as a user edit.
            txtTextName.IsEnabled = false;
            txtTextName.Text = dorrivioSong1.TextFileTitle;
            txtTextName.IsEnabled = true;
            dorrivioWinEditRTFPopOut1.txtTextName.Text = dorrivioSong1.TextFileTitle;
        }

        /// <summary>
        /// Puts the time line and current-line markers on the canvas laid over the text box.
        /// </summary>
        private void initRtfBox()
        {
            // First() needs at least one block in the document, and it throws when there is none.
            rtfBox1.Document.Blocks.First().Margin = new Thickness(0);

            // Clearing the canvas first means that calling this again replaces the markers instead
            // of stacking new lines on the old ones.
            cnvRTF.Children.Clear();
            RTFTimeScaleLine = new Line();
            SetRTFTimeScaleLineProperties();
            // Each marker starts hidden, and each is styled only after its Line exists.
            RTFTimeScaleLine.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(RTFTimeScaleLine);

            RTFCurrentLineTop = new Line();
            RTFCurrentLineBottom = new Line();
            SetRTFCurrentTextLineProperties();
            RTFCurrentLineTop.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(RTFCurrentLineTop);
            RTFCurrentLineBottom.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(RTFCurrentLineBottom);
        }
    }
}
