/*
 * Keyframes place a DMX sequence at a start time on a timeline. Each one can build WPF polygons
 * for its own cursor shape and for beat markers spaced after it, and UpdateCursorXPosition moves
 * those shapes together. dorrivioDMXKeyFrameList holds keyframes in an array that is re-sorted by
 * StartTime after each add or time change. It also finds the keyframe in effect at a given time
 * and saves and loads the keyframes. Data is written as tags and values: the list writes its count
 * and then each keyframe, and each keyframe writes its start time in seconds before handing on to
 * its sequence.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BackingTrackWorkstation
{
    public class dorrivioDMXKeyFrameInfo
    {
        public string StartTime { get; set; }
        public string SeqName { get; set; }
        public string SceneLength { get; set; }
        public int Transition { get; set; }
        public bool Repeat { get; set; }
        public int Beat { get; set; }
    }
    public class dorrivioDMXKeyFrame
    {
        //for the cursor
        public double cursorX;
        /// <summary>
        /// The points are kept alongside the point collection so UpdateCursorXPosition can shift
        /// them and write them back.
        /// </summary>
        Point[] CursorPoint;
        PointCollection CursorPointCollection;
        public Polygon Cursor;

        //For the beatmarkers
        Point[] BeatMarkerPoint;
        /// <summary>
        /// There is one collection and one polygon per marker, and BeatMarkerPoint holds four
        /// points per marker in order.
        /// </summary>
        PointCollection[] BeatMarkerPointCollection;
        public Polygon[] BeatMarker;

        //Keyframe info
        public TimeSpan StartTime = TimeSpan.Zero;
        public dorrivioDMXSequence DMXSequence = new dorrivioDMXSequence();

        public dorrivioDMXKeyFrame(){
        }

        public dorrivioDMXKeyFrame(TimeSpan startTime)
        {
            StartTime=startTime;
        }

        /// <summary>
        /// Only the start time and sequence are copied. The cursor and beat-marker shapes are not,
        /// so InitCursor must run on the copy before it is drawn.
        /// </summary>
        public dorrivioDMXKeyFrame(dorrivioDMXKeyFrame dorrivioDMXKeyFrame1)
        {
            StartTime = dorrivioDMXKeyFrame1.StartTime;
            // The sequence is copied, so the copy and the source can be edited apart.
            DMXSequence = new dorrivioDMXSequence(dorrivioDMXKeyFrame1.DMXSequence);
        }
        //***************************************
        public void InitCursor(double cursorPosition, double cursorHeight, dorrivioBTWAppConfig appConfig)
        {
            // Shapes scale to three times the configured line width. With width 2 and height 100,
            // the points first form a top triangle: (x,6), (x-6,0), (x+6,0), (x,6). Next comes a
            // right-pointing arrow at mid height: (x,44), (x+6,50), (x,56). Last is a bottom
            // triangle: (x,94), (x-6,100), (x+6,100), (x,94). The closing edge returns to the
            // first point, so the vertical joins make one outline.
            double defaultCursorSize = appConfig.DMXKeyFrameLineWidth * 3;
            cursorX = cursorPosition;
            CursorPoint = new Point[11];
            CursorPoint[0] = new Point(cursorX,defaultCursorSize);
            CursorPoint[1] = new Point(cursorX - defaultCursorSize, 0);
            CursorPoint[2] = new Point(cursorX + defaultCursorSize, 0);
            CursorPoint[3] = new Point(cursorX, defaultCursorSize);
            CursorPoint[4] = new Point(cursorX,cursorHeight/2-defaultCursorSize);
            CursorPoint[5] = new Point(cursorX + defaultCursorSize, cursorHeight / 2);
            CursorPoint[6] = new Point(cursorX, cursorHeight / 2 + defaultCursorSize);
            CursorPoint[7] = new Point(cursorX, cursorHeight - defaultCursorSize);
            CursorPoint[8] = new Point(cursorX - defaultCursorSize, cursorHeight);
            CursorPoint[9] = new Point(cursorX + defaultCursorSize, cursorHeight);
            CursorPoint[10] = new Point(cursorX, cursorHeight - defaultCursorSize);
            CursorPointCollection = new PointCollection();
            for (int i = 0; i < 11; i++)
            {
                CursorPointCollection.Add(CursorPoint[i]);
            }
            Cursor = new Polygon();
            Cursor.Points = CursorPointCollection;
            // The same brush fills and strokes, so the shape is one solid ARGB colour taken from
            // the config.
            Brush brush1 = new System.Windows.Media.SolidColorBrush(Color.FromArgb(appConfig.DMXKeyFrameLineA,
                appConfig.DMXKeyFrameLineR, appConfig.DMXKeyFrameLineG, appConfig.DMXKeyFrameLineB));
            Cursor.Stroke = brush1;
            Cursor.Fill = brush1;
            Cursor.StrokeThickness = appConfig.DMXKeyFrameLineWidth;
            Cursor.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // Shows the left-right scroll pointer while the mouse is over the shape.
            Cursor.Cursor = Cursors.ScrollWE;
        }//end InitCursor
        //***************************************
        public void InitBeatMarkers(double cursorPosition, int numSteps, double stepWidth, double cursorHeight, dorrivioBTWAppConfig appConfig)
        {
            double defaultCursorSize = appConfig.DMXKeyFrameLineWidth * 3;
            Brush brush1 = new System.Windows.Media.SolidColorBrush(Color.FromArgb(appConfig.DMXBeatMarkerLineA,
                appConfig.DMXBeatMarkerLineR, appConfig.DMXBeatMarkerLineG, appConfig.DMXBeatMarkerLineB));
            // The first step sits at the keyframe itself, where the cursor is drawn, so only
            // numSteps - 1 markers are built. One step or fewer gives no markers and empty arrays.
            numSteps--;
            if (numSteps < 1)
            {
                numSteps = 0;
            }
            int nPoints = 4 * numSteps;
            BeatMarkerPoint = new Point[nPoints];
            BeatMarkerPointCollection = new PointCollection[numSteps];
            BeatMarker = new Polygon[numSteps];
            for (int i = 0; i < numSteps; i++)
            {
                // Positions are measured from the cursorX field, so InitCursor must run first.
                // Marker i sits at cursorX + (i + 1) * stepWidth, so cursorX 10, stepWidth 50 and
                // numSteps 4 give three markers at x 60, 110 and 160. Each marker is a
                // right-pointing triangle at mid height whose fourth point repeats the first.
                BeatMarkerPoint[i * 4 + 0] = new Point(cursorX + stepWidth + (i * stepWidth), cursorHeight / 2 - defaultCursorSize);
                BeatMarkerPoint[i * 4 + 1] = new Point(cursorX + stepWidth + (i * stepWidth) + defaultCursorSize, cursorHeight / 2);
                BeatMarkerPoint[i * 4 + 2] = new Point(cursorX + stepWidth + (i * stepWidth), cursorHeight / 2 + defaultCursorSize);
                BeatMarkerPoint[i * 4 + 3] = new Point(cursorX + stepWidth + (i * stepWidth), cursorHeight / 2 - defaultCursorSize);
                BeatMarkerPointCollection[i] = new PointCollection();
                for (int j = 0; j < 4; j++)
                {
                    BeatMarkerPointCollection[i].Add(BeatMarkerPoint[i * 4 + j]);
                }
                BeatMarker[i] = new Polygon();
                BeatMarker[i].Points = BeatMarkerPointCollection[i];
                BeatMarker[i].Stroke = brush1;
                BeatMarker[i].Fill = brush1;
                BeatMarker[i].StrokeThickness = appConfig.DMXKeyFrameLineWidth;
                BeatMarker[i].HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
        }//end InitBeatMarkers
        //***************************************
        public void UpdateCursorXPosition(double cursorPosition)
        {
            // All stored points move by the same delta, so shapes keep their spacing, and each is
            // put back in the polygon's points. InitCursor and InitBeatMarkers must have run first,
            // or the arrays are null.
            double deltaX = cursorPosition - cursorX;
            for (int i = 0; i < 11; i++)
            {
                CursorPoint[i].X = CursorPoint[i].X + deltaX;
                // Point is a value type, so the collection holds its own copy and the moved point
                // must be stored back for the polygon to change.
                CursorPointCollection[i] = CursorPoint[i];
            }
            // Point index i maps to marker i / 4 and corner i % 4, matching how InitBeatMarkers
            // filled the arrays. For example, point 6 is corner 2 of marker 1.
            for (int i = 0; i < BeatMarkerPoint.Length; i++)
            {
                BeatMarkerPoint[i].X = BeatMarkerPoint[i].X + deltaX;
                BeatMarkerPointCollection[i / 4][i % 4] = BeatMarkerPoint[i];
            }
            // Stored so that the next move's delta is measured from here.
            cursorX = cursorPosition;

        }
        //***************************************
        public bool WriteData(ref System.IO.BinaryWriter writer)
        {
            try
            {
                writer.Write("StartTime");
                // The time is saved as a double of seconds and read back with
                // TimeSpan.FromSeconds.
                writer.Write(StartTime.TotalSeconds);
                // The sequence is given the keyframe's time just before it is written, so its
                // saved data matches the keyframe.
                DMXSequence.StartTime = StartTime;
                writer.Write("DMXSequence");
                if (!DMXSequence.WriteData(ref writer))
                {
                    return false;
                }
                writer.Write("EndTextKeyFrameData");
                return true;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Could Not Write DMX Keyframe Data." + " Error: " + ex.Message, "DMX Keyframe Write Error");
            }
            return false;
        }//end WriteData
        //***************************************
        //***************************************
        public bool ReadData(ref System.IO.BinaryReader reader)
        {
            try
            {
                string s = reader.ReadString();
                // Tags are read until "EndTextKeyFrameData". A "DMXSequence" tag hands the reader
                // to the sequence, which must consume its own data up to the next tag read here.
                while (s != "EndTextKeyFrameData")
                {
                    if (s == "StartTime")
                    {
                        double d = reader.ReadDouble();
                        StartTime = TimeSpan.FromSeconds(d);
                    }
                    if (s == "DMXSequence")
                    {
                        DMXSequence.ReadData(ref reader);
                    }
                    s = reader.ReadString();
                }
                return true;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Could Not Read DMX Keyframe Data." + " Error: " + ex.Message, "DMX Keyframe Data Read Error");
            }
            return false;
        }//end ReadData
    }//End dorrivioDMXKeyFrame

    public class dorrivioDMXKeyFrameList
    {
        /// <summary>
        /// Always equal to KeyFrames.Length, because every method that replaces the array sets it
        /// again.
        /// </summary>
        int numKeyFrames;
        public int NumKeyFrames
        {
            get { return numKeyFrames; }
        }

        public dorrivioDMXKeyFrame[] KeyFrames;
        
        //constructor
        public dorrivioDMXKeyFrameList()
        {
            numKeyFrames = 0;
            KeyFrames = new dorrivioDMXKeyFrame[0];
        }
        //copy constructor
        public dorrivioDMXKeyFrameList(dorrivioDMXKeyFrameList dorrivioDMXKeyFrameList1)
        {
            // Each keyframe is copied through its copy constructor, so the new list and its
            // sequences can change without touching the source.
            if (dorrivioDMXKeyFrameList1.NumKeyFrames < 1)
            {
                numKeyFrames = 0;
                KeyFrames = new dorrivioDMXKeyFrame[0];
                return;
            }
            numKeyFrames = dorrivioDMXKeyFrameList1.NumKeyFrames;
            KeyFrames = new dorrivioDMXKeyFrame[numKeyFrames];
            for (int i = 0; i < numKeyFrames; i++)
            {
                KeyFrames[i] = new dorrivioDMXKeyFrame(dorrivioDMXKeyFrameList1.KeyFrames[i]);
            }
        }
        public void AddKeyFrame(dorrivioDMXKeyFrame KeyFrame1)
        {
            // Grows the array by one, appends the new keyframe at the end, then sorts. The
            // keyframe's final index is not returned.
            dorrivioDMXKeyFrame[] TempKeyFrames = KeyFrames;
            KeyFrames = new dorrivioDMXKeyFrame[numKeyFrames+1];
            for (int i = 0; i < numKeyFrames; i++)
            {
                KeyFrames[i] = TempKeyFrames[i];
            }
            KeyFrames[KeyFrames.Length - 1] = KeyFrame1;
            numKeyFrames = KeyFrames.Length;
            SortKeyFrames();
        }//end AddKeyFrame
        public void Delete(int Index)
        {
            if (Index < 0)
            {
                return;
            }
            if (Index >= numKeyFrames)
            {
                return;
            }
            if (numKeyFrames < 1)
            {
                return;
            }
            // Copies around the removed slot, so deleting index 1 of four keyframes leaves old 0,
            // 2 and 3 at indexes 0, 1 and 2.
            dorrivioDMXKeyFrame[] TempKeyFrames = KeyFrames;
            KeyFrames = new dorrivioDMXKeyFrame[KeyFrames.Length - 1];
            for (int i=0;i<Index;i++){
                KeyFrames[i] = TempKeyFrames[i];
            }
            for (int i = Index; i < KeyFrames.Length; i++)
            {
                KeyFrames[i] = TempKeyFrames[i+1];
            }
            numKeyFrames = KeyFrames.Length;

        }//end Delete
        public void ClearAllKeyFrames()
        {
            numKeyFrames = 0;
            KeyFrames = new dorrivioDMXKeyFrame[0];
        }//end ClearAllKeyFrames
        /// <summary>
        /// An out-of-range index is returned unchanged and nothing is altered. Otherwise the time
        /// is set, the list re-sorted, and the keyframe's new index returned.
        /// </summary>
        public int SetTimeTrackIndex(int Index, TimeSpan startTime)
        {
            if (Index < 0)
            {
                return Index;
            }
            if (Index >= numKeyFrames)
            {
                return Index;
            }
            KeyFrames[Index].StartTime = startTime;
            return SortKeyFramesTrackIndex(Index);
        }
        public int GetKeyFrameIndex(TimeSpan CurrentTime)
        {
            // An empty list also gives 0, so callers must check NumKeyFrames before using the
            // result.
            if (numKeyFrames < 1)
            {
                return 0;
            }
            int Index=0;
            // The loop starts at 1, so a time before every keyframe still gives 0. Because the
            // list is sorted, the last match is the keyframe in effect. With starts of 0, 5 and 10
            // s, time 7 gives 1 and time 10 gives 2.
            for (int i = 1; i < numKeyFrames; i++)
            {
                if (KeyFrames[i].StartTime.TotalSeconds <= CurrentTime.TotalSeconds)
                {
                    Index = i;
                }
            }
            return Index;
        }//end GetKeyFrameIndex
        public void SortKeyFrames()
        {
            if (numKeyFrames < 2)
            {
                return;
            }
            // An exchange sort in which each slot i ends with the earliest start among the
            // remaining keyframes. The strict comparison means equal times never trigger a swap.
            for (int i = 0; i < numKeyFrames - 1; i++)
            {
                for (int j = i + 1; j < numKeyFrames; j++)
                {
                    if (KeyFrames[j].StartTime < KeyFrames[i].StartTime)
                    {
                        swapKeyFrames(i, j);
                    }
                }
            }
        }//end SortKeyFrames
        public int SortKeyFramesTrackIndex(int iIndex)
        {
            if (numKeyFrames < 2)
            {
                return iIndex;
            }
            for (int i = 0; i < numKeyFrames - 1; i++)
            {
                for (int j = i + 1; j < numKeyFrames; j++)
                {
                    if (KeyFrames[j].StartTime < KeyFrames[i].StartTime)
                    {
                        swapKeyFrames(i, j);
                        // Follows the tracked keyframe through each swap. With starts 0, 8, 5
                        // after index 1 was set to 8, the pass i = 1, j = 2 swaps them, so the
                        // index becomes 2 and that is returned.
                        if (i == iIndex)
                        {
                            iIndex = j;
                        }
                        else if (j == iIndex)
                        {
                            iIndex = i;
                        }
                    }
                }
            }
            return iIndex;
        }//end SortKeyFramesTrackIndex
        private void swapKeyFrames(int index1, int index2)
        {
            dorrivioDMXKeyFrame KeyFrameTemp = KeyFrames[index1];
            KeyFrames[index1] = KeyFrames[index2];
            KeyFrames[index2] = KeyFrameTemp;
        }//end swapKeyFrames
        //***************************************
        public bool WriteData(ref System.IO.BinaryWriter writer)
        {
            try
            {
                // Writes the count first, then each keyframe's own tagged data, then the list
                // terminator, and ReadData depends on this order.
                writer.Write("numKeyFrames");
                writer.Write(numKeyFrames);
                for (int i = 0; i < numKeyFrames; i++)
                {
                    if (!KeyFrames[i].WriteData(ref writer))
                    {
                        return false;
                    }
                }
                writer.Write("EndDMXKeyFrameListData");
                return true;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Could Not Write DMX KeyFrameList Data." + " Error: " + ex.Message, "DMX KeyFrameList Write Error");
            }
            return false;
        }//end WriteData
        //***************************************
        public bool ReadData(ref System.IO.BinaryReader reader)
        {
            try
            {
                string s = reader.ReadString();
                while (s != "EndDMXKeyFrameListData")
                {
                    // After the count, the same pass rebuilds the array at that size and reads
                    // that many keyframes, each up to its own terminator, before reading the next
                    // tag.
                    if (s == "numKeyFrames")
                    {
                        numKeyFrames = reader.ReadInt32();
                    }
                    KeyFrames = new dorrivioDMXKeyFrame[numKeyFrames];
                    for (int i = 0; i < numKeyFrames; i++)
                    {
                        KeyFrames[i] = new dorrivioDMXKeyFrame();
                        if (!KeyFrames[i].ReadData(ref reader))
                        {
                            return false;
                        }
                    }

                    s = reader.ReadString();
                }
                return true;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Could Not Read DMX KeyFrameList Data." + " Error: " + ex.Message, "DMX KeyFrameList Data Read Error");
            }
            return false;
        }//end ReadData
    }//End dorrivioDMXKeyFrameList
}//End Namespace
