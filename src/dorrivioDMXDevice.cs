/*
 * Describes one DMX fixture: its name, type and first DMX channel, its channel count with a name
 * and comment per channel, and which channels carry red, green, blue and shutter, with the
 * shutter's range. SetNumChannels and AddChannel resize the channel arrays, which can stay longer
 * than iNumChannels after a shrink. SaveSettings and LoadSettings wrap WriteData and ReadData in a
 * file that starts with a "DMXDeviceSettings" header. The record itself is a series of tag
 * strings, each followed by its value and ending at "EndDMXDevice", so ReadData takes fields in
 * any order. The two classes before it hold only properties.
 */
using System;
using System.Windows;

namespace BackingTrackWorkstation
{
    public class dorrivioDMXDeviceChannelInfo
    {
        public string Channel { get; set; }
        public string Name { get; set; }
        public int Value { get; set; }
        public string Comments { get; set; }
    }

    public class dorrivioDMXDeviceInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Preset { get; set; }
    }
    public class dorrivioDMXdevice
    {
      public  string sName;
      public  string sType;
      public  int iNumChannels;
      public  int iStartChannel;
      public  string[] sChannelName;
      public  string[] sChannelComments;
      public  bool bRGB;
      public  bool bShutter;
      public  int iRChannel;
      public  int iGChannel;
      public  int iBChannel;
      public  int iShutterChannel;
      public  int iShutterMin;
      public  int iShutterMax;
      public  string sSettingsFilename;

      /// <summary>
      /// The channel arrays get exactly one slot, matching the starting count of one.
      /// </summary>
      public dorrivioDMXdevice()
      {
          sName = "*New DMX Device*";
          sType = "";
          iNumChannels = 1;
          iStartChannel = 1;
          bRGB = false;
          bShutter = false;
          iRChannel=0;
          iGChannel=1;
          iBChannel=2;
          iShutterChannel = 3;
          iShutterMin = 0;
          iShutterMax = 255;
          sSettingsFilename = "";
          sChannelName = new string[iNumChannels];
          sChannelComments = new string[iNumChannels];
          sChannelName[0] = "Ch:1";
          sChannelComments[0] = "";
     }

      /// <summary>
      /// Builds fresh arrays sized by the source's count and copies the entries, so resizing one
      /// device's channels never changes the other's. The source arrays must hold at least
      /// iNumChannels entries, and entries past the count after a shrink are not copied.
      /// </summary>
      public dorrivioDMXdevice(dorrivioDMXdevice dorrivioDMXDevice1)
      {
          sName = dorrivioDMXDevice1.sName;
          sType = dorrivioDMXDevice1.sType;
          iNumChannels = dorrivioDMXDevice1.iNumChannels;
          iStartChannel = dorrivioDMXDevice1.iStartChannel;
          bRGB = dorrivioDMXDevice1.bRGB;
          bShutter = dorrivioDMXDevice1.bShutter;
          iRChannel = dorrivioDMXDevice1.iRChannel;
          iGChannel = dorrivioDMXDevice1.iGChannel;
          iBChannel = dorrivioDMXDevice1.iBChannel;
          iShutterChannel = dorrivioDMXDevice1.iShutterChannel;
          iShutterMin = dorrivioDMXDevice1.iShutterMin;
          iShutterMax = dorrivioDMXDevice1.iShutterMax;
          sSettingsFilename = dorrivioDMXDevice1.sSettingsFilename;
          sChannelName = new string[iNumChannels];
          for (int i = 0; i < iNumChannels; i++)
          {
              sChannelName[i] = dorrivioDMXDevice1.sChannelName[i];
          }
          sChannelComments = new string[iNumChannels];
          for (int i = 0; i < iNumChannels; i++)
          {
              sChannelComments[i] = dorrivioDMXDevice1.sChannelComments[i];
          }
      }

      public void SetNumChannels(int iNum)
      {
          // The cases run in order. The same count does nothing, and zero only sets the count. An
          // empty device gets new default arrays, and a smaller count only lowers iNumChannels and
          // keeps the arrays. A larger count copies the kept entries and fills the rest with
          // "Ch:n" names and empty comments.
          if (iNum == iNumChannels)
          {
              return;

          }

          // The arrays are kept, but with a count of zero the next growth goes through the
          // empty-device branch and renames every channel.
          if (iNum == 0)
          {
              iNumChannels = 0;
              return;
          }
          string[] tempName, tempComments;
          if (iNumChannels < 1)
          {
              sChannelName = new string[iNum];
              for (int i = 0; i < iNum; i++)
              {
                  sChannelName[i] = "Ch:" + (i + 1).ToString();
              }
              sChannelComments = new string[iNum];
              for (int i = 0; i < iNum; i++)
              {
                  sChannelComments[i] = "";
              }
              iNumChannels = iNum;
              return;
          }
          // Entries past the new count stay in the arrays but are no longer saved or copied. For
          // example, going from 4 to 2 to 3 channels gives index 2 the fresh name "Ch:3" instead
          // of its old name, because growing copies only the first iNumChannels entries.
          if (iNum < iNumChannels)
          {
              iNumChannels = iNum;
              return;
          }
          // The old arrays are kept in temporaries so their first iNumChannels entries can be
          // copied into the larger ones.
          tempName = sChannelName;
          tempComments = sChannelComments;
          sChannelName = new string[iNum];
          sChannelComments = new string[iNum];
          for (int i = 0; i < iNumChannels; i++)
          {
              sChannelName[i] = tempName[i];
              sChannelComments[i] = tempComments[i];
          }
          for (int i = iNumChannels; i < iNum; i++)
          {
              sChannelName[i] = "Ch:" + (i + 1).ToString();
              sChannelComments[i] = "";
          }

          iNumChannels = iNum;
      }

      public void AddChannel(string sNewChannelName)
      {
          if (iNumChannels < 1)
          {
              sChannelName = new string[1];
              sChannelName[0] = sNewChannelName;
              iNumChannels = 1;
              return;
          }
          string[] tempName, tempComments;
          tempName = sChannelName;
          tempComments = sChannelComments;
          sChannelName = new string[iNumChannels + 1];
          sChannelComments = new string[iNumChannels + 1];
          for (int i = 0; i < iNumChannels; i++)
          {
              sChannelName[i] = tempName[i];
              sChannelComments[i] = tempComments[i];
          }
          // A null name becomes the new 1-based channel number as plain text, so with three
          // channels the fourth is named "4", not "Ch:4".
          sChannelName[iNumChannels] = sNewChannelName ?? (iNumChannels + 1).ToString();
          sChannelComments[iNumChannels] = "";

          iNumChannels++; 
       }

      public bool SaveSettings(string sFilename)
      {
          System.IO.BinaryWriter writer = null;
          try
          {


              // FileMode.Create makes a new file or truncates an existing one, so an earlier,
              // longer save leaves no trailing data.
              writer = new System.IO.BinaryWriter(System.IO.File.Open(sFilename, System.IO.FileMode.Create));
              writer.Write("DMXDeviceSettings");
              // The filename is set before WriteData, so the saved record already holds the path
              // it was written to.
              sSettingsFilename = sFilename;
              if (!WriteData(ref writer))
              {
                  return false;
              }
 
              // The "eof" marker follows the device record. LoadSettings stops at "EndDMXDevice"
              // and never reads it.
              writer.Write("eof");
              writer.Close();
              return true;
          }
          catch (Exception ex)
          {
              MessageBox.Show("Could Not Write DMX Device Settings File." + " Filename: " + sFilename + " Error: " + ex.Message, "Write DMX Device Settings File Error");
          }
          finally
          {
              // Closed on every path, so a failed save leaves no file open
              writer?.Close();
          }
          return false;
      }//end SaveSettings

      public bool LoadSettings(string sFilename)
      {
          System.IO.BinaryReader reader = null;
          try
          {


              reader = new System.IO.BinaryReader(System.IO.File.Open(sFilename, System.IO.FileMode.Open));
              string s = reader.ReadString();
              // The header must match exactly, otherwise the file is rejected before any field is
              // changed.
              if (s != "DMXDeviceSettings")
              {
                  reader.Close();
                  MessageBox.Show("Could Not Read DMX Device Settings File." + " Filename: " + sFilename, "Read DMX Device Settings File Error");
                  return false;
              }
              // Fields absent from the file keep their current values, since ReadData assigns only
              // the tags it meets.
              if (!ReadData(ref reader))
              {
                  return false;
              }

              reader.Close();
              return true;
          }
          catch (Exception ex)
          {
              MessageBox.Show("Could Not Read DMX Device Settings File." + " Filename: " + sFilename + " Error: " + ex.Message, "Read DMX Device Settings File Error");
          }
          finally
          {
              // Closed on every path, so a failed load leaves no file open
              reader?.Close();
          }
          return false;
      }//end LoadSettings

      public bool WriteData(ref System.IO.BinaryWriter writer)
      {
          try
          {
 
              // Each field is written as a tag and then its value. BinaryWriter prefixes every
              // string with its length, so ReadData reads them back with the same types. The
              // settings tag is written as "sSettingsFileName", one of the two spellings ReadData
              // accepts.
              writer.Write("sName");
              writer.Write(sName);
              writer.Write("sSettingsFileName");
              writer.Write(sSettingsFilename);
              writer.Write("sType");
              writer.Write(sType);
              writer.Write("bRGB");
              writer.Write(bRGB);
              writer.Write("bShutter");
              writer.Write(bShutter);
              writer.Write("iStartChannel");
              writer.Write(iStartChannel);
              writer.Write("iRChannel");
              writer.Write(iRChannel);
              writer.Write("iGChannel");
              writer.Write(iGChannel);
              writer.Write("iBChannel");
              writer.Write(iBChannel);
              writer.Write("iShutterChannel");
              writer.Write(iShutterChannel);
              writer.Write("iShutterMin");
              writer.Write(iShutterMin);
              writer.Write("iShutterMax");
              writer.Write(iShutterMax);
              writer.Write("iNumChannels");
              writer.Write(iNumChannels);
              // Channel names and comments follow the count as untagged pairs, name first, and
              // only the first iNumChannels entries are written.
              for (int i = 0; i < iNumChannels; i++)
              {
                  writer.Write(sChannelName[i]);
                  writer.Write(sChannelComments[i]);
              }
              writer.Write("EndDMXDevice");
              return true;
          }
          catch (Exception ex)
          {
              MessageBox.Show("Could Not Write DMX Device Settings." + " Error: " + ex.Message, "DMX Device Settings Write Error");
          }
          return false;
      }//writeData
      public bool ReadData(ref System.IO.BinaryReader reader)
      {
          try
          {


              string s = reader.ReadString();
              // Reads a tag, takes the value that belongs to it, then reads the next tag, until
              // "EndDMXDevice". Reaching the end of the stream first throws, which is caught below
              // and returns false.
              while (s != "EndDMXDevice")
              {

                  if (s == "sName")
                  {
                      sName = reader.ReadString();
                  }

                  // Both spellings are accepted, and WriteData writes the capital-N form.
                  if (s == "sSettingsFilename" || s == "sSettingsFileName")
                  {
                      sSettingsFilename = reader.ReadString();
                  }
 
                  if (s == "sType")
                  {
                      sType = reader.ReadString();
                  }

                  if (s == "bRGB")
                  {
                      bRGB = reader.ReadBoolean();
                  }

                  if (s == "bShutter")
                  {
                      bShutter = reader.ReadBoolean();
                  }

                  if (s == "iStartChannel")
                  {
                      iStartChannel = reader.ReadInt32();
                  }

                  if (s == "iRChannel")
                  {
                      iRChannel = reader.ReadInt32();
                  }

                  if (s == "iGChannel")
                  {
                      iGChannel = reader.ReadInt32();
                  }

                  if (s == "iBChannel")
                  {
                      iBChannel = reader.ReadInt32();
                  }

                  if (s == "iShutterChannel")
                  {
                      iShutterChannel = reader.ReadInt32();
                  }

                  if (s == "iShutterMin")
                  {
                      iShutterMin = reader.ReadInt32();
                  }
                 
                  if (s == "iShutterMax")
                  {
                      iShutterMax = reader.ReadInt32();
                  }

                  if (s == "iNumChannels")
                  {
                      iNumChannels = reader.ReadInt32();
                      // A count of zero or less reads no pairs and keeps the old arrays. A
                      // positive count reads exactly that many name and comment pairs straight
                      // after it, matching the untagged pairs WriteData writes.
                      if (iNumChannels > 0)
                      {
                          sChannelName = new string[iNumChannels];
                          sChannelComments = new string[iNumChannels];
                          for (int i = 0; i < iNumChannels; i++)
                          {
                              sChannelName[i] = reader.ReadString();
                              sChannelComments[i] = reader.ReadString();
                          }
                      }
                  }
                  s = reader.ReadString();
              }
              return true;
          }
          catch (Exception ex)
          {
              MessageBox.Show("Could Not Read DMX Device Settings." + " Error: " + ex.Message, "DMX Device Settings Read Error");
          }
          return false;
      }//readData
    }//class dorrivioDMXdevice
}//namespace
