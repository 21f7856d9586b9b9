/*
 * Streams a 513-byte DMX frame to an FTDI USB serial device from a background thread. Each pass
 * sends the frame either raw after a line break or wrapped in a framed message, chosen by
 * deviceType on that pass. Every field is static, so all instances share one device handle, one
 * frame buffer and one thread. Init must run first to count and list devices, and StartDMX then
 * opens the chosen device with DMX line settings and starts the loop. SetDMXval changes channel
 * bytes, which the loop picks up on its next pass, and StopDMX or Close ends it.
 */
using System;
using System.Windows;
using System.Threading;

namespace BackingTrackWorkstation
{
    /// <summary>
    /// class to output DMX data using open_DMX (FTDI FT232) hardware
    /// </summary>
    public class dorrivioDMX
    {
        public enum DMX_TYPE { OPEN_DMX, ENTTEC_DMX_PRO };
        public static FTD2XX_NET.FTDI.FT_STATUS ftdiSTATUS;
        public static DMX_TYPE deviceType = DMX_TYPE.OPEN_DMX;
        public static FTD2XX_NET.FTDI Ftdi1 = new FTD2XX_NET.FTDI();
        public static UInt32 ftdiDeviceCount = 0;
        public static FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList;
        public static UInt32 iDeviceIndex;
        /// <summary>
        /// Holds one leading byte plus 512 channels. SetDMXval writes channel n at index n, so
        /// channel 1 is index 1 and index 0 is the byte sent first after the break.
        /// </summary>
        public static byte[] buffer = new byte[(512 + 1)];
        /// <summary>
        /// Gate for the write routines. They skip their pass while it is false and clear it for the
        /// length of a write. ChangeDevice and Close clear it while stopping output.
        /// </summary>
        public static bool bReady = false;
        /// <summary>
        /// The loop in DMXthread runs only while this is false, and it starts true, so nothing
        /// loops until StartDMX clears it.
        /// </summary>
        public static bool done = true;
        public static bool blackout = false;
        /// <summary>
        /// DMXthread sleeps 1/iSignalSpeed seconds between frames, so 20 gives a 0.05 s pause. The
        /// value must be positive, because zero gives an infinite interval that
        /// TimeSpan.FromSeconds rejects.
        /// </summary>
        public static int iSignalSpeed = 20;//signals per second
        /// <summary>
        /// The output thread started by StartDMX; Close waits for it to end.
        /// </summary>
        private static Thread dmxThread;

        public dorrivioDMX()
        {
        }

        /// <summary>
        /// Because the fields are static, finalizing any one instance stops the loop and closes the
        /// port used by every instance.
        /// </summary>
        ~dorrivioDMX()
        {
            done = true;
            dorrivioDMX.Ftdi1.Close();
        }

        /// <summary>
        /// GetFTDI_DeviceCount returns the ftdi device count
        /// </summary>
        /// <returns>ftdi device count</returns>
        public UInt32 GetFTDI_DeviceCount()
        {
            return ftdiDeviceCount;
        }

        /// <summary>
        /// GetFTDI_DeviceName returns the ftdi device name on port
        /// </summary>
        /// <param name="index">port index</param>
        public string GetFTDI_DeviceName(UInt32 index)
        {
            // An index at or past the count returns a text message instead of reading
            // ftdiDeviceList, so it never throws for an out-of-range port.
            if (index <ftdiDeviceCount)
            {
                return ftdiDeviceList[index].Description.ToString();
            }
            else
            {
                return "No Device on Port: " + index.ToString();
            }
        }

        public string GetFTDI_DeviceSerialNum(UInt32 index)
        {
            if (index < ftdiDeviceCount)
            {
                return ftdiDeviceList[index].SerialNumber.ToString();
            }
            else
            {
                return "No Device on Port: " + index.ToString();
            }
        }

        public int GetFTDI_DeviceIndex()
        {
            return (int)iDeviceIndex;
        }

        public bool GetBlackout() { return blackout; }
        /// <summary>
        /// While set, each write pass zeroes the shared buffer before sending and the earlier
        /// channel values are not kept. After blackout is cleared, channels stay at zero until they
        /// are set again.
        /// </summary>
        public void SetBlackout(bool bOn) {
            blackout = bOn; 

        }

