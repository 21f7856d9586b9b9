/*
 * Hosts a pop-out rich text editor for a song's text: it loads .rtf or .txt files into rtfBox1,
 * keeps the font, size and color toolbar in step with the current selection, and offers bulk
 * formatting such as copying the selection's formatting to matching or bracketed text, inverting
 * colors and fitting text to the box width. Writing files, renaming the title and reacting to
 * color or text changes are all handed to the owner through events, so the window itself only
 * reads files. The constructor needs the config and song first, builds the XAML controls, gives
 * three events empty handlers, fills the font combos, syncs the toolbar and creates three hidden
 * canvas lines. Several events are raised without a null check, so the owner has to attach
 * handlers before the actions that raise them. Fit-to-width steps the font size with WPF editing
 * commands and measures character rectangles through text pointers to detect wrapped lines.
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
    /// <summary>
    /// Interaction logic for dorrivioWinEditRTFPopOut.xaml
    /// </summary>
    public partial class dorrivioWinEditRTFPopOut : Window
    {
        /// <summary>
        /// Supplies the default folders for the file dialogs, the font height limits for
        /// fit-to-width, and the colors and width of the canvas lines.
        /// </summary>
        public dorrivioBTWAppConfig AppConfig;
        /// <summary>
        /// The song whose TextFilename and TextFileTitle seed the file dialogs, the title
        /// comparisons and the save messages.
        /// </summary>
        public dorrivioBTWSong dorrivioSong1;
        /// <summary>
        /// Replaced with a new picker, seeded with the button's current color, each time a color
        /// button is clicked.
        /// </summary>
        dorrivioColorPicker dorrivioColorPicker1;
        /// <summary>
        /// Set to true while loadRTF replaces the document, and set back to false once a load
        /// finishes without an exception.
        /// </summary>
        public bool isRTFUpdating = false;

        /// <summary>
        /// Owner-facing notifications. Only WindowClosingEvent, SongSaveNeededEvent and
        /// RTFSaveNeededEvent get default handlers in the constructor.
        /// </summary>
        public event WindowClosingCallbackDelegate WindowClosingEvent;
        public event RTFTextChangedCallbackDelegate RTFTextChangedEvent;
        public event RTFSaveNeededCallbackDelegate RTFSaveNeededEvent;
        public event SongSaveNeededCallbackDelegate SongSaveNeededEvent;
        public event SetTextFileTitleCallbackDelegate SetTextFileTitleEvent;
        public event TextFileLoadedCallbackDelegate TextFileLoadedEvent;
        /// <summary>
        /// Its handler does the actual writing; the bool it returns becomes the result of SaveRTF
        /// and saveRTF_Dlg.
        /// </summary>
        public event SaveTextFileCallbackDelegate SaveTextFileEvent;
        public event SetTextColorCallbackDelegate SetTextColorEvent;
        public event SetRTFBackgroundColorCallbackDelegate SetRTFBackgroundColorEvent;
        public event rtfBox1_ScrollChangedDelegate rtfBox1_ScrollChangedEvent;
        public event HideRTFOverlayCallbackDelegate HideRTFOverlayEvent;
        /// <summary>
        /// These initial instances let the fields be non-null from construction; initRTFBoxLines
        /// replaces all three with fresh lines placed on cnvRTF.
        /// </summary>
        public Line RTFTimeScaleLine = new Line();
        public Line RTFCurrentLineTop = new Line();
        public Line RTFCurrentLineBottom = new Line();

        /// <summary>
        /// AppConfig must be assigned before initRTFBoxLines reads the line colors, and
        /// InitializeComponent must run before any toolbar or box control is touched.
        /// </summary>
        public dorrivioWinEditRTFPopOut(dorrivioBTWAppConfig dorrivioAppConfigEditMode1, dorrivioBTWSong dorrivioBTWSong1)
        {
            AppConfig = dorrivioAppConfigEditMode1;
            dorrivioSong1 = dorrivioBTWSong1;

            InitializeComponent();

            // With these no-op handlers attached, rtfBox1_TextChanged can raise the two
            // save-needed events with no null check.
            WindowClosingEvent += new WindowClosingCallbackDelegate(doNothing);
            SongSaveNeededEvent += new SongSaveNeededCallbackDelegate(doNothing);
            RTFSaveNeededEvent += new RTFSaveNeededCallbackDelegate(doNothing);
            // Needs rtfBox1 to exist, because the entry matching the box's own font becomes the
            // initial selection.
            initFontComboBox(cmbRtfFont, rtfBox1);
            initFontSizeComboBox(cmbRtfFontSize);
            // Syncs the combos and text color button to the empty selection; it also gives the box
            // focus.
            updateRtfToolbar();
            initRTFBoxLines();
        }


        // Handle WindowClosing
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Raised with no arguments; closing is never cancelled here.
            if (WindowClosingEvent != null)
            {
                WindowClosingEvent();
            }
        }

        /// <summary>
        /// No-op matching the zero-argument delegate shape, used for WindowClosingEvent.
        /// </summary>
        private void doNothing()
        {
        }

        /// <summary>
        /// No-op matching the bool-argument delegate shape, used for both save-needed events.
        /// </summary>
        private void doNothing(bool b)
        {
        }

        //------------- RTF Window Methods -----
        // The font lists are static, so the editor fills its own toolbar with them too.
        internal static void initFontComboBox(ComboBox cmbRtfFont, RichTextBox rtfBox1)
        {
            // p ends as the index of the entry whose family, weight and stretch match the box's
            // current font, or stays 0 if none does.
            int p = 0;
            // Sized to the typeface count, which is an upper bound, because several typefaces can
            // collapse into a single display name.
            string[] sFontFamily = new string[Fonts.SystemTypefaces.Count];
            int x = 0;
            foreach (var typeface in Fonts.SystemTypefaces)
            {
                // The display name is the family, plus the weight unless it is Normal or Bold,
                // plus the stretch unless it is Normal. For example, a SemiBold, Normal-stretch
                // face becomes "Family SemiBold", while Bold and Italic faces share the bare
                // family name.
                string tfFamily = typeface.FontFamily.Source;
                if ((typeface.Weight != FontWeights.Normal) && (typeface.Weight != FontWeights.Bold))
                {
                    tfFamily += " " + typeface.Weight.ToString();
                }
                if (typeface.Stretch != FontStretches.Normal)
                {
                    tfFamily += " " + typeface.Stretch.ToString();
                }

                bool bNew = true;
                // Linear search of the names added so far. Style is not part of the name, so later
                // italic or bold duplicates are dropped, and the item keeps the style of the first
                // typeface seen.
                for (int n = 0; n < x; n++)
                {
                    if (sFontFamily[n] == tfFamily)
                    {
                        bNew = false;
                    }
                }
                if (bNew == true)
                {
                    // x is the index the new item is about to take, so it is the right value to
                    // record in p.
                    if ((rtfBox1.FontFamily == typeface.FontFamily) && (rtfBox1.FontWeight == typeface.Weight) && (rtfBox1.FontStretch == typeface.Stretch))
                    {
                        p = x;
                    }
                    // sFontFamily and the combo items stay index-aligned; x counts both.
                    sFontFamily[x] = tfFamily;
                    ComboBoxItem cmbItem = new ComboBoxItem();
                    cmbItem.FontFamily = typeface.FontFamily;
                    cmbItem.FontWeight = typeface.Weight;
                    cmbItem.FontStretch = typeface.Stretch;
                    cmbItem.FontStyle = typeface.Style;
                    cmbItem.Content = tfFamily;
                    cmbRtfFont.Items.Add(cmbItem);
                    x++;
                }
            }
            cmbRtfFont.SelectedIndex = p;
        }
        internal static void initFontSizeComboBox(ComboBox cmbRtfFontSize)
        {
            // Items are strings, so updateRtfToolbar matches a selection's size by comparing them
            // with double.ToString output.
            cmbRtfFontSize.Items.Add("16");
            cmbRtfFontSize.Items.Add("18");
            cmbRtfFontSize.Items.Add("20");
            cmbRtfFontSize.Items.Add("22");
            cmbRtfFontSize.Items.Add("24");
            cmbRtfFontSize.Items.Add("26");
            cmbRtfFontSize.Items.Add("28");
            cmbRtfFontSize.Items.Add("36");
            cmbRtfFontSize.Items.Add("42");
            cmbRtfFontSize.Items.Add("48");
            cmbRtfFontSize.Items.Add("56");
            cmbRtfFontSize.Items.Add("64");
            cmbRtfFontSize.Items.Add("72");
            // Selects "20", the third entry.
            cmbRtfFontSize.SelectedIndex = 2;
        }
        private void mnuRTFImportText_Click(object sender, RoutedEventArgs e)
        {
            importRTF_Dlg();
            // Checked after the dialog even if it was cancelled, so it then inspects the existing
            // document.
            if (rtfTextColorMatchesBackground())
            {
                MessageBox.Show("Some text may not be visible because it is the same color as the background.");
            }
        }
        private void importRTF_Dlg()
        {
            // The starting folder is the current text file's folder if that file exists. Otherwise
            // it is the text files folder, then the user folder, then the application base
            // directory, whichever exists first.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Modify open file dialog box filter
            string strFilter;
            strFilter = "Text Files (*.rtf; *.txt)|*.rtf;*.txt";
            strFilter = strFilter + "|Rich Text Files (*.rtf)|*.rtf";
            strFilter = strFilter + "|Text files (*.txt)|*.txt";
            dlg.Filter = strFilter;

            bool? result;
            // A path that FileInfo rejects is reported, but the dialog still opens with whatever
            // settings were applied before the error.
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
            catch(Exception e)
            {
                MessageBox.Show("Error: " + e.Message, "File Directory Error...");
            }
            result = dlg.ShowDialog();
            // ShowDialog returns bool?, and only true means a file was chosen.
            if (result == true)
            {
                importRTF(dlg.FileName);
            }
        }
        private bool importRTF(string filename)
        {
            if (loadRTF(filename))
            {
                // Raised with the full path and no null check, so a handler has to be attached
                // before any import.
                TextFileLoadedEvent(filename);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true when the file existed and reading it threw nothing. Open, parse and format
        /// errors are shown in a message box and give false.
        /// </summary>
        private bool loadRTF(string filename)
        {
            try
            {
                if (File.Exists(filename))
                {
                    isRTFUpdating = true;
                    // The whole document is cleared first, so the load replaces the content
                    // instead of appending to it.
                    rtfBox1.Document.Blocks.Clear();
                    TextRange textrange = new TextRange(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentEnd);
                    // The file was checked to exist above, and is only read.
                    FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    FileInfo info = new FileInfo(filename);
                    // Extensions are compared in lower case. A file with neither extension loads
                    // nothing, leaving the cleared document, and still returns true.
                    if (info.Extension.ToLower() == ".rtf")
                    {
                        textrange.Load(fileStream, DataFormats.Rtf);
                    }
                    if (info.Extension.ToLower() == ".txt")
                    {
                        textrange.Load(fileStream, DataFormats.Text);
                    }
                    fileStream.Close();
                    isRTFUpdating = false;
                    // Raised once after the load, with no null check, so the owner can react to
                    // the new content.
                    RTFTextChangedEvent();
                    return true;
                }
                else
                {
                    MessageBox.Show("Text File: " + filename, "Text File Does Not Exist...");
                    return false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could Not Import Text File." +
                " Error: " + e.Message, "Text File Read Error...");
            }
            return false;
        }
        /// <summary>
        /// Returns the file name with its extension, or an empty string when the file does not
        /// exist.
        /// </summary>
        private string getTextTitle(string sFilename)
        {
            string sTitle = "";
            if (File.Exists(sFilename))
            {
                sTitle = new FileInfo(sFilename).Name;
            }
            return sTitle;
        }
        private void mnuRTFSaveText_Click(object sender, RoutedEventArgs e)
        {
            // A false result from a cancelled dialog or a failed save shows no message.
            if (SaveRTF())
            {
                MessageBox.Show(dorrivioSong1.TextFileTitle + " saved successfully.", "Text File Saved...");
            }
        }
        private void mnuRTFSaveTextAs_Click(object sender, RoutedEventArgs e)
        {
            if (saveRTF_Dlg())
            {
                MessageBox.Show(dorrivioSong1.TextFileTitle + " saved successfully.", "Text File Saved...");
            }
        }
        private bool SaveRTF()
        {
            // An existing file is saved in place through the owner's handler; otherwise the user
            // picks a path first.
            if (File.Exists(dorrivioSong1.TextFilename))
            {
                // Save file
                return SaveTextFileEvent(dorrivioSong1.TextFilename);
            }
            return saveRTF_Dlg();
        }
        /// <summary>
        /// Uses the same starting-folder rules as importRTF_Dlg. The chosen path goes to
        /// SaveTextFileEvent, whose bool becomes the result, and a cancelled dialog returns false.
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
                MessageBox.Show("Error: " + e.Message, "File Directory Error...");
            }
            bResult = dlg.ShowDialog();
            if (bResult == true)
            {
                // Save file
                return SaveTextFileEvent(dlg.FileName);
            }
            return false;
        }
        private void mnuRTFCopyPropertiesToSameText_Click(object sender, RoutedEventArgs e)
        {
            copyPropertiesToSameText();
        }
        /// <summary>
        /// Copies the selection's formatting onto other occurrences of the same text. Each text run
        /// is searched with a case-sensitive IndexOf, so an occurrence split across differently
        /// formatted runs is not matched.
        /// </summary>
        private void copyPropertiesToSameText()
        {
            string selText = rtfBox1.Selection.Text;
            // The color comes from the text color button rather than the selection;
            // updateRtfToolbar keeps that button in step with the selection's foreground.
            Brush brF = (btnTextColor.Background as SolidColorBrush);
            // A property that is mixed across the selection reads as
            // DependencyProperty.UnsetValue, and applySelectionProperty skips it.
            object fF = rtfBox1.Selection.GetPropertyValue(Inline.FontFamilyProperty);
            object fW = rtfBox1.Selection.GetPropertyValue(Inline.FontWeightProperty);
            object fS = rtfBox1.Selection.GetPropertyValue(Inline.FontStretchProperty);
            object fSt = rtfBox1.Selection.GetPropertyValue(Inline.FontStyleProperty);
            // Cast with as, so a mixed selection gives null here; the value is then applied
            // directly with no unset check.
            TextDecorationCollection textDec = rtfBox1.Selection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
            object fsize = rtfBox1.Selection.GetPropertyValue(Inline.FontSizeProperty);

            TextPointer navigator = rtfBox1.Document.ContentStart;
            while (navigator != null)
            {
                if (navigator.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    // word context found
                    int iIndex = navigator.GetTextInRun(LogicalDirection.Forward).IndexOf(selText);
                    if (iIndex >= 0)
                    {
                        // substring found
                        navigator = navigator.GetPositionAtOffset(iIndex);
                        TextPointer TpEnd = navigator.GetPositionAtOffset(selText.Length);
                        TextRange textRange = new TextRange(navigator, TpEnd);
                        textRange.ApplyPropertyValue(TextElement.ForegroundProperty, brF);
                        applySelectionProperty(textRange, TextElement.FontFamilyProperty, fF);
                        applySelectionProperty(textRange, TextElement.FontWeightProperty, fW);
                        applySelectionProperty(textRange, TextElement.FontStretchProperty, fS);
                        applySelectionProperty(textRange, TextElement.FontStyleProperty, fSt);
                        textRange.ApplyPropertyValue(Inline.TextDecorationsProperty, textDec);
                        applySelectionProperty(textRange, TextElement.FontSizeProperty, fsize);
                    }
                }
                // Moves on from the start of the match to the next context change.
                navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
            }
        }
        private void mnuRTFCopyPropertiesToBracketedText_Click(object sender, RoutedEventArgs e)
        {
            copySettingsToBracketedText();
        }
        /// <summary>
        /// Treats the selection's first and last non-space characters as brackets and formats every
        /// bracketed span. For example, selecting "[Chorus]" formats each "[...]" span found inside
        /// a single run.
        /// </summary>
        private void copySettingsToBracketedText()
        {
            string selText = rtfBox1.Selection.Text;

            // At least two characters are needed to supply an opening and a closing bracket.
            if(selText.Length < 2)
            {
                return;
            }

            Brush brF = (btnTextColor.Background as SolidColorBrush);
            object fF = rtfBox1.Selection.GetPropertyValue(Inline.FontFamilyProperty);
            object fW = rtfBox1.Selection.GetPropertyValue(Inline.FontWeightProperty);
            object fS = rtfBox1.Selection.GetPropertyValue(Inline.FontStretchProperty);
            object fSt = rtfBox1.Selection.GetPropertyValue(Inline.FontStyleProperty);
            TextDecorationCollection textDec = rtfBox1.Selection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
            object fsize = rtfBox1.Selection.GetPropertyValue(Inline.FontSizeProperty);

            TextPointer navigator = rtfBox1.Document.ContentStart;
            string sStartBracket = getStartBracket(selText);
            string sEndBracket = getEndBracket(selText);
            while (navigator != null)
            {
                if (navigator.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    // word context found
                    string sFullRun = navigator.GetTextInRun(LogicalDirection.Forward);
                    int iTextIndexStart = sFullRun.IndexOf(sStartBracket);
                    if (iTextIndexStart >= 0)
                    {
                        TextPointer TpStartBracket = navigator.GetPositionAtOffset(iTextIndexStart);
                        // The end bracket is searched for after the opening bracket.
                        int iTextIndexEnd = sFullRun.IndexOf(sEndBracket, iTextIndexStart + 1);
                        if (iTextIndexEnd >= 0)
                        {
                            // substring found
                            TextPointer TpEndBracket = navigator.GetPositionAtOffset(iTextIndexEnd + 1);
                            TextRange textRange = new TextRange(TpStartBracket, TpEndBracket);
                            textRange.ApplyPropertyValue(TextElement.ForegroundProperty, brF);
                            applySelectionProperty(textRange, TextElement.FontFamilyProperty, fF);
                            applySelectionProperty(textRange, TextElement.FontWeightProperty, fW);
                            applySelectionProperty(textRange, TextElement.FontStretchProperty, fS);
                            applySelectionProperty(textRange, TextElement.FontStyleProperty, fSt);
                            textRange.ApplyPropertyValue(Inline.TextDecorationsProperty, textDec);
                            applySelectionProperty(textRange, TextElement.FontSizeProperty, fsize);
                            // Continues the walk from just after the closing bracket, so the next
                            // pair is looked for beyond this one.
                            navigator = TpEndBracket;
                        }
                    }
                }
                navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
            }
        }
        /// <summary>
        /// Gives the range a formatting value read from the selection. A value that the selection
        /// mixes comes back as DependencyProperty.UnsetValue and is skipped, so the range keeps its
        /// own.
        /// </summary>
        internal static void applySelectionProperty(TextRange textRange, DependencyProperty property, object oValue)
        {
            if (oValue != DependencyProperty.UnsetValue)
            {
                textRange.ApplyPropertyValue(property, oValue);
            }
        }
        /// <summary>
        /// Returns the caret stop just past the first newline after tpStart, and in tpBeforeNewline
        /// the stop before it. Stops are walked because a character index in the text counts no
        /// element tags, while a pointer offset does.
        /// </summary>
        internal static TextPointer getPositionPastNewline(TextPointer tpStart, out TextPointer tpBeforeNewline)
        {
            tpBeforeNewline = tpStart;
            TextPointer tpPastNewline = tpStart;
            // Grows the range by one insertion position at a time until its text contains a
            // newline. Callers need a newline after tpStart; textIsWrapping calls this only after
            // finding one in the range.
            while (new TextRange(tpStart, tpPastNewline).Text.IndexOf("\n") < 0)
            {
                tpBeforeNewline = tpPastNewline;
                tpPastNewline = tpPastNewline.GetNextInsertionPosition(LogicalDirection.Forward);
            }
            return tpPastNewline;
        }
        private string getStartBracket(string textRun)
        {
            // Only the space character is skipped; tabs and other whitespace count as a bracket.
            // Empty or all-space input gives an empty string.
            for(int i = 0; i < textRun.Length; i++)
            {
                if(textRun[i].ToString() != " ")
                {
                    return textRun[i].ToString();
                }
            }
            return "";
        }
        private string getEndBracket(string textRun)
        {
            // Mirrors getStartBracket from the end of the string.
            for(int i = textRun.Length - 1; i >= 0; i--)
            {
                if(textRun[i].ToString() != " ")
                {
                    return textRun[i].ToString();
                }
            }
            return "";
        }
        /// <summary>
        /// Returns true as soon as any run's foreground at its start exactly equals the box
        /// background, comparing all four ARGB channels.
        /// </summary>
        private bool rtfTextColorMatchesBackground()
        {
            Color BackgroundColor = (rtfBox1.Background as SolidColorBrush).Color;

            TextPointer navigator = rtfBox1.Document.ContentStart;
            while (navigator != null)
            {
                if (navigator.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    // An empty range at the run start reports the formatting in effect at that
                    // point.
                    TextRange tr = new TextRange(navigator, navigator);
                    Brush brF = rtfBox1.Selection.GetPropertyValue(TextElement.ForegroundProperty) as Brush;
                    Color textColor = (tr.GetPropertyValue(TextElement.ForegroundProperty) as SolidColorBrush).Color;
                    if (textColor == BackgroundColor)
                    {
                        return true;
                    }
                }
                navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
            }
            return false;
        }
        private void txtTextName_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// A disabled title box ignores keys. Enter commits the title only when it differs from the
        /// song's current title.
        /// </summary>
        private void txtTextName_KeyUp(object sender, KeyEventArgs e)
        {
            if (!txtTextName.IsEnabled)
            {
                return;
            }
            if (e.Key == Key.Enter)
            {
                if (txtTextName.Text != dorrivioSong1.TextFileTitle)
                {
                    SetTextFileTitle(txtTextName.Text);
                }
            }
        }
        /// <summary>
        /// Leaving the box commits the same way as Enter, so an unchanged title raises nothing.
        /// </summary>
        private void txtTextName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtTextName.IsEnabled)
            {
                return;
            }
            if (txtTextName.Text != dorrivioSong1.TextFileTitle)
            {
                SetTextFileTitle(txtTextName.Text);
            }
        }
        /// <summary>
        /// Public so the owner can also push a title through; the renaming itself is done by the
        /// SetTextFileTitleEvent handler, which has no null check.
        /// </summary>
        public void SetTextFileTitle(string sTextFileTitle)
        {
            SetTextFileTitleEvent(sTextFileTitle);
        }
        /// <summary>
        /// After undoing, both buttons are resynced, since an undo can enable redo and use up the
        /// last undo.
        /// </summary>
        private void btnRtfUndo_Click(object sender, RoutedEventArgs e)
        {
            if ((rtfBox1 != null) && rtfBox1.CanUndo)
            {
                rtfBox1.Undo();
                btnRtfUndo.IsEnabled = rtfBox1.CanUndo;
                btnRtfRedo.IsEnabled = rtfBox1.CanRedo;
            }
        }
        /// <summary>
        /// Mirrors the undo handler.
        /// </summary>
        private void btnRtfRedo_Click(object sender, RoutedEventArgs e)
        {
            if ((rtfBox1 != null) && rtfBox1.CanRedo)
            {
                rtfBox1.Redo();
                btnRtfUndo.IsEnabled = rtfBox1.CanUndo;
                btnRtfRedo.IsEnabled = rtfBox1.CanRedo;
            }
        }
        private void CmbRtfFont_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index happens when the combo's selection is cleared, and there is nothing
            // to apply then.
            if (cmbRtfFont.SelectedIndex < 0)
            {
                return;
            }
            ComboBoxItem current = (ComboBoxItem)cmbRtfFont.SelectedItem;

            // With no blocks there is no text to format, so the box-level font is set for text
            // typed later. The selection gets the font either way.
            if (rtfBox1.Document.Blocks.Count < 1)
            {
                rtfBox1.FontFamily = current.FontFamily;
                rtfBox1.FontWeight = current.FontWeight;
                rtfBox1.FontStretch = current.FontStretch;
            }
            rtfBox1.Selection.ApplyPropertyValue(Inline.FontFamilyProperty, current.FontFamily);
            rtfBox1.Selection.ApplyPropertyValue(Inline.FontWeightProperty, current.FontWeight);
            rtfBox1.Selection.ApplyPropertyValue(Inline.FontStretchProperty, current.FontStretch);

            // Set focus on the rich text box after change
            rtfBox1.Focus();
        }
        /// <summary>
        /// Prefers the selected item's string and falls back to the typed text when nothing is
        /// selected.
        /// </summary>
        private void CmbRtfFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            double CmbSize;
            string strCmbSize = cmbRtfFontSize.Text;

            if (cmbRtfFontSize.SelectedIndex > -1)
            {
                strCmbSize = cmbRtfFontSize.SelectedItem.ToString();
            }
            try
            {
                // Parsed with the current culture. Only FormatException is caught, so non-numeric
                // text leaves the size unchanged.
                CmbSize = Double.Parse(strCmbSize);
            }
            catch (FormatException)
            {
                // Not a change or value not parsable
                return;
            }

            // An empty document takes the size at box level; otherwise the selection gets it.
            if (rtfBox1.Document.Blocks.Count < 1)
            {
                rtfBox1.FontSize = CmbSize;
            }
            else
            {
                rtfBox1.Selection.ApplyPropertyValue(Inline.FontSizeProperty, CmbSize);
            }
            rtfBox1.Focus();
        }
        // Note: Keyup event handler works better than a SelectionChanged,
        // TextChanged or LostFocus event
        private void CmbRtfFontSize_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter and Escape just return focus to the box. Every other key reparses the text, so
            // typing "24" applies 2 and then 24.
            if ((e.Key == Key.Enter) || (e.Key == Key.Enter) || (e.Key == Key.Escape))
            {
                rtfBox1.Focus();
                return;
            }
            cmbRTFFontSizeUpdate();
        }
        /// <summary>
        /// Same parse and apply as the selection handler, but reading only the typed text.
        /// </summary>
        private void cmbRTFFontSizeUpdate()
        {
            double CmbSize;
            string strCmbSize = cmbRtfFontSize.Text; ;

            try
            {
                CmbSize = Double.Parse(strCmbSize);
            }
            catch (FormatException)
            {
                // Not a change or value not parsable
                return;
            }
            if (rtfBox1.Document.Blocks.Count < 1)
            {
                rtfBox1.FontSize = CmbSize;
                return;
            }
            rtfBox1.Selection.ApplyPropertyValue(Inline.FontSizeProperty, CmbSize);
        }
        /// <summary>
        /// Invoke the Color Picker Dialog for setting screen background color
        /// </summary>
        private void btnBackgroundColor_Click(object sender, RoutedEventArgs e)
        {
            // The button's background doubles as the stored current background color that seeds
            // the picker.
            Color c = (btnBackgroundColor.Background as SolidColorBrush).Color;
            dorrivioColorPicker1 = new dorrivioColorPicker(c);
            dorrivioColorPicker1.ShowDialog();

            // A cancelled picker leaves the button, the box and the owner untouched.
            if (dorrivioColorPicker1.DialogResult != true)
            {
                return;
            }
            Brush selBrush = new SolidColorBrush(dorrivioColorPicker1.Color1);
            btnBackgroundColor.Background = selBrush;
            // Set RTF background
            if (rtfBox1 != null)
            {
                rtfBox1.Background = selBrush;
            }

            // Raised with no null check, so a handler has to be attached before the button is
            // used.
            SetRTFBackgroundColorEvent(dorrivioColorPicker1.Color1);
        }
        /// <summary>
        /// Lets the owner push a background color in; unlike the button path, it raises no event
        /// back.
        /// </summary>
        public void SetRTFBackgroundColor(Color color1)
        {
            Brush selBrush = new SolidColorBrush(color1);
            btnBackgroundColor.Background = selBrush;

            if (rtfBox1 != null)
            {
                rtfBox1.Background = selBrush;
            }
        }
        /// <summary>
        /// Invoke the Color Picker Dialog for setting text color
        /// </summary>
        private void btnTextColor_Click(object sender, RoutedEventArgs e)
        {
            // The text color button's background seeds the picker, the same way the background
            // button does.
            Color c = (btnTextColor.Background as SolidColorBrush).Color;
            dorrivioColorPicker1 = new dorrivioColorPicker(c);
            dorrivioColorPicker1.ShowDialog();

            if (dorrivioColorPicker1.DialogResult != true)
            {
                return;
            }
            Brush selBrush = new SolidColorBrush(dorrivioColorPicker1.Color1);

            btnTextColor.Background = selBrush;
            if (rtfBox1 != null)
            {
                // An empty document takes the color at box level; otherwise only the selection is
                // recolored.
                if (rtfBox1.Document.Blocks.Count < 1)
                {
                    rtfBox1.Foreground = selBrush;
                }
                else
                {
                    rtfBox1.Selection.ApplyPropertyValue(Inline.ForegroundProperty, selBrush);
                }
                rtfBox1.Focus();
            }

            // Raised with no null check, so a handler has to be attached before the button is
            // used.
            SetTextColorEvent(dorrivioColorPicker1.Color1);
        }

        private void btnRtfNoSpaceAfter_Click(object sender, RoutedEventArgs e)
        {
            // Zeroes the margins of top-level blocks only; blocks nested in lists or tables keep
            // theirs.
            foreach (var block in rtfBox1.Document.Blocks)
            {
                block.Margin = new Thickness(0);
            }
        }

        private void btnRTFFitTextToWidth_Click(object sender, RoutedEventArgs e)
        {
            fitTextToWidth();
        }

        /// <summary>
        /// Runs on every change the box reports, including formatting changes, and each one marks
        /// both the song and the text as needing a save.
        /// </summary>
        private void rtfBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnRtfUndo.IsEnabled = rtfBox1.CanUndo;
            btnRtfRedo.IsEnabled = rtfBox1.CanRedo;

            if (RTFTextChangedEvent != null)
            {
                RTFTextChangedEvent();
            }
            SongSaveNeededEvent(true);
            RTFSaveNeededEvent(true);
        }
        private void rtfBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            if (rtfBox1 == null)
            {
                return;
            }
            // Paste is offered only while the clipboard holds text, and it is rechecked on each
            // focus.
            btnRtfPaste.IsEnabled = Clipboard.ContainsText();
            if (HideRTFOverlayEvent != null)
            {
                HideRTFOverlayEvent();
            }
        }
        private void rtfBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Disabled on leaving the box; updateRtfToolbar turns Cut and Copy back on when the
            // selection changes.
            btnRtfPaste.IsEnabled = false;
            btnRtfCopy.IsEnabled = false;
            btnRtfCut.IsEnabled = false;
        }
        private void RtfBox1_SelectionChanged(object sender, RoutedEventArgs e)
        {
            updateRtfToolbar();
        }
        /// <summary>
        /// Syncs the toolbar to the selection. When a value is mixed across the selection,
        /// GetPropertyValue returns UnsetValue, the cast throws, and the catch blocks show blank or
        /// fallback text instead.
        /// </summary>
        public void updateRtfToolbar()
        {
            if (rtfBox1.Selection != null)
            {
                FontFamily selFontFamily;
                FontWeight selFontWeight;
                FontStretch selFontStretch;
                double selFontSize;
                string familyName = "";
                string strSelFontSize = "";

                try
                {
                    selFontFamily = (FontFamily)rtfBox1.Selection.GetPropertyValue(TextElement.FontFamilyProperty);
                    selFontWeight = (FontWeight)rtfBox1.Selection.GetPropertyValue(TextElement.FontWeightProperty);
                    selFontStretch = (FontStretch)rtfBox1.Selection.GetPropertyValue(TextElement.FontStretchProperty);
                    // Builds the same display name initFontComboBox produces, so the text can be
                    // compared with the combo entries.
                    familyName = selFontFamily.Source;
                    if ((selFontWeight != FontWeights.Normal) && (selFontWeight != FontWeights.Bold))
                    {
                        familyName += " " + selFontWeight.ToString();
                    }
                    if (selFontStretch != FontStretches.Normal)
                    {
                        familyName += " " + selFontStretch.ToString();
                    }
                    if (cmbRtfFont.Text != familyName)
                    {
                        cmbRtfFont.Text = familyName;
                        setCmbRtfFontSelection(selFontFamily, selFontWeight, selFontStretch);
                    }
                }
                catch
                {
                    // familyName stays empty unless the family, weight and stretch casts all
                    // succeeded, so a mixed selection blanks the font combo.
                    if (cmbRtfFont.Text != familyName)
                    {
                        cmbRtfFont.Text = familyName;
                    }
                }
                try
                {
                    selFontSize = (double)rtfBox1.Selection.GetPropertyValue(TextElement.FontSizeProperty);
                    strSelFontSize = selFontSize.ToString();
                    bool bFontSizeFound = false;
                    // For a size of 20 the string "20" matches the third item. A size such as 21.5
                    // matches nothing, so the text is shown with no item selected.
                    for (int i = 0; i < cmbRtfFontSize.Items.Count; i++)
                    {
                        if (cmbRtfFontSize.Items[i].ToString() == strSelFontSize)
                        {
                            cmbRtfFontSize.IsEnabled = false;
                            cmbRtfFontSize.SelectedIndex = i;
                            cmbRtfFontSize.IsEnabled = true;
                            bFontSizeFound = true;
                        }
                    }
                    if (!bFontSizeFound)
                    {
                        cmbRtfFontSize.IsEnabled = false;
                        cmbRtfFontSize.Text = strSelFontSize;
                        cmbRtfFontSize.SelectedIndex = -1;
                        cmbRtfFontSize.IsEnabled = true;
                    }
                }
                catch
                {
                    // A mixed size fails the cast before strSelFontSize is set, so the combo text
                    // is blanked.
                    cmbRtfFontSize.IsEnabled = false;
                    cmbRtfFontSize.Text = strSelFontSize;
                    cmbRtfFontSize.SelectedIndex = -1;
                    cmbRtfFontSize.IsEnabled = true;
                }
                try
                {
                    // A mixed foreground also fails the cast, and the button then keeps its
                    // previous color.
                    Brush brF = (Brush)rtfBox1.Selection.GetPropertyValue(TextElement.ForegroundProperty);
                    btnTextColor.Background = brF;
                }
                catch
                {
                }
                // Turned on whenever the toolbar syncs, even for an empty selection.
                btnRtfCut.IsEnabled = true;
                btnRtfCopy.IsEnabled = true;
                // Set focus on the rich text box after change
                rtfBox1.Focus();
            }
        }
        /// <summary>
        /// Selects the combo item whose font matches the selection; if several items match, the
        /// last one is selected.
        /// </summary>
        private void setCmbRtfFontSelection(FontFamily selFontFamily, FontWeight selFontWeight, FontStretch selFontStretch)
        {
            for (int i = 0; i < cmbRtfFont.Items.Count; i++)
            {
                ComboBoxItem cmbItem = (ComboBoxItem)cmbRtfFont.Items[i];
                if ((cmbItem.FontFamily == selFontFamily) &&
                    (cmbItem.FontWeight == selFontWeight) &&
                    (cmbItem.FontStretch == selFontStretch))
                {
                    cmbRtfFont.IsEnabled = false;
                    cmbRtfFont.SelectedIndex = i;
                    cmbRtfFont.IsEnabled = true;
                }
            }
        }

        private void btnCloseRTFPopOut_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Shrinks the text if any line wraps, and grows it otherwise.
        /// </summary>
        private void fitTextToWidth()
        {
            if (rtfBox1.Document.Blocks.Count < 1)
            {
                return;
            }

            if (textIsWrapping(rtfBox1.Document))
            {
                // Reduce
                reduceTextToFitWidth();
            }
            else
            {
                // Enlarge
                enlargeTextToFitWidth();
            }
        }
        /// <summary>
        /// Selects everything and raises the font size one editing-command step at a time. It stops
        /// when a line wraps or the first block's first character reaches MaxFontHeight, then takes
        /// one step back.
        /// </summary>
        private void enlargeTextToFitWidth()
        {
            if (rtfBox1.Document.Blocks.Count < 1)
            {
                return;
            }

            rtfBox1.SelectAll();
            bool bEnough = false;
            while (!bEnough)
            {
                EditingCommands.IncreaseFontSize.Execute(null, rtfBox1);
                if (textIsWrapping(rtfBox1.Document))
                {
                    bEnough = true;
                }
                // The height is measured only at the start of the first block.
                if (rtfBox1.Document.Blocks.ElementAt(0).ContentStart.GetCharacterRect(LogicalDirection.Forward).Height >= AppConfig.MaxFontHeight)
                {
                    bEnough = true;
                }
            }
            // Also applied when the loop stopped at the height limit. For example, if the fourth
            // step causes wrapping, the text ends at the third step's size.
            EditingCommands.DecreaseFontSize.Execute(null, rtfBox1);
            // Collapses the selection to the document start so the whole-document selection is not
            // left active.
            rtfBox1.Selection.Select(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentStart);
        }
        /// <summary>
        /// Steps the font size down until nothing wraps or the first character's height reaches
        /// MinFontHeight. No step back is needed, because the final size already passed the test.
        /// </summary>
        private void reduceTextToFitWidth()
        {
            if (rtfBox1.Document.Blocks.Count < 1)
            {
                return;
            }

            rtfBox1.SelectAll();
            bool bEnough = false;
            while (!bEnough)
            {
                EditingCommands.DecreaseFontSize.Execute(null, rtfBox1);
                if (!textIsWrapping(rtfBox1.Document))
                {
                    bEnough = true;
                }
                if (rtfBox1.Document.Blocks.ElementAt(0).ContentStart.GetCharacterRect(LogicalDirection.Forward).Height <= AppConfig.MinFontHeight)
                {
                    bEnough = true;
                }
            }
            rtfBox1.Selection.Select(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentStart);
        }
        private bool textIsWrapping(FlowDocument doc)
        {
            if (doc.Blocks.Count < 1)
            {
                return false;
            }

            // Evaluate text lines for word wrapping
            for (int i = 0; i < doc.Blocks.Count; i++)
            {
                // Pointers are taken from rtfBox1.Document; every caller here passes that same
                // document.
                TextPointer tpStart = rtfBox1.Document.Blocks.ElementAt(i).ContentStart;
                TextPointer tpEnd = rtfBox1.Document.Blocks.ElementAt(i).ContentEnd;
                if (textIsWrapping(tpStart, tpEnd))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks whether the range spans more than one visual line and, where it does, whether a
        /// wrap rather than a hard line break causes it.
        /// </summary>
        private bool textIsWrapping(TextPointer tpStart, TextPointer tpEnd)
        {
            // Get the bottom of the char on start line
            double startBottom = tpStart.GetCharacterRect(LogicalDirection.Forward).Bottom;
            // Get the character rect at the beginning of the end line
            double endTopChar = tpEnd.GetCharacterRect(LogicalDirection.Backward).Top;
            // A single line gives a strongly negative difference: with 20-pixel text, bottom 20
            // and top 0 give -20. A lower line gives about 0. The -2 threshold separates the two
            // cases with a little tolerance.
            if ((endTopChar - startBottom) > -2)
            {
                // Wrapped
                // Check carriage returns
                string run = new TextRange(tpStart, tpEnd).Text;
                // Several lines may come only from hard breaks, so the range is split at its first
                // newline and each part is tested on its own.
                int iCarriageReturn = run.IndexOf("\n");
                if (iCarriageReturn >= 0)
                {
                    // The index counts characters, not positions, so the line break is found by
                    // caret stops; the stop before it ends the first piece.
                    TextPointer tpCrLfStart;
                    TextPointer tpCrLfEnd = getPositionPastNewline(tpStart, out tpCrLfStart);
                    if (textIsWrapping(tpStart, tpCrLfStart))
                    {
                        return true;
                    }
                    // Goes on from just past the line break found above to test the rest of the
                    // block.
                    tpStart = tpCrLfEnd;
                    // Recurses on the remainder, so further newlines are split in turn. For
                    // "Verse\nChorus" with no wrap, both pieces are single lines and the result is
                    // false.
                    if (textIsWrapping(tpStart, tpEnd))
                    {
                        return true;
                    }
                    return false;
                }
                // There is more than one line and no newline in the range, so the text must be
                // wrapping.
                return true;
            }
            else
            {
                // Not Wrapping
                return false;
            }
        }

        /// <summary>
        /// Inverts the RGB channels of every text run's foreground and of the background, keeping
        /// alpha; for example, (255,200,0) becomes (0,55,255). Both results are then reported to
        /// the owner.
        /// </summary>
        private void mnuInvertTextColor_Click(object sender, RoutedEventArgs e)
        {
            TextPointer navigator = rtfBox1.Document.ContentStart;
            while (navigator != null)
            {
                if ((navigator.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text) &&
                    (navigator.GetTextInRun(LogicalDirection.Forward).Length > 0))
                {
                    // The next context position from a text context is the end of that run, so the
                    // range covers exactly the run's text.
                    TextPointer TpEnd = navigator.GetNextContextPosition(LogicalDirection.Forward);
                    TextRange textRange = new TextRange(navigator, TpEnd);
                    Brush brF = (Brush)textRange.GetPropertyValue(TextElement.ForegroundProperty);
                    Color c = (brF as SolidColorBrush).Color;
                    c.B = (byte)(255 - c.B);
                    c.G = (byte)(255 - c.G);
                    c.R = (byte)(255 - c.R);
                    brF = new SolidColorBrush(c);
                    // Apply color.
                    textRange.ApplyPropertyValue(TextElement.ForegroundProperty, brF);
                }
                navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
            }
            Brush brBG = btnBackgroundColor.Background;
            Color cBG = (brBG as SolidColorBrush).Color;
            cBG.B = (byte)(255 - cBG.B);
            cBG.G = (byte)(255 - cBG.G);
            cBG.R = (byte)(255 - cBG.R);
            brBG = new SolidColorBrush(cBG);

            btnBackgroundColor.Background = brBG;
            rtfBox1.Background = brBG;

            SetRTFBackgroundColorEvent(cBG);

            // Refreshes the text color button from the selection's now-inverted foreground, so the
            // color reported below is the new one.
            updateRtfToolbar();

            Brush brTC = btnTextColor.Background;
            Color cTC = (brTC as SolidColorBrush).Color;
            // For a mixed selection the button keeps its old color, and that old color is what
            // gets reported.
            SetTextColorEvent(cTC);
        }
        /// <summary>
        /// Empties cnvRTF and adds three fresh lines, all hidden with zero coordinates, styled from
        /// AppConfig.
        /// </summary>
        private void initRTFBoxLines()
        {
            cnvRTF.Children.Clear();
            RTFTimeScaleLine = new Line();
            // Styling has to run after the new instance is created, because it sets properties on
            // the current field.
            SetRTFTimeScaleLineProperties();
            RTFTimeScaleLine.X1 = 0;
            RTFTimeScaleLine.Y1 = 0;
            RTFTimeScaleLine.X2 = 0;
            RTFTimeScaleLine.Y2 = 0;
            RTFTimeScaleLine.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(this.RTFTimeScaleLine);

            RTFCurrentLineTop = new Line();
            RTFCurrentLineBottom = new Line();
            SetRTFCurrentTextLineProperties();
            RTFCurrentLineTop.X1 = 0;
            RTFCurrentLineTop.Y1 = 0;
            RTFCurrentLineTop.X2 = 0;
            RTFCurrentLineTop.Y2 = 0;
            RTFCurrentLineTop.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(this.RTFCurrentLineTop);

            RTFCurrentLineBottom.X1 = 0;
            RTFCurrentLineBottom.Y1 = 0;
            RTFCurrentLineBottom.X2 = 0;
            RTFCurrentLineBottom.Y2 = 0;
            RTFCurrentLineBottom.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(this.RTFCurrentLineBottom);
        }
        /// <summary>
        /// Public so it can be called again to restyle the existing line. The color comes from the
        /// time-scale ARGB settings, and the thickness from RTFCurrentTextLineWidth.
        /// </summary>
        public void SetRTFTimeScaleLineProperties()
        {
            Brush brushLineColor = new SolidColorBrush(Color.FromArgb(AppConfig.RTFTimeScaleLineA, AppConfig.RTFTimeScaleLineR, AppConfig.RTFTimeScaleLineG, AppConfig.RTFTimeScaleLineB));
            RTFTimeScaleLine.Stroke = brushLineColor;
            RTFTimeScaleLine.StrokeThickness = AppConfig.RTFCurrentTextLineWidth;
            RTFTimeScaleLine.HorizontalAlignment = HorizontalAlignment.Center;
        }
        /// <summary>
        /// One brush, built from the current-text-line ARGB settings, is shared by the top and
        /// bottom lines.
        /// </summary>
        public void SetRTFCurrentTextLineProperties()
        {
            Brush brushLineColor = new SolidColorBrush(Color.FromArgb(AppConfig.RTFCurrentTextLineA, AppConfig.RTFCurrentTextLineR, AppConfig.RTFCurrentTextLineG, AppConfig.RTFCurrentTextLineB));
            RTFCurrentLineTop.Stroke = brushLineColor;
            RTFCurrentLineTop.StrokeThickness = AppConfig.RTFCurrentTextLineWidth;
            RTFCurrentLineTop.HorizontalAlignment = HorizontalAlignment.Center;
            RTFCurrentLineBottom.Stroke = brushLineColor;
            RTFCurrentLineBottom.StrokeThickness = AppConfig.RTFCurrentTextLineWidth;
            RTFCurrentLineBottom.HorizontalAlignment = HorizontalAlignment.Center;
        }

        /// <summary>
        /// Forwarded with no arguments when a handler is attached.
        /// </summary>
        private void rtfBox1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (rtfBox1_ScrollChangedEvent != null)
            {
                rtfBox1_ScrollChangedEvent();
            }
        }
        //---------------------- RTF Internal Delegate Definitions ------------------
        public delegate void WindowClosingCallbackDelegate();
        public delegate void RTFTextChangedCallbackDelegate();
        public delegate void RTFSaveNeededCallbackDelegate(bool bSaveNeeded);
        public delegate void SongSaveNeededCallbackDelegate(bool bSaveNeeded);
        public delegate void SetTextFileTitleCallbackDelegate(string sTextFileTitle);
        public delegate void TextFileLoadedCallbackDelegate(string sTextFile);
        /// <summary>
        /// The only delegate with a return value; its bool tells the save paths whether the write
        /// succeeded.
        /// </summary>
        public delegate bool SaveTextFileCallbackDelegate(string sTextFile);
        public delegate void SetTextColorCallbackDelegate(Color color1);
        public delegate void SetRTFBackgroundColorCallbackDelegate(Color color1);
        public delegate void rtfBox1_ScrollChangedDelegate();
        public delegate void HideRTFOverlayCallbackDelegate();
    }
}
