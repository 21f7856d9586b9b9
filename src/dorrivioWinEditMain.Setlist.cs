/*
 * Edits a set list held in dorrivioSetlist1 and keeps two views of it in step: the
 * SetlistSongInfoList array of per-song details and the rows of the dtgSetlist grid, both in set
 * list order with 1-based SongIndex values. Most editing actions first copy the set list into
 * setlistUndo and point the Undo menu at it. They then change the model, and either patch
 * SetlistSongInfoList or rebuild it through ReloadSetlist_All, refill the grid and mark the set
 * list as unsaved. Packaging hands the set list to a background thread, and a timer polls its
 * progress fields to update labels and a progress bar. The file ends with a routine that lists
 * attached DMX controllers in a combo box and records the choice in AppConfig.DMX.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using System.Threading;

namespace BackingTrackWorkstation
{
    public partial class dorrivioWinEditMain : Window
    {
        /// <summary>
        /// Start Section for Setlist Editor Tab In Main Window
        /// </summary>

        private void SetlistSaveNeeded(bool bSaveNeeded)
        {
            // The flag shows through the colour of the set list name: the configured alert colour
            // while changes are unsaved, black once cleared.
            isSetlistSaveNeeded = bSaveNeeded;

            if (isSetlistSaveNeeded == true)
            {
                txtSetlistName.Foreground = new SolidColorBrush(Color.FromRgb(this.AppConfig.TextColorAlertR, this.AppConfig.TextColorAlertG, this.AppConfig.TextColorAlertB));
            }
            else
            {
                txtSetlistName.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            }
        }
        /// <summary>
        /// Adds one or more song files picked in a file dialog, either at the end of the set list
        /// or just after the selected row, through repeated AddSongToSetlist calls.
        /// </summary>
        private void btnAddSetlistSong_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while ReloadSetlist_All is rebuilding the grid, because it holds this
            // flag for that span.
            if (isSetlistDatagridUpdating == true)
            {
                return;
            }
            int iSelectedSongCount;
            int iIndex;
            OpenFileDialog openFileDialog1;
            int j;

            iSelectedSongCount = dtgSetlist.SelectedItems.Count;
            SelectedSetlistSongIndex = new int[iSelectedSongCount];
            for (int i = 0; i < iSelectedSongCount; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }
            iIndex = dtgSetlist.SelectedIndex;
            openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = dorrivioBTWConstants.BTWSongFileExtFilter;
            openFileDialog1.Multiselect = true;

            try
            {
                // The dialog opens on the folder of the song currently loaded in the song editor
                // and suggests its name with the song file extension; without that file it falls
                // back to the songs folder, then to the application folder.
                if (File.Exists(dorrivioSong1.SongDataFilename) == true)
                {
                    openFileDialog1.InitialDirectory = new FileInfo(dorrivioSong1.SongDataFilename).Directory.FullName;
                    String fnamenoext = Path.GetFileNameWithoutExtension(dorrivioSong1.SongDataFilename);
                    openFileDialog1.FileName = fnamenoext + dorrivioBTWConstants.BTWSongFileExt;
                }
                else
                {
                    if (Directory.Exists(this.AppConfig.BTWSongsFolder))
                    {
                        openFileDialog1.InitialDirectory = this.AppConfig.BTWSongsFolder;
                    }
                    else
                    {
                        openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    openFileDialog1.FileName = dorrivioSong1.SongName + dorrivioBTWConstants.BTWSongFileExt;
                }
            }
            catch (Exception ex)
            {
                // A failure while preparing the start folder is only reported; the dialog still
                // opens with whatever had been set.
                MessageBox.Show("Error: " + ex.Message, "File Directory Error...");
            }

            if (openFileDialog1.ShowDialog() != true)
            {
                return;
            }

            j = openFileDialog1.FileNames.Length;
            dorrivioSetlist setlistBeforeAdd = new dorrivioSetlist(dorrivioSetlist1);
            // Files are appended when nothing is selected or the last row is selected; e.g. with 4
            // rows and row 3 selected, 3 >= 3, so the files go to the end one after another in
            // dialog order.
            if (iIndex >= dtgSetlist.Items.Count - 1 || iIndex < 0)
            {
                for (int i = 0; i < j; i++)
                {
                    AddSongToSetlist(openFileDialog1.FileNames[i], dtgSetlist.Items.Count);
                }
            }
            else
            {
                // Every file is inserted at the same index, just after the selected row, in reverse
                // order, so they end up in dialog order. For example, A, B, C at index 2 go in as
                // C, then B before C, then A before B, giving A, B, C from index 2.
                for (int i = j - 1; i >= 0; i--)
                {
                    AddSongToSetlist(openFileDialog1.FileNames[i], iIndex + 1);
                }
            }
            // Undo returns the set list as it was before the whole add, not only its last file.
            setlistUndo = setlistBeforeAdd;
            return;
        }

        /// <summary>
        /// Inserts one song file into the model at iIndex (0-based) and patches SetlistSongInfoList
        /// around it instead of rebuilding every entry; iIndex may equal the current count to
        /// append.
        /// </summary>
        private void AddSongToSetlist(string sFilename, int iIndex)
        {

            // Each call takes its own undo snapshot, which btnAddSetlistSong_Click replaces
            // afterwards for multi-file adds.
            setlistUndo = new dorrivioSetlist(dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change" ;
            mnuUndo.IsEnabled = true;

            // The model changes first so that NumSongs already counts the new song when the info
            // array is sized.
            dorrivioSetlist1.Add(sFilename, iIndex);
             
            //Add lines to display datagridview
            dorrivioSetlistSongInfo[] tempsonginfo = SetlistSongInfoList;   //temporarily store existing info
            SetlistSongInfoList = new dorrivioSetlistSongInfo[dorrivioSetlist1.NumSongs];
            // Example: with 3 songs and an insert at 1, the new array has 4 slots. Slot 0 keeps
            // old entry 0, slot 1 gets the new entry with SongIndex 2, and old entries 1 and 2
            // move to slots 2 and 3 with SongIndex raised to 3 and 4. When appending, the loop
            // after the new entry does nothing.
            for (int i = 0; i < iIndex; i++)
            {
                SetlistSongInfoList[i] = tempsonginfo[i];
            }
            string setlistfoldername = "";
            // Song info entries are given the folder of the saved set list file only when that
            // file exists.
            if (File.Exists(dorrivioSetlist1.SetlistFilename))
            {
                setlistfoldername = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;
            }
            SetlistSongInfoList[iIndex] = new dorrivioSetlistSongInfo(iIndex + 1, dorrivioSetlist1.SongDataFilenames[iIndex], this.AppConfig, setlistfoldername);
            for (int i = iIndex + 1; i < dorrivioSetlist1.NumSongs; i++)
            {
                SetlistSongInfoList[i] = tempsonginfo[i-1];
                SetlistSongInfoList[i].SongIndex++;
            }
            // The grid is refilled from the array so its rows match SetlistSongInfoList one to
            // one.
            dtgSetlist.Items.Clear();
            for (int i = 0; i < dorrivioSetlist1.NumSongs; i++)
            {
                dtgSetlist.Items.Insert(i, SetlistSongInfoList[i]);
            }

            resetSetlistOverallLength();

            SetlistSaveNeeded(true);
        }

        /// <summary>
        /// Sends a single selection to the index overload, which patches the info list, and several
        /// selections to the array overload, which rebuilds it.
        /// </summary>
        private void btnDeleteSetlistSong_Click(object sender, RoutedEventArgs e)
        {
            int iSelectedSongCount;

            iSelectedSongCount = dtgSetlist.SelectedItems.Count;

            if (iSelectedSongCount < 1)
            {
                return;
            }


            if (iSelectedSongCount == 1)
            {
                DeleteSongFromSetlist(dtgSetlist.SelectedIndex);
            }
            else
            {
                SelectedSetlistSongIndex = new int[iSelectedSongCount];
                for (int i = 0; i < iSelectedSongCount; i++)
                {
                    SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
                }

                DeleteSongFromSetlist(SelectedSetlistSongIndex);

            }

        }

        /// <summary>
        /// Removes several rows given by their 0-based positions; the array is sorted in place, so
        /// the caller's SelectedSetlistSongIndex ends up sorted too.
        /// </summary>
        private void DeleteSongFromSetlist(int[] SelIndex)
        { 
            if (dorrivioSetlist1.NumSongs < 1)
            {
                return;
            }
            setlistUndo = new dorrivioSetlist(dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            // When the selection covers every song, the set list is cleared outright rather than
            // deleted entry by entry.
            if (dorrivioSetlist1.NumSongs - SelIndex.Length < 1)
            {
                dorrivioSetlist1.ClearAll();
                dtgSetlist.Items.Clear();
                resetSetlistOverallLength();
                SetlistSaveNeeded(true);
                return;
            }

            // Ascending sort by pairwise swaps, e.g. {3, 0, 2} becomes {0, 2, 3}.
            for (int i = 0; i < SelIndex.Length - 1; i++)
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

            // Deleting from the highest position down keeps the lower positions valid. With {1,
            // 3}, removing 3 first leaves song 1 in place, whereas removing 1 first would move the
            // old song 3 to position 2.
            for (int i = SelIndex.Length - 1; i >= 0; i--)
            { 
                dorrivioSetlist1.Delete(SelIndex[i]);
            }
            
            // SetlistSongInfoList is not patched here, so the whole info list and grid are rebuilt
            // from the model.
            ReloadSetlist_All();
            SetlistSaveNeeded(true);
        }

        /// <summary>
        /// Removes the song at one 0-based position, ignoring positions outside the set list, and
        /// shifts the remaining info entries down by one.
        /// </summary>
        private void DeleteSongFromSetlist(int iIndex)
        {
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

            setlistUndo = new dorrivioSetlist(dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            // Removing the only song clears the set list, leaving nothing to shift.
            if (dorrivioSetlist1.NumSongs == 1)
            {
                dorrivioSetlist1.ClearAll();
                dtgSetlist.Items.Clear();
                resetSetlistOverallLength();
                SetlistSaveNeeded(true);
                return;
            }

            // This rebuild runs before the model's Delete because its loops rely on NumSongs still
            // counting the removed song.
            dorrivioSetlistSongInfo[] tempsonginfo = SetlistSongInfoList;   //temporarily store existing info
            SetlistSongInfoList = new dorrivioSetlistSongInfo[dorrivioSetlist1.NumSongs - 1];
            for (int i = 0; i < iIndex; i++)
            {
                SetlistSongInfoList[i] = tempsonginfo[i];
            }
            // Entries after the removed one move down one slot and get a SongIndex equal to their
            // old 0-based position, which is their new 1-based number. E.g. removing position 1 of
            // 4 puts old entry 2 in slot 1 with SongIndex 2.
            for (int i = iIndex+1; i < dorrivioSetlist1.NumSongs; i++)
            {
                SetlistSongInfoList[i-1] = tempsonginfo[i];
                SetlistSongInfoList[i-1].SongIndex = i;
            }

            dorrivioSetlist1.Delete(iIndex);

            dtgSetlist.Items.Clear();
            for (int i = 0; i < dorrivioSetlist1.NumSongs; i++)
            {
                dtgSetlist.Items.Insert(i, SetlistSongInfoList[i]);
            }

            resetSetlistOverallLength();

            SetlistSaveNeeded(true);
        }

        /// <summary>
        /// Moves each selected song up one row, swapping it with its neighbour in both the model
        /// and SetlistSongInfoList, then reselects the rows that moved.
        /// </summary>
        private void btnMoveSetlistSongUp_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSetlist1.NumSongs < 2)
            {
                return;
            }

            int iSelectedSongCount;
            iSelectedSongCount = dtgSetlist.SelectedItems.Count;
            if (iSelectedSongCount < 1)
            {
                return;
            }
            setlistUndo = new dorrivioSetlist(dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;
            SetlistSaveNeeded(true);

            SelectedSetlistSongIndex = new int[iSelectedSongCount];
            for (int i = 0; i < iSelectedSongCount; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }


            // Positions are sorted ascending so the upper songs move first. E.g. selected rows 2
            // and 3 end at rows 1 and 2, and the song from row 1 ends at row 3.
            if (iSelectedSongCount > 1)
            {
                for (int i = 0; i < iSelectedSongCount - 1; i++)
                {
                    for (int j = i + 1; j < iSelectedSongCount; j++)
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

            for (int i = 0; i < iSelectedSongCount; i++)
            {
                // A song already at row 0 has nowhere to go and stays in place.
                if (SelectedSetlistSongIndex[i] > 0)
                {
                    dorrivioSetlist1.SwapSongs(SelectedSetlistSongIndex[i], SelectedSetlistSongIndex[i] - 1);

                    // The two swapped entries trade SongIndex values by one each, so numbering
                    // stays in row order without renumbering the whole list.
                    dorrivioSetlistSongInfo tempinfo = SetlistSongInfoList[SelectedSetlistSongIndex[i] - 1]; //move earlier list down
                    SetlistSongInfoList[SelectedSetlistSongIndex[i] - 1] = SetlistSongInfoList[SelectedSetlistSongIndex[i]];
                    SetlistSongInfoList[SelectedSetlistSongIndex[i] - 1].SongIndex--;
                    SetlistSongInfoList[SelectedSetlistSongIndex[i]] = tempinfo;
                    SetlistSongInfoList[SelectedSetlistSongIndex[i]].SongIndex++;
                }
            }

            dtgSetlist.Items.Clear();
            if (SetlistSongInfoList.Length != 0)
            {
                for (int i = 0; i < SetlistSongInfoList.Length; i++)
                {
                    dtgSetlist.Items.Add(SetlistSongInfoList[i]);
                }
            }

            for (int i = 0; i < iSelectedSongCount; i++)
            {
                if (SelectedSetlistSongIndex[i] > 0)
                {
                    // Only songs that actually moved are selected again, at their new row one
                    // above the old one.
                    dtgSetlist.SelectedItems.Add(dtgSetlist.Items[SelectedSetlistSongIndex[i] - 1]);
                }
            }

        }

        /// <summary>
        /// Mirrors the move-up handler: each selected song swaps with the row below it.
        /// </summary>
        private void btnMoveSetlistSongDown_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSetlist1.NumSongs < 2)
            {
                return;
            }

            int iSelectedSongCount = dtgSetlist.SelectedItems.Count;

            if (iSelectedSongCount < 1)
            {
                return;
            }
            setlistUndo = new dorrivioSetlist(dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;
            SetlistSaveNeeded(true);

            SelectedSetlistSongIndex = new int[iSelectedSongCount];
            for (int i = 0; i < iSelectedSongCount; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }

            if (iSelectedSongCount > 1)
            {
                for (int i = 0; i < iSelectedSongCount - 1; i++)
                {
                    for (int j = i + 1; j < iSelectedSongCount; j++)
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

            // Positions are walked from highest to lowest so the lower songs move first. E.g.
            // selected rows 1 and 2 of 4 end at rows 2 and 3.
            for (int i = iSelectedSongCount - 1; i >= 0; i--)
            {
                // The last row cannot move down and is skipped.
                if (SelectedSetlistSongIndex[i] < SetlistSongInfoList.Length - 1)
                {
                    dorrivioSetlist1.SwapSongs(SelectedSetlistSongIndex[i], SelectedSetlistSongIndex[i] + 1);

                    dorrivioSetlistSongInfo tempinfo = SetlistSongInfoList[SelectedSetlistSongIndex[i] + 1]; //move later list down
                    SetlistSongInfoList[SelectedSetlistSongIndex[i] + 1] = SetlistSongInfoList[SelectedSetlistSongIndex[i]];
                    SetlistSongInfoList[SelectedSetlistSongIndex[i] + 1].SongIndex++;
                    SetlistSongInfoList[SelectedSetlistSongIndex[i]] = tempinfo;
                    SetlistSongInfoList[SelectedSetlistSongIndex[i]].SongIndex--;
                }
            }


            dtgSetlist.Items.Clear();
            if (SetlistSongInfoList.Length != 0)
            {
                for (int i = 0; i < SetlistSongInfoList.Length; i++)
                {
                    dtgSetlist.Items.Add(SetlistSongInfoList[i]);
                }
            }

            for (int i = 0; i < iSelectedSongCount; i++)
            {
                if (SelectedSetlistSongIndex[i] < SetlistSongInfoList.Length - 1)
                {
                    // Moved songs are reselected at their new row, one below the old one.
                    dtgSetlist.SelectedItems.Add(dtgSetlist.Items[SelectedSetlistSongIndex[i] + 1]);
                }
            }
        }

        /// <summary>
        /// Sends each selected song to the top with MoveSetlistSongTo, in the order the grid
        /// reports the selection, so the song handled last ends up first.
        /// </summary>
        private void btnMoveSetlistSongToTop_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSetlist1.NumSongs < 2)
            {
                return;
            }

            int iSelectedSongCount;
            iSelectedSongCount = dtgSetlist.SelectedItems.Count;
            if (iSelectedSongCount < 1)
            {
                return;
            }
            setlistUndo = new dorrivioSetlist(dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            SetlistSaveNeeded(true);

            SelectedSetlistSongIndex = new int[iSelectedSongCount];
            for (int i = 0; i < iSelectedSongCount; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }

            for (int i = 0; i < iSelectedSongCount; i++)
            {
                MoveSetlistSongTo(SelectedSetlistSongIndex[i], 0);
                // Moving a song from row s to 0 pushes every row above s down by one. Pending
                // positions below s are therefore raised to keep pointing at the same songs; e.g.
                // after row 3 moves to the top, a pending 1 becomes 2 while a pending 5 stays.
                for (int j = i + 1; j < iSelectedSongCount; j++)
                {
                    if (SelectedSetlistSongIndex[j] < SelectedSetlistSongIndex[i])
                    {
                        SelectedSetlistSongIndex[j]++;
                    }
                }
            }

            // The grid is refilled from the reordered info list; no rows are reselected.
            dtgSetlist.Items.Clear();
            if (SetlistSongInfoList.Length != 0)
            {
                for (int i = 0; i < SetlistSongInfoList.Length; i++)
                {
                    dtgSetlist.Items.Add(SetlistSongInfoList[i]);
                }
            }

        }

        /// <summary>
        /// Sends each selected song to the bottom with MoveSetlistSongTo; the song handled last
        /// ends up last.
        /// </summary>
        private void btnMoveSetlistSongToBottom_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSetlist1.NumSongs < 2)
            {
                return;
            }
            int iSelectedSongCount;
            iSelectedSongCount = dtgSetlist.SelectedItems.Count;
            if (iSelectedSongCount < 1)
            {
                return;
            }
            setlistUndo = new dorrivioSetlist(dorrivioSetlist1);
            undoMode = dorrivioUndoMode.Setlist;
            mnuUndo.Header = "Undo Set List Change";
            mnuUndo.IsEnabled = true;

            SetlistSaveNeeded(true);

            SelectedSetlistSongIndex = new int[iSelectedSongCount];
            for (int i = 0; i < iSelectedSongCount; i++)
            {
                SelectedSetlistSongIndex[i] = dtgSetlist.Items.IndexOf(dtgSetlist.SelectedItems[i]);
            }

            for (int i = 0; i < iSelectedSongCount; i++)
            {
                MoveSetlistSongTo(SelectedSetlistSongIndex[i], dorrivioSetlist1.NumSongs - 1);
                // Moving row s to the end pulls every later row up by one, so pending positions
                // above s are lowered; e.g. after row 1 moves to the end, a pending 4 becomes 3.
                for (int j = i + 1; j < iSelectedSongCount; j++)
                {
                    if (SelectedSetlistSongIndex[j] > SelectedSetlistSongIndex[i])
                    {
                        SelectedSetlistSongIndex[j]--;
                    }
                }
            }

            dtgSetlist.Items.Clear();
            if (SetlistSongInfoList.Length != 0)
            {
                for (int i = 0; i < SetlistSongInfoList.Length; i++)
                {
                    dtgSetlist.Items.Add(SetlistSongInfoList[i]);
                }
            }

            // The set list is then rebuilt from the model, which replaces the info entries just
            // reordered.
            ReloadSetlist_All();
        }

        /// <summary>
        /// Moves one song from FromIndex to ToIndex (both 0-based) in the model and in
        /// SetlistSongInfoList, shifting the songs between them by one. Out-of-range or equal
        /// positions do nothing. The grid is not touched, so callers refill it.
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

            // A shallow copy of the array is the source for every slot, so shifted entries are
            // read before they are overwritten.
            dorrivioSetlistSongInfo[] CopySongInfoList = new dorrivioSetlistSongInfo[SetlistSongInfoList.Length];
            for (int i = 0; i < SetlistSongInfoList.Length; i++)
            {
                CopySongInfoList[i] = SetlistSongInfoList[i];
            }
            for (int i = 0; i < SetlistSongInfoList.Length; i++)
            {
                if (i == ToIndex)
                {
                    SetlistSongInfoList[i] = CopySongInfoList[FromIndex];
                }
                else
                {
                    // Slots outside the range between the two positions keep their entry, and
                    // slots inside it shift by one. With A,B,C,D,E, From 1 To 3 gives A,C,D,B,E,
                    // and From 3 To 1 gives A,D,B,C,E.
                    if (i < ToIndex && i < FromIndex)
                    {
                        SetlistSongInfoList[i] = CopySongInfoList[i];
                    }
                    if (i > ToIndex && i > FromIndex)
                    {
                        SetlistSongInfoList[i] = CopySongInfoList[i];
                    }
                    if (i > ToIndex && i <= FromIndex)
                    {
                        SetlistSongInfoList[i] = CopySongInfoList[i - 1];
                    }
                    if (i < ToIndex && i >= FromIndex)
                    {
                        SetlistSongInfoList[i] = CopySongInfoList[i + 1];
                    }

                }
                // Every slot is renumbered 1-based, so all SongIndex values match the new order.
                SetlistSongInfoList[i].SongIndex = i + 1;
            }
        }

        /// <summary>
        /// Rebuilds the grid and song info entirely from dorrivioSetlist1. It sets a fresh empty setlist
        /// when dorrivioSetlist1 is null.
        /// </summary>
        private void ReloadSetlist_All()
        {
            // Raising this flag makes btnAddSetlistSong_Click ignore clicks until the rebuild
            // ends; the grid is disabled for the same span.
            isSetlistDatagridUpdating = true;

            dtgSetlist.IsEnabled = false;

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

            string setlistfoldername = "";
            if (File.Exists(dorrivioSetlist1.SetlistFilename))
            {
                setlistfoldername = new FileInfo(dorrivioSetlist1.SetlistFilename).Directory.FullName;
            }

            // For an empty set list the info array is left as it was, but the grid is still
            // cleared and the length label reads zero because it checks NumSongs.
            if (dorrivioSetlist1.NumSongs > 0)
            {
                SetlistSongInfoList = new dorrivioSetlistSongInfo[dorrivioSetlist1.NumSongs];

                for (int i = 0; i < dorrivioSetlist1.NumSongs; i++)
                {
                    // Every entry is created anew from its song file name, so SongIndex values and
                    // file-found flags are rebuilt from scratch.
                    SetlistSongInfoList[i] = new dorrivioSetlistSongInfo(i + 1, dorrivioSetlist1.SongDataFilenames[i], this.AppConfig, setlistfoldername);
                    dtgSetlist.Items.Add(SetlistSongInfoList[i]);
                }

            }

            resetSetlistOverallLength();

            dtgSetlist.UpdateLayout();
            dtgSetlist.IsEnabled = true;

            isSetlistDatagridUpdating = false;
        }

        /// <summary>
        /// Colours each grid row from its song info. A row is red when the song, audio or text file
        /// is missing at both its original and its alternate location. It is light yellow when a
        /// file is found only at the alternate location, and white when all three original files
        /// are found.
        /// </summary>
        private void dtgSetlist_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            dorrivioSetlistSongInfo stgInfo;
            bool temp;

            stgInfo = (dorrivioSetlistSongInfo)e.Row.DataContext;

            temp = true;
            if (stgInfo.OrigSongFileFound == false)
            {
                temp = false;
                // Red ends the checks at once so no later case can overwrite it; e.g. a song file
                // found only at the alternate path (yellow) plus an audio file found nowhere gives
                // red.
                if (stgInfo.AltSongFileFound == false)
                {
                    e.Row.Background = new SolidColorBrush(Colors.Red);
                    return;
                }
                else
                {
                    e.Row.Background = new SolidColorBrush(Colors.LightYellow);
                }
            }
            if (stgInfo.OrigAudioFileFound == false)
            {
                temp = false;
                if (stgInfo.AltAudioFileFound == false)
                {
                    e.Row.Background = new SolidColorBrush(Colors.Red);
                    return;
                }
                else
                {
                    e.Row.Background = new SolidColorBrush(Colors.LightYellow);
                }
            }
            if (stgInfo.OrigTextFileFound == false)
            {
                temp = false;
                if (stgInfo.AltTextFileFound == false)
                {
                    e.Row.Background = new SolidColorBrush(Colors.Red);
                    return;
                }
                else
                {
                    e.Row.Background = new SolidColorBrush(Colors.LightYellow);
                }
            }

            // temp stays true only when all three original files were found.
            if (temp == true)
            {
                e.Row.Background = new SolidColorBrush(Colors.White);
            }

        }

        /// <summary>
        /// Sums TotalSeconds over the first NumSongs info entries, so SetlistSongInfoList must
        /// already hold at least that many entries, in step with the model, before this is called.
        /// </summary>
        private void resetSetlistOverallLength()
        {
            if (dorrivioSetlist1.NumSongs < 1)
            {
                lblSetlistTimeLength.Content = "Overall Length: 0:00:00";
                return;
            }

            double dlength= 0;
            for (int i = 0; i < dorrivioSetlist1.NumSongs; i++)
            {
                dlength += SetlistSongInfoList[i].TotalSeconds;
            }

            // The total shows as hours, minutes and seconds; e.g. 3725 seconds shows as 1:02:05.
            lblSetlistTimeLength.Content = "Overall Length: " + TimeSpan.FromSeconds(dlength).ToString("h\\:mm\\:ss");
        }

        /// <summary>
        /// Returns the file name with its last four characters removed, e.g. "Gig.abc" gives "Gig";
        /// a file that does not exist gives an empty title.
        /// </summary>
        private string getSetlistTitle(string sFilename)
        {
            string sTitle = "";
            if (File.Exists(sFilename))
            {
                FileInfo fif = new FileInfo(sFilename);
                sTitle = fif.Name.Substring(0, fif.Name.Length - 4);
            }
            return sTitle;
        }

        private void btnReloadSetlist_Click(object sender, RoutedEventArgs e)
        {
            ReloadSetlist_All();
        }

        /// <summary>
        /// Copies the set list's songs into a chosen folder on a background thread; the set list
        /// must exist, be saved to a file and hold at least one song.
        /// </summary>
        private void mnuPackageSetlist_Click(object sender, RoutedEventArgs e)
        {
            if (dorrivioSetlist1 == null)
            {
                MessageBox.Show("Load or Create a Setlist");
                return;
            }
            if (File.Exists(dorrivioSetlist1.SetlistFilename) == false)
            {
                MessageBox.Show("SetList must be saved before packaging.");
                return;
            }

            if (dorrivioSetlist1.NumSongs < 1)
            {
                MessageBox.Show("Setlist contains no songs.");
                return;
            }

            OpenFolderDialog openFolderDlg = new OpenFolderDialog();
 
            openFolderDlg.InitialDirectory = AppConfig.BTWUserFolder;
            openFolderDlg.Title = "Select Folder";
            if (openFolderDlg.ShowDialog() == true)
            {
                // The folder and configuration are set on the set list before the thread starts,
                // because Package runs on that same object.
                dorrivioSetlist1.PackageFolder = openFolderDlg.FolderName;
                dorrivioSetlist1.AppConfig = this.AppConfig;

                expFilePath.IsExpanded = true;

                // The bar counts songs from 0 to NumSongs, matching the PackageStatus value the
                // timer reads.
                prgSetlistPackageProcess.Minimum = 0;
                prgSetlistPackageProcess.Maximum = dorrivioSetlist1.NumSongs;
                prgSetlistPackageProcess.Value = 0;

                btnCancelSetlistPackage.IsEnabled = true;

                // Package runs off the UI thread; timerPackageSetlist_Tick polls the set list's
                // package fields rather than waiting on the thread.
                Thread m_threadPackage = new Thread(new ThreadStart(dorrivioSetlist1.Package));
                m_threadPackage.Start();


                timerPackageSetlist.Start();

                this.Focus();

            }
      
        }

        /// <summary>
        /// Polls the packaging state shared with the background thread. Completion takes priority
        /// over cancellation; otherwise the current song position drives the status labels and
        /// progress bar.
        /// </summary>
        private void timerPackageSetlist_Tick(object sender, EventArgs e)
        {
            if (dorrivioSetlist1.PackageIsComplete == true)
            {
                timerPackageSetlist.Stop();

                // Success needs every song copied; e.g. 4 of 5 shows the INCOMPLETE message.
                if (dorrivioSetlist1.PackageSuccessCount >= dorrivioSetlist1.NumSongs)
                {
                    lblSetlistPackageStatus.Content = "Setlist Package Complete: Copied " + dorrivioSetlist1.PackageSuccessCount.ToString() + " of " + dorrivioSetlist1.NumSongs.ToString();
                }
                else
                {
                    lblSetlistPackageStatus.Content = "Setlist Package INCOMPLETE: Copied " + dorrivioSetlist1.PackageSuccessCount.ToString() + " of " + dorrivioSetlist1.NumSongs.ToString();
                }
                btnCancelSetlistPackage.IsEnabled = false;
                prgSetlistPackageProcess.Value = prgSetlistPackageProcess.Maximum;
            }
            else
            {
                if (dorrivioSetlist1.PackageIsCancelled == true)
                {
                    timerPackageSetlist.Stop();
                    lblSetlistPackageStatus.Content = "Setlist Package: Cancelled";
                    return;
                }
                // PackageStatus is used as the 0-based position of the song being copied, so
                // position 2 of 5 songs shows "Copy Song 3 of 5".
                int temp = dorrivioSetlist1.PackageStatus;
                lblSetlistPackageStatus.Content = "Setlist Package: Copy Song " + (temp + 1).ToString() + " of " + dorrivioSetlist1.NumSongs.ToString();
                prgSetlistPackageProcess.Value = temp;
                lblFilePathSetlist.Content = "Setlist: " + dorrivioSetlist1.PackageFolder + "\\" + dorrivioSetlist1.SetlistName;
                lblFilePathSongFile.Content = "Song File: " + dorrivioSetlist1.SongDataFilenames[temp];
                lblFilePathAudio.Content = "Audio File: ";
                lblFilePathText.Content = "Text File: ";
            }
        }

        /// <summary>
        /// Only raises the cancel flag on the set list; the timer notices it on a later tick unless
        /// packaging has completed first.
        /// </summary>
        private void btnCancelSetlistPackage_Click(object sender, RoutedEventArgs e)
        {
            btnCancelSetlistPackage.IsEnabled = false;
            dorrivioSetlist1.PackageIsCancelled = true;
        }

        /// <summary>
        /// Lists attached DMX controllers in cmbDMXController and returns whether any were found,
        /// turning DMX off in AppConfig when none are.
        /// </summary>
        private bool enumerateDMXControllers()
        {
            disableDMXInput();
            this.cmbDMXController.Items.Clear();
            // A failed Init turns DMX off, unchecks its box and re-enables the DMX inputs before
            // returning.
            if (dorrivioDMX1.Init() == false)                 //looks for connected FTDI devices
            {
                chkDMXOn.IsChecked = false;
                this.AppConfig.DMX.bEnabled = false;
                enableDMXInput();
                return false;
                
            }

            int numControllers = (int)dorrivioDMX1.GetFTDI_DeviceCount();

            // With no devices, the DMX box and the refresh button are enabled directly.
            if (numControllers < 1)
            {
                this.AppConfig.DMX.bEnabled = false;
                chkDMXOn.IsChecked = false;
                chkDMXOn.IsEnabled = true;
                btnDMXListRefresh.IsEnabled = true;
                return false;
            }

            for (uint i = 0; i < numControllers; i++)
            {   
                this.cmbDMXController.Items.Add(dorrivioDMX1.GetFTDI_DeviceName(i));
            }
            // When no controller was stored yet, the first listed device is chosen, and its name,
            // index 0 and the OPEN_DMX type are saved.
            if (this.AppConfig.DMX.sControllerName == "None") // was previously uninitalized, set to default
            {
                cmbDMXController.SelectedIndex = 0;
                this.AppConfig.DMX.iControllerIndex = 0;
                this.AppConfig.DMX.sControllerName = cmbDMXController.Items[0].ToString();
                this.AppConfig.DMX.ControllerType = dorrivioDMX.DMX_TYPE.OPEN_DMX;
            }

            this.AppConfig.DMX.bEnabled = true;
            // The device is closed once listing ends, and the DMX inputs are enabled again.
            dorrivioDMX1.Close();
            enableDMXInput();
            return true;
        }
    }
}