        public DMX_TYPE GetDMXType() { return deviceType; }
        public void SetDMXType(DMX_TYPE t) { deviceType = t; }

        public int GetSignalSpeed() { return iSignalSpeed; }
        public void SetSignalSpeed(int iCyclesPerSecond) { iSignalSpeed = iCyclesPerSecond; }

        /// <summary>
        /// init_DMX to reset the FTDI port
        /// </summary>
        public bool Init()
        {
            ftdiSTATUS = FTD2XX_NET.FTDI.FT_STATUS.FT_OK;
            ftdiDeviceCount = 0;
            dorrivioDMX.Ftdi1.ResetPort();
            if (ftdiSTATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                MessageBox.Show("DMX FTDI Port Reset Error");
                return false;
            }
            ftdiSTATUS = dorrivioDMX.Ftdi1.GetNumberOfDevices(ref ftdiDeviceCount);
            if (ftdiSTATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }

            // Finding no device is not an error. Init returns true with a count of zero and leaves
            // the list and buffer as they were, and StartDMX then returns false.
            if (ftdiDeviceCount<1)
            {
                return true;
            }
            ftdiDeviceList = new FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];
            ftdiSTATUS = dorrivioDMX.Ftdi1.GetDeviceList(ftdiDeviceList);
            if (ftdiSTATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            for (int i = 0; i < (512+1); i++)
            {
                buffer[i] = 0;
            }
               
            return true;
        }//Init()

        /// <summary>
        /// close_DMX
        /// </summary>
        public void Close()
        {
            // Zeroes the frame first, then waits 0.1 s so the running thread can send the zeros.
            // At 20 signals per second that leaves time for about two frames before the port is
            // closed. It then waits for the thread to end, so a restart runs only one thread.
            setBlackoutValues();
            Thread.Sleep(TimeSpan.FromSeconds(0.1));
            done = true;
            if (dmxThread != null)
            {
                dmxThread.Join();
            }
            bReady = false;
            dorrivioDMX.Ftdi1.ResetDevice();
            dorrivioDMX.Ftdi1.Close();
        }

        /// <summary>
        /// start_DMX starts the DMX thread with device index
        /// </summary>
        public bool StartDMX(int deviceIndex)
        {
            // Init must have found at least one device, so with a count of zero every start fails
            // here.
            if (ftdiDeviceCount<=0)
            {
                return false;
            }
            if(deviceIndex>=ftdiDeviceCount)
            {
                return false;
            }
            iDeviceIndex = (UInt32)deviceIndex;
            if (!openPort(iDeviceIndex))
            {
                return false;
            }
            // Both flags are set before the thread starts, so its first pass loops and writes
            // instead of exiting or skipping.
            bReady = true;
            done = false;
            dmxThread = new Thread(DMXthread);
            dmxThread.Start();

            return true;
        }

        /// <summary>
        /// setDMXDevice value
        /// </summary>
        public void SetDMXval(UInt32 iChannel, byte val)
        {
            // Indexes 0 to 512 are accepted and larger values are ignored instead of throwing. A
            // stored value goes out with the loop's next frame.
            if(iChannel>512){
                return;
            }
            buffer[iChannel] = val;
        }


        /// <summary>
        /// set_blackout_values
        /// </summary>
        private static void setBlackoutValues()
        {
            for (int j = 0; j < (512 + 1); j++)
            {
                buffer[j] = 0;
            }
        }


        /// <summary>
        /// changeDevice
        /// </summary>
        public bool ChangeDevice(UInt32 iSelectedDeviceIndex)
        {
            // Choosing the current device changes nothing and leaves any running output as it is.
            if (iSelectedDeviceIndex == iDeviceIndex)
            {
                return true;
            }
            // Output stops before the range check, so an out-of-range index still ends the loop.
            // This method closes the old port and stores the new index, but it opens nothing and
            // starts no thread.
            bReady = false;
            done = true;
            if (iSelectedDeviceIndex >= ftdiDeviceCount)
            {
                return false;
            }
            dorrivioDMX.Ftdi1.Close();
            iDeviceIndex = iSelectedDeviceIndex;
            bReady = true;
            return true;
        }

        /// <summary>
        /// stop_DMX
        /// </summary>
        public void StopDMX()
        {
            done = true;
        }

