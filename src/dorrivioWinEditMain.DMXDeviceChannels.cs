/*
 * Edits one DMX device's channel settings in the venue editor: its start channel, the RGB and
 * shutter options, and the R, G, B and shutter channel offsets inside the device, always for the
 * device selected in lstDMXDevices. Every handler that changes AppConfig.DMX first copies the
 * whole DMX settings into the single undo snapshot and enables the Undo menu, then writes the
 * value and refreshes the channel names, both lists and the scene preview. The up and down buttons
 * only write a number into the matching text box, and the text-changed handlers for R, G, B and
 * shutter parse, clamp and store it. Lost-focus handlers put the stored value back into the box
 * while the box is disabled, so the IsEnabled guard at the top of those text handlers skips that
 * write. Offsets are stored 0-based and shown 1-based, while start channels are shown as stored.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BackingTrackWorkstation
{
	public partial class dorrivioWinEditMain
	{
		/// <summary>
		/// Sets device iIndex's start channel, re-sorts the devices by start channel and selects
		/// the device at its new position. The two loops find that position before sorting, relying
		/// on the other devices already being in ascending order. Example: starts 1, 10, 20, 30
		/// with device 0 set to 25; the forward loop moves iNewIndex to 1 (25&gt;10) and then 2
		/// (25&gt;20), 30 stops it, the backward loop does not run, and after sorting 25 is at
		/// index 2.
		/// </summary>
		private void SetStartChannel(int iIndex, int iStartChannel) {
			// The snapshot is taken before any field changes, so undo restores the earlier value;
			// it replaces any previous snapshot, so only one step can be undone.
			dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
			undoMode = dorrivioUndoMode.DMXVenueSettings;
			mnuUndo.Header = "Undo DMX Venue Settings Change";
			mnuUndo.IsEnabled = true;

			// The scene keeps its own StartChannel array indexed like DMXDevice, so both have to
			// change together.
			AppConfig.DMX.DMXDevice[iIndex].iStartChannel = iStartChannel;
			dorrivioDMXScene1.StartChannel[iIndex] = iStartChannel;

			AppConfig.DMX.DMXDevice[iIndex].iStartChannel = iStartChannel;
			dorrivioDMXScene1.StartChannel[iIndex] = iStartChannel;
			int iNewIndex = iIndex;
			// Scans the devices after iIndex; each later device with a smaller start channel moves
			// the target one place down, and the last match wins.
			for (int i = iIndex; i < AppConfig.DMX.iNumDMXDevices - 1; i++) {
				if (AppConfig.DMX.DMXDevice[iIndex].iStartChannel >
					AppConfig.DMX.DMXDevice[i + 1].iStartChannel) iNewIndex = i + 1;
			}
			// Scans the devices before iIndex; each earlier device with a larger start channel
			// moves the target up, ending at the lowest match. With the rest sorted, at most one
			// of the two loops changes iNewIndex.
			for (int i = iIndex; i > 0; i--) {
				if (AppConfig.DMX.DMXDevice[iIndex].iStartChannel <
					AppConfig.DMX.DMXDevice[i - 1].iStartChannel) iNewIndex = i - 1;
			}
			// Both collections are sorted so the scene's StartChannel entries stay aligned with
			// DMXDevice by index.
			AppConfig.DMX.SortDMXDeviceByChannel();
			dorrivioDMXScene1.SortDMXDeviceByChannel();
			// Uses the new index, because after sorting, iIndex may hold a different device.
			_resetDMXChannelNames(iNewIndex);
			_updateDMXDeviceList();
			lstDMXDevices.SelectedIndex = iNewIndex;
			ShowScene();
		}
		/// <summary>
		/// Raises the start channel shown in txtStartChannel by one. Only the text box is written;
		/// AppConfig is not changed here.
		/// </summary>
		private void CmdUpStartChannel_Click(object sender, RoutedEventArgs e) {
			// These three checks open every handler here: with no devices or no selection the
			// inputs are disabled, and a selection at or past iNumDMXDevices shows an error
			// instead of reading a device beyond the count.
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			// The buttons keep start channels in 1 to 512: 511 becomes "512", while 512 stays as
			// it is.
			if (AppConfig.DMX.DMXDevice[iIndex].iStartChannel >= 512) return;
			txtStartChannel.Text = (AppConfig.DMX.DMXDevice[iIndex].iStartChannel + 1).ToString();
		}

		/// <summary>
		/// Lowers the shown start channel by one; a start channel of 1 is left as it is.
		/// </summary>
		private void CmdDownStartChannel_Click(object sender, RoutedEventArgs e) {
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (AppConfig.DMX.DMXDevice[iIndex].iStartChannel < 2) return;
			txtStartChannel.Text = (AppConfig.DMX.DMXDevice[iIndex].iStartChannel - 1).ToString();
		}

		/// <summary>
		/// Replaces whatever was typed with the stored start channel, so unparsed or rejected text
		/// does not stay on screen. The box is disabled during the write so that an IsEnabled
		/// check, like the ones in the other channel boxes' handlers, treats it as a programmatic
		/// update.
		/// </summary>
		private void TxtStartChannel_LostFocus(object sender, RoutedEventArgs e) {
			if (txtStartChannel.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			txtStartChannel.IsEnabled = false;
			txtStartChannel.Text = AppConfig.DMX.DMXDevice[iIndex].iStartChannel.ToString();
			txtStartChannel.IsEnabled = true;
		}
		/// <summary>
		/// Marks the device as RGB, enables the nine R, G and B inputs and makes sure the device
		/// has at least three channels, so the three offsets can differ within it.
		/// </summary>
		private void ChkDMXRGB_Checked(object sender, RoutedEventArgs e) {
			// Testing IsEnabled lets code set IsChecked on a disabled checkbox without recording
			// an undo step or changing the settings.
			if (chkDMXRGB.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
			undoMode = dorrivioUndoMode.DMXVenueSettings;
			mnuUndo.Header = "Undo DMX Venue Settings Change";
			mnuUndo.IsEnabled = true;

			AppConfig.DMX.DMXDevice[iIndex].bRGB = true;
			txtRChannel.IsEnabled = true;
			cmdUpRChannel.IsEnabled = true;
			cmdDownRChannel.IsEnabled = true;
			txtGChannel.IsEnabled = true;
			cmdUpGChannel.IsEnabled = true;
			cmdDownGChannel.IsEnabled = true;
			txtBChannel.IsEnabled = true;
			cmdUpBChannel.IsEnabled = true;
			cmdDownBChannel.IsEnabled = true;
			// A device with fewer than three channels is widened to three through SetNumChannels,
			// and the method returns at once, so the name reset and list refresh below are not run
			// in that case.
			if (AppConfig.DMX.DMXDevice[iIndex].iNumChannels < 3) {
				SetNumChannels(iIndex, 3);
				return;
			}

			_resetDMXChannelNames(iIndex);
			_updateDMXChannelList();
			_updateDMXDeviceList();
			// Selects the edited device again after the list refresh, so the settings panel stays
			// on it.
			lstDMXDevices.SelectedIndex = iIndex;
			ShowScene();
		}

		/// <summary>
		/// Clears the RGB flag and disables the R, G and B inputs; the stored offsets and the
		/// channel count are kept.
		/// </summary>
		private void ChkDMXRGB_Unchecked(object sender, RoutedEventArgs e) {
			if (chkDMXRGB.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
			undoMode = dorrivioUndoMode.DMXVenueSettings;
			mnuUndo.Header = "Undo DMX Venue Settings Change";
			mnuUndo.IsEnabled = true;

			AppConfig.DMX.DMXDevice[iIndex].bRGB = false;
			txtRChannel.IsEnabled = false;
			cmdUpRChannel.IsEnabled = false;
			cmdDownRChannel.IsEnabled = false;
			txtGChannel.IsEnabled = false;
			cmdUpGChannel.IsEnabled = false;
			cmdDownGChannel.IsEnabled = false;
			txtBChannel.IsEnabled = false;
			cmdUpBChannel.IsEnabled = false;
			cmdDownBChannel.IsEnabled = false;
			_resetDMXChannelNames(iIndex);
			_updateDMXChannelList();
			_updateDMXDeviceList();
			lstDMXDevices.SelectedIndex = iIndex;
			ShowScene();
		}

		/// <summary>
		/// Follows the RGB pattern for the shutter channel and its min and max inputs, with a
		/// minimum of four channels.
		/// </summary>
		private void ChkDMXShutter_Checked(object sender, RoutedEventArgs e) {
			if (chkDMXShutter.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
			undoMode = dorrivioUndoMode.DMXVenueSettings;
			mnuUndo.Header = "Undo DMX Venue Settings Change";
			mnuUndo.IsEnabled = true;

			AppConfig.DMX.DMXDevice[iIndex].bShutter = true;
			txtShutterChannel.IsEnabled = true;
			cmdUpShutterChannel.IsEnabled = true;
			cmdDownShutterChannel.IsEnabled = true;
			txtShutterMin.IsEnabled = true;
			cmdUpShutterMin.IsEnabled = true;
			cmdDownShutterMin.IsEnabled = true;
			txtShutterMax.IsEnabled = true;
			cmdUpShutterMax.IsEnabled = true;
			cmdDownShutterMax.IsEnabled = true;
			// For example, a 3-channel device becomes a 4-channel device here; a device with 4 or
			// more channels keeps its count.
			if (AppConfig.DMX.DMXDevice[iIndex].iNumChannels < 4) {
				SetNumChannels(iIndex, 4);
				return;
			}

			_resetDMXChannelNames(iIndex);
			_updateDMXChannelList();
			_updateDMXDeviceList();
			lstDMXDevices.SelectedIndex = iIndex;
			ShowScene();
		}

		/// <summary>
		/// Only the flag and the inputs change; the shutter channel, min, max and the channel count
		/// are kept.
		/// </summary>
		private void ChkDMXShutter_Unchecked(object sender, RoutedEventArgs e) {
			if (chkDMXShutter.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
			undoMode = dorrivioUndoMode.DMXVenueSettings;
			mnuUndo.Header = "Undo DMX Venue Settings Change";
			mnuUndo.IsEnabled = true;

			AppConfig.DMX.DMXDevice[iIndex].bShutter = false;
			txtShutterChannel.IsEnabled = false;
			cmdUpShutterChannel.IsEnabled = false;
			cmdDownShutterChannel.IsEnabled = false;
			txtShutterMin.IsEnabled = false;
			cmdUpShutterMin.IsEnabled = false;
			cmdDownShutterMin.IsEnabled = false;
			txtShutterMax.IsEnabled = false;
			cmdUpShutterMax.IsEnabled = false;
			cmdDownShutterMax.IsEnabled = false;
			_resetDMXChannelNames(iIndex);
			_updateDMXChannelList();
			_updateDMXDeviceList();
			lstDMXDevices.SelectedIndex = iIndex;
			ShowScene();
		}

		/// <summary>
		/// Stores the typed red channel as a 0-based offset inside the device. Text that does not
		/// parse, such as an empty box during editing, changes nothing and records no undo step.
		/// </summary>
		private void TxtRChannel_TextChanged(object sender, TextChangedEventArgs e) {
			if (txtRChannel.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (Int32.TryParse(txtRChannel.Text, out int iResult)) {
				// The box shows offsets 1-based, so one is subtracted and the result is clamped to
				// 0..iNumChannels-1. Example: a 3-channel device with "5" gives 4, clamped to 2;
				// "0" or "-3" gives 0.
				iResult--;
				if (iResult < 0) iResult = 0;
				int iMaxChannel = AppConfig.DMX.DMXDevice[iIndex].iNumChannels - 1;
				if (iResult > iMaxChannel) iResult = iMaxChannel;
				// A snapshot is taken on every keystroke that parses, so undo goes back only to
				// before the latest keystroke, not to before the whole entry.
				dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
				undoMode = dorrivioUndoMode.DMXVenueSettings;
				mnuUndo.Header = "Undo DMX Venue Settings Change";
				mnuUndo.IsEnabled = true;
				AppConfig.DMX.DMXDevice[iIndex].iRChannel = iResult;
				_resetDMXChannelNames(iIndex);
				_updateDMXChannelList();
				_updateDMXDeviceList();
				lstDMXDevices.SelectedIndex = iIndex;
				ShowScene();
			}
			return;
		}

		/// <summary>
		/// Writes the next offset into txtRChannel in 1-based form, and TxtRChannel_TextChanged
		/// then parses and stores it. Example: offset 0 is shown as "1", so the button writes "2",
		/// which is stored as 1.
		/// </summary>
		private void CmdUpRChannel_Click(object sender, RoutedEventArgs e) {
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			int iMaxChannel = AppConfig.DMX.DMXDevice[iIndex].iNumChannels - 1;
			// Stops at the device's last channel: with 4 channels, an offset of 3 is left as it
			// is.
			if (AppConfig.DMX.DMXDevice[iIndex].iRChannel >= iMaxChannel) return;
			txtRChannel.Text = (AppConfig.DMX.DMXDevice[iIndex].iRChannel + 2).ToString();
		}

		/// <summary>
		/// The stored 0-based offset, written as text, is the 1-based form of one channel lower:
		/// offset 2 writes "2", which is stored as 1. Offset 0 is ignored.
		/// </summary>
		private void CmdDownRChannel_Click(object sender, RoutedEventArgs e) {
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (AppConfig.DMX.DMXDevice[iIndex].iRChannel < 1) return;
			txtRChannel.Text = AppConfig.DMX.DMXDevice[iIndex].iRChannel.ToString();
		}

		/// <summary>
		/// Shows the stored offset plus one, replacing clamped or unparsed text. With the box
		/// disabled, TxtRChannel_TextChanged returns at its first line, so there is no undo
		/// snapshot and no settings write.
		/// </summary>
		private void TxtRChannel_LostFocus(object sender, RoutedEventArgs e) {
			if (txtRChannel.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			txtRChannel.IsEnabled = false;
			txtRChannel.Text = (AppConfig.DMX.DMXDevice[iIndex].iRChannel + 1).ToString();
			txtRChannel.IsEnabled = true;
		}

		/// <summary>
		/// Uses the same 1-based to 0-based conversion, clamp and undo snapshot as the red channel,
		/// applied to iGChannel.
		/// </summary>
		private void TxtGChannel_TextChanged(object sender, TextChangedEventArgs e) {
			if (txtGChannel.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (Int32.TryParse(txtGChannel.Text, out int iResult)) {
				iResult--;
				if (iResult < 0) iResult = 0;
				int iMaxChannel = AppConfig.DMX.DMXDevice[iIndex].iNumChannels - 1;
				if (iResult > iMaxChannel) iResult = iMaxChannel;
				dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
				undoMode = dorrivioUndoMode.DMXVenueSettings;
				mnuUndo.Header = "Undo DMX Venue Settings Change";
				mnuUndo.IsEnabled = true;
				AppConfig.DMX.DMXDevice[iIndex].iGChannel = iResult;
				_resetDMXChannelNames(iIndex);
				_updateDMXChannelList();
				_updateDMXDeviceList();
				lstDMXDevices.SelectedIndex = iIndex;
				ShowScene();
			}
			return;
		}

		/// <summary>
		/// The limit here is offset 511, not the device's last channel. The text handler's clamp
		/// still keeps the stored offset below iNumChannels, so at the device's last channel a
		/// click writes a number that clamps back to the same offset.
		/// </summary>
		private void CmdUpGChannel_Click(object sender, RoutedEventArgs e) {
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (AppConfig.DMX.DMXDevice[iIndex].iGChannel >= 511) return;
			txtGChannel.Text = (AppConfig.DMX.DMXDevice[iIndex].iGChannel + 2).ToString();
		}

		/// <summary>
		/// As for red: offset n writes "n", stored as n-1, and offset 0 is ignored.
		/// </summary>
		private void CmdDownGChannel_Click(object sender, RoutedEventArgs e) {
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (AppConfig.DMX.DMXDevice[iIndex].iGChannel < 1) return;
			txtGChannel.Text = AppConfig.DMX.DMXDevice[iIndex].iGChannel.ToString();
		}


		/// <summary>
		/// Restores the 1-based display of iGChannel with the box disabled, so
		/// TxtGChannel_TextChanged ignores the write.
		/// </summary>
		private void TxtGChannel_LostFocus(object sender, RoutedEventArgs e) {
			if (txtGChannel.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			txtGChannel.IsEnabled = false;
			txtGChannel.Text = (AppConfig.DMX.DMXDevice[iIndex].iGChannel + 1).ToString();
			txtGChannel.IsEnabled = true;
		}

		/// <summary>
		/// Blue version of the red handler: turns 1-based text into a clamped 0-based iBChannel,
		/// with an undo snapshot only when the text parses.
		/// </summary>
		private void TxtBChannel_TextChanged(object sender, TextChangedEventArgs e) {
			if (txtBChannel.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (Int32.TryParse(txtBChannel.Text, out int iResult)) {
				iResult--;
				if (iResult < 0) iResult = 0;
				int iMaxChannel = AppConfig.DMX.DMXDevice[iIndex].iNumChannels - 1;
				if (iResult > iMaxChannel) iResult = iMaxChannel;
				dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
				undoMode = dorrivioUndoMode.DMXVenueSettings;
				mnuUndo.Header = "Undo DMX Venue Settings Change";
				mnuUndo.IsEnabled = true;
				AppConfig.DMX.DMXDevice[iIndex].iBChannel = iResult;
				_resetDMXChannelNames(iIndex);
				_updateDMXChannelList();
				_updateDMXDeviceList();
				lstDMXDevices.SelectedIndex = iIndex;
				ShowScene();
			}
			return;
		}

		/// <summary>
		/// Bounded at offset 511; the device's channel count is applied by the clamp in
		/// TxtBChannel_TextChanged. Offset 1 writes "3", stored as 2.
		/// </summary>
		private void CmdUpBChannel_Click(object sender, RoutedEventArgs e) {
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (AppConfig.DMX.DMXDevice[iIndex].iBChannel >= 511) return;
			txtBChannel.Text = (AppConfig.DMX.DMXDevice[iIndex].iBChannel + 2).ToString();
		}

		/// <summary>
		/// Offset n writes "n", which the handler stores as n-1; offset 0 stays as it is.
		/// </summary>
		private void CmdDownBChannel_Click(object sender, RoutedEventArgs e) {
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (AppConfig.DMX.DMXDevice[iIndex].iBChannel < 1) return;
			txtBChannel.Text = AppConfig.DMX.DMXDevice[iIndex].iBChannel.ToString();
		}

		/// <summary>
		/// Puts back the 1-based display of the stored blue offset while the box is disabled, so no
		/// undo step or settings write follows.
		/// </summary>
		private void TxtBChannel_LostFocus(object sender, RoutedEventArgs e) {
			if (txtBChannel.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			txtBChannel.IsEnabled = false;
			txtBChannel.Text = (AppConfig.DMX.DMXDevice[iIndex].iBChannel + 1).ToString();
			txtBChannel.IsEnabled = true;
		}

		/// <summary>
		/// Stores the shutter channel offset in the same way. This runs only while the shutter
		/// option has enabled the box, because the handler returns when txtShutterChannel is
		/// disabled.
		/// </summary>
		private void TxtShutterChannel_TextChanged(object sender, TextChangedEventArgs e) {
			if (txtShutterChannel.IsEnabled == false) return;
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (Int32.TryParse(txtShutterChannel.Text, out int iResult)) {
				iResult--;
				if (iResult < 0) iResult = 0;
				int iMaxChannel = AppConfig.DMX.DMXDevice[iIndex].iNumChannels - 1;
				// With a 4-channel device, "4" gives offset 3, and "9" gives 8, which is clamped
				// to 3.
				if (iResult > iMaxChannel) iResult = iMaxChannel;
				dorrivioVenueDMXSettingsUndo = new dorrivioVenueDMXSettings(AppConfig.DMX);
				undoMode = dorrivioUndoMode.DMXVenueSettings;
				mnuUndo.Header = "Undo DMX Venue Settings Change";
				mnuUndo.IsEnabled = true;
				AppConfig.DMX.DMXDevice[iIndex].iShutterChannel = iResult;
				_resetDMXChannelNames(iIndex);
				_updateDMXChannelList();
				_updateDMXDeviceList();
				lstDMXDevices.SelectedIndex = iIndex;
				ShowScene();
			}
			return;
		}

		/// <summary>
		/// Writes the offset plus two so the handler stores the offset plus one; for example,
		/// offset 3 writes "5", stored as 4 if the device has at least five channels. Offset 511
		/// and above are ignored.
		/// </summary>
		private void CmdUpShutterChannel_Click(object sender, RoutedEventArgs e) {
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (AppConfig.DMX.DMXDevice[iIndex].iShutterChannel >= 511) return;
			txtShutterChannel.Text = (AppConfig.DMX.DMXDevice[iIndex].iShutterChannel + 2).ToString();
		}

		/// <summary>
		/// Offset 3 writes "3", which is stored as 2; offset 0 is ignored.
		/// </summary>
		private void CmdDownShutterChannel_Click(object sender, RoutedEventArgs e) {
			if (AppConfig.DMX.iNumDMXDevices < 1) {
				DisableDeviceSettingsInput();
				return;
			}

			if (lstDMXDevices.SelectedIndex < 0) {
				DisableDeviceSettingsInput();
				return;
			}

			int iIndex = lstDMXDevices.SelectedIndex;
			if (iIndex >= AppConfig.DMX.iNumDMXDevices) {
				MessageBox.Show("Error: Selected device index is greater than number of devices");
				DisableDeviceSettingsInput();
				return;
			}

			if (AppConfig.DMX.DMXDevice[iIndex].iShutterChannel < 1) return;
			txtShutterChannel.Text = AppConfig.DMX.DMXDevice[iIndex].iShutterChannel.ToString();
		}
	}
}
