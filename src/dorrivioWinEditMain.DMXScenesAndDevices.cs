/*
 * Handles the DMX side of the editor window: saving and loading scene files, setting and showing
 * the venue's default scene, and adding, deleting, duplicating and editing the venue's DMX
 * devices. Two objects are shared throughout. AppConfig.DMX holds the venue's device list, and
 * dorrivioDMXScene1 holds one preset per device for the scene being edited, with preset i paired
 * with device i by position. Each venue change rebuilds or adjusts that scene, then refreshes the
 * device list, the channel grid and the preview. Before a change, the state is copied into an undo
 * field, undoMode is set and the Undo menu is relabelled. Code-driven updates are kept from
 * re-triggering the input handlers by disabling controls or raising bUpdating flags, because each
 * handler returns early when it sees them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;

namespace BackingTrackWorkstation
{
    public partial class dorrivioWinEditMain : Window
    {
        /// <summary>
        /// Asks for a target file and saves the current scene there, naming the scene after the
        /// chosen file. The dialog starts in the folder of the scene's last file if that file
        /// exists, else in the configured scene folder, else in the program's folder. Cancelling
        /// leaves the scene and its name unchanged.
        /// </summary>
        private void SaveDMXSceneAs()
        {
            SaveFileDialog sfd = new SaveFileDialog();

            // The scene filter comes first, so FilterIndex 1 preselects it, and "All files" is
            // appended as the second choice.
            string strFilter = dorrivioBTWConstants.DMXSceneFileExtFilter;
            strFilter += "|All files (*.*)|*.*";

            sfd.Filter = strFilter;
            sfd.FilterIndex = 1;
            sfd.OverwritePrompt = true;
            sfd.Title = "Save DMX Scene...";

            // File.Exists returns false for a null or missing path, so a scene never saved falls
            // through to the configured folder.
            if (File.Exists(dorrivioDMXScene1.sFilename))
            {
                try
                {
                    sfd.InitialDirectory = new FileInfo(dorrivioDMXScene1.sFilename).Directory.FullName;
                    string s = dorrivioDMXScene1.sName;
                    sfd.FileName = s + dorrivioBTWConstants.DMXSceneFileExt;
                }
                catch (Exception ex)
                {
                    // A bad stored path only produces a message, and the dialog still opens
                    // without a starting folder set here.
                    MessageBox.Show("Filename: " + dorrivioDMXScene1.sFilename + " Error: " + ex.Message, "File Directory Error...");
                }
            }
            else if (System.IO.Directory.Exists(AppConfig.BTWDMXSceneFolder))
            {
                sfd.InitialDirectory = AppConfig.BTWDMXSceneFolder;
            }
            else
            {
                sfd.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }

            // Name precedence: text in the name box that ends in "*" wins over the scene's stored
            // name, which wins over "NewScene".
            string sSceneName = "NewScene"; // default
            if (dorrivioDMXScene1.sName != "")
            {
                sSceneName = dorrivioDMXScene1.sName;
            }
            // For example, a box reading "Intro*" gives "Intro". A box holding only "*" is
            // ignored, because stripping the star would leave nothing.
            if (txtDMXSceneName.Text != "" && txtDMXSceneName.Text != "*" && txtDMXSceneName.Text.EndsWith("*"))
            {
                sSceneName = txtDMXSceneName.Text.Substring(0, txtDMXSceneName.Text.Length-1); // take off the *
            }
            sfd.FileName = sSceneName + dorrivioBTWConstants.DMXSceneFileExt;

            // ShowDialog returns a nullable bool, so both false and null count as cancel.
            var bResult = sfd.ShowDialog();
            if (bResult != true)
            {
                return;
            }
            string sFN = sfd.FileName;
            FileInfo fi = new FileInfo(sFN);
            // The extension is removed, e.g. "Intro.dsn" gives "Intro".
            sSceneName = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
            // The name is set before SaveDMXScene runs, so the scene is written under the name
            // taken from the chosen file.
            _setSceneName(sSceneName);

            SaveDMXScene(sFN);
        }

        /// <summary>
        /// Writes the current scene to the given path through the scene's own Save method. On
        /// success it reports with a message box and clears the save-needed state.
        /// </summary>
        private void SaveDMXScene(string filename)
        {
            // The scene keeps the path it was saved to, so later dialogs open in that folder. A
            // failed save keeps the earlier path and the unsaved mark.
            string sOldFilename = dorrivioDMXScene1.sFilename;
            dorrivioDMXScene1.sFilename = filename;
            if (dorrivioDMXScene1.Save(filename) == true)
            { 
                MessageBox.Show(dorrivioDMXScene1.sName + " has been saved");
                _setDMXSceneSaveNeeded(false);
            }
            else
            {
                dorrivioDMXScene1.sFilename = sOldFilename;
            }
        }

        /// <summary>
        /// Loads a scene file into a separate scene object and swaps it in only when loading
        /// succeeds and any device-count mismatch is accepted. A failed or cancelled load leaves
        /// dorrivioDMXScene1 untouched. At least one venue device must exist first.
        /// </summary>
        private void MnuLoadScene_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1)
            {
                MessageBox.Show("Error: No DMX Venue Settings Loaded.");
                return;
            }
            // Taken now because SetDMXScene rebuilds the list with Items.Clear, which drops the
            // selection. It is restored at the end.
            int iSelectedIndex = lstDMXDevices.SelectedIndex;

            OpenFileDialog ofd = new OpenFileDialog();

            string strFilter = dorrivioBTWConstants.DMXSceneFileExtFilter;
            strFilter += "|All files (*.*)|*.*";

            ofd.Filter = strFilter;
            ofd.FilterIndex = 1;
            ofd.Title = "Load DMX Scene...";

            try
            {
                // The starting folder is chosen as in SaveDMXSceneAs. The whole block sits in the
                // try, so a bad stored path shows a message and the dialog still opens.
                if (File.Exists(dorrivioDMXScene1.sFilename))
                {
                    ofd.InitialDirectory = new FileInfo(dorrivioDMXScene1.sFilename).Directory.FullName;
                    string s = Path.GetFileNameWithoutExtension(dorrivioDMXScene1.sFilename);
                    ofd.FileName = s + dorrivioBTWConstants.DMXSceneFileExt;
                }
                else
                {
                    if (System.IO.Directory.Exists(AppConfig.BTWDMXSceneFolder))
                    {
                        ofd.InitialDirectory = AppConfig.BTWDMXSceneFolder;
                    }
                    else
                    {
                        ofd.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    // In this branch the stored path does not exist on disk, so its text with the
                    // scene extension added is offered as the file name.
                    ofd.FileName = dorrivioDMXScene1.sFilename + dorrivioBTWConstants.DMXSceneFileExt;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "File Directory Error...");
            }

            var bResult = ofd.ShowDialog();
            if (bResult != true)
            {
                return;
            }
            string sFN = ofd.FileName;

            FileInfo fi = new FileInfo(sFN);
            // The scene is built on the current venue but kept apart from dorrivioDMXScene1 until
            // every check below passes.
            dorrivioDMXScene dorrivioDMXScenex = new dorrivioDMXScene(AppConfig.DMX);
            bool bLoad = dorrivioDMXScenex.Load(sFN);

            if (bLoad != true)
            {
                return;
            }

            // A mismatch only triggers a warning. On OK the scene is used as loaded, and the
            // device list, channel grid and SetNumChannels each compare indices against the
            // scene's iNumDevices, so devices without a preset are shown without values.
            if (AppConfig.DMX.iNumDMXDevices != dorrivioDMXScenex.iNumDevices)
            {
                MessageBoxResult mbr = MessageBox.Show("Scene file contains a different number of DMX devices than in the current venue setup."
                  + " Do you want to continue loading the scene?", "DMX Venue Mismatch...", MessageBoxButton.OKCancel);
                if (mbr != MessageBoxResult.OK)
                { 
                    return;
                }

            }
            SetDMXScene(dorrivioDMXScenex);
            // Setting the selection fires LstDMXDevices_SelectionChanged, which reloads the device
            // fields and the channel grid. If nothing was selected before, -1 leaves the list
            // unselected.
            lstDMXDevices.SelectedIndex = iSelectedIndex;
        }

        /// <summary>
        /// Makes a new scene built from the given one the edited scene, after storing a copy of the
        /// replaced scene for undo. It then refreshes the name box, the save-needed state, the
        /// device list, the channel grid and the preview.
        /// </summary>
        private void SetDMXScene( dorrivioDMXScene DMXScene)
        {

            // The scene being replaced is kept for undo, as SetDMXVenueSettings does for the venue.
            dorrivioDMXSceneUndo = new dorrivioDMXScene(dorrivioDMXScene1);
            // Only one undo slot exists. Each change kind sets undoMode, so a later change of any
            // other kind replaces this undo target.
            undoMode = dorrivioUndoMode.DMXScene;
            mnuUndo.Header = "Undo DMX Scene Change";
            mnuUndo.IsEnabled = true;

            // dorrivioDMXScene1 contains the scene current loaded by the player or by this editor
            dorrivioDMXScene1 = new dorrivioDMXScene(DMXScene);

            // stop some properties being updated which are about to be updated
            txtDMXSceneName.IsEnabled = false;
            txtDMXSceneName.Text = dorrivioDMXScene1.sName;
            txtDMXSceneName.IsEnabled = true;
            // Cleared after the name is written, so a freshly set scene starts with no pending
            // save.
            _setDMXSceneSaveNeeded(false);

            // The device list is rebuilt first. _updateDMXChannelList reads
            // lstDMXDevices.SelectedIndex, which is -1 after the rebuild, so the grid comes out
            // empty until a caller restores the selection.
            _updateDMXDeviceList();

            _updateDMXChannelList();

            ShowScene();
        }

        /// <summary>
        /// Makes the scene currently being edited the venue's default scene, with undo.
        /// </summary>
        private void mnuSetDefaultScene_Click(object sender, RoutedEventArgs e)
        {
            SetDMXDefaultScene(dorrivioDMXScene1);
        }

        /// <summary>
        /// Stores a new scene built from DefaultScene as AppConfig.DMX.DefaultDMXScene. The
        /// previous default is kept first in its own undo field.
        /// </summary>
        private void SetDMXDefaultScene(dorrivioDMXScene DefaultScene)
        {
            dorrivioDMXDefaultSceneUndo = new dorrivioDMXScene(AppConfig.DMX.DefaultDMXScene);
            undoMode = dorrivioUndoMode.DMXDefaultScene;
            mnuUndo.Header = "Undo DMX Default Scene Change";
            mnuUndo.IsEnabled = true;

            AppConfig.DMX.DefaultDMXScene = new dorrivioDMXScene(DefaultScene);
        }

        /// <summary>
        /// Shows the venue's default scene in the editor, or reports that none is set.
        /// </summary>
        private void mnuLoadDefaultScene_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.DefaultDMXScene == null)
            {
                MessageBox.Show("No Default DMX Scene Set");
                return;
            }
            ShowDefaultScene();
        }

        /// <summary>
        /// Replaces the edited scene with one built from the venue default, without taking an undo
        /// copy and without touching the name box or save-needed state. If no default exists, only
        /// the views are refreshed from the current scene.
        /// </summary>
        private void ShowDefaultScene()
        {
            if (AppConfig.DMX.DefaultDMXScene != null)
            { 
                dorrivioDMXScene1 = new dorrivioDMXScene(AppConfig.DMX.DefaultDMXScene);
            }
            _updateDMXDeviceList();
            _updateDMXChannelList();
            ShowScene();
        }

        /// <summary>
        /// Appends a new device placed right after the last device's channels and re-sorts the
        /// venue by start channel. The edited scene is then replaced by a new one built from the
        /// updated venue, and the new device is selected.
        /// </summary>
        private void MnuDMXDeviceListAdd_Click(object sender, RoutedEventArgs e)
        {
            // take backup
            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;

            // The DMX On box is cleared while the device layout is changing.
            if (bDMXon() == true)
            { 
                chkDMXOn.IsChecked = false;
            }

            dorrivioDMXdevice DMXdevice = new dorrivioDMXdevice();
            if (AppConfig.DMX.iNumDMXDevices > 0)
            {
                // Placement example: if the last device starts at 10 and has 6 channels, the new
                // one starts at 16. With no devices yet, the new device keeps its constructor's
                // start channel.
                DMXdevice.iStartChannel = AppConfig.DMX.DMXDevice[AppConfig.DMX.iNumDMXDevices - 1].iStartChannel + AppConfig.DMX.DMXDevice[AppConfig.DMX.iNumDMXDevices - 1].iNumChannels;
                // For example, a last device at 505 with 8 channels gives 513, which is stored as
                // 512.
                DMXdevice.iStartChannel = DMXdevice.iStartChannel > 512 ? 512 : DMXdevice.iStartChannel;
            }

            AppConfig.DMX.AddDMXDevice(DMXdevice);
            AppConfig.DMX.SortDMXDeviceByChannel();

            dorrivioDMXScene1 = new dorrivioDMXScene(AppConfig.DMX);

            // The new start is at or past the previous last device's start, so after sorting the
            // new device normally ends up as the last entry. That entry's channel names are reset
            // and it is selected below.
            _resetDMXChannelNames(AppConfig.DMX.iNumDMXDevices - 1);

            _updateDMXDeviceList();
            // Setting the selection fires SelectionChanged, which loads the device's fields and
            // channel grid.
            lstDMXDevices.SelectedIndex = AppConfig.DMX.iNumDMXDevices - 1;
        }

        private void MnuDMXDeviceListDelete_Click(object sender, RoutedEventArgs e)
        {
            _deleteSelectedDMXDevice();
        }

        /// <summary>
        /// Asks for confirmation, then removes the selected device, keeping a venue copy for undo.
        /// The scene is then rebuilt from the reduced venue and the views are refreshed.
        /// </summary>
        private void _deleteSelectedDMXDevice()
        { 
            // -1 means nothing is selected in the list.
            if (lstDMXDevices.SelectedIndex == -1)
            {
                MessageBox.Show("Please select a DMX Device to delete...", "Select DMX Device...");
                return;
            }
            int iIndexToDelete = lstDMXDevices.SelectedIndex;

            MessageBoxResult mbr = MessageBox.Show("Are you sure you want to delete " + AppConfig.DMX.DMXDevice[iIndexToDelete].sName + "?",
                "Delete DMX Device...", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (mbr == MessageBoxResult.Yes)
            { 
                // take backup
                dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
                undoMode = dorrivioUndoMode.DMXVenueSettings;
                mnuUndo.Header = "Undo DMX Venue Settings Change";
                mnuUndo.IsEnabled = true;

                AppConfig.DMX.DeleteDMXDevice(iIndexToDelete);
                // Presets are matched to devices by position, so after a removal the scene is
                // rebuilt from the venue rather than left with shifted presets.
                dorrivioDMXScene1 = new dorrivioDMXScene(AppConfig.DMX);
                _updateDMXDeviceList();
                // After the list rebuild nothing is selected, so the channel grid is emptied here.
                _updateDMXChannelList();
                ShowScene(); 
            }
        }

        /// <summary>
        /// Appends a copy of the selected device, placed after the last device's channels, to both
        /// the venue and the edited scene. Both are sorted by channel in the same step, so that
        /// their entries stay in the same order.
        /// </summary>
        private void MnuDMXDeviceListDuplicate_Click(object sender, RoutedEventArgs e)
        {
            if (lstDMXDevices.SelectedIndex == -1)
            {
                MessageBox.Show("Please select a DMX Device to duplicate...", "Select DMX Device...");
                return;
            }

            // take backup
            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;

            int iIndexToDuplicate = lstDMXDevices.SelectedIndex;

            dorrivioDMXdevice DMXdevice = new dorrivioDMXdevice(AppConfig.DMX.DMXDevice[iIndexToDuplicate]);
            // Same placement rule as adding: for example, a last device at 100 with 12 channels
            // puts the copy at 112, with a cap of 512.
            DMXdevice.iStartChannel = AppConfig.DMX.DMXDevice[AppConfig.DMX.iNumDMXDevices - 1].iStartChannel + AppConfig.DMX.DMXDevice[AppConfig.DMX.iNumDMXDevices - 1].iNumChannels;
            DMXdevice.iStartChannel = DMXdevice.iStartChannel > 512 ? 512 : DMXdevice.iStartChannel;

            AppConfig.DMX.AddDMXDevice(DMXdevice);
            AppConfig.DMX.SortDMXDeviceByChannel();

            // Unlike adding, the edited scene is extended rather than rebuilt, so the other
            // devices' preset values survive.
            dorrivioDMXScene1.AddDMXDevice(DMXdevice);
            dorrivioDMXScene1.SortDMXDeviceByChannel();

            _updateDMXDeviceList();
            lstDMXDevices.SelectedIndex = AppConfig.DMX.iNumDMXDevices - 1;
        }

        /// <summary>
        /// Rebuilds the device list rows from the venue and the edited scene. Device 2 at start 17
        /// named "Wash" shows "2[17] Wash". An unnamed two-channel preset holding 255 and 0 shows
        /// "[255] [0] ". Devices without a preset in the scene show an empty preset text.
        /// </summary>
        private void _updateDMXDeviceList()
        {

            // Set while the list is cleared and refilled, so SelectionChanged ignores the events
            // those calls raise.
            bUpdatingDMXDeviceList = true;

            lstDMXDevices.Items.Clear();

            // The array holds the same row objects that are added to the list box.
            DMXDeviceList = new dorrivioDMXDeviceInfo[AppConfig.DMX.iNumDMXDevices];
            for (int i = 0; i < AppConfig.DMX.iNumDMXDevices; i++)
            {
                string DMXDeviceName = (i + 1).ToString() + "[" + AppConfig.DMX.DMXDevice[i].iStartChannel.ToString() + "] ";
                DMXDeviceName += AppConfig.DMX.DMXDevice[i].sName;

                string DMXDevicePreset = "";
                if (i < dorrivioDMXScene1.iNumDevices)
                { 
                    if (dorrivioDMXScene1.Preset[i].sName != "")
                    {
                        DMXDevicePreset = dorrivioDMXScene1.Preset[i].sName;
                    }
                    else
                    { 
                        DMXDevicePreset = "";
                        for (int j = 0; j < dorrivioDMXScene1.Preset[i].iNumChannels; j++)
                        { 
                            DMXDevicePreset += "["+ dorrivioDMXScene1.Preset[i].DMXValue[j].ToString() + "] ";
                        }
                    }
                }

                DMXDeviceList[i] = new dorrivioDMXDeviceInfo();
                DMXDeviceList[i].Name = DMXDeviceName;
                DMXDeviceList[i].Type = AppConfig.DMX.DMXDevice[i].sType;
                DMXDeviceList[i].Preset = DMXDevicePreset;
                lstDMXDevices.Items.Add(DMXDeviceList[i]);
            }

            bUpdatingDMXDeviceList = false;
        }

        /// <summary>
        /// Used both when no valid device is selected and around code-driven field updates, since
        /// the text handlers return while their box is disabled.
        /// </summary>
        private void DisableDeviceSettingsInput()
        { 
            txtDeviceName.IsEnabled = false;
            txtDeviceType.IsEnabled = false;
            txtNumChannels.IsEnabled = false;
            cmdUpNumChannels.IsEnabled = false;
            cmdDownNumChannels.IsEnabled = false;
            txtStartChannel.IsEnabled = false;
            cmdUpStartChannel.IsEnabled = false;
            cmdDownStartChannel.IsEnabled = false;
            chkDMXRGB.IsEnabled = false;
            btnSelectColor.IsEnabled = false;
            txtRChannel.IsEnabled = false;
            cmdUpRChannel.IsEnabled = false;
            cmdDownRChannel.IsEnabled = false;
            txtGChannel.IsEnabled = false;
            cmdUpGChannel.IsEnabled = false;
            cmdDownGChannel.IsEnabled = false;
            txtBChannel.IsEnabled = false;
            cmdUpBChannel.IsEnabled = false;
            cmdDownBChannel.IsEnabled = false;
            chkDMXShutter.IsEnabled = false;
            txtShutterChannel.IsEnabled = false;
            cmdUpShutterChannel.IsEnabled = false;
            cmdDownShutterChannel.IsEnabled = false;
            txtShutterMin.IsEnabled = false;
            cmdUpShutterMin.IsEnabled = false;
            cmdDownShutterMin.IsEnabled = false;
            txtShutterMax.IsEnabled = false;
            cmdUpShutterMax.IsEnabled = false;
            cmdDownShutterMax.IsEnabled = false;
            mnuDeviceSettingsLoad.IsEnabled = false;
            mnuDeviceSettingsSave.IsEnabled = false;
            txtPresetName.IsEnabled = false;
        }

        /// <summary>
        /// Basic fields are always enabled. The RGB channel controls and colour button are enabled
        /// only while RGB is ticked, and the shutter controls only while Shutter is ticked.
        /// </summary>
        private void EnableDeviceSettingsInput()
        {
            txtDeviceName.IsEnabled = true;
            txtDeviceType.IsEnabled = true;
            txtNumChannels.IsEnabled = true;
            cmdUpNumChannels.IsEnabled = true;
            cmdDownNumChannels.IsEnabled = true;
            txtStartChannel.IsEnabled = true;
            cmdUpStartChannel.IsEnabled = true;
            cmdDownStartChannel.IsEnabled = true;
            chkDMXRGB.IsEnabled = true;
            if (chkDMXRGB.IsChecked == true)
            {
                btnSelectColor.IsEnabled = true;
                txtRChannel.IsEnabled = true;
                cmdUpRChannel.IsEnabled = true;
                cmdDownRChannel.IsEnabled = true;
                txtGChannel.IsEnabled = true;
                cmdUpGChannel.IsEnabled = true;
                cmdDownGChannel.IsEnabled = true;
                txtBChannel.IsEnabled = true;
                cmdUpBChannel.IsEnabled = true;
                cmdDownBChannel.IsEnabled = true;
            }
            chkDMXShutter.IsEnabled = true;
            if (chkDMXShutter.IsChecked == true)
            {
                txtShutterChannel.IsEnabled = true;
                cmdUpShutterChannel.IsEnabled = true;
                cmdDownShutterChannel.IsEnabled = true;
                txtShutterMin.IsEnabled = true;
                cmdUpShutterMin.IsEnabled = true;
                cmdDownShutterMin.IsEnabled = true;
                txtShutterMax.IsEnabled = true;
                cmdUpShutterMax.IsEnabled = true;
                cmdDownShutterMax.IsEnabled = true;
            }
            mnuDeviceSettingsLoad.IsEnabled = true;
            mnuDeviceSettingsSave.IsEnabled = true;
            txtPresetName.IsEnabled = true;
        }

        /// <summary>
        /// Loads the selected device's settings into the input fields, then refreshes the channel
        /// grid for that device.
        /// </summary>
        private void LstDMXDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bUpdatingDMXDeviceList == true) // this prevents a recursion when updating this control
            { return; }

            // The name and type handlers disable the list while they rebuild and reselect it, so
            // this handler does not rewrite the box the user is typing in.
            if (lstDMXDevices.IsEnabled != true)
            { return; }


            if (AppConfig.DMX.iNumDMXDevices < 1) // no DMX device so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0) // no DMX selected so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }


            int iSelectedIndex = lstDMXDevices.SelectedIndex; // thsi device is selected
            if (iSelectedIndex >= AppConfig.DMX.iNumDMXDevices) // input error: out of bound!
            {
                MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            // Disabling first makes the TextChanged handlers ignore the values written below.
            DisableDeviceSettingsInput(); // to prevent infinite spinning with input change handlers we disable the controls and then update the input
            txtDeviceName.Text = AppConfig.DMX.DMXDevice[iSelectedIndex].sName;
            txtDeviceType.Text = AppConfig.DMX.DMXDevice[iSelectedIndex].sType;
            txtNumChannels.Text = AppConfig.DMX.DMXDevice[iSelectedIndex].iNumChannels.ToString();
            txtStartChannel.Text = AppConfig.DMX.DMXDevice[iSelectedIndex].iStartChannel.ToString();

            chkDMXRGB.IsChecked = AppConfig.DMX.DMXDevice[iSelectedIndex].bRGB;
            btnSelectColor.Background = new SolidColorBrush(GetDMXDeviceColor(iSelectedIndex));

            // Role channels are stored zero-based and shown one-based: an iRChannel of 0 is shown
            // as "1". Shutter minimum and maximum are raw values and are shown unchanged.
            txtRChannel.Text = (AppConfig.DMX.DMXDevice[iSelectedIndex].iRChannel + 1).ToString();
            txtGChannel.Text = (AppConfig.DMX.DMXDevice[iSelectedIndex].iGChannel + 1).ToString();
            txtBChannel.Text = (AppConfig.DMX.DMXDevice[iSelectedIndex].iBChannel + 1).ToString();

            chkDMXShutter.IsChecked = AppConfig.DMX.DMXDevice[iSelectedIndex].bShutter;
            txtShutterChannel.Text = (AppConfig.DMX.DMXDevice[iSelectedIndex].iShutterChannel + 1).ToString();
            txtShutterMin.Text = (AppConfig.DMX.DMXDevice[iSelectedIndex].iShutterMin).ToString();
            txtShutterMax.Text = (AppConfig.DMX.DMXDevice[iSelectedIndex].iShutterMax).ToString();


            // Re-enabled only after every field holds the new device's values. This also applies
            // the RGB and shutter checkbox states to their dependent controls.
            EnableDeviceSettingsInput();

            _updateDMXChannelList();
        }

        /// <summary>
        /// Each keystroke takes a new venue undo copy and writes the box text into the selected
        /// device's name, so undo returns to the state before the latest keystroke. The list is
        /// then rebuilt to show the new name and reselected.
        /// </summary>
        private void TxtDeviceName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtDeviceName.IsEnabled == false)
            { return; }

            if (AppConfig.DMX.iNumDMXDevices < 1) // no DMX device so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0) // no DMX selected so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }


            int iSelectedIndex = lstDMXDevices.SelectedIndex; // thsi device is selected
            if (iSelectedIndex >= AppConfig.DMX.iNumDMXDevices) // input error: out of bound!
            {
                MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            // take backup
            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;

            AppConfig.DMX.DMXDevice[iSelectedIndex].sName = txtDeviceName.Text;
            string DMXDeviceName = (iSelectedIndex + 1).ToString() + "[" + AppConfig.DMX.DMXDevice[iSelectedIndex].iStartChannel.ToString() + "] ";
            DMXDeviceName += AppConfig.DMX.DMXDevice[iSelectedIndex].sName;
            // Disabled during the rebuild and reselect so SelectionChanged returns early and does
            // not reload the fields.
            lstDMXDevices.IsEnabled = false;
            _updateDMXDeviceList();
            lstDMXDevices.SelectedIndex = iSelectedIndex;
            lstDMXDevices.IsEnabled = true;
        }


        /// <summary>
        /// Same pattern as the name box: each keystroke takes an undo copy, stores the type and
        /// rebuilds the list without reloading the fields.
        /// </summary>
        private void TxtDeviceType_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtDeviceType.IsEnabled == false)
            { return; }

            if (AppConfig.DMX.iNumDMXDevices < 1) // no DMX device so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0) // no DMX selected so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }


            int iSelectedIndex = lstDMXDevices.SelectedIndex; // thsi device is selected
            if (iSelectedIndex >= AppConfig.DMX.iNumDMXDevices) // input error: out of bound!
            {
                MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            // take backup
            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;

            AppConfig.DMX.DMXDevice[iSelectedIndex].sType = txtDeviceType.Text;
            lstDMXDevices.IsEnabled = false;
            _updateDMXDeviceList();
            lstDMXDevices.SelectedIndex = iSelectedIndex;
            lstDMXDevices.IsEnabled = true;
        }

        /// <summary>
        /// Parses the box as a channel count and applies it clamped to 1..512: "0" becomes 1 and
        /// "600" becomes 512. Non-numeric text is ignored until LostFocus restores the stored
        /// count.
        /// </summary>
        private void TxtNumChannels_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtNumChannels.IsEnabled == false)
            { return; }

            if (AppConfig.DMX.iNumDMXDevices < 1) // no DMX device so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0) // no DMX selected so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }


            int iSelectedIndex = lstDMXDevices.SelectedIndex; // thsi device is selected
            if (iSelectedIndex >= AppConfig.DMX.iNumDMXDevices) // input error: out of bound!
            {
                MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            int iNumChannels;
            if (Int32.TryParse(txtNumChannels.Text, out iNumChannels))
            { 
                iNumChannels = iNumChannels < 1 ? 1 : iNumChannels;
                iNumChannels = iNumChannels > 512 ? 512 : iNumChannels;

                SetNumChannels(iSelectedIndex, iNumChannels);
            }
        }

        /// <summary>
        /// Takes a venue undo copy, resizes the device, gives it a fresh preset and resets its
        /// channel names. It then rebuilds and reselects the list and refreshes the preview.
        /// </summary>
        private void SetNumChannels(int iIndex, int iNumChannels)
        {
            // take backup
            dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
            undoMode = dorrivioUndoMode.DMXVenueSettings;
            mnuUndo.Header = "Undo DMX Venue Settings Change";
            mnuUndo.IsEnabled = true;


            AppConfig.DMX.DMXDevice[iIndex].SetNumChannels(iNumChannels);

            // Changing the channel count replaces this device's preset with a fresh one of the new
            // size, so its previous preset values are lost. A scene with fewer devices has no
            // preset for it.
            if (iIndex < dorrivioDMXScene1.iNumDevices)
            {
                dorrivioDMXScene1.Preset[iIndex] = new dorrivioDMXPreset(AppConfig.DMX.DMXDevice[iIndex].iNumChannels);
            }
            
            // Run after the resize so the name and comment arrays match the new count, since
            // _updateDMXChannelList indexes them per channel.
            _resetDMXChannelNames(iIndex);

            _updateDMXDeviceList();
            // The list is not disabled here, so reselecting fires SelectionChanged. That rewrites
            // the count box with the clamped stored value and refills the channel grid.
            lstDMXDevices.SelectedIndex = iIndex;
            
            ShowScene(); // update show preview just in case there was a preview of this device showing
        }

        /// <summary>
        /// Steps the count by writing into the box, so TxtNumChannels_TextChanged does the
        /// clamping, undo copy and update. It stops at 512.
        /// </summary>
        private void CmdUpNumChannels_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1) // no DMX device so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0) // no DMX selected so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }


            int iSelectedIndex = lstDMXDevices.SelectedIndex; // thsi device is selected
            if (iSelectedIndex >= AppConfig.DMX.iNumDMXDevices) // input error: out of bound!
            {
                MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            if (AppConfig.DMX.DMXDevice[iSelectedIndex].iNumChannels >= 512)
                return;

            txtNumChannels.Text = (AppConfig.DMX.DMXDevice[iSelectedIndex].iNumChannels + 1).ToString();
        }

        /// <summary>
        /// Steps the count down through the box in the same way, and stops at 1.
        /// </summary>
        private void CmdDownNumChannels_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.DMX.iNumDMXDevices < 1) // no DMX device so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0) // no DMX selected so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }


            int iSelectedIndex = lstDMXDevices.SelectedIndex; // thsi device is selected
            if (iSelectedIndex >= AppConfig.DMX.iNumDMXDevices) // input error: out of bound!
            {
                MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            if (AppConfig.DMX.DMXDevice[iSelectedIndex].iNumChannels <2)
                return;

            txtNumChannels.Text = (AppConfig.DMX.DMXDevice[iSelectedIndex].iNumChannels - 1).ToString();
        }

        /// <summary>
        /// When focus leaves the count box, it is rewritten with the stored count, so leftover text
        /// such as "abc" or "" is replaced.
        /// </summary>
        private void TxtNumChannels_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNumChannels.IsEnabled == false)
            { return; }

            if (AppConfig.DMX.iNumDMXDevices < 1) // no DMX device so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0) // no DMX selected so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }


            int iSelectedIndex = lstDMXDevices.SelectedIndex; // this device is selected
            if (iSelectedIndex >= AppConfig.DMX.iNumDMXDevices) // input error: out of bound!
            {
                MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            txtNumChannels.IsEnabled = false; // stop the text change handler firing off
            txtNumChannels.Text = AppConfig.DMX.DMXDevice[iSelectedIndex].iNumChannels.ToString();
            txtNumChannels.IsEnabled = true;
        }

        /// <summary>
        /// Parses the box as a start channel, clamps it to 1..512 ("0" becomes 1, "700" becomes
        /// 512) and passes it to SetStartChannel. Non-numeric text is ignored.
        /// </summary>
        private void TxtStartChannel_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtStartChannel.IsEnabled == false)
            { return; }

            if (AppConfig.DMX.iNumDMXDevices < 1) // no DMX device so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }
            if (lstDMXDevices.SelectedIndex < 0) // no DMX selected so disable all the input controls
            {
                DisableDeviceSettingsInput();
                return;
            }


            int iSelectedIndex = lstDMXDevices.SelectedIndex; // thsi device is selected
            if (iSelectedIndex >= AppConfig.DMX.iNumDMXDevices) // input error: out of bound!
            {
                MessageBox.Show("Error: Selected device index is greater than number of devices");
                DisableDeviceSettingsInput();
                return;
            }

            int iStartChannel;
            if (Int32.TryParse(txtStartChannel.Text, out iStartChannel))
            {
                iStartChannel = iStartChannel < 1 ? 1 : iStartChannel;
                iStartChannel = iStartChannel > 512 ? 512 : iStartChannel;

                SetStartChannel(iSelectedIndex, iStartChannel);
            }
        }

        /// <summary>
        /// Fills the channel grid with the selected device's channels: address, name, comment and
        /// the value the current scene holds for it. Nothing selected leaves the grid empty.
        /// </summary>
        private void _updateDMXChannelList()
        {
            bUpdatingDMXChannelList = true;

            // The grid is unbound while the rows are rebuilt and rebound afterwards, so it shows
            // the new rows.
            dtgDMXChannels.ItemsSource = null;
            DMXChannelList.Clear();
            txtPresetName.Text = "";

            int iIndex = lstDMXDevices.SelectedIndex;
            // All three bounds are needed. After a mismatched scene is loaded, the selected device
            // can lack a preset in the scene.
            if ((iIndex >= 0) && (iIndex < AppConfig.DMX.iNumDMXDevices) && (iIndex < dorrivioDMXScene1.iNumDevices))
            {
                dorrivioDMXdevice DMXDevice = AppConfig.DMX.DMXDevice[iIndex];
                dorrivioDMXPreset DMXPreset = dorrivioDMXScene1.Preset[iIndex];
                txtPresetName.Text = DMXPreset.sName;

                for (int j = 0; j < DMXDevice.iNumChannels; j++)
                {
                    dorrivioDMXDeviceChannelInfo ChannelInfo = new dorrivioDMXDeviceChannelInfo();
                    // The Channel column shows absolute DMX addresses: a device starting at 17
                    // lists 17, 18, 19 and so on.
                    ChannelInfo.Channel = (DMXDevice.iStartChannel + j).ToString();
                    ChannelInfo.Name = DMXDevice.sChannelName[j];
                    ChannelInfo.Comments = DMXDevice.sChannelComments[j];
                    // A preset narrower than its device shows 0 for the channels it lacks.
                    ChannelInfo.Value = (j < DMXPreset.iNumChannels) ? DMXPreset.DMXValue[j] : 0;
                    DMXChannelList.Add(ChannelInfo);
                }
            }

            dtgDMXChannels.ItemsSource = DMXChannelList;

            bUpdatingDMXChannelList = false;
        }

        /// <summary>
        /// Renames the device's channels after a change to its channel count or channel roles: the
        /// R, G, B and shutter channels are named for their role, the rest "Ch:n". Comments are
        /// kept.
        /// </summary>
        private void _resetDMXChannelNames(int iIndex)
        {
            // Renames are skipped for an index outside the venue's device list.
            if ((iIndex < 0) || (iIndex >= AppConfig.DMX.iNumDMXDevices))
            {
                return;
            }

            dorrivioDMXdevice DMXDevice = AppConfig.DMX.DMXDevice[iIndex];
            // The old comments are kept before the arrays are replaced and then copied back by
            // position. A device that grew gets "" for its new channels, and one that shrank drops
            // the trailing comments.
            string[] sOldComments = DMXDevice.sChannelComments;
            DMXDevice.sChannelName = new string[DMXDevice.iNumChannels];
            DMXDevice.sChannelComments = new string[DMXDevice.iNumChannels];

            for (int j = 0; j < DMXDevice.iNumChannels; j++)
            {
                DMXDevice.sChannelName[j] = "Ch:" + (j + 1).ToString();
                if (DMXDevice.bRGB)
                {
                    // Role channels are zero-based: with iRChannel 0, the channel otherwise named
                    // "Ch:1" becomes "Red". The shutter check runs after the colours, so a channel
                    // sharing both roles ends up named "Shutter".
                    if (j == DMXDevice.iRChannel) { DMXDevice.sChannelName[j] = "Red"; }
                    if (j == DMXDevice.iGChannel) { DMXDevice.sChannelName[j] = "Green"; }
                    if (j == DMXDevice.iBChannel) { DMXDevice.sChannelName[j] = "Blue"; }
                }
                if (DMXDevice.bShutter && (j == DMXDevice.iShutterChannel))
                {
                    DMXDevice.sChannelName[j] = "Shutter";
                }
                DMXDevice.sChannelComments[j] = (j < sOldComments.Length) ? sOldComments[j] : "";
            }
        }
    }
}
