using System;
using System.Threading;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SharpDX.DirectInput;

namespace BackingTrackWorkstation
{
	// !!! SharpDX Directinput uses number order buttons at Index0 up !!!

	public class dorrivioGamepad 
	{
		// DirectInput is the base object for DirectX joysticks
		private static DirectInput directInput;

		// Joystick is the input device
		private static Joystick joystick;

		// Joysticks may have differing numbers of buttons, make a class level for general needs
		private static int controllerButtonCount;

		//Device Connection properties
		private int deviceCount;
		private string[] deviceNames;
		private string[] deviceProductNames;
		private System.Guid[] deviceGuids;
		private System.Guid[] deviceProductGuids;

		private static string deviceName;    //currently opened 
		private static string deviceProductName;   //currently opened 
		private static System.Guid deviceGuid;  //currently opened 
		private static System.Guid deviceProductGuid;  //currently opened 


		// Device State on user buttons  Important note, joystick button selections start counting at zero.  That is Button 1 on 360 controller is index 0
		private static int iNumUserButtons = 4;
      private static int[] buttonIndex;    // Assign a joystick button index here depending on device button assignment
		private static bool[] buttonPressed;
      /// <summary>
      /// buttonPressed latches a press until a reader takes it. buttonStatus mirrors whether the
      /// button is held at the last poll.
      /// </summary>
      private static bool[] buttonStatus;

		// Other csClassVariables
		public bool testButtonWaiting; 
		private bool bSelected;
		private bool bAcquired;

      /// <summary>
      /// One flag stops the polling thread. It is static, so stopping affects whichever thread is
      /// running.
      /// </summary>
      private static bool bThreadStop;
      /// <summary>
      /// The polling thread last started; a stop waits for it to end.
      /// </summary>
      private static Thread pollThread;
		
		// Properties

		public int DeviceCount
		{
			get { return deviceCount; }
		}

		public string DeviceName
		{
			get { return deviceName; }
		}

		public bool Selected
		{
			get { return bSelected; }
		}

		public int ControllerButtonCount
		{
			get { return controllerButtonCount; }
		}

		public int NumUserButtons
		{
			get { return iNumUserButtons; }
		}



	
	  public dorrivioGamepad()  // Variable initialize
		{
			bSelected = false;
			bAcquired = false;
	
			deviceCount = 0;
         deviceName = "";
         deviceGuid = new Guid();
         deviceProductName = "";
			deviceProductGuid = new Guid();

			testButtonWaiting = false;
			// No thread runs until a device is selected.
			bThreadStop = true;

			directInput = new DirectInput();
			_setDefaultButtons();
			_getDeviceList();   //Get the first device
		}

		/// <summary>
		/// The finalizer runs on the GC thread. Disconnect stops the poll loop and waits for it
		/// before the device is released.
		/// </summary>
		~dorrivioGamepad()
		{
			Disconnect();   // Just in case it wasn't done
			directInput.Dispose();
		}

		public void Disconnect()  // device disconnect
		{
			bThreadStop = true;
			if (pollThread != null)
			{
				pollThread.Join();
			}
			testButtonWaiting = false;
			if (bAcquired)
			{
				joystick.Unacquire();
				bAcquired = false;
			}
		}



#region joystick_buttons
		// Joystick Button Stuff

		private void _setDefaultButtons()  // sets intial button values
		{
			iNumUserButtons = 4;
			// Acquire Device Button Indexes 
			buttonIndex = new int[iNumUserButtons];
			for (int j = 0; j < iNumUserButtons; j++)
			{
				buttonIndex[j] = GetDefaultButtonIndex((dorrivioGamepadButton)j);
			}
         // User side button properties
         // Readers clear buttonPressed flag after it's been evaluated
			// So GL thread keeps checking button status unaffected by readers
			// This means we lose button presses since last clear when a thread resumes
			// For most part this is ok and actually desirable.

			// joystickButtonPressed is an array of flags of which indicate if a button has been pressed.
			// They reset to false once they have been checked with the isButtonPressed() method.
			buttonPressed = new bool[iNumUserButtons];

			// Their status is a constantly updated array of flags of whether a button is being held or not.
			buttonStatus = new bool[iNumUserButtons];
			for (int i = 0; i < iNumUserButtons; i++)
			{
				buttonPressed[i] = false;
				buttonStatus[i] = false;
			}
		}
		public int GetDefaultButtonIndex(dorrivioGamepadButton gpButton)
		{
			// This uses the enum values passed in to determine which of the platform type's
			// button indexes is appropriate.

			if (gpButton == dorrivioGamepadButton.START)  // PLAY is on the A button (1)
			{
				// DirectInput button indexes are zero-based, so 1 here is the second physical
				// button.
				return 1; 
			}

			if (gpButton == dorrivioGamepadButton.MUTE)  //MUTE is on the B button (2)
         {
				return 2;
         }

			if (gpButton == dorrivioGamepadButton.NEXT)  //NExT is on the X button (3)
         {
				return 3;
         }

			if (gpButton == dorrivioGamepadButton.PREV)  //Back/Select is on the button (4)
         {
				return 4;
         }

			// A value of -1 disables the slot, because the poll thread skips negative indexes.
			return -1;
		}


