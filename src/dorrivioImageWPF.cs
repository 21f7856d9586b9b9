using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NAudio.Wave;

namespace BackingTrackWorkstation
{
	/// <summary>
	/// Holds a raw pixel buffer that can be drawn into directly and turned into a BitmapSource with
	/// CopyTo; rows are Ystride bytes apart and pixels Xstride bytes apart.
	/// </summary>
	public class dorrivioImageWPF
	{
		public byte[] BitmapData; // allocate the exact amount of memory we need because the bitmap buffer doesn't allow changing size

		public double DpiX;
		public double DpiY;

		private int _width;
		private int _height;
		private int _byteSize;
		private int _xStride;
		private int _yStride;
		private PixelFormat _pixelFormat;

		private double _waveformDrawProgress = 0.0;

		// ///////////////////////////////////////////////////////////////////
		// constructor creates buffer from existing image
		public dorrivioImageWPF(BitmapSource bitmapImage1)
		{
			_width = bitmapImage1.PixelWidth;
			_height = bitmapImage1.PixelHeight;

			_pixelFormat = bitmapImage1.Format;

			_xStride = _pixelFormat.BitsPerPixel / 8;
			// Row stride rounds the bit count up to whole bytes; at 32 bits per pixel a 500 pixel
			// row is (500*32+7)/8 = 2000 bytes.
			_yStride = ((_width * _pixelFormat.BitsPerPixel) + 7) / 8;

			_byteSize = _yStride * _height;

			DpiX = bitmapImage1.DpiX;
			DpiY = bitmapImage1.DpiY;

			// create and copy the image buffer
			BitmapData = new byte[_byteSize];
			// Copying with the same stride used to size the buffer keeps the row offsets used by
			// the drawing methods valid.
			bitmapImage1.CopyPixels(BitmapData, _yStride, 0);
		}

		public dorrivioImageWPF(int iWidth, int iHeight)
		{
			_width = iWidth;
			_height = iHeight;

			// Bgr32 gives 4 bytes per pixel with blue first, which is the byte order Fill and
			// DrawLineVert write in; the fourth byte is left at zero.
			_pixelFormat = PixelFormats.Bgr32;

			_xStride = _pixelFormat.BitsPerPixel / 8;
			_yStride = ((_width * _pixelFormat.BitsPerPixel) + 7) / 8;

			_byteSize = _yStride * _height;

			DpiX = 96.0;
			DpiY = 96.0;

			// create the image buffer
			BitmapData = new byte[_byteSize];
		}

		// read only properties
		public int Width
		{
			get { return _width; }
		}
		public int Height
		{
			get { return _height; }
		}
		public int Xstride
		{
			get { return _xStride; }
		}
		public int Ystride
		{
			get { return _yStride; }
		}
		public int TotalByteSize
		{
			get { return _byteSize; }
		}
		public PixelFormat Format
		{
			get { return _pixelFormat; }
		}
		public double WaveformDrawProgress
		{
			get { return _waveformDrawProgress; }
		}

		public bool IsWaveformDrawCancelled = false;

		// ------------------------------------------
		// create an image from the BitmapData buffer
		public void CopyTo(ref BitmapSource bmp1)
		{
			// create a bitmap from the buffer
			bmp1 = BitmapSource.Create(_width, _height, DpiX, DpiY, _pixelFormat, null, BitmapData, _yStride);

		} // end of function CopyTo() ----------------------------

		// Just fill the whole image a single color
		public void Fill(byte R, byte G, byte B)
		{
			// An image with zero width or height has nothing to fill.
			if (_byteSize < 1) return;

			for (int y = 0; y < _height; ++y)
			{
				int i = y * _yStride;
				for (int x = 0; x < _width; ++x)
				{
					BitmapData[i + 0] = B;
					BitmapData[i + 1] = G;
					BitmapData[i + 2] = R;
					i += _xStride;
				}
			}
		} // end of function Fill() ---------


		/// <summary>
		/// Draws one pixel wide vertical line from Y1 to Y2 inclusive; the ends may come in either
		/// order and are clipped to the image, and a column outside the image draws nothing.
		/// </summary>
		public void DrawLineVert(int Y1, int Y2, int X, byte redVal, byte grnVal, byte bluVal)
		{

			if (Y2 < Y1)
			{
				int tmpY = Y1;
				Y1 = Y2; Y2 = tmpY;
			}

			// don't attempt to draw the line if it's not visible
			if (X < 0) return;
			if (X >= (_width)) return;
			if (Y1 >= (_height)) return;
			if (Y2 < 0) return;

			// only draw the line if it's visible from the top of the panel
			Y1 = Y1 < 0 ? 0 : Y1;
			// only draw the line if it's visible from the bottom of the panel
			Y2 = Y2 >= _height - 1 ? _height - 1 : Y2;

			int i = (Y1 * _yStride) + (X * _xStride);

			BitmapData[i + 0] = bluVal;
			BitmapData[i + 1] = grnVal;
			BitmapData[i + 2] = redVal;

			for (int y1 = Y1 + 1; y1 <= Y2; y1++)
			{
				i += _yStride;
				BitmapData[i + 0] = bluVal;
				BitmapData[i + 1] = grnVal;
				BitmapData[i + 2] = redVal;
			}
		} // end of function DrawLineVert() ---------------

