// Stand-in for FTDI's FTD2XX_NET wrapper (the USB-DMX interface driver), which no registry serves.
// It reports one interface, answers FT_OK to the set-up calls, and keeps the bytes last written,
// so that what the program sent to the lights can be read back. Only the members the program calls.
using System;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS { FT_OK, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_OTHER_ERROR };

        public class FT_DEVICE_INFO_NODE
        {
            public string Description;
            public string SerialNumber;
        }

        /// <summary>The bytes of the last Write call.</summary>
        public byte[] LastWritten = new byte[0];

        public FT_STATUS GetNumberOfDevices(ref UInt32 devcount)
        {
            devcount = 1;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            if (devicelist.Length > 0)
            {
                devicelist[0] = new FT_DEVICE_INFO_NODE { Description = "USB-DMX Interface (stand-in)", SerialNumber = "STANDIN1" };
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, Int32 numBytesToWrite, ref UInt32 numBytesWritten)
        {
            byte[] written = new byte[numBytesToWrite];
            Array.Copy(dataBuffer, written, numBytesToWrite);
            LastWritten = written;
            numBytesWritten = (UInt32)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS ResetPort() { return FT_STATUS.FT_OK; }
        public FT_STATUS OpenByIndex(UInt32 index) { return FT_STATUS.FT_OK; }
        public FT_STATUS SetBaudRate(UInt32 baudRate) { return FT_STATUS.FT_OK; }
        public FT_STATUS SetDataCharacteristics(byte dataBits, byte stopBits, byte parity) { return FT_STATUS.FT_OK; }
        public FT_STATUS SetFlowControl(UInt16 flowControl, byte xon, byte xoff) { return FT_STATUS.FT_OK; }
        public FT_STATUS SetRTS(bool enable) { return FT_STATUS.FT_OK; }
        public FT_STATUS Purge(UInt32 purgeMask) { return FT_STATUS.FT_OK; }
        public FT_STATUS SetBreak(bool enable) { return FT_STATUS.FT_OK; }
        public FT_STATUS ResetDevice() { return FT_STATUS.FT_OK; }
        public FT_STATUS Close() { return FT_STATUS.FT_OK; }
    }
}
