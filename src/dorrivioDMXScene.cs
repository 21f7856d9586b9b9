/*
 * Models DMX scenes, which pair one preset of channel levels with a starting DMX address for each
 * device, plus a note-length type that converts a musical note value into seconds at a given
 * tempo. A scene is built from the venue's device list and reshaped by add, delete and sort calls
 * that keep its preset and start-channel arrays aligned by index. ShowScene writes the levels
 * through dorrivioDMX.SetDMXval and scales colour and shutter channels by the venue brightness.
 * Scenes save to their own files or embed in another stream, with each device's preset record
 * nested after its start channel.
 */
using System;

namespace BackingTrackWorkstation
{

    public class dorrivioDMXSceneInfo
    {
        public string Name { get; set; }
    }
    public class dorrivioDMXSceneInfoList
    {
        public string DeviceName { get; set; }
        public string DevicePreset { get; set; }
    }
    public class dorrivioDMXSceneLength
    {
        /// <summary>
        /// WriteData stores this as its Int32 value, so the member order is part of the file
        /// format: inserting or reordering members changes what saved scene lengths mean.
        /// </summary>
        public enum DMX_SCENE_LENGTH_BEAT
        {
            QUAD_WHOLE_NOTE,
            DOUBLE_WHOLE_NOTE,
            DOTTED_WHOLE_NOTE,
            WHOLE_NOTE,
            DOTTED_HALF_NOTE,
            HALF_NOTE,
            DOTTED_QUARTER_NOTE,
            QUARTER_NOTE,
            DOTTED_EIGHTH_NOTE,
            EIGHTH_NOTE,
            DOTTED_SIXTEENTH_NOTE,
            SIXTEENTH_NOTE,
            DOTTED_THIRTYSECOND_NOTE,
            THIRTYSECOND_NOTE,
            DOTTED_SIXTYFOURTH_NOTE,
            SIXTYFOURTH_NOTE
        }
        public DMX_SCENE_LENGTH_BEAT Beat;

