using System;
using System.IO;
using System.Windows;


namespace BackingTrackWorkstation
{
	public class dorrivioDMXSequence
	{
		public enum DMX_TRANSITION { CUT, FADE, PULSE_DOWN, PULSE_UP };

		public string sName;
		public string sFilename;
		public int iNumScenes;
		public dorrivioDMXScene[] SceneList;
		public DMX_TRANSITION Transition;
		public DMX_TRANSITION TransitionOut;
		public dorrivioDMXSceneLength SceneLength;
		public bool bRepeat;
		public double Tempo;
		public TimeSpan StartTime;

   
      public dorrivioDMXSequence() 
		{
			sName = "New Sequence";
			sFilename = "";
         iNumScenes = 0;
			Transition = DMX_TRANSITION.CUT;
			TransitionOut = DMX_TRANSITION.FADE;
			SceneLength = new dorrivioDMXSceneLength();  
			bRepeat = true;
			Tempo = 120.0;
			StartTime = TimeSpan.Zero;
      }

		public dorrivioDMXSequence(dorrivioDMXSequence dorrivioDMXSequence)
		{
			sName = dorrivioDMXSequence.sName;
			sFilename = dorrivioDMXSequence.sFilename;
			iNumScenes = dorrivioDMXSequence.iNumScenes;
			Transition = dorrivioDMXSequence.Transition;
			TransitionOut = dorrivioDMXSequence.TransitionOut;
			SceneLength = new dorrivioDMXSceneLength(dorrivioDMXSequence.SceneLength.Beat);
			bRepeat = dorrivioDMXSequence.bRepeat;
			Tempo = dorrivioDMXSequence.Tempo;
			StartTime = dorrivioDMXSequence.StartTime;

			if(iNumScenes>0)
			{
				SceneList = new dorrivioDMXScene[iNumScenes];
				for(int i=0; i<iNumScenes; i++)
				{
					SceneList[i] = new dorrivioDMXScene(dorrivioDMXSequence.SceneList[i]);
				}
			}
		}