        /// <summary>
        /// openPort
        /// </summary>
        private static bool openPort(UInt32 iDev)
        {
            // Sets 250000 baud, 8 data bits, 2 stop bits, no parity and no flow control, which is
            // the DMX512 serial format. RTS is then cleared and the two Purge calls empty the
            // driver buffers, so no stale bytes come before the first frame. The first failing
            // step returns false.
            ftdiSTATUS = dorrivioDMX.Ftdi1.OpenByIndex(iDev);
            if (ftdiSTATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            ftdiSTATUS = dorrivioDMX.Ftdi1.SetBaudRate(250000);
            if (ftdiSTATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            ftdiSTATUS = dorrivioDMX.Ftdi1.SetDataCharacteristics(8, 2, 0);
            if (ftdiSTATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            ftdiSTATUS = dorrivioDMX.Ftdi1.SetFlowControl(0, 0, 0);
            if (ftdiSTATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            ftdiSTATUS = dorrivioDMX.Ftdi1.SetRTS(false);
            if (ftdiSTATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }

            ftdiSTATUS = dorrivioDMX.Ftdi1.Purge(2);
            if (ftdiSTATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }

            ftdiSTATUS = dorrivioDMX.Ftdi1.Purge(1);
            if (ftdiSTATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            return true;
        }//openPort

        ///PRIVATE FUNCTIONS

        /// <summary>
        /// dmxthread
        /// </summary>
        private static void DMXthread()
        {
            while (done == false)
            {
                // The type is read on every pass, so SetDMXType switches the output format without
                // restarting the thread.
                switch (deviceType)
                {
                    case DMX_TYPE.OPEN_DMX:
                        {
                            writeData_OpenDMX();
                        }
                        break;
                    case DMX_TYPE.ENTTEC_DMX_PRO:
                        {
                            writeData_Enttec_DMX_Pro();
                        }
                        break;
                }
                Thread.Sleep(TimeSpan.FromSeconds(1.0 / iSignalSpeed));
            }
        }//end dmxthread

        /// <summary>
        /// writeData
        /// </summary>
        static void writeData_OpenDMX()
        {
            // While output is held, the whole pass is skipped, break included. Otherwise the gate
            // stays false until the frame has been written.
            if (bReady == false) return;
            bReady = false;
            if (blackout == true)
            {
                setBlackoutValues();
            }
            UInt32 BytesWritten = 0;

            //Make Break
            Ftdi1.SetBreak(true);
            Ftdi1.SetBreak(false);

            // All 513 bytes go out in one Write straight after the break, so the byte at index 0
            // is the first one after it.
            ftdiSTATUS = Ftdi1.Write(buffer, (512 + 1), ref BytesWritten);
            bReady = true;
 
        }//end write_data

        /// <summary>
        /// write_data_Enttec_DMX_Pro
        /// </summary>
        static void writeData_Enttec_DMX_Pro()
        {
            if (bReady == false) return;
            bReady = false;
            if (blackout == true)
            {
                setBlackoutValues();
            }
            UInt32 BytesWritten = 0;
            UInt32 BytesToWrite = 0;

            // The length field counts the whole 513-byte buffer. 513 is 0x0201, so the low byte is
            // 1 and the high byte is 2.
            BytesToWrite = (UInt32)buffer.Length;
            byte[] fbuffer = new byte[4];
            fbuffer[0] = 126; //start of message
            fbuffer[1] = 6; //command
            fbuffer[2] = (byte)(BytesToWrite & 0x00ff); //num databytes Lo
            fbuffer[3] = (byte)(BytesToWrite >> 8);     //num databytes Hi
            // The header, the frame and the end byte go out as three Writes in this order, so the
            // message runs from the 126 byte to the 231 byte.
            ftdiSTATUS = Ftdi1.Write(fbuffer, 4, ref BytesWritten);

            ftdiSTATUS = Ftdi1.Write(buffer, (512 + 1), ref BytesWritten);

            byte[] fbuf = new byte[1];
            fbuf[0] = 231; //end of message
            ftdiSTATUS = Ftdi1.Write(fbuf, 1, ref BytesWritten);
            bReady = true;
        }//end write_data_Enttec_DMX_Pro

    }//end class
}//end namespace
