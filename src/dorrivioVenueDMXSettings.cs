/*
 * Holds one venue's DMX lighting setup, which is the chosen controller, a list of DMX devices and
 * a default scene, and saves or loads it as a tagged binary file. Constructors build a blank
 * venue, copy another venue, or bind a venue to a controller found by index on a dorrivioDMX
 * object. Devices live in an array that AddDMXDevice and DeleteDMXDevice replace with a resized
 * copy on each change. iNumDMXDevices is the count that every loop here uses. SaveSettings and
 * LoadSettings wrap WriteData and ReadData with a header string, and they report any failure in a
 * message box and a false return.
 */
using System;
using System.IO;
using System.Windows;

namespace BackingTrackWorkstation
{
    public class dorrivioVenueDMXSettings
    {
        public string sDMXVenueName;
        /// <summary>
        /// Path of the file this venue was last saved to. SaveSettings sets it before writing, so
        /// the stored value names the file that holds it.
        /// </summary>
        public string sSettingsFilename;
        public bool bEnabled;
        public string sControllerName, sControllerSerialNum;
        /// <summary>
        /// Stored in files as its int value and cast back on load.
        /// </summary>
        public dorrivioDMX.DMX_TYPE ControllerType;
        /// <summary>
        /// Index of the controller among the FTDI devices counted by the index constructor. It is 0
        /// when no controller is bound.
        /// </summary>
        public int iControllerIndex;
        /// <summary>
        /// Count of devices in DMXDevice. Every loop here uses it as the bound, not the array
        /// length.
        /// </summary>
        public int iNumDMXDevices;
        /// <summary>
        /// Left null by the default and index constructors until AddDMXDevice or ReadData creates
        /// it.
        /// </summary>
        public dorrivioDMXdevice[] DMXDevice;
        public int iSignalSpeed;
        public dorrivioDMXScene DefaultDMXScene;
        public bool bDMXon;
        public double DMXBrightness = 1.0;
        public bool bRunning;

        /// <summary>
        /// Builds an unbound, disabled venue with controller name "None", no devices, and a scene
        /// constructed from this instance.
        /// </summary>
        public dorrivioVenueDMXSettings()
        {
            sDMXVenueName = "DMX_Venue_Settings";
            bEnabled = false;
            sControllerName = "None";
            sControllerSerialNum = "";
            ControllerType = dorrivioDMX.DMX_TYPE.OPEN_DMX;
            iControllerIndex = 0;
            sSettingsFilename = "";
            iNumDMXDevices = 0;
            iSignalSpeed = 20;
            DefaultDMXScene = new dorrivioDMXScene(this);
            bDMXon = false;
            DMXBrightness = 1.0;
            bRunning = false;
        }//end default constructor

        /// <summary>
        /// Copies another venue field by field. Each device is rebuilt through the
        /// dorrivioDMXdevice copy constructor, and a null source slot becomes a new default device,
        /// so the copy holds no null entries below iNumDMXDevices.
        /// </summary>
        public dorrivioVenueDMXSettings(dorrivioVenueDMXSettings DMXVenue)
        {
            sDMXVenueName = DMXVenue.sDMXVenueName;
            bEnabled = DMXVenue.bEnabled;
            sControllerName = DMXVenue.sControllerName;
            sControllerSerialNum = DMXVenue.sControllerSerialNum;
            ControllerType = DMXVenue.ControllerType;
            iControllerIndex = DMXVenue.iControllerIndex;
            sSettingsFilename = DMXVenue.sSettingsFilename;
            iNumDMXDevices = DMXVenue.iNumDMXDevices;
            iSignalSpeed = DMXVenue.iSignalSpeed;
            // The scene is constructed from the source's scene instead of sharing its reference.
            DefaultDMXScene = new dorrivioDMXScene(DMXVenue.DefaultDMXScene);
            bDMXon = DMXVenue.bDMXon;
            DMXBrightness = DMXVenue.DMXBrightness;
            bRunning = DMXVenue.bRunning;

            // With no devices, the copy gets an empty array rather than the null the other
            // constructors leave.
            if (iNumDMXDevices > 0)
            {
                DMXDevice = new dorrivioDMXdevice[iNumDMXDevices];
                for (int i = 0; i < iNumDMXDevices; i++)
                {
                    if (DMXVenue.DMXDevice[i] != null)
                    {
                        DMXDevice[i] = new dorrivioDMXdevice(DMXVenue.DMXDevice[i]);
                    }
                    else
                        DMXDevice[i] = new dorrivioDMXdevice();
                }
            }
            else
                DMXDevice = new dorrivioDMXdevice[0];
        }//end copy constructor

