/*
 * Connects the editor window to a USB footswitch controller and turns its presses into playback,
 * panic-mute and text-scroll actions. initGamepad fills the controller list, picks a device and
 * starts a 50 ms DispatcherTimer whose tick sends each poll to updateGamepadPlaying or
 * updateGamepadStopped, depending on whether audio is playing. Those two handlers and the settings
 * handlers share LastButtonPressTime, bGamepadButtonsEnabled and the button-to-control mapping
 * held by AppConfig.Gamepad. The settings handlers learn, type or restore a button index for each
 * control, and setGamepadButtonIndex keeps one physical button mapped to at most one control. The
 * file also drives DMX scene output from the play time and shows the current file paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using RichTextBox = System.Windows.Controls.RichTextBox;
using MessageBox = System.Windows.MessageBox;
using NAudio.Wave;

namespace BackingTrackWorkstation;

/// <summary>
/// Main Editor Window for BTW.
/// </summary>
public partial class dorrivioWinEditMain : Window
{
    /// <summary>
    /// Reads USB selections and checks for detected controllers.
    /// </summary>
    private void initGamepad()
    {
        // Stopping the old timer and disconnecting first lets this method be called again to
        // re-scan devices without two timers polling at once.
        if (gamepadTimer != null) { gamepadTimer.Stop(); }
        if (AppConfig.Gamepad != null) { AppConfig.Gamepad.Disconnect(); }
        resetGamepadButtonIndexes();
        if (AppConfig.Gamepad.DeviceCount < 1)
        {
            cmbGamepad.IsEnabled = false;
            cmbGamepad.Items.Clear();
            cmbGamepad.Text = "No Controllers Detected";
            cmbGamepad.SelectedIndex = -1;
            // The checkbox is disabled while IsChecked is written so that chkGamepadOn_Checked,
            // which ignores a disabled box, does not react to this programmatic change.
            chkGamepadOn.IsEnabled = false;
            chkGamepadOn.IsChecked = false;
            chkGamepadOn.IsEnabled = true;
            return;
        }

        // The combo stays disabled while it is refilled and selected, so
        // cmbGamepad_SelectionChanged ignores these programmatic changes and does not connect a
        // second time.
        cmbGamepad.IsEnabled = false;
        cmbGamepad.Items.Clear();
        cmbGamepad.Text = "Select Footswitch Controller...";
        for (int i = 0; i < AppConfig.Gamepad.DeviceCount; ++i) { cmbGamepad.Items.Add(AppConfig.Gamepad.GetDeviceName(i)); }
        int iIndex = 0;
        // A saved index is reused only while it is below the current device count. For example, a
        // saved index of 3 with two devices attached falls back to device 0.
        if (AppConfig.GamepadSelectedIndex < AppConfig.Gamepad.DeviceCount) { iIndex = AppConfig.GamepadSelectedIndex; }
        selectGamepad(iIndex);

        AppConfig.bGamepadOn = true;
        cmbGamepad.IsEnabled = true;
        // IsChecked is set to true while the box is disabled, so chkGamepadOn_Checked returns
        // early instead of calling initGamepad again recursively.
        chkGamepadOn.IsEnabled = false;
        chkGamepadOn.IsChecked = true;
        chkGamepadOn.IsEnabled = true;


        // start the gamepad timer
        gamepadTimer = new DispatcherTimer();
        // 0.05 s gives about 20 polls per second. gamepadTimer_Tick stops and restarts the timer,
        // so this interval is counted from the end of each poll's handling.
        gamepadTimer.Interval = TimeSpan.FromSeconds(.05);
        gamepadTimer.Tick += gamepadTimer_Tick;  // changing play state is handled here.
        // start callback timer to look for control presses
        gamepadTimer.Start();
    }

    /// <summary>
    /// Select a new controller from the Controllers combobox, connects to iIndex (a rare case where this method is not selected in
    /// response to an event).
    /// </summary>
    private bool selectGamepad(int iIndex)
    {
        // Returns false without touching the UI when no gamepad object exists or the index is past
        // the last detected device.
        if (AppConfig.Gamepad == null) { return false; }
        if (iIndex >= AppConfig.Gamepad.DeviceCount) { return false; }
        // else select new footswitch controller

        if (AppConfig.Gamepad.SelectDevice(iIndex))
        {
            // The combo is disabled around the SelectedIndex write so cmbGamepad_SelectionChanged
            // does not call back into this method.
            cmbGamepad.IsEnabled = false;  // temporarily disable for other components
            cmbGamepad.SelectedIndex = iIndex;
            cmbGamepad.IsEnabled = true;  // reenable
            // The stored selection is read back from the gamepad's own device index, not taken
            // from iIndex.
            AppConfig.GamepadSelectedIndex = AppConfig.Gamepad.GetDeviceIndex();
            return true;
        }
        // else could not select controller
        return false;
    }

    private void chkGamepadOn_Checked(object sender, RoutedEventArgs e)
    {
        // A disabled checkbox means the change came from code such as initGamepad, so it is
        // ignored here to avoid re-initialising.
        if (!chkGamepadOn.IsEnabled) { return; }
        initGamepad();
    }

    private void chkGamepadOn_Unchecked(object sender, RoutedEventArgs e)
    {
        // Turning the switch off stops polling and releases the device. The combo stays disabled
        // until the box is checked again and initGamepad runs.
        if (gamepadTimer != null) { gamepadTimer.Stop(); }
        if (AppConfig.Gamepad != null) { AppConfig.Gamepad.Disconnect(); }
        cmbGamepad.IsEnabled = false;
        AppConfig.bGamepadOn = false;
    }


    private void cmbGamepad_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A disabled combo marks a programmatic change, and an index of -1 means the list was
        // cleared, so neither should connect to a device.
        if (!cmbGamepad.IsEnabled) { return; }
        if (cmbGamepad.SelectedIndex < 0) { return; }
        int iIndex = cmbGamepad.SelectedIndex;
        if (!selectGamepad(iIndex))
        {
            MessageBox.Show($"Could Not Initiate Controller: {iIndex}");
        }
    }

    /// <summary>
    /// Chooses actions based on footswitch buttons, algorithim for each button is slightly different - the switch case method didn't work as buttons could be repeated.
    /// </summary>
    private void updateGamepadPlaying()
    {
        // bGamepadButtonsEnabled is false while a button index is being learned, so the learning
        // press does not also trigger an action.
        if (!bGamepadButtonsEnabled) { return; }
        // Only one button is handled per poll, checked in the order START, MUTE, NEXT, PREV. If
        // two are pressed together, the earlier one in this order wins.
        if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.START))
        {
            // LastButtonPressTime is shared by all buttons, so this 0.25 s window also blocks
            // START right after a MUTE press. A press ignored here is not queued, because
            // gamepadTimer_Tick clears all presses after this method returns.
            if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.25) { return; } // DEBOUNCE this button (or ignore button due to high frequency presses)
            // Presses are cleared until the gamepad stops reporting START, so holding the switch
            // down counts as a single press.
            while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.START))
            {
                AppConfig.Gamepad.ClearPresses();
            }
            PausePlayback();
            LastButtonPressTime = DateTime.Now;
            return;
        }
        // MUTE BUTTON
        if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.MUTE))
        {
            // MUTE uses a longer 0.35 s window, measured from the last START or MUTE action.
            if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.35) { return; } // DEBOUNCE this button (or ignore button due to high frequency presses)
            while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.MUTE))
            {
                AppConfig.Gamepad.ClearPresses();
            }
            // Panic mute is a toggle. The opposite fade timer is stopped before the new one
            // starts, so a fade-in and a fade-out never run together.
            if (!bPanicMuteOn)
            {
                bPanicMuteOn = true;
                muteFadeInTimer1.Stop();
                muteFadeOutTimer1.Start();
            }
            else
            {
                bPanicMuteOn = false;
                muteFadeOutTimer1.Stop();
                muteFadeInTimer1.Start();
            }
            LastButtonPressTime = DateTime.Now;
            return;
        }
        // NEXT BUTTON
        if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.NEXT))
        {
            // This branch and the PREV branch below do not refresh LastButtonPressTime, so
            // back-to-back scroll presses are limited only by the time since the last START or
            // MUTE.
            if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.35) { return; } // DEBOUNCE this button (or ignore button due to high frequency presses)

            while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.NEXT))
            {
                AppConfig.Gamepad.ClearPresses();
            }
            // While playing, NEXT and PREV scroll the lyric text instead of changing songs.
            ScrollAhead();
            return;
        }
        // Prev BUTTON
        if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.PREV))
        {
            if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.35) { return; } // DEBOUNCE this button (or ignore button due to high frequency presses)

            while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.PREV))
            {
                AppConfig.Gamepad.ClearPresses();
            }
            ScrollBack();
            return;
        }

        // clear any unhandled button presses
        AppConfig.Gamepad.ClearPresses();
    }

    /// <summary>
    /// Moves the text scroll ahead by a tenth of the visible height.
    /// </summary>
    private void ScrollAhead()
    {
        RichTextBox? richTextBox1;

        if (AppConfig.IsRTFPopOutWindowShownEM)
        {
            // When the pop-out text window is shown, it is scrolled instead of the editor's own
            // box.
            richTextBox1 = dorrivioWinEditRTFPopOut1.rtfBox1;
        }
        else
        {
            richTextBox1 = rtfBox1;

        }
        // One step is a tenth of the visible height. For example, a 400 px viewport gives a 40 px
        // step added to rtfScrollAhead.
        double deltaScroll = richTextBox1.ViewportHeight / 10.0;
        // The step is taken only while the bottom of the last character lies more than 2 px below
        // the viewport height, meaning text remains below the visible area.
        if (richTextBox1.Document.ContentEnd.GetCharacterRect(LogicalDirection.Backward).Bottom >
            richTextBox1.ViewportHeight + 2.0)
        {
            rtfScrollAhead += deltaScroll;
        }
    }

    /// <summary>
    /// Moves the text scroll back by a tenth of the visible height.
    /// </summary>
    private void ScrollBack()
    {
        RichTextBox? richTextBox1;

        if (AppConfig.IsRTFPopOutWindowShownEM)
        {
            richTextBox1 = dorrivioWinEditRTFPopOut1.rtfBox1;
        }
        else
        {
            richTextBox1 = rtfBox1;
        }
        // Uses the same tenth-of-viewport step as ScrollAhead, so a forward step and a back step
        // cancel each other.
        double deltaScroll = richTextBox1.ViewportHeight / 10.0;
        // No step back is taken once the box is already at the top, where VerticalOffset is 0.
        if (richTextBox1.VerticalOffset > 0.0)
        {
            rtfScrollAhead -= deltaScroll;
        }
    }

    /// <summary>
    /// Updates the footswitch like the playing update, but when audio is stopped.
    /// Chooses actions based on footswitch buttons, algorithim for each button is slightly different - the switch case method didn't work as buttons could be repeated.
    /// </summary>
    private void updateGamepadStopped()
    {
        // Follows the same priority order and shared debounce clock as updateGamepadPlaying, but
        // START, NEXT and PREV start playback or change songs instead of pausing and scrolling.
        if (!bGamepadButtonsEnabled) { return; }
        if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.START))
        {
            if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.25) { return; } // DEBOUNCE this button (or ignore button due to high frequency presses)
            while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.START))
            {
                AppConfig.Gamepad.ClearPresses();
            }
            // When stopped, START begins playback. The same switch pauses it when handled by
            // updateGamepadPlaying.
            StartPlayback();
            LastButtonPressTime = DateTime.Now;
            return;
        }
        // MUTE BUTTON
        if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.MUTE))
        {
            if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.35) { return; } // DEBOUNCE this button (or ignore button due to high frequency presses)
            while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.MUTE))
            {
                AppConfig.Gamepad.ClearPresses();
            }
            if (!bPanicMuteOn)
            {
                bPanicMuteOn = true;
                muteFadeInTimer1.Stop();
                muteFadeOutTimer1.Start();
            }
            else
            {
                bPanicMuteOn = false;
                muteFadeOutTimer1.Stop();
                muteFadeInTimer1.Start();
            }
            LastButtonPressTime = DateTime.Now;
            return;
        }
        // Next BUTTON
        if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.NEXT))
        {
            // When stopped, NEXT waits only 0.25 s, instead of the 0.35 s used while playing, and
            // it updates LastButtonPressTime after changing the song.
            if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.25) { return; } // DEBOUNCE this button (or ignore button due to high frequency presses)
            while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.NEXT))
            {
                AppConfig.Gamepad.ClearPresses();
            }
            // StopPlayback runs before selectNextSong so that the song change happens with audio
            // stopped.
            StopPlayback();
            selectNextSong();
            LastButtonPressTime = DateTime.Now;
            return;
        }
        // Prev BUTTON
        if (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.PREV))
        {
            if ((DateTime.Now - LastButtonPressTime).TotalSeconds < 0.25) { return; } // DEBOUNCE this button (or ignore button due to high frequency presses)
            while (AppConfig.Gamepad.ButtonPressed(dorrivioGamepadButton.PREV))
            {
                AppConfig.Gamepad.ClearPresses();
            }
            // If the current song has moved past position 0, the first PREV press only calls
            // StopPlayback and returns. A press when playback is not ready, or when the position
            // is 0, stops and moves to the previous song.
            if (playbackReady && waveChannel.Position > 0)
            {
                StopPlayback();
                LastButtonPressTime = DateTime.Now;
                return;
            }
            // This path does not set LastButtonPressTime and falls through to ClearPresses below.
            StopPlayback();
            selectPrevSong();
        }
        // clear any unhandled button presses
        AppConfig.Gamepad.ClearPresses();
    }


    /// <summary>
    /// When the gamepad timer ticks, this polls the footswitch - it forwards the work to the handler for playing or the handler for not playing.
    /// </summary>
    private void gamepadTimer_Tick(object? sender, EventArgs e)
    {
        // The timer is stopped while a handler runs, since StartPlayback, StopPlayback or song
        // selection may take longer than one 50 ms interval.
        gamepadTimer.Stop();
        // playbackReady is tested first, and && short-circuits, so waveOut.PlaybackState is read
        // only once playback is ready.
        if (playbackReady && (waveOut.PlaybackState == PlaybackState.Playing))
        {
            updateGamepadPlaying();
            // Presses left over from this poll, including ones skipped by a debounce check, are
            // dropped so they do not fire on the next tick.
            AppConfig.Gamepad.ClearPresses();
            gamepadTimer.Start();
            return;
        }
        // else not playing
        updateGamepadStopped();
        AppConfig.Gamepad.ClearPresses();

        gamepadTimer.Start();
    }

    /// <summary>
    /// Gets next button press from the gamepad.
    /// </summary>
    private int getNextGamepadButtonPress(double WaitTimeSeconds)
    {
        // -1 is returned when the gamepad is switched off or missing, and callers treat it as no
        // press.
        int iButtonCode = -1;
        if (AppConfig.bGamepadOn && AppConfig.Gamepad != null)
        {
            // Earlier presses are cleared so that only a press made after the learn button is
            // clicked gets captured.
            AppConfig.Gamepad.ClearPresses();
            iButtonCode = AppConfig.Gamepad.GetNextButtonPress(WaitTimeSeconds);
        }
        return iButtonCode;
    }

    /// <summary>
    /// Disables buttons that can interfere with setting a button index.
    /// </summary>
    private void DisableGamepadButtonSet()
    {
        btnGetGamepadStartIndex.IsEnabled = false;
        btnGetGamepadMuteIndex.IsEnabled = false;
        btnGetGamepadPrevIndex.IsEnabled = false;
        btnGetGamepadNextIndex.IsEnabled = false;
        // Clearing this flag makes both poll handlers return at once, so the press being learned
        // does not also start playback or toggle mute.
        bGamepadButtonsEnabled = false;
        chkMuteLeftOn.IsEnabled = false;
        chkMuteRightOn.IsEnabled = false;

    }

    /// <summary>
    /// Enables buttons that were disabled buttons that can interfere with setting a button index.
    /// </summary>
    private void EnableGamepadButtonSet()
    {
        btnGetGamepadStartIndex.IsEnabled = true;
        btnGetGamepadMuteIndex.IsEnabled = true;
        btnGetGamepadPrevIndex.IsEnabled = true;
        btnGetGamepadNextIndex.IsEnabled = true;
        // Re-enabling this flag resumes footswitch actions on the next timer tick.
        bGamepadButtonsEnabled = true;
        chkMuteLeftOn.IsEnabled = true;
        chkMuteRightOn.IsEnabled = true;
    }

    /// <summary>
    /// Resets editable textbox indexes for button indexes whenever the state of these might have changed.
    /// </summary>
    private void resetGamepadButtonIndexes()
    {
        // Without a gamepad object the textboxes keep their current text.
        if (AppConfig.Gamepad == null) { return; }

        txtGamepadStartIndex.IsEnabled = false;
        int iIndex = AppConfig.Gamepad.GetButtonIndex(dorrivioGamepadButton.START);
        // An unassigned control, with index -1, is shown as "*".
        if (iIndex == -1) { txtGamepadStartIndex.Text = "*"; }
        else { txtGamepadStartIndex.Text = iIndex.ToString(); }
        txtGamepadStartIndex.IsEnabled = true;

        txtGamepadMuteIndex.IsEnabled = false;
        iIndex = AppConfig.Gamepad.GetButtonIndex(dorrivioGamepadButton.MUTE);
        if (iIndex == -1) { txtGamepadMuteIndex.Text = "*"; }
        else { txtGamepadMuteIndex.Text = iIndex.ToString(); }
        txtGamepadMuteIndex.IsEnabled = true;

        chkMuteLeftOn.IsEnabled = false;
        // Writing IsChecked fires the chkMuteLeftOn handlers. These do not check IsEnabled, so
        // they write the same AppConfig value back.
        chkMuteLeftOn.IsChecked = AppConfig.bMuteLeftOnPanic;
        chkMuteLeftOn.IsEnabled = true;
        chkMuteRightOn.IsEnabled = false;
        chkMuteRightOn.IsChecked = AppConfig.bMuteRightOnPanic;
        chkMuteRightOn.IsEnabled = true;


        txtGamepadNextIndex.IsEnabled = false;
        iIndex = AppConfig.Gamepad.GetButtonIndex(dorrivioGamepadButton.NEXT);
        if (iIndex == -1) { txtGamepadNextIndex.Text = "*"; }
        else { txtGamepadNextIndex.Text = iIndex.ToString(); }
        txtGamepadNextIndex.IsEnabled = true;

        txtGamepadPrevIndex.IsEnabled = false;
        iIndex = AppConfig.Gamepad.GetButtonIndex(dorrivioGamepadButton.PREV);
        if (iIndex == -1) { txtGamepadPrevIndex.Text = "*"; }
        else { txtGamepadPrevIndex.Text = iIndex.ToString(); }
        txtGamepadPrevIndex.IsEnabled = true;



    }
    /// <summary>
    /// Sets a button index to the controller.
    /// </summary>
    private void setGamepadButtonIndex(dorrivioGamepadButton gpButton, int iIndex)
    {
        if (AppConfig.Gamepad == null) { return; }
        // After assigning the index, any other control already using that same physical index is
        // unassigned. For example, if START is on 2 and NEXT is then set to 2, START becomes -1
        // and shows "*".
        AppConfig.Gamepad.SetButtonIndex(gpButton, iIndex);
        // The loop casts each integer from 0 to NumUserButtons - 1 to a dorrivioGamepadButton to
        // visit every control.
        for (int i = 0; i < AppConfig.Gamepad.NumUserButtons; ++i)
        {
            if (i == (int)gpButton) { continue; } // skip this "control type"
            if (AppConfig.Gamepad.GetButtonIndex((dorrivioGamepadButton)i) == iIndex)
            {
                AppConfig.Gamepad.SetButtonIndex((dorrivioGamepadButton)i, -1);
            }
        }
    }


    private void btnGetGamepadStartIndex_Click(object sender, RoutedEventArgs e)
    {
        if (AppConfig.Gamepad == null) { return; }
        // Learn mode: inputs and footswitch actions are disabled and "--" is shown while waiting
        // up to 10 s for a press.
        DisableGamepadButtonSet();
        txtGamepadStartIndex.IsEnabled = false;
        txtGamepadStartIndex.Text = "--";
        int iIndex = getNextGamepadButtonPress(10.0);
        // A timeout, returned as -1, leaves the existing mapping unchanged.
        // resetGamepadButtonIndexes then restores the textbox from the stored value either way.
        if (iIndex != -1) { setGamepadButtonIndex(dorrivioGamepadButton.START, iIndex); }
        resetGamepadButtonIndexes();
        EnableGamepadButtonSet();
    }

    private void btnSettingsDefaultGamePadStart_Click(object sender, RoutedEventArgs e)
    {
        if (AppConfig.Gamepad == null) { return; }
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.START;
        // The default index goes through setGamepadButtonIndex, so another control already on that
        // button is unassigned.
        int iIndex = AppConfig.Gamepad.GetDefaultButtonIndex(gpButton);
        setGamepadButtonIndex(gpButton, iIndex);
        resetGamepadButtonIndexes();
    }

    private void txtGamepadStartIndex_KeyUp(object sender, KeyEventArgs e)
    {
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.START;

        // Key.Return and Key.Enter share one value in WPF, so this test matches a single key.
        if ((e.Key == Key.Return) || (e.Key == Key.Enter))
        {
            string sValue = txtGamepadStartIndex.Text;
            int iIndex = -1;
            // Any integer is accepted, so typing -1 unassigns START. Text that does not parse is
            // rejected with a message and then replaced by the stored value.
            if (Int32.TryParse(sValue, out iIndex)) { setGamepadButtonIndex(gpButton, iIndex); }
            else { System.Windows.MessageBox.Show(sValue + " is not a valid button index"); }
            resetGamepadButtonIndexes();
            return;
        }
        // Escape discards the typed text by redisplaying the stored mapping.
        if (e.Key == Key.Escape) { resetGamepadButtonIndexes(); return; }
    }

    private void txtGamepadStartIndex_LostFocus(object sender, RoutedEventArgs e)
    {
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.START;
        string sValue = txtGamepadStartIndex.Text;
        int iIndex = -1;
        // Leaving the box commits a valid integer like Enter does. Invalid text is dropped
        // silently, with no message.
        if (Int32.TryParse(sValue, out iIndex)) { setGamepadButtonIndex(gpButton, iIndex); }
        resetGamepadButtonIndexes();
    }

    private void btnGetGamepadNextIndex_Click(object sender, RoutedEventArgs e)
    {
        if (AppConfig.Gamepad == null) { return; }
        DisableGamepadButtonSet();
        txtGamepadNextIndex.IsEnabled = false;
        txtGamepadNextIndex.Text = "--";
        // Same learn flow as START, applied to the NEXT control.
        int iIndex = getNextGamepadButtonPress(10.0);
        if (iIndex != -1) { setGamepadButtonIndex(dorrivioGamepadButton.NEXT, iIndex); }
        resetGamepadButtonIndexes();
        EnableGamepadButtonSet();
    }

    private void txtGamepadNextIndex_KeyUp(object sender, KeyEventArgs e)
    {

        dorrivioGamepadButton gpButton = dorrivioGamepadButton.NEXT;

        if ((e.Key == Key.Return) || (e.Key == Key.Enter))
        {
            string sValue = txtGamepadNextIndex.Text;
            int iIndex = -1;
            // Same Enter handling as the START box: parse, apply with conflict clearing, then
            // redisplay.
            if (Int32.TryParse(sValue, out iIndex)) { setGamepadButtonIndex(gpButton, iIndex); }
            else { System.Windows.MessageBox.Show(sValue + " is not a valid button index"); }
            resetGamepadButtonIndexes();
            return;
        }
        if (e.Key == Key.Escape) { resetGamepadButtonIndexes(); return; }
    }

    private void txtGamepadNextIndex_LostFocus(object sender, RoutedEventArgs e)
    {
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.NEXT;
        string sValue = txtGamepadNextIndex.Text;
        int iIndex = -1;
        // Commits on focus loss, silently dropping text that does not parse.
        if (Int32.TryParse(sValue, out iIndex)) { setGamepadButtonIndex(gpButton, iIndex); }
        resetGamepadButtonIndexes();
    }

    private void btnSettingsDefaultGamePadNext_Click(object sender, RoutedEventArgs e)
    {
        if (AppConfig.Gamepad == null) { return; }
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.NEXT;
        // Restores the gamepad's default index for NEXT, unassigning any other control that used
        // that button.
        int iIndex = AppConfig.Gamepad.GetDefaultButtonIndex(gpButton);
        setGamepadButtonIndex(gpButton, iIndex);
        resetGamepadButtonIndexes();

    }

    private void btnGetGamepadPrevIndex_Click(object sender, RoutedEventArgs e)
    {
        if (AppConfig.Gamepad == null) { return; }
        DisableGamepadButtonSet();
        txtGamepadPrevIndex.IsEnabled = false;
        txtGamepadPrevIndex.Text = "--";
        // Same learn flow as START, applied to the PREV control.
        int iIndex = getNextGamepadButtonPress(10.0);
        if (iIndex != -1) { setGamepadButtonIndex(dorrivioGamepadButton.PREV, iIndex); }
        resetGamepadButtonIndexes();
        EnableGamepadButtonSet();
    }

    private void txtGamepadPrevIndex_KeyUp(object sender, KeyEventArgs e)
    {
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.PREV;

        if ((e.Key == Key.Return) || (e.Key == Key.Enter))
        {
            string sValue = txtGamepadPrevIndex.Text;
            int iIndex = -1;
            // Same Enter handling as the START box, for PREV.
            if (Int32.TryParse(sValue, out iIndex)) { setGamepadButtonIndex(gpButton, iIndex); }
            else { System.Windows.MessageBox.Show(sValue + " is not a valid button index"); }
            resetGamepadButtonIndexes();
            return;
        }
        if (e.Key == Key.Escape) { resetGamepadButtonIndexes(); return; }
    }

    private void txtGamepadPrevIndex_LostFocus(object sender, RoutedEventArgs e)
    {
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.PREV;
        string sValue = txtGamepadPrevIndex.Text;
        int iIndex = -1;
        // Commits on focus loss, silently dropping text that does not parse.
        if (Int32.TryParse(sValue, out iIndex)) { setGamepadButtonIndex(gpButton, iIndex); }
        resetGamepadButtonIndexes();
    }

    private void btnSettingsDefaultGamePadPrev_Click(object sender, RoutedEventArgs e)
    {
        if (AppConfig.Gamepad == null) { return; }
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.PREV;
        // Restores the default index for PREV, with conflicts cleared by setGamepadButtonIndex.
        int iIndex = AppConfig.Gamepad.GetDefaultButtonIndex(gpButton);
        setGamepadButtonIndex(gpButton, iIndex);
        resetGamepadButtonIndexes();
    }

    private void btnGetGamepadMuteIndex_Click(object sender, RoutedEventArgs e)
    {
        if (AppConfig.Gamepad == null) { return; }
        DisableGamepadButtonSet();
        txtGamepadMuteIndex.IsEnabled = false;
        txtGamepadMuteIndex.Text = "--";
        // Same learn flow as START, applied to the MUTE control.
        int iIndex = getNextGamepadButtonPress(10.0);
        if (iIndex != -1) { setGamepadButtonIndex(dorrivioGamepadButton.MUTE, iIndex); }
        resetGamepadButtonIndexes();
        EnableGamepadButtonSet();
    }

    private void txtGamepadMuteIndex_KeyUp(object sender, KeyEventArgs e)
    {
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.MUTE;

        if ((e.Key == Key.Return) || (e.Key == Key.Enter))
        {
            string sValue = txtGamepadMuteIndex.Text;
            int iIndex = -1;
            // Same Enter handling as the START box, for MUTE.
            if (Int32.TryParse(sValue, out iIndex)) { setGamepadButtonIndex(gpButton, iIndex); }
            else { System.Windows.MessageBox.Show(sValue + " is not a valid button index"); }
            resetGamepadButtonIndexes();
            return;
        }
        if (e.Key == Key.Escape) { resetGamepadButtonIndexes(); return; }
    }

    private void txtGamepadMuteIndex_LostFocus(object sender, RoutedEventArgs e)
    {
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.MUTE;
        string sValue = txtGamepadMuteIndex.Text;
        int iIndex = -1;
        // Commits on focus loss, silently dropping text that does not parse.
        if (Int32.TryParse(sValue, out iIndex)) { setGamepadButtonIndex(gpButton, iIndex); }
        resetGamepadButtonIndexes();
    }

    private void btnSettingsDefaultGamePadMute_Click(object sender, RoutedEventArgs e)
    {
        if (AppConfig.Gamepad == null) { return; }
        dorrivioGamepadButton gpButton = dorrivioGamepadButton.MUTE;
        // Restores the default index for MUTE, with conflicts cleared by setGamepadButtonIndex.
        int iIndex = AppConfig.Gamepad.GetDefaultButtonIndex(gpButton);
        setGamepadButtonIndex(gpButton, iIndex);
        resetGamepadButtonIndexes();
    }

    private void chkMuteLeftOn_Checked(object sender, RoutedEventArgs e)
    {
        if (AppConfig == null) { return; }
        // Stores the left-channel panic-mute flag in AppConfig as soon as the box is ticked.
        AppConfig.bMuteLeftOnPanic = true;
    }

    private void chkMuteLeftOn_Unchecked(object sender, RoutedEventArgs e)
    {
        if (AppConfig == null) { return; }
        AppConfig.bMuteLeftOnPanic = false;
    }

    private void chkMuteRightOn_Checked(object sender, RoutedEventArgs e)
    {
        if (AppConfig == null) { return; }
        // Stores the right-channel panic-mute flag in AppConfig as soon as the box is ticked.
        AppConfig.bMuteRightOnPanic = true;
    }

    private void chkMuteRightOn_Unchecked(object sender, RoutedEventArgs e)
    {
        if (AppConfig == null) { return; }
        AppConfig.bMuteRightOnPanic = false;
    }

    /// <summary>
    /// When attached hardware is available, this sends DMX commands to the DMX dongle based on the current
    /// play time.
    /// </summary>
    private void UpdateDMXOutput(TimeSpan CurrentTime)
    {

        // There are three fallback cases: playback not ready, a song with no DMX keyframes, and
        // loading. Each clears the scene name and, if DMX is on, shows the default scene. Each
        // returns without output when there is no default scene.
        if (!playbackReady)
        {
            txtCurrentScene.Text = "";
            if (bDMXon())
            {
                if (AppConfig.DMX.DefaultDMXScene == null) { return; }
                AppConfig.DMX.DefaultDMXScene.ShowScene(dorrivioDMX1, AppConfig.DMX);
            }
            return;
        }
        // else playback is ready
        stopSeqSetup();
        if (dorrivioSong1.DMXKeyFrameList.NumKeyFrames < 1)
        {
            txtCurrentScene.Text = "";
            if (bDMXon())
            {
                if (AppConfig.DMX.DefaultDMXScene == null) { return; }
                AppConfig.DMX.DefaultDMXScene.ShowScene(dorrivioDMX1, AppConfig.DMX);
            }
            return;
        }
        if (bLoading)
        {
            txtCurrentScene.Text = "";
            if (bDMXon())
            {
                if (AppConfig.DMX.DefaultDMXScene == null) { return; }
                AppConfig.DMX.DefaultDMXScene.ShowScene(dorrivioDMX1, AppConfig.DMX);
            }
            return;
        }

        // Times before the first keyframe are clamped to its start. For example, with the first
        // keyframe at 4.0 s, a current time of 1.5 s is treated as 4.0 s, so index 0 is used.
        if (CurrentTime.TotalSeconds < dorrivioSong1.DMXKeyFrameList.KeyFrames[0].StartTime.TotalSeconds)
        {
            CurrentTime = dorrivioSong1.DMXKeyFrameList.KeyFrames[0].StartTime;
        }
        int iIndex = dorrivioSong1.DMXKeyFrameList.GetKeyFrameIndex(CurrentTime);

        if (dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].DMXSequence.iNumScenes <= 0) { return; }  // this check should not be needed, but serves as a check.
        // The keyframe's sequence is given the keyframe's start time before GetFrame is called
        // with the current time, the song tempo and the DMX config.
        dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].DMXSequence.StartTime = dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].StartTime;
        dorrivioDMXScene1 = dorrivioSong1.DMXKeyFrameList.KeyFrames[iIndex].DMXSequence.GetFrame(CurrentTime, dorrivioSong1.Tempo, AppConfig.DMX);
        // The scene name is shown even when DMX output is off. Only ShowScene depends on bDMXon().
        txtCurrentScene.Text = dorrivioDMXScene1.sName;

        if (bDMXon()) { dorrivioDMXScene1.ShowScene(dorrivioDMX1, AppConfig.DMX); }
        return;

    }

    private void btnSettingsResetMainWindow_Click(object sender, RoutedEventArgs e)
    {
        initNewMainWindowRect();
    }

    /// <summary>
    /// Updates display of file paths from config.
    /// </summary>
    private void updateFilePaths()
    { 
        // A missing setlist or song shows just the label prefix, so old paths do not remain on
        // screen.
        if (dorrivioSetlist1 != null)
        {
            lblFilePathSetlist.Content = "Setlist: " + dorrivioSetlist1.SetlistFilename;
        }
        else
        {
            lblFilePathSetlist.Content = "Setlist: ";
        }
        if (dorrivioSong1 != null)
        {
            lblFilePathSongFile.Content = "Song File: " + dorrivioSong1.SongDataFilename;
            lblFilePathAudio.Content = "Audio File: " + dorrivioSong1.AudioFilename;
            lblFilePathText.Content = "Text File: " + dorrivioSong1.TextFilename;
        }
        else
        {
            lblFilePathSongFile.Content = "Song File: ";
            lblFilePathAudio.Content = "Audio File: ";
            lblFilePathText.Content = "Text File: ";
        }
    }
}