		public dorrivioDMXScene GetFrame(TimeSpan currentTime, double currentTempo, dorrivioVenueDMXSettings Venue1)
		{
			if (iNumScenes < 1)
			{
				return null;
			}


			//Find initial empty frame
			dorrivioDMXScene EmptyScene = new dorrivioDMXScene(SceneList[0]);  //This is generally colors to zero or out scene

			double ctime = currentTime.TotalSeconds;
			double stime = StartTime.TotalSeconds;

			// Before StartTime the first scene is shown, so fixtures sit in the out look until the
			// sequence begins.
			if (ctime < stime)   //Needs to turn of lights before sequence if started
			{
				return EmptyScene;
			}

			// One full pass through every scene. Each scene lasts one SceneLength at the live
			// tempo, so changing the tempo rescales the whole cycle. For example, 4 scenes of 0.5
			// s make a 2.0 s cycle.
			double cycle = iNumScenes * SceneLength.GetBeatSeconds(currentTempo);
			double ptime = ctime - stime;

			if (bRepeat == true)
			{
				//loop sequence
				int icycle = (int)(ptime / cycle);
				// This is the time into the current pass. For example, with a 2.0 s cycle and
				// ptime of 5.3 s, icycle is 2, remtime is 1.3 s and the scene index is 2 when
				// scenes are 0.5 s long.
				double remtime = ptime - (cycle * icycle);
				int isceneindex = (int)(remtime / SceneLength.GetBeatSeconds(currentTempo));

				if (Transition == DMX_TRANSITION.CUT)
				{
					// CUT returns the stored scene itself, not a copy, so a caller that edits the
					// frame edits the sequence.
					return SceneList[isceneindex];  //return current scene on cut
				}
				else
				{  //Do transition
					dorrivioDMXScene Scene1 = new dorrivioDMXScene(SceneList[isceneindex]);
					// On a looping sequence the last scene blends back into the first, so the loop
					// has no jump at the seam.
					dorrivioDMXScene Scene2 = new dorrivioDMXScene(SceneList[0]);  //Will repeate sequence from beginning, copy first scene as 2nd scene
					if (isceneindex < iNumScenes - 1)
					{
						Scene2 = new dorrivioDMXScene(SceneList[isceneindex + 1]);  // copy next scene as second scene
					}
					// This is the fraction through the current scene, from 0 up to just under 1.
					// In the example above, (1.3 - 2*0.5)/0.5 gives 0.6.
					double transValue = (remtime - (isceneindex * SceneLength.GetBeatSeconds(currentTempo))) / SceneLength.GetBeatSeconds(currentTempo);
					// Rgb value will transition from first scene to second scene
					if (Transition == DMX_TRANSITION.FADE)
					{
						return calcSceneFade(Scene1, Scene2, transValue);
					}
					else if (Transition == DMX_TRANSITION.PULSE_DOWN)
					{
						// The pulse modes use only the current scene. Scene2 matters only for
						// FADE.
						return calcScenePulseDown(Scene1, transValue, Venue1);
					}
					else if (Transition == DMX_TRANSITION.PULSE_UP)
					{
						return calcScenePulseUp(Scene1, transValue, Venue1);
					}
				}
			}
			else
			{ //Don't loop sequence
				// Without looping the index keeps growing past the end, so it is clamped below and
				// the lights hold on the last scene.
				int isceneindex = (int)(ptime / SceneLength.GetBeatSeconds(currentTempo));

				//Limit scene length if past sequeence length, lights stay on last scene
				if (isceneindex >= iNumScenes)
				{
					isceneindex = iNumScenes - 1;  //set to last scene
				}
				if (Transition == DMX_TRANSITION.CUT)
				{
					return SceneList[isceneindex];  //return current scene on cut
				}
				else
				{  //Do transition
					dorrivioDMXScene Scene1 = new dorrivioDMXScene(SceneList[isceneindex]);
					// On the last scene of a non-looping sequence both scenes are the same, so a
					// fade settles on it instead of wrapping to the first.
					dorrivioDMXScene Scene2 = new dorrivioDMXScene(SceneList[isceneindex]);  //Sequence does not repeat, copy current scene as 2nd scene
					if (isceneindex < iNumScenes - 1)
					{
						Scene2 = new dorrivioDMXScene(SceneList[isceneindex + 1]);  // copy next scene as second scene
					}
					// After the clamp, ptime can run far past the last scene and give values well
					// above 1, which is why this is limited to 1.0.
					double transValue = (ptime - (isceneindex * SceneLength.GetBeatSeconds(currentTempo))) / SceneLength.GetBeatSeconds(currentTempo);
					if (transValue > 1.0)
						transValue = 1.0;    // Limit past last sequence scene
					// Rgb value will transition from first scene to second scene
					if (Transition == DMX_TRANSITION.FADE)
					{
						return calcSceneFade(Scene1, Scene2, transValue);
					}
					else if (Transition == DMX_TRANSITION.PULSE_DOWN)
					{
						return calcScenePulseDown(Scene1, transValue, Venue1);
					}
					else if (Transition == DMX_TRANSITION.PULSE_UP)
					{
						return calcScenePulseUp(Scene1, transValue, Venue1);
					}

				}
			}

			// This is reached only when Transition holds a value outside the enum, for example an
			// unknown number read from a file.
			return EmptyScene;  // Return empty frame
		}

