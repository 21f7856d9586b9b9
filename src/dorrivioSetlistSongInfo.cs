/*
 * Builds one setlist row for a song file. It finds the file on disk, loads it, and fills the
 * display columns: name, length, tempo, and audio and text titles. The constructor first calls
 * getBTWSongFile. Only if the song loads does it call getAudioFile and getTextFile, which also
 * search the song's own folder. Each lookup resets its pair of Orig/Alt flags and returns "" when
 * no candidate exists. The getExisting*FileName methods follow the same pattern with different
 * folder orders, but the constructor does not call them.
 */
using System;
using System.Windows;

namespace BackingTrackWorkstation
{
	public class dorrivioSetlistSongInfo
	{
		/// <summary>
		/// The properties with get/set are the displayed columns; Length and Tempo are already
		/// formatted text rather than numbers.
		/// </summary>
		public int		SongIndex { get; set; }
		public string	SongName { get; set; }
		public string	AudioName { get; set; }
		public string	TextName { get; set; }
		public string	Length { get; set; }
		public string	Tempo { get; set; }
		/// <summary>
		/// Setlist folder used as a fallback search root; it must be set before any lookup runs.
		/// </summary>
		public string	SetListDir = "";

		/// <summary>
		/// Orig means the stored path itself existed; Alt means the file was found by name in a
		/// fallback folder; both false means not found or not yet searched.
		/// </summary>
		public bool		OrigSongFileFound;
		public bool		AltSongFileFound;
		public bool		OrigAudioFileFound;
		public bool		AltAudioFileFound;
		public bool		OrigTextFileFound;
		public bool		AltTextFileFound;

		/// <summary>
		/// An empty string means the matching file was not found.
		/// </summary>
		public string	FoundSongFilename = "";
		public string	FoundAudioFilename = "";
		public string	FoundTextFilename = "";

		/// <summary>
		/// Raw song length in seconds for arithmetic; stays 0 when the song file is missing or
		/// fails to load.
		/// </summary>
		public double	TotalSeconds;

		public dorrivioSetlistSongInfo()
		{
			SongIndex = 0;
			SongName = "";
			AudioName = "";
			TextName = "";
			Length = "";
			Tempo = "";
		}

		/// <summary>
		/// When the song file is missing or fails to load, SongName keeps the passed filename and
		/// the other columns stay empty.
		/// </summary>
		public dorrivioSetlistSongInfo( int iIndex, string sSongFilename, dorrivioBTWAppConfig AppConfig, string sSetListFolder )
		{
			SongIndex = iIndex;
			SongName = sSongFilename;
			// Assigned before getBTWSongFile because its fallback search reads SetListDir.
			SetListDir = sSetListFolder;
			AudioName = "";
			TextName = "";
			Length = "";
			Tempo = "";

			FoundSongFilename = getBTWSongFile( sSongFilename, AppConfig );
			if( FoundSongFilename == "" )
				return;

			dorrivioBTWSong btwSong = new dorrivioBTWSong();
			if( btwSong.Load( FoundSongFilename ) )
			{
				// The loaded song's own folder becomes an extra search root for its audio and text
				// files.
				string btwSongDir = new System.IO.FileInfo( FoundSongFilename ).Directory.FullName;

				SongName = btwSong.SongName;
				TotalSeconds = btwSong.SongLength.TotalSeconds;
				// The m specifier is only the minutes component, so hours are dropped: 3 min 5 s
				// gives "3:05", but 1 h 2 min 3 s gives "2:03".
				Length = btwSong.SongLength.ToString( "m\\:ss" );
				// Always two decimals, e.g. 120 gives "120.00".
				Tempo = btwSong.Tempo.ToString( "0.00" );

				// A missing audio file is flagged in the list by wrapping its title, e.g. "Intro"
				// becomes "***Intro***".
				FoundAudioFilename = getAudioFile( btwSong.AudioFilename, AppConfig, btwSongDir );
				if( FoundAudioFilename != "" )
					AudioName = btwSong.AudioFileTitle;
				else
					AudioName = "***" + btwSong.AudioFileTitle + "***";

				FoundTextFilename = getTextFile( btwSong.TextFilename, AppConfig, btwSongDir );
				if( FoundTextFilename != "" )
					TextName = btwSong.TextFileTitle;
				else
					TextName = "***" + btwSong.TextFileTitle + "***";
			}
		}

