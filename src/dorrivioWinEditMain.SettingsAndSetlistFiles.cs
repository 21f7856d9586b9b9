/*
 * Handles the settings pane and the set-list pane of the main editor window, writing user edits
 * straight into the shared AppConfig object and into dorrivioSetlist1. Settings handlers validate
 * the input, store it in AppConfig, then call the matching ApplyAppConfig_ and Set…Properties or
 * overlay methods so the change shows at once. Bad input is shown in a message and the box is
 * reset to the stored value. Set-list code loads, saves and switches songs, and asks first when
 * isRTFSaveNeeded, isSaveNeeded or isSetlistSaveNeeded is set. A successful load clears the undo
 * state (undoMode and mnuUndo), and SetSetlist keeps a copy of the old list for undo.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace BackingTrackWorkstation;
public partial class dorrivioWinEditMain : Window
{
    /// <summary>
    /// Asks for a config file path and saves to it. Returns false if the dialog is cancelled;
    /// otherwise returns whatever SaveAppConfig reports. When the current config file exists, the
    /// dialog opens in that file's folder with its base name and the config extension. If reading
    /// that path throws, the error is shown but the dialog still opens, with no preset folder.
    /// Otherwise the dialog opens in the user folder if it exists, or else the application's base
    /// directory, and the name is taken from the current song.
    /// </summary>
    private bool SaveAppConfigAs()
    {
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.Filter = dorrivioBTWConstants.AppConfigFileExtFilter;
        saveFileDialog.FilterIndex = 1;
        saveFileDialog.OverwritePrompt = true;
        saveFileDialog.Title = "Save App Config...";
        if (File.Exists(AppConfig.Filename))
        {
            try
            {
                saveFileDialog.InitialDirectory = new FileInfo(AppConfig.Filename).Directory.FullName;
                string Filename = Path.GetFileNameWithoutExtension(AppConfig.Filename);
                saveFileDialog.FileName = Filename + dorrivioBTWConstants.AppConfigFileExt;
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Filename: " + AppConfig.Filename + " Error: " + ex2.Message, "File Directory Error...");
            }
        }
        else
        {
            if (Directory.Exists(AppConfig.BTWUserFolder))
            {
                saveFileDialog.InitialDirectory = AppConfig.BTWUserFolder;
            }
            else
            {
                saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }
            saveFileDialog.FileName = dorrivioSong1.SongName + dorrivioBTWConstants.AppConfigFileExt;
        }
        // ShowDialog returns a nullable bool, so both false and null count as a cancel.
        if (saveFileDialog.ShowDialog() != true)
        {
            return false;
        }
        return SaveAppConfig(saveFileDialog.FileName);
    }

    /// <summary>
    /// Copies the name box into AppConfig before writing, so the file holds the name as currently
    /// typed even if no name handler has fired yet. A success message is shown only when SaveCFG
    /// returns true; a false result returns quietly from here.
    /// </summary>
    private bool SaveAppConfig(string sFilename)
    {
        AppConfig.AppConfigName = txtSettingsName.Text;
        if (AppConfig.SaveCFG(sFilename))
        {
            MessageBox.Show("App Config Saved Successfully");
            return true;
        }
        return false;
    }

    /// <summary>
    /// The four checkbox handlers only flip one overlay flag in AppConfig and redraw the overlay,
    /// so the checkbox state and the flag stay in step.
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

    private void txtSettingsName_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            AppConfig.AppConfigName = txtSettingsName.Text;
        }
    }

    private void txtSettingsName_LostFocus(object sender, RoutedEventArgs e)
    {
        AppConfig.AppConfigName = txtSettingsName.Text;
    }

    /// <summary>
    /// TextChanged already stores every edit, so the KeyUp-on-Return and LostFocus handlers above
    /// write the same value again and change nothing new.
    /// </summary>
    private void txtSettingsName_TextChanged(object sender, TextChangedEventArgs e)
    {
        AppConfig.AppConfigName = txtSettingsName.Text;
    }

    /// <summary>
    /// The reset must come first, because the two calls after it read the timeline values from
    /// AppConfig and would otherwise show the old ones.
    /// </summary>
    private void btnSettingsDefaultTextRTFTimeline_Click(object sender, RoutedEventArgs e)
    {
        AppConfig.ResetDefaultRTFTimeLineProperties();
        ApplyAppConfig_RTFTimeline();
        SetRTFTimeScaleLineProperties();
    }

    /// <summary>
    /// Runs on every key release, so a valid width is applied live while typing. For example,
    /// typing "12" applies 1 and then 12. Text that is empty, unparsable, below 1 or above
    /// MaxFontHeight is ignored quietly until Return is pressed. Only then is the range shown and
    /// the box reset to the stored width, formatted with one decimal.
    /// </summary>
    private void txtSettingsTextRTFTimelineWidth_KeyUp(object sender, KeyEventArgs e)
    {
        if (double.TryParse(txtSettingsTextRTFTimelineWidth.Text, out var result) && result >= 1.0 && result <= AppConfig.MaxFontHeight)
        {
            AppConfig.RTFTimeScaleLineWidth = result;
            SetRTFTimeScaleLineProperties();
        }
        else if (e.Key == Key.Return)
        {
            MessageBox.Show("Valid Input Range: 1-" + AppConfig.MaxFontHeight.ToString("0"));
            // The box is disabled while its text is rewritten, the same pattern the slider
            // handlers use as a re-entry guard.
            txtSettingsTextRTFTimelineWidth.IsEnabled = false;
            txtSettingsTextRTFTimelineWidth.Text = AppConfig.RTFTimeScaleLineWidth.ToString("0.0");
            txtSettingsTextRTFTimelineWidth.IsEnabled = true;
        }
    }

    /// <summary>
    /// The IsEnabled check acts as a re-entry guard. The slider is disabled during the update, so
    /// any ValueChanged raised by the calls inside it, such as one caused by moving this slider,
    /// returns at once.
    /// </summary>
    private void sldSettingsTextRTFTimelineTrans_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (sldSettingsTextRTFTimelineTrans.IsEnabled)
        {
            sldSettingsTextRTFTimelineTrans.IsEnabled = false;
            // The slider gives transparency as a percent, and alpha is its opposite on a 0–255
            // scale. A value of 0 gives 255 (opaque), 100 gives 0, and 25 gives 75/100*255 =
            // 191.25, which the byte cast truncates to 191.
            AppConfig.RTFTimeScaleLineA = (byte)((100.0 - sldSettingsTextRTFTimelineTrans.Value) / 100.0 * 255.0);
            ApplyAppConfig_RTFTimeline();
            SetRTFTimeScaleLineProperties();
            sldSettingsTextRTFTimelineTrans.IsEnabled = true;
        }
    }

    /// <summary>
    /// The picker starts from the button's current background colour, which must be a
    /// SolidColorBrush. Only R, G and B are taken from the result, so the alpha set by the
    /// transparency slider is kept.
    /// </summary>
    private void btnRTFTimelineColor_Click(object sender, RoutedEventArgs e)
    {
        Color color = (btnRTFTimelineColor.Background as SolidColorBrush).Color;
        dorrivioColorPicker1 = new dorrivioColorPicker(color);
        dorrivioColorPicker1.ShowDialog();
        if (dorrivioColorPicker1.DialogResult == true)
        {
            AppConfig.RTFTimeScaleLineR = dorrivioColorPicker1.Color1.R;
            AppConfig.RTFTimeScaleLineG = dorrivioColorPicker1.Color1.G;
            AppConfig.RTFTimeScaleLineB = dorrivioColorPicker1.Color1.B;
            ApplyAppConfig_RTFTimeline();
            SetRTFTimeScaleLineProperties();
        }
    }

    /// <summary>
    /// Same reset-then-apply order as the timeline default button, here for the current-text
    /// highlight line.
    /// </summary>
    private void btnSettingsDefaultCurrentTextLine_Click(object sender, RoutedEventArgs e)
    {
        AppConfig.ResetDefaultRTFCurrentTextLineProperties();
        ApplyAppConfig_RTFCurrentTextLine();
        SetRTFCurrentTextLineProperties();
    }

    /// <summary>
    /// Same live validation as the timeline width box: valid values from 1 to MaxFontHeight are
    /// applied on each key, and invalid input is reported and reverted only on Return.
    /// </summary>
    private void txtSettingsCurrentTextLineWidth_KeyUp(object sender, KeyEventArgs e)
    {
        if (double.TryParse(txtSettingsCurrentTextLineWidth.Text, out var result) && result >= 1.0 && result <= AppConfig.MaxFontHeight)
        {
            AppConfig.RTFCurrentTextLineWidth = result;
            SetRTFCurrentTextLineProperties();
        }
        else if (e.Key == Key.Return)
        {
            MessageBox.Show("Valid Input Range: 1-" + AppConfig.MaxFontHeight.ToString("0"));
            txtSettingsCurrentTextLineWidth.IsEnabled = false;
            txtSettingsCurrentTextLineWidth.Text = AppConfig.RTFCurrentTextLineWidth.ToString("0.0");
            txtSettingsCurrentTextLineWidth.IsEnabled = true;
        }
    }

    /// <summary>
    /// Same guard and percent-to-alpha conversion as the timeline slider. For example, a value of
    /// 50 gives 50/100*255 = 127.5, stored as 127.
    /// </summary>
    private void sldSettingsRTFCurrentTextLineTrans_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (sldSettingsRTFCurrentTextLineTrans.IsEnabled)
        {
            sldSettingsRTFCurrentTextLineTrans.IsEnabled = false;
            AppConfig.RTFCurrentTextLineA = (byte)((100.0 - sldSettingsRTFCurrentTextLineTrans.Value) / 100.0 * 255.0);
            ApplyAppConfig_RTFCurrentTextLine();
            SetRTFCurrentTextLineProperties();
            sldSettingsRTFCurrentTextLineTrans.IsEnabled = true;
        }
    }

    /// <summary>
    /// As with the timeline colour, only RGB comes from the picker, and the current-text line keeps
    /// its alpha.
    /// </summary>
    private void btnRTFCurrentTextLineColor_Click(object sender, RoutedEventArgs e)
    {
        Color color = (btnRTFCurrentTextLineColor.Background as SolidColorBrush).Color;
        dorrivioColorPicker1 = new dorrivioColorPicker(color);
        dorrivioColorPicker1.ShowDialog();
        if (dorrivioColorPicker1.DialogResult == true)
        {
            AppConfig.RTFCurrentTextLineR = dorrivioColorPicker1.Color1.R;
            AppConfig.RTFCurrentTextLineG = dorrivioColorPicker1.Color1.G;
            AppConfig.RTFCurrentTextLineB = dorrivioColorPicker1.Color1.B;
            ApplyAppConfig_RTFCurrentTextLine();
            SetRTFCurrentTextLineProperties();
        }
    }

    /// <summary>
    /// The slider value is a percent of the view, stored as a factor: 40 gives 0.4. The text is
    /// then scrolled to the key-frame target and the overlay redrawn, so the new position shows at
    /// once. The slider is disabled during the update but, unlike the transparency sliders, the
    /// handler does not check IsEnabled on entry.
    /// </summary>
    private void sldSettingsTextTargetScrollPos_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        sldSettingsTextTargetScrollPos.IsEnabled = false;
        AppConfig.RTFScrollToScaleFactor = sldSettingsTextTargetScrollPos.Value / 100.0;
        ApplyAppConfig_RTFTargetScrollPos();
        ScrollRTFToKeyFrameTarget();
        UpdateRTFOverlay();
        sldSettingsTextTargetScrollPos.IsEnabled = true;
    }

    /// <summary>
    /// The scroll factor is reset first, so the scroll and overlay redraw that follow use the
    /// default position.
    /// </summary>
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
    /// The minimum font size may be anything from 1 up to the current maximum, so the minimum can
    /// equal the maximum but never go above it through this box.
    /// </summary>
    private void txtSettingsMinFontSize_KeyUp(object sender, KeyEventArgs e)
    {
        if (double.TryParse(txtSettingsMinFontSize.Text, out var result) && result >= 1.0 && result <= AppConfig.MaxFontHeight)
        {
            AppConfig.MinFontHeight = result;
            ApplyAppConfig_FontSizeLimits();
        }
        else if (e.Key == Key.Return)
        {
            MessageBox.Show("Valid Input Range: 1-" + AppConfig.MaxFontHeight.ToString("0"));
            txtSettingsMinFontSize.IsEnabled = false;
            txtSettingsMinFontSize.Text = AppConfig.MinFontHeight.ToString("0.0");
            txtSettingsMinFontSize.IsEnabled = true;
        }
    }

    private void btnSettingsDefaultMaxFontSize_Click(object sender, RoutedEventArgs e)
    {
        AppConfig.ResetDefaultFontSizeMax();
        ApplyAppConfig_FontSizeLimits();
    }

    /// <summary>
    /// The maximum is bounded below by the current minimum and above by a fixed 500. Together with
    /// the minimum box this keeps MinFontHeight ≤ MaxFontHeight for values entered here.
    /// </summary>
    private void txtSettingsMaxFontSize_KeyUp(object sender, KeyEventArgs e)
    {
        if (double.TryParse(txtSettingsMaxFontSize.Text, out var result) && result >= AppConfig.MinFontHeight && result <= 500.0)
        {
            AppConfig.MaxFontHeight = result;
            ApplyAppConfig_FontSizeLimits();
        }
        else if (e.Key == Key.Return)
        {
            // The message shows the real lower bound with one decimal, so it matches the stored
            // minimum, for example "12.5-500".
            MessageBox.Show("Valid Input Range: " + AppConfig.MinFontHeight.ToString("0.0") + "-500");
            txtSettingsMaxFontSize.IsEnabled = false;
            txtSettingsMaxFontSize.Text = AppConfig.MaxFontHeight.ToString("0.0");
            txtSettingsMaxFontSize.IsEnabled = true;
        }
    }

    /// <summary>
    /// Resets all user folders in AppConfig, then refreshes the folder boxes from it.
    /// </summary>
    private void btnSettingsDefaultBTWUserFolder_Click(object sender, RoutedEventArgs e)
    {
        AppConfig.ResetDefaultUserFolders();
        ApplyAppConfig_UserFileFolders();
    }

    /// <summary>
    /// Folder text is checked only on Return; other keys return at once, so a partly typed path is
    /// never tested. A path that does not exist is refused and the box is reset to the stored
    /// folder, so AppConfig only takes folders that existed when checked.
    /// </summary>
    private void txtSettingsBTWUserFolder_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return)
        {
            return;
        }
        if (!Directory.Exists(txtSettingsBTWUserFolder.Text))
        {
            MessageBox.Show("Folder does not exist");
            txtSettingsBTWUserFolder.IsEnabled = false;
            txtSettingsBTWUserFolder.Text = AppConfig.BTWUserFolder;
            txtSettingsBTWUserFolder.IsEnabled = true;
        }
        else
        {
            AppConfig.BTWUserFolder = txtSettingsBTWUserFolder.Text;
        }
    }

    /// <summary>
    /// LostFocus repeats the Return check, so a path typed without pressing Return is still checked
    /// and stored when the user leaves the box.
    /// </summary>
    private void txtSettingsBTWUserFolder_LostFocus(object sender, RoutedEventArgs e)
    {
        if (!Directory.Exists(txtSettingsBTWUserFolder.Text))
        {
            MessageBox.Show("Folder does not exist");
            txtSettingsBTWUserFolder.IsEnabled = false;
            txtSettingsBTWUserFolder.Text = AppConfig.BTWUserFolder;
            txtSettingsBTWUserFolder.IsEnabled = true;
        }
        else
        {
            AppConfig.BTWUserFolder = txtSettingsBTWUserFolder.Text;
        }
    }

    /// <summary>
    /// Same Return-only check as the user folder box, applied to the songs folder.
    /// </summary>
    private void txtSettingsBTWUserSongsFolder_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return)
        {
            return;
        }
        if (!Directory.Exists(txtSettingsBTWUserSongsFolder.Text))
        {
            MessageBox.Show("Folder does not exist");
            txtSettingsBTWUserSongsFolder.IsEnabled = false;
            txtSettingsBTWUserSongsFolder.Text = AppConfig.BTWSongsFolder;
            txtSettingsBTWUserSongsFolder.IsEnabled = true;
        }
        else
        {
            AppConfig.BTWSongsFolder = txtSettingsBTWUserSongsFolder.Text;
        }
    }

    /// <summary>
    /// Same leave-the-box check as the user folder, for the songs folder.
    /// </summary>
    private void txtSettingsBTWUserSongsFolder_LostFocus(object sender, RoutedEventArgs e)
    {
        if (!Directory.Exists(txtSettingsBTWUserSongsFolder.Text))
        {
            MessageBox.Show("Folder does not exist");
            txtSettingsBTWUserSongsFolder.IsEnabled = false;
            txtSettingsBTWUserSongsFolder.Text = AppConfig.BTWSongsFolder;
            txtSettingsBTWUserSongsFolder.IsEnabled = true;
        }
        else
        {
            AppConfig.BTWSongsFolder = txtSettingsBTWUserSongsFolder.Text;
        }
    }

    /// <summary>
    /// Same Return-only check, for the audio files folder.
    /// </summary>
    private void txtSettingsBTWUserAudioFolder_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return)
        {
            return;
        }
        if (!Directory.Exists(txtSettingsBTWUserAudioFolder.Text))
        {
            MessageBox.Show("Folder does not exist");
            txtSettingsBTWUserAudioFolder.IsEnabled = false;
            txtSettingsBTWUserAudioFolder.Text = AppConfig.BTWAudioFilesFolder;
            txtSettingsBTWUserAudioFolder.IsEnabled = true;
        }
        else
        {
            AppConfig.BTWAudioFilesFolder = txtSettingsBTWUserAudioFolder.Text;
        }
    }

    /// <summary>
    /// Same leave-the-box check, for the audio files folder.
    /// </summary>
    private void txtSettingsBTWUserAudioFolder_LostFocus(object sender, RoutedEventArgs e)
    {
        if (!Directory.Exists(txtSettingsBTWUserAudioFolder.Text))
        {
            MessageBox.Show("Folder does not exist");
            txtSettingsBTWUserAudioFolder.IsEnabled = false;
            txtSettingsBTWUserAudioFolder.Text = AppConfig.BTWAudioFilesFolder;
            txtSettingsBTWUserAudioFolder.IsEnabled = true;
        }
        else
        {
            AppConfig.BTWAudioFilesFolder = txtSettingsBTWUserAudioFolder.Text;
        }
    }

    /// <summary>
    /// Same Return-only check, for the text files folder.
    /// </summary>
    private void txtSettingsBTWUserTextFolder_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return)
        {
            return;
        }
        if (!Directory.Exists(txtSettingsBTWUserTextFolder.Text))
        {
            MessageBox.Show("Folder does not exist");
            txtSettingsBTWUserTextFolder.IsEnabled = false;
            txtSettingsBTWUserTextFolder.Text = AppConfig.BTWTextFilesFolder;
            txtSettingsBTWUserTextFolder.IsEnabled = true;
        }
        else
        {
            AppConfig.BTWTextFilesFolder = txtSettingsBTWUserTextFolder.Text;
        }
    }

    /// <summary>
    /// Same leave-the-box check, for the text files folder.
    /// </summary>
    private void txtSettingsBTWUserTextFolder_LostFocus(object sender, RoutedEventArgs e)
    {
        if (!Directory.Exists(txtSettingsBTWUserTextFolder.Text))
        {
            MessageBox.Show("Folder does not exist");
            txtSettingsBTWUserTextFolder.IsEnabled = false;
            txtSettingsBTWUserTextFolder.Text = AppConfig.BTWTextFilesFolder;
            txtSettingsBTWUserTextFolder.IsEnabled = true;
        }
        else
        {
            AppConfig.BTWTextFilesFolder = txtSettingsBTWUserTextFolder.Text;
        }
    }

    /// <summary>
    /// The folder comes from a picker, so it is not checked for existence here. It goes through
    /// SetBTWUserFolder rather than a direct assignment, and the folder boxes are then refreshed
    /// from AppConfig.
    /// </summary>
    private void btnSetBTWUserFolder_Click(object sender, RoutedEventArgs e)
    {
        OpenFolderDialog openFolderDialog = new OpenFolderDialog();
        openFolderDialog.InitialDirectory = AppConfig.BTWUserFolder;
        openFolderDialog.Title = "Select Folder";
        if (openFolderDialog.ShowDialog() == true)
        {
            AppConfig.SetBTWUserFolder(openFolderDialog.FolderName);
            ApplyAppConfig_UserFileFolders();
        }
    }

    private void dtgSetlist_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        loadSelectedSetlistSong();
    }

    /// <summary>
    /// Loads the song at the grid's selected row. It returns early for an empty set list, no
    /// selection (index -1) or an index past NumSongs. Playback is stopped first. Unsaved text and
    /// then unsaved song data are each offered for saving. Choosing Yes saves and returns without
    /// loading, so the user must load again, Cancel returns, and No goes on and drops the changes.
    /// </summary>
    private void loadSelectedSetlistSong()
    {
        if (dorrivioSetlist1.NumSongs < 1)
        {
            return;
        }
        int selectedIndex = dtgSetlist.SelectedIndex;
        if (selectedIndex < 0)
        {
            return;
        }
        if (selectedIndex >= dorrivioSetlist1.NumSongs)
        {
            return;
        }
        // bLoading is true only while StopPlayback runs, so code it reaches can see that the stop
        // is part of a song change.
        bLoading = true;
        StopPlayback();
        bLoading = false;
        if (isRTFSaveNeeded)
        {
            MessageBoxResult messageBoxResult = MessageBox.Show("Changes have been made to the text. Do you want to save the Text File?", "Save Text Changes?", MessageBoxButton.YesNoCancel);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                if (SaveRTF())
                {
                    MessageBox.Show(dorrivioSong1.TextFileTitle + " saved successfully.", "Text File Saved...");
                }
                return;
            }
            if (messageBoxResult == MessageBoxResult.Cancel)
            {
                return;
            }
        }
        if (isSaveNeeded)
        {
            MessageBoxResult messageBoxResult2 = MessageBox.Show("Do you want to save song changes?", "Save Song Changes...", MessageBoxButton.YesNoCancel);
            if (messageBoxResult2 == MessageBoxResult.Yes)
            {
                // Saves in place if the song's data file exists, otherwise asks for a new path.
                if (File.Exists(dorrivioSong1.SongDataFilename))
                {
                    saveBTWSong(dorrivioSong1.SongDataFilename);
                }
                else
                {
                    saveBTWSongAs();
                }
                return;
            }
            if (messageBoxResult2 == MessageBoxResult.Cancel)
            {
                return;
            }
        }
        // The rest of the state is reset only when the load succeeds. That means the song views
        // are refreshed, the save flag is cleared, undo is turned off because its snapshot no
        // longer matches, and the waveform gets focus if playback is ready. If DMX is on and a
        // default scene is set, that scene is shown; the ?. call skips it when there is none.
        if (AutoloadBTWSongFile(dorrivioSetlist1.SongDataFilenames[selectedIndex]))
        {
            updateSongInfo_All();
            SongSaveNeeded(false);
            undoMode = dorrivioUndoMode.None;
            mnuUndo.Header = "Undo";
            mnuUndo.IsEnabled = false;
            if (playbackReady)
            {
                expWaveform.Focus();
            }
            if (bDMXon())
            {
                AppConfig.DMX.DefaultDMXScene?.ShowScene(dorrivioDMX1, AppConfig.DMX);
            }
        }
    }

    /// <summary>
    /// Moves the selection one row down and loads it, stopping at the last row. With 3 songs and
    /// row 2 selected, the index stays 2 and the same song is loaded again. With no selection (-1),
    /// the index becomes 0.
    /// </summary>
    private void selectNextSong()
    {
        if (dorrivioSetlist1.NumSongs >= 1)
        {
            int iIndex = dtgSetlist.SelectedIndex;
            if (iIndex < dorrivioSetlist1.NumSongs - 1)
            {
                iIndex++;
            }
            dtgSetlist.SelectedIndex = iIndex;
            loadSelectedSetlistSong();
        }
    }

    /// <summary>
    /// Moves the selection one row up and loads it, stopping at row 0. With no selection (-1) the
    /// index stays -1, and loadSelectedSetlistSong then returns at its guard.
    /// </summary>
    private void selectPrevSong()
    {
        if (dorrivioSetlist1.NumSongs >= 1)
        {
            int iIndex = dtgSetlist.SelectedIndex;
            if (iIndex > 0)
            {
                iIndex--;
            }
            dtgSetlist.SelectedIndex = iIndex;
            loadSelectedSetlistSong();
        }
    }

    /// <summary>
    /// IsChecked is a nullable bool, so an indeterminate (null) state is treated as unchecked here
    /// and in the invert-colours handler.
    /// </summary>
    private void chkSetlistAutoFitText_Click(object sender, RoutedEventArgs e)
    {
        if (chkSetlistAutoFitText.IsChecked == true)
        {
            dorrivioSetlist1.AutoFitTextToWidth = true;
        }
        else
        {
            dorrivioSetlist1.AutoFitTextToWidth = false;
        }
    }

    private void chkSetlistInvertTextColors_Click(object sender, RoutedEventArgs e)
    {
        if (chkSetlistInvertTextColors.IsChecked == true)
        {
            dorrivioSetlist1.InvertTextColors = true;
        }
        else
        {
            dorrivioSetlist1.InvertTextColors = false;
        }
    }

    /// <summary>
    /// Choosing Yes saves and returns without starting a new list; only No, or a list with no
    /// unsaved changes, goes on to replace it.
    /// </summary>
    private void mnuNewSetlist_Click(object sender, RoutedEventArgs e)
    {
        StopPlayback();
        if (isSetlistSaveNeeded)
        {
            MessageBoxResult messageBoxResult = MessageBox.Show("Changes have been made to the set list. Do you want to save the set list file?", "Save Set List Changes?", MessageBoxButton.YesNoCancel);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                saveSetlist();
                return;
            }
            if (messageBoxResult == MessageBoxResult.Cancel)
            {
                return;
            }
        }
        dorrivioSetlist1 = new dorrivioSetlist();
        ReloadSetlist_All();
    }

    private void mnuLoadSetlist_Click(object sender, RoutedEventArgs e)
    {
        LoadSetlist();
    }

    /// <summary>
    /// Stops playback, offers to save unsaved set-list changes (Yes saves and stops here, Cancel
    /// stops here), then asks for a set-list file. The dialog opens in the current file's folder
    /// with its name when that file exists. Otherwise it opens in the user folder or the
    /// application directory, using the set-list name.
    /// </summary>
    private void LoadSetlist()
    {
        StopPlayback();
        if (isSetlistSaveNeeded)
        {
            MessageBoxResult messageBoxResult = MessageBox.Show("Changes have been made to the set list. Do you want to save the set list file?", "Save Set List Changes?", MessageBoxButton.YesNoCancel);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                saveSetlist();
                return;
            }
            if (messageBoxResult == MessageBoxResult.Cancel)
            {
                return;
            }
        }
        OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.Filter = dorrivioBTWConstants.BTWSetlistFileExtFilter;
        try
        {
            if (File.Exists(dorrivioSetlist1.SetlistFilename))
            {
                openFileDialog.InitialDirectory = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;
                string Filename = Path.GetFileNameWithoutExtension(dorrivioSetlist1.SetlistFilename);
                openFileDialog.FileName = Filename + dorrivioBTWConstants.BTWSetlistFileExt;
            }
            else
            {
                if (Directory.Exists(AppConfig.BTWUserFolder))
                {
                    openFileDialog.InitialDirectory = AppConfig.BTWUserFolder;
                }
                else
                {
                    openFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                openFileDialog.FileName = dorrivioSetlist1.SetlistName + dorrivioBTWConstants.BTWSetlistFileExt;
            }
        }
        catch (Exception ex2)
        {
            // A path error is only shown; the dialog still opens with whatever was set before the
            // exception.
            MessageBox.Show("Error: " + ex2.Message, "File Directory Error...");
        }
        // State is reset only when a file is chosen and parses. A failed parse has already
        // replaced dorrivioSetlist1 with an empty list inside loadSetlistFile.
        if (openFileDialog.ShowDialog() == true && loadSetlistFile(openFileDialog.FileName))
        {
            ReloadSetlist_All();
            SetlistSaveNeeded(false);
            undoMode = dorrivioUndoMode.None;
            mnuUndo.Header = "Undo";
            mnuUndo.IsEnabled = false;
            // "New Setlist" is treated as the default name, so a file loaded with it takes its
            // title from the file name. If getSetlistTitle returns an empty string, the default
            // name stays. The box is disabled while its text is set, the same pattern used
            // elsewhere in this file.
            if (dorrivioSetlist1.SetlistName == "New Setlist")
            {
                string SetlistTitle = getSetlistTitle(dorrivioSetlist1.SetlistFilename);
                if (SetlistTitle != "")
                {
                    dorrivioSetlist1.SetlistName = SetlistTitle;
                    txtSetlistName.IsEnabled = false;
                    txtSetlistName.Text = dorrivioSetlist1.SetlistName;
                    txtSetlistName.IsEnabled = true;
                }
            }
            updateFilePaths();
        }
    }

    private bool loadSetlistFile(string filename)
    {
        // The file is read into a new set list, which replaces the current one only once it has
        // loaded, so a failed load leaves the old one.
        dorrivioSetlist setlistLoaded = new dorrivioSetlist();
        if (!setlistLoaded.Load(filename))
        {
            return false;
        }
        // The path is stored after the swap, so the next Save or Load dialog starts from this
        // file.
        dorrivioSetlist1 = setlistLoaded;
        dorrivioSetlist1.SetlistFilename = filename;
        return true;
    }

    private void mnuSaveSetlist_Click(object sender, RoutedEventArgs e)
    {
        saveSetlist();
    }

    private void mnuSaveSetlistAs_Click(object sender, RoutedEventArgs e)
    {
        saveSetlistAs();
    }

    /// <summary>
    /// A trailing "*" on the name box is stripped before comparing. If the stripped name differs
    /// from the stored name, Save As is used so the renamed list goes to a new file. For example, a
    /// box showing "Tour*" with the stored name "Gig" goes to Save As, while "Gig*" with an
    /// existing file saves in place. Afterwards the box is rewritten from SetlistName, whichever
    /// path was taken.
    /// </summary>
    private void saveSetlist()
    {
        if (txtSetlistName.Text.EndsWith("*"))
        {
            string text = txtSetlistName.Text.Substring(0, txtSetlistName.Text.Length - 1);
            if (dorrivioSetlist1.SetlistName != text)
            {
                saveSetlistAs();
            }
            else if (File.Exists(dorrivioSetlist1.SetlistFilename))
            {
                saveSetlist(dorrivioSetlist1.SetlistFilename);
            }
            else
            {
                saveSetlistAs();
            }
        }
        else if (File.Exists(dorrivioSetlist1.SetlistFilename))
        {
            saveSetlist(dorrivioSetlist1.SetlistFilename);
        }
        else
        {
            saveSetlistAs();
        }
        txtSetlistName.IsEnabled = false;
        txtSetlistName.Text = dorrivioSetlist1.SetlistName;
        txtSetlistName.IsEnabled = true;
        updateFilePaths();
    }

    /// <summary>
    /// The default file name is "NewSetlist" when the name is empty, otherwise the typed name. A
    /// trailing "*" is removed unless the box holds only "*", so "Gig*" gives "Gig" plus the
    /// set-list extension. A cancelled dialog returns with the list and its file path unchanged,
    /// though SetlistName has already been set from the box.
    /// </summary>
    private void saveSetlistAs()
    {
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.Filter = dorrivioBTWConstants.BTWSetlistFileExtFilter + "|All files (*.*)|*.*";
        saveFileDialog.FilterIndex = 1;
        saveFileDialog.OverwritePrompt = true;
        saveFileDialog.Title = "Save Setlist...";
        if (File.Exists(dorrivioSetlist1.SetlistFilename))
        {
            try
            {
                saveFileDialog.InitialDirectory = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;
                string Filename = Path.GetFileNameWithoutExtension(dorrivioSetlist1.SetlistFilename);
                saveFileDialog.FileName = Filename + dorrivioBTWConstants.BTWSetlistFileExt;
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Filename: " + dorrivioSetlist1.SetlistFilename + " Error: " + ex2.Message, "File Directory Error...");
            }
        }
        else if (Directory.Exists(AppConfig.BTWUserFolder))
        {
            saveFileDialog.InitialDirectory = AppConfig.BTWUserFolder;
        }
        else
        {
            saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }
        dorrivioSetlist1.SetlistName = txtSetlistName.Text;
        string Filename2 = "NewSetlist";
        if (dorrivioSetlist1.SetlistName != "")
        {
            Filename2 = dorrivioSetlist1.SetlistName;
        }
        if (txtSetlistName.Text != "" && txtSetlistName.Text != "*" && txtSetlistName.Text.EndsWith("*"))
        {
            Filename2 = txtSetlistName.Text.Substring(0, txtSetlistName.Text.Length - 1);
        }
        saveFileDialog.FileName = Filename2 + dorrivioBTWConstants.BTWSetlistFileExt;
        if (saveFileDialog.ShowDialog() != true)
        {
            return;
        }
        string filename = saveFileDialog.FileName;
        saveSetlist(filename);
        // After saving, the title derived from the chosen path replaces the name if it is not
        // empty, so the name follows the file name the user picked.
        string setlistTitle = getSetlistTitle(filename);
        if (setlistTitle != "")
        {
            dorrivioSetlist1.SetlistName = setlistTitle;
            txtSetlistName.IsEnabled = false;
            txtSetlistName.Text = dorrivioSetlist1.SetlistName;
            txtSetlistName.IsEnabled = true;
        }
    }

    /// <summary>
    /// Only a successful Save clears the unsaved flag, records the path and shows the message; a
    /// false result leaves all three unchanged.
    /// </summary>
    private void saveSetlist(string filename)
    {
        if (dorrivioSetlist1.Save(filename))
        {
            SetlistSaveNeeded(false);
            dorrivioSetlist1.SetlistFilename = filename;
            MessageBox.Show(dorrivioSetlist1.SetlistName + " saved successfully.");
        }
    }

    /// <summary>
    /// The undo copy is made from the current list before it is replaced; taking it after the
    /// assignment would store the new list instead. The views are then reloaded and the list is
    /// marked unsaved, so Undo and the save prompts both see the change.
    /// </summary>
    private void SetSetlist(dorrivioSetlist setList)
    {
        setlistUndo = new dorrivioSetlist(dorrivioSetlist1);
        undoMode = dorrivioUndoMode.Setlist;
        mnuUndo.Header = "Undo Set List Change";
        mnuUndo.IsEnabled = true;
        dorrivioSetlist1 = setList;
        ReloadSetlist_All();
        SetlistSaveNeeded(true);
    }
}
