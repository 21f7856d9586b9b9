/*
 * Keeps an ordered list of song data file paths for a setlist, with its name and two display
 * flags, and stores it in a tagged binary format. Each list edit builds a new SongDataFilenames
 * array and resets numSongs to its length. Save writes a header and then WriteData's tags, and
 * Load checks that header before passing the same reader to ReadData. Package copies each song's
 * data, audio and text files into a folder tree under PackageFolder, points the song at the copies
 * and saves a new setlist there. When a stored path no longer exists, three lookup helpers search
 * AppConfig folders and folders near the setlist and song file.
 */
using System;
using System.IO;
using System.Windows;

namespace BackingTrackWorkstation
{

	public class dorrivioSetlist
	{
		public string SetlistName = "New Setlist";
		public string SetlistFilename = "";
		public bool AutoFitTextToWidth = true;
		public bool InvertTextColors = false;

		/// <summary>
		/// Every method here keeps this equal to SongDataFilenames.Length, and the loops use it as
		/// the list's bound.
		/// </summary>
		private int numSongs = 0;

		public int NumSongs
		{
			get { return numSongs; }
		}

		public string[] SongDataFilenames = new string[0];

		/// <summary>
		/// Package reads PackageFolder and resets and updates the other four fields, so a caller
		/// can read them to follow its progress.
		/// </summary>
		public string PackageFolder = "";
		public int PackageStatus = 0;
		public int PackageSuccessCount = 0;
		public bool PackageIsComplete = false;
		public bool PackageIsCancelled = false;

		/// <summary>
		/// Must be set before Package runs whenever a stored path is missing, because the lookup
		/// helpers read its folders.
		/// </summary>
		public dorrivioBTWAppConfig AppConfig = null;

		public dorrivioSetlist()
		{
		}

		/// <summary>
		/// Builds a new array, so editing the copy's list leaves the source list unchanged; the
		/// package fields and AppConfig are not copied and keep their defaults.
		/// </summary>
		public dorrivioSetlist(dorrivioSetlist dorrivioSetlist1)
		{
			SetlistName = dorrivioSetlist1.SetlistName;
			SetlistFilename = dorrivioSetlist1.SetlistFilename;
			numSongs = dorrivioSetlist1.NumSongs;

			AutoFitTextToWidth = dorrivioSetlist1.AutoFitTextToWidth;
			InvertTextColors = dorrivioSetlist1.InvertTextColors;

			SongDataFilenames = new string[numSongs];
			for (int index1 = 0; index1 < numSongs; index1++)
			{
				SongDataFilenames[index1] = dorrivioSetlist1.SongDataFilenames[index1];
			}
		}

		/// <summary>
		/// Appends at the end by copying into an array one longer; for example, [A,B] plus C gives
		/// [A,B,C].
		/// </summary>
		public void Add(string sFilename)
		{
			// copy current song file names array to a new array
			string[] tmpSongDataFilenames = SongDataFilenames;
			// add one to the song count
			SongDataFilenames = new string[numSongs + 1];
			for (int index1 = 0; index1 < numSongs; index1++)
			{
				SongDataFilenames[index1] = tmpSongDataFilenames[index1];
			}
			SongDataFilenames[SongDataFilenames.Length - 1] = sFilename;

			numSongs = SongDataFilenames.Length;
		} // end of function Add() -----------------------------------

