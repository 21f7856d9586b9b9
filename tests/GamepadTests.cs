using System.Threading;
using SharpDX.DirectInput;
using Xunit;

namespace BackingTrackWorkstation.Tests
{
    /// <summary>
    /// A held footswitch button reaches the program as one latched press.
    /// </summary>
    public class GamepadTests
    {
        [Fact]
        public void ButtonPressed_LatchesAHeldButtonUntilReadAfterRelease()
        {
            dorrivioGamepad gamepad = new dorrivioGamepad();
            Assert.True(gamepad.SelectDevice(0));
            // The first physical button, as learnt, is index 0
            int iMute = 0;
            gamepad.SetButtonIndex(dorrivioGamepadButton.MUTE, iMute);

            // Each wait polls up to 100 times at 10 ms, about 1 s, because a change shows in
            // ButtonStatus only after the gamepad has read the device state.
            Joystick.PressedButtons[iMute] = true;
            for (int i = 0; i < 100 && !gamepad.ButtonStatus(dorrivioGamepadButton.MUTE); i++)
            {
                Thread.Sleep(10);
            }
            Joystick.PressedButtons[iMute] = false;
            for (int i = 0; i < 100 && gamepad.ButtonStatus(dorrivioGamepadButton.MUTE); i++)
            {
                Thread.Sleep(10);
            }
            gamepad.Disconnect();

            // NEXT was never pressed. MUTE reads true once and that read clears the latch, so the
            // second call returns false.
            Assert.False(gamepad.ButtonPressed(dorrivioGamepadButton.NEXT));
            Assert.True(gamepad.ButtonPressed(dorrivioGamepadButton.MUTE));
            Assert.False(gamepad.ButtonPressed(dorrivioGamepadButton.MUTE));
        }
    }
}