		// Joystick Device stuff
		private void _getDeviceList()
		{
			// Load device information for the devices that the system can see
			deviceCount = directInput.GetDevices(DeviceType.Gamepad, DeviceEnumerationFlags.AllDevices).Count;
			deviceNames = new string[deviceCount];
			deviceProductNames = new string[deviceCount];
			deviceGuids = new System.Guid[deviceCount];
			deviceProductGuids = new System.Guid[deviceCount];
			int iIndex = 0;
			foreach (var deviceInstance in directInput.GetDevices(DeviceType.Gamepad, DeviceEnumerationFlags.AllDevices))
			{
				//Load the device information to arrays
				deviceNames[iIndex] = deviceInstance.InstanceName;
				deviceProductNames[iIndex] = deviceInstance.ProductName;
				deviceGuids[iIndex] = deviceInstance.InstanceGuid;
				deviceProductGuids[iIndex] = deviceInstance.ProductGuid;
				iIndex++;
			}
		}


		/// <summary>
		/// Re-finds the saved device in the fresh list, trying from most to least specific: the
		/// instance GUID, then the product GUID, then the instance name, then the product name. The
		/// first match refreshes all four saved identifiers.
		/// </summary>
		public int GetDeviceIndex() // For startup
		{
			//Get the array index of the current device based on device names
			_getDeviceList();  // Make sure the list is updated 
			if (deviceCount < 1)  // Don't have any joystick devices in the list
			{
				return -1;
			}

			// Try first with just looking for a InstanceGuid match
			for (int i0 = 0; i0 < deviceCount; i0++)
			{
				if (deviceGuid == deviceGuids[i0])  //match
				{
					// Fill in the other values
					deviceName = deviceNames[i0];
					deviceProductName = deviceProductNames[i0];
					deviceGuid = deviceGuids[i0];
					deviceProductGuid = deviceProductGuids[i0];
					return i0;
				}
			}

			//Now try looking for Product Guid
			for (int i1 = 0; i1 < deviceCount; i1++)
			{
				if (deviceProductGuid == deviceProductGuids[i1])  //match
				{
					// Fill in the other values
					deviceName = deviceNames[i1];
					deviceProductName = deviceProductNames[i1];
					deviceGuid = deviceGuids[i1];
					deviceProductGuid = deviceProductGuids[i1];
					return i1;
				}
			}

			//Now try matching names
			for (int i2 = 0; i2 < deviceCount; i2++)
			{
				if (deviceName == deviceNames[i2])
				{
					// Fill in the other values
					deviceName = deviceNames[i2];
					deviceProductName = deviceProductNames[i2];
					deviceGuid = deviceGuids[i2];
					deviceProductGuid = deviceProductGuids[i2];
					return i2;
				}
			}

			//Now try matching product names
			for (int i3 = 0; i3 < deviceCount; i3++)
			{
				if (deviceProductName == deviceProductNames[i3])
				{
					// Fill in the other values
					deviceName = deviceNames[i3];
					deviceProductName = deviceProductNames[i3];
					deviceGuid = deviceGuids[i3];
					deviceProductGuid = deviceProductGuids[i3];
					return i3;
				}
			}

			return -1;   //No matches
		}

		/// <summary>
		/// All state is reset first, so on a bad index the gamepad reads as not selected.
		/// </summary>
		public bool SelectDevice(int iIndex)  // Selects the joystick device, starts polling thread for each
		{
			bSelected = false;
			testButtonWaiting = false;
			// Setting this and waiting before the new thread starts lets any earlier poll loop
			// exit, so only one loop runs.
			bThreadStop = true;
			if (pollThread != null)
			{
				pollThread.Join();
			}

			// Finish presumed success
			if (deviceCount < 1)  //Dont have any joystick devices in the list
			{
				return false;
			}

			if (iIndex >= deviceCount)  // hey very index out of bounds
			{
				return false;
			}

			if (iIndex < 0)   // hey very index out of bounds
			{
				return false;
			}

			// Ok, should have a valid device here, start the polling
		    if (bAcquired)  // close previous device if open
			{
				if (joystick != null)
				{
					joystick.Unacquire();
				}
				bAcquired = false;
			}
			deviceName = deviceNames[iIndex];
			deviceProductName = deviceProductNames[iIndex];
			deviceGuid = deviceGuids[iIndex];
			deviceProductGuid = deviceProductGuids[iIndex];

			return _startDevice(deviceGuid);
		}

