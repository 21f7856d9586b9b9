/*
 * Holds one song's settings (song, audio and text file names and titles, tempo, length, text
 * background colour, and keyframe lists for text and DMX) and saves and loads them as a binary
 * file. Save writes a "SongData" header, has WriteData emit each value after a string tag, and
 * ends with "eof". Load checks that header and passes the reader to ReadDataV1, which reads tags
 * until "EndSongData". The two keyframe lists read and write their own sections inside that
 * stream, and any error is shown in a message box and returned as false.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace BackingTrackWorkstation
{
    public class dorrivioBTWSong
    {
        public string SongName = "";         // Name of song
        public string SongDataFilename = ""; // Name of file that song data is in
        public string AudioFilename = "";    // Name of audio file
        public string AudioFileTitle = "";   // Title of song

        public string TextFilename = "";     // Name of text file
        public string TextFileTitle = "";    // Title of text
        public int TextLineCount;
        public dorrivioTextKeyFrameList TextKeyFrameList;

        public dorrivioDMXKeyFrameList DMXKeyFrameList;

        /// <summary>
        /// New songs start at 120; SetTempo keeps values between 8 and 1000, while ReadDataV1
        /// stores the file's value as it is.
        /// </summary>
        private double tempo = 120d;                         // Current tempo for song
        private TimeSpan songLength = TimeSpan.Zero;         // Audio length of song
        /// <summary>
        /// The colour is kept as three bytes with no alpha, which is the form WriteData and
        /// ReadDataV1 use; all three start at zero, which is black.
        /// </summary>
        private byte TextBackgroundColorR;
        private byte TextBackgroundColorG;
        private byte TextBackgroundColorB;

        // Returns Tempo
        public double Tempo { get { return tempo; } }

        // Returns Song Length
        public TimeSpan SongLength { get { return songLength; } }
        /// <summary>
        /// The getter always returns an opaque colour (alpha 255) and the setter drops alpha, so
        /// setting a half-transparent red (128,255,0,0) reads back as (255,255,0,0).
        /// </summary>
        public Color TextBackgroundColor
        {
            get
            {
                return Color.FromRgb(TextBackgroundColorR, TextBackgroundColorG, TextBackgroundColorB);
            }
            set
            {
                TextBackgroundColorR = value.R;
                TextBackgroundColorG = value.G;
                TextBackgroundColorB = value.B;
            }
        }

        //=========================================================================================
        //
        // dorrivioBTWSong:: dorrivioBTWSong Constructor - Default
        //
        public dorrivioBTWSong()
        {
            // Base Properties
            songLength = TimeSpan.Zero;

            // Text
            TextKeyFrameList = new dorrivioTextKeyFrameList();

            //DMXCommand
            DMXKeyFrameList = new dorrivioDMXKeyFrameList();
        }

        //=========================================================================================
        //
        // dorrivioBTWSong:: dorrivioBTWSong Constructor - Copy
        //
        public dorrivioBTWSong(dorrivioBTWSong dorrivioBTWSong1)
        {
            // Copies every value field; strings can be shared because they are immutable, and the
            // private colour bytes of the source are reachable because it is the same class.
            SongName = dorrivioBTWSong1.SongName;
            SongDataFilename = dorrivioBTWSong1.SongDataFilename;
            AudioFilename = dorrivioBTWSong1.AudioFilename;
            AudioFileTitle = dorrivioBTWSong1.AudioFileTitle;
            TextFilename = dorrivioBTWSong1.TextFilename;
            TextFileTitle = dorrivioBTWSong1.TextFileTitle;
            tempo = dorrivioBTWSong1.Tempo;
            songLength = dorrivioBTWSong1.SongLength;
            TextBackgroundColorR = dorrivioBTWSong1.TextBackgroundColorR;
            TextBackgroundColorG = dorrivioBTWSong1.TextBackgroundColorG;
            TextBackgroundColorB = dorrivioBTWSong1.TextBackgroundColorB;

            // The copy gets its own list objects from the list types' copy constructors instead of
            // references to the source's lists.
            TextKeyFrameList = new dorrivioTextKeyFrameList(dorrivioBTWSong1.TextKeyFrameList);
            TextLineCount = dorrivioBTWSong1.TextLineCount;

            DMXKeyFrameList = new dorrivioDMXKeyFrameList(dorrivioBTWSong1.DMXKeyFrameList);
        }

        //============================================================================
        //
        // dorrivioBTWSong::SetTempo() - Sets song tempo

        public void SetTempo(double NewTempo)
        {
            // Clamps to 8..1000: 5 becomes 8, 1500 becomes 1000 and 140 stays 140; Tempo reads the
            // field just set, so each step sees the previous result.
            tempo = NewTempo;
            tempo = (tempo < 8d) ? 8d : Tempo;
            tempo = (tempo > 1000d) ? 1000d : Tempo;
        }

        //============================================================================
        //
        // dorrivioBTWSong::SetSongLength() - Sets song length

        public void SetSongLength(TimeSpan length)
        {
            songLength = length;
        }


        //============================================================================
        //
        // dorrivioBTWSong::Save() - Save song data
        //
        public bool Save(string sFilename)
        {
            BinaryWriter writer = null;
            try
            {
                // FileMode.Create replaces any existing file of that name.
                writer = new BinaryWriter(File.Open(sFilename, FileMode.Create));

                // Header string that Load checks before reading anything else; BinaryWriter writes
                // strings with a length prefix.
                writer.Write("SongData");
                SongDataFilename = sFilename;

                if (WriteData(ref writer) == false) return false;

                // Trailing marker after WriteData's "EndSongData"; Load stops at "EndSongData" and
                // does not read it.
                writer.Write("eof");
                writer.Close();
                return true;
            }
            catch (Exception error)
            {
                MessageBox.Show(
                    "Could Not Write Song Data File." +
                    " Filename: " + sFilename +
                    " Error: " + error.Message, "Write Song Data File Error");
            }
            finally
            {
                // Closed on every path, so a failed save leaves no file open
                writer?.Close();
            }
            // Reached after an exception, once the message box has been shown and finally has
            // closed the writer.
            return false;
        }

        //============================================================================
        //
        // dorrivioBTWSong::Load() - Load song data
        //
        public bool Load(string sFilename)
        {
            BinaryReader reader = null;
            try
            {
                // FileMode.Open throws if the file is missing, and the catch below turns that into
                // a message and false.
                reader = new BinaryReader(File.Open(sFilename, FileMode.Open));

                string test = reader.ReadString();
                if (test == "SongData")
                {
                    if (ReadDataV1(ref reader) == false)
                    {
                        reader.Close();
                        return false;
                    }
                    reader.Close();
                    // The stored filename changes only after a complete, successful read.
                    SongDataFilename = sFilename;
                    return true;
                }

                // The file opened but did not start with the "SongData" header.
                reader.Close();
                MessageBox.Show(
                    "Could Not Read Song Data File." +
                    " Filename: " + sFilename, "Song Data File Error");

            }
            catch (Exception error)
            {
                MessageBox.Show(
                    "Could Not Read Song Data File." +
                    " Filename: " + sFilename +
                    " Error: " + error.Message, "Song Data File Error");
            }
            finally
            {
                // Closed on every path, so a failed load leaves no file open
                reader?.Close();
            }
            return false;
        }

        //============================================================================
        //
        // dorrivioBTWSong::WriteData() - Write song data
        //
        public bool WriteData(ref BinaryWriter writer)
        {
            try
            {
                // Each value follows its own tag string, and ReadDataV1 matches tags in any order,
                // so the order here is not fixed by the reader.
                writer.Write("SongName");
                writer.Write(SongName);

                writer.Write("AudioFilename");
                writer.Write(AudioFilename);

                writer.Write("AudioFileTitle");
                writer.Write(AudioFileTitle);

                writer.Write("TextFilename");
                writer.Write(TextFilename);

                writer.Write("TextFileTitle");
                writer.Write(TextFileTitle);

                writer.Write("Tempo");
                writer.Write(tempo);

                writer.Write("SongLength");
                // Length is stored as a double of seconds, not as ticks.
                writer.Write(songLength.TotalSeconds);

                // One tag is followed by three raw bytes, and the reader must take exactly three
                // bytes after it.
                writer.Write("TextBackgroundColor");
                writer.Write(TextBackgroundColorR);
                writer.Write(TextBackgroundColorG);
                writer.Write(TextBackgroundColorB);

                // The list writes its own section right after this tag; ReadDataV1 hands the
                // reader to the list's ReadData at the same point, so both list methods must use
                // the same bytes.
                writer.Write("TextKeyFrameList");
                if (TextKeyFrameList.WriteData(ref writer) == false) return false;
                writer.Write("TextLineCount");
                writer.Write(TextLineCount);

                // The "StartDMXKeyFrameList" tag is what ReadDataV1 looks for before handing the
                // reader to the DMX list.
                writer.Write("StartDMXKeyFrameList");
                if (DMXKeyFrameList.WriteData(ref writer) == false) return false;

                // Terminator that ends the ReadDataV1 loop.
                writer.Write("EndSongData");
                return true;
            }
            catch (Exception error)
            {
                MessageBox.Show("Could Not Write Song Data." +
                    " Error: " + error.Message, "Song data Write Error");
            }
            return false;
        }

        //============================================================================
        //
        // dorrivioBTWSong::ReadDataV1() - Read song data
        //
        public bool ReadDataV1(ref BinaryReader reader)
        {
            try
            {
                // Initialize any new lists here, in case ones that don't exist yet
                DMXKeyFrameList = new dorrivioDMXKeyFrameList();

                string test = "";

                // Reads one tag per pass and checks it against each known name; a tag that matches
                // none reads no value, so the next string is taken as a tag.
                while (test != "EndSongData")
                {
                    test = reader.ReadString();

                    if (test == "SongName")
                        SongName = reader.ReadString();

                    if (test == "AudioFilename")
                        AudioFilename = reader.ReadString();
                    if (test == "AudioFileTitle")
                        AudioFileTitle = reader.ReadString();

                    if (test == "TextFilename")
                        TextFilename = reader.ReadString();
                    if (test == "TextFileTitle")
                        TextFileTitle = reader.ReadString();

                    if (test == "Tempo")
                        tempo = reader.ReadDouble();

                    if (test == "SongLength")
                    {
                        // For example, 90.5 becomes a length of 1 minute 30.5 seconds.
                        double seconds = reader.ReadDouble();
                        songLength = TimeSpan.FromSeconds(seconds);
                    }

                    if (test == "TextBackgroundColor")
                    {
                        TextBackgroundColorR = reader.ReadByte();
                        TextBackgroundColorG = reader.ReadByte();
                        TextBackgroundColorB = reader.ReadByte();
                    }

                    if (test == "TextKeyFrameList")
                    {
                        // The text list is replaced only when its tag is present; otherwise the
                        // existing list is kept.
                        TextKeyFrameList = new dorrivioTextKeyFrameList();
                        if (TextKeyFrameList.ReadData(ref reader) == false) return false;
                    }

                    if (test == "TextLineCount")
                        TextLineCount = reader.ReadInt32();

                    // Reads into the empty list created before the loop.
                    if (test == "StartDMXKeyFrameList")
                        if (DMXKeyFrameList.ReadData(ref reader) == false) return false;
                }
                // If the stream ends before "EndSongData", ReadString throws EndOfStreamException,
                // which the catch turns into false.
                return true;
            }
            catch (Exception error)
            {
                MessageBox.Show("Could Not Read Song Data." +
                    " Error: " + error.Message, "Song Data Read Error");
            }
            return false;
        }
    }
}
