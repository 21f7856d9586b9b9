using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace BackingTrackWorkstation
{
    public partial class dorrivioWinPerformanceMain : Window
    {

        private void dtgSetlist_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            dorrivioSetlistSongInfo song_info = (dorrivioSetlistSongInfo)e.Row.DataContext;
            bool good = true;

            // Highlight row color based on whether all files are present or not:
            // Red: origination file not present, alternate file not present
            // Yellow: origination file not present, alternate file present
            // White : origination file present and all song files present

            if (!song_info.OrigSongFileFound)
            {
                // Each file type is checked in turn: song, audio, text. The first one missing in
                // both places sets red and returns at once; if it has an alternate, the row goes
                // yellow and checking goes on.
                good = false;
                if (!song_info.AltSongFileFound)
                {
                    e.Row.Background = new SolidColorBrush(Colors.Red);
                    return;
                }
                else
                {
                    e.Row.Background = new SolidColorBrush(Colors.LightYellow);
                }
            }
            if (!song_info.OrigAudioFileFound)
            {
                good = false;
                if (!song_info.AltAudioFileFound)
                {
                    e.Row.Background = new SolidColorBrush(Colors.Red);
                    return;
                }
                else
                {
                    e.Row.Background = new SolidColorBrush(Colors.LightYellow);
                }
            }
            if (!song_info.OrigTextFileFound)
            {
                good = false;
                if (!song_info.AltTextFileFound)
                {
                    e.Row.Background = new SolidColorBrush(Colors.Red);
                    return;
                }
                else
                {
                    e.Row.Background = new SolidColorBrush(Colors.LightYellow);
                }
            }
            // Paint row white if OK
            if (good)
            {
                // White only when the original song, audio and text files were all found.
                e.Row.Background = new SolidColorBrush(Colors.White);
            }

        }

        private void dtgSetlist_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Reset focus to play/pause control button.
            btnPlay.Focus();
        }

        private void selectNextSong()
        {
            if (dorrivioSetlist1.NumSongs < 1)
            {
                return;
            }

            int selIdx = dtgSetlist.SelectedIndex;
            // Stays on the last row; there is no wrap-around to the first.
            if (selIdx < dorrivioSetlist1.NumSongs - 1)
            {
                selIdx++;
            }

            dtgSetlist.SelectedIndex = selIdx;
        }

        private void selectPrevSong()
        {
            if (dorrivioSetlist1.NumSongs < 1)
            {
                return;
            }

            int selIdx = dtgSetlist.SelectedIndex;
            // Stays on the first row; with no selection the index is -1 and is set back unchanged.
            if (selIdx > 0)
            {
                selIdx--;
            }

            dtgSetlist.SelectedIndex = selIdx;
        }

        private void findSetListLinks()
        {
            // Find all links from the setlist to song and file folders linked to the setlist via relative and absolute paths.
            // Files associated with a setlist can be in a setlist folder that is a different user folder (current folder is this AppConfig.BTWUserFolder).
            // As long as that other user folder is present, the setlist and song and file links (via relative paths) will be able to be found out.
            // Files associated with a setlist can be in the same song and file folders as currently specified.

            // Set A:  setlist folder: <Documents>\BackingTracking\BTW User Folders\Rock
            // Set B:  setlist folder: <Documents>\BackingTracking\BTW User Folders\Funk

            // Set A: contains links to songs and associated files (audio and text) contained in Set A setlist folder structure (all associated files present)
            // Set B: contains links to the exact same songs and associated files (audio and text) contained in Set A setlist folder structure 
            //        but Set B's folder structure may NOT contain the actual song and associated audio and text files as in the Set A.

            //  song files & folders for setlist folder in Set A:
            //        <Documents>\BackingTracking\BTW User Folders\Rock\BTW_Songs\SongFilenames & Folders
            //        <Documents>\BackingTracking\BTW User Folders\Rock\AudioFiles\AudioFilenames & Folders
            //        <Documents>\BackingTracking\BTW User Folders\Rock\TextFiles\TextFilenames & Folders

            //  song files & folders for setlist folder in Set B:
            //        <Documents>\BackingTracking\BTW User Folders\Funk\BTW_Songs\SongFilenames & Folders
            //        <Documents>\BackingTracking\BTW User Folders\Funk\AudioFiles\AudioFilenames & Folders
            //        <Documents>\BackingTracking\BTW User Folders\Funk\TextFiles\TextFilenames & Folders
            //  But, for example,  
            //        <Documents>\BackingTracking\BTW User Folders\Funk\BTW_Songs 
            //   may not be present causing song links to point to to links in 
            //        <Documents>\BackingTracking\BTW User Folders\Rock\BTW_Songs\SongFilenames & Folders

            // When Set B is loaded, we want to check links in Set B's setlist folder for the most specific song and file links first
            // so that Set B song links point to Set B song files even if they don't exist and it is OK.




            if (!File.Exists(dorrivioSetlist1.SetlistFilename))
            {
                // Stops before FileInfo below, which needs the setlist file to exist to give its
                // folder and name.
                MessageBox.Show("Setlist File Not Found Error");
                return;
            }


            string newUserFolder = "";
            string newSetlistFileOnly = "";

            if (File.Exists(dorrivioSetlist1.SetlistFilename))
            {
                FileInfo fi = new FileInfo(dorrivioSetlist1.SetlistFilename);
                newUserFolder = fi.Directory.FullName;
                newSetlistFileOnly = fi.Name;
            }


            // Check to see if a separate user folder needs to be loaded to find the setlist files.

            bool changedUserFolder = false;
            // The setlist's own folder is treated as its user folder; a mismatch asks whether to
            // switch to it.
            if (newUserFolder != AppConfig.BTWUserFolder)
            {
                // user folder is different than the new setlist folder that was loaded.

                // User folder different than new setlist folder.
                MessageBoxResult result = MessageBox.Show(
                        dorrivioSetlist1.SetlistName + " is not in the current user folder. Do you want to change the user folder to the same folder as " + dorrivioSetlist1.SetlistName + "?",
                        "Change User Folder?",
                        MessageBoxButton.YesNoCancel);

                // Cancel aborts with no link changes; No goes on checking links without changing
                // the user folder.
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    // Change the user folder and reload the setlist to fix all links.
                    dorrivioSetlist1.SetlistFilename = newUserFolder + "\\" + newSetlistFileOnly;
                    AppConfig.SetBTWUserFolder(newUserFolder);
                    changedUserFolder = true;
                }
            }



            // Fix setlist links to absolute paths
            if (dorrivioSetlist1.NumSongs > 0)
            {
                for (int isong = 0; isong < dorrivioSetlist1.NumSongs; isong++)
                {
                    // Song numbers are 1-based here, while the list is indexed from 0.
                    dorrivioSetlistSongInfo song_info = new dorrivioSetlistSongInfo(isong + 1,
                                                                          dorrivioSetlist1.SongDataFilenames[isong],
                                                                          AppConfig,
                                                                          newUserFolder);

                    if (!song_info.OrigSongFileFound)
                    {
                        // original song file isn't present.
                        if (song_info.AltSongFileFound)
                        {
                            // alternative song file path is present.
                            if (changedUserFolder)
                            {
                                // Change absolute path to the path found.
                                // Relative path will automatically be changed during save based on relative paths to current user folder.
                                dorrivioSetlist1.SongDataFilenames[isong] = song_info.FoundSongFilename;
                            }
                        }
                    }


                }
            }


        }




        private bool loadBTWSongFile(string filename)
        {
            //
            //   LoadBTWSongFile:
            //
            //   This functions loads a BTW Song file using the song filename, audio and 
            //   text files are located in their respective support folders.
            //   Audio and text files can be in either the same or a different folder as the song
            //   as long as the audio and text support folders in the song define their respective
            //   paths.
            //
            //   This function will update any relative and absolute paths for the song, session, 
            //   setlist, and user folders all using the new song file as the root reference for all
            //   relative path changes.
            //

            // Step 1: Read Song file and load all meta data
            if (!autoloadBTWSongFile(filename))
            {
                // If the song file itself cannot be found or loaded, no audio or text load is
                // tried and the file paths are left as they are.
                return false;
            }

            // Step 2: Load Audio File.
            bool success = true;
            // A missing or failed audio load clears playbackReady, which halts the scroll and
            // overlay methods; a failed text load only sets the return value.
            if (!autoloadAudioFile(dorrivioSong1))
            {
                success = false;
                playbackReady = false;
            }

            // Step 3: Load RTF File
            if (!autoloadTextFile(dorrivioSong1))
            {
                success = false;
            }

            // Runs even after partial failure, so paths found for the parts that loaded are kept.
            updateFilePaths();
            return success;
        }

        private bool autoloadBTWSongFile(string sFilename)
        {
            string sNewFile = getBTWSongFile(sFilename);

            // An empty string from getBTWSongFile means not found; the lookup also gives empty
            // after showing any exception.
            if (sNewFile == "")
            {
                return false;
            }

            if (dorrivioSong1.Load(sNewFile))
            {
                // The file has been loaded successfully.
                dorrivioSong1.SongDataFilename = sNewFile;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the stored path first, then the same file name in each fallback folder in a fixed
        /// order, returning the first that exists. The order decides which copy wins when a name
        /// appears in more than one folder.
        /// </summary>
        private string getBTWSongFile(string sOrigFile)
        {
            try
            {
                if (File.Exists(sOrigFile))
                {
                    return sOrigFile;
                }

                // Get the existing file name only, no path, to see if it has been moved to a support folder.
                string sOrigFileOnly = new FileInfo(sOrigFile).Name;

                // Look in default song folder
                string sNewFile = AppConfig.BTWSongsFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }


                if (dorrivioSetlist1 != null)
                {
                    // Look in the setlist song folder
                    string sSetlistFolder = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;
                    sNewFile = sSetlistFolder + "\\BTW_Songs\\" + sOrigFileOnly;
                    if (File.Exists(sNewFile))
                    {
                        return sNewFile;
                    }

                    // Look in setlist folder itself...
                    sNewFile = sSetlistFolder + "\\" + sOrigFileOnly;
                    if (File.Exists(sNewFile))
                    {
                        return sNewFile;
                    }
                }


                // Look in top level user folder.
                sNewFile = AppConfig.BTWUserFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }


                // Look in default audio folder...
                sNewFile = AppConfig.BTWAudioFilesFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }


                // Look in default text folder...
                sNewFile = AppConfig.BTWTextFilesFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }
            }
            catch (Exception e)
            {
                // File could not be loaded for some reason....
                MessageBox.Show("Error: " + e.Message, "Song File Error...");
            }

            return "";
        }

        private bool autoloadAudioFile(dorrivioBTWSong dorrivioBTWSong1)
        {
            string sNewFile = getAudioFile(dorrivioBTWSong1.AudioFilename);

            if (sNewFile == "")
            {
                return false;
            }

            if (LoadAudioFile(sNewFile))
            {
                // The file has been loaded successfully.
                dorrivioSong1.AudioFilename = sNewFile;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Search order: stored path, default audio folder, setlist AudioFiles and setlist folder,
        /// song AudioFiles and song folder, then user, songs and text folders.
        /// </summary>
        private string getAudioFile(string sOrigFile)
        {
            try
            {
                if (File.Exists(sOrigFile))
                {
                    return sOrigFile;
                }

                // Get the existing file name only, no path, to see if it has been moved to a support folder.
                string sOrigFileOnly = new FileInfo(sOrigFile).Name;

                // Look in default audio folder...

                string sNewFile = AppConfig.BTWAudioFilesFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }


                if (dorrivioSetlist1 != null)
                {
                    // Look in the setlist folder and associated audio sub folder
                    string sSetlistFolder = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;

                    sNewFile = sSetlistFolder + "\\AudioFiles\\" + sOrigFileOnly;
                    if (File.Exists(sNewFile))
                    {
                        return sNewFile;
                    }

                    // Look in setlist folder itself...
                    sNewFile = sSetlistFolder + "\\" + sOrigFileOnly;
                    if (File.Exists(sNewFile))
                    {
                        return sNewFile;
                    }
                }


                if (dorrivioSong1 != null)
                {

                    // Look in the song folder and associated audio sub folder
                    string sSongFolder = new FileInfo(dorrivioSong1.SongDataFilename).Directory.FullName;

                    sNewFile = sSongFolder + "\\AudioFiles\\" + sOrigFileOnly;
                    if (File.Exists(sNewFile))
                    {
                        return sNewFile;
                    }

                    // Look in song folder itself...
                    sNewFile = sSongFolder + "\\" + sOrigFileOnly;
                    if (File.Exists(sNewFile))
                    {
                        return sNewFile;
                    }
                }


                // Look in top level user folder.
                sNewFile = AppConfig.BTWUserFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }



                // Look in default song folder
                sNewFile = AppConfig.BTWSongsFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }



                // Look in default text folder...
                sNewFile = AppConfig.BTWTextFilesFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }

            }
            catch (Exception e)
            {
                // File could not be loaded for some reason....
                MessageBox.Show("Error: " + e.Message, "Audio File Error...");
            }

            return "";
        }


        private bool autoloadTextFile(dorrivioBTWSong dorrivioBTWSong1)
        {

            string sNewFile = getTextFile(dorrivioBTWSong1.TextFilename);

            if (sNewFile == "")
            {
                return false;
            }

           
            if (importRTF(sNewFile))
            {
                // The file has been loaded successfully.
                dorrivioSong1.TextFilename = sNewFile;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same search as getAudioFile, but it looks in TextFiles subfolders and checks the audio
        /// folder last.
        /// </summary>
        private string getTextFile(string sOrigFile)
        {
            try
            {
                if (File.Exists(sOrigFile))
                {
                    return sOrigFile;
                }

                // Get the existing file name only, no path, to see if it has been moved to a support folder.
                string sOrigFileOnly = new FileInfo(sOrigFile).Name;

                // Look in default text folder...
                string sNewFile = AppConfig.BTWTextFilesFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }



                if (dorrivioSetlist1 != null)
                {
                    // Look in the setlist folder and associated text sub folder
                    string sSetlistFolder = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;

                    sNewFile = sSetlistFolder + "\\TextFiles\\" + sOrigFileOnly;
                    if (File.Exists(sNewFile))
                    {
                        return sNewFile;
                    }

                    // Look in setlist folder itself...
                    sNewFile = sSetlistFolder + "\\" + sOrigFileOnly;
                    if (File.Exists(sNewFile))
                    {
                        return sNewFile;
                    }
                }


                if (dorrivioSong1 != null)
                {

                    // Look in the song folder and associated text sub folder
                    string sSongFolder = new FileInfo(dorrivioSong1.SongDataFilename).Directory.FullName;

                    sNewFile = sSongFolder + "\\TextFiles\\" + sOrigFileOnly;
                    if (File.Exists(sNewFile))
                    {
                        return sNewFile;
                    }

                    // Look in song folder itself...
                    sNewFile = sSongFolder + "\\" + sOrigFileOnly;
                    if (File.Exists(sNewFile))
                    {
                        return sNewFile;
                    }
                }


                // Look in top level user folder.
                sNewFile = AppConfig.BTWUserFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }



                // Look in default song folder
                sNewFile = AppConfig.BTWSongsFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }



                // Look in default audio folder...
                sNewFile = AppConfig.BTWAudioFilesFolder + "\\" + sOrigFileOnly;
                if (File.Exists(sNewFile))
                {
                    return sNewFile;
                }


            }
            catch (Exception e)
            {
                // File could not be loaded for some reason....
                MessageBox.Show("Error: " + e.Message, "Audio File Error...");
            }

            return "";
        }



        private void updateSongInfo_All()
        {
            // Set new text background color
            SetRTFBackgroundColor(dorrivioSong1.TextBackgroundColor);
        }




        // Set primary text window background color
        public void SetRTFBackgroundColor(Color color1)
        {
            Brush brush1 = new SolidColorBrush(color1);
            if (rtfBox1 != null)
            {
                rtfBox1.Background = new SolidColorBrush(color1);
            }

            // Update pop out window if it is showing.
            if ((AppConfig.IsRTFPopOutWindowShownPM) && (dorrivioWinPerformanceRTFPopout1 != null))
            {
                dorrivioWinPerformanceRTFPopout1.SetRTFBackgroundColor(color1);
            }

            AppConfig.RTFBackgroundR = color1.R;
            AppConfig.RTFBackgroundG = color1.G;
            AppConfig.RTFBackgroundB = color1.B;
        }



        //
        // Rich Text Functions
        //



        private void initRtfBox()
        {
            // Remove margin of first paragraph.
            Block firstBlock = rtfBox1.Document.Blocks.First();
            firstBlock.Margin = new Thickness(0);

            // Set initial text and background colors.
            SetRTFTextColor(Color.FromRgb(AppConfig.RTFTextColorR,
                AppConfig.RTFTextColorG,
                AppConfig.RTFTextColorB));

            SetRTFBackgroundColor(Color.FromRgb(AppConfig.RTFBackgroundR,
                AppConfig.RTFBackgroundG,
                AppConfig.RTFBackgroundB));



            // Initialize canvas that has our lines on it.
            cnvRTF.Children.Clear();

            // Add line for use as time scale in RTF Window
            RTFTimeScaleLine = new Line();
            SetRTFTimeScaleLineProperties();
            RTFTimeScaleLine.X1 = 0;
            RTFTimeScaleLine.Y1 = 0;
            RTFTimeScaleLine.X2 = 0;
            RTFTimeScaleLine.Y2 = 0;
            RTFTimeScaleLine.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(RTFTimeScaleLine);


            // Add line for use as current text line highlighter in RTF Window
            RTFCurrentLineTop = new Line();
            RTFCurrentLineBottom = new Line();
            SetRTFCurrentTextLineProperties();
            RTFCurrentLineTop.X1 = 0;
            RTFCurrentLineTop.Y1 = 0;
            RTFCurrentLineTop.X2 = 0;
            RTFCurrentLineTop.Y2 = 0;
            RTFCurrentLineTop.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(RTFCurrentLineTop);
            // Add bottom line too.
            RTFCurrentLineBottom.X1 = 0;
            RTFCurrentLineBottom.Y1 = 0;
            RTFCurrentLineBottom.X2 = 0;
            RTFCurrentLineBottom.Y2 = 0;
            RTFCurrentLineBottom.Visibility = Visibility.Hidden;
            cnvRTF.Children.Add(RTFCurrentLineBottom);

        }

        public void SetRTFTextColor(Color color1)
        {
            // Set default text and background colors.
            Brush brush1 = new SolidColorBrush(color1);
            if (rtfBox1 != null)
            {
                if (rtfBox1.Document.Blocks.Count < 1)
                {
                    // No text...so this sets the default color.
                    rtfBox1.Foreground = brush1;
                }
                else
                {
                    // Set selected text color, and the default color for text loaded later.
                    rtfBox1.Foreground = brush1;
                    rtfBox1.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, brush1);
                }
                // Make sure the rtf box is activated so the selection text color shows.
                rtfBox1.Focus();
            }

            AppConfig.RTFTextColorR = color1.R;
            AppConfig.RTFTextColorG = color1.G;
            AppConfig.RTFTextColorB = color1.B;

        }

        public void SetRTFTimeScaleLineProperties()
        {
            Brush brush = new SolidColorBrush(Color.FromArgb(AppConfig.RTFTimeScaleLineA,
                AppConfig.RTFTimeScaleLineR,
                AppConfig.RTFTimeScaleLineG,
                AppConfig.RTFTimeScaleLineB));
            RTFTimeScaleLine.Stroke = brush;
            RTFTimeScaleLine.StrokeThickness = AppConfig.RTFTimeScaleLineWidth;
            RTFTimeScaleLine.HorizontalAlignment = HorizontalAlignment.Center;
        }

        public void SetRTFCurrentTextLineProperties()
        {
            Brush brush = new SolidColorBrush(Color.FromArgb(AppConfig.RTFCurrentTextLineA,
                AppConfig.RTFCurrentTextLineR,
                AppConfig.RTFCurrentTextLineG,
                AppConfig.RTFCurrentTextLineB));
            RTFCurrentLineTop.Stroke = brush;
            RTFCurrentLineTop.StrokeThickness = AppConfig.RTFCurrentTextLineWidth;
            RTFCurrentLineTop.HorizontalAlignment = HorizontalAlignment.Center;
            RTFCurrentLineBottom.Stroke = brush;
            RTFCurrentLineBottom.StrokeThickness = AppConfig.RTFCurrentTextLineWidth;
            RTFCurrentLineBottom.HorizontalAlignment = HorizontalAlignment.Center;
        }

        private void ScrollRTFToKeyFrameTarget()
        {
            // Without a loaded audio file there is no playback time to follow.
            if (!playbackReady) return;

            TimeSpan dCurrentTime = GetCurrentPlaybackPosition();
            ScrollRTFToKeyFrameTarget(dCurrentTime);
        }

        private void ScrollRTFToKeyFrameTarget(TimeSpan CurrentTime)
        {
            if (!playbackReady) return;

            // At least two keyframes are needed to take a slope between them, and at least two
            // blocks for a current line and a next line.
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 2) return;
            if (rtfBox1.Document.Blocks.Count < 2) return;

            RichTextBox rtfbox = rtfBox1;

            // Playback time is clamped to the first and last keyframe times, so the scroll holds
            // at the first keyframe before it and at the last keyframe after it.
            if (CurrentTime.TotalSeconds < dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime.TotalSeconds)
            {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[0].StartTime;
            }
            if (CurrentTime.TotalSeconds > dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime.TotalSeconds)
            {
                CurrentTime = dorrivioSong1.TextKeyFrameList.KeyFrames[dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1].StartTime;
            }

            // Calculate target scroll location...

            // 1) find the last key frame
            int k1_idx = dorrivioSong1.TextKeyFrameList.GetKeyFrameIndex(CurrentTime);
            // 2) set k2 from the next keyframe (or last k1 key frame if already reached the end
            int k2_idx = (k1_idx < dorrivioSong1.TextKeyFrameList.NumKeyFrames - 1) ? (k1_idx + 1) : k1_idx;

            // 3) calculate slope based on time to line number difference between the two key frames.
            int k1_line = dorrivioSong1.TextKeyFrameList.KeyFrames[k1_idx].LineNumber;
            int k2_line = dorrivioSong1.TextKeyFrameList.KeyFrames[k2_idx].LineNumber;

            double k1_time_sec = dorrivioSong1.TextKeyFrameList.KeyFrames[k1_idx].StartTime.TotalSeconds;
            double k2_time_sec = dorrivioSong1.TextKeyFrameList.KeyFrames[k2_idx].StartTime.TotalSeconds;
            double time_diff_k2_k1_sec = k2_time_sec - k1_time_sec;

            int line_num_diff = k2_line - k1_line;
            // Starts as the plain time difference and is divided only when the line numbers
            // differ, so two keyframes on the same line never divide by zero.
            double time_per_line_slope = time_diff_k2_k1_sec;
            if (line_num_diff != 0)
            {
                time_per_line_slope = time_diff_k2_k1_sec / line_num_diff;
            }

            // 4) find current line number based on the time provided
            //    and next line down...its possible they will be the same one if close
            int line_num = dorrivioSong1.TextKeyFrameList.GetLineNumber(CurrentTime);
            // line_num_1 is the block after the current line; both are clamped to the last block
            // so ElementAt below stays in range, and on the last line the two become equal, so the
            // in-line offset adds nothing.
            int line_num_1 = line_num + 1;
            if (line_num >= rtfBox1.Document.Blocks.Count) { line_num = rtfBox1.Document.Blocks.Count - 1; }
            if (line_num_1 >= rtfBox1.Document.Blocks.Count) { line_num_1 = rtfBox1.Document.Blocks.Count - 1; }

            // 5) find time of line based on k1 time plus number of lines between k1 and curr line when multiplied by time per line
            double line_k1_time_sec = ((line_num - k1_line) * time_per_line_slope) + k1_time_sec;

            // 6) find time diff between current time and line k1 time
            double time_diff_curr_line_k1_sec = 0;
            // A zero slope leaves the in-line fraction at 0, so the scroll lands on the start of
            // the current line.
            if (time_per_line_slope != 0)
            {
                // Fraction of the way through the current line. Example: keyframes at 10 s on line
                // 4 and 20 s on line 9 give 2 s per line; at 13 s on line 5, line 5 starts at 12
                // s, so the fraction is (13 - 12) / 2 = 0.5.
                time_diff_curr_line_k1_sec = ((CurrentTime.TotalSeconds - line_k1_time_sec) / time_per_line_slope);
            }


            // 7) calculate scroll offset in pixels

            // Start of the current active line

            Rect start_line_rect = rtfbox.Document.Blocks.ElementAt(line_num).ContentStart.GetCharacterRect(LogicalDirection.Forward);

            // Start of the next line
            Rect next_line_rect = rtfbox.Document.Blocks.ElementAt(line_num_1).ContentStart.GetCharacterRect(LogicalDirection.Forward);

            // This is the position of the current play head in the current active line, which scrolled to the top of the view port
            double scroll_loc = start_line_rect.Top + rtfbox.VerticalOffset + ((next_line_rect.Top + rtfbox.VerticalOffset - (start_line_rect.Top + rtfbox.VerticalOffset)) * time_diff_curr_line_k1_sec);

            // Adjust scroll location UP by a fraction of the RTF view port height to see just above current frame to slightly ahead...
            scroll_loc = scroll_loc - (rtfBox1.ViewportHeight * AppConfig.RTFScrollToScaleFactor);

            Rect rtf_last_line_rect = rtfbox.Document.ContentEnd.GetCharacterRect(LogicalDirection.Backward);

            // Bottom of the rtf box content
            double rtf_last_line_pos = rtf_last_line_rect.Bottom + rtfbox.VerticalOffset;

            // Keep RTF box scroll within the rtf content end
            if (scroll_loc > rtf_last_line_pos)
            {
                scroll_loc = rtf_last_line_pos;
            }

            // Set autoscroll flag to tell auto scroll function that we are autoscrolling.
            isRTFAutoScrolling = true;
            // Set absolute position scroll
            rtfbox.ScrollToVerticalOffset(scroll_loc + rtfScrollAhead);

            // Clear autoscroll flag
            isRTFAutoScrolling = false;
        }



        private bool importRTF(string filename)
        {
            // RichTextField set with text and background color here as well...

            //import a text file into the text block
            if (loadRTF(filename))
            {
                // Update pop out window if it is showing...
                if (dorrivioWinPerformanceRTFPopout1 != null)
                {
                    // The pop-out window gets the same file whenever it exists, whether or not it
                    // is shown.
                    dorrivioWinPerformanceRTFPopout1.ImportRTF(filename);
                }

                TextFileLoaded(filename);
                return true;
            }

            return false;
        }

        public void TextFileLoaded(string filename)
        {
            // Auto-fit and invert run from RTFTimer1 once the new text has been laid out.
            if (dorrivioSetlist1.AutoFitTextToWidth || dorrivioSetlist1.InvertTextColors)
            {
                stkRTFStatus.Visibility = Visibility.Visible;
                RTFTimer1.Start();
            }
        }

        private bool loadRTF(string filename)
        {
            try
            {
                if (File.Exists(filename))
                {
                    // Set before the blocks are cleared and reset on both the normal and the
                    // exception paths.
                    isRTFUpdating = true;

                    rtfBox1.Document.Blocks.Clear();

                    // doc is now empty, load the file into the docment
                    TextRange tr = new TextRange(rtfBox1.Document.ContentStart, rtfBox1.Document.ContentEnd);

                    // The file was checked to exist above, and is only read.
                    using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        FileInfo fi = new FileInfo(filename);
                        // Only the extensions ".rtf" and ".txt", in any case, are loaded; any
                        // other extension leaves the document empty but still returns true.
                        if (fi.Extension.ToLower() == ".rtf")
                        {
                            tr.Load(fileStream, DataFormats.Rtf);
                        }
                        if (fi.Extension.ToLower() == ".txt")
                        {
                            tr.Load(fileStream, DataFormats.Text);
                        }

                        fileStream.Close();
                    }

                    isRTFUpdating = false;

                    // Update key frame text, if any key frames exist...
                    // The next lines in the file get scrolled up when the other one is deleted and so on...
                    // or cut/paste lines, etc.
                    RTFTextChanged();
                    return true;
                }
                else
                {
                    MessageBox.Show("Text File: " + filename, "Text File Does Not Exist...");
                    return false;
                }

            }
            catch (Exception e)
            {
                isRTFUpdating = false;
                MessageBox.Show("Could Not Import Text File." + " Error: " + e.Message, "Text File Read Error...");
            }

            return false;
        }




        private void RTFTextChanged()
        {
            // Returns while loadRTF is replacing the document, so keyframes are not realigned
            // against a half-loaded document.
            if (isRTFUpdating)
            {
                return;
            }

            bool warning_issued = false;

            //
            //  If a key frame's text line is moved and the old line text matches
            //  the line text where it was moved, then update the key frame to the
            //  new line number.
            //
            //  Detect dorrivioSong1.TextLineCount != rtfBox1.Document.Blocks.Count change and then update
            //  key frame line numbers to their appropriate changed line numbers.
            //

            RichTextBox rtfbox;
            if (AppConfig.IsRTFPopOutWindowShownPM)
            {
                rtfbox = rtfBox1;
            }
            else
            {
                rtfbox = rtfBox1;
            }

            if (rtfbox.Document.Blocks.Count < 1)
            {
                return;
            }

            // With no keyframes only the line count is recorded, which gives a base for the next
            // comparison.
            if (dorrivioSong1.TextKeyFrameList.NumKeyFrames < 1)
            {
                dorrivioSong1.TextLineCount = rtfbox.Document.Blocks.Count;
                return;
            }


            updateAutoAddedTextKeyFrames();


            // Same block count: the text is treated as edited in place, so each keyframe keeps its
            // line number and takes on that line's current text.
            if (rtfbox.Document.Blocks.Count == dorrivioSong1.TextLineCount)
            {
                // Text may have changed
                for (int kf_idx = 0; kf_idx < dorrivioSong1.TextKeyFrameList.NumKeyFrames; kf_idx++)
                {
                    int kf_line_num = dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineNumber;
                    string line_text = GetRTFLine(kf_line_num);
                    if (dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineText != line_text)
                    {
                        // text has changed for key frame linenum
                        dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineText = line_text;
                    }
                }
            }

            // More blocks than before: for a keyframe whose line text changed, search downward
            // from its old line for its stored text, up to the number of added lines plus one
            // further.
            if (rtfbox.Document.Blocks.Count > dorrivioSong1.TextLineCount)
            {
                // Text may have had lines inserted
                for (int kf_idx = 0; kf_idx < dorrivioSong1.TextKeyFrameList.NumKeyFrames; kf_idx++)
                {
                    int kf_line_num = dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineNumber;
                    string line_text = GetRTFLine(kf_line_num);
                    if (dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineText != line_text)
                    {
                        bool found_line = false;
                        // text has changed for key frame linenum, see if the old text matches the text ain a new rtf line...
                        for (int max = (rtfbox.Document.Blocks.Count - dorrivioSong1.TextLineCount + 1), idx = 0; idx <= max; idx++)
                        {
                            string new_line_text = GetRTFLine(kf_line_num + idx);
                            if (dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineText == new_line_text)
                            {
                                // Match...update key frame to point at the new rtf line...
                                dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineNumber = kf_line_num + idx;
                                found_line = true;
                                // Pushes idx past max to end the search at the first match.
                                idx = max + 1;
                            }
                        }

                        // With no match the keyframe keeps its line number but takes that line's
                        // new text, and the user gets one warning after all keyframes are checked.
                        if (!found_line)
                        {
                            dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineText = line_text;
                            warning_issued = true;
                        }

                    }
                }
            }

            // Fewer blocks than before: the same search, this time upward from the old line, up to
            // the number of removed lines plus one further.
            if (rtfbox.Document.Blocks.Count < dorrivioSong1.TextLineCount)
            {
                // Text may have had lines removed
                for (int kf_idx = 0; kf_idx < dorrivioSong1.TextKeyFrameList.NumKeyFrames; kf_idx++)
                {
                    int kf_line_num = dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineNumber;
                    string line_text = GetRTFLine(kf_line_num);
                    if (dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineText != line_text)
                    {
                        bool found_line = false;
                        // text has changed for key frame linenum, see if the old text matches the text ain a new rtf line...
                        for (int max = (dorrivioSong1.TextLineCount - rtfbox.Document.Blocks.Count + 1), idx = 0; idx <= max; idx++)
                        {
                            string new_line_text = GetRTFLine(kf_line_num - idx);
                            if (dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineText == new_line_text)
                            {
                                // Match...update kf_idx key frame to point at the new rtf line...
                                dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineNumber = kf_line_num - idx;
                                found_line = true;
                                idx = max + 1;
                            }
                        }

                        if (!found_line)
                        {
                            dorrivioSong1.TextKeyFrameList.KeyFrames[kf_idx].LineText = line_text;
                            warning_issued = true;
                        }
                    }
                }
            }

            if (warning_issued)
            {
                // When realignment fails, a pending text-keyframe undo is cleared and the menu
                // item disabled, since the keyframes no longer match the state the undo holds.
                if (undoMode == dorrivioUndoMode.TextKeyFrame)
                {
                    undoMode = dorrivioUndoMode.None;
                    mnuUndo.Header = "Undo";
                    mnuUndo.IsEnabled = false;

                }

                MessageBox.Show("One or more text key frames could not be automatically aligned to changed text. Check text key frames.");
            }


            // The stored line count is refreshed only at the end, after every branch has compared
            // against the old count.
            dorrivioSong1.TextLineCount = rtfbox.Document.Blocks.Count;
        }

        private void UpdateRTFOverlay()
        {
            // Hides the overlay when no audio is loaded, so old lines are not left on screen.
            if (!playbackReady)
            {
                HideRTFOverlay();
                return;
            }
            TimeSpan dCurrentTime = GetCurrentPlaybackPosition();
            UpdateRTFOverlay(dCurrentTime);
        }

    }

}