        /// <summary>
        /// Binds the venue to the controller at iIndex on dorrivioDMX1 when that index is below its
        /// FTDI device count. The name, serial number, type and signal speed come from that object,
        /// and the venue starts enabled.
        /// </summary>
        public dorrivioVenueDMXSettings(dorrivioDMX dorrivioDMX1, uint iIndex)
        {
            // Example: with 2 devices found, index 0 or 1 binds. Index 2 falls to the else branch,
            // which sets the same values as the default constructor.
            if (iIndex < dorrivioDMX1.GetFTDI_DeviceCount())
            {
                sControllerName = dorrivioDMX1.GetFTDI_DeviceName(iIndex);
                sControllerSerialNum = dorrivioDMX1.GetFTDI_DeviceSerialNum(iIndex);
                ControllerType = dorrivioDMX1.GetDMXType();
                iControllerIndex = (int)iIndex;
                sDMXVenueName = "DMX_Venue_Settings";
                sSettingsFilename = "";
                iNumDMXDevices = 0;
                DefaultDMXScene = new dorrivioDMXScene(this);
                iSignalSpeed = dorrivioDMX1.GetSignalSpeed();
                bEnabled = true;
                bRunning = false;
                bDMXon = false;
                DMXBrightness = 1.0;
            }
            else
            {
                sDMXVenueName = "DMX_Venue_Settings";
                bEnabled = false;
                sControllerName = "None";
                sControllerSerialNum = "";
                ControllerType = dorrivioDMX.DMX_TYPE.OPEN_DMX;
                iControllerIndex = 0;
                sSettingsFilename = "";
                iNumDMXDevices = 0;
                iSignalSpeed = 20;
                DefaultDMXScene = new dorrivioDMXScene(this);
                bRunning = false;
                bDMXon = false;
                DMXBrightness = 1.0;
            }
        }//end constructor for an index

