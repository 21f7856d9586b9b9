/*
 * Imports and saves the application's settings file from menu commands. Import stops playback and
 * opens a file dialog aimed at the current settings file, or the user folder, or the program's own
 * folder. It then loads the chosen file through AppConfig.LoadCFG and pushes the loaded settings
 * into the window. Save writes over the current settings file when it exists on disk, and
 * otherwise falls back to SaveAppConfigAs.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace BackingTrackWorkstation
{
    public partial class dorrivioWinEditMain : Window
    {
        private void mnuImportSettings_Click(System.Object sender, RoutedEventArgs e)
        {
            // Playback is stopped first, before the dialog opens and any new settings can be
            // applied.
            StopPlayback();

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = dorrivioBTWConstants.AppConfigFileExtFilter;

            // Only the folder and name preset is guarded; after an error is shown, the dialog
            // still opens with whatever was set before the failure.
            try
            {
                if (File.Exists(AppConfig.Filename))
                {
                    openFileDialog.InitialDirectory = new FileInfo(AppConfig.Filename).Directory.FullName;
                    openFileDialog.FileName = Path.GetFileName(AppConfig.Filename);
                }
                else
                {
                    // With no settings file on disk, the user folder is tried next and the
                    // program's base directory is the last choice.
                    if (Directory.Exists(AppConfig.BTWUserFolder))
                    {
                        openFileDialog.InitialDirectory = AppConfig.BTWUserFolder;
                    }
                    else
                    {
                        openFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    openFileDialog.FileName = AppConfig.Filename;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "File Directory Error...");
            }

            if (openFileDialog.ShowDialog() == true)
            {
                // The result of LoadAppConfig is not checked, so a file that fails to load leaves
                // the window as it was.
                LoadAppConfig(openFileDialog.FileName);
            }
        }

        private bool LoadAppConfig(string sFilename)
        {
            // Nothing in the window changes unless LoadCFG succeeds; only then is the name box
            // updated and applyAppConfig run.
            if (AppConfig.LoadCFG(sFilename) == false)
            {
                return false;
            }

            txtSettingsName.IsEnabled = false;
            txtSettingsName.Text = AppConfig.AppConfigName;
            txtSettingsName.IsEnabled = true;

            applyAppConfig();

            return true;
        }

        private void mnuSaveSettings_Click(System.Object sender, RoutedEventArgs e)
        {
            // An existing file is overwritten without a prompt; a name whose file is gone from
            // disk is handled like a first save.
            if (File.Exists(AppConfig.Filename))
            {
                SaveAppConfig(AppConfig.Filename);
                return;
            }

            SaveAppConfigAs();
        }

        private void mnuSaveSettingsAs_Click(System.Object sender, RoutedEventArgs e)
        {
            SaveAppConfigAs();
        }
    }
}