		private bool _startDevice(System.Guid JoystickGuid)
		{
			// Acquire can throw if the device is gone. The exception passes up to the caller of
			// SelectDevice.
			joystick = new Joystick(directInput, JoystickGuid);
			joystick.Acquire();
			bAcquired = true;

			bThreadStop = false;
			pollThread = new Thread(_joystickThread);
			pollThread.Start();

			bSelected = true;  //Show user is online

			return true;
		}
		

		/// <summary>
		/// Blocks the calling thread in a busy loop and pumps the UI with DoEvents, so StopTest or
		/// a UI event can end it. It returns the first held button by raw zero-based index. The
		/// joystick must already be started.
		/// </summary>
		public int GetNextButtonPress()  // Waits until a button is pressed or the test is stopped
		{
			//This is for program setup
			JoystickState newState = joystick.GetCurrentState();
			int buttonCount = newState.Buttons.Count(); 

			testButtonWaiting = true;
			while (testButtonWaiting)
			{
				newState = joystick.GetCurrentState();
				for (int i = 0; i < buttonCount; i++)
				{
					if (newState.Buttons[i] == true)   //button pressed
					{
						testButtonWaiting = false;  //exit testing
						return i;
					}
				}
				System.Windows.Forms.Application.DoEvents();   // let gui run if busy pressing front panel buttons
			}
			return -1;   // test stopped
		}

		public int GetNextButtonPress(double WaitTimeSeconds)  // If nothing pressed after x seconds, return -1
		{
			//This is for program setup
			JoystickState newState = joystick.GetCurrentState();
			int buttonCount = newState.Buttons.Count();

			// Add in wait code for certain amount of time.  exit if no input
			TimeSpan buttontimeSpan = TimeSpan.FromSeconds(WaitTimeSeconds);

			DateTime StartTime = DateTime.Now;

			testButtonWaiting = true;
			while (testButtonWaiting)
			{
				newState = joystick.GetCurrentState();
				for (int i = 0; i < buttonCount; i++)
				{
					if (newState.Buttons[i] == true)   //button pressed
					{
						testButtonWaiting = false;  //exit testing
						return i;
					}
				}
				// DateTime.Now is wall-clock time, so a clock change can shorten or lengthen the
				// wait.
				if (DateTime.Now - StartTime >= buttontimeSpan)
				{
					testButtonWaiting = false;
				}
				System.Windows.Forms.Application.DoEvents();   // let gui run if busy pressing front panel buttons
			}

			return -1;   // timeout
		}

		private static void _joystickThread()  
		{
			while (!bThreadStop) // private boolean "Stop Thread" which can be controlled externally to stop the thread.
			{
				JoystickState newState;
				try
				{
					newState = joystick.GetCurrentState();
				}
				catch (Exception)
				{
					return;   // Device unplugged or released, polling ends
				}
				int buttonCount = newState.Buttons.Count();

				for (int i = 0; i < iNumUserButtons; i++)  // Scan user buttons from index setup
				{
					if (buttonIndex[i] >= 0)  // Ignore if not a button index
					{
						// If an index is beyond this device's button count, that slot is never
						// updated.
						if (buttonIndex[i] < buttonCount)  // just make sure that the 360 matches our button assignements
						{
							buttonStatus[i] = newState.Buttons[buttonIndex[i]];   // in case we need to check button status;

							if (newState.Buttons[buttonIndex[i]])
							{
								// As soon as they evaluating code clears the flag, erasing a press, as each button should be able to make more than
								// one thing happen (i.e. Pause key should cancel playing mode AND pause)
								// preventing this means we can only evaluate key presses in tightly restrained sections... if at all.
								// only set flag if pressed is detected so we don't lose button presses

								buttonPressed[i] = true;   //set flag 
							}
						}
					}
				}
				// Polls about every 20 ms, so very short taps between polls can be missed.
				Thread.Sleep(20); // manage how often the loop is run
			}
		}

		public void ClearPresses()  // Clear pressed flags
		{
			for (int i = 0; i < iNumUserButtons; i++)
			{
				buttonPressed[i] = false;
				buttonStatus[i] = false;
			}

		}