		/// <summary>
		/// Blends each channel linearly from Scene1 to Scene2. Channels missing from either scene
		/// keep Scene1's value. The byte cast truncates, so with 255 and 0 at 0.5 the result is
		/// 127, not 128.
		/// </summary>
		private dorrivioDMXScene calcSceneFade(dorrivioDMXScene Scene1, dorrivioDMXScene Scene2, double transitionValue)
		{
			if (transitionValue <= 0.0)
			{
				// At the ends an input scene is returned as-is rather than a copy, so the caller
				// may get a shared instance.
				return Scene1;
			}
			if (transitionValue >= 1.0)
			{
				return Scene2;
			}

			dorrivioDMXScene outScene = new dorrivioDMXScene(Scene1);   // Create a copy to be sure there are no variable issues
			double ptsc1 = 1.0 - transitionValue;
			double ptsc2 = transitionValue;
			for (int i = 0; i < Scene1.iNumDevices; i++)    //Assumes both scenes have equal device number... for now
			{
				if (Scene2.iNumDevices > i)
				{
					for (int j = 0; j < Scene1.Preset[i].iNumChannels; j++)   //Assumes both scenes have same number of dmx channels... for now
					{
						if (Scene2.Preset[i].iNumChannels > j)
						{
							double value1 = Scene1.Preset[i].DMXValue[j] * ptsc1;
							double value2 = Scene2.Preset[i].DMXValue[j] * ptsc2;
							outScene.Preset[i].DMXValue[j] = (byte)(value1 + value2);      //transition between two scenes
						}
					}
				}
			}
			return outScene;
		}

		/// <summary>
		/// Dims only the venue's RGB and shutter channels from full to zero across the scene, which
		/// gives a decay after each beat. Other channels keep Scene1's value. At t=0.25, 200
		/// becomes 150.
		/// </summary>
		private dorrivioDMXScene calcScenePulseDown(dorrivioDMXScene Scene1, double transitionValue, dorrivioVenueDMXSettings Venue1)
		{
			if (transitionValue <= 0.0)
			{
				return Scene1;
			}
			if (transitionValue > 1.0)
			{
				transitionValue = 1.0;  // Set to max, just incase
			}

			dorrivioDMXScene outScene = new dorrivioDMXScene(Scene1);   // Create a copy, full Scene1 intensity
			// Devices are matched to presets by position, so venue device i must line up with
			// Preset[i].
			for (int i = 0; i < Venue1.iNumDMXDevices; i++)    // Loop through dmx devices, assign rgb and shutter to the channel
			{
				if (Scene1.iNumDevices > i)  //Make sure that scene has the device
				{
					if (Venue1.DMXDevice[i].bRGB == true)
					{
						int iRch = Venue1.DMXDevice[i].iRChannel;
						int iGch = Venue1.DMXDevice[i].iGChannel;
						int iBch = Venue1.DMXDevice[i].iBChannel;

						if (Scene1.Preset[i].iNumChannels > iRch)
						{
							double inRedValue = (double)Scene1.Preset[i].DMXValue[iRch];   //get red scene intensity
							double outRedValue = inRedValue - (inRedValue * transitionValue);  // pull down to make a pulse
							outScene.Preset[i].DMXValue[iRch] = (byte)(outRedValue);      //transition between two scenes
						}

						if (Scene1.Preset[i].iNumChannels > iGch)
						{
							double inValue = (double)Scene1.Preset[i].DMXValue[iGch];   //get green scene intensity
							double outValue = inValue - (inValue * transitionValue);  // pull down to make a pulse
							outScene.Preset[i].DMXValue[iGch] = (byte)(outValue);      //transition between two scenes
						}

						if (Scene1.Preset[i].iNumChannels > iBch)
						{
							double inValue = (double)Scene1.Preset[i].DMXValue[iBch];   //get blue scene intensity
							double outValue = inValue - (inValue * transitionValue);  // pull down to make a pulse
							outScene.Preset[i].DMXValue[iBch] = (byte)(outValue);      //transition between two scenes
						}
					}
					// Do the shutter mode next
					if (Venue1.DMXDevice[i].bShutter == true)
					{
						int iShch = Venue1.DMXDevice[i].iShutterChannel;

						if (Scene1.Preset[i].iNumChannels > iShch)
						{
							double inValue = (double)Scene1.Preset[i].DMXValue[iShch];   //get shutter scene intensity
							double outValue = inValue - (inValue * transitionValue);  // pull down to make a pulse
							outScene.Preset[i].DMXValue[iShch] = (byte)(outValue);      //transition between two scenes
						}
					}
				}
			}
			return outScene;
		}

