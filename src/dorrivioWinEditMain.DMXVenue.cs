/*
 * Drives the DMX lighting panel of the editor window: it picks the controller, its type, signal
 * speed and brightness, switches output and blackout on and off, edits the venue name, and loads
 * and saves venue settings and scenes. The controls' IsEnabled flag doubles as a guard. Code
 * disables a control, sets its value, then re-enables it, and every change handler returns at once
 * while its control is disabled, so a value set by code is not taken as a user edit. User edits
 * first copy AppConfig.DMX into dorrivioVenueDMXSettingsUndo and switch the undo menu on, then
 * write the new value into AppConfig.DMX. ShowScene sends the current scene to dorrivioDMX1 only
 * while chkDMXOn is checked.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BackingTrackWorkstation
{
    public partial class dorrivioWinEditMain : Window
    {
        /// <summary>
        /// Pushes AppConfig.DMX into the controls. The stored controller is reused only if its
        /// index is inside the list and the name at that index still matches. For example, a stored
        /// index of 2 in a two-item list, or a different name at index 2, falls back to item 0.
        /// </summary>
        private void applyVenueDMXSettings()
        {
            // Disabling every input first mutes the selection handlers, so the assignments below
            // neither replace the undo snapshot nor write back into AppConfig.DMX.
            disableDMXInput();
            if (AppConfig.DMX.iControllerIndex < cmbDMXController.Items.Count && AppConfig.DMX.sControllerName == (string)cmbDMXController.Items[AppConfig.DMX.iControllerIndex])
            {
                cmbDMXController.SelectedIndex = AppConfig.DMX.iControllerIndex;
                cmbDMXControllerType.IsEnabled = false;
                // The type combo is already disabled here, so
                // CmbDMXControllerType_SelectionChanged returns without touching config.
                cmbDMXControllerType.SelectedItem = AppConfig.DMX.ControllerType;
                cmbDMXControllerType.IsEnabled = true;
                // Both helpers clamp or normalise the stored value and guard their own controls
                // while setting them.
                setSignalSpeed(AppConfig.DMX.iSignalSpeed);
                setDMXBrightness(AppConfig.DMX.DMXBrightness);
                enableDMXInput();
            }
            else
            {
                // With an empty controller list nothing is selected and the stored controller is
                // kept, but the inputs are still re-enabled.
                if (cmbDMXController.Items.Count > 0)
                {
                    // List is long enough, select item 0
                    cmbDMXController.SelectedIndex = 0;
                    // The controller combo is disabled here, so its handler does not run; the
                    // fallback choice is written to config directly instead.
                    AppConfig.DMX.iControllerIndex = 0;
                    AppConfig.DMX.sControllerName = (string)cmbDMXController.Items[0];
                    cmbDMXControllerType.SelectedItem = AppConfig.DMX.ControllerType;
                }
                enableDMXInput();
            }
        }

        /// <summary>
        /// Opens the driver and starts output on the selected controller, returning true only when
        /// StartDMX succeeds. Every failure path closes the driver, unchecks chkDMXOn and
        /// re-enables the inputs. When chkDMXOn is enabled, unchecking it also runs
        /// ChkDMXOn_Unchecked.
        /// </summary>
        private bool startDMX()
        {
            // A failed Init shows no message; only the checkbox goes back to unchecked.
            if (!dorrivioDMX1.Init())
            {
                dorrivioDMX1.Close();
                chkDMXOn.IsChecked = false;
                enableDMXInput();
                return false;
            }
            if (dorrivioDMX1.GetFTDI_DeviceCount() < 1)
            {
                dorrivioDMX1.Close();
                System.Windows.MessageBox.Show("No DMX Controllers Found");
                chkDMXOn.IsChecked = false;
                enableDMXInput();
                return false;
            }

            // Type, speed and blackout are set before StartDMX, so the device starts with them
            // already in place.
            dorrivioDMX1.SetDMXType((dorrivioDMX.DMX_TYPE)cmbDMXControllerType.SelectedItem);
            dorrivioDMX1.SetSignalSpeed(AppConfig.DMX.iSignalSpeed);
            if (chkDMXBlackout.IsChecked == true)
            {
                dorrivioDMX1.SetBlackout(true);
            }
            else
            {
                dorrivioDMX1.SetBlackout(false);
            }

            // The combo's position is passed as the device index.
            if (!dorrivioDMX1.StartDMX(cmbDMXController.SelectedIndex))
            {
                dorrivioDMX1.Close();
                System.Windows.MessageBox.Show("Could not start DMX controller: " + cmbDMXController.SelectedItem.ToString());
                chkDMXOn.IsChecked = false;
                enableDMXInput();
                return false;
            }

            // The checkbox is disabled while it is set, so ChkDMXOn_Checked does not call startDMX
            // a second time.
            chkDMXOn.IsEnabled = false;
            chkDMXOn.IsChecked = true;
            chkDMXOn.IsEnabled = true;
            chkDMXBlackout.IsEnabled = true;
            // While output runs, the controller choice and list refresh are locked and the
            // controller type stays editable.
            btnDMXListRefresh.IsEnabled = false;
            cmbDMXController.IsEnabled = false;
            cmbDMXControllerType.IsEnabled = true;
            // The config flag is set only on success; ChkDMXOn_Unchecked clears it.
            AppConfig.DMX.bDMXon = true;
            return true;
        }

        /// <summary>
        /// Closes the driver and unlocks the inputs; the caller is left to clear
        /// AppConfig.DMX.bDMXon.
        /// </summary>
        private void stopDMX()
        {
            dorrivioDMX1.Close();
            enableDMXInput();
        }

        /// <summary>
        /// Disables every DMX settings control, which also silences their change handlers until
        /// enableDMXInput runs.
        /// </summary>
        private void disableDMXInput()
        {
            chkDMXOn.IsEnabled = false;
            chkDMXBlackout.IsEnabled = false;
            btnDMXListRefresh.IsEnabled = false;
            cmbDMXController.IsEnabled = false;
            cmbDMXControllerType.IsEnabled = false;
            cmbDMXSignalSpeed.IsEnabled = false;
            btnSettingsDefaultDMXBrightness.IsEnabled = false;
            txtSettingsDMXBrightness.IsEnabled = false;
            sldSettingsDMXBrightness.IsEnabled = false;
        }

        private void enableDMXInput()
        {
            chkDMXOn.IsEnabled = true;
            chkDMXBlackout.IsEnabled = true;
            btnDMXListRefresh.IsEnabled = true;
            cmbDMXController.IsEnabled = true;
            cmbDMXControllerType.IsEnabled = true;
            cmbDMXSignalSpeed.IsEnabled = true;
            btnSettingsDefaultDMXBrightness.IsEnabled = true;
            txtSettingsDMXBrightness.IsEnabled = true;
            sldSettingsDMXBrightness.IsEnabled = true;
        }

        /// <summary>
        /// A user choice of controller stores the new index and name and the current type, after
        /// taking an undo snapshot.
        /// </summary>
        private void CmbDMXController_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!cmbDMXController.IsEnabled)
            {
                return;
            }

            // The snapshot is taken before the new values are written, so Undo returns to the
            // prior state. Each edit replaces the previous snapshot, so only one step can be
            // undone.
            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;

            AppConfig.DMX.iControllerIndex = cmbDMXController.SelectedIndex;
            AppConfig.DMX.sControllerName = (string)cmbDMXController.SelectedItem;
            AppConfig.DMX.ControllerType = (dorrivioDMX.DMX_TYPE)cmbDMXControllerType.SelectedItem;
        }

        private void CmbDMXControllerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!cmbDMXControllerType.IsEnabled)
            {
                return;
            }

            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;

            // SelectedItem can be null, for example when the type list has no selection, so only a
            // real selection is stored.
            if (cmbDMXControllerType.SelectedItem != null)
            {
                AppConfig.DMX.ControllerType = (dorrivioDMX.DMX_TYPE)cmbDMXControllerType.SelectedItem;
            }
        }

        /// <summary>
        /// ShowScene runs after startDMX. If the start failed, chkDMXOn is unchecked again and
        /// ShowScene sends nothing.
        /// </summary>
        private void ChkDMXOn_Checked(object sender, RoutedEventArgs e)
        {
            if (!chkDMXOn.IsEnabled)
            {
                return;
            }

            startDMX();
            ShowScene();
        }

        private void ChkDMXOn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!chkDMXOn.IsEnabled)
            {
                return;
            }

            stopDMX();
            AppConfig.DMX.bDMXon = false;
        }

        private void ChkDMXBlackout_Checked(object sender, RoutedEventArgs e)
        {
            if (!chkDMXBlackout.IsEnabled)
            {
                return;
            }

            // Blackout goes to the driver at once, and the timer makes the checkbox flash through
            // flashChkBlackout.
            dorrivioDMX1.SetBlackout(true);
            timerBlackoutFlash.Start();
        }

        private void ChkDMXBlackout_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!chkDMXBlackout.IsEnabled)
            {
                return;
            }

            // Lifting blackout resends the current scene. The brushes are reset because the timer
            // may have stopped on the red phase.
            dorrivioDMX1.SetBlackout(false);
            timerBlackoutFlash.Stop();
            ShowScene();
            chkDMXBlackout.Foreground = brshDMXBlackoutDefaultBrush;
            chkDMXBlackout.BorderBrush = brshDMXBlackoutDefaultBrush;
        }

        private void BtnDMXListRefresh_Click(object sender, RoutedEventArgs e)
        {
            enumerateDMXControllers();
        }

        /// <summary>
        /// Locks the reset button and blackout checkbox while the controller is being reopened.
        /// </summary>
        private void disableDMXControlInput()
        {
            btnResetDMXController.IsEnabled = false;
            chkDMXBlackout.IsEnabled = false;
        }

        /// <summary>
        /// The reset button is re-enabled only while DMX output is switched on; blackout is always
        /// re-enabled.
        /// </summary>
        private void enableDMXControlInput()
        {
            if (bDMXon())
            {
                btnResetDMXController.IsEnabled = true;
            }
            chkDMXBlackout.IsEnabled = true;
        }

        /// <summary>
        /// Brings the blackout checkbox and its flashing in line with the driver's blackout state
        /// without running the checkbox handlers.
        /// </summary>
        private void setChkDMXBlackout()
        {
            chkDMXBlackout.IsEnabled = false;
            if (dorrivioDMX1.GetBlackout() == true)
            {
                chkDMXBlackout.IsChecked = true;
                timerBlackoutFlash.Start();
            }
            else
            {
                chkDMXBlackout.IsChecked = false;
                timerBlackoutFlash.Stop();
                chkDMXBlackout.Foreground = brshDMXBlackoutDefaultBrush;
                chkDMXBlackout.BorderBrush = brshDMXBlackoutDefaultBrush;
            }
            chkDMXBlackout.IsEnabled = true;
        }

        /// <summary>
        /// Timer tick for the blackout flash. The test compares brush references, so only the exact
        /// brshDMXBlackoutDefaultBrush instance counts as the default phase, and each switch to red
        /// creates a new brush.
        /// </summary>
        private void flashChkBlackout(object sender, EventArgs e)
        {
            if (chkDMXBlackout.Foreground == brshDMXBlackoutDefaultBrush)
            {
                System.Windows.Media.Brush brshBlackoutRed = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                chkDMXBlackout.Foreground = brshBlackoutRed;
                chkDMXBlackout.BorderBrush = brshBlackoutRed;
            }
            else
            {
                chkDMXBlackout.Foreground = brshDMXBlackoutDefaultBrush;
                chkDMXBlackout.BorderBrush = brshDMXBlackoutDefaultBrush;
            }
        }

        /// <summary>
        /// Closes and reopens the running controller with the same device index and type, and
        /// reapplies blackout from the checkbox. A failure leaves chkDMXOn checked and re-enables
        /// the controls.
        /// </summary>
        private void BtnResetDMXController_Click(object sender, RoutedEventArgs e)
        {
            if (!bDMXon())
            {
                return;
            }

            // Type and device index are read from the driver before Close, so the same device and
            // type are restarted.
            dorrivioDMX.DMX_TYPE CurrentType = dorrivioDMX1.GetDMXType();
            int CurrentDMXControllerIndex = dorrivioDMX1.GetFTDI_DeviceIndex();
            disableDMXControlInput();
            dorrivioDMX1.Close();
            if (!dorrivioDMX1.Init())
            {
                dorrivioDMX1.Close();
                enableDMXControlInput();
                return;
            }
            if (dorrivioDMX1.GetFTDI_DeviceCount() < 1)
            {
                dorrivioDMX1.Close();
                System.Windows.MessageBox.Show("No DMX Controllers Found");
                enableDMXControlInput();
                return;
            }

            dorrivioDMX1.SetDMXType(CurrentType);
            if (chkDMXBlackout.IsChecked == true)
            {
                dorrivioDMX1.SetBlackout(true);
            }
            else
            {
                dorrivioDMX1.SetBlackout(false);
            }
            if (!dorrivioDMX1.StartDMX(CurrentDMXControllerIndex))
            {
                dorrivioDMX1.Close();
                System.Windows.MessageBox.Show("Could not restart DMX controller");
                enableDMXControlInput();
                return;
            }

            // The button caption is restored only after a successful restart.
            btnResetDMXController.Content = " Reset DMX Controller ";
            enableDMXControlInput();
            ShowScene();
        }

        /// <summary>
        /// The order of the items fixes the index mapping used by setSignalSpeed: index 0 is 60, 5
        /// is 20 and 8 is 12. The combo stays disabled while it is filled so its handler does not
        /// fire.
        /// </summary>
        private void initSignalSpeedComboBox(int iSpeed)
        {
            cmbDMXSignalSpeed.IsEnabled = false;
            cmbDMXSignalSpeed.Items.Clear();
            cmbDMXSignalSpeed.Items.Add(60);
            cmbDMXSignalSpeed.Items.Add(50);
            cmbDMXSignalSpeed.Items.Add(40);
            cmbDMXSignalSpeed.Items.Add(30);
            cmbDMXSignalSpeed.Items.Add(24);
            cmbDMXSignalSpeed.Items.Add(20);
            cmbDMXSignalSpeed.Items.Add(18);
            cmbDMXSignalSpeed.Items.Add(16);
            cmbDMXSignalSpeed.Items.Add(12);
            setSignalSpeed(iSpeed);
            cmbDMXSignalSpeed.IsEnabled = true;
        }

        /// <summary>
        /// Maps a speed to its combo index and stores it. Any value not in the list falls back to
        /// 20 at index 5. For example, 24 selects index 4, while 25 ends as 20 at index 5.
        /// </summary>
        private void setSignalSpeed(int iSpeed)
        {
            cmbDMXSignalSpeed.IsEnabled = false;
            AppConfig.DMX.iSignalSpeed = 20;
            cmbDMXSignalSpeed.SelectedIndex = 5;
            if (iSpeed == 60)
            {
                AppConfig.DMX.iSignalSpeed = 60;
                cmbDMXSignalSpeed.SelectedIndex = 0;
            }
            if (iSpeed == 50)
            {
                AppConfig.DMX.iSignalSpeed = 50;
                cmbDMXSignalSpeed.SelectedIndex = 1;
            }
            if (iSpeed == 40)
            {
                AppConfig.DMX.iSignalSpeed = 40;
                cmbDMXSignalSpeed.SelectedIndex = 2;
            }
            if (iSpeed == 30)
            {
                AppConfig.DMX.iSignalSpeed = 30;
                cmbDMXSignalSpeed.SelectedIndex = 3;
            }
            if (iSpeed == 24)
            {
                AppConfig.DMX.iSignalSpeed = 24;
                cmbDMXSignalSpeed.SelectedIndex = 4;
            }
            if (iSpeed == 18)
            {
                AppConfig.DMX.iSignalSpeed = 18;
                cmbDMXSignalSpeed.SelectedIndex = 6;
            }
            if (iSpeed == 16)
            {
                AppConfig.DMX.iSignalSpeed = 16;
                cmbDMXSignalSpeed.SelectedIndex = 7;
            }
            if (iSpeed == 12)
            {
                AppConfig.DMX.iSignalSpeed = 12;
                cmbDMXSignalSpeed.SelectedIndex = 8;
            }
            // The combo handler is silenced here, so the speed is sent to the driver directly.
            dorrivioDMX1.SetSignalSpeed(AppConfig.DMX.iSignalSpeed);
            cmbDMXSignalSpeed.IsEnabled = true;
        }

        /// <summary>
        /// Clamps brightness to 0..1. The slider shows percent and the text box shows the truncated
        /// integer, for example 0.456 gives slider 45.6 and text "45".
        /// </summary>
        private void setDMXBrightness(double Brightness)
        {
            txtSettingsDMXBrightness.IsEnabled = false;
            sldSettingsDMXBrightness.IsEnabled = false;
            if (Brightness < 0)
            {
                Brightness = 0;
            }
            if (Brightness > 1)
            {
                Brightness = 1;
            }
            sldSettingsDMXBrightness.Value = Brightness * 100;
            int iValue = (int)(Brightness * 100);
            txtSettingsDMXBrightness.Text = iValue.ToString();
            AppConfig.DMX.DMXBrightness = Brightness;
            sldSettingsDMXBrightness.IsEnabled = true;
            txtSettingsDMXBrightness.IsEnabled = true;
        }

        /// <summary>
        /// The combo items are boxed ints added by initSignalSpeedComboBox, so the unboxing cast
        /// matches.
        /// </summary>
        private void CmbDMXSignalSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!cmbDMXSignalSpeed.IsEnabled)
            {
                return;
            }

            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;

            int iSpeed = (int)cmbDMXSignalSpeed.SelectedItem;
            AppConfig.DMX.iSignalSpeed = iSpeed;
            dorrivioDMX1.SetSignalSpeed(iSpeed);
        }

        /// <summary>
        /// Each key release that leaves a whole number from 0 to 100 applies at once; typing "7"
        /// then "75" applies 7% and then 75%. Invalid text is reported only on Enter, and the box
        /// then goes back to the stored brightness.
        /// </summary>
        private void txtSettingsDMXBrightness_KeyUp(object sender, KeyEventArgs e)
        {
            if (Int32.TryParse(txtSettingsDMXBrightness.Text, out int iTextValue) && iTextValue >= 0 && iTextValue <= 100)
            {
                AppConfig.DMX.DMXBrightness = (double)iTextValue / 100;
                // The slider is disabled while moved so its ValueChanged handler does not rewrite
                // the text being typed.
                sldSettingsDMXBrightness.IsEnabled = false;
                sldSettingsDMXBrightness.Value = iTextValue;
                sldSettingsDMXBrightness.IsEnabled = true;

                ShowScene();
            }
            else
            {
                if (e.Key == Key.Enter)
                {
                    MessageBox.Show("Valid Input Range: 0 - 100");
                    txtSettingsDMXBrightness.IsEnabled = false;
                    int iBrightness = (int)(AppConfig.DMX.DMXBrightness * 100);
                    txtSettingsDMXBrightness.Text = iBrightness.ToString();
                    txtSettingsDMXBrightness.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// A slider move stores value/100 and shows the truncated percent, so 72.9 becomes text
        /// "72" while config keeps 0.729.
        /// </summary>
        private void sldSettingsDMXBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!sldSettingsDMXBrightness.IsEnabled)
            {
                return;
            }

            AppConfig.DMX.DMXBrightness = sldSettingsDMXBrightness.Value / 100;
            txtSettingsDMXBrightness.IsEnabled = false;
            int iValue = (int)(AppConfig.DMX.DMXBrightness * 100);
            txtSettingsDMXBrightness.Text = iValue.ToString();
            txtSettingsDMXBrightness.IsEnabled = true;
            ShowScene();
        }

        private void btnSettingsDefaultDMXBrightness_Click(object sender, RoutedEventArgs e)
        {
            // 1 is full brightness, shown as 100.
            setDMXBrightness(1);
            ShowScene();
        }

        /// <summary>
        /// Reads the checkbox rather than AppConfig.DMX.bDMXon. An unset (null) checkbox counts as
        /// off.
        /// </summary>
        private bool bDMXon()
        {
            if (chkDMXOn.IsChecked == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the venue name with the text box disabled, so the change is not recorded as an
        /// undoable edit.
        /// </summary>
        private void _setDMXVenueName(string sName)
        {
            AppConfig.DMX.sDMXVenueName = sName;
            txtDMXVenueName.IsEnabled = false;
            txtDMXVenueName.Text = AppConfig.DMX.sDMXVenueName;
            txtDMXVenueName.IsEnabled = true;
        }

        /// <summary>
        /// Each user keystroke replaces the undo snapshot, so Undo reverts only the latest change
        /// to the name.
        /// </summary>
        private void TxtDMXVenueName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtDMXVenueName.IsEnabled == false) return;

            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;

            AppConfig.DMX.sDMXVenueName = txtDMXVenueName.Text;
        }

        /// <summary>
        /// An empty settings filename defaults to the venue name. Save writes straight to the file
        /// only if that path exists; otherwise the Save As dialog opens. For example, venue "Club"
        /// with no file "Club" opens the dialog.
        /// </summary>
        private void MnuSaveDMXVenue_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.sSettingsFilename == "")
            {
                AppConfig.DMX.sSettingsFilename = AppConfig.DMX.sDMXVenueName;
            }

            if (File.Exists(AppConfig.DMX.sSettingsFilename))
            {
                SaveVenueDMXSettings(AppConfig.DMX.sSettingsFilename);
            }
            else
            {
                SaveVenueDMXSettingsAs();
            }
        }

        private void MnuSaveAsDMXVenue_Click(object sender, RoutedEventArgs e)
        {
            SaveVenueDMXSettingsAs();
        }

        /// <summary>
        /// Prefills the dialog from the existing settings file's folder and name. Otherwise it uses
        /// the DMX folder, or the application folder if that folder is missing, with the stored
        /// filename plus the extension. It saves only when the user confirms.
        /// </summary>
        private void SaveVenueDMXSettingsAs()
        {
            var saveFileDialog = new SaveFileDialog();
            string sFilter = dorrivioBTWConstants.DMXVenueSettingsFileExtFilter;
            // "All files" is appended after the venue filter, and FilterIndex 1 preselects the
            // venue filter.
            sFilter = sFilter + "|All files (*.*)|*.*";
            saveFileDialog.Filter = sFilter;
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.Title = "Save DMX Venue Settings...";
            if (File.Exists(AppConfig.DMX.sSettingsFilename))
            {
                try
                {
                    // An error while reading the path is only reported, and the dialog still opens
                    // without a prefilled path.
                    saveFileDialog.InitialDirectory = new FileInfo(AppConfig.DMX.sSettingsFilename).Directory.FullName;
                    string fName = Path.GetFileNameWithoutExtension(AppConfig.DMX.sSettingsFilename);
                    saveFileDialog.FileName = fName + dorrivioBTWConstants.DMXVenueSettingsFileExt;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Filename: " + AppConfig.DMX.sSettingsFilename + " Error: " + ex.Message, "File Directory Error...");
                }
            }
            else
            {
                if (Directory.Exists(AppConfig.BTWDMXFolder))
                { saveFileDialog.InitialDirectory = AppConfig.BTWDMXFolder; }
                else
                { saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory; }

                saveFileDialog.FileName = AppConfig.DMX.sSettingsFilename + dorrivioBTWConstants.DMXVenueSettingsFileExt;
            }
            if (saveFileDialog.ShowDialog() == true)
            {
                string filename = saveFileDialog.FileName;
                SaveVenueDMXSettings(filename);
            }
        }

        /// <summary>
        /// The filename is remembered only when SaveSettings reports success, so the next plain
        /// Save writes to the same file.
        /// </summary>
        private void SaveVenueDMXSettings(string filename)
        {
            if (AppConfig.DMX.SaveSettings(filename))
            {
                MessageBox.Show(AppConfig.DMX.sDMXVenueName + " has been saved");
                AppConfig.DMX.sSettingsFilename = filename;
            }
        }

        private void MnuLoadDMXVenue_Click(object sender, RoutedEventArgs e)
        {
            LoadVenueDMXSettings();
        }

        /// <summary>
        /// Uses the same prefill rules as Save As. Here one try covers both branches, so a path
        /// error still leads on to the dialog.
        /// </summary>
        private void LoadVenueDMXSettings()
        {
            var openFileDialog = new OpenFileDialog();
            string sFilter = dorrivioBTWConstants.DMXVenueSettingsFileExtFilter;
            sFilter = sFilter + "|All files (*.*)|*.*";
            openFileDialog.Filter = sFilter;
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Load DMX Venue Settings...";
            try
            {
                if (File.Exists(AppConfig.DMX.sSettingsFilename))
                {
                    openFileDialog.InitialDirectory = new FileInfo(AppConfig.DMX.sSettingsFilename).Directory.FullName;
                    string fName = Path.GetFileNameWithoutExtension(AppConfig.DMX.sSettingsFilename);
                    openFileDialog.FileName = fName + dorrivioBTWConstants.DMXVenueSettingsFileExt;
                }
                else
                {
                    if (Directory.Exists(AppConfig.BTWDMXFolder))
                    { openFileDialog.InitialDirectory = AppConfig.BTWDMXFolder; }
                    else
                    { openFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory; }

                    openFileDialog.FileName = AppConfig.DMX.sSettingsFilename + dorrivioBTWConstants.DMXVenueSettingsFileExt;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "File Directory Error...");
            }

            if (openFileDialog.ShowDialog() == true)
            {
                string filename = openFileDialog.FileName;
                LoadVenueDMXSettings(filename);
            }
        }

        /// <summary>
        /// Loads into a new settings object built from the driver and the current controller index.
        /// A missing file or a failed load returns early and leaves AppConfig.DMX unchanged.
        /// </summary>
        private void LoadVenueDMXSettings(string filename)
        {
            if (!File.Exists(filename))
            {
                MessageBox.Show("Filename: " + filename + " Does not exist", "File Name Error...");
                return;
            }
            FileInfo fiFile = new FileInfo(filename);

            dorrivioVenueDMXSettings oNewDMXVenue = new dorrivioVenueDMXSettings(dorrivioDMX1, (uint)AppConfig.DMX.iControllerIndex);
            if (!oNewDMXVenue.LoadSettings(filename))
            {
                return;
            }
            SetDMXVenueSettings(oNewDMXVenue);
        }

        /// <summary>
        /// Takes the undo snapshot, installs the new venue as AppConfig.DMX and rebuilds
        /// dorrivioDMXScene1 from it, which replaces the current scene. AppConfig.DMX must be
        /// replaced before applyVenueDMXSettings, because that method reads it to fill the
        /// controls.
        /// </summary>
        private void SetDMXVenueSettings(dorrivioVenueDMXSettings DMXVenue)
        {
            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;

            AppConfig.DMX = new dorrivioVenueDMXSettings(DMXVenue);
            dorrivioDMXScene1 = new dorrivioDMXScene(AppConfig.DMX);

            applyVenueDMXSettings();

            txtDMXVenueName.IsEnabled = false;
            txtDMXVenueName.Text = AppConfig.DMX.sDMXVenueName;
            txtDMXVenueName.IsEnabled = true;

            _updateDMXDeviceList();
            _updateDMXChannelList();
            // The first device is selected so the device list is not left without a selection
            // after loading.
            if (lstDMXDevices.Items.Count > 0)
            {
                lstDMXDevices.SelectedIndex = 0;
            }
            ShowDefaultScene();
        }

        /// <summary>
        /// Sets the scene name with the text box disabled, so TxtDMXSceneName_TextChanged does not
        /// run.
        /// </summary>
        private void _setSceneName(string sName)
        {
            dorrivioDMXScene1.sName = sName;
            txtDMXSceneName.IsEnabled = false;
            txtDMXSceneName.Text = dorrivioDMXScene1.sName;
            txtDMXSceneName.IsEnabled = true;
        }

        /// <summary>
        /// Adds a single "*" to the shown scene name as an unsaved marker. Passing false only
        /// clears the flag; the star stays until the text is reset from the scene name.
        /// </summary>
        private void _setDMXSceneSaveNeeded(bool bSaveNeeded)
        {
            isDMXSceneSaveNeeded = bSaveNeeded;
            if (bSaveNeeded)
            {
                if (!txtDMXSceneName.Text.EndsWith("*"))
                {
                    txtDMXSceneName.IsEnabled = false;
                    txtDMXSceneName.Text += "*";
                    txtDMXSceneName.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Any user edit of the scene name clears the pending undo. The typed text, including any
        /// "*", becomes the scene name.
        /// </summary>
        private void TxtDMXSceneName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtDMXSceneName.IsEnabled == false) return;

            undoMode = dorrivioUndoMode.None;
            mnuUndo.Header = "No Undo Available";
            mnuUndo.IsEnabled = false;

            dorrivioDMXScene1.sName = txtDMXSceneName.Text;
        }

        private void btnShowDMXScene_Click(object sender, RoutedEventArgs e)
        {
            // The device and channel lists are refreshed before the scene is sent.
            _updateDMXDeviceList();
            _updateDMXChannelList();
            ShowScene();
        }

        /// <summary>
        /// Does nothing while DMX output is off.
        /// </summary>
        private void ShowScene()
        {
            if (bDMXon())
            {
                dorrivioDMXScene1.ShowScene(dorrivioDMX1, AppConfig.DMX);
            }
        }

        private void MnuSaveSceneAs_Click(object sender, RoutedEventArgs e)
        {
            SaveDMXSceneAs();
            // Resetting the text from the scene name drops the "*" marker; the box is disabled so
            // no undo reset or rename follows.
            txtDMXSceneName.IsEnabled = false;
            txtDMXSceneName.Text = dorrivioDMXScene1.sName;
            txtDMXSceneName.IsEnabled = true;
        }

        /// <summary>
        /// A trailing "*" marks unsaved changes. If the text without the star differs from the
        /// scene name, or the scene has no existing file, Save As opens; otherwise the scene is
        /// saved to its file. For example, text "Intro*" with scene name "Intro" and an existing
        /// file saves in place, but a scene name of "Intro*" differs and opens Save As.
        /// </summary>
        private void MnuSaveScene_Click(object sender, RoutedEventArgs e)
        {
            if (txtDMXSceneName.Text.EndsWith("*"))
            {
                string sNameFromFile = txtDMXSceneName.Text.Substring(0, txtDMXSceneName.Text.Length - 1);
                if (dorrivioDMXScene1.sName != sNameFromFile)
                {
                    SaveDMXSceneAs();
                }
                else if (File.Exists(dorrivioDMXScene1.sFilename))
                {
                    SaveDMXScene(dorrivioDMXScene1.sFilename);
                }
                else
                {
                    SaveDMXSceneAs();
                }
            }
            else if (File.Exists(dorrivioDMXScene1.sFilename))
            {
                SaveDMXScene(dorrivioDMXScene1.sFilename);
            }
            else
            {
                SaveDMXSceneAs();
            }
            // The shown name is rebuilt from the scene name, which removes the "*" marker.
            txtDMXSceneName.IsEnabled = false;
            txtDMXSceneName.Text = dorrivioDMXScene1.sName;
            txtDMXSceneName.IsEnabled = true;
        }

    }
}