        public dorrivioDMXSceneLength()
        {
            Beat = DMX_SCENE_LENGTH_BEAT.QUARTER_NOTE;
        }
        public dorrivioDMXSceneLength(DMX_SCENE_LENGTH_BEAT NoteLength)
        {
            this.Beat = NoteLength;
        }
        /// <summary>
        /// Starts from a whole note of four beats, 60 / Tempo * 4 seconds, and scales it by the
        /// note's fraction; a dotted value is 1.5 times the plain one. At Tempo 120 a whole note is
        /// 2 s, a quarter note 2 * 0.25 = 0.5 s and a dotted eighth 2 * 0.1875 = 0.375 s. A Tempo
        /// of 0 gives infinity, and a Beat value outside the named members matches no branch and
        /// returns the whole-note length.
        /// </summary>
        public double GetBeatSeconds(double Tempo)
        {
            double ret;
            ret = (60 / Tempo) * 4;
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.QUAD_WHOLE_NOTE) //Quad_WHole
            {
                ret = ret * 4;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.DOUBLE_WHOLE_NOTE) //DOUBLE_WHOLE_NOTE;
            {
                ret = ret * 2;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.DOTTED_WHOLE_NOTE) //DOTTED_WHOLE_NOTE;
            {
                ret = ret * 1.5;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.WHOLE_NOTE) //WHOLE_NOTE;
            {
                ret = ret * 1;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.DOTTED_HALF_NOTE) // DOTTED_HALF_NOTE;
            {
                ret = ret * .75;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.HALF_NOTE) // HALF_NOTE;
            {
                ret = ret * .5;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.DOTTED_QUARTER_NOTE) // DOTTED_QUARTER_NOTE;
            {
                ret = ret * .375;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.QUARTER_NOTE) // QUARTER_NOTE;
            {
                ret = ret * .25;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.DOTTED_EIGHTH_NOTE) // DOTTED_EIGHTH_NOTE;
            {
                ret = ret * .1875;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.EIGHTH_NOTE) // EIGHTH_NOTE;
            {
                ret = ret * .125;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.DOTTED_SIXTEENTH_NOTE) // DOTTED_SIXTEENTH_NOTE;
            {
                ret = ret * .09375;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.SIXTEENTH_NOTE) // SIXTEENTH_NOTE;
            {
                ret = ret * .0625;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.DOTTED_THIRTYSECOND_NOTE) // DOTTED_THIRTYSECOND_NOTE;
            {
                ret = ret * .046875;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.THIRTYSECOND_NOTE) // THIRTYSECOND_NOTE;
            {
                ret = ret * .03125;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.DOTTED_SIXTYFOURTH_NOTE) // DOTTED_SIXTYFOURTH_NOTE;
            {
                ret = ret * .0234375;
            }
            if (this.Beat == DMX_SCENE_LENGTH_BEAT.SIXTYFOURTH_NOTE) // SIXTYFOURTH_NOTE;
            {
                ret = ret * .015625;
            }
            return ret;

        }
        public bool WriteData(ref System.IO.BinaryWriter writer)
        {
            try
            {
                int iBeat;
                iBeat = (int)Beat;
                writer.Write("Beat");
                writer.Write(iBeat);
                writer.Write("EndDMXSceneLength");
                return true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could Not Write DMX Scene Length Data." + " Error: " + e.Message, "DMX Scene Length Write Error");
            }



            return false;
        }
        /// <summary>
        /// Reads tags until "EndDMXSceneLength"; the Int32 is cast to the enum without a range
        /// check.
        /// </summary>
        public bool ReadData(ref System.IO.BinaryReader reader)
        {
            try
            {
                string input = reader.ReadString();
                while (input != "EndDMXSceneLength")
                {
                    if (input == "Beat")
                    {
                        Beat = (DMX_SCENE_LENGTH_BEAT)reader.ReadInt32();
                    }

                    input = reader.ReadString();
                }

                return true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could Not Read DMX Scene Length Data." + " Error: " + e.Message, "DMX Scene Length Data Read Error");
            }
            return false;
        }
    }

    /// <summary>
    /// Preset[i] and StartChannel[i] describe device i. iNumDevices is the count every loop uses in
    /// place of the array lengths, and the arrays can be longer than it after DeleteDMXDevice
    /// removes the last device.
    /// </summary>
    public class dorrivioDMXScene
    {
        public String sName;
        public String sFilename;
        public int iNumDevices;
        public dorrivioDMXPreset[] Preset;
        public int[] StartChannel;


        /// <summary>
        /// Creates one all-zero preset for each venue device, sized to that device's channel count
        /// and placed at its start channel, so the scene's device indices match the venue's;
        /// ShowScene relies on that match.
        /// </summary>
        public dorrivioDMXScene(dorrivioVenueDMXSettings dorrivioVenueDMXSettings1)
        {
            this.sName = "";
            this.sFilename = "";
            this.iNumDevices = dorrivioVenueDMXSettings1.iNumDMXDevices;
            this.Preset = new dorrivioDMXPreset[this.iNumDevices];
            this.StartChannel = new int[this.iNumDevices];

            for (int i = 0; i < this.iNumDevices; i++)
            {
                this.Preset[i] = new dorrivioDMXPreset(dorrivioVenueDMXSettings1.DMXDevice[i].iNumChannels);
                this.StartChannel[i] = dorrivioVenueDMXSettings1.DMXDevice[i].iStartChannel;
            }
        }
        /// <summary>
        /// Deep copy: each preset is duplicated through the preset copy constructor, so editing the
        /// copy's levels leaves the source scene unchanged.
        /// </summary>
        public dorrivioDMXScene(dorrivioDMXScene dorrivioDMXScene1)
        {
            sName = dorrivioDMXScene1.sName;
            sFilename = dorrivioDMXScene1.sFilename;
            iNumDevices = dorrivioDMXScene1.iNumDevices;
            Preset = new dorrivioDMXPreset[iNumDevices];
            StartChannel = new int[iNumDevices];
            for (int i = 0; i < iNumDevices; i++)
            {
                Preset[i] = new dorrivioDMXPreset(dorrivioDMXScene1.Preset[i]);
                StartChannel[i] = dorrivioDMXScene1.StartChannel[i];
            }
        }
        /// <summary>
        /// The reader must sit at the start of a scene record; ReadData fills the arrays only when
        /// the record holds a positive device count.
        /// </summary>
        public dorrivioDMXScene(ref System.IO.BinaryReader reader)
        {
            sName = "";
            sFilename = "";
            ReadData(ref reader);

        }
        /// <summary>
        /// Appends a device with an all-zero preset sized to its channel count. With no devices,
        /// both arrays are replaced by one-element arrays, which also discards arrays left over
        /// from deleting the last device. Otherwise both arrays are rebuilt one element longer, and
        /// the existing preset objects are carried over rather than copied.
        /// </summary>
        public void AddDMXDevice(dorrivioDMXdevice dorrivioDMXDevice1)
        {
            if (this.iNumDevices < 1)
            {
                this.Preset = new dorrivioDMXPreset[1];
                this.StartChannel = new int[1];
                this.Preset[0] = new dorrivioDMXPreset(dorrivioDMXDevice1.iNumChannels);
                this.StartChannel[0] = dorrivioDMXDevice1.iStartChannel;
                this.iNumDevices = 1;
                return;
            }

            // The temporaries only hold the old arrays so their entries can be moved into the
            // larger ones.
            dorrivioDMXPreset[] dorrivioDMXPresetTemp = new dorrivioDMXPreset[0];
            dorrivioDMXPresetTemp = this.Preset;
            int[] iStartChannelTemp = new int[0];
            iStartChannelTemp = this.StartChannel;
            this.Preset = new dorrivioDMXPreset[this.iNumDevices + 1];
            this.StartChannel = new int[this.iNumDevices + 1];
            for (int i = 0; i < this.iNumDevices; i++)
            {
                this.Preset[i] = dorrivioDMXPresetTemp[i];
                this.StartChannel[i] = iStartChannelTemp[i];
            }
            this.Preset[this.iNumDevices] = new dorrivioDMXPreset(dorrivioDMXDevice1.iNumChannels);
            this.StartChannel[this.iNumDevices] = dorrivioDMXDevice1.iStartChannel;
            this.iNumDevices++;
        }

        /// <summary>
        /// Removes device iIndex from both arrays and shifts later devices down one; an index
        /// outside 0 to iNumDevices - 1 is ignored.
        /// </summary>
        public void DeleteDMXDevice(int iIndex)
        {
            if (iIndex >= this.iNumDevices)
            {
                return;
            }
            if (iIndex < 0)
            {
                return;
            }
            // Removing the only device just sets the count to zero; the arrays keep their old
            // entry, but loops bounded by iNumDevices no longer reach it.
            if (this.iNumDevices == 1)
            {
                this.iNumDevices = 0;
                return;
            }

            dorrivioDMXPreset[] dorrivioDMXPresetTemp = new dorrivioDMXPreset[0];
            dorrivioDMXPresetTemp = this.Preset;
            int[] iStartChannelTemp = new int[0];
            iStartChannelTemp = this.StartChannel;
            this.Preset = new dorrivioDMXPreset[this.iNumDevices - 1];
            this.StartChannel = new int[this.iNumDevices - 1];

            for (int i = 0; i < iIndex; i++)
            {
                this.Preset[i] = dorrivioDMXPresetTemp[i];
                this.StartChannel[i] = iStartChannelTemp[i];
            }
            // Skips iIndex: deleting index 1 of three devices copies old entries 0 and 2 into new
            // positions 0 and 1.
            for (int i = iIndex + 1; i < this.iNumDevices; i++)
            {
                this.Preset[i - 1] = dorrivioDMXPresetTemp[i];
                this.StartChannel[i - 1] = iStartChannelTemp[i];
            }
            this.iNumDevices--;

        }
        /// <summary>
        /// Orders devices by ascending start channel with a pairwise exchange sort, swapping each
        /// preset together with its start channel so the pairs stay matched. Start channels 10, 1,
        /// 5 become 1, 10, 5 after the first pass and 1, 5, 10 after the second.
        /// </summary>
        public void SortDMXDeviceByChannel()
        {
            int i;
            int j;
            dorrivioDMXPreset dorrivioDMXPresetTemp;
            int iTemp;
            if (this.iNumDevices < 2)
            {
                return;
            }

            for (i = 0; i < this.iNumDevices - 1; i++)
            {
                for (j = (i + 1); j < this.iNumDevices; j++)
                {
                    if (this.StartChannel[i] > this.StartChannel[j])
                    {
                        dorrivioDMXPresetTemp = this.Preset[i];
                        this.Preset[i] = this.Preset[j];
                        this.Preset[j] = dorrivioDMXPresetTemp;
                        iTemp = this.StartChannel[i];
                        this.StartChannel[i] = this.StartChannel[j];
                        this.StartChannel[j] = iTemp;
                    }
                }
            }
        }
        /// <summary>
        /// Sends each device's preset levels to dorrivioDMX at the scene's start channel plus the
        /// channel offset. Devices beyond the venue's device count are skipped, as are channels
        /// beyond either the preset's or the venue device's channel count, so a scene that no
        /// longer matches the venue still outputs the part that overlaps.
        /// </summary>
        public void ShowScene(dorrivioDMX dorrivioDMX1, dorrivioVenueDMXSettings DMXVenue)
        {
            for (int i = 0; i < iNumDevices; i++)
            {
                if (i < DMXVenue.iNumDMXDevices)
                {
                    if (DMXVenue.DMXDevice != null)
                    {
                        for (UInt32 j = 0; j < Preset[i].iNumChannels; j++)
                        {
                            if (DMXVenue.DMXDevice[i] != null)
                            {
                                if (j < DMXVenue.DMXDevice[i].iNumChannels)
                                {
                                    double dVal;
                                    dVal = (double)Preset[i].DMXValue[j];
                                    // When the venue device has its RGB or shutter flag set, the
                                    // matching channels, compared as zero-based offsets within the
                                    // device, are scaled by the venue brightness. With a
                                    // brightness of 0.5, a stored 201 becomes 100.5 and is sent as
                                    // 100 because the byte cast drops the fraction. All other
                                    // channels go out unchanged.
                                    if (DMXVenue.DMXDevice[i].bRGB == true)
                                    {
                                        if (j == DMXVenue.DMXDevice[i].iRChannel)
                                        {
                                            dVal = (double)Preset[i].DMXValue[j] * (double)DMXVenue.DMXBrightness;
                                        }
                                        if (j == DMXVenue.DMXDevice[i].iGChannel)
                                        {
                                            dVal = (double)Preset[i].DMXValue[j] * (double)DMXVenue.DMXBrightness;
                                        }
                                        if (j == DMXVenue.DMXDevice[i].iBChannel)
                                        {
                                            dVal = (double)Preset[i].DMXValue[j] * (double)DMXVenue.DMXBrightness;
                                        }
                                    }
                                    if (DMXVenue.DMXDevice[i].bShutter == true)
                                    {
                                        if (j == DMXVenue.DMXDevice[i].iShutterChannel)
                                        {
                                            dVal = (double)Preset[i].DMXValue[j] * (double)DMXVenue.DMXBrightness;
                                        }
                                    }
                                    dorrivioDMX1.SetDMXval((UInt32)StartChannel[i] + j, (byte)dVal);
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Uses the same file layout as a preset file but with a "DMXScene" header; sFilename is
        /// set before writing so the record stores the saved path.
        /// </summary>
        public bool Save(String Filename)
        {
            System.IO.BinaryWriter writer = null;
            try
            {
                writer = new System.IO.BinaryWriter(System.IO.File.Open(Filename, System.IO.FileMode.Create));
                writer.Write("DMXScene");
                this.sFilename = Filename;
                if (this.WriteData(ref writer) == false)
                {
                    return false;
                }
                writer.Write("eof");
                writer.Close();
                return true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could Not Write DMX Scene File." + " Filename: " + this.sFilename + " Error: " + e.Message, "Write DMX Scene File Error");
            }
            finally
            {
                // Closed on every path, so a failed save leaves no file open
                writer?.Close();
            }
            return false;
        }
        public bool Load(String Filename)
        {

            System.IO.BinaryReader reader = null;
            try
            {
                reader = new System.IO.BinaryReader(System.IO.File.Open(Filename, System.IO.FileMode.Open));
                // A file without the scene header is rejected before any field changes.
                if (reader.ReadString() != "DMXScene")
                {
                    reader.Close();
                    System.Windows.MessageBox.Show("Could Not Read DMX Scene File." + " Filename: " + this.sFilename, "Read DMX Scene File Error");
                    return false;
                }
                if (ReadData(ref reader) == false)
                {
                    return false;
                }
                reader.Close();
                return true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could Not Read DMX Scene File." + " Filename: " + this.sFilename + " Error: " + e.Message, "Read DMX Scene File Error");
            }
            finally
            {
                // Closed on every path, so a failed load leaves no file open
                reader?.Close();
            }
            return false;
        }
        /// <summary>
        /// After the count, each device writes its Int32 start channel followed directly by its
        /// full preset record, so ReadData must take them in that order.
        /// </summary>
        public bool WriteData(ref System.IO.BinaryWriter writer)
        {
            try
            {
                writer.Write("sName");
                writer.Write(sName);
                writer.Write("sFileName");
                writer.Write(sFilename);
                writer.Write("iNumDevices");
                writer.Write(iNumDevices);
                for (int i = 0; i < iNumDevices; i++)
                {
                    writer.Write(StartChannel[i]);
                    // A failed preset write fails the scene write.
                    if (Preset[i].WriteData(ref writer) == false)
                    {
                        return false;
                    }
                }
                writer.Write("EndDMXScene");
                return true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could Not Write DMX Scene Data." + " Error: " + e.Message, "DMX Scene Write Error");
            }



            return false;
        }
        /// <summary>
        /// Reads tags until "EndDMXScene" and accepts either spelling of the file-name tag;
        /// reaching the end of the stream first throws, which is reported and returned as false.
        /// </summary>
        public bool ReadData(ref System.IO.BinaryReader reader)
        {
            try
            {
                string input = reader.ReadString();
                while (input != "EndDMXScene")
                {
                    if (input == "sName")
                    {
                        sName = reader.ReadString();
                    }
                    if (input == "sFilename" || input == "sFileName")
                    {
                        sFilename = reader.ReadString();
                    }
                    if (input == "iNumDevices")
                    {
                        iNumDevices = reader.ReadInt32();
                        // A count of zero or less reads no devices and leaves the arrays as they
                        // were.
                        if (iNumDevices > 0)
                        {
                            this.StartChannel = new int[iNumDevices];
                            Preset = new dorrivioDMXPreset[iNumDevices];
                            for (int i = 0; i < iNumDevices; i++)
                            {
                                StartChannel[i] = reader.ReadInt32();
                                // The preset constructor reads up to that preset's EndDMXPreset
                                // tag, which leaves the stream at the next device's start channel.
                                Preset[i] = new dorrivioDMXPreset(ref reader);
                            }


                        }

                    }
                    input = reader.ReadString();
                }

                return true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could Not Read DMX Preset Settings." + " Error: " + e.Message, "DMX Preset Settings Read Error");
            }
            return false;
        }


    }

}
