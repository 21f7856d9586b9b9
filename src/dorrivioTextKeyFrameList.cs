using System;
using System.Windows;
using System.IO;

namespace BackingTrackWorkstation
{
	/// <summary>
	/// Keyframes kept sorted by StartTime; numKeyFrames always equals KeyFrames.Length after each
	/// change. A new list starts with one keyframe at time zero on line 0.
	/// </summary>
	public class dorrivioTextKeyFrameList
	{
		private int					numKeyFrames;
		public dorrivioTextKeyFrame[]	KeyFrames;
		public int					NumKeyFrames { get { return numKeyFrames; } }

		public dorrivioTextKeyFrameList()
		{
			numKeyFrames = 1;
			KeyFrames = new dorrivioTextKeyFrame[numKeyFrames];
			KeyFrames[0] = new dorrivioTextKeyFrame( TimeSpan.Zero, 0, true, "", false );
		}

		// initialize object with existing object
		public dorrivioTextKeyFrameList( dorrivioTextKeyFrameList dorrivioTextKeyFrameList1 )
		{
			numKeyFrames = dorrivioTextKeyFrameList1.NumKeyFrames;
			KeyFrames = new dorrivioTextKeyFrame[numKeyFrames];

			for( int i = 0; i < numKeyFrames; ++i )
			{
				KeyFrames[i] = new dorrivioTextKeyFrame( dorrivioTextKeyFrameList1.KeyFrames[i] );
			}
		}

		/// <summary>
		/// Grows the array by one on each add, then re-sorts, so the added frame's index is not
		/// necessarily the last.
		/// </summary>
		public void AddKeyFrame( dorrivioTextKeyFrame KeyFrame1 )
		{
			dorrivioTextKeyFrame[] keyframes = KeyFrames;
			KeyFrames = new dorrivioTextKeyFrame[numKeyFrames + 1];
			for( int i = 0; i < numKeyFrames; ++i )
				KeyFrames[i] = keyframes[i];
			KeyFrames[KeyFrames.Length - 1] = KeyFrame1;
			numKeyFrames = KeyFrames.Length;
			SortKeyFrames();
		}

		/// <summary>
		/// Out-of-range indices are ignored. Removing keeps order, so no re-sort is needed.
		/// </summary>
		public void Delete( int Index )
		{
			if( Index < 0 )
				return;
			if( Index >= numKeyFrames )
				return;
			if( numKeyFrames < 1 )
				return;

			dorrivioTextKeyFrame[] tempKeyFrames = KeyFrames;
			KeyFrames = new dorrivioTextKeyFrame[KeyFrames.Length - 1];
			for( int i = 0; i < Index; ++i )
				KeyFrames[i] = tempKeyFrames[i];
			for( int i = Index; i < KeyFrames.Length; ++i )
				KeyFrames[i] = tempKeyFrames[i+1];
			numKeyFrames = KeyFrames.Length;
		}

		public void ClearAllKeyFrames()
		{
			numKeyFrames = 0;
			KeyFrames = new dorrivioTextKeyFrame[0];
		}

		// used by the TextTimelineTrackPanel when the Time is changed for a single Text Keyframe
		// returns the new index of the KeyFrame being updated once the KeyFrames have been sorted
		public int SetTimeTrackIndex( int Index, TimeSpan startTime )
		{
			if( Index < 0 )
				return Index;
			if( Index >= numKeyFrames )
				return Index;

			// update the text keyframe time
			KeyFrames[Index].StartTime = startTime;

			// sort the text keyframes so that they are in time order
			return SortKeyFramesTrackIndex( Index );
		}

		// used when the time is updated manually usign text boxes etc
		public void SetTime_old( int Index, TimeSpan startTime )
		{
			if( Index < 0 )
				return;
			if( Index >= numKeyFrames )
				return;

			KeyFrames[Index].StartTime = startTime;
			SortKeyFrames();
		}

		public void SetLineText( int Index, int lineNumber, string lineText )
		{
			if( Index < 0 )
				return;
			if( Index >= numKeyFrames )
				return;

			KeyFrames[Index].LineNumber = lineNumber;
			KeyFrames[Index].LineText = lineText;
		}

		/// <summary>
		/// Returns the last keyframe whose start is at or before CurrentTime. Frame 0 is returned
		/// for times before frame 1, even if frame 0 itself starts later; an empty list also gives
		/// 0.
		/// </summary>
		public int GetKeyFrameIndex( TimeSpan CurrentTime )
		{
			if( numKeyFrames < 1 )
				return 0;

			int retIndex = 0;

			for( int i = 1; i < numKeyFrames; ++i )
			{
				if( KeyFrames[i].StartTime.TotalSeconds <= CurrentTime.TotalSeconds )
					retIndex = i;
			}

			return retIndex;
		}

