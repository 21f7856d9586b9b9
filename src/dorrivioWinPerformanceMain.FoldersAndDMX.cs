/*
 * Handles the main window's settings panel: it checks and stores the maximum font size and the
 * four user folders, and it runs a DMX lighting interface (dorrivioDMX1) from check boxes, combo
 * boxes, a brightness slider and a venue settings file. Every value is stored in AppConfig, most
 * of it in AppConfig.DMX. LoadVenueDMXSettings replaces AppConfig.DMX as a whole and then pushes
 * it back to the controls and the interface. When code changes a control, it briefly sets that
 * control's IsEnabled to false, and the slider, DMX check box and controller combo box handlers
 * return early while their control is disabled. Scenes are sent only while the DMX On box is
 * checked, and the interface is opened by startDMX and by the reset button.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;



namespace BackingTrackWorkstation
{
    public partial class dorrivioWinPerformanceMain : Window
    {

        #region DMX UI


        /// <summary>
        /// Applies the value on every key release as soon as the text parses into the range
        /// AppConfig.MinFontHeight to 500, so a valid size takes effect while typing; out-of-range
        /// or unparsable text is reported only when Enter is pressed. Example: typing 5, 0, 0
        /// applies 500 on the last key, and one more 0 gives 5000, which is ignored until Enter
        /// restores the text to the last applied 500.
        /// </summary>
        private void txtSettingsMaxFontSize_KeyUp(object sender, KeyEventArgs e)
        {

            if (Double.TryParse(txtSettingsMaxFontSize.Text, out double fontHeight) && fontHeight >= AppConfig.MinFontHeight && fontHeight <= 500)
            {

                AppConfig.MaxFontHeight = fontHeight;
                ApplyAppConfig_FontSizeLimits();

                // Returning here stops a valid Enter press from falling through to the error
                // message.
                return;

            }

            if (e.Key == Key.Enter)
            {
                MessageBox.Show("Valid Input Range: " + AppConfig.MinFontHeight.ToString("0.0") + "-500");

                // The text is put back to the stored maximum while the box is disabled, the same
                // guard the DMX handlers below test for when they ignore changes made by code.
                txtSettingsMaxFontSize.IsEnabled = false;
                txtSettingsMaxFontSize.Text = AppConfig.MaxFontHeight.ToString("0.0");
                txtSettingsMaxFontSize.IsEnabled = true;

            }



        } // txtSettingsMaxFontSize_KeyUp


        /// <summary>
        /// Order matters: the defaults are written into AppConfig first, and
        /// ApplyAppConfig_UserFileFolders then runs against the reset values.
        /// </summary>
        private void btnSettingsDefaultBTWUserFolder_Click(object sender, RoutedEventArgs e)
        {

            AppConfig.ResetDefaultUserFolders();
            ApplyAppConfig_UserFileFolders();

        } // btnSettingsDefaultBTWUserFolder_Click


        /// <summary>
        /// Commits the typed user folder only on Enter and only if the directory exists; otherwise
        /// it shows a message and puts the stored folder back in the box, so this path never stores
        /// a missing directory.
        /// </summary>
        private void txtSettingsBTWUserFolder_KeyUp(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Enter)
            {

                if (!Directory.Exists(txtSettingsBTWUserFolder.Text))
                {
                    MessageBox.Show("Folder does not exist");

                    txtSettingsBTWUserFolder.IsEnabled = false;
                    txtSettingsBTWUserFolder.Text = AppConfig.BTWUserFolder;
                    txtSettingsBTWUserFolder.IsEnabled = true;

                    return;

                }

                AppConfig.BTWUserFolder = txtSettingsBTWUserFolder.Text;

            }



        } // txtSettingsBTWUserFolder_KeyUp


        /// <summary>
        /// Applies the same existence check whenever the box loses focus, so leaving the box also
        /// commits or reverts the text; a folder already confirmed with Enter is checked and stored
        /// again when focus later leaves.
        /// </summary>
        private void txtSettingsBTWUserFolder_LostFocus(object sender, RoutedEventArgs e)
        {

            if (!Directory.Exists(txtSettingsBTWUserFolder.Text))
            {
                MessageBox.Show("Folder does not exist");

                txtSettingsBTWUserFolder.IsEnabled = false;
                txtSettingsBTWUserFolder.Text = AppConfig.BTWUserFolder;
                txtSettingsBTWUserFolder.IsEnabled = true;

                return;

            }

            AppConfig.BTWUserFolder = txtSettingsBTWUserFolder.Text;




        } // txtSettingsBTWUserFolder_LostFocus


        /// <summary>
        /// Same Enter-only commit as the user folder box, this time for AppConfig.BTWSongsFolder.
        /// </summary>
        private void txtSettingsBTWUserSongsFolder_KeyUp(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Enter)
            {

                if (!Directory.Exists(txtSettingsBTWUserSongsFolder.Text))
                {
                    MessageBox.Show("Folder does not exist");

                    txtSettingsBTWUserSongsFolder.IsEnabled = false;
                    txtSettingsBTWUserSongsFolder.Text = AppConfig.BTWSongsFolder;
                    txtSettingsBTWUserSongsFolder.IsEnabled = true;

                    return;

                }

                AppConfig.BTWSongsFolder = txtSettingsBTWUserSongsFolder.Text;

            }



        } // txtSettingsBTWUserSongsFolder__KeyUp


        /// <summary>
        /// Focus-loss counterpart for the songs folder; an empty or nonexistent path reverts to
        /// AppConfig.BTWSongsFolder.
        /// </summary>
        private void txtSettingsBTWUserSongsFolder_LostFocus(object sender, RoutedEventArgs e)
        {

            if (!Directory.Exists(txtSettingsBTWUserSongsFolder.Text))
            {
                MessageBox.Show("Folder does not exist");

                txtSettingsBTWUserSongsFolder.IsEnabled = false;
                txtSettingsBTWUserSongsFolder.Text = AppConfig.BTWSongsFolder;
                txtSettingsBTWUserSongsFolder.IsEnabled = true;

                return;

            }

            AppConfig.BTWSongsFolder = txtSettingsBTWUserSongsFolder.Text;




        } // txtSettingsBTWUserSongsFolder_LostFocus


        /// <summary>
        /// Enter-only commit for AppConfig.BTWAudioFilesFolder, with the same revert when the
        /// directory is missing.
        /// </summary>
        private void txtSettingsBTWUserAudioFolder_KeyUp(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Enter)
            {

                if (!Directory.Exists(txtSettingsBTWUserAudioFolder.Text))
                {
                    MessageBox.Show("Folder does not exist");

                    txtSettingsBTWUserAudioFolder.IsEnabled = false;
                    txtSettingsBTWUserAudioFolder.Text = AppConfig.BTWAudioFilesFolder;
                    txtSettingsBTWUserAudioFolder.IsEnabled = true;

                    return;

                }

                AppConfig.BTWAudioFilesFolder = txtSettingsBTWUserAudioFolder.Text;

            }



        } // txtSettingsBTWUserAudioFolder__KeyUp


        /// <summary>
        /// Focus-loss counterpart for the audio folder.
        /// </summary>
        private void txtSettingsBTWUserAudioFolder_LostFocus(object sender, RoutedEventArgs e)
        {

            if (!Directory.Exists(txtSettingsBTWUserAudioFolder.Text))
            {
                MessageBox.Show("Folder does not exist");

                txtSettingsBTWUserAudioFolder.IsEnabled = false;
                txtSettingsBTWUserAudioFolder.Text = AppConfig.BTWAudioFilesFolder;
                txtSettingsBTWUserAudioFolder.IsEnabled = true;

                return;

            }

            AppConfig.BTWAudioFilesFolder = txtSettingsBTWUserAudioFolder.Text;




        } // txtSettingsBTWUserAudioFolder_LostFocus


        /// <summary>
        /// Enter-only commit for AppConfig.BTWTextFilesFolder.
        /// </summary>
        private void txtSettingsBTWUserTextFolder_KeyUp(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Enter)
            {

                if (!Directory.Exists(txtSettingsBTWUserTextFolder.Text))
                {
                    MessageBox.Show("Folder does not exist");

                    txtSettingsBTWUserTextFolder.IsEnabled = false;
                    txtSettingsBTWUserTextFolder.Text = AppConfig.BTWTextFilesFolder;
                    txtSettingsBTWUserTextFolder.IsEnabled = true;

                    return;

                }

                AppConfig.BTWTextFilesFolder = txtSettingsBTWUserTextFolder.Text;

            }



        } // txtSettingsBTWUserTextFolder__KeyUp


        /// <summary>
        /// Focus-loss counterpart for the text folder.
        /// </summary>
        private void txtSettingsBTWUserTextFolder_LostFocus(object sender, RoutedEventArgs e)
        {

            if (!Directory.Exists(txtSettingsBTWUserTextFolder.Text))
            {
                MessageBox.Show("Folder does not exist");

                txtSettingsBTWUserTextFolder.IsEnabled = false;
                txtSettingsBTWUserTextFolder.Text = AppConfig.BTWTextFilesFolder;
                txtSettingsBTWUserTextFolder.IsEnabled = true;

                return;

            }

            AppConfig.BTWTextFilesFolder = txtSettingsBTWUserTextFolder.Text;




        } // txtSettingsBTWUserTextFolder_LostFocus










        /// <summary>
        /// Parses the box as a whole percentage from 0 to 100 and stores it as a fraction from 0.0
        /// to 1.0, so 75 becomes 0.75. As with the font box, a valid value applies on every key
        /// release and errors appear only on Enter. Decimal text such as 75.5 fails Int32.TryParse
        /// and counts as invalid.
        /// </summary>
        private void txtSettingsDMXBrightness_KeyUp(object sender, KeyEventArgs e)
        {

            var strBrightness = txtSettingsDMXBrightness.Text;

            if (Int32.TryParse(strBrightness, out int Brightness) && Brightness >= 0 && Brightness <= 100)
            {

                AppConfig.DMX.DMXBrightness = Brightness / 100.0;
                // The slider is moved while disabled so sldSettingsDMXBrightness_ValueChanged
                // returns early instead of rewriting the text being typed.
                sldSettingsDMXBrightness.IsEnabled = false;
                sldSettingsDMXBrightness.Value = Brightness;
                sldSettingsDMXBrightness.IsEnabled = true;
                // Resends the default scene, if DMX is on, now that AppConfig.DMX holds the new
                // brightness.
                ShowScene();

                return;

            }

                if (e.Key == Key.Enter)
            {
                MessageBox.Show("Valid Input Range: 0 - 100");

                txtSettingsDMXBrightness.IsEnabled = false;
                // Restores the text from the stored fraction, truncated to a whole percent.
                txtSettingsDMXBrightness.Text = ((Int32)(AppConfig.DMX.DMXBrightness * 100)).ToString();
                txtSettingsDMXBrightness.IsEnabled = true;

            }



        } // txtSettingsDMXBrightness_KeyUp

        /// <summary>
        /// Returns for moves made by txtSettingsDMXBrightness_KeyUp and setDMXBrightness, which
        /// disable the slider before setting it.
        /// </summary>
        private void sldSettingsDMXBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            if (!sldSettingsDMXBrightness.IsEnabled)
            {
                return;
            }

            AppConfig.DMX.DMXBrightness = sldSettingsDMXBrightness.Value / 100.0;
            txtSettingsDMXBrightness.IsEnabled = false;
            // Example: a slider value of 42.7 stores 0.427 and shows 42, because the cast
            // truncates rather than rounds.
            int iVal = (Int32)(AppConfig.DMX.DMXBrightness * 100);
            txtSettingsDMXBrightness.Text = iVal.ToString();
            txtSettingsDMXBrightness.IsEnabled = true;
            ShowScene();

        } // sldDMXBrightness_ValueChanged


        private void btnSettingsDefaultDMXBrightness_Click(object sender, RoutedEventArgs e)
        {

            // 1.0 is full brightness, shown as 100 on the slider and in the box.
            setDMXBrightness(1.0);
            ShowScene();

        } // btnSettingsDefaultDMXBrightness_Click

        /// <summary>
        /// Clamps the fraction to 0.0 through 1.0, so 1.3 becomes 1.0 (shown as 100) and -0.2
        /// becomes 0. It then updates the slider, the text box and AppConfig together with both
        /// controls disabled, so the slider handler returns early. It sends no scene, so callers
        /// call ShowScene or ShowDefaultScene themselves.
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
            int iVal = (Int32)(Brightness * 100);
            txtSettingsDMXBrightness.Text = iVal.ToString();
            AppConfig.DMX.DMXBrightness = Brightness;

            sldSettingsDMXBrightness.IsEnabled = true;
            txtSettingsDMXBrightness.IsEnabled = true;

        } // setDMXBrightness

        /// <summary>
        /// Resends the default scene only when the DMX On box is checked; ShowDefaultScene runs the
        /// same test again itself.
        /// </summary>
        private void ShowScene()
        {


            if (bDMXon())
            {
                ShowDefaultScene();
            }


        } // ShowScene


        /// <summary>
        /// Rebuilds the controller list from the interface's device names and returns whether at
        /// least one device was found. The interface is opened with Init only to read the count and
        /// names, and Close is called only on the success path.
        /// </summary>
        private bool enumerateDMXControllers()
        {


            // Inputs stay disabled while the list is rebuilt, so clearing and refilling
            // cmbDMXController does not reach the AppConfig update in
            // CmbDMXController_SelectionChanged.
            disableDMXInput();

            cmbDMXController.Items.Clear();


            if (!dorrivioDMX1.Init())
            {
                // A failed Init turns DMX off in both the check box and AppConfig; the box is
                // still disabled here, so ChkDMXOn_Unchecked ignores the change.
                chkDMXOn.IsChecked = false;
                AppConfig.DMX.bEnabled = false;
                enableDMXInput();
                return false;
            }


            uint numDevs = dorrivioDMX1.GetFTDI_DeviceCount();


            // With no devices, only the On box and the refresh button are re-enabled, so both
            // controller combo boxes and the blackout box stay disabled.
            if (numDevs < 1)
            {
                AppConfig.DMX.bEnabled = false;
                chkDMXOn.IsChecked = false;
                chkDMXOn.IsEnabled = true;
                btnDMXListRefresh.IsEnabled = true;
                return false;
            }


            // List position i is the device index passed to GetFTDI_DeviceName, so
            // AppConfig.DMX.iControllerIndex serves both as a list index and as the index given to
            // StartDMX.
            for (uint i = 0; i < numDevs; i++)
            {
                cmbDMXController.Items.Add(dorrivioDMX1.GetFTDI_DeviceName(i));

            }


            // The name "None" means no controller is saved, so the first device is chosen with the
            // OPEN_DMX type. Any other saved name is kept unchanged here; applyVenueDMXSettings is
            // the method that compares a saved name with the list.
            if (AppConfig.DMX.sControllerName == "None")
            {

                cmbDMXController.SelectedIndex = 0;

                AppConfig.DMX.iControllerIndex = 0;
                AppConfig.DMX.sControllerName = (String)cmbDMXController.Items[0];
                AppConfig.DMX.ControllerType = dorrivioDMX.DMX_TYPE.OPEN_DMX;

            }

            // Every successful enumeration marks DMX as enabled in the config, whether or not the
            // On box is checked.
            AppConfig.DMX.bEnabled = true;

            dorrivioDMX1.Close();

            enableDMXInput();

            return true;


        } // enumerateDMXControllers


        /// <summary>
        /// Selects the saved controller when the saved index is inside the list and the name at
        /// that index matches. Otherwise it falls back to the first listed device and warns if DMX
        /// is enabled. Example: a saved index of 2 with only two devices listed fails the range
        /// test, so index 0 is selected.
        /// </summary>
        private void applyVenueDMXSettings()
        {


            disableDMXInput();


            // we already have what we want
            if (AppConfig.DMX.iControllerIndex < cmbDMXController.Items.Count &&
                AppConfig.DMX.sControllerName == (String)cmbDMXController.Items[AppConfig.DMX.iControllerIndex])
            {

                cmbDMXController.SelectedIndex = AppConfig.DMX.iControllerIndex;
                cmbDMXControllerType.SelectedItem = AppConfig.DMX.ControllerType;

                enableDMXInput();

                return;


            }


            // An empty list leaves the saved index and name unchanged, although the warning below
            // can still appear.
            if (cmbDMXController.Items.Count > 0)
            {


                cmbDMXController.SelectedIndex = 0;

                AppConfig.DMX.iControllerIndex = 0;
                AppConfig.DMX.sControllerName = (String)cmbDMXController.Items[0];
                // The saved controller type is kept even when the device falls back to the first
                // entry.
                cmbDMXControllerType.SelectedItem = AppConfig.DMX.ControllerType;

            }


            if (AppConfig.DMX.bEnabled)
            {

                MessageBox.Show("DMX Controller Configuration has changed. Please check DMX settings.");

            }

            enableDMXInput();


        } // applyVenueDMXSettings


        /// <summary>
        /// Disables both DMX check boxes, the refresh button and both controller combo boxes; the
        /// check box and combo box handlers return while their control is disabled.
        /// </summary>
        private void disableDMXInput()
        {

            chkDMXOn.IsEnabled = false;
            chkDMXBlackout.IsEnabled = false;
            btnDMXListRefresh.IsEnabled = false;
            cmbDMXController.IsEnabled = false;
            cmbDMXControllerType.IsEnabled = false;
        }


        /// <summary>
        /// Reverses disableDMXInput, enabling all five controls whatever the DMX state.
        /// </summary>
        private void enableDMXInput()
        {
            chkDMXOn.IsEnabled = true;
            chkDMXBlackout.IsEnabled = true;
            btnDMXListRefresh.IsEnabled = true;
            cmbDMXController.IsEnabled = true;
            cmbDMXControllerType.IsEnabled = true;

        }


        /// <summary>
        /// Rebuilds the signal speed list in descending order. setSignalSpeed selects entries by
        /// position, so this order must match its indexes, with 20 at index 5.
        /// </summary>
        private void initSignalSpeedComboBox(Int32 iSpeed)
        {

            cmbDMXSignalSpeed.IsEnabled = false;
            // Clearing the items sets SelectedItem to null, and CmbDMXSignalSpeed_SelectionChanged
            // returns on null.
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

        } // initSignalSpeedComboBox


        /// <summary>
        /// Stores and selects the given speed if it is one of the nine listed values, and otherwise
        /// falls back to 20 at index 5. Example: 25 is not listed, so AppConfig.DMX.iSignalSpeed
        /// becomes 20. The chosen speed is then sent to the interface.
        /// </summary>
        private void setSignalSpeed(Int32 iSpeed)
        {

            cmbDMXSignalSpeed.IsEnabled = false;

            AppConfig.DMX.iSignalSpeed = 20;
            // Setting SelectedIndex raises CmbDMXSignalSpeed_SelectionChanged, which does not test
            // IsEnabled, so it also stores the selected speed and sends it to the interface.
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


            dorrivioDMX1.SetSignalSpeed(AppConfig.DMX.iSignalSpeed);
            cmbDMXSignalSpeed.IsEnabled = true;

        } // setSignalSpeed


        /// <summary>
        /// Opens the interface, requires at least one device, and applies the configured type,
        /// signal speed and blackout state. It then starts output on
        /// AppConfig.DMX.iControllerIndex. On any failure it returns false, after closing the
        /// interface.
        /// </summary>
        private bool startDMX()
        {


            if (!dorrivioDMX1.Init())
            {
                dorrivioDMX1.Close();
                // When this runs from ChkDMXOn_Checked the box is still enabled, so unchecking it
                // raises ChkDMXOn_Unchecked, which calls stopDMX and clears AppConfig.DMX.bDMXon.
                chkDMXOn.IsChecked = false;
                enableDMXInput();
                return false;
            }

            uint iDevCount = dorrivioDMX1.GetFTDI_DeviceCount();

            if (iDevCount < 1)
            {
                dorrivioDMX1.Close();
                MessageBox.Show("No DMX Controllers Found");
                chkDMXOn.IsChecked = false;
                enableDMXInput();
                return false;
            }


            dorrivioDMX1.SetDMXType((dorrivioDMX.DMX_TYPE)AppConfig.DMX.ControllerType);
            dorrivioDMX1.SetSignalSpeed(AppConfig.DMX.iSignalSpeed);

            // The blackout state comes from the check box, so starting output keeps whatever the
            // user selected.
            if (chkDMXBlackout.IsChecked == true)
            {
                dorrivioDMX1.SetBlackout(true);
            }
            else
            {
                dorrivioDMX1.SetBlackout(false);
            }


            if (!dorrivioDMX1.StartDMX(AppConfig.DMX.iControllerIndex))
            {
                dorrivioDMX1.Close();
                MessageBox.Show("Could not start DMX controller: " + cmbDMXController.SelectedItem.ToString());
                chkDMXOn.IsChecked = false;
                enableDMXInput();
                return false;
            }


            // The box is checked while disabled so ChkDMXOn_Checked does not call startDMX a
            // second time.
            chkDMXOn.IsEnabled = false;
            chkDMXOn.IsChecked = true;
            chkDMXOn.IsEnabled = true;

            chkDMXBlackout.IsEnabled = true;
            // While output runs, the device list can't be refreshed or changed, but the controller
            // type and blackout stay editable.
            btnDMXListRefresh.IsEnabled = false;
            cmbDMXController.IsEnabled = false;
            cmbDMXControllerType.IsEnabled = true;


            // ShowDefaultScene reads the check box, not this flag, to decide whether to send.
            AppConfig.DMX.bDMXon = true;

            ShowDefaultScene();

            return true;


        } // startDMX


        /// <summary>
        /// Closes the interface and re-enables every DMX control, including the refresh button and
        /// controller list that startDMX locked; AppConfig.DMX.bDMXon is cleared by
        /// ChkDMXOn_Unchecked, not here.
        /// </summary>
        private void stopDMX()
        {
            dorrivioDMX1.Close();
            enableDMXInput();
        } // stopDMX


        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate box counts as off.
        /// </summary>
        private bool bDMXon()
        {

            if (chkDMXOn.IsChecked == true)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Sends the configured default scene with the current DMX settings; nothing is sent when
        /// DMX is off or when no default scene is set.
        /// </summary>
        private void ShowDefaultScene()
        {

            if (!bDMXon())
            {
                return;
            }

            AppConfig.DMX.DefaultDMXScene?.ShowScene(dorrivioDMX1, AppConfig.DMX);



        } // ShowDefaultScene

        #region DMX Input Handlers




        /// <summary>
        /// Ignored when the box was checked by code while disabled, as startDMX does on success.
        /// </summary>
        private void ChkDMXOn_Checked(object sender, RoutedEventArgs e)
        {


            if (!chkDMXOn.IsEnabled)
            {
                return;
            }

            // After a failed start the box is unchecked, so the ShowDefaultScene call below
            // returns without sending.
            startDMX();

            ShowDefaultScene();

        } // ChkDMXOn_Checked

        /// <summary>
        /// Skips unchecks made by code while the box is disabled, such as the failure paths of
        /// enumerateDMXControllers.
        /// </summary>
        private void ChkDMXOn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!chkDMXOn.IsEnabled)
            {
                return;
            }

            stopDMX();
            AppConfig.DMX.bDMXon = false;

        } // ChkDMXOn_unchecked


        /// <summary>
        /// Stores the selected position and name, and takes the controller type from the other
        /// combo box; the list position equals the device index, as enumerateDMXControllers builds
        /// the list.
        /// </summary>
        private void CmbDMXController_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (!cmbDMXController.IsEnabled)
            {
                return;
            }

            AppConfig.DMX.iControllerIndex = cmbDMXController.SelectedIndex;
            AppConfig.DMX.sControllerName = (String)cmbDMXController.SelectedItem;
            AppConfig.DMX.ControllerType = (dorrivioDMX.DMX_TYPE)cmbDMXControllerType.SelectedItem;


        } // CmbDMXController_SelectionChanged


        /// <summary>
        /// Returns if AppConfig is null, if the box is disabled for a change made by code, or if
        /// nothing is selected.
        /// </summary>
        private void CmbDMXControllerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (AppConfig == null) { return; }

            if (!cmbDMXControllerType.IsEnabled)
            {
                return;
            }

            if (cmbDMXControllerType.SelectedItem == null)
            {
                return;
            }

            AppConfig.DMX.ControllerType = (dorrivioDMX.DMX_TYPE)cmbDMXControllerType.SelectedItem;

        } // cmmbDMXControllerType_SelectionChanged

        /// <summary>
        /// Turns blackout on without restarting output; the change is ignored when code sets the
        /// box while it is disabled, as setChkDMXBlackout does.
        /// </summary>
        private void ChkDMXBlackout_Checked(object sender, RoutedEventArgs e)
        {

            if (!chkDMXBlackout.IsEnabled)
            {
                return;
            }

            dorrivioDMX1.SetBlackout(true);

            timerBlackoutFlash.Start();

        } // ChkDMXBlackout_Checked

        /// <summary>
        /// Restoring the default brushes on the text and border undoes any red left by
        /// flashChkBlackout.
        /// </summary>
        private void ChkDMXBlackout_Unchecked(object sender, RoutedEventArgs e)
        {

            if (!chkDMXBlackout.IsEnabled)
            {
                return;
            }

            dorrivioDMX1.SetBlackout(false);

            timerBlackoutFlash.Stop();

            ShowDefaultScene();

            chkDMXBlackout.Foreground = brshDMXBlackoutDefaultBrush;
            chkDMXBlackout.BorderBrush = brshDMXBlackoutDefaultBrush;

        } // ChkDMXBlackout_Unchecked


        /// <summary>
        /// Reads the blackout state back from the interface and mirrors it in the check box while
        /// the box is disabled, so the check handlers do not call SetBlackout again; the timer is
        /// started or stopped to match.
        /// </summary>
        private void setChkDMXBlackout()
        {

            chkDMXBlackout.IsEnabled = false;

            if (dorrivioDMX1.GetBlackout())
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

        } // setChkDMXBlackout


        /// <summary>
        /// Alternates the blackout box between red and the default brush on each call, comparing by
        /// reference against brshDMXBlackoutDefaultBrush. A new red brush is created each time, so
        /// any brush other than the default counts as red.
        /// </summary>
        private void flashChkBlackout(object sender, EventArgs e)
        {

            if (chkDMXBlackout.Foreground == brshDMXBlackoutDefaultBrush)
            {

                var brshRed = new SolidColorBrush(Color.FromRgb(0xff, 0, 0));

                chkDMXBlackout.Foreground = brshRed;
                chkDMXBlackout.BorderBrush = brshRed;

            }
            else
            {

                chkDMXBlackout.Foreground = brshDMXBlackoutDefaultBrush;
                chkDMXBlackout.BorderBrush = brshDMXBlackoutDefaultBrush;

            }


        } // flashChkBlackout

        #endregion // DMX Input Handlers

        /// <summary>
        /// Restarts the running interface, using the type and device index read from the interface
        /// itself before it is closed rather than those in AppConfig; does nothing while DMX is
        /// off.
        /// </summary>
        private void BtnResetDMXController_Click(object sender, RoutedEventArgs e)
        {

            if (!bDMXon())
            {
                return;
            }

            var DMXType = dorrivioDMX1.GetDMXType();
            var iControllerIndex = dorrivioDMX1.GetFTDI_DeviceIndex();

            dorrivioDMX1.Close();

            // If reopening fails, the On box stays checked and no message is shown.
            if (!dorrivioDMX1.Init())
            {
                dorrivioDMX1.Close();
                return;
            }

            uint iDevCount = dorrivioDMX1.GetFTDI_DeviceCount();

            if (iDevCount < 1)
            {
                dorrivioDMX1.Close();
                MessageBox.Show("No DMX Controllers Found");
                return;
            }


            dorrivioDMX1.SetDMXType(DMXType);

            // Blackout follows the check box, as in startDMX.
            if (chkDMXBlackout.IsChecked == true)
            {
                dorrivioDMX1.SetBlackout(true);
            }
            else
            {
                dorrivioDMX1.SetBlackout(false);
            }


            if (!dorrivioDMX1.StartDMX(iControllerIndex))
            {
                dorrivioDMX1.Close();
                MessageBox.Show("Could not restart DMX controller");
                return;
            }

            btnResetDMXController.Content = " Reset DMX Controller ";
            ShowDefaultScene();

        } // BtnResetDMXController_Click


        /// <summary>
        /// SelectedItem is null while initSignalSpeedComboBox clears the list; the cast to Int32
        /// works because the items were added as boxed ints.
        /// </summary>
        private void CmbDMXSignalSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (cmbDMXSignalSpeed.SelectedItem is null)
            {
                return;
            }

            Int32 iSpeed = (Int32)cmbDMXSignalSpeed.SelectedItem;
            AppConfig.DMX.iSignalSpeed = iSpeed;
            dorrivioDMX1.SetSignalSpeed(iSpeed);

        } // CmbDMXSignalSpeed_SelectionChanged


        /// <summary>
        /// Rebuilds the list without calling applyVenueDMXSettings, so unless the saved name is
        /// "None" the rebuilt list has no selection.
        /// </summary>
        private void BtnDMXListRefresh_Click(object sender, RoutedEventArgs e)
        {

            enumerateDMXControllers();
        }


        #endregion // DMX

        #region DMX Venue Settings

        private void MnuLoadDMXVenue_Click(object sender, RoutedEventArgs e)
        {
            LoadVenueDMXSettings();
        } // MnuLoadDMXVenue_Click




        /// <summary>
        /// Shows an open dialog filtered to venue settings files, then loads the chosen file. It
        /// starts in the current settings file's folder with that file's name filled in, or else in
        /// BTWDMXFolder or the application's base directory.
        /// </summary>
        private void LoadVenueDMXSettings()
        {


            // Configure open file dialog box
            var dialog = new Microsoft.Win32.OpenFileDialog();


            // Set filter for file extension and default file extension
            string filterString = dorrivioBTWConstants.DMXVenueSettingsFileExtFilter;
            // Appending the all-files entry keeps the venue filter at index 1, which is the one
            // selected below.
            filterString += "|All files (*.*)|*.*";

            dialog.Filter = filterString;
            dialog.FilterIndex = 1;
            dialog.Title = "Load DMX Venue Settings...";


            // Show open file dialog box
            try
            {

                if (File.Exists(AppConfig.DMX.sSettingsFilename))
                {
                    // Any exception from this path handling is reported, but the dialog still
                    // opens with whatever was set before the exception.
                    dialog.InitialDirectory = new FileInfo(AppConfig.DMX.sSettingsFilename).Directory.FullName;
                    var filenameOnly = Path.GetFileNameWithoutExtension(AppConfig.DMX.sSettingsFilename);
                    dialog.FileName = filenameOnly + dorrivioBTWConstants.DMXVenueSettingsFileExt;
                }
                else
                {


                    if (Directory.Exists(AppConfig.BTWDMXFolder))
                    {
                        dialog.InitialDirectory = AppConfig.BTWDMXFolder;
                    }
                    else
                    {
                        dialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }



                    // In this branch the stored filename is not an existing file, so it is offered
                    // as the suggested name with the extension appended.
                    dialog.FileName = AppConfig.DMX.sSettingsFilename + dorrivioBTWConstants.DMXVenueSettingsFileExt;

                }



            }
            catch (Exception ex)
            {

                MessageBox.Show("Error: " + ex.Message, "File Directory Error...");

            }


            // Only a true result goes on; false or null means the dialog was cancelled or closed.
            var result = dialog.ShowDialog();


            // Process open file dialog box results
            if (result != true)
            {
                return;
            }


            // Open document
            string filename = dialog.FileName;

            LoadVenueDMXSettings(filename);


        } // LoadVenueDMXSettings()


        /// <summary>
        /// Loads the file into a new settings object bound to dorrivioDMX1 and the current
        /// controller index, and replaces AppConfig.DMX only if the load succeeds; a failed load
        /// leaves the old settings in place.
        /// </summary>
        private void LoadVenueDMXSettings(string filename)
        {



            if (!File.Exists(filename))
            {
                MessageBox.Show("Filename: " + filename + " Does not exist", "File Name Error...");
                return;
            }



            FileInfo fileInfoSettings = new(filename);
            dorrivioVenueDMXSettings Settings = new(dorrivioDMX1, (uint)AppConfig.DMX.iControllerIndex);

            if (!Settings.LoadSettings(filename))
            {
                return;
            }

            AppConfig.DMX = Settings;

            // The new venue's controller, type, speed and brightness go to the controls and the
            // running interface.
            applyVenueDMXSettings();
            dorrivioDMX1.SetDMXType(AppConfig.DMX.ControllerType);
            initSignalSpeedComboBox(AppConfig.DMX.iSignalSpeed);
            setDMXBrightness(AppConfig.DMX.DMXBrightness);

            // The names are written while the boxes are disabled, the same guard used for the
            // other updates made by code.
            txtDMXSceneName.IsEnabled = false;
            txtDMXSceneName.Text = AppConfig.DMX.DefaultDMXScene.sName;
            txtDMXSceneName.IsEnabled = true;

            txtDMXVenueName.IsEnabled = false;
            txtDMXVenueName.Text = AppConfig.DMX.sDMXVenueName;
            txtDMXVenueName.IsEnabled = true;

            // Sends the new venue's default scene only if DMX is on.
            ShowDefaultScene();

        } // LoadVenueDMXSettings





        #endregion DMX Venue Settings




    } // dorrivioWinPerformanceMain
} // BackingTrackWorkStation