		/// <summary>
		/// Inserts at iIndex and shifts later entries up one; iIndex must lie between 0 and
		/// NumSongs, or an array index is out of range. Example: [A,B] with X at 1 gives [A,X,B].
		/// </summary>
		public void Add(string sFilename, int iIndex)
		{

			// copy current song file names array to a new array
			string[] tmpSongDataFilenames = SongDataFilenames;
			// add one to the song count
			SongDataFilenames = new string[numSongs + 1];

			// copy the songs prior to the add
			for (int i = 0; i < iIndex; i++)
			{
				SongDataFilenames[i] = tmpSongDataFilenames[i];
			}
			// insert the filename
			SongDataFilenames[iIndex] = sFilename;

			numSongs = SongDataFilenames.Length;

			// copy the songs after the add
			for (int i = iIndex + 1; i < numSongs; i++)
			{
				// The new array is one longer, so slot i takes the old entry at i - 1.
				SongDataFilenames[i] = tmpSongDataFilenames[i - 1];
			}
		} // end of function Add() -----------------------------------
		/// <summary>
		/// Indexes outside 0 to NumSongs - 1 return without change; otherwise entries after Index
		/// shift down one, so deleting 1 from [A,B,C] gives [A,C].
		/// </summary>
		public void Delete(int Index)
		{
			if (Index < 0) return;
			if (Index >= this.numSongs) return;
			if (this.numSongs < 1) return;

			// copy current song file names array to a new array
			string[] tmpSongDataFilenames = SongDataFilenames;
			// subtract one from the song count
			SongDataFilenames = new string[SongDataFilenames.Length - 1];
			for (int index1 = 0; index1 < Index; index1++)
			{
				SongDataFilenames[index1] = tmpSongDataFilenames[index1];
			}
			for (int index1 = Index; index1 < SongDataFilenames.Length; index1++)
			{
				SongDataFilenames[index1] = tmpSongDataFilenames[index1 + 1];
			}

			numSongs = SongDataFilenames.Length;
		} // end of function Delete() ------------------------------------

		/// <summary>
		/// Replaces the array with an empty one rather than clearing it, so any array obtained
		/// earlier keeps its contents.
		/// </summary>
		public void ClearAll()
		{
			numSongs = 0;
			SongDataFilenames = new string[0];

		} // end of function ClearAll() -----------------------------

		/// <summary>
		/// No bounds check is made here, so both indexes must already be valid positions in
		/// SongDataFilenames.
		/// </summary>
		public void SwapSongs(int index1, int index2)
		{
			string tmpSong = SongDataFilenames[index1];
			SongDataFilenames[index1] = SongDataFilenames[index2];
			SongDataFilenames[index2] = tmpSong;
		} // end of function SwapSongs()

		/// <summary>
		/// Removes the entry at FromIndex and reinserts it at ToIndex, shifting the entries between
		/// them by one; out-of-range or equal indexes return without change.
		/// </summary>
		public void MoveSongTo(int FromIndex, int ToIndex)
		{
			if (FromIndex < 0) return;
			if (FromIndex >= numSongs) return;

			if (ToIndex < 0) return;
			if (ToIndex >= numSongs) return;

			if (FromIndex == ToIndex) return;

			// save current setlistSongs in a temp array
			string[] tmpSetlistSongs = new string[numSongs];

			// The snapshot is needed because the loop below overwrites SongDataFilenames in place
			// while still reading original positions.
			for (int i = 0; i < numSongs; i++)
			{
				tmpSetlistSongs[i] = SongDataFilenames[i];
			}
			// now rebuild the setlistSongs array using the new order:
			for (int i1 = 0; i1 < numSongs; i1++)
			{
				if (i1 == ToIndex)
				{
					SongDataFilenames[i1] = tmpSetlistSongs[FromIndex];
				}
				else
				{
					// Each index matches exactly one of these four cases. From 0 to 2 on [A,B,C,D]
					// gives [B,C,A,D]; from 3 to 1 gives [A,D,B,C].
					if ((i1 < ToIndex) && (i1 < FromIndex)) SongDataFilenames[i1] = tmpSetlistSongs[i1];

					if ((i1 > ToIndex) && (i1 > FromIndex)) SongDataFilenames[i1] = tmpSetlistSongs[i1];

					if ((i1 > ToIndex) && (i1 <= FromIndex)) SongDataFilenames[i1] = tmpSetlistSongs[i1 - 1];

					if ((i1 < ToIndex) && (i1 >= FromIndex)) SongDataFilenames[i1] = tmpSetlistSongs[i1 + 1];

				}
			}
		} // end of function function MoveSongTo() --------------------------------