		/// <summary>
		/// Interpolates linearly between the surrounding keyframes and truncates toward zero. For
		/// frames at 10 s on line 4 and 20 s on line 8, at 15 s this gives 4 + (int)(4 × 0.5) = 6.
		/// </summary>
		public int GetLineNumber( TimeSpan CurrentTime )
		{
			// there are no timeline keyframes so return zero
			if( numKeyFrames < 1 )
				return 0;

			// if there is only one keyframe then just return the line number from this keyframe
			if( numKeyFrames == 1 )
				return KeyFrames[0].LineNumber;

			// now find the index of the preceeding keyframe for this CurrentTime
			int index1 = GetKeyFrameIndex( CurrentTime );
			int index2 = index1 + 1;
			if( index2 >= numKeyFrames )
				return KeyFrames[index1].LineNumber;

			// now calculate the line number between these two keyframes
			// based on the Current Time
			double time1 = KeyFrames[index1].StartTime.TotalSeconds;
			double time2 = KeyFrames[index2].StartTime.TotalSeconds;
			if( time1 == time2 )
			{
				// Equal start times would divide by zero, so the later frame's line is used.
				return KeyFrames[index2].LineNumber;
			}
			double period = ( CurrentTime.TotalSeconds - time1 ) / ( time2 - time1 );

			double N = (double)(KeyFrames[index2].LineNumber - KeyFrames[index1].LineNumber) * period;

			return KeyFrames[index1].LineNumber + (int)N;
		}

		/// <summary>
		/// A simple O(n²) exchange sort that is fine for small lists. It is not stable, so frames
		/// with equal times may reorder.
		/// </summary>
		public void SortKeyFrames()
		{
			if( numKeyFrames < 2 )
				return;
			for( int i = 0; i < (numKeyFrames - 1); ++i )
			{
				for( int j = i + 1; j < numKeyFrames; ++j )
				{
					// Compare KeyFrame start times
					if( KeyFrames[j].StartTime < KeyFrames[i].StartTime )
					{
						swapKeyFrames( i, j );
					}
				}
			}
		}

		// sort the Text KeyFrames in Time order after the TimeTrack changes

		public int SortKeyFramesTrackIndex( int iIndex )
		{
			if( numKeyFrames < 2 )
				return iIndex;
			for( int i = 0; i < ( numKeyFrames - 1 ); ++i )
			{
				for( int j = i + 1; j < numKeyFrames; ++j )
				{
					// Compare KeyFrame start times
					if( KeyFrames[j].StartTime < KeyFrames[i].StartTime )
					{
						// swap the KeyFrames
						swapKeyFrames( i, j );

						// also swap the index marker being updated
						if( i == iIndex )
							iIndex = j;
						else if( j == iIndex )
							iIndex = i;
					}
				}
			}

			// return the new updated index of the KeyFrame being updated
			return iIndex;
		}

		private void swapKeyFrames( int index1, int index2 )
		{
			// swap the KeyFrames
			dorrivioTextKeyFrame temp = KeyFrames[index1];
			KeyFrames[index1] = KeyFrames[index2];
			KeyFrames[index2] = temp;
		}

		// write this data to a file.
		public bool WriteData( ref BinaryWriter writer )
		{
			try
			{
				// The count is written before the frames, and ReadData allocates the array from
				// it.
				writer.Write( "numKeyFrames" );
				writer.Write( numKeyFrames );
				for( int i = 0; i < numKeyFrames; ++i )
				{
					KeyFrames[i].WriteData( ref writer );
				}
				writer.Write( "EndTextKeyFrameListData" );

				return true;
			}
			catch( Exception ex )
			{
				MessageBox.Show( "Could Not Write Text KeyFrameList Data." + " Error: " + ex.Message, "Text KeyFrameList Write Error" );
				return false;
			}
		}
		/// <summary>
		/// The array is rebuilt each time a tag is read; frames are read right after the count,
		/// then the loop expects the end tag. Any other tag before the count would allocate an
		/// array of the previous size and read frames from the wrong place.
		/// </summary>
		public bool ReadData( ref BinaryReader reader )
		{
			try
			{
				string sInput = reader.ReadString();
				while( sInput != "EndTextKeyFrameListData" )
				{
					if( sInput == "numKeyFrames" )
					{
						numKeyFrames = reader.ReadInt32();
					}

					KeyFrames = new dorrivioTextKeyFrame[numKeyFrames];
					for(  int i = 0; i < numKeyFrames; ++i )
					{
						KeyFrames[i] = new dorrivioTextKeyFrame();
						if( KeyFrames[i].ReadData( ref reader ) == false )
							return false;
					}

					sInput = reader.ReadString();
				}

				return true;
			}
			catch( Exception ex )
			{
				MessageBox.Show( "Could Not Read Text KeyFrameList Data." + " Error: " + ex.Message, "Text KeyFrameList Data Read Error" );
				return false;
			}
		}
	}
}