		// Load and draw an audio file on this image/panel:
		public bool DrawWaveform(string sFilename, int MaxPixelsPerSecond)
		{
			_waveformDrawProgress = 0;

			try
			{
				if (!File.Exists(sFilename))
				{
					MessageBox.Show("File does not exist: " + sFilename, "Load Audio File Error...", MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}
				FileInfo fiTest = new FileInfo(sFilename);
				AUDIODATA_TYPE dtype = AUDIODATA_TYPE.None;
				// The extension is matched in any case; any other type returns false with no
				// message.
				if (fiTest.Extension.ToLower() == ".mp3") dtype = AUDIODATA_TYPE.MP3;
				if (fiTest.Extension.ToLower() == ".wav") dtype = AUDIODATA_TYPE.WAV;
				if (dtype == AUDIODATA_TYPE.None) return false;

				WaveChannel32 WaveChannel;

				if (dtype == AUDIODATA_TYPE.MP3) WaveChannel = new WaveChannel32(new Mp3FileReader(sFilename));
				else WaveChannel = new WaveChannel32(new WaveFileReader(sFilename));

				WaveChannel.Volume = 1.0f;

				try
				{
					return DrawWaveform(WaveChannel, MaxPixelsPerSecond);
				}
				finally
				{
					WaveChannel.Dispose();   // Also closes the file reader, so the file is not left open
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could Not Draw Waveform: " + sFilename + ".  Error: " + ex.Message, "Audio File Error...", MessageBoxButton.OK, MessageBoxImage.Error);

				return false;
			}
		} // end of function DrawWaveform() ------------------


		/// <summary>
		/// Draws one vertical min/max line per pixel column, channel 0 in the upper half and
		/// channel 1 in the lower half; at 100 pixels per second a 30 second track gives 3000
		/// columns.
		/// </summary>
		public bool DrawWaveform(NAudio.Wave.WaveChannel32 WaveChannel, int MaxPixelsPerSecond)
		{
			_waveformDrawProgress = 0;
			IsWaveformDrawCancelled = false;

			int WaveChannels = WaveChannel.WaveFormat.Channels;
			int WaveBytes = WaveChannel.WaveFormat.BitsPerSample / 8;

			int TotalPixels = (int)(WaveChannel.TotalTime.TotalSeconds * MaxPixelsPerSecond);
			// Samples per column: 44100 Hz at 100 pixels per second reads 441 sample frames per
			// column.
			int TotalSamples = WaveChannel.WaveFormat.SampleRate / MaxPixelsPerSecond;

			int WaveBlockAlign = WaveBytes * WaveChannels;
			int readSize = TotalSamples * WaveBytes * WaveChannels;
			byte[] readBuf = new byte[readSize];

			WaveChannel.Position = 0;

			int bytesRead;
			float[] curMinSampleL = new float[WaveChannels];
			float[] curMaxSampleL = new float[WaveChannels];

			int lineMin, lineMax;

			// Each channel gets an equal band and the zero line sits in its middle; a 200 pixel
			// high stereo image gives bands of 100 with a half height of 50.
			float totalMinMaxRange = _height / WaveChannels / 2;

			// Get the line's colors:
			byte[] redVals = new byte[WaveChannels];
			byte[] grnVals = new byte[WaveChannels];
			byte[] bluVals = new byte[WaveChannels];

			// Set line color:
			redVals[0] = 64;
			grnVals[0] = 64;
			bluVals[0] = 255;
			// Set line color:
			redVals[1] = 255;
			grnVals[1] = 64;
			bluVals[1] = 64;

			for (int x = 0; x < TotalPixels; x++)
			{
				_waveformDrawProgress = (double)x / (double)TotalPixels;
				// Another thread can set IsWaveformDrawCancelled to stop the draw; the image then
				// holds only the columns drawn so far.
				if (IsWaveformDrawCancelled) return false;

				// Clear min/max arrays:
				for (int c = 0; c < WaveChannels; c++)
				{
					curMinSampleL[c] = 0;
					curMaxSampleL[c] = 0;
				}

				// Seeking per column keeps each column aligned to its time even if a read returns
				// fewer bytes than asked for.
				WaveChannel.CurrentTime = TimeSpan.FromSeconds((double)x / (double)MaxPixelsPerSecond);

				bytesRead = WaveChannel.Read(readBuf, 0, readSize);
				if (bytesRead == 0) break;

				// Scan the sample buffer to get the min/max values
				for (int bPos = 0; bPos < bytesRead;)
				{
					for (int currentChannel = 0; currentChannel < WaveChannels; currentChannel++)
					{
						// WaveChannel32 delivers 32 bit float samples, so each value is read as a
						// float at its channel's offset within the frame.
						float sVal = BitConverter.ToSingle(readBuf, bPos + (currentChannel * WaveBytes));
						if (sVal < curMinSampleL[currentChannel]) curMinSampleL[currentChannel] = sVal;
						if (sVal > curMaxSampleL[currentChannel]) curMaxSampleL[currentChannel] = sVal;
					}
					bPos += WaveBlockAlign;
				}

				for (int p = 0; p < WaveChannels; p++)
				{
					// scale curMinSample/curMaxSample for the display:
					int lineMinMaxZero = (int)(totalMinMaxRange + (p * totalMinMaxRange * 2));

					// A sample of -1 to 1 maps to -50 to +50 rows around that centre, so a full
					// scale sample reaches the band's edge.
					lineMin = (int)(curMinSampleL[p] * totalMinMaxRange) + lineMinMaxZero;
					lineMax = (int)(curMaxSampleL[p] * totalMinMaxRange) + lineMinMaxZero;

					DrawLineVert(lineMin, lineMax, x, redVals[p], grnVals[p], bluVals[p]);
				}

			} // end of for loop TotalPixels

			WaveChannel.Position = 0;

			_waveformDrawProgress = 1.0;
			return true;
		} // end of function DrawWaveform() ------------

		public enum AUDIODATA_TYPE
		{
			None = 0,
			WAV = 1,
			MP3 = 2
		};

	}
}
