/*
 * Runs the main editing window's song lifecycle (new, load, save and save-as), tempo and song-name
 * edits, and the application of stored settings to the window and its controls. Replacing or
 * saving a song first offers to save pending text and song changes, which are tracked by
 * isRTFSaveNeeded and isSaveNeeded. Loading a song also pulls in its audio and text files. When a
 * stored path no longer exists, each file is looked up by name in a fixed series of folders. Tempo
 * and name edits copy the song into songUndo before changing it, which gives one level of undo
 * through mnuUndo. Controls are disabled while values are written into them, the same guard the
 * tempo and name handlers check.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using NAudio.Wave;
using Path = System.IO.Path;

namespace BackingTrackWorkstation
{
    public partial class dorrivioWinEditMain : Window
    {
        private void mnuSaveSong_Click(object sender, RoutedEventArgs e)
        {
            // The name box only commits on lost focus or Return, so a name still being typed is
            // committed here before the song is written.
            if (txtSongName.Text != dorrivioSong1.SongName)
            {
                SetSongName(txtSongName.Text);
            }
            
            if (isRTFSaveNeeded)
            {
                // Offers only Yes and No, so declining the text save still goes on to save the
                // song.
                MessageBoxResult mbr = MessageBox.Show("Changes have been made to the text. Do you want to save the Text File?", "Save Text Changes?", MessageBoxButton.YesNo);

                switch (mbr)
                {
                    case MessageBoxResult.Yes:                
                        if (SaveRTF()) 
                        {
                            MessageBox.Show(dorrivioSong1.TextFileTitle + " saved successfully.", "Text File Saved...");
                        }
                        
                        break;
                }
            }


            // A song that already has a file on disk is saved straight to it. A new song, or one
            // whose file has gone, goes through the Save As dialog.
            if (File.Exists(dorrivioSong1.SongDataFilename))
            {
                saveBTWSong(dorrivioSong1.SongDataFilename);
            }
            else
            {
                saveBTWSongAs();
            }
        }

        /// <summary>
        /// Shows a save dialog preset to where the song already lives or, for a new song, to the
        /// songs folder, and saves only if the user confirms a path.
        /// </summary>
        private void saveBTWSongAs()
        {
            SaveFileDialog sf = new SaveFileDialog();
            var sFilter = dorrivioBTWConstants.BTWSongFileExtFilter;
            // Appending a catch-all entry gives two filter choices. FilterIndex is 1-based, so
            // index 1 keeps the song filter selected by default.
            sFilter += "|All files (*.*)|*.*";
            sf.Filter = sFilter;
            sf.FilterIndex = 1;
            sf.OverwritePrompt = true;
            sf.Title = "Save BTW Song...";

            if (File.Exists(dorrivioSong1.SongDataFilename))
            {
                // Resolving the directory can throw on a malformed path. The error is reported and
                // the dialog still opens without the preset folder and name.
                try
                {
                    sf.InitialDirectory = new FileInfo(dorrivioSong1.SongDataFilename).Directory.FullName;
                    // Only the base name is reused and the song extension is re-added. For a file
                    // named Song1 with another extension, the dialog offers Song1 plus
                    // BTWSongFileExt.
                    var song_name = Path.GetFileNameWithoutExtension(dorrivioSong1.SongDataFilename);
                    sf.FileName = song_name + dorrivioBTWConstants.BTWSongFileExt;
                }
                catch (Exception exception)
                {
                    MessageBox.Show("Filename: " + dorrivioSong1.SongDataFilename + " Error: " + exception.Message, "File Directory Error...");
                }

            }
            else
            {
                // When the configured songs folder is missing, the dialog falls back to the
                // application's own directory.
                if (Directory.Exists(AppConfig.BTWSongsFolder))
                {
                    sf.InitialDirectory = AppConfig.BTWSongsFolder;
                }
                else
                {
                    sf.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                    
                sf.FileName = dorrivioSong1.SongName + dorrivioBTWConstants.BTWSongFileExt;
            }

            if (sf.ShowDialog() == true)
            {
                string sFilename = sf.FileName;
                saveBTWSong(sFilename);

            }
        }

        /// <summary>
        /// Clears the unsaved flag and records the path only when Save reports success. Later saves
        /// then go straight to this file, and a failed save leaves the song marked as changed.
        /// </summary>
        private void saveBTWSong(string filename)
        {
            if (dorrivioSong1.Save(filename))
            {
                SongSaveNeeded(false);
                dorrivioSong1.SongDataFilename = filename;
                MessageBox.Show(dorrivioSong1.SongName + " saved successfully.");
            }
        }


        /// <summary>
        /// Shows the venue's default DMX scene after the load attempt when DMX is on. This runs
        /// whether or not a song was actually loaded.
        /// </summary>
        private void mnuLoadSong_Click(object sender, RoutedEventArgs e)
        {
            LoadBTWSong();

            if (bDMXon())
            {
                var defDMXScene = AppConfig.DMX.DefaultDMXScene;
                if (defDMXScene != null)
                    defDMXScene.ShowScene(dorrivioDMX1, AppConfig.DMX);
            }

        }

        /// <summary>
        /// Like loading, starting a new song resets the lights to the default DMX scene when DMX
        /// output is on and such a scene exists.
        /// </summary>
        private void mnuNewSong_Click(object sender, RoutedEventArgs e)
        {
            NewBTWSong();
            if (bDMXon())
            {
                var defDMXScene = AppConfig.DMX.DefaultDMXScene;
                if (defDMXScene != null)
                    defDMXScene.ShowScene(dorrivioDMX1, AppConfig.DMX);
            }
        }


        /// <summary>
        /// Replaces the current song with an empty one and resets every song-related control.
        /// </summary>
        private void NewBTWSong()
        {
            // Playback is stopped before the audio output is disposed further down.
            StopPlayback();

            if (isRTFSaveNeeded)
            {
                // Cancel abandons starting a new song and leaves the current one untouched.
                MessageBoxResult mbr = MessageBox.Show("Changes have been made to the text. Do you want to save the Text File?", "Save Text Changes?", MessageBoxButton.YesNoCancel);

                switch (mbr)
                {
                    case MessageBoxResult.Yes:
                        if (SaveRTF()) {
                            MessageBox.Show(dorrivioSong1.TextFileTitle + " saved successfully.", "Text File Saved...");
                        }
                        return;
                    case MessageBoxResult.Cancel:
                        return;
                }
            }



            if (isSaveNeeded)
            {
                // Cancel aborts here too. Yes saves to the existing file or asks for one through
                // Save As.
                MessageBoxResult result = MessageBox.Show("Do you want to save song changes?", "Save Song Changes...", MessageBoxButton.YesNoCancel);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        if (File.Exists(dorrivioSong1.SongDataFilename))
                        {
                            saveBTWSong(dorrivioSong1.SongDataFilename);
                        }
                        else
                        {
                            saveBTWSongAs();
                        }
                        return;

                    case MessageBoxResult.Cancel:
                        return;
                }
            }

            dorrivioSong1 = new dorrivioBTWSong();
            // The pop-out edits the song it was given, so it is handed the new one.
            dorrivioWinEditRTFPopOut1.dorrivioSong1 = dorrivioSong1;

            FlowDocument document;

            // Text is cleared in whichever editor is showing it, either the pop-out window or the
            // docked box.
            if (AppConfig.IsRTFPopOutWindowShownEM)
            {
                document = dorrivioWinEditRTFPopOut1.rtfBox1.Document;
            }
            else
            {
                document = rtfBox1.Document;
            }

            document.Blocks.Clear();
            dtgTextKeyFrames.Items.Clear();
            dtgDMXKeyFrames.Items.Clear();

            
            // The old output device is disposed and a fresh one created. The PlaybackStopped
            // handler must be attached again because the new instance has no subscribers.
            waveOut.Dispose();
            waveOut = new WaveOut();
            waveOut.PlaybackStopped += PlaybackStopped;

            clearWaveformBitmap();


            expWaveform.IsExpanded = false;


            // With no audio imported yet, playbackReady stays false until an audio file is loaded.
            playbackReady = false;

            undoMode = dorrivioUndoMode.None;

            mnuUndo.Header = "Undo";
            mnuUndo.IsEnabled = false;


            // An empty song has nothing to save. Both flags are cleared, which also resets the
            // name box colour, before the info panels are refreshed.
            SongSaveNeeded(false);
            RTFSaveNeeded(false);


            updateSongInfo_All();

        }

        /// <summary>
        /// Asks to save pending changes, lets the user pick a song file and loads it along with its
        /// audio and text.
        /// </summary>
        private void LoadBTWSong()
        {
            // bLoading is raised only for the duration of the StopPlayback call.
            bLoading = true;
            StopPlayback();
            bLoading = false;
            

            if (isRTFSaveNeeded)
            {
                // Same guard as NewBTWSong: Cancel keeps the current song and nothing is opened.
                MessageBoxResult mbr = MessageBox.Show("Changes have been made to the text. Do you want to save the Text File?", "Save Text Changes?", MessageBoxButton.YesNoCancel);

                switch (mbr)
                {
                    case MessageBoxResult.Yes:
                        if (SaveRTF()) {
                            MessageBox.Show(dorrivioSong1.TextFileTitle + " saved successfully.", "Text File Saved...");
                        }
                        return;
                    case MessageBoxResult.Cancel:
                        return;
                }
            }



            if (isSaveNeeded)
            {
                MessageBoxResult result = MessageBox.Show("Do you want to save song changes?", "Save Song Changes...", MessageBoxButton.YesNoCancel);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        if (File.Exists(dorrivioSong1.SongDataFilename))
                        {
                            saveBTWSong(dorrivioSong1.SongDataFilename);
                        }
                        else
                        {
                            saveBTWSongAs();
                        }
                        return;

                    case MessageBoxResult.Cancel:
                        return;
                }
            }




            // The open dialog lists only song files.
            OpenFileDialog of = new OpenFileDialog();
            of.Filter = dorrivioBTWConstants.BTWSongFileExtFilter;


            try
            {
                // Preset order: the current song's folder and name if its file exists, otherwise
                // the songs folder (or the application directory) plus the song name. A failure
                // here is reported and the dialog still opens.
                if (File.Exists(dorrivioSong1.SongDataFilename))
                {
                    of.InitialDirectory = new FileInfo(dorrivioSong1.SongDataFilename).Directory.FullName;
                    var song_name = Path.GetFileNameWithoutExtension(dorrivioSong1.SongDataFilename);
                    of.FileName = song_name + dorrivioBTWConstants.BTWSongFileExt;
                }
                else
                {

                    if (Directory.Exists(AppConfig.BTWSongsFolder))
                    {
                        of.InitialDirectory = AppConfig.BTWSongsFolder;
                    }
                    else
                    {
                        of.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }

                    of.FileName = dorrivioSong1.SongName + dorrivioBTWConstants.BTWSongFileExt;

                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Error: " + exception.Message, "File Directory Error...");
            }

            if (of.ShowDialog() == true)
            {
                // The window is refreshed, the dirty flag cleared and undo reset only when the
                // song, its audio and its text all loaded.
                if (loadBTWSongFile(of.FileName))
                {
                    updateSongInfo_All();
                    SongSaveNeeded(false);


                    undoMode = dorrivioUndoMode.None;
                    mnuUndo.Header = "Undo";
                    mnuUndo.IsEnabled = false;


                    // Focus moves to the waveform area only when the audio was imported and
                    // playback can start.
                    if (playbackReady)
                    {
                        expWaveform.Focus();
                    }

                    updateFilePaths();

                }


            }
        }

        /// <summary>
        /// Loads song data from an exact path, then imports its audio and text. Returns false if
        /// the song data fails to load, and in that case nothing else is touched.
        /// </summary>
        private Boolean loadBTWSongFile(string filename)
        {
            
            if (!dorrivioSong1.Load(filename))
            {
                return false;
            }

            dorrivioSong1.SongDataFilename = filename;

          

            // Audio and text are both attempted even if one fails, so a missing audio file doesn't
            // stop the text from loading. Either failure makes the result false.
            Boolean bGoodLoad = true;
            if (!autoloadAudioFile(dorrivioSong1))
            {
                bGoodLoad = false;
                playbackReady = false;
            }

            if (!autoloadTextFile(dorrivioSong1))
            {
                bGoodLoad = false;
            }

            // Freshly imported text counts as unedited, so the text dirty flag is cleared.
            RTFSaveNeeded(false);
            return bGoodLoad;

        }

        /// <summary>
        /// Variant of loadBTWSongFile that first resolves the song file through the folder search.
        /// It also refreshes the file paths, but it leaves undo and the song dirty flag alone.
        /// </summary>
        private Boolean AutoloadBTWSongFile(string filename)
        {

            if (!autoloadBTWSongFile(filename))
            {
                return false;
            }

            Boolean bGoodLoad = true;
            if (!autoloadAudioFile(dorrivioSong1))
            {
                bGoodLoad = false;
                playbackReady = false;
            }

            if (!autoloadTextFile(dorrivioSong1))
            {
                bGoodLoad = false;
            }

            RTFSaveNeeded(false);
            updateFilePaths();


            return bGoodLoad;

        }


        /// <summary>
        /// Returns false when no candidate file exists or the song data fails to load. On success
        /// the resolved path, not the requested one, becomes the song's file.
        /// </summary>
        private Boolean autoloadBTWSongFile(string sFilename)
        {
            string sSourceFilename = getBTWSongFile(sFilename);
            if (sSourceFilename == "")
            {
                return false;
            }

            if (dorrivioSong1.Load(sSourceFilename))
            {
                dorrivioSong1.SongDataFilename = sSourceFilename;
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Finds a song file by trying the path as given, then the same file name in a fixed series
        /// of folders. Returns the first path that exists, or an empty string if none does.
        /// </summary>
        private string getBTWSongFile(string sOrigFile)
        {
            try
            {

                if (File.Exists(sOrigFile)) { return sOrigFile; }

                // Only the name part is kept and reattached to each folder. For C:\Old\Song1,
                // Song1 is tried in the songs folder, then in the setlist folder's BTW_Songs
                // subfolder, the setlist folder itself, and the user, audio and text folders.
                var sOrigFilename = new FileInfo(sOrigFile).Name;

                string sAudioFile;


                sAudioFile = AppConfig.BTWSongsFolder + @"\" + sOrigFilename;
                if (File.Exists(sAudioFile)) { return sAudioFile; }

                // The setlist folders are searched only while a setlist is loaded.
                if (dorrivioSetlist1 != null)
                {
                    var orig_set_folder = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;
                    

                    sAudioFile = orig_set_folder + @"\BTW_Songs" + @"\" + sOrigFilename;
                    if (File.Exists(sAudioFile)) { return sAudioFile; }

                  

                    sAudioFile = orig_set_folder + @"\" + sOrigFilename;
                    if (File.Exists(sAudioFile)) { return sAudioFile; }
                }

                sAudioFile = AppConfig.BTWUserFolder + @"\" + sOrigFilename;
                if (File.Exists(sAudioFile)) { return sAudioFile; }

                sAudioFile = AppConfig.BTWAudioFilesFolder + @"\" + sOrigFilename;
                if (File.Exists(sAudioFile)) { return sAudioFile; }

               


                sAudioFile = AppConfig.BTWTextFilesFolder + @"\" + sOrigFilename;
                if (File.Exists(sAudioFile)) { return sAudioFile; }


               
            }
            catch (Exception exception)
            {
                MessageBox.Show("Error: " + exception.Message, "Song File Error...");
            }

            return  "";
        }


        /// <summary>
        /// Public entry point that loads from an exact path and, on success, does the same window
        /// reset as the Load menu. It does not refresh the file paths.
        /// </summary>
        public Boolean LoadBTWSongFile(string filename)
        {

            if (loadBTWSongFile(filename))
            {
                updateSongInfo_All();
                SongSaveNeeded(false);


                undoMode = dorrivioUndoMode.None;
                mnuUndo.Header = "Undo";
                mnuUndo.IsEnabled = false;


                if (playbackReady)
                {
                    expWaveform.Focus();
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns false when the audio file can't be found. Otherwise the result is whatever
        /// importAudioFile reports.
        /// </summary>
        private Boolean autoloadAudioFile(dorrivioBTWSong dorrivioBTWSong1)
        {

            string sSourceFilename = getAudioFile(dorrivioBTWSong1.AudioFilename);
            if (sSourceFilename == "")
                return false;
            return importAudioFile(sSourceFilename);

        }

     

        /// <summary>
        /// Finds an audio file, checking the audio folder first and then the setlist's and the song
        /// file's own folders, each with an AudioFiles subfolder tried before the folder itself,
        /// and finally the user, songs and text folders.
        /// </summary>
        private string getAudioFile(string sOrigFile)
        {
            try
            {

                if (File.Exists(sOrigFile)) return sOrigFile;


                string sNewFile;


                var sOrigFilename = new FileInfo(sOrigFile).Name;

               
                sNewFile = AppConfig.BTWAudioFilesFolder + @"\" + sOrigFilename;
                if (File.Exists(sNewFile)) { return sNewFile; }

                if (dorrivioSetlist1 != null)
                {
                    var orig_set_folder = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;

                    sNewFile = orig_set_folder + @"\AudioFiles" + @"\" + sOrigFilename;
                    if (File.Exists(sNewFile)) { return sNewFile; }

                    sNewFile = orig_set_folder + @"\" + sOrigFilename;
                    if (File.Exists(sNewFile)) { return sNewFile; }
                }

                // This step builds the folder from SongDataFilename, so the song's file path must
                // already be set. loadBTWSongFile sets it before calling the audio autoload.
                if (dorrivioSong1 != null)
                {
                    var orig_set_folder = new FileInfo(dorrivioSong1.SongDataFilename).Directory.FullName;

                    sNewFile = orig_set_folder + @"\AudioFiles" + @"\" + sOrigFilename;
                    if (File.Exists(sNewFile)) { return sNewFile; }

                    sNewFile = orig_set_folder + @"\" + sOrigFilename;
                    if (File.Exists(sNewFile)) { return sNewFile; }
                }

                
                sNewFile = AppConfig.BTWUserFolder + @"\" + sOrigFilename;
                if (File.Exists(sNewFile)) { return sNewFile; }

                sNewFile = AppConfig.BTWSongsFolder + @"\" + sOrigFilename;
                if (File.Exists(sNewFile)) { return sNewFile; }


                sNewFile = AppConfig.BTWTextFilesFolder + @"\" + sOrigFilename;
                if (File.Exists(sNewFile)) { return sNewFile; }


            }
            catch (Exception exception)
            {
                MessageBox.Show("Error: " + exception.Message, "Audio File Error...");
            }

            return "";
        }

        /// <summary>
        /// Same pattern as the audio autoload, using the text search and importRTF.
        /// </summary>
        private Boolean autoloadTextFile(dorrivioBTWSong dorrivioBTWSong1)
        {
            string sSourceFilename = getTextFile(dorrivioBTWSong1.TextFilename);
            if (sSourceFilename == "")
                return false;
            return importRTF(sSourceFilename);
            
        }

        /// <summary>
        /// Mirrors getAudioFile's order with the text folder first and TextFiles subfolders. The
        /// audio folder is the last place checked.
        /// </summary>
        private string getTextFile(string sOrigFile)
        {
            try
            {

                if (File.Exists(sOrigFile)) return sOrigFile;


                var sOrigFilename = new FileInfo(sOrigFile).Name;

                string sNewFile;


                sNewFile = AppConfig.BTWTextFilesFolder + @"\" + sOrigFilename;
                if (File.Exists(sNewFile)) { return sNewFile; }

                if (dorrivioSetlist1 != null)
                {
                    var orig_set_folder = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;

                    sNewFile = orig_set_folder + @"\TextFiles" + @"\" + sOrigFilename;
                    if (File.Exists(sNewFile)) { return sNewFile; }

                    sNewFile = orig_set_folder + @"\" + sOrigFilename;
                    if (File.Exists(sNewFile)) { return sNewFile; }
                }

                if (dorrivioSong1 != null)
                {
                    var orig_set_folder = new FileInfo(dorrivioSong1.SongDataFilename).Directory.FullName;

                    sNewFile = orig_set_folder + @"\TextFiles" + @"\" + sOrigFilename;
                    if (File.Exists(sNewFile)) { return sNewFile; }

                    sNewFile = orig_set_folder + @"\" + sOrigFilename;
                    if (File.Exists(sNewFile)) { return sNewFile; }
                }

                sNewFile = AppConfig.BTWUserFolder + @"\" + sOrigFilename;
                if (File.Exists(sNewFile)) { return sNewFile; }

                sNewFile = AppConfig.BTWSongsFolder + @"\" + sOrigFilename;
                if (File.Exists(sNewFile)) { return sNewFile; }

                sNewFile = AppConfig.BTWAudioFilesFolder + @"\" + sOrigFilename;
                if (File.Exists(sNewFile)) { return sNewFile; }


            }
            catch (Exception exception)
            {
                MessageBox.Show("Error: " + exception.Message, "Audio File Error...");
            }

            return "";
        }

        private void TxtTempo_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtTempo.IsEnabled)
            {
            }
        }
        /// <summary>
        /// Commits the typed tempo when the box loses focus. Text that doesn't parse as a number
        /// leaves the tempo unchanged.
        /// </summary>
        private void TxtTempo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTempo.IsEnabled)
            {
                Double d;
                if (double.TryParse(txtTempo.Text, out d))
                {

                    SetTempo(d); 
             
                }
            }
        }



        /// <summary>
        /// Return commits the tempo the same way as leaving the box.
        /// </summary>
        private void txtTempo_KeyUp(object sender, KeyEventArgs e)
        {
            if (txtTempo.IsEnabled)
            {
                if (e.Key == Key.Return)
                {
                    Double d;
                    if (double.TryParse(txtTempo.Text, out d))
                    {

                        SetTempo(d);

                    }
                }
            }
        }

        /// <summary>
        /// The step buttons go through SetTempo, so they are clamped and undoable. At 1000,
        /// pressing up stays at 1000.
        /// </summary>
        private void CmdUpTempo_Click(object sender, RoutedEventArgs e)
        {

            SetTempo(dorrivioSong1.Tempo + 1); 
        }

        private void CmdDownTempo_Click(object sender, RoutedEventArgs e)
        {
            SetTempo(dorrivioSong1.Tempo - 1); 
        }

        /// <summary>
        /// Applies a tempo to the song and the DMX sequencer, with clamping, an undo snapshot and a
        /// UI refresh.
        /// </summary>
        private void SetTempo(Double Tempo)
        {
            // Clamps to the range 8 to 1000: 5 becomes 8, 1200 becomes 1000, and 120 passes
            // through.
            Tempo = Tempo < 8   ? 8   : Tempo;
            Tempo = Tempo > 1000 ? 1000 : Tempo;


            // The copy is taken before the change, so undo restores the previous tempo. Each new
            // edit replaces the snapshot, so only the last change can be undone.
            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.Tempo;
            mnuUndo.Header = "Undo Tempo Change";
            mnuUndo.IsEnabled = true;

            dorrivioSong1.SetTempo(Tempo);

            dorrivioDMXSeq1.Tempo = Tempo;
            
            
            // The box is disabled while the formatted value is written so the tempo handlers,
            // which act only when it's enabled, ignore this update. 120 is shown as 120.00.
            txtTempo.IsEnabled = false;
                txtTempo.Text = Tempo.ToString("0.00");
            txtTempo.IsEnabled = true;

            // The DMX key frame cursors are reset after the tempo change.
            ResetDMXKeyFrameCursorAll();

            SongSaveNeeded(true);
        }

        private void txtSongName_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Commits the name only if it differs from the song's, so tabbing through the box creates
        /// no undo entry and no unsaved flag.
        /// </summary>
        private void txtSongName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtSongName.IsEnabled)
            {
               
                if (txtSongName.Text != dorrivioSong1.SongName)
                {
                    SetSongName(txtSongName.Text);
                }
            }
        }

        private void txtSongName_KeyUp(object sender, KeyEventArgs e)
        {
            if (txtSongName.IsEnabled)
            {
               
                if (e.Key == Key.Return)
                {
                    if (txtSongName.Text != dorrivioSong1.SongName)
                    {
                        SetSongName(txtSongName.Text);
                    }
                }
            }
        }


        /// <summary>
        /// Takes an undo snapshot, then writes the name to both the song and the box so the two
        /// stay the same.
        /// </summary>
        private void SetSongName(string sSongName)
        {

            songUndo = new dorrivioBTWSong(dorrivioSong1);
            undoMode = dorrivioUndoMode.SongName;

            mnuUndo.Header = "Undo Song Name Change";
            mnuUndo.IsEnabled = true;



            dorrivioSong1.SongName = sSongName;
            txtSongName.Text = sSongName;


            SongSaveNeeded(true);
        }

        /// <summary>
        /// Stores the song dirty flag and shows it through the name box colour: the configured
        /// alert colour while unsaved, black once saved.
        /// </summary>
        private void SongSaveNeeded(Boolean bSaveNeeded)
        {
            isSaveNeeded = bSaveNeeded;
            if (isSaveNeeded)
            {
                txtSongName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(AppConfig.TextColorAlertR,AppConfig.TextColorAlertG,AppConfig.TextColorAlertB));
            }
            else
            {

                txtSongName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            }
        }




        /// <summary>
        /// Default layout for a first run: nearly the full work area with a 10-pixel margin on each
        /// side. The result is then stored in the settings as the main window rectangle.
        /// </summary>
        private void initNewMainWindowRect()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Left = 10;
            this.Top = 0;
            this.Width = SystemParameters.MaximizedPrimaryScreenWidth - 20;
            this.Height = SystemParameters.MaximizedPrimaryScreenHeight - 40;
            AppConfig.CaptureMainWindowEM(this);

        }

        /// <summary>
        /// Restores window geometry, audio device, volume, panel sizes and pop-out placement from a
        /// named settings set, or sets up defaults when the name is empty. It then fills the
        /// settings tabs and resets undo.
        /// </summary>
        private void applyAppConfig()
        {
            if (AppConfig.AppConfigName != "")
            {
                base.Left = AppConfig.MainWindowRectEM.Left;
                base.Top = AppConfig.MainWindowRectEM.Top;
                base.Width = AppConfig.MainWindowRectEM.Width;
                base.Height = AppConfig.MainWindowRectEM.Height;
                base.WindowState = AppConfig.MainWindowStateEM;

                base.Visibility = AppConfig.MainWindowVisibleEM;

                setAudioPanelSize(AppConfig.AudioPanelGridLength);

                

                // Device indices can shift between sessions, so the saved index is trusted only if
                // its name still matches. Otherwise the list is scanned by name, and device 0 is
                // used if there is no match.
                if (cmbAudioDevice.Items.Count > 0)
                {
                    var appAudioName = getDeviceName(AppConfig.AudioDeviceIndex);

                    if (AppConfig.AudioDeviceName == appAudioName)
                    {
                        SelectAudioDevice(AppConfig.AudioDeviceIndex);
                    }
                    else
                    {
                        var Found = false;
                        // The loop doesn't stop at a match, so if several devices share the saved
                        // name the last one is selected.
                        for (int i = 0; i < cmbAudioDevice.Items.Count; i++)
                        {
                            var sTmpName = getDeviceName(i);
                            if (AppConfig.AudioDeviceName == sTmpName)
                            {
                                SelectAudioDevice(i);
                                Found = true;
                            }
                        }
                        if (!Found)
                        {
                            SelectAudioDevice(0);
                        }
                    }
                }

                SetAudioVolume(AppConfig.AudioVolume);

                setRTFPanelSize(AppConfig.RTFPanelGridLengthEM);

                dorrivioWinEditRTFPopOut1.Left = AppConfig.RTFPopOutWindowRectEM.Left;
                dorrivioWinEditRTFPopOut1.Top = AppConfig.RTFPopOutWindowRectEM.Top;
                dorrivioWinEditRTFPopOut1.Width = AppConfig.RTFPopOutWindowRectEM.Width;
                dorrivioWinEditRTFPopOut1.Height = AppConfig.RTFPopOutWindowRectEM.Height;
            }
            else
            {
                initNewMainWindowRect();
                SelectAudioDevice(0);
                SetAudioVolume(AppConfig.AudioVolume);
            }

            // The settings name box is disabled while filled so its handler doesn't treat the
            // loaded value as an edit.
            txtSettingsName.IsEnabled = false;
            txtSettingsName.Text = AppConfig.AppConfigName;
            txtSettingsName.IsEnabled = true;

            // Each settings tab is filled from the configuration. The gamepad is set up last of
            // these, and then undo is cleared for a fresh session.
            ApplyAppConfig_RTFTimeline();
            ApplyAppConfig_RTFCurrentTextLine();
            ApplyAppConfig_RTFTargetScrollPos();
            ApplyAppConfig_FontSizeLimits();
            ApplyAppConfig_UserFileFolders();
            ApplyAppConfig_DMXSetup();
            ApplyAppConfig_Gamepad();

            undoMode = dorrivioUndoMode.None;
            mnuUndo.Header = "No Undo Available";
            mnuUndo.IsEnabled = false;

        }


        private void ApplyAppConfig_Gamepad()
        {
            initGamepad();
        }


        /// <summary>
        /// Rebuilds the DMX settings tab: controller types, detected controllers, venue settings,
        /// device list, signal speed and brightness.
        /// </summary>
        private void ApplyAppConfig_DMXSetup()
        {
            cmbDMXControllerType.Items.Clear();

            dorrivioDMX.DMX_TYPE Option1 = dorrivioDMX.DMX_TYPE.OPEN_DMX;
            cmbDMXControllerType.Items.Add(Option1);

            dorrivioDMX.DMX_TYPE Option3 = dorrivioDMX.DMX_TYPE.ENTTEC_DMX_PRO;
            cmbDMXControllerType.Items.Add(Option3);


            // Lists the two supported controller types and selects the first one before the
            // controllers are enumerated and the venue settings are applied. The combo is disabled
            // so its handler doesn't store this default over the saved controller type.
            cmbDMXControllerType.IsEnabled = false;
            cmbDMXControllerType.SelectedIndex = 0;


            enumerateDMXControllers();

            applyVenueDMXSettings();

            
           txtDMXVenueName.IsEnabled = false;
           txtDMXVenueName.Text = AppConfig.DMX.sDMXVenueName;
           txtDMXVenueName.IsEnabled = true;


            // The channel list is emptied and the grid unbound before the device list is updated.
            DMXChannelList.Clear();
            dtgDMXChannels.ItemsSource = null;

            _updateDMXDeviceList();

            initSignalSpeedComboBox(AppConfig.DMX.iSignalSpeed);


            setDMXBrightness(AppConfig.DMX.DMXBrightness);
        }




        /// <summary>
        /// The slider shows the stored factor as a percentage, so 0.5 appears as 50, the middle of
        /// the text area.
        /// </summary>
        private void ApplyAppConfig_RTFTargetScrollPos()
        {
            sldSettingsTextTargetScrollPos.IsEnabled = false;
            sldSettingsTextTargetScrollPos.Value = AppConfig.RTFScrollToScaleFactor * 100;
            sldSettingsTextTargetScrollPos.ToolTip = "Current Value = " + (AppConfig.RTFScrollToScaleFactor * 100).ToString("0") + "%  (0 = top / 25= middle of top half  / 50 = middle / 100 = bottom)";
            sldSettingsTextTargetScrollPos.IsEnabled = true;

        }


        /// <summary>
        /// Sets up the timeline marker settings: on/off, width, colour swatch and transparency.
        /// </summary>
        private void ApplyAppConfig_RTFTimeline()
        {
            chkSettingsShowRTFTimeLine.IsEnabled = false;
            if (AppConfig.isRTFTimeScaleLineOn)
            {
                chkSettingsShowRTFTimeLine.IsChecked = true;
            }
            else
            {
                chkSettingsShowRTFTimeLine.IsChecked = false;
            }
            chkSettingsShowRTFTimeLine.IsEnabled = true;


            txtSettingsTextRTFTimelineWidth.IsEnabled = false;
            txtSettingsTextRTFTimelineWidth.Text = AppConfig.RTFTimeScaleLineWidth.ToString("0.0");
            txtSettingsTextRTFTimelineWidth.IsEnabled = true;


            // The swatch is drawn fully opaque so it shows only the hue. The stored alpha appears
            // separately on the transparency slider.
            Brush newBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (Byte)AppConfig.RTFTimeScaleLineR, (Byte)AppConfig.RTFTimeScaleLineG, (Byte)AppConfig.RTFTimeScaleLineB));
            btnRTFTimelineColor.Background = newBrush;

            sldSettingsTextRTFTimelineTrans.IsEnabled = false;

            // Alpha is turned into a transparency percentage: 255 gives 0 (opaque), 0 gives 100,
            // and 128 gives 49.8, shown as 50.
            Double dSlideUI = (1 - AppConfig.RTFTimeScaleLineA / 255d) * 100; //Value in percentage
            sldSettingsTextRTFTimelineTrans.Value = dSlideUI;
            sldSettingsTextRTFTimelineTrans.ToolTip = "Current Value = " + dSlideUI.ToString("0") + "%  (0 = opaque / 100 = transparent)";
            sldSettingsTextRTFTimelineTrans.IsEnabled = true;

        }

        /// <summary>
        /// Same layout as the timeline settings, for the highlight of the current text line.
        /// </summary>
        private void ApplyAppConfig_RTFCurrentTextLine()
        {
            chkSettingsHighlightCurrentText.IsEnabled = false;
            if (AppConfig.isRTFCurrentTextLineOn)
            {
                chkSettingsHighlightCurrentText.IsChecked = true;
            }
            else
            {
                chkSettingsHighlightCurrentText.IsChecked = false;
            }
            chkSettingsHighlightCurrentText.IsEnabled = true;


            txtSettingsCurrentTextLineWidth.IsEnabled = false;
            txtSettingsCurrentTextLineWidth.Text = AppConfig.RTFCurrentTextLineWidth.ToString("0.0");
            txtSettingsCurrentTextLineWidth.IsEnabled = true;


            Brush newBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (Byte)AppConfig.RTFCurrentTextLineR, (Byte)AppConfig.RTFCurrentTextLineG, (Byte)AppConfig.RTFCurrentTextLineB));
            btnRTFCurrentTextLineColor.Background = newBrush;

            sldSettingsRTFCurrentTextLineTrans.IsEnabled = false;

            Double dSlideUI = (1 - AppConfig.RTFCurrentTextLineA / 255d) * 100; //Value in percentage
            sldSettingsRTFCurrentTextLineTrans.Value = dSlideUI;
            sldSettingsRTFCurrentTextLineTrans.ToolTip = "Current Value = " + dSlideUI.ToString("0") + "%  (0 = opaque / 100 = transparent)";
            sldSettingsRTFCurrentTextLineTrans.IsEnabled = true;
        }

        /// <summary>
        /// Font limits are shown with one decimal place, so 12 appears as 12.0.
        /// </summary>
        private void ApplyAppConfig_FontSizeLimits()
        {
            txtSettingsMinFontSize.IsEnabled = false;
            txtSettingsMinFontSize.Text = AppConfig.MinFontHeight.ToString("0.0");
            txtSettingsMinFontSize.IsEnabled = true;


            txtSettingsMaxFontSize.IsEnabled = false;
            txtSettingsMaxFontSize.Text = AppConfig.MaxFontHeight.ToString("0.0");
            txtSettingsMaxFontSize.IsEnabled = true;
        }

        /// <summary>
        /// Shows the folders that the song, audio and text file searches above look through, each
        /// box disabled while it is written.
        /// </summary>
        private void ApplyAppConfig_UserFileFolders()
        {
            txtSettingsBTWUserFolder.IsEnabled = false;
            txtSettingsBTWUserFolder.Text = AppConfig.BTWUserFolder;
            txtSettingsBTWUserFolder.IsEnabled = true;

            txtSettingsBTWUserSongsFolder.IsEnabled = false;
            txtSettingsBTWUserSongsFolder.Text = AppConfig.BTWSongsFolder;
            txtSettingsBTWUserSongsFolder.IsEnabled = true;

            txtSettingsBTWUserAudioFolder.IsEnabled = false;
            txtSettingsBTWUserAudioFolder.Text = AppConfig.BTWAudioFilesFolder;
            txtSettingsBTWUserAudioFolder.IsEnabled = true;

            txtSettingsBTWUserTextFolder.IsEnabled = false;
            txtSettingsBTWUserTextFolder.Text = AppConfig.BTWTextFilesFolder;
            txtSettingsBTWUserTextFolder.IsEnabled = true;
        }

    }
}
