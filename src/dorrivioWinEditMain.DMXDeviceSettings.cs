/*
 * Event handlers for the DMX device panel of the main window, which edit the device selected in
 * lstDMXDevices. Each handler first checks that at least one device exists and that the list
 * selection is a valid device index; if not, it calls DisableDeviceSettingsInput and stops.
 * Shutter limit edits go into AppConfig.DMX after an undo object is built from it, and then
 * ShowScene redraws. Device settings and presets are loaded from and saved to files through file
 * dialogs. Preset name, preset load and colour changes write into the matching Preset of
 * dorrivioDMXScene1 and clear any pending undo.
 */
using Microsoft.Win32;
using Path = System.IO.Path;
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;

namespace BackingTrackWorkstation
{
    //-------------------------------------------------------
    // W I N D O W S  := D M X  F U N C T I O N S
    //-------------------------------------------------------

    /// <summary>
    /// Main Window DMX functions
    /// </summary>
    public partial class dorrivioWinEditMain : Window
    {

        //--------------------------------------
        //DEVICE FUNCTION
        //--------------------------------------

        /// <summary>
        /// Update Shutter Channel
        /// </summary>
        private void TxtShutterChannel_LostFocus(object sender, RoutedEventArgs e)
        {
            // While the box is disabled its text is being set by code, so the handler returns at
            // once and does nothing.
            if (txtShutterChannel.IsEnabled == false) return;
            // With no devices configured there is nothing to edit, so the input controls are
            // disabled.
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            // SelectedIndex is -1 when the list has no selection, which also disables editing.
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            // The list shows more entries than AppConfig.DMX reports devices, so indexing
            // DMXDevice with this value is not allowed.
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }
            // The box is disabled around the write so that change handlers that check IsEnabled
            // ignore this text update.
            txtShutterChannel.IsEnabled = false;
            // The channel is stored zero-based but shown one-based: a stored iShutterChannel of 4
            // displays as "5".
            txtShutterChannel.Text = (AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterChannel + 1).ToString();
            txtShutterChannel.IsEnabled = true;
        }