        //add a new dmx device to this venue
        public void AddDMXDevice(dorrivioDMXdevice dorrivioDMXDevice1)
        {
            // With no devices yet, a one-slot array is made, which also covers DMXDevice still
            // being null.
            if (iNumDMXDevices < 1)
            {//make the device array
                DMXDevice = new dorrivioDMXdevice[1];
                DMXDevice[0] = dorrivioDMXDevice1;
                iNumDMXDevices = 1;
            }
            else
            {
                // Otherwise the array grows by exactly one: old references are copied into a new
                // array and the device goes last. Example: with 3 devices, a 4-slot array is
                // built, slots 0 to 2 are copied, and the new device goes at index 3.
                dorrivioDMXdevice[] DevicePointers = DMXDevice;
                DMXDevice = new dorrivioDMXdevice[iNumDMXDevices + 1];
                for (int i = 0; i < iNumDMXDevices; i++)
                    DMXDevice[i] = DevicePointers[i];
                DMXDevice[iNumDMXDevices] = dorrivioDMXDevice1;
                iNumDMXDevices++;
            }
        }
        /// <summary>
        /// Removes the device at iIndex by building an array one slot shorter. An index at or past
        /// the count does nothing.
        /// </summary>
        public void DeleteDMXDevice(int iIndex)
        {
            if (iIndex < iNumDMXDevices)
            {
                // Removing the only device just zeroes the count. The old array stays, but loops
                // bounded by iNumDMXDevices no longer reach it, and AddDMXDevice replaces it.
                if (iNumDMXDevices == 1)
                {
                    iNumDMXDevices = 0;
                }
                else
                {
                    dorrivioDMXdevice[] DevicePointers = DMXDevice;
                    DMXDevice = new dorrivioDMXdevice[iNumDMXDevices - 1];
                    // Example: deleting index 1 of 4 copies slot 0 as is, then shifts slots 2 and
                    // 3 down to 1 and 2.
                    for (int i = 0; i < iIndex; i++)
                        DMXDevice[i] = DevicePointers[i];
                    for (int i = iIndex + 1; i < iNumDMXDevices; i++)
                        DMXDevice[i - 1] = DevicePointers[i];
                    iNumDMXDevices--;
                }
            }
        }
        /// <summary>
        /// Orders devices by ascending iStartChannel with an exchange sort: each slot i is compared
        /// with every later slot and swapped when the later one has a lower channel. Example:
        /// channels 10, 1, 5 become 1, 10, 5 on the first pass, then 1, 5, 10. Equal channels are
        /// never swapped.
        /// </summary>
        public void SortDMXDeviceByChannel()
        {
            int i, j;
            // Fewer than two devices need no sorting, and this check also skips a null array when
            // the count is 0.
            if (iNumDMXDevices > 1)
            {
                for (i = 0; i < iNumDMXDevices - 1; i++)
                    for (j = i + 1; j < iNumDMXDevices; j++)
                    {
                        if (DMXDevice[i].iStartChannel > DMXDevice[j].iStartChannel)
                        {
                            var SortDMXDevice = DMXDevice[i];
                            DMXDevice[i] = DMXDevice[j];
                            DMXDevice[j] = SortDMXDevice;
                        }
                    }
            }
        }
        /******************************************************************************************
         * FUNCTION: SaveSettings
         *
         * DESCRIPTION: Saves the venue DMX settings
         *
         * PARAMETERS:  
         *		sFilename - the Complete Filename to save
         *
         * RETURNS: bool - true(success), false (failed)
         *
         ******************************************************************************************/
        public bool SaveSettings(string sFilename)
        {
            // Declared outside the try so the finally block can close it.
            BinaryWriter writer1 = null;
            try
            {
                // FileMode.Create replaces any existing file of that name.
                writer1 = new BinaryWriter
                               (File.Open(sFilename, FileMode.Create));

                // Header string that LoadSettings compares exactly, so it must stay identical in
                // both methods.
                writer1.Write("VenueDMXSetttings");

                // Set before WriteData so that the filename written into the file is the one being
                // saved.
                sSettingsFilename = sFilename;

                if (!WriteData(ref writer1))
                {
                    writer1.Close();
                    return false;
                }

                // Trailing marker after the venue block. LoadSettings stops once ReadData returns
                // and does not read it.
                writer1.Write("eof");
                writer1.Close();
                return (true);
            }
            catch (Exception e)
            {
                MessageBox.Show("Could Not Write Venue DMX Settings File." +
                   " Filename: " + sFilename + 
                   " Error: " + e.Message, "Write Venue DMX Settings File Error");
            }
            finally
            {
                // Closed on every path, so a failed save leaves no file open
                writer1?.Close();
            }
            return false;
        }//end SaveSettings
        /******************************************************************************************
         * FUNCTION: LoadSettings
         *
         * DESCRIPTION: Reads the venue DMX settings
         *
         * PARAMETERS:  
         *		sFilename - the Complete Filename to load
         *
         * RETURNS: bool - true(success), false (failed)
         *
         ******************************************************************************************/
        public bool LoadSettings(string sFilename)
        {
            // Declared outside the try so the finally block can close it.
            BinaryReader reader1 = null;
            try
            {
                reader1 = new BinaryReader(File.Open(sFilename, FileMode.Open));
                string sHeader = reader1.ReadString();
                // A file that does not start with the exact header is rejected before any field is
                // read.
                if (sHeader != "VenueDMXSetttings")
                {
                    reader1.Close();
                    MessageBox.Show("Could Not Read Venue DMX Settings File." + 
                        " Filename: " + sFilename, "Read Venue DMX Settings File Error");
                    return false;
                }

                // ReadData fills this instance directly, so fields read before a failure keep
                // their new values.
                if (!ReadData(ref reader1))
                {
                    reader1.Close();
                    return false;
                }

                reader1.Close();
                return (true);
            }
            catch (Exception e)
            {
                MessageBox.Show("Could Not Read Venue DMX Settings File." +
                   " Filename: " + sFilename +
                   " Error: " + e.Message, "Read Venue DMX Settings File Error");
            }
            finally
            {
                // Closed on every path, so a failed load leaves no file open
                reader1?.Close();
            }
            return false;
        }//end LoadSettings