		/// <summary>
		/// Tries the stored path, then the file name in the songs, user, setlist, audio and text
		/// folders; has no try/catch, so exceptions from FileInfo or the folder values reach the
		/// caller.
		/// </summary>
		private string getExistingSongFileName( string sFilename, dorrivioBTWAppConfig AppConfig )
		{
			string filename = sFilename;

			// Only the name part is kept for the fallbacks, e.g. "C:\Old\Song.btw" gives
			// "Song.btw". Here FileInfo is built before the existence check, unlike
			// getBTWSongFile.
			string origFile = new System.IO.FileInfo( sFilename ).Name;

			OrigSongFileFound = false;
			AltSongFileFound = false;

			if( System.IO.File.Exists( filename ) )
			{
				OrigSongFileFound = true;
				return filename;
			}

			// Folders are joined with a literal backslash, so each config value is expected
			// without a trailing separator.
			filename = AppConfig.BTWSongsFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltSongFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWUserFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltSongFileFound = true;
				return filename;
			}

			filename = SetListDir + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltSongFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWAudioFilesFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltSongFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWTextFilesFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltSongFileFound = true;
				return filename;
			}


			return "";
		}

		/// <summary>
		/// Order: stored path, audio folder, setlist folder, song folder, user folder, songs
		/// folder, text folder; the first existing file wins.
		/// </summary>
		private string getExistingAudioFileName( string sFilename, dorrivioBTWAppConfig AppConfig, string SongDir )
		{
			string filename = sFilename;

			string origFile = new System.IO.FileInfo( sFilename ).Name;

			OrigAudioFileFound = false;
			AltAudioFileFound = false;

			if( System.IO.File.Exists( filename ) )
			{
				OrigAudioFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWAudioFilesFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltAudioFileFound = true;
				return filename;
			}

			filename = SetListDir + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltAudioFileFound = true;
				return filename;
			}

			filename = SongDir + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltAudioFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWUserFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltAudioFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWSongsFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltAudioFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWTextFilesFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltAudioFileFound = true;
				return filename;
			}


			return "";
		}

		/// <summary>
		/// Order: stored path, text folder, setlist folder, song folder, user folder, songs folder,
		/// audio folder.
		/// </summary>
		private string getExistingTextFileName( string sFilename, dorrivioBTWAppConfig AppConfig, string SongDir )
		{
			string filename = sFilename;

			string origFile = new System.IO.FileInfo( sFilename).Name;

			OrigTextFileFound = false;
			AltTextFileFound = false;

			if( System.IO.File.Exists( filename ) )
			{
				OrigTextFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWTextFilesFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltTextFileFound = true;
				return filename;
			}

			filename = SetListDir + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltTextFileFound = true;
				return filename;
			}

			filename = SongDir + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltTextFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWUserFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltTextFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWSongsFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltTextFileFound = true;
				return filename;
			}

			filename = AppConfig.BTWAudioFilesFolder + "\\" + origFile;
			if( System.IO.File.Exists( filename ) )
			{
				AltTextFileFound = true;
				return filename;
			}

			return "";
		}


		/// <summary>
		/// Order: stored path, songs folder, SetListDir\BTW_Songs, SetListDir, user, audio and text
		/// folders. The flags are reset before the try, so after an error both stay false and "" is
		/// returned.
		/// </summary>
		private string getBTWSongFile( string sOrigFile, dorrivioBTWAppConfig AppConfig )
		{
			OrigSongFileFound = false;
			AltSongFileFound = false;

			try
			{
				// original file
				if( System.IO.File.Exists( sOrigFile ) )
				{
					OrigSongFileFound = true;
					return sOrigFile;
				}
				// The name is taken only after the stored path fails, so an existing path never
				// goes through FileInfo.
				string origFile = new System.IO.FileInfo( sOrigFile ).Name;

				string altFile = AppConfig.BTWSongsFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltSongFileFound = true;
					return altFile;
				}

				// A BTW_Songs subfolder beside the setlist is checked before the setlist folder
				// itself.
				altFile = SetListDir + "\\BTW_Songs\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltSongFileFound = true;
					return altFile;
				}

				altFile = SetListDir + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltSongFileFound = true;
					return altFile;
				}

				// alt file based on the UserFolder plus the origFile name
				altFile = AppConfig.BTWUserFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltSongFileFound = true;
					return altFile;
				}

				altFile = AppConfig.BTWAudioFilesFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltSongFileFound = true;
					return altFile;
				}

				altFile = AppConfig.BTWTextFilesFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltSongFileFound = true;
					return altFile;
				}
			}
			catch( Exception ex )
			{
				// The error is only shown to the user; the method then returns "", and the
				// constructor stops filling the row.
				MessageBox.Show( "Error: " + ex.Message, "Song File Error..." );
			}


			return "";
		}

		/// <summary>
		/// Order: stored path, audio folder, SetListDir\AudioFiles, SetListDir, SongDir\AudioFiles,
		/// SongDir, user, songs and text folders.
		/// </summary>
		private string getAudioFile( string sOrigFile, dorrivioBTWAppConfig AppConfig, string SongDir )
		{
			OrigAudioFileFound = false;
			AltAudioFileFound = false;

			try
			{
				// original file
				if( System.IO.File.Exists( sOrigFile ) )
				{
					OrigAudioFileFound = true;
					return sOrigFile;
				}
				string origFile = new System.IO.FileInfo( sOrigFile ).Name;

				string altFile = AppConfig.BTWAudioFilesFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltAudioFileFound = true;
					return altFile;
				}

				altFile = SetListDir + "\\AudioFiles\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltAudioFileFound = true;
					return altFile;
				}

				altFile = SetListDir + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltAudioFileFound = true;
					return altFile;
				}

				// SongDir is the folder of the found song file, not the folder stored in the song.
				altFile = SongDir + "\\AudioFiles\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltAudioFileFound = true;
					return altFile;
				}

				altFile = SongDir + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltAudioFileFound = true;
					return altFile;
				}

				// alt file based on the UserFolder plus the origFile name
				altFile = AppConfig.BTWUserFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltAudioFileFound = true;
					return altFile;
				}

				altFile = AppConfig.BTWSongsFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltAudioFileFound = true;
					return altFile;
				}

				altFile = AppConfig.BTWTextFilesFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltAudioFileFound = true;
					return altFile;
				}
			}
			catch( Exception ex )
			{
				MessageBox.Show( "Error: " + ex.Message, "Audio File Error..." );
			}


			return "";
		}


		/// <summary>
		/// Search order: the stored path, the text folder, SetListDir\TextFiles, SetListDir,
		/// SongDir\TextFiles, SongDir, then the user, songs and audio folders.
		/// </summary>
		private string getTextFile( string sOrigFile, dorrivioBTWAppConfig AppConfig, string SongDir )
		{
			OrigTextFileFound = false;
			AltTextFileFound = false;

			try
			{
				// original file
				if( System.IO.File.Exists( sOrigFile ) )
				{
					OrigTextFileFound = true;
					return sOrigFile;
				}
				// As in the other lookups, only the name part is combined with each folder below.
				string origFile = new System.IO.FileInfo( sOrigFile ).Name;

				string altFile = AppConfig.BTWTextFilesFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltTextFileFound = true;
					return altFile;
				}

				altFile = SetListDir + "\\TextFiles\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltTextFileFound = true;
					return altFile;
				}

				altFile = SetListDir + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltTextFileFound = true;
					return altFile;
				}

				altFile = SongDir + "\\TextFiles\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltTextFileFound = true;
					return altFile;
				}

				altFile = SongDir + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltTextFileFound = true;
					return altFile;
				}

				// alt file based on the UserFolder plus the origFile name
				altFile = AppConfig.BTWUserFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltTextFileFound = true;
					return altFile;
				}

				altFile = AppConfig.BTWSongsFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltTextFileFound = true;
					return altFile;
				}

				altFile = AppConfig.BTWAudioFilesFolder + "\\" + origFile;
				if( System.IO.File.Exists( altFile ) )
				{
					AltTextFileFound = true;
					return altFile;
				}
			}
			catch( Exception ex )
			{
				MessageBox.Show( "Error: " + ex.Message, "Audio File Error..." );
			}


			return "";
		}
	}
}