		/// <summary>
		/// This is the mirror of the pulse down. The RGB and shutter channels ramp from zero up to
		/// Scene1's level, so 200 at t=0.25 becomes 50. At 1.0 or above the scene is returned
		/// unchanged.
		/// </summary>
		private dorrivioDMXScene calcScenePulseUp(dorrivioDMXScene Scene1, double transitionValue, dorrivioVenueDMXSettings Venue1)
		{
			if(transitionValue >= 1.0)
			{
				return Scene1;
			}
			if (transitionValue < 0.0)
			{
				transitionValue = 0.0;  // Set to min, just incase
			}

			dorrivioDMXScene outScene = new dorrivioDMXScene(Scene1);   // Create a copy, full Scene1 intensity
			for (int i = 0; i < Venue1.iNumDMXDevices; i++)    // Loop through dmx devices, assign rgb and shutter to the channel
			{
				if (Scene1.iNumDevices > i)  //Make sure that scene has the device
				{
					if (Venue1.DMXDevice[i].bRGB == true)
					{
						int iRch = Venue1.DMXDevice[i].iRChannel;
						int iGch = Venue1.DMXDevice[i].iGChannel;
						int iBch = Venue1.DMXDevice[i].iBChannel;

						if (Scene1.Preset[i].iNumChannels > iRch)
						{
							double inRedValue = (double)Scene1.Preset[i].DMXValue[iRch];   //get red scene intensity
							double outRedValue = inRedValue * transitionValue;  // pull down to zero to blend another scene later
							outScene.Preset[i].DMXValue[iRch] = (byte)(outRedValue);      //transition between two scenes
						}

						if (Scene1.Preset[i].iNumChannels > iGch)
						{
							double inValue = (double)Scene1.Preset[i].DMXValue[iGch];   //get green scene intensity
							double outValue = inValue * transitionValue;  // pull down to zero to blend another scene later
							outScene.Preset[i].DMXValue[iGch] = (byte)(outValue);      //transition between two scenes
						}

						if (Scene1.Preset[i].iNumChannels > iBch)
						{
							double inValue = (double)Scene1.Preset[i].DMXValue[iBch];   //get blue scene intensity
							double outValue = inValue * transitionValue;  // pull down to zero to blend another scene later
							outScene.Preset[i].DMXValue[iBch] = (byte)(outValue);      //transition between two scenes
						}
					}
					// Do the shutter mode next
					if (Venue1.DMXDevice[i].bShutter == true)
					{
						int iShch = Venue1.DMXDevice[i].iShutterChannel;

						if (Scene1.Preset[i].iNumChannels > iShch)
						{
							double inValue = (double)Scene1.Preset[i].DMXValue[iShch];   //get shutter scene intensity
							double outValue = inValue * transitionValue;  // pull down to zero to blend another scene later
							outScene.Preset[i].DMXValue[iShch] = (byte)(outValue);      //transition between two scenes
						}
					}
				}
			}
			return outScene;
		}



		/// <summary>
		/// Inserts at iIndex and shifts later scenes up. A negative or too-large index appends. The
		/// first scene added is copied, but later ones are stored by reference, so the caller's
		/// object stays linked.
		/// </summary>
		public void AddDMXScene(dorrivioDMXScene dorrivioDMXScene1, int iIndex)
		{
         // When the list is empty the index is ignored and any old array is replaced.
         if(iNumScenes<1)  // First scene
         {
				SceneList = new dorrivioDMXScene[1];
            SceneList[0] = new dorrivioDMXScene(dorrivioDMXScene1);
            iNumScenes = 1;
            return;
         }

			if (iIndex < 0)
			{
				iIndex = iNumScenes;  //Add to end of list, if index not set
			}
			if (iIndex > iNumScenes)
			{
				iIndex = iNumScenes; //add to end of list
			}

			dorrivioDMXScene[] tmpList = SceneList;
			// Allocate one more
			iNumScenes++;
         SceneList = new dorrivioDMXScene[iNumScenes];
         for(int i=0; i<iIndex; i++)
         {
            SceneList[i] = tmpList[i];
         }
         SceneList[iIndex] = dorrivioDMXScene1;
         for(int i=iIndex+1; i<iNumScenes; i++)
         {
            SceneList[i] = tmpList[i-1];
         }
		}
		
