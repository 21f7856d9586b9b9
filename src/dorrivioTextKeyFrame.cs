/*
 * Holds one keyframe of a text timeline: start time, line number, line text and flags, plus a WPF
 * Polygon cursor that marks it on a canvas. InitCursor builds the cursor and must run before
 * UpdateCursorXPosition, which shifts the points created there. WriteData writes each field as a
 * name string followed by its value, then a terminator string. ReadData reads name/value pairs
 * until that terminator, so field order in the stream does not matter for the names it knows.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Input;

namespace BackingTrackWorkstation
{
	public class dorrivioTextKeyFrame
	{
		// these are the actual data values in the Text KeyFrame Timeline Track item
		public TimeSpan StartTime = TimeSpan.Zero;
		public int LineNumber;
		public bool IsAutoAddedKeyframe = true;
		public string LineText = "";
		public bool IsTextLineHighlightOn = true;

		// these are drawing variables used to track position and display of cursor
		public double cursorX;           // x position of cursor, reset by UpdateCursorXPosition method
		private Point[] CursorPoint;          // array of 8 points that define the cursor (a triangle on top and a triangle on bottom)
		private PointCollection CursorPointCollection;
		public Polygon Cursor;             // actual cursor that is displayed inside a Canvas panel


		/// <summary>
		/// dorrivioTextKeyFrameList.ReadData creates frames with this constructor and then fills
		/// them through ReadData.
		/// </summary>
		public dorrivioTextKeyFrame()
		{
		}

		// initialize object with data
		public dorrivioTextKeyFrame( TimeSpan startTime, int lineNumber, bool isAutoAddedKeyframe, string lineText, bool isTextLineHighlightOn )
		{
			StartTime = startTime;
			LineNumber = lineNumber;
			IsAutoAddedKeyframe = isAutoAddedKeyframe;
			LineText = lineText;
			IsTextLineHighlightOn = isTextLineHighlightOn;
		}

		// initialize object with existing object
		public dorrivioTextKeyFrame( dorrivioTextKeyFrame dorrivioTextKeyframe1 )
		{
			StartTime = dorrivioTextKeyframe1.StartTime;
			LineNumber = dorrivioTextKeyframe1.LineNumber;
			IsAutoAddedKeyframe = dorrivioTextKeyframe1.IsAutoAddedKeyframe;
			LineText = dorrivioTextKeyframe1.LineText;
			IsTextLineHighlightOn = dorrivioTextKeyframe1.IsTextLineHighlightOn;
		}

		// init the cursor triangles starting positions
		public void InitCursor( double cursorPosition, double cursorHeight, dorrivioBTWAppConfig appConfig )
		{
			// Triangle size scales with line width, e.g. width 2 gives 6. The top triangle has its
			// base at y 0 from x-6 to x+6 and its tip at y 6; the bottom triangle mirrors it at
			// cursorHeight.
			double height = appConfig.TextKeyFrameLineWidth * 3;
			cursorX = cursorPosition;

			CursorPoint = new System.Windows.Point[8];

			CursorPoint[0] = new System.Windows.Point( cursorX, height );
			CursorPoint[1] = new System.Windows.Point( cursorX - height, 0 );
			CursorPoint[2] = new System.Windows.Point( cursorX + height, 0 );
			// Points 3 and 7 repeat each tip so the single polygon returns to the tip, runs down
			// to the bottom triangle, and closes back to point 0, drawing a vertical line between
			// the triangles.
			CursorPoint[3] = new System.Windows.Point( cursorX, height );

			CursorPoint[4] = new System.Windows.Point( cursorX, cursorHeight - height );
			CursorPoint[5] = new System.Windows.Point( cursorX - height, cursorHeight );
			CursorPoint[6] = new System.Windows.Point( cursorX + height, cursorHeight );
			CursorPoint[7] = new System.Windows.Point( cursorX, cursorHeight - height );

			CursorPointCollection = new PointCollection();
			for( int i = 0; i < 8; ++i )
				CursorPointCollection.Add( CursorPoint[i] );
			Cursor = new Polygon();
			Cursor.Points = CursorPointCollection;

			// The same colour from config is used for stroke and fill, so the triangles are solid.
			Brush brush = new SolidColorBrush( Color.FromArgb( appConfig.TextKeyFrameLineA, appConfig.TextKeyFrameLineR, appConfig.TextKeyFrameLineG, appConfig.TextKeyFrameLineB ) );
			Cursor.Stroke = brush;
			Cursor.Fill = brush;
			Cursor.StrokeThickness = appConfig.TextKeyFrameLineWidth;
			Cursor.HorizontalAlignment = HorizontalAlignment.Center;
			// Shows a horizontal-resize pointer when hovering over the cursor.
			Cursor.Cursor = Cursors.ScrollWE;
		}

		// used after removing or adding waveform sample data
		public void UpdateCursorXPosition( double cursorPosition )
		{
			// Shifts by the difference from the previous position, e.g. moving from 100 to 130
			// adds 30 to every point's X.
			double baseX = cursorPosition - cursorX;

			for( int i = 0; i < 8; ++i )
			{
				CursorPoint[i].X = CursorPoint[i].X + baseX;
				// Point is a struct, so the changed copy must be written back into the collection
				// for the Polygon to update.
				CursorPointCollection[i] = CursorPoint[i];
			}

			cursorX = cursorPosition;
		}

		// write this data to a file.
		public bool WriteData( ref BinaryWriter writer )
		{
			try
			{
				writer.Write( "StartTime" );
				// Start time is stored as a double of seconds and rebuilt with
				// TimeSpan.FromSeconds on read.
				writer.Write( StartTime.TotalSeconds );

				writer.Write( "LineNumber" );
				writer.Write( LineNumber );

				writer.Write( "IsAutoAddedKeyframe" );
				writer.Write( IsAutoAddedKeyframe );

				writer.Write( "LineText" );
				writer.Write( LineText );

				writer.Write( "IsTextLineHighlightOn" );
				writer.Write( IsTextLineHighlightOn );

				// ReadData stops only at this marker, so it must be written last.
				writer.Write( "EndTextKeyFrameData" );

				return true;
			}
			catch( Exception ex )
			{
				// Errors are reported and turned into false; the caller decides whether to
				// continue.
				MessageBox.Show( "Could Not Write Text Keyframe Data." + " Error: " + ex.Message, "Text Keyframe Write Error" );
				return false;
			}
		}
		public bool ReadData( ref BinaryReader reader )
		{
			try
			{
				string sInput = reader.ReadString();
				// If the marker never appears, ReadString eventually throws at end of stream,
				// which the catch turns into false.
				while( sInput != "EndTextKeyFrameData" )
				{
					// start time
					if( sInput == "StartTime" )
					{
						double fStartTime = reader.ReadDouble();
						StartTime = TimeSpan.FromSeconds( fStartTime );
					}

					if( sInput == "LineNumber" )
					{
						LineNumber = reader.ReadInt32();
					}

					if( sInput == "IsAutoAddedKeyframe" )
					{
						IsAutoAddedKeyframe = reader.ReadBoolean();
					}

					if( sInput == "LineText" )
					{
						LineText = reader.ReadString();
					}

					if( sInput == "IsTextLineHighlightOn" )
					{
						IsTextLineHighlightOn = reader.ReadBoolean();
					}

					// Reads the next field name; each known name above has already consumed its
					// value.
					sInput = reader.ReadString();
				}

				return true;
			}
			catch( Exception ex )
			{
				MessageBox.Show( "Could Not Read Text Keyframe Data." + " Error: " + ex.Message, "Text Keyframe Data Read Error" );
				return false;
			}
		}
	}
}