		// IsButtonPressed() is used to determine whether a button has been pressed.
		// This is that app code working with this module.
		public bool ButtonPressed(dorrivioGamepadButton joystickButton)
		{
			// set up passed as enum of (PLAY, MUTE, NEXT, PREV)
			bool rPressed = buttonPressed[(int)joystickButton];

			// Reset the boolean to false after it has been checked against.
			// This allows the physical button press to only register once. 
			// If one wants it to trigger on every iteration of a while loop
			// one should use the isButtonStatus() method, instead.

			// buttonPressed is set true as soon as my gamepad thread detects press
			// but since my apEvent doesnt make a difference between button up/down
			// there is a button debounce issue with cumulative presses
			// So this button press event is cleared only on the reader call to check press.
			// whether press is processed or not is handled by reader
			// While the button status flag stays constant regardless of reader call as it's for
			// reader thread status loops only and the joystick thread keeps checking gamepad pressed

			// Evaluating in code this button press event should would need to have a high/low check
			// to be sure that the button is in the correct state to process the event

			buttonPressed[(int)joystickButton] = buttonStatus[(int)joystickButton];

			return rPressed;

		}
		public bool ButtonStatus(dorrivioGamepadButton joystickButton)
		{
			// set up passed as enum of(PLAY, MUTE, NEXT, PREV)
			return buttonStatus[(int)joystickButton];
		}
		public string GetDeviceName(int iIndex)
		{
			// A negative index is not checked and will throw.
			if (iIndex >= deviceCount)
			{
				return "";
			}
			return deviceNames[iIndex];
		}

		/// <summary>
		/// There is no range check. The new index takes effect on the next poll.
		/// </summary>
		public void SetButtonIndex(dorrivioGamepadButton joystickButton, int iIndex)
		{
			buttonIndex[(int)joystickButton] = iIndex;
		}
		
		public int GetButtonIndex(dorrivioGamepadButton joystickButton)
		{
			return buttonIndex[(int)joystickButton];
		}

		public void StopTest()
		{
			testButtonWaiting = false;  // Button test waiting method
		}

		/// <summary>
		/// Uses the same tag and value pattern, ending with "EndJoystick". Button indexes follow
		/// their count with no separate tags.
		/// </summary>
		public bool WriteData(ref BinaryWriter writer)
		{
			try 
			{
				writer.Write("deviceName");
				writer.Write(deviceName);
				writer.Write("deviceProductName");
				writer.Write(deviceProductName);
				writer.Write("deviceGuid");
				writer.Write(deviceGuid.ToString());
				writer.Write("deviceProductGuid");
				writer.Write(deviceProductGuid.ToString());
				
				// ReadData sizes buttonIndex from this count, and the enum-indexed slots assume at
				// least 4.
				writer.Write("iNumUserButtons");
				writer.Write(iNumUserButtons);
				for(int i=0; i< iNumUserButtons; i++)
				{
					writer.Write(buttonIndex[i]);
				}
				
				writer.Write("EndJoystick");    // Use this check in end of Read

				// If here then all is good in write
				return true;
			}
			catch (Exception ex)
			{
				DialogResult Result = MessageBox.Show("Could Not Write Footswitch Device Settings." + " Error: " + ex.Message, "Footswitch Device Settings Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return false;
		}

		public bool ReadData(ref BinaryReader reader)
		{
			try
			{
				string stype = reader.ReadString();  //Get first string in the file

				while (stype != "EndJoystick")
				{
					// Check all keyword options here

					if (stype == "deviceName")
					{
						deviceName = reader.ReadString();
					}
					if (stype == "deviceProductName")
					{
						deviceProductName = reader.ReadString();
					}
					if (stype == "deviceGuid")
					{
						string sGuid = reader.ReadString();
						deviceGuid = new Guid(sGuid);
					}
					if (stype == "deviceProductGuid")
					{
						string sPGuid = reader.ReadString();
						deviceProductGuid = new Guid(sPGuid);
					}
					if (stype == "iNumUserButtons")
					{
						// buttonPressed and buttonStatus are not resized here, so a count other
						// than 4 leaves them out of step with buttonIndex.
						iNumUserButtons = reader.ReadInt32();
						if (iNumUserButtons > 0)
						{
							buttonIndex = new int[iNumUserButtons];
							for (int i = 0; i < iNumUserButtons; i++)
							{
								buttonIndex[i] = reader.ReadInt32();
							}
						}
					}

					// Get the next string if any
					stype = reader.ReadString();
				}
				// If here then all is good in read
				return true;
			}
			catch (Exception ex)
			{
				DialogResult Result = MessageBox.Show("Could Not Read Footswitch Device Settings." + " Error: " + ex.Message, "Footswitch Settings Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return false;
		}


		#endregion

	}
}
