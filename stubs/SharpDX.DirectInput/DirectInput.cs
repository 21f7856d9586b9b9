// Stand-in for SharpDX.DirectInput (the gamepad device), which no registry serves.
// It lists one gamepad; its 128 buttons stay released unless a caller presses one.
// Only the members the program calls.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public enum DeviceType { Device = 17, Mouse = 18, Keyboard = 19, Joystick = 20, Gamepad = 21 }

    [Flags]
    public enum DeviceEnumerationFlags { AllDevices = 0 }

    public class DeviceInstance
    {
        public string InstanceName { get; set; }
        public string ProductName { get; set; }
        public Guid InstanceGuid { get; set; }
        public Guid ProductGuid { get; set; }
    }

    public class DirectInput : IDisposable
    {
        /// <summary>The one gamepad this stand-in reports.</summary>
        public static readonly DeviceInstance Gamepad = new DeviceInstance
        {
            InstanceName = "Gamepad (stand-in)",
            ProductName = "Gamepad (stand-in)",
            InstanceGuid = new Guid("6f1d2b61-d5a0-11cf-bfc7-444553540000"),
            ProductGuid = new Guid("028e045e-0000-0000-0000-504944564944")
        };

        public IList<DeviceInstance> GetDevices(DeviceType deviceType, DeviceEnumerationFlags flags)
        {
            List<DeviceInstance> devices = new List<DeviceInstance>();
            if (deviceType == DeviceType.Gamepad)
            {
                devices.Add(Gamepad);
            }
            return devices;
        }

        public void Dispose()
        {
        }
    }

    public class JoystickState
    {
        public bool[] Buttons { get; } = new bool[128];
    }

    public class Joystick
    {
        /// <summary>The buttons a caller holds down; GetCurrentState reports them.</summary>
        public static readonly bool[] PressedButtons = new bool[128];

        public Joystick(DirectInput directInput, Guid deviceGuid)
        {
        }

        public void Acquire()
        {
        }

        public void Unacquire()
        {
        }

        public JoystickState GetCurrentState()
        {
            JoystickState state = new JoystickState();
            Array.Copy(PressedButtons, state.Buttons, PressedButtons.Length);
            return state;
        }
    }
}
