/*
 * Holds one DMX preset: a named array of channel levels, sized when it is built, that can be moved
 * between memory and binary streams. Save and Load wrap the tagged record in a file of its own,
 * with a "DMXPreset" header and an "eof" trailer. WriteData and ReadData handle only the record,
 * so an enclosing structure can embed presets in its own stream. Failures show a message box and
 * return false instead of throwing.
 */
using System;

namespace BackingTrackWorkstation
{
    public class dorrivioDMXPreset
    {
        public String sFilename;
        public String sName;
        public int iNumChannels;
        /// <summary>
        /// One level from 0 to 255 per channel, indexed 0 to iNumChannels - 1; loops here are
        /// bounded by iNumChannels rather than the array length, so the two must change together.
        /// </summary>
        public byte[] DMXValue;

        public dorrivioDMXPreset(int NumChannels)
        {
            iNumChannels = NumChannels;
            DMXValue = new byte[iNumChannels];
            this.SetAllChannels(0);
            this.sFilename = "";
            this.sName = "";
        }
        /// <summary>
        /// Copies the levels element by element into a new array, so changing the copy leaves the
        /// source preset untouched.
        /// </summary>
        public dorrivioDMXPreset(dorrivioDMXPreset dorrivioDMXPreset1)
        {
            this.sFilename = dorrivioDMXPreset1.sFilename;
            this.sName = dorrivioDMXPreset1.sName;
            this.iNumChannels = dorrivioDMXPreset1.iNumChannels;
            this.DMXValue = new byte[this.iNumChannels];
            for (int i = 0; i < this.iNumChannels; i++)
            {
                this.DMXValue[i] = dorrivioDMXPreset1.DMXValue[i];
            }

        }
        /// <summary>
        /// The reader must sit at the start of a preset record, where WriteData began writing;
        /// construction consumes the stream up to and including the EndDMXPreset tag.
        /// </summary>
        public dorrivioDMXPreset(ref System.IO.BinaryReader reader)
        {
            iNumChannels = 0;
            sFilename = "";
            sName = "";
            ReadData(ref reader);
        }

        public void SetAllChannels(byte val)
        {
            for (int i = 0; i < this.iNumChannels; i++)
            {
                this.DMXValue[i] = val;
            }
        }

        /// <summary>
        /// Writes the "DMXPreset" header, the record from WriteData and an "eof" marker;
        /// FileMode.Create overwrites an existing file. sFilename is set before writing so the
        /// stored record names the path it was saved to.
        /// </summary>
        public bool Save(String Filename)
        {
            System.IO.BinaryWriter writer = null;
            try
            {
                writer = new System.IO.BinaryWriter(System.IO.File.Open(Filename, System.IO.FileMode.Create));
                writer.Write("DMXPreset");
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
                System.Windows.MessageBox.Show("Could Not Write DMX Preset File." + " Filename: " + this.sFilename + " Error: " + e.Message, "Write DMX Preset File Error");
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
                // The header string marks a preset file; anything else is rejected before any
                // field is changed.
                if (reader.ReadString() != "DMXPreset")
                {
                    reader.Close();
                    System.Windows.MessageBox.Show("Could Not Read DMX Preset File." + " Filename: " + this.sFilename, "Read DMX Preset File Error");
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
                System.Windows.MessageBox.Show("Could Not Read DMX Preset File." + " Filename: " + this.sFilename + " Error: " + e.Message, "Read DMX Preset File Error");
            }
            finally
            {
                // Closed on every path, so a failed load leaves no file open
                reader?.Close();
            }
            return false;
        }

        /// <summary>
        /// Record layout: a length-prefixed tag string followed by its value for "sName",
        /// "sFileName" and "iNumChannels" (Int32), then one untagged byte per channel, then
        /// "EndDMXPreset". ReadData expects the level bytes to follow the count directly.
        /// </summary>
        public bool WriteData(ref System.IO.BinaryWriter writer)
        {
            try
            {
                writer.Write("sName");
                writer.Write(sName);
                writer.Write("sFileName");
                writer.Write(sFilename);
                writer.Write("iNumChannels");
                writer.Write(iNumChannels);

                for (int i = 0; i < iNumChannels; i++)
                {
                    writer.Write(DMXValue[i]);
                }
                writer.Write("EndDMXPreset");
                return true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could Not Write DMX Preset Settings." + " Error: " + e.Message, "DMX Preset Settings Write Error");
            }



            return false;
        }
        /// <summary>
        /// Reads tag strings until "EndDMXPreset", reading each known tag's value right after it,
        /// and accepts either spelling of the file-name tag. Running out of stream before the end
        /// tag throws, which is caught and returned as false.
        /// </summary>
        public bool ReadData(ref System.IO.BinaryReader reader)
        {
            try
            {
                string input = reader.ReadString();
                while (input != "EndDMXPreset")
                {
                    if (input == "sName")
                    {
                        sName = reader.ReadString();
                    }
                    if (input == "sFilename" || input == "sFileName")
                    {
                        sFilename = reader.ReadString();
                    }
                    if (input == "iNumChannels")
                    {
                        iNumChannels = reader.ReadInt32();
                        // A count of zero or less reads no level bytes and leaves DMXValue as it
                        // was.
                        if (iNumChannels > 0)
                        {
                            DMXValue = new byte[iNumChannels];
                            for (int i = 0; i < this.iNumChannels; i++)
                            {
                                DMXValue[i] = reader.ReadByte();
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