        /******************************************************************************************
         * FUNCTION: WriteData
         *
         * DESCRIPTION: Writes the venue dmx settings to the file
         *
         * PARAMETERS:  
         *		writer - the binary file writer
         *
         * RETURNS: bool - true (success), false (failed)
         *
         ******************************************************************************************/
        public bool WriteData(ref BinaryWriter writer)
        {
            // Writes each value right after a tag string naming it, so ReadData can match values
            // by tag. BinaryWriter writes strings length-prefixed, bool as one byte, int as four
            // bytes and double as eight.
            try
            {
                writer.Write("sSettingsFilename");
                writer.Write(sSettingsFilename);

                writer.Write("sDMXVenueName");
                writer.Write(sDMXVenueName);

                writer.Write("sControllerName");
                writer.Write(sControllerName);

                writer.Write("sControllerSerialNum");
                writer.Write(sControllerSerialNum);

                writer.Write("bEnabled");
                writer.Write(bEnabled);

                int iValue;
                // The enum is stored as its int value, and ReadData casts it back.
                iValue = (int)ControllerType;

                writer.Write("ControllerType");
                writer.Write(iValue);

                writer.Write("iControllerIndex");
                writer.Write(iControllerIndex);

                writer.Write("iSignalSpeed");
                writer.Write(iSignalSpeed);

                writer.Write("bDMXon");
                writer.Write(bDMXon);

                writer.Write("DMXBrightness");
                writer.Write(DMXBrightness);

                writer.Write("iNumDMXDevices");
                writer.Write(iNumDMXDevices);

                // Device records follow the count with no tags of their own, each written by
                // dorrivioDMXdevice.WriteData. A failed device write ends the method with false.
                for (int i = 0; i < iNumDMXDevices; i++)
                    if (!DMXDevice[i].WriteData(ref writer))
                        return false;

                // The tag comes first, and the scene writes its own data after it.
                writer.Write("DefaultDMXScene");

                if (!DefaultDMXScene.WriteData(ref writer))
                    return false;

                // End marker that stops the loop in ReadData.
                writer.Write("EndVenueDMXSettings");
                return (true);
            }
            catch (Exception e)
            {
                MessageBox.Show("Could Not Write Venue DMX Settings." + 
                    " Error: " + e.Message, "Venue DMX Settings Write Error");
            }
            return false;
        }//end WriteData
        /******************************************************************************************
         * FUNCTION: ReadData
         *
         * DESCRIPTION: Reads the venue dmx settings from the file
         *
         * PARAMETERS:  
         *		reader - the binary file reader
         *
         * RETURNS: bool - true (success), false (failed)
         *
         ******************************************************************************************/
        public bool ReadData(ref BinaryReader reader)
        {
            // Reads tag strings until "EndVenueDMXSettings". Each recognized tag is followed by
            // reading its value with the type WriteData used, so tags may come in any order, and a
            // tag that is absent leaves its field unchanged.
            try
            {
                string sString = reader.ReadString();
                // If the end marker is never found, ReadString reaches the end of the stream and
                // throws, and the catch turns that into false.
                while (sString != "EndVenueDMXSettings")
                {
                    if (sString == "sSettingsFilename")
                        sSettingsFilename = reader.ReadString();
                    if (sString == "sDMXVenueName")
                        sDMXVenueName = reader.ReadString();
                    if (sString == "sControllerName")
                        sControllerName = reader.ReadString();
                    if (sString == "sControllerSerialNum")
                        sControllerSerialNum = reader.ReadString();
                    if (sString == "bEnabled")
                        bEnabled = reader.ReadBoolean();
                    if (sString == "ControllerType")
                    {
                        int iValue = reader.ReadInt32();
                        ControllerType = (dorrivioDMX.DMX_TYPE)iValue;
                    }
                    if (sString == "iControllerIndex")
                        iControllerIndex = reader.ReadInt32();
                    if (sString == "iSignalSpeed")
                        iSignalSpeed = reader.ReadInt32();
                    if (sString == "bDMXon")
                        bDMXon = reader.ReadBoolean();
                    if (sString == "DMXBrightness")
                        DMXBrightness = reader.ReadDouble();
                    if (sString == "iNumDMXDevices")
                    {
                        // Each dorrivioDMXdevice.ReadData call consumes one device record, in saved
                        // order.
                        iNumDMXDevices = reader.ReadInt32();
                        if (iNumDMXDevices > 0)
                        {
                            DMXDevice = new dorrivioDMXdevice[iNumDMXDevices];
                            for (int i = 0; i < iNumDMXDevices; i++)
                            {
                                DMXDevice[i] = new dorrivioDMXdevice();
                                if (!DMXDevice[i].ReadData(ref reader))
                                    return false;
                            }
                        }
                    }
                    // The scene is read into the existing DefaultDMXScene object rather than into
                    // a new one.
                    if (sString == "DefaultDMXScene")
                        DefaultDMXScene.ReadData(ref reader);
                    // Reads the next tag, which after a value or a device block must be the next
                    // tag or the end marker.
                    sString = reader.ReadString();
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Could Not Read Venue DMX Settings." + 
                    " Error: " + e.Message, "Venue DMX Settings Read Error");
            }
            return false;
        }//end ReadData
    }//end dorrivioVenueDMXsettings
}