            /// <summary>
            /// Shutter Min Text Update
            /// </summary>
            private void TxtShutterMin_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The LostFocus handler and other code disable the box while they write Text, and this
            // early return keeps those writes from being treated as user edits.
            if (txtShutterMin.IsEnabled == false) return;
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            // Text that does not parse as an integer, such as "" or "1a", is ignored and leaves
            // the stored value as it was. A parsed value is clamped to the DMX range, so "300"
            // stores 255 and "-5" stores 0.
            if (Int32.TryParse(txtShutterMin.Text, out int iTmp))
            {
                iTmp = (iTmp < 0 ? 0 : iTmp);
                iTmp = (iTmp > 255 ? 255 : iTmp);

                // An undo object is built from the venue settings before the change. Each edit
                // that parses replaces the previous undo object, so undo goes back only to the
                // state before the latest accepted edit.
                dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
                undoMode = dorrivioUndoMode.DMXVenueSettings;
                mnuUndo.Header = "Undo DMX Venue Settings Change";
                mnuUndo.IsEnabled = true;

                // The clamped value goes straight into the selected device, so the box may still
                // show "300" while 255 is stored. TxtShutterMin_LostFocus later shows the stored
                // value in the box.
                AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMin = iTmp;

                // The scene is redrawn at once so that the new limit is visible.
                ShowScene();
            }
        }
        /// <summary>
        /// The button does not write to the device itself. It sets the box text, and that raises
        /// TxtShutterMin_TextChanged, which clamps the value, records undo and stores it. If the
        /// box is disabled, that handler returns early and the stored value does not change.
        /// </summary>
        private void CmdUpShutterMin_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }
            // The step stops at 255, the highest DMX value.
            if (AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMin >= 255) return;
            txtShutterMin.Text = (AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMin + 1).ToString();
        }

        /// <summary>
        /// The step goes down through the text box and TxtShutterMin_TextChanged, in the same way
        /// as CmdUpShutterMin_Click.
        /// </summary>
        private void CmdDownShutterMin_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }
            // The step stops at 0: a stored value of 0 leaves the box unchanged.
            if (AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMin < 1) return;
            txtShutterMin.Text = (AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMin - 1).ToString();
        }

        /// <summary>
        /// Update Shutter Min
        /// </summary>
        private void TxtShutterMin_LostFocus(object sender, RoutedEventArgs e)
        {
            // When focus leaves, the box is set back to the stored value. This replaces text that
            // did not parse and shows the clamped number, for example "300" becomes "255".
            if (txtShutterMin.IsEnabled == false) return;
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }
            // The box is disabled around the write so that TxtShutterMin_TextChanged returns early
            // and does not build a new undo object for a value that is already stored.
            txtShutterMin.IsEnabled = false;
            txtShutterMin.Text = AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMin.ToString();
            txtShutterMin.IsEnabled = true;
        }


        /// <summary>
        /// Shutter Max Text Update
        /// </summary>
        private void TxtShutterMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The checks and clamping match TxtShutterMin_TextChanged, but the value is stored in
            // iShutterMax. BtnSelectColor_Click writes iShutterMax to the shutter channel when it
            // opens the shutter for a colour.
            if (txtShutterMax.IsEnabled == false) return;
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            // Text that does not parse is ignored. A parsed value is clamped to 0..255, so "256"
            // stores 255.
            if (Int32.TryParse(txtShutterMax.Text, out int iTmp))
            {
                iTmp = (iTmp < 0 ? 0 : iTmp);
                iTmp = (iTmp > 255 ? 255 : iTmp);

                // As with the minimum, the undo object is built from the venue settings as they
                // were before this edit.
                dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
                undoMode = dorrivioUndoMode.DMXVenueSettings;
                mnuUndo.Header = "Undo DMX Venue Settings Change";
                mnuUndo.IsEnabled = true;

                AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMax = iTmp;

                ShowScene();
            }
        }
        /// <summary>
        /// The value is raised through the text box, so TxtShutterMax_TextChanged does the
        /// clamping, the undo object and the redraw.
        /// </summary>
        private void CmdUpShutterMax_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }
            // At 255 the step does nothing.
            if (AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMax >= 255) return;
            txtShutterMax.Text = (AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMax + 1).ToString();
        }

        /// <summary>
        /// The value is lowered through the text box, in the same way as the up button.
        /// </summary>
        private void CmdDownShutterMax_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }
            // At 0 the step does nothing.
            if (AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMax < 1) return;
            txtShutterMax.Text = (AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMax - 1).ToString();
        }

        /// <summary>
        /// Update Shutter Max
        /// </summary>
        private void TxtShutterMax_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs when focus leaves the box and replaces the text with the stored iShutterMax.
            if (txtShutterMax.IsEnabled == false) return;
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }
            // The box is disabled during the write so that TxtShutterMax_TextChanged does not run
            // again.
            txtShutterMax.IsEnabled = false;
            txtShutterMax.Text = AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMax.ToString();
            txtShutterMax.IsEnabled = true;
        }

        /// <summary>
        /// Saves the selected device's settings to a file the user picks. The file name chosen also
        /// becomes the device's type name.
        /// </summary>
        private void MnuDeviceSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();

            string sFilter = dorrivioBTWConstants.DMXDeviceSettingsFileExtFilter;
            {
                // An "All files" entry is appended to the device settings filter.
                sFilter += "|All files (*.*)|*.*";
            }
            dlg.Filter = sFilter;
            // FilterIndex is one-based, so 1 selects the device settings filter, ahead of "All
            // files".
            dlg.FilterIndex = 1;
            dlg.OverwritePrompt = true;
            dlg.Title = "Save DMX Device...";

            //Only default to last directory if file exists
            if (File.Exists(AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename))
            {
                // FileInfo can throw on a malformed path. The error is shown, and the dialog still
                // opens with whatever was set before the exception.
                try
                {
                    dlg.InitialDirectory = new FileInfo(AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename).Directory.FullName;
                    // When the previous file exists, the suggested name comes from the device
                    // type, for example sType "Spot" gives "Spot" followed by the settings
                    // extension.
                    dlg.FileName = AppConfig.DMX.DMXDevice[iSelectedDevice].sType + dorrivioBTWConstants.DMXDeviceSettingsFileExt;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Filename: " + AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename + " Error: " + ex.Message, "File Directory Error...");
                }
            }
            else
            {
                // When there is no existing file, the dialog starts in the devices folder if it
                // exists, and otherwise in the application's base directory.
                if (Directory.Exists(AppConfig.BTWDMXDevicesFolder))
                {
                    dlg.InitialDirectory = AppConfig.BTWDMXDevicesFolder;
                }
                else
                {
                    dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                dlg.FileName = AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename + dorrivioBTWConstants.DMXDeviceSettingsFileExt;
            }

            // ShowDialog returns a nullable bool, and both false and null mean the user did not
            // confirm.
            bool? Result = dlg.ShowDialog();
            if (Result != true)
            {
                return;
            }

            // Save document
            string filename = dlg.FileName;

            // The file name and type are recorded before SaveSettings runs, so they change even if
            // the save fails.
            AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename = filename;
            // The device type is the file name without its folder or extension. A chosen file
            // "…\Wash.ext" sets sType to "Wash".
            AppConfig.DMX.DMXDevice[iSelectedDevice].sType = Path.GetFileNameWithoutExtension(filename);
            // The confirmation appears only when SaveSettings reports success. A failed save shows
            // no message here.
            if (AppConfig.DMX.DMXDevice[iSelectedDevice].SaveSettings(filename))
            {
                System.Windows.MessageBox.Show(AppConfig.DMX.DMXDevice[iSelectedDevice].sType + " has been saved");
            }

            // The new type is shown with the box disabled, the same pattern the shutter boxes use
            // to keep change handlers from treating the write as user input.
            txtDeviceType.IsEnabled = false;
            txtDeviceType.Text = AppConfig.DMX.DMXDevice[iSelectedDevice].sType;
            txtDeviceType.IsEnabled = true;
        }

        /// <summary>
        /// Replaces the selected device with settings loaded from a file. The device keeps its
        /// start channel.
        /// </summary>
        private void MnuDeviceSettingsLoad_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            // The start channel is read before the device object is replaced, because the loaded
            // settings overwrite the whole device and the start channel has to be put back
            // afterwards.
            int iStartChannel = AppConfig.DMX.DMXDevice[iSelectedDevice].iStartChannel;

            // Create OpenFileDialog 
            OpenFileDialog dlg = new OpenFileDialog();

            // Set filter for file extension and default file extension 
            string sFilter = dorrivioBTWConstants.DMXDeviceSettingsFileExtFilter;
            {
                sFilter += "|All files (*.*)|*.*";
            }
            dlg.Filter = sFilter;
            dlg.FilterIndex = 1;

            dlg.Title = "Load DMX Device...";

            //Only default to last directory if file exists
            if (File.Exists(AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename))
            {
                try
                {
                    dlg.InitialDirectory = new FileInfo(AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename).Directory.FullName;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Filename: " + AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename + " Error: " + ex.Message, "File Directory Error...");
                }
            }
            else
            {
                dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }

            // This block sets InitialDirectory and FileName again, so its choice is what the
            // dialog uses. An exception is shown, and the dialog still opens.
            try
            {
                if (File.Exists(AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename))
                {
                    dlg.InitialDirectory = new FileInfo(AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename).Directory.FullName;
                    string sTmpFilename = Path.GetFileNameWithoutExtension(AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename);
                    dlg.FileName = sTmpFilename + dorrivioBTWConstants.DMXDeviceSettingsFileExt;
                }
                else
                {
                    if (Directory.Exists(AppConfig.BTWDMXDevicesFolder))
                    {
                        dlg.InitialDirectory = AppConfig.BTWDMXDevicesFolder;
                    }
                    else
                    {
                        dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    dlg.FileName = AppConfig.DMX.DMXDevice[iSelectedDevice].sSettingsFilename + dorrivioBTWConstants.DMXDeviceSettingsFileExt;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error: " + ex.Message, "File Directory Error...");
            }

            bool? Result = dlg.ShowDialog();
            if (Result != true)
            {
                return;
            }

            string filename = dlg.FileName;

            FileInfo FI = new FileInfo(filename);

            // The file is loaded into a separate device object. If LoadSettings returns false the
            // method returns, and the config, the undo state and the scene are left unchanged.
            dorrivioDMXdevice TmpDMXDevice = new dorrivioDMXdevice();
            //Load Settings File For Device
            if (TmpDMXDevice.LoadSettings(filename) == false) return;

            //Undo Setup
            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            // An undo object is built only after a successful load, from the venue settings as
            // they were before the replacement.
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;

            // The loaded object takes the device's slot in the array.
            AppConfig.DMX.DMXDevice[iSelectedDevice] = TmpDMXDevice;
            // The start channel read at the top is restored, so the loaded settings do not change
            // where the device sits in the DMX universe.
            AppConfig.DMX.DMXDevice[iSelectedDevice].iStartChannel = iStartChannel;
            // The devices are sorted after the replacement. The index selected again below is the
            // index from before the sort.
            AppConfig.DMX.SortDMXDeviceByChannel();

            // A new scene is built from the updated venue settings and replaces dorrivioDMXScene1.
            dorrivioDMXScene1 = new dorrivioDMXScene(AppConfig.DMX);

            _updateDMXDeviceList();
            _updateDMXChannelList();
            // The selection is set after both lists are rebuilt, so the panel shows the device at
            // this index again.
            lstDMXDevices.SelectedIndex = iSelectedDevice;

            ShowScene();
        }

        //--------------------------------------
        //PRESET FUNCTION
        //--------------------------------------

        private void TxtPresetName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // bUpdatingDMXChannelList is set while the lists are being filled from code. In that
            // case the text change is not a user edit and is ignored.
            if (bUpdatingDMXChannelList) return;
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            // Preset edits are not covered by the venue settings undo, so any pending undo is
            // dropped and the menu item is disabled.
            undoMode = dorrivioUndoMode.None;
            mnuUndo.Header = "No Undo Available";
            mnuUndo.IsEnabled = false;

            // The name is stored on every keystroke into the scene's preset for this device.
            dorrivioDMXScene1.Preset[iSelectedDevice].sName = txtPresetName.Text;

            // The device list is rebuilt so that it shows the new name. The list is disabled while
            // it is rebuilt and its selection is set again.
            lstDMXDevices.IsEnabled = false;
            _updateDMXDeviceList();
            lstDMXDevices.SelectedIndex = iSelectedDevice;
            lstDMXDevices.IsEnabled = true;
        }

        /// <summary>
        /// Saves the selected device's current preset values from dorrivioDMXScene1 to a file.
        /// </summary>
        private void MnuSavePreset_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();

            // The preset filter gets the same "All files" entry as the device settings dialogs.
            string sFilter = dorrivioBTWConstants.DMXPresetFileExtFilter;
            {
                sFilter += "|All files (*.*)|*.*";
            }
            dlg.Filter = sFilter;
            dlg.FilterIndex = 1;
            dlg.OverwritePrompt = true;
            dlg.Title = "Save DMX Device Preset..";
            //Only default to last directory if file exists
            if (File.Exists(dorrivioDMXScene1.Preset[iSelectedDevice].sFilename))
            {
                try
                {
                    dlg.InitialDirectory = new FileInfo(dorrivioDMXScene1.Preset[iSelectedDevice].sFilename).Directory.FullName;
                    string sTmpFilename = dorrivioDMXScene1.Preset[iSelectedDevice].sFilename;
                    dlg.FileName = sTmpFilename + dorrivioBTWConstants.DMXPresetFileExt;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Filename: " + dorrivioDMXScene1.Preset[iSelectedDevice].sFilename + " Error: " + ex.Message, "File Directory Error...");
                }
            }
            else
            {
                // With no existing preset file, the dialog starts in the preset folder, or in the
                // base directory if that folder is missing.
                if (Directory.Exists(AppConfig.BTWDMXDevicePresetFolder))
                {
                    dlg.InitialDirectory = AppConfig.BTWDMXDevicePresetFolder;
                }
                else
                {
                    dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                dlg.FileName = dorrivioDMXScene1.Preset[iSelectedDevice].sFilename + dorrivioBTWConstants.DMXPresetFileExt;
            }

            // FileName is set again here, so this name replaces any set above. It is the device
            // type, "_", and the preset name, with "_NewPreset" used for an empty name. Type
            // "Spot" and name "Red" give "Spot_Red" plus the preset extension, and an empty name
            // gives "Spot__NewPreset".
            string sNamePart = "_NewPreset";
            if (dorrivioDMXScene1.Preset[iSelectedDevice].sName != "") sNamePart = dorrivioDMXScene1.Preset[iSelectedDevice].sName;
            dlg.FileName = AppConfig.DMX.DMXDevice[iSelectedDevice].sType + "_" + sNamePart + dorrivioBTWConstants.DMXPresetFileExt;

            // Any result other than true cancels, and the preset is left unchanged.
            bool? Result = dlg.ShowDialog();
            if (Result != true)
            {
                return;
            }

            // Save document
            string filename = dlg.FileName;

            //Store Preset File
            dorrivioDMXScene1.Preset[iSelectedDevice].sFilename = filename;
            // The preset's sFilename was updated before Save runs, so it holds the new path even
            // if Save returns false. The confirmation appears only on success.
            if (dorrivioDMXScene1.Preset[iSelectedDevice].Save(filename))
            {
                System.Windows.MessageBox.Show(dorrivioDMXScene1.Preset[iSelectedDevice].sName + " has been saved");
            }

            // The device list is rebuilt and the same device is selected again.
            _updateDMXDeviceList();
            lstDMXDevices.SelectedIndex = iSelectedDevice;
        }

        /// <summary>
        /// Loads preset values from a file into the selected device's preset in the current scene.
        /// </summary>
        private void MnuLoadPreset_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            int iStartChannel = AppConfig.DMX.DMXDevice[iSelectedDevice].iStartChannel;

            // Create OpenFileDialog 
            OpenFileDialog dlg = new OpenFileDialog();

            // Set filter for file extension and default file extension 
            string sFilter = dorrivioBTWConstants.DMXPresetFileExtFilter;
            {
                sFilter += "|All files (*.*)|*.*";
            }
            dlg.Filter = sFilter;
            dlg.FilterIndex = 1;

            dlg.Title = "Load DMX Device Preset...";

            //Only default to last directory if file exists
            try
            {
                // FileInfo or the folder check can throw. The error is shown, and the dialog still
                // opens.
                if (File.Exists(dorrivioDMXScene1.Preset[iSelectedDevice].sFilename))
                {
                    dlg.InitialDirectory = new FileInfo(dorrivioDMXScene1.Preset[iSelectedDevice].sFilename).Directory.FullName;
                    string sTmpFilename = Path.GetFileNameWithoutExtension(dorrivioDMXScene1.Preset[iSelectedDevice].sFilename);
                    dlg.FileName = sTmpFilename + dorrivioBTWConstants.DMXPresetFileExt;
                }
                else
                {
                    if (Directory.Exists(AppConfig.BTWDMXDevicePresetFolder))
                    {
                        dlg.InitialDirectory = AppConfig.BTWDMXDevicePresetFolder;
                    }
                    else
                    {
                        dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    dlg.FileName = dorrivioDMXScene1.Preset[iSelectedDevice].sFilename + dorrivioBTWConstants.DMXPresetFileExt;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error: " + ex.Message, "File Directory Error...");
            }

            //Show Dialog
            bool? Result = dlg.ShowDialog();
            if (Result != true)
            {
                return;
            }

            string filename = dlg.FileName;

            //Load Settings
            FileInfo fileInfo = new FileInfo(filename);

            //Create a new array
            dorrivioDMXPreset TmpPreset = new dorrivioDMXPreset(AppConfig.DMX.DMXDevice[iSelectedDevice].iNumChannels);

            //Load Preset File For Device
            if (TmpPreset.Load(filename) == false) return;

            // TmpPreset was created with the device's channel count, and Load can leave it with a
            // different count. A mismatch asks the user, and Cancel returns with the scene
            // unchanged.
            if (TmpPreset.iNumChannels != AppConfig.DMX.DMXDevice[iSelectedDevice].iNumChannels)
            {
                if (System.Windows.MessageBox.Show("DMX Preset file contains a different number of DMX channels than in the selected DMX Device. Do you want to continue loading the preset?", "DMX Device Mismatch...", MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;
            }
            // Undo is cleared only after the user has confirmed, because preset loads are not
            // covered by the venue settings undo.
            undoMode = dorrivioUndoMode.None;
            mnuUndo.Header = "No Undo Available";
            mnuUndo.IsEnabled = false;

            // The preset's name comes from the file even when the channel counts differ.
            dorrivioDMXScene1.Preset[iSelectedDevice].sName = TmpPreset.sName;

            // Only channels that exist in both the device and the file are copied. With 8 device
            // channels and a 6-channel preset, channels 0–5 are replaced and 6–7 keep their
            // values. With a 10-channel preset, only 0–7 are copied.
            for (int iChannel = 0; iChannel < AppConfig.DMX.DMXDevice[iSelectedDevice].iNumChannels; iChannel++)
            {
                if (iChannel < TmpPreset.iNumChannels)
                {
                    dorrivioDMXScene1.Preset[iSelectedDevice].DMXValue[iChannel] = TmpPreset.DMXValue[iChannel];
                }
            }

            _updateDMXDeviceList();
            // The scene is flagged as changed so that it can be saved later.
            _setDMXSceneSaveNeeded(true);
            lstDMXDevices.SelectedIndex = iSelectedDevice;
            ShowScene();

        }

        //--------------------------------------
        //COLOUR FUNCTION
        //--------------------------------------

        /// <summary>
        /// The colour the current scene gives the device's R, G and B channels. A colour channel
        /// that lies beyond the device's channel count shows as 0.
        /// </summary>
        private System.Windows.Media.Color GetDMXDeviceColor(int iDeviceIndex)
        {
            // FromRgb gives opaque black, so a colour channel that is skipped stays 0.
            System.Windows.Media.Color tmpColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
            // Each colour channel index is checked against the device's channel count before it is
            // used as an index into DMXValue.
            if (AppConfig.DMX.DMXDevice[iDeviceIndex].iRChannel < AppConfig.DMX.DMXDevice[iDeviceIndex].iNumChannels)
            {
                tmpColor.R = dorrivioDMXScene1.Preset[iDeviceIndex].DMXValue[AppConfig.DMX.DMXDevice[iDeviceIndex].iRChannel];
            }
            if (AppConfig.DMX.DMXDevice[iDeviceIndex].iGChannel < AppConfig.DMX.DMXDevice[iDeviceIndex].iNumChannels)
            {
                tmpColor.G = dorrivioDMXScene1.Preset[iDeviceIndex].DMXValue[AppConfig.DMX.DMXDevice[iDeviceIndex].iGChannel];
            }
            if (AppConfig.DMX.DMXDevice[iDeviceIndex].iBChannel < AppConfig.DMX.DMXDevice[iDeviceIndex].iNumChannels)
            {
                tmpColor.B = dorrivioDMXScene1.Preset[iDeviceIndex].DMXValue[AppConfig.DMX.DMXDevice[iDeviceIndex].iBChannel];
            }
            return tmpColor;
        }

        private void UpdateColorPicker(int iDeviceIndex)
        {
            // The button is disabled first and turned on again only when the RGB checkbox is
            // ticked.
            btnSelectColor.IsEnabled = false;
            //RGB COLOR BUTTON
            if (AppConfig.DMX.DMXDevice[iDeviceIndex].bRGB)
            {
                // Only RGB devices refresh the button colour. For other devices the button keeps
                // its previous background.
                btnSelectColor.Background = new SolidColorBrush(GetDMXDeviceColor(iDeviceIndex));
            }

            // IsChecked is a nullable bool, so both unchecked and indeterminate leave the button
            // disabled.
            if (chkDMXRGB.IsChecked == true)
            {
                btnSelectColor.IsEnabled = true;
            }
        }

        /// <summary>
        /// Lets the user pick a colour for the selected device. For RGB devices the colour is
        /// written into the scene's preset values, and the preset is named after the colour.
        /// </summary>
        private void BtnSelectColor_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0)
            {
                DisableDeviceSettingsInput();
                return;
            }
            int iSelectedDevice = lstDMXDevices.SelectedIndex;
            if (iSelectedDevice >= AppConfig.DMX.iNumDMXDevices)
            {
                System.Windows.MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }
            // The starting colour is read back from the button, so this needs Background to be a
            // SolidColorBrush, as set by UpdateColorPicker. Any other brush type makes this cast
            // throw.
            System.Windows.Media.Color clrColor = ((SolidColorBrush)btnSelectColor.Background).Color;
            this.dorrivioColorPicker1 = new dorrivioColorPicker(clrColor);


            // ShowDialog blocks until the picker closes, and any DialogResult other than true
            // leaves the preset unchanged.
            this.dorrivioColorPicker1.ShowDialog();
            if (this.dorrivioColorPicker1.DialogResult != true)
            {
                return;
            }

            // Colour changes edit the scene preset, which the venue settings undo does not cover,
            // so undo is cleared.
            undoMode = dorrivioUndoMode.None;
            mnuUndo.Header = "No Undo Available";
            mnuUndo.IsEnabled = false;

            //RGB COLOUR
            if (AppConfig.DMX.DMXDevice[iSelectedDevice].bRGB)
            {
                // Each colour component is written only if its channel index lies within the
                // device's channel count.
                if (AppConfig.DMX.DMXDevice[iSelectedDevice].iRChannel < AppConfig.DMX.DMXDevice[iSelectedDevice].iNumChannels)
                {
                    dorrivioDMXScene1.Preset[iSelectedDevice].DMXValue[AppConfig.DMX.DMXDevice[iSelectedDevice].iRChannel] = dorrivioColorPicker1.Color1.R;
                }
                if (AppConfig.DMX.DMXDevice[iSelectedDevice].iGChannel < AppConfig.DMX.DMXDevice[iSelectedDevice].iNumChannels)
                {
                    dorrivioDMXScene1.Preset[iSelectedDevice].DMXValue[AppConfig.DMX.DMXDevice[iSelectedDevice].iGChannel] = dorrivioColorPicker1.Color1.G;
                }
                if (AppConfig.DMX.DMXDevice[iSelectedDevice].iBChannel < AppConfig.DMX.DMXDevice[iSelectedDevice].iNumChannels)
                {
                    dorrivioDMXScene1.Preset[iSelectedDevice].DMXValue[AppConfig.DMX.DMXDevice[iSelectedDevice].iBChannel] = dorrivioColorPicker1.Color1.B;
                }
                // On devices with a shutter, the shutter channel is set to iShutterMax so the new
                // colour is visible. iShutterMax is kept within 0..255 by its text handler, so the
                // byte cast keeps the value.
                if (AppConfig.DMX.DMXDevice[iSelectedDevice].bShutter)
                {
                    //Open Shutter for colour
                    if (AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterChannel < AppConfig.DMX.DMXDevice[iSelectedDevice].iNumChannels)
                    {
                        dorrivioDMXScene1.Preset[iSelectedDevice].DMXValue[AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterChannel] = (byte)AppConfig.DMX.DMXDevice[iSelectedDevice].iShutterMax;
                    }
                }
            }

            // The preset name takes the colour name even for devices that are not RGB, where no
            // channel values changed.
            dorrivioDMXScene1.Preset[iSelectedDevice].sName = dorrivioColorPicker1.ColorName;

            _updateDMXDeviceList();
            lstDMXDevices.SelectedIndex = iSelectedDevice;
            ShowScene();
            // The scene is flagged as needing a save after the list and the scene view are
            // refreshed.
            _setDMXSceneSaveNeeded(true);
        }

    }
}