		/// <summary>
		/// Out-of-range indexes are ignored. Deleting the last remaining scene only zeroes the
		/// count and leaves the array, and code everywhere relies on iNumScenes rather than
		/// SceneList.Length.
		/// </summary>
		public void DeleteDMXScene(int iIndex)
		{
         if(iIndex >= iNumScenes)
         {
            return;  // Index doesnt exist
         }
         if(iIndex < 0)
         {
            return;  // Index doesnt exist
         }

         if(iNumScenes == 1)
         {
            iNumScenes = 0;
            return;
         }

         dorrivioDMXScene[] tmpList = SceneList;
			// Allocate one less
         SceneList = new dorrivioDMXScene[iNumScenes-1];
         for(int i=0; i<iIndex; i++)
         {
            SceneList[i] = tmpList[i];
         }
         for(int i=iIndex+1; i<iNumScenes; i++)
         {
            SceneList[i-1] = tmpList[i];
         }
			iNumScenes--;
		}

		public void SwapDMXScenes(int iIndex1, int iIndex2)
		{
         if(iIndex1==iIndex2)
         {
            return;
         }
			if (iIndex1 >= iNumScenes)
			{
				return;  //Indexes doesnt exist
			}
			if (iIndex2 >= iNumScenes)
			{
				return;  //Indexes doesnt exist
			}
			if (iIndex1 < 0)
			{
				return;  //Indexes doesnt exist
			}
			if (iIndex2 < 0)
			{
				return;  //Indexes doesnt exist
			}

			// This swaps the references, so no scene data is copied.
			dorrivioDMXScene tmpScene = SceneList[iIndex1];  // Temp copy
         SceneList[iIndex1] = SceneList[iIndex2];
         SceneList[iIndex2] = tmpScene;
      }
		/// <summary>
		/// The file layout is the "DMXSequence" header, then the WriteData block, then "eof". Load
		/// checks only the header. Saving updates sFilename even when the write later fails.
		/// </summary>
		public bool Save(string Filename)
		{
			BinaryWriter writer = null;
			try
			{
				writer = new BinaryWriter(System.IO.File.Open(Filename, FileMode.Create));

				writer.Write("DMXSequence");     //header,  check file type in Load
				sFilename = Filename;     //Update the sequence file name with what was saved

				if (WriteData(ref writer) == false)
				{
					return false;  //something didnt work in data save
				}

				writer.Write("eof");
				writer.Close();
				return true;
			}
			catch (Exception ex)
			{
				MessageBoxResult result = System.Windows.MessageBox.Show("Could Not Write DMX Sequence File." + " Filename: " + sFilename + " Error: " + ex.Message, "Write DMX Sequence File Error");
			}
			finally
			{
				// Closed on every path, so a failed save leaves no file open
				writer?.Close();
			}
			return false;
		}

		/// <summary>
		/// The header must read "DMXSequence" or nothing is loaded. The fields are filled in place,
		/// so on failure the object may be partly overwritten.
		/// </summary>
		public bool Load(string Filename)
		{
			BinaryReader reader = null;
			try
			{
				reader = new BinaryReader(System.IO.File.Open(Filename, FileMode.Open));
				string stype = reader.ReadString();   // Check type in header

				if ( stype != "DMXSequence")
				{
					reader.Close();
					MessageBoxResult result = System.Windows.MessageBox.Show("Could Not Read DMX Sequence File." + " Filename: " + sFilename, "Read DMX Sequence File Error");
					return false;
				}

				// If here then good header
				if (ReadData(ref reader) == false)
				{
					return false;  //something failed in data read
				}
				reader.Close();
				return true;
			}
			catch (Exception ex)
			{
				MessageBoxResult result = System.Windows.MessageBox.Show("Could Not Read DMX Sequence File." + " Filename: " + sFilename + " Error: " + ex.Message, "Read DMX Sequence File Error");
			}
			finally
			{
				// Closed on every path, so a failed load leaves no file open
				reader?.Close();
			}
			return false;
		}

