/*
 * Manages the window's set list: loading and saving it through file dialogs, and adding, deleting
 * and reordering its songs. Two parallel structures are kept in step through every edit.
 * dorrivioSetlist1 holds the song file names that get saved, and SetlistSongInfoList holds one
 * display entry per song, numbered from 1 by SongIndex. dtgSetlist shows the entries of
 * SetlistSongInfoList as its rows. Each edit first copies the current set list into setlistUndo
 * and then marks it unsaved through SetlistSaveNeeded, which recolours the name box. Selecting a
 * row loads that song through loadSelectedSetlistSong, except while ReloadSetlist_All raises
 * isSetlistDatagridUpdating during a rebuild.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using NAudio.Wave;

namespace BackingTrackWorkstation
{
    /// <summary>
    /// Interaction logic for dorrivioWinPerformanceMain.xaml
    /// </summary>
    public partial class dorrivioWinPerformanceMain : Window
    {
        /// <summary>
        /// Asks about unsaved changes and then shows an open dialog based on the current file or a
        /// default folder. After a successful load it resets the grid, the dirty flag and undo,
        /// names an untitled set list after its file, and starts DMX when the configuration enables
        /// it.
        /// </summary>
        private void LoadSetlist()
        {
            // bLoading is true only while StopPlayback runs and is cleared right after it, so any
            // code that reads it during that call sees a load in progress.
            bLoading  = true ;
            StopPlayback() ;
            bLoading  = false;

            // Yes saves and then returns without opening the dialog, so the user has to choose
            // Load again. No falls through, and the load drops the edits. Cancel leaves everything
            // as it was.
            if( isSetlistSaveNeeded )
            {
                MessageBoxResult res = MessageBox.Show( "Changes have been made to the set list. Do you want to save the set list file?", "Save Set List Changes?", MessageBoxButton.YesNoCancel );
                if( res == MessageBoxResult.Yes )
                {
                    saveSetlist() ;
                    return;
                }
                else if( res == MessageBoxResult.Cancel )
                {
                    return;
                }
            }
            OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            openFileDialog1.Filter = dorrivioBTWConstants.BTWSetlistFileExtFilter;

            // Anything thrown while setting up the dialog is only reported, for example a
            // malformed stored path. The dialog still opens with whatever was set before the
            // throw.
            try
            {
                // If the current file exists, the dialog opens in that file's folder and suggests
                // its name. Otherwise it starts in the user folder, or in the program folder when
                // the user folder is missing, and suggests the set list name as the file name.
                if (File.Exists(dorrivioSetlist1.SetlistFilename))
                {
                    openFileDialog1.InitialDirectory = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;
                    String filename = System.IO.Path.GetFileNameWithoutExtension(dorrivioSetlist1.SetlistFilename);
                    openFileDialog1.FileName = filename + dorrivioBTWConstants.BTWSetlistFileExt;
                }
                else
                {
                    if( Directory.Exists(AppConfig.BTWUserFolder) )
                    {
                        openFileDialog1.InitialDirectory = AppConfig.BTWUserFolder;
                    }
                    else
                    {
                        openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    openFileDialog1.FileName = dorrivioSetlist1.SetlistName + dorrivioBTWConstants.BTWSetlistFileExt;
                }
            }
            catch (Exception e2)
            {
                MessageBox.Show("Error: " + e2.Message, "File Directory Error...");
            }

            bool? Result = openFileDialog1.ShowDialog();
            // The current set list is replaced by a new object before Load runs. A failed load
            // therefore leaves dorrivioSetlist1 as that new object while the grid still shows the old
            // rows.
            if (Result == true && loadSetlistFile(openFileDialog1.FileName) )
            {
                // Reached only when the dialog returned OK and the file loaded, because && skips
                // loadSetlistFile when the dialog is cancelled.
                ReloadSetlist_All();

                SetlistSaveNeeded(false) ;

                // The undo snapshot belongs to the previous set list, so undo is switched off and
                // the menu item is reset to its plain label.
                undoMode = dorrivioUndoMode.None;
                mnuUndo.Header               = "Undo";
                mnuUndo.IsEnabled            = false;

                // A set list that still has the default name takes its file name as its title; for
                // example, "Friday.abc" gives "Friday". An empty title leaves the name unchanged.
                if (dorrivioSetlist1.SetlistName == "New Setlist")
                {
                    String title = getSetlistTitle(dorrivioSetlist1.SetlistFilename);
                    if (title != "")
                    {
                        dorrivioSetlist1.SetlistName = title;
                        // The name box is disabled around every assignment made from code, here
                        // and throughout this window. Keep that pairing when setting its text.
                        this.txtSetlistName.IsEnabled = false;
                        this.txtSetlistName.Text = dorrivioSetlist1.SetlistName;
                        this.txtSetlistName.IsEnabled = true;
                    }
                }
                // DMX is started only if it is not already running. The default scene is sent
                // after every successful load while DMX is enabled in the configuration.
                if( AppConfig.DMX.bDMXon )
                {
                    if( ! bDMXon() )
                    {
                        startDMX() ;
                    }
                    ShowDefaultScene() ;
                }
                updateFilePaths();
            }

            // This also runs after a cancelled or failed load. When it changes the selection,
            // dtgSetlist_SelectionChanged loads the first song, which stops playback again.
            if( dtgSetlist.Items.Count > 0 )
            {
                dtgSetlist.SelectedIndex = 0 ;
            }
        }

        /// <summary>
        /// Returns false and leaves dorrivioSetlist1 as it was when Load fails. On success it swaps
        /// in the new object, records the path it came from and calls findSetListLinks.
        /// </summary>
        private bool loadSetlistFile(String filename)
        {
            // The current set list is replaced only once the file has loaded.
            dorrivioSetlist setlistLoaded = new dorrivioSetlist();
            if( ! setlistLoaded.Load(filename) )
            {
                return false;
            }
            dorrivioSetlist1 = setlistLoaded;
            // The path is set after Load, and later saves, title lookups and folder lookups all
            // use it.
            dorrivioSetlist1.SetlistFilename = filename;

            findSetListLinks();

            return true;
        }

        /// <summary>
        /// Loads a named file without a dialog. Unlike LoadSetlist, it does not stop playback, ask
        /// about unsaved changes, start DMX or call updateFilePaths. It selects the first row only
        /// when the load succeeds, and it returns whether the file loaded.
        /// </summary>
        public bool LoadSetlistFile(String filename)
        {
            if (loadSetlistFile(filename))
            {
                ReloadSetlist_All();

                SetlistSaveNeeded(false);

                undoMode = dorrivioUndoMode.None;
                mnuUndo.Header = "Undo";
                mnuUndo.IsEnabled = false;

                if (dorrivioSetlist1.SetlistName == "New Setlist")
                {
                    String title = getSetlistTitle(dorrivioSetlist1.SetlistFilename);
                    if (title != "")
                    {
                        dorrivioSetlist1.SetlistName = title;
                        this.txtSetlistName.IsEnabled = false;
                        this.txtSetlistName.Text = dorrivioSetlist1.SetlistName;
                        this.txtSetlistName.IsEnabled = true;
                    }

                }

                if (dtgSetlist.Items.Count > 0)
                {
                    dtgSetlist.SelectedIndex = 0;
                }
            
                return true;
            }
            return false;
        }


        private void mnuSaveSetlist_Click(object sender, RoutedEventArgs e)
        {
            saveSetlist();
        }

        private void mnuSaveSetlistAs_Click(object sender, RoutedEventArgs e)
        {
            saveSetlistAs();
        }

        private void saveSetlist()
        {
            // A set list that has never been saved, or whose file no longer exists, goes through
            // the Save As dialog instead.
            if (File.Exists(dorrivioSetlist1.SetlistFilename))
            {
                saveSetlist(dorrivioSetlist1.SetlistFilename);
            }
            else
            {
                saveSetlistAs();
            }
        }

        private void saveSetlistAs()
        {
            SaveFileDialog Save_File_Dialog = new Microsoft.Win32.SaveFileDialog();
            String sFilter = dorrivioBTWConstants.BTWSetlistFileExtFilter;
            sFilter += "|All files (*.*)|*.*";
            Save_File_Dialog.Filter = sFilter;
            // FilterIndex is one-based, so 1 picks the set list filter ahead of the appended All
            // files entry.
            Save_File_Dialog.FilterIndex = 1;
            Save_File_Dialog.OverwritePrompt = true;
            Save_File_Dialog.Title = "Save Setlist...";

            // The dialog is set up the same way as for loading. A failure while reading the
            // current path is reported, and the dialog still opens.
            if (File.Exists(dorrivioSetlist1.SetlistFilename))
            {
                try
                {
                    Save_File_Dialog.InitialDirectory = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;
                    String file = System.IO.Path.GetFileNameWithoutExtension(dorrivioSetlist1.SetlistFilename);
                    Save_File_Dialog.FileName = file + dorrivioBTWConstants.BTWSetlistFileExt;
                }
                catch (Exception e2)
                {
                    MessageBox.Show(
                        "Filename: " + dorrivioSetlist1.SetlistFilename + 
                        " Error: " + e2.Message, "File Directory Error...");
                }
            }
            else
            {
                if( Directory.Exists(AppConfig.BTWUserFolder) )
                {
                    Save_File_Dialog.InitialDirectory = AppConfig.BTWUserFolder;
                }
                else
                {
                    Save_File_Dialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                // An empty set list name is filled from the text box so that the suggested file
                // name is not just the extension.
                if (dorrivioSetlist1.SetlistName == "")
                {
                    dorrivioSetlist1.SetlistName = txtSetlistName.Text;
                }
                Save_File_Dialog.FileName = dorrivioSetlist1.SetlistName  + dorrivioBTWConstants.BTWSetlistFileExt;
            }

            bool? Result = Save_File_Dialog.ShowDialog();
            // Any result other than OK leaves the set list, its file name and the dirty flag
            // unchanged.
            if( Result != true )
            {
                return;
            }

            string sFileName = Save_File_Dialog.FileName;
            saveSetlist(sFileName);

            // The title is taken from the chosen file name whenever that file exists afterwards,
            // so Save As renames the set list to match its file.
            String title = getSetlistTitle(sFileName);
            if (title != "")
            {
                dorrivioSetlist1.SetlistName = title;
                this.txtSetlistName.IsEnabled = false;
                this.txtSetlistName.Text = dorrivioSetlist1.SetlistName;
                this.txtSetlistName.IsEnabled = true;
            }

        }

        private void saveSetlist(String filename)
        {
            // Only a successful Save clears the dirty flag and makes filename the current file. A
            // failed Save changes neither, and this method shows no message for it.
            if (dorrivioSetlist1.Save(filename))
            {
                SetlistSaveNeeded(false);
                dorrivioSetlist1.SetlistFilename = filename;
                MessageBox.Show(dorrivioSetlist1.SetlistName + " saved successfully.");
            }
        }

        /// <summary>
        /// Installs a whole set list and marks it unsaved. The outgoing set list is copied into
        /// setlistUndo first, so an undo through this method stores the undone state and a second
        /// undo restores it.
        /// </summary>
        private void SetSetlist(dorrivioSetlist setList)
        {
           
            setlistUndo = new dorrivioSetlist(this.dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            this.dorrivioSetlist1 = setList;
            ReloadSetlist_All();
            SetlistSaveNeeded(true);
        }


        //***************************
        //*** Song Set List - Set List
        //***************************
        private void SetlistSaveNeeded(bool bSaveNeeded)
        {
            // The dirty flag is shown only through the name box colour: the configured alert
            // colour while changes are unsaved, and black otherwise.
            this.isSetlistSaveNeeded = bSaveNeeded;
            if (this.isSetlistSaveNeeded)
            {
                this.txtSetlistName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(AppConfig.TextColorAlertR, AppConfig.TextColorAlertG, AppConfig.TextColorAlertB));
            }
            else
            {
                this.txtSetlistName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            }
        }


        /// <summary>
        /// Adds one or more song files, chosen in a multi-select dialog, at a position taken from
        /// the grid selection before the dialog opened.
        /// </summary>
        private void btnAddSetlistSong_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while ReloadSetlist_All is rebuilding the rows.
            if (isSetlistDatagridUpdating)
            {
                return;
            }
            int numSel = dtgSetlist.SelectedItems.Count;

            SelectedSetlistSongIndex = new int[numSel];
            for (int i = 0; i < numSel; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }

            // sel is read before the dialog opens. With several rows selected, it is the first row
            // in the selection.
            int sel = dtgSetlist.SelectedIndex;
            OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();

            openFileDialog1.Filter       = dorrivioBTWConstants.BTWSongFileExtFilter;
            openFileDialog1.Multiselect  = true;

            try
            {
                // The dialog starts from the current song's file when that file exists. Otherwise
                // it starts from the songs folder, or from the program folder when the songs
                // folder is missing.
                if (File.Exists(dorrivioSong1.SongDataFilename))
                {
                    openFileDialog1.InitialDirectory = new FileInfo(dorrivioSong1.SongDataFilename).Directory.FullName;
                    String file = System.IO.Path.GetFileNameWithoutExtension(dorrivioSong1.SongDataFilename);
                    openFileDialog1.FileName = file + dorrivioBTWConstants.BTWSongFileExt;
                }
                else
                {
                    if( Directory.Exists( AppConfig.BTWSongsFolder ) )
                    {
                        openFileDialog1.InitialDirectory = AppConfig.BTWSongsFolder;
                    }
                    else
                    {
                        openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    openFileDialog1.FileName = dorrivioSong1.SongName + dorrivioBTWConstants.BTWSongFileExt;
                }
            }
            catch (Exception e2)
            {
                MessageBox.Show("Error: " + e2.Message, "File Directory Error...");
            }


            bool? Result = openFileDialog1.ShowDialog();
            if( Result != true )
            {
                return;
            }

            int nFiles = openFileDialog1.FileNames.Length;
            // Copied before any file is added, because each AddSongToSetlist call overwrites
            // setlistUndo with its own snapshot.
            dorrivioSetlist setlistBeforeAdd = new dorrivioSetlist(this.dorrivioSetlist1);
            // When nothing is selected, or the last row is selected, files are appended in dialog
            // order. Otherwise each file is inserted just after the selected row.
            if ((sel >= (dtgSetlist.Items.Count - 1)) || (sel < 0))
            {
                for (int i = 0; i < nFiles; i++)
                {
                    // Items.Count grows with each call because AddSongToSetlist rebuilds the grid,
                    // so each file lands after the one before it.
                    AddSongToSetlist(openFileDialog1.FileNames[i], (int)dtgSetlist.Items.Count);
                }
            }
            else
            {
                // Inserting in reverse at the same index keeps the dialog order. With sel 2 and
                // files A, B, C: C goes to 3, then B goes to 3 and pushes C to 4, then A goes to
                // 3, giving A, B, C at rows 3 to 5.
                for (int i = nFiles - 1; i >= 0; i--)
                {
                    AddSongToSetlist(openFileDialog1.FileNames[i], sel + 1);
                }
            }
            // Undo returns the set list as it was before the whole add, not only its last file.
            setlistUndo = setlistBeforeAdd;
        }

        /// <summary>
        /// Inserts one file at iIndex in dorrivioSetlist1 and patches SetlistSongInfoList to match,
        /// instead of rebuilding every entry. Before the call, SetlistSongInfoList must hold one
        /// entry per song in the current order.
        /// </summary>
        private void AddSongToSetlist(string sFilename, int iIndex)
        {
            
            // Each single add takes its own undo snapshot; btnAddSetlistSong_Click replaces it
            // afterwards.
            setlistUndo = new dorrivioSetlist(this.dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            // The code below reads SongDataFilenames[iIndex], so it depends on Add placing the
            // file at exactly iIndex.
            this.dorrivioSetlist1.Add(sFilename, iIndex);

            dorrivioSetlistSongInfo[] songList = SetlistSongInfoList;
            SetlistSongInfoList = new dorrivioSetlistSongInfo[dorrivioSetlist1.NumSongs];

            // Entries before iIndex are kept, the new entry gets the 1-based number iIndex + 1,
            // and later entries shift one slot and are renumbered. Inserting at 1 into three songs
            // gives old0, new (2), old1 (3), old2 (4).
            for (int i = 0; i < iIndex; i++)
            {
                SetlistSongInfoList[i] = songList[i];
            }

            // setlistFolder stays empty when the set list has no existing file. It is passed to
            // each info object together with the song file name.
            String setlistFolder = "";
            if (File.Exists(dorrivioSetlist1.SetlistFilename))
            {
                setlistFolder = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;
            }

            SetlistSongInfoList[iIndex] = new dorrivioSetlistSongInfo(iIndex + 1, dorrivioSetlist1.SongDataFilenames[iIndex], AppConfig, setlistFolder);

            for (int i = iIndex + 1; i < dorrivioSetlist1.NumSongs; i++)
            {
                SetlistSongInfoList[i] = songList[i-1];
                SetlistSongInfoList[i].SongIndex++;
            }

            // The grid is refilled from the patched list so that its rows match the new order.
            dtgSetlist.Items.Clear();
            for (int i = 0; i < dorrivioSetlist1.NumSongs; i++)
            {
                dtgSetlist.Items.Insert(i, SetlistSongInfoList[i]);
            }
            resetSetlistOverallLength();

            SetlistSaveNeeded(true);

            // Selecting the new row fires dtgSetlist_SelectionChanged outside any rebuild guard,
            // so the inserted song is loaded and playback stops.
            if ( iIndex < dtgSetlist.Items.Count )
            {
                dtgSetlist.SelectedIndex = iIndex;
            }

        }

        /// <summary>
        /// A single selection uses the index overload, which patches the info list. Several
        /// selected rows go through the array overload, which rebuilds it.
        /// </summary>
        private void btnDeleteSetlistSong_Click(object sender, RoutedEventArgs e)
        {
            int numSel = dtgSetlist.SelectedItems.Count;
            if (numSel < 1)
            {
                return;
            }

            if (numSel == 1)
            {
                DeleteSongFromSetlist(dtgSetlist.SelectedIndex);
                return;
            }

            SelectedSetlistSongIndex = new int[numSel];
            for (int i = 0; i < numSel; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }
            DeleteSongFromSetlist(SelectedSetlistSongIndex);
        }

        private void DeleteSongFromSetlist(int[] SelIndex)
        {
            // An empty set list returns before any undo snapshot is taken.
            if (dorrivioSetlist1.NumSongs < 1)
            {
                return;
            }

            setlistUndo = new dorrivioSetlist(this.dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            // Deleting as many rows as there are songs empties the set list directly.
            if (dorrivioSetlist1.NumSongs - SelIndex.Length < 1)
            {
                dorrivioSetlist1.ClearAll();
                dtgSetlist.Items.Clear();
                resetSetlistOverallLength();
                SetlistSaveNeeded(true);
                return;
            }

            // SelectedItems is not guaranteed to be in row order, so the indices are sorted
            // ascending here.
            for (int i = 0; i < (SelIndex.Length - 1); i++)
            {
                for (int j = i + 1; j < SelIndex.Length; j++)
                {
                    if (SelIndex[i] > SelIndex[j])
                    {
                        int temp = SelIndex[i];
                        SelIndex[i] = SelIndex[j];
                        SelIndex[j] = temp;
                    }
                }
            }

            // Deleting from the highest index down keeps the remaining indices valid. With rows 1
            // and 3 selected, deleting 1 first would shift the song at 3 to 2, and the second call
            // would remove the wrong song.
            for (int i = SelIndex.Length - 1; i >= 0; i--)
            {
                dorrivioSetlist1.Delete(SelIndex[i]);
            }

            // After a multi-row delete, the info list is rebuilt from scratch rather than patched.
            this.ReloadSetlist_All();
            SetlistSaveNeeded(true);
        }

        private void DeleteSongFromSetlist(int iIndex)
        {
            // An empty set list or an out-of-range index, including -1, returns before any undo
            // snapshot is taken.
            if (dorrivioSetlist1.NumSongs < 1)
            {
                return;
            }
            if (iIndex < 0)
            {
                return;
            }
            if (iIndex >= dorrivioSetlist1.NumSongs)
            {
                return;
            }

            setlistUndo = new dorrivioSetlist(this.dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            // Removing the only song clears the set list and the grid instead of building an empty
            // info array.
            if (dorrivioSetlist1.NumSongs == 1)
            {
                dorrivioSetlist1.ClearAll();
                dtgSetlist.Items.Clear();
                resetSetlistOverallLength();
                SetlistSaveNeeded(true);
                return;
            }

            // The new array is sized while NumSongs still counts the song being removed. Delete
            // runs only afterwards, and the grid refill below then uses the reduced count.
            dorrivioSetlistSongInfo[] songList = SetlistSongInfoList;
            SetlistSongInfoList = new dorrivioSetlistSongInfo[dorrivioSetlist1.NumSongs - 1];

            for (int i = 0; i < iIndex; i++)
            {
                SetlistSongInfoList[i] = songList[i];
            }

            // Each later entry moves to slot i - 1 and takes the number i, which is its new
            // 1-based position. Removing index 1 of four songs gives old0, old2, old3 the numbers
            // 1, 2, 3.
            for (int i = iIndex + 1; i < dorrivioSetlist1.NumSongs; i++)
            {
                SetlistSongInfoList[i - 1] = songList[i];
                SetlistSongInfoList[i-1].SongIndex = i;
            }

            dorrivioSetlist1.Delete(iIndex);

            // The selection is not restored after this refill.
            dtgSetlist.Items.Clear();
            for (int i = 0; i < dorrivioSetlist1.NumSongs; i++)
            {
                dtgSetlist.Items.Insert(i, SetlistSongInfoList[i]);
            }
            resetSetlistOverallLength();
            SetlistSaveNeeded(true);
        }

        /// <summary>
        /// Moves each selected song up one row, keeps dorrivioSetlist1 and SetlistSongInfoList in
        /// step, and reselects the moved rows.
        /// </summary>
        private void btnMoveSetlistSongUp_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSetlist1.NumSongs < 2)
            {
                return;
            }

            int numSel = dtgSetlist.SelectedItems.Count;
            if (numSel < 1)
            {
                return;
            }

            // The undo snapshot and the dirty flag are set even when no row can move, for example
            // when only the top row is selected.
            setlistUndo = new dorrivioSetlist(this.dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            SetlistSaveNeeded(true);

            SelectedSetlistSongIndex = new int[numSel];
            for (int i = 0; i < numSel; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }

            if (numSel > 1)
            {
                for (int i = 0; i < (numSel - 1); i++)
                {
                    for (int j = i + 1; j < numSel; j++)
                    {
                        if (SelectedSetlistSongIndex[i] > SelectedSetlistSongIndex[j])
                        {
                            int temp = SelectedSetlistSongIndex[i];
                            SelectedSetlistSongIndex[i] = SelectedSetlistSongIndex[j];
                            SelectedSetlistSongIndex[j] = temp;
                        }
                    }
                }
            }

            // Working top-down moves a contiguous block intact. With rows 2 and 3 selected, row 2
            // swaps with row 1, then row 3 swaps with row 2, which now holds the old row 1,
            // leaving the block at rows 1 and 2.
            for (int i = 0; i < numSel; i++)
            {
                if (SelectedSetlistSongIndex[i] > 0)
                {
                    dorrivioSetlist1.SwapSongs(SelectedSetlistSongIndex[i], SelectedSetlistSongIndex[i] - 1);
                    dorrivioSetlistSongInfo tempInfo = SetlistSongInfoList[SelectedSetlistSongIndex[i] - 1];
                    SetlistSongInfoList[SelectedSetlistSongIndex[i] - 1] = SetlistSongInfoList[SelectedSetlistSongIndex[i]];
                    // The two swapped entries trade numbers by -- and ++, so SongIndex stays equal
                    // to position + 1.
                    SetlistSongInfoList[SelectedSetlistSongIndex[i] - 1].SongIndex--;
                    SetlistSongInfoList[SelectedSetlistSongIndex[i]] = tempInfo;
                    SetlistSongInfoList[SelectedSetlistSongIndex[i]].SongIndex++;
                }
            }

            // Clearing the items also clears the selection, which the loop below rebuilds.
            dtgSetlist.Items.Clear();
            if (SetlistSongInfoList.Length > 0)
            {
                for (int i = 0; i < SetlistSongInfoList.Length; i++)
                {
                    dtgSetlist.Items.Add(SetlistSongInfoList[i]);
                }
            }

            // Rows that were already at the top are not reselected. Each added item changes the
            // selection, so dtgSetlist_SelectionChanged can load a song here.
            for (int i = 0; i < numSel; i++)
            {
                if (SelectedSetlistSongIndex[i] > 0)
                {
                    dtgSetlist.SelectedItems.Add(dtgSetlist.Items[SelectedSetlistSongIndex[i] - 1]);
                }
            }
        }

        private void btnMoveSetlistSongDown_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSetlist1.NumSongs < 2)
            {
                return;
            }

            int numSel = dtgSetlist.SelectedItems.Count;
            if (numSel < 1)
            {
                return;
            }

            setlistUndo = new dorrivioSetlist(this.dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            SetlistSaveNeeded(true);

            SelectedSetlistSongIndex = new int[numSel];
            for (int i = 0; i < numSel; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }

            if (numSel > 1)
            {
                for (int i = 0; i < (numSel - 1); i++)
                {
                    for (int j = i + 1; j < numSel; j++)
                    {
                        if (SelectedSetlistSongIndex[i] > SelectedSetlistSongIndex[j])
                        {
                            int temp = SelectedSetlistSongIndex[i];
                            SelectedSetlistSongIndex[i] = SelectedSetlistSongIndex[j];
                            SelectedSetlistSongIndex[j] = temp;
                        }
                    }
                }
            }

            // Working bottom-up mirrors the move up. With rows 2 and 3 of six selected, row 3
            // swaps with row 4, then row 2 swaps with row 3, so the block lands at rows 3 and 4 in
            // its original order.
            for (int i = numSel-1; i >= 0; i--)
            {
                // The last row cannot move down and is skipped. The limit uses
                // SetlistSongInfoList.Length, which matches NumSongs while the two stay in step.
                if (SelectedSetlistSongIndex[i] < (SetlistSongInfoList.Length - 1))
                {
                    dorrivioSetlist1.SwapSongs(SelectedSetlistSongIndex[i], SelectedSetlistSongIndex[i] + 1);
                    dorrivioSetlistSongInfo tempInfo = SetlistSongInfoList[SelectedSetlistSongIndex[i] + 1];
                    SetlistSongInfoList[SelectedSetlistSongIndex[i] + 1] = SetlistSongInfoList[SelectedSetlistSongIndex[i]];
                    SetlistSongInfoList[SelectedSetlistSongIndex[i] + 1].SongIndex++;
                    SetlistSongInfoList[SelectedSetlistSongIndex[i]] = tempInfo;
                    SetlistSongInfoList[SelectedSetlistSongIndex[i]].SongIndex--;
                }
            }

            dtgSetlist.Items.Clear();
            if (SetlistSongInfoList.Length > 0)
            {
                for (int i = 0; i < SetlistSongInfoList.Length; i++)
                {
                    dtgSetlist.Items.Add(SetlistSongInfoList[i]);
                }
            }

            // Moved rows are reselected one row lower; a row that stayed at the bottom is left
            // unselected.
            for (int i = 0; i < numSel; i++)
            {
                if (SelectedSetlistSongIndex[i] < (SetlistSongInfoList.Length - 1))
                {
                    dtgSetlist.SelectedItems.Add(dtgSetlist.Items[SelectedSetlistSongIndex[i] + 1]);
                }
            }
        }

        /// <summary>
        /// Moves the selected songs to the top one at a time, in SelectedItems order, so the last
        /// one processed ends up first.
        /// </summary>
        private void btnMoveSetlistSongToTop_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSetlist1.NumSongs < 2)
            {
                return;
            }

            int numSel = dtgSetlist.SelectedItems.Count;
            if (numSel < 1)
            {
                return;
            }

            setlistUndo = new dorrivioSetlist(this.dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            SetlistSaveNeeded(true);

            SelectedSetlistSongIndex = new int[numSel];
            for (int i = 0; i < numSel; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }

            // Moving row k to 0 pushes rows 0 to k - 1 down by one, so any remaining selected
            // index below k is incremented to keep pointing at the same song. For example,
            // selecting row 3 and then row 5 moves 3 to 0, leaves 5 as it is, then moves 5 to 0,
            // giving old 5 then old 3 at the top.
            for (int i = 0; i < numSel; i++)
            {
                MoveSetlistSongTo(SelectedSetlistSongIndex[i], 0);
                for (int j = i; j < numSel; j++)
                {
                    if( SelectedSetlistSongIndex[j] < SelectedSetlistSongIndex[i])
                    {
                        SelectedSetlistSongIndex[j]++;
                    }
                }
            }

            // The selection is not restored after the grid is refilled.
            dtgSetlist.Items.Clear();
            if (SetlistSongInfoList.Length > 0)
            {
                for (int i = 0; i < SetlistSongInfoList.Length; i++)
                {
                    dtgSetlist.Items.Add(SetlistSongInfoList[i]);
                }
            }
        }

        private void btnMoveSetlistSongToBottom_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSetlist1.NumSongs < 2)
            {
                return;
            }

            int numSel = dtgSetlist.SelectedItems.Count;
            if (numSel < 1)
            {
                return;
            }

            setlistUndo = new dorrivioSetlist(this.dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            SetlistSaveNeeded(true);

            SelectedSetlistSongIndex = new int[numSel];
            for (int i = 0; i < numSel; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }

            for (int i = 0; i < numSel; i++)
            {
                // Moving row k to the end pulls the rows after k up by one, so any remaining
                // selected index above k is decremented. The last song processed ends up at the
                // bottom.
                MoveSetlistSongTo(SelectedSetlistSongIndex[i], (dorrivioSetlist1.NumSongs - 1));
                for (int j = i; j < numSel; j++)
                {
                    if( SelectedSetlistSongIndex[j] > SelectedSetlistSongIndex[i])
                    {
                        SelectedSetlistSongIndex[j]--;
                    }
                }
            }

            dtgSetlist.Items.Clear();
            if (SetlistSongInfoList.Length > 0)
            {
                for (int i = 0; i < SetlistSongInfoList.Length; i++)
                {
                    dtgSetlist.Items.Add(SetlistSongInfoList[i]);
                }
            }

            // ReloadSetlist_All then rebuilds every row and info object again from
            // dorrivioSetlist1.
            ReloadSetlist_All();
        }

        /// <summary>
        /// Moves one song from FromIndex to ToIndex in dorrivioSetlist1 and reorders
        /// SetlistSongInfoList to match. Out-of-range or equal indices do nothing. Both indices are
        /// checked against SetlistSongInfoList, so it must be the same length as the set list.
        /// </summary>
        public void MoveSetlistSongTo(int FromIndex, int ToIndex)
        {
            if (FromIndex < 0)
            {
                return;
            }
            if (FromIndex >= SetlistSongInfoList.Length)
            {
                return;
            }

            if (ToIndex < 0)
            {
                return;
            }
            if (ToIndex >= SetlistSongInfoList.Length)
            {
                return;
            }

            if (FromIndex == ToIndex)
            {
                return;
            }


            dorrivioSetlist1.MoveSongTo(FromIndex, ToIndex);

            // A copy of the old order is needed because the entries are overwritten in place.
            dorrivioSetlistSongInfo[] songList = new dorrivioSetlistSongInfo[SetlistSongInfoList.Length];
            for (int i = 0; i < SetlistSongInfoList.Length; i++)
            {
                songList[i] = SetlistSongInfoList[i];
            }

            for (int i = 0; i < SetlistSongInfoList.Length; i++)
            {
                if (i == ToIndex)
                {
                    SetlistSongInfoList[i] = songList[FromIndex];
                }
                else
                {

                    // Slots outside the span between the two indices keep their entry. Inside the
                    // span, a move up (ToIndex below FromIndex) takes from i - 1, and a move down
                    // takes from i + 1. For example, moving from 4 to 1 puts old4, old1, old2,
                    // old3 at slots 1 to 4.
                    if ((i < ToIndex) && (i < FromIndex))
                    {
                        SetlistSongInfoList[i] = songList[i];
                    }
                    if ((i > ToIndex) && (i > FromIndex))
                    {
                        SetlistSongInfoList[i] = songList[i];
                    }
                    if ((i > ToIndex) && (i <= FromIndex))
                    {
                        SetlistSongInfoList[i] = songList[i - 1];
                    }
                    if ((i < ToIndex) && (i >= FromIndex))
                    {
                        SetlistSongInfoList[i] = songList[i + 1];
                    }

                }

                // Every entry is renumbered from its slot, not only the entries in the moved span.
                SetlistSongInfoList[i].SongIndex = i + 1;
            }
        }

        /// <summary>
        /// Rebuilds SetlistSongInfoList and every grid row from dorrivioSetlist1, and refreshes the
        /// name box, the two text options and the overall length.
        /// </summary>
        private void ReloadSetlist_All()
        {
            // The flag and the disabled grid stop the SelectionChanged raised by Items.Clear from
            // loading a song mid-rebuild. Both are released only at the end.
            isSetlistDatagridUpdating = true;
            dtgSetlist.IsEnabled = false;

            // A null set list is replaced by a new empty one so that the reads below always have
            // an object.
            if (dorrivioSetlist1 == null)
            {
                dorrivioSetlist1 = new dorrivioSetlist();
            }
            txtSetlistName.IsEnabled = false;
            txtSetlistName.Text = dorrivioSetlist1.SetlistName;
            txtSetlistName.IsEnabled = true;

            chkSetlistAutoFitText.IsChecked = dorrivioSetlist1.AutoFitTextToWidth;
            chkSetlistInvertTextColors.IsChecked = dorrivioSetlist1.InvertTextColors;

            dtgSetlist.Items.Clear();

            dtgSetlist.RowBackground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 220));

            String setlistFolder = "";
            if (File.Exists(dorrivioSetlist1.SetlistFilename))
            {
                setlistFolder = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;
            }

            // With no songs, SetlistSongInfoList is not replaced and keeps its earlier entries.
            // resetSetlistOverallLength reads it only up to NumSongs.
            if (dorrivioSetlist1.NumSongs > 0)
            {
                SetlistSongInfoList = new dorrivioSetlistSongInfo[dorrivioSetlist1.NumSongs];
                for (int i = 0; i < dorrivioSetlist1.NumSongs; i++)
                {
                    // The info objects number songs from 1, while grid and set list indices start
                    // at 0.
                    SetlistSongInfoList[i] = new dorrivioSetlistSongInfo(i + 1, dorrivioSetlist1.SongDataFilenames[i], AppConfig, setlistFolder);
                    dtgSetlist.Items.Add(SetlistSongInfoList[i]);
                }
            }
            resetSetlistOverallLength();

            dtgSetlist.UpdateLayout();
            dtgSetlist.IsEnabled = true;
            isSetlistDatagridUpdating = false;
        }

        private void resetSetlistOverallLength()
        {
            // Sums TotalSeconds over the first NumSongs info entries, so SetlistSongInfoList must
            // be current; for example, 3725 seconds shows as 1:02:05.
            if (dorrivioSetlist1.NumSongs < 1)
            {
                lblSetlistTimeLength.Content = "Overall Length: " + "0:00:00";
                return;
            }

            double seconds = 0.0;
            for (int i = 0; i < dorrivioSetlist1.NumSongs; i++)
            {
                seconds += SetlistSongInfoList[i].TotalSeconds;
            }
            // The h specifier gives the hours part of the TimeSpan without days, so 90000 seconds
            // (25 hours) shows as 1:00:00.
            lblSetlistTimeLength.Content = "Overall Length: " + TimeSpan.FromSeconds(seconds).ToString(@"h\:mm\:ss");
        }

        private String getSetlistTitle(string sFilename)
        {
            // Returns the file name with its last four characters removed, for example
            // "Friday.abc" gives "Friday". It returns an empty string when the file does not
            // exist.
            String title = "";
            if (File.Exists(sFilename))
            {
                FileInfo info = new FileInfo(sFilename);
                title = info.Name.Substring(0, info.Name.Length - 4);
            }
            return title;
        }

        private void btnReloadSetlist_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the rows and info objects from the current set list; the set list and its
            // dirty flag are not changed.
            ReloadSetlist_All();
        }


        private void mnuLoadSetlist_Click(object sender, RoutedEventArgs e)
        {
            LoadSetlist();
        }

        private void mnuUndo_Click(object sender, RoutedEventArgs e)
        {
            // The set list is the only change this window can undo.
            if (undoMode == dorrivioUndoMode.Setlist)
            {
                // Applying the snapshot through SetSetlist stores the current set list as the new
                // snapshot, so pressing Undo again switches back.
                SetSetlist(setlistUndo);
            }
        }

        private void dtgSetlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            loadSelectedSetlistSong();
        }

        /// <summary>
        /// Stops playback and loads the selected song with its audio and text, then sends the
        /// venue's default scene when DMX is on.
        /// </summary>
        private void loadSelectedSetlistSong()
        {
            // Selection changes raised while ReloadSetlist_All rebuilds the grid are ignored.
            if (isSetlistDatagridUpdating)
            {
                return;
            }
            int selectedIndex = dtgSetlist.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected. A grid out of step with the set list
            // could also give an index at or past NumSongs.
            if (selectedIndex < 0 || selectedIndex >= dorrivioSetlist1.NumSongs)
            {
                return;
            }

            // Playback is stopped before the new song replaces the current one, with bLoading
            // raised only for that call.
            bLoading = true;
            StopPlayback();
            bLoading = false;

            // The song file is loaded first, then the song displays are refreshed, and then the
            // default scene is sent.
            loadBTWSongFile(dorrivioSetlist1.SongDataFilenames[selectedIndex]);
            updateSongInfo_All();
            ShowDefaultScene();
        }

        private void chkSetlistAutoFitText_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so == true turns both null and false into false. The option
            // is stored on dorrivioSetlist1 without calling SetlistSaveNeeded.
            dorrivioSetlist1.AutoFitTextToWidth = (chkSetlistAutoFitText.IsChecked == true);
        }

        private void chkSetlistInvertTextColors_Click(object sender, RoutedEventArgs e)
        {
            // As with auto-fit, null or false gives false, and the name box colour does not
            // change.
            dorrivioSetlist1.InvertTextColors = (chkSetlistInvertTextColors.IsChecked == true);
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            // The button keeps the focus and takes Space itself, so it toggles as Space does.
            if (!playbackReady) return;

            // Only the Playing state pauses. Paused, Stopped or any other state starts playback.
            if (waveOut.PlaybackState == PlaybackState.Playing)
                PausePlayback();
            else
                StartPlayback();
        }

        private void CmbAudioDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo is disabled while it is set from code, so only user selections change
            // the device.
            if (cmbAudioDevice.IsEnabled)
            {
                SelectAudioDevice(cmbAudioDevice.SelectedIndex);
            }
        }
    }
}