		/// <summary>
		/// FileMode.Create overwrites an existing file. The layout is the header string,
		/// WriteData's tags and values, then "eof", each string length-prefixed by BinaryWriter.
		/// </summary>
		public bool Save(string sFilename)
		{
			BinaryWriter writer = null;
			try
			{
				writer = new BinaryWriter(File.Open(sFilename, FileMode.Create));
				// Write file identifier to confirm this is the right type of file
				writer.Write("BTWSetlist");

				// Set before writing, so the lookup helpers and Package resolve relative folders
				// from the saved location.
				SetlistFilename = sFilename;
				if (!WriteData(ref writer)) return false;

				writer.Write("eof");
				writer.Close();
				return true;

			}
			catch (Exception e)
			{
				MessageBox.Show("Could Not Write Setlist File." + " Filename: " + sFilename + " Error: " + e.Message, "Write Setlist File Error");

			}
			finally
			{
				// Closed on every path, so a failed save leaves no file open
				writer?.Close();
			}

			return false;
		} // end of function Save() -------------------------------------
		/// <summary>
		/// A wrong header shows a message and returns false; any exception while opening or reading
		/// is reported and also returns false.
		/// </summary>
		public bool Load(string sFilename)
		{
			BinaryReader reader = null;
			try
			{
				reader = new BinaryReader(File.Open(sFilename, FileMode.Open));

				if (reader.ReadString() == "BTWSetlist")
				{
					if (!ReadData(ref reader))
					{
						reader.Close();
						return false;
					}

					reader.Close();
					return true;
				}
				else
				{
					reader.Close();
					MessageBox.Show("Could Not Read Setlist File." + " Filename: " + sFilename, "Setlist File Error");
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Could Not Read Setlist File." + " Filename: " + sFilename + " Error: " + e.Message, "Setlist File Error");
			}
			finally
			{
				// Closed on every path, so a failed load leaves no file open
				reader?.Close();
			}

			return false;
		} // end of function Load() ------------------------------------

		/// <summary>
		/// Each value follows its own tag string so ReadData can match fields by name; the song
		/// count precedes the paths, and "EndSetlist" closes the block.
		/// </summary>
		public bool WriteData(ref BinaryWriter writer)
		{
			try
			{
				writer.Write("SetlistName");
				writer.Write(SetlistName);

				writer.Write("AutoFitTextToWidth");
				writer.Write(AutoFitTextToWidth);

				writer.Write("InvertTextColors");
				writer.Write(InvertTextColors);

				writer.Write("numSongs");
				writer.Write(numSongs);

				for (int i = 0; i < numSongs; i++)
				{
					writer.Write(SongDataFilenames[i]);
				}

				writer.Write("EndSetlist");
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show("Could Not Write Setlist Data." + " Error: " + e.Message, "Setlist Write Error");
			}
			return false;
		} // end of function function WriteData() ---------------------------
		/// <summary>
		/// Tags are read in a loop until "EndSetlist". Reaching the end of the stream first throws,
		/// which is reported and gives false.
		/// </summary>
		public bool ReadData(ref BinaryReader reader)
		{
			try
			{
				string sTag = reader.ReadString();

				while (sTag != "EndSetlist")
				{
					if (sTag == "SetlistName") SetlistName = reader.ReadString();

					if (sTag == "AutoFitTextToWidth") AutoFitTextToWidth = reader.ReadBoolean();

					if (sTag == "InvertTextColors") InvertTextColors = reader.ReadBoolean();

					if (sTag == "numSongs")
					{
						// The count is read first and sizes the array, so exactly numSongs strings
						// follow this tag.
						numSongs = reader.ReadInt32();

						SongDataFilenames = new string[numSongs];
						for (int i = 0; i < numSongs; i++)
						{
							SongDataFilenames[i] = reader.ReadString();
						}
					}

					sTag = reader.ReadString();
				}
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show("Could Not Read Setlist Data." + " Error: " + e.Message, "Setlist Data Read Error");
			}
			return false;
		} // end of function ReadData() ---------------------------

		/// <summary>
		/// A song that cannot be found, loaded, copied or saved is skipped without a message, so
		/// PackageSuccessCount may be below NumSongs when PackageIsComplete becomes true.
		/// </summary>
		public void Package()
		{
			PackageStatus = 0;
			PackageSuccessCount = 0;
			PackageIsComplete = false;
			PackageIsCancelled = false;

			string basePath = PackageFolder;
			// The match is case-sensitive; for example, "C:\\Export" becomes
			// "C:\\Export\\BackingTrackWorkstation", while a folder already ending in that name is
			// used as is.
			if (!basePath.EndsWith("BackingTrackWorkstation"))
			{
				basePath = basePath + "\\BackingTrackWorkstation";
				Directory.CreateDirectory(basePath);
			}

			FileInfo fiSetlistFile = new FileInfo(SetlistFilename);
			string packageSetlistFile = basePath + "\\" + fiSetlistFile.Name;

			string songsFolder = basePath + "\\BTW_Songs";
			if (!Directory.Exists(songsFolder))
			{
				Directory.CreateDirectory(songsFolder);
			}

			string audioFolder = basePath + "\\AudioFiles";
			if (!Directory.Exists(audioFolder))
			{
				Directory.CreateDirectory(audioFolder);
			}

			string textFolder = basePath + "\\TextFiles";
			if (!Directory.Exists(textFolder))
			{
				Directory.CreateDirectory(textFolder);
			}

			// the new setlist holding the packaged songs, with this one's name and display options:
			dorrivioSetlist newSetlist = new dorrivioSetlist();
			newSetlist.SetlistName = SetlistName;
			newSetlist.AutoFitTextToWidth = AutoFitTextToWidth;
			newSetlist.InvertTextColors = InvertTextColors;

			// load songs data
			for (int i = 0; i < NumSongs; i++)
			{
				// Cancelling returns at once, so no new setlist is saved and PackageIsComplete
				// stays false.
				if (PackageIsCancelled) return;

				// Holds the zero-based index of the song now being handled.
				this.PackageStatus = i;
				// Load the song's data:
				dorrivioBTWSong songData1 = new dorrivioBTWSong();
				string origSongFile = this.SongDataFilenames[i];
				string songFileToLoad = getBTWSongFile(origSongFile);

				if (songFileToLoad != "" && songData1.Load(songFileToLoad))
				{
					FileInfo fiSongFile = new FileInfo(songFileToLoad);
					string packageSongFile = songsFolder + "\\" + fiSongFile.Name;

					string origAudioFile = songData1.AudioFilename;
					string audioFileToLoad = getAudioFile(origAudioFile, songFileToLoad);

					// The copy is named from the song's AudioFileTitle, not from the file name
					// found by the lookup.
					string packageAudioFile = audioFolder + "\\" + songData1.AudioFileTitle;

					string origTextFile = songData1.TextFilename;
					string textFileToLoad = getTextFile(origTextFile, songFileToLoad);

					string packageTextFile = textFolder + "\\" + songData1.TextFileTitle;

					// Both copies are attempted whatever the other's result, but the song is saved
					// only when both succeed.
					if (audioFileToLoad != "" && textFileToLoad != "")
					{
						// copy the audio file to the package folder:
						bool b2 = copyFile(audioFileToLoad, packageAudioFile);
						// copy the text file to the package folder:
						bool b1 = copyFile(textFileToLoad, packageTextFile);

						if (b1 & b2)
						{
							// update the filenames in the song data:
							songData1.AudioFilename = packageAudioFile;
							// The saved song then refers to the copies inside the package rather
							// than the original locations.
							songData1.TextFilename = packageTextFile;

							// Save the song in the new package folder:
							if (songData1.Save(packageSongFile))
							{
								// add the packaged song file name to the new setlist:
								newSetlist.Add(packageSongFile);

								this.PackageSuccessCount++;
							}
						}
					}
				}
			}
			// save the new setlist at the base package folder
			newSetlist.Save(packageSetlistFile);

			this.PackageIsComplete = true;
		} // end of Package()

		/// <summary>
		/// Overwrites an existing destination; any exception is swallowed and reported as false.
		/// </summary>
		private bool copyFile(string srcFile, string dstFile)
		{
			try
			{
				// copy the file to the package folder
				File.Copy(srcFile, dstFile, true);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		} // end of function copyFile()

		/// <summary>
		/// Search order: the stored path, AppConfig's songs folder, BTW_Songs beside the setlist,
		/// the setlist's own folder, then the user, audio and text folders. The first existing path
		/// wins, and "" means none was found.
		/// </summary>
		private string getBTWSongFile(string sOrigFile)
		{
			try
			{
				if (File.Exists(sOrigFile)) return sOrigFile;

				string fileName = new FileInfo(sOrigFile).Name;

				string songFile = this.AppConfig.BTWSongsFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				// The BTW_Songs name matches the folder Package creates, so a packaged setlist
				// moved as a whole still finds its songs.
				string baseDir = new FileInfo(this.SetlistFilename).Directory.FullName;

				songFile = baseDir + "\\BTW_Songs\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = baseDir + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = this.AppConfig.BTWUserFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = this.AppConfig.BTWAudioFilesFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = this.AppConfig.BTWTextFilesFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

			}
			catch (Exception ex)
			{
				// Any exception shows a message, and the method then returns "" as if nothing were
				// found.
				MessageBox.Show("Error: " + ex.Message, "Song File Error...");
			}

			return "";
		} // end of function getBTWSongFile()
		/// <summary>
		/// Tries the stored path, AppConfig's audio folder, then AudioFiles and the bare folder
		/// beside the setlist, then the same two beside the song file, then the remaining AppConfig
		/// folders; "" means not found.
		/// </summary>
		private string getAudioFile(string sOrigFile, string SongFile)
		{
			try
			{
				if (File.Exists(sOrigFile)) return sOrigFile;

				string fileName = new FileInfo(sOrigFile).Name;

				string songFile = this.AppConfig.BTWAudioFilesFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				string baseDir = new FileInfo(this.SetlistFilename).Directory.FullName;

				songFile = baseDir + "\\AudioFiles\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = baseDir + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				// SongFile is the resolved song data path, so audio stored next to a relocated
				// song file is still found.
				baseDir = new FileInfo(SongFile).Directory.FullName;
				songFile = baseDir + "\\AudioFiles\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = baseDir + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = this.AppConfig.BTWUserFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = this.AppConfig.BTWSongsFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = this.AppConfig.BTWTextFilesFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

			}
			catch (Exception ex)
			{
				MessageBox.Show("Error: " + ex.Message, "Audio File Error...");
			}

			return "";
		} // end of function getAudioFile()
		/// <summary>
		/// Uses the same order as getAudioFile, with TextFiles and the text folder in place of the
		/// audio ones; "" means not found.
		/// </summary>
		private string getTextFile(string sOrigFile, string SongFile)
		{
			try
			{
				if (File.Exists(sOrigFile)) return sOrigFile;

				string fileName = new FileInfo(sOrigFile).Name;

				string songFile = this.AppConfig.BTWTextFilesFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				string baseDir = new FileInfo(this.SetlistFilename).Directory.FullName;

				songFile = baseDir + "\\TextFiles\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = baseDir + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				baseDir = new FileInfo(SongFile).Directory.FullName;
				songFile = baseDir + "\\TextFiles\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = baseDir + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = this.AppConfig.BTWUserFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = this.AppConfig.BTWSongsFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;

				songFile = this.AppConfig.BTWAudioFilesFolder + "\\" + fileName;
				if (File.Exists(songFile)) return songFile;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error: " + ex.Message, "Audio File Error...");
			}

			return "";
		} // end of function getTextFile()

	}//end of class dorrivioSetlist ---------------
}