		/// <summary>
		/// Each field is written as a tag string followed by its value, and the block ends with
		/// "EndDMXSequence". ReadData matches by tag, so the order can change, but every tag and
		/// value type must stay paired with ReadData.
		/// </summary>
		public bool WriteData(ref BinaryWriter writer)
		{
			try
			{
				writer.Write("sName");
				writer.Write(sName);
				writer.Write("sFilename");
				writer.Write(sFilename);
				writer.Write("Transition");
				writer.Write((int)Transition);
				writer.Write("TransitionOut");
				writer.Write((int)TransitionOut);
				writer.Write("bRepeat");
				writer.Write(bRepeat);
				writer.Write("Tempo");
				writer.Write(Tempo);
				writer.Write("StartTime");
				// StartTime is stored as seconds in a double and rebuilt with TimeSpan.FromSeconds
				// when read.
				writer.Write(StartTime.TotalSeconds);

				writer.Write("SceneLength");
				if (SceneLength.WriteData(ref writer) == false)   //save beat value
				{
					return false;
				}

				// The count must come straight before the scenes, because ReadData reads that many
				// scenes right after this tag.
				writer.Write("iNumScenes");
				writer.Write(iNumScenes);
				for (int i = 0; i < iNumScenes; i++)    // Save the Scenes here, save all scenes then return to sequence end if all completes
				{
					if (SceneList[i].WriteData(ref writer) == false)
					{
						return false;   //exit if write scene fails
					}
				}

				writer.Write("EndDMXSequence");    // Use this check in end of Read

				// If here then all is good in write
				return true;
			}
			catch (Exception ex)
			{
				MessageBoxResult result = System.Windows.MessageBox.Show("Could Not Write DMX Sequence Data." + " Error: " + ex.Message, "DMX Sequence Data Write Error");
			}
			return false;
		}

		/// <summary>
		/// Reads tag and value pairs until "EndDMXSequence". Unknown tags are skipped without
		/// reading their value, so an unknown tag with a payload would put the stream out of step.
		/// Any exception is shown and returns false.
		/// </summary>
		public bool ReadData(ref BinaryReader reader)   //Can read from similar files that also have dmx device settings, just retrvies the required structure info
		{
			try
			{
				string stype = reader.ReadString();  //Get first string in the file

				while (stype != "EndDMXSequence")
				{
					// Check all keyword options here

					if (stype == "sName")
					{
						sName = reader.ReadString();
					}
					if (stype == "sFilename")
					{
						sFilename = reader.ReadString();
					}
					if (stype == "Transition")
					{
						int iTrans = reader.ReadInt32();
						// The value is cast without a range check, and an unknown number falls
						// through to the empty frame in GetFrame.
						Transition = (DMX_TRANSITION)iTrans;
					}
					if (stype == "TransitionOut")
					{
						int iTrans = reader.ReadInt32();
						TransitionOut = (DMX_TRANSITION)iTrans;
					}
					if (stype == "bRepeat")
					{
						bRepeat = reader.ReadBoolean();
					}
					if (stype == "Tempo")
					{
						Tempo = reader.ReadDouble();
					}
					if (stype == "StartTime")
					{
						StartTime = TimeSpan.FromSeconds(reader.ReadDouble());
					}
					if (stype == "SceneLength")
					{
						if (SceneLength.ReadData(ref reader) == false)
						{
							return false;  // something failed in data read
						}
					}
					if (stype == "iNumScenes")
					{
						// A count of zero or less leaves any old SceneList in place, so iNumScenes
						// alone decides how many scenes are used.
						iNumScenes = reader.ReadInt32();
						if (iNumScenes > 0)
						{
							SceneList = new dorrivioDMXScene[iNumScenes];
							for (int i = 0; i < iNumScenes; i++)
							{
								SceneList[i] = new dorrivioDMXScene(ref reader);
							}
						}
					}

					// Get the next string if any
					stype = reader.ReadString();
				}
				return true;
			}
			catch (Exception ex)
			{
				MessageBoxResult result = System.Windows.MessageBox.Show("Could Not Read Venue DMX Settings." + " Error: " + ex.Message, "Venue DMX Settings Read Error");
			}
			return false;
		}


	}
}
