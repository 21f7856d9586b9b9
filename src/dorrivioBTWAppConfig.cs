/*
 * Holds the settings for audio editing, text display, key-frame lines, gamepad, DMX and the EM and
 * PM window layouts, and stores them in a tagged binary config file. The constructor locates that
 * file through findAppConfigFilename, which checks drive roots, the application folder and My
 * Documents and may ask the user, then calls LoadCFG, which falls back to RestoreDefaults and
 * WriteCFG if loading fails. SetBTWUserFolder and ResetDefaultUserFolders derive and create the
 * eight subfolders under BTWUserFolder. The Capture methods fill the window fields that WriteCFG
 * saves, and WriteCFG and _readCFGv1 must match tag by tag.
 */
using Microsoft.Win32;
using System;
using System.Windows;

namespace BackingTrackWorkstation
{
    /// <summary>
    /// Creating an instance is not just an allocation: before the constructor returns it may scan
    /// every ready drive, show message boxes or a folder dialog, create folders and write a new
    /// config file.
    /// </summary>
    public class dorrivioBTWAppConfig
    {
        /// <summary>
        /// Saved and loaded under the AppConfigName tag; RestoreDefaults clears it back to an empty
        /// string.
        /// </summary>
        public string AppConfigName = "";
        /// <summary>
        /// Path that both WriteCFG and _readCFG open. WriteCFG also stores this path inside the
        /// file, so a successful load replaces it with whatever path was current when that file was
        /// saved.
        /// </summary>
        public string Filename = "";

        #region Audio Editor Settings
        /// <summary>
        /// Saved as a 32-bit integer under its own tag, next to AudioDeviceName; RestoreDefaults
        /// assigns neither audio device field, so both keep their values through a reset.
        /// </summary>
        public int AudioDeviceIndex = -1;
        public string AudioDeviceName = "";
        /// <summary>
        /// Saved and loaded as a 4-byte float with no range check, and RestoreDefaults does not set
        /// it, so a loaded value stays after a reset.
        /// </summary>
        public float AudioVolume = 1.0f;
        public float AudioScrubLength = 0.032f; // Default scrub snippet length is 32ms
        public int AudioWaveformMaxPixelsPerSecond = 128; // Default number of Audio Pixels/Second the zoomed in audio waveform will display
        public double AudioWaveformScrollDelay = 5; // Number of seconds the audio editor will delay at the end off timeline before scrolling image

        public double AudioCursorMousePixelTolerance = 5; // Number of pixels off from the cursor time line, in either direction, for turning the cursor on/off with a mouse click

        /// <summary>
        /// The width and the A, R, G and B bytes of the audio cursor line travel as one block under
        /// AudioCursorLineProperties, in that order; the blue byte is the AudioCursorLineB field
        /// declared lower down with the window settings.
        /// </summary>
        public double AudioCursorLineWidth = 1;
        public byte AudioCursorLineA = 255;
        public byte AudioCursorLineR = 220;
        public byte AudioCursorLineG = 220;

        /// <summary>
        /// Root of the user folders. SetBTWUserFolder and ResetDefaultUserFolders rebuild the eight
        /// paths below from this one, but loading a config file sets each path from its own tag, so
        /// the paths need not sit under this root after a load.
        /// </summary>
        public string BTWUserFolder = "";

        public string BTWSongsFolder = "";
        public string BTWAudioFilesFolder = "";
        public string BTWTextFilesFolder = "";

        /// <summary>
        /// The four DMX subfolder paths are built under this folder, not directly under
        /// BTWUserFolder, e.g. BTWUserFolder\DMX\DMX_Scenes.
        /// </summary>
        public string BTWDMXFolder = "";
        public string BTWDMXDevicesFolder = "";
        public string BTWDMXDevicePresetFolder = "";
        public string BTWDMXSceneFolder = "";
        public string BTWDMXSequenceFolder = "";

        #endregion

        #region AppConfig Editor Settings

        #region Text / RTF Settings

        // Text Display Alert
        public byte TextColorAlertR = 120; // Active Text Display Alert Color Red Default    =  120
        public byte TextColorAlertG = 0;   //              Text Display Alert Color Green                +  0
        public byte TextColorAlertB = 0;   //              Text Display Alert Color Blue                 +  0

        /// <summary>
        /// MaxFontHeight and MinFontHeight are stored and loaded as two separate doubles; nothing
        /// in this class keeps the minimum below the maximum. ResetDefaultFontSizeMax restores 250
        /// and ResetDefaultFontSizeMin restores 8.
        /// </summary>
        public double MaxFontHeight = 250;

        public double MinFontHeight = 8;

        // Text Editor Settings
        public byte RTFTextColorR = 255; // RTF Editor Text Default Color                         =  255
        public byte RTFTextColorG = 255; //                    Text Color Green                    +  255
        public byte RTFTextColorB = 255; //                    Text Color Blue                     +  255

        /// <summary>
        /// No initializer, so these bytes start at 0 and the editor background is black (0,0,0)
        /// until a loaded file or RestoreDefaults, which also writes 0, sets it.
        /// </summary>
        public byte RTFBackgroundR;
        public byte RTFBackgroundG;
        public byte RTFBackgroundB;

        // Time Position Cursor
        public bool isRTFTimeScaleLineOn = true;
        /// <summary>
        /// Saved as one block after the isRTFTimeScaleLineOn flag: flag, width, then A, R, G, B.
        /// ResetDefaultRTFTimeLineProperties puts back exactly these initial values.
        /// </summary>
        public double RTFTimeScaleLineWidth = 3;
        public byte RTFTimeScaleLineA = 128;
        public byte RTFTimeScaleLineR = 220;
        public byte RTFTimeScaleLineG = 220;
        public byte RTFTimeScaleLineB = 220;

        // Current Text Position Cursor
        public bool isRTFCurrentTextLineOn = true;
        /// <summary>
        /// Saved as one block after isRTFCurrentTextLineOn in the same order as the time-scale
        /// line. The blue byte has no initializer and ResetDefaultRTFCurrentTextLineProperties also
        /// writes 0, giving (220,220,0) at alpha 192 by default.
        /// </summary>
        public double RTFCurrentTextLineWidth = 3;
        public byte RTFCurrentTextLineA = 192;
        public byte RTFCurrentTextLineR = 220;
        public byte RTFCurrentTextLineG = 220;
        public byte RTFCurrentTextLineB;

        // Scroll To Position Cursor BTW RTF Display
        public double RTFScrollToScaleFactor = 0.3; // Beginning of Scroll To Current Text Line Position, 0 = top, 1 = bottom

        #region Text KeyFrame Settings

        /// <summary>
        /// Saved as a 32-bit integer; RestoreDefaults sets it back to 48.
        /// </summary>
        public int TextKeyFrameMaxTextLength = 48;

        /// <summary>
        /// Width and ARGB of the text key-frame line, saved together under
        /// TextKeyFrameLineProperties as width, A, R, G, B; RestoreDefaults restores these initial
        /// values.
        /// </summary>
        public double TextKeyFrameLineWidth = 2;
        public byte TextKeyFrameLineA = 192;
        public byte TextKeyFrameLineR = 200;
        public byte TextKeyFrameLineG = 200;
        public byte TextKeyFrameLineB = 200;

        #endregion

        #region DMX KeyFrame Settings

        /// <summary>
        /// WriteCFG and _readCFGv1 have no tags for the DMX key-frame and beat-marker line fields
        /// and RestoreDefaults does not assign them, so each new instance starts from these
        /// initializers.
        /// </summary>
        public double DMXKeyFrameLineWidth = 2;
        public byte DMXKeyFrameLineA = 192;
        public byte DMXKeyFrameLineR = 200;
        public byte DMXKeyFrameLineG = 200;
        public byte DMXKeyFrameLineB = 200;

        public double DMXBeatMarkerLineWidth = 2;
        public byte DMXBeatMarkerLineA = 192;
        public byte DMXBeatMarkerLineR = 128;
        public byte DMXBeatMarkerLineG = 200;
        public byte DMXBeatMarkerLineB = 128;

        #endregion

        #endregion

        #region DMX Settings

        /// <summary>
        /// Created in the constructor and replaced as a whole by ResetDefaultDMX. The save and load
        /// code hands the open stream to its WriteData and ReadData right after its tag, so those
        /// two must write and read exactly the same bytes for the tag loop to stay aligned.
        /// </summary>
        public dorrivioVenueDMXSettings DMX;

        #endregion

        #region Gamepad Settings

        /// <summary>
        /// Saved under the bGamepadOn tag; ResetDefaultGamepad sets it back to true.
        /// </summary>
        public bool bGamepadOn = true;

        public int GamepadSelectedIndex = 0;
        /// <summary>
        /// Created in the constructor, disconnected and replaced by ResetDefaultGamepad, and
        /// serialized by its own WriteData and ReadData after the GamepadData tag, so those two
        /// must agree byte for byte.
        /// </summary>
        public dorrivioGamepad Gamepad;

        /// <summary>
        /// Each flag is saved as a boolean under its own tag; ResetDefaultGamepad restores right to
        /// false and left to true, matching these initializers.
        /// </summary>
        public bool bMuteRightOnPanic = false;
        public bool bMuteLeftOnPanic = true;

        #endregion

        #region Window Position Settings

        /// <summary>
        /// The window fields expose getters only; they change through the Capture methods, through
        /// loading, and for the two pop-out rectangles through RestoreDefaults. Until one of these
        /// runs the rectangle is all zeros.
        /// </summary>
        private Rect mainWindowRectEM;
        public Rect MainWindowRectEM
        {
            get { return mainWindowRectEM; }
        }

        private Visibility mainWindowVisibleEM;
        public Visibility MainWindowVisibleEM
        {
            get { return mainWindowVisibleEM; }
        }

        private WindowState mainWindowStateEM;
        public WindowState MainWindowStateEM
        {
            get { return mainWindowStateEM; }
        }

        /// <summary>
        /// Only the numeric Value is saved, and the loader always rebuilds it as a pixel length, so
        /// a star or auto length would come back as pixels; RestoreDefaults sets 175 pixels.
        /// </summary>
        public GridLength AudioPanelGridLength;

        /// <summary>
        /// Saved under its own tag; RestoreDefaults does not change it.
        /// </summary>
        public bool AudioIsMuted = false;

        /// <summary>
        /// Blue byte of the audio cursor line, written and read as the last byte of the
        /// AudioCursorLineProperties block; RestoreDefaults sets it to 0.
        /// </summary>
        public byte AudioCursorLineB = 0;

        /// <summary>
        /// Saved as its numeric Value only; the loader decides the unit, turning a stored 1 into
        /// one star and any other number into pixels.
        /// </summary>
        public GridLength RTFPanelGridLengthEM;

        private Rect rtfPopOutWindowRectEM;
        public Rect RTFPopOutWindowRectEM
        {
            get { return rtfPopOutWindowRectEM; }
        }

        private Visibility rtfPopOutWindowVisibleEM;
        public Visibility RTFPopOutWindowVisibleEM
        {
            get { return rtfPopOutWindowVisibleEM; }
        }

        private WindowState rtfPopOutWindowStateEM;
        public WindowState RTFPopOutWindowStateEM
        {
            get { return rtfPopOutWindowStateEM; }
        }

        /// <summary>
        /// Saved apart from the pop-out window's Visibility under its own tag; RestoreDefaults sets
        /// this EM flag to false.
        /// </summary>
        public bool IsRTFPopOutWindowShownEM;

        #endregion

        #region Window Position Settings / Play Mode

        private Rect mainWindowRectPM;
        public Rect MainWindowRectPM
        {
            get { return mainWindowRectPM; }
        }

        private Visibility mainWindowVisiblePM;
        public Visibility MainWindowVisiblePM
        {
            get { return mainWindowVisiblePM; }
        }

        private WindowState mainWindowStatePM;
        public WindowState MainWindowStatePM
        {
            get { return mainWindowStatePM; }
        }

        /// <summary>
        /// Saved as its Value and rebuilt as pixels on load, like AudioPanelGridLength;
        /// RestoreDefaults leaves it unchanged.
        /// </summary>
        public GridLength PMControlGridLength;

        /// <summary>
        /// Follows the same load rule as RTFPanelGridLengthEM, where a stored 1 becomes one star;
        /// RestoreDefaults does not assign it.
        /// </summary>
        public GridLength RTFPanelGridLengthPM;

        private Rect rtfPopOutWindowRectPM;
        public Rect RTFPopOutWindowRectPM
        {
            get { return rtfPopOutWindowRectPM; }
        }

        private Visibility rtfPopOutWindowVisiblePM;
        public Visibility RTFPopOutWindowVisiblePM
        {
            get { return rtfPopOutWindowVisiblePM; }
        }

        private WindowState rtfPopOutWindowStatePM;
        public WindowState RTFPopOutWindowStatePM
        {
            get { return rtfPopOutWindowStatePM; }
        }

        /// <summary>
        /// Saved under its own tag; RestoreDefaults resets only the EM flag, so this one keeps its
        /// value through a reset.
        /// </summary>
        public bool IsRTFPopOutWindowShownPM;

        #endregion

        /// <summary>
        /// Written in the gamepad section of the config file, between the panic flags and the
        /// gamepad's own data, although it belongs to no gamepad object.
        /// </summary>
        public bool bShowTouchscreenControls = true;

        #endregion

        /// <summary>
        /// DMX and Gamepad are created before LoadCFG, because reading the GamepadData or DMX tag
        /// reads into these existing objects and a default write in the fallback path calls their
        /// WriteData.
        /// </summary>
        public dorrivioBTWAppConfig()
        {
            DMX = new dorrivioVenueDMXSettings();
            Gamepad = new dorrivioGamepad();
            AppConfigName = "";
            // The search may already bind the user folders, and it returns an empty string only
            // when it threw and reported an error.
            string sCfg = findAppConfigFilename();

            // LoadCFG reads from Filename, so it is set first. If the file is missing or
            // unreadable, LoadCFG restores defaults and writes a new file, which sets Filename to
            // AppConfig.cfg in the user folder.
            Filename = sCfg;
            LoadCFG();
            // When the stored path differs, the location just found wins, and all user folders are
            // rebound to that file's directory so they stop pointing at the old location. An empty
            // path from a failed search names no location, so the loaded one is kept.
            if (sCfg != "" && Filename != sCfg)
            {
                Filename = sCfg;

                // DirectoryName is the folder holding the file, e.g. D:\BackingTrackWorkstation
                // for D:\BackingTrackWorkstation\AppConfig.cfg.
                System.IO.FileInfo fi = new System.IO.FileInfo(sCfg);
                string sFolder = fi.DirectoryName;
                SetBTWUserFolder(sFolder);
            }
        }

        /// <summary>
        /// Returns the first config path found in this order: AppConfig.cfg in a
        /// BackingTrackWorkstation folder at a drive root, AppConfig.cfg in the application base
        /// directory, the one in My Documents\BackingTrackWorkstation, a folder the user picks, and
        /// finally the My Documents path whether or not it exists. Any exception is shown to the
        /// user and yields an empty string.
        /// </summary>
        private string findAppConfigFilename()
        {
            try
            {
                string sCfg = "";

                // Check all attached drives for existing BackingTrackWorkstation folder
                System.IO.DriveInfo[] drv = System.IO.DriveInfo.GetDrives();
                // Walks the array from its last entry to its first, so when several drives hold
                // the folder, the drive listed last by GetDrives is offered first.
                for (int i = drv.Length - 1; i >= 0; --i)
                {
                    System.IO.DriveInfo d = drv.GetValue(i) as System.IO.DriveInfo;
                    // Only ready drives are probed, so drives without media are skipped without an
                    // error or a prompt.
                    if (d.IsReady)
                    {
                        string sDrive = d.Name;
                        string sFolder = sDrive + "\\BackingTrackWorkstation";
                        if (System.IO.Directory.Exists(sFolder))
                        {
                            // The user folders are bound to this folder only once it is taken, so
                            // an answer of No leaves them as they were and the search goes on.
                            sCfg = sFolder + "\\AppConfig.cfg";
                            // A folder that already holds AppConfig.cfg is taken without asking
                            // the user.
                            if (System.IO.File.Exists(sCfg))
                            {
                                SetBTWUserFolder(sFolder);
                                return sCfg;
                            }
                            else
                            {
                                // Yes returns the path of a config file that does not exist yet;
                                // the constructor's LoadCFG then finds it missing, and
                                // RestoreDefaults keeps this already bound folder, so the defaults
                                // are written to exactly this path.
                                if (MessageBox.Show("Do you want to use the Workfolder: " + sFolder + "?", "Workfolder Found...", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    SetBTWUserFolder(sFolder);
                                    return sCfg;
                                }
                            }
                        }
                    }
                }

                // Check root folder
                sCfg = System.AppDomain.CurrentDomain.BaseDirectory + "\\AppConfig.cfg";
                // A config beside the executable is used without binding the user folders here;
                // they are loaded from the file, and the constructor rebinds them to this
                // directory only when the stored Filename differs.
                if (System.IO.File.Exists(sCfg))
                {
                    return sCfg;
                }

                // None found, use My Documents
                sCfg = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\BackingTrackWorkstation\\AppConfig.cfg";
                // A config found in My Documents is used the same way, with the folders taken from
                // the file.
                if (System.IO.File.Exists(sCfg))
                {
                    return sCfg;
                }

                // Only Yes opens the folder dialog; No and Cancel both fall through to the My
                // Documents path below.
                if (MessageBox.Show("Do you want to select a drive to install the workfolder?", "Select Workfolder Drive?", MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes)
                {
                    // Get folder selection dialog box
                    OpenFolderDialog openFolderDialog = new OpenFolderDialog
                    {
                        Title = "Select Workfolder Drive..."
                    };

                    // ShowDialog returns a nullable bool and only true counts, so closing or
                    // cancelling the dialog also falls through to the My Documents default.
                    if (openFolderDialog.ShowDialog() == true)
                    {
                        string sDir = openFolderDialog.FolderName;
                        // EndsWith with a string argument is case-sensitive, so a picked folder
                        // whose name differs only in case gets a BackingTrackWorkstation folder
                        // created inside it; picking a drive root such as E:\ creates the folder
                        // under that root.
                        if (sDir.EndsWith("BackingTrackWorkstation") == false)
                        {
                            sDir += "\\BackingTrackWorkstation";
                            System.IO.Directory.CreateDirectory(sDir);
                        }
                        // The folder exists here, either picked or just created, so
                        // SetBTWUserFolder does not take its early return and builds every
                        // subfolder.
                        SetBTWUserFolder(sDir);

                        // The config file itself is not created here; LoadCFG finds it missing and
                        // writes defaults to this path.
                        sCfg = sDir + "\\AppConfig.cfg";
                        return sCfg;
                    }
                }

                // Reached when nothing was found and no folder was picked. The folder may not
                // exist yet, but ResetDefaultUserFolders, run through LoadCFG's fallback, creates
                // My Documents\BackingTrackWorkstation because BTWUserFolder is still empty, and
                // the defaults are then written to this same path.
                sCfg = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\BackingTrackWorkstation\\AppConfig.cfg";
                return sCfg;
            }
            catch (Exception ex)
            {
                // After the message the code falls through to the empty return, and the
                // constructor's LoadCFG then sees no file at an empty path and builds defaults.
                MessageBox.Show("BTW Workfolder Error: " + ex.Message, "Workfolder Error...");
            }
            return "";
        }

        #region Reset Default Methods

        /// <summary>
        /// User folders are reset first because the default Filename is built from BTWUserFolder.
        /// Fields not assigned below keep their current values, among them the audio device,
        /// volume, mute, scrub and waveform settings, the main window bounds, the PM grid lengths
        /// and pop-out flag, and the DMX line fields.
        /// </summary>
        public void RestoreDefaults()
        {
            ResetDefaultUserFolders();

            AppConfigName = "";
            // E.g. a user folder of D:\BackingTrackWorkstation gives
            // D:\BackingTrackWorkstation\AppConfig.cfg.
            Filename = this.BTWUserFolder + "\\AppConfig.cfg";             // Default Filename

            // 175 is a pixel length, which matches how the loader rebuilds this value.
            AudioPanelGridLength = new GridLength(175);
            AudioCursorLineWidth = 1;
            AudioCursorLineA = 255;
            AudioCursorLineR = 220;
            AudioCursorLineG = 220;
            AudioCursorLineB = 0;

            // One star; the loader turns a stored 1 back into a star length, so this default
            // survives a save and load.
            RTFPanelGridLengthEM = new GridLength(1, GridUnitType.Star);
            IsRTFPopOutWindowShownEM = false;

            // Text Display Alert
            TextColorAlertR = 120;
            TextColorAlertG = 0;
            TextColorAlertB = 0;

            ResetDefaultFontSizeMin();
            ResetDefaultFontSizeMax();

            // Text Editor Settings
            RTFTextColorR = 255;
            RTFTextColorG = 255;
            RTFTextColorB = 255;

            RTFBackgroundR = 0;
            RTFBackgroundG = 0;
            RTFBackgroundB = 0;

            ResetDefaultRTFTimeLineProperties();
            ResetDefaultRTFCurrentTextLineProperties();
            ResetDefaultRTFScrollToPosFactor();

            TextKeyFrameMaxTextLength = 48;

            TextKeyFrameLineWidth = 2;
            TextKeyFrameLineA = 192;
            TextKeyFrameLineR = 200;
            TextKeyFrameLineG = 200;
            TextKeyFrameLineB = 200;

            // The pop-out windows open at the top left of the screen, 450 wide and 650 high.
            rtfPopOutWindowRectEM = new Rect(0, 0, 450, 650);
            rtfPopOutWindowRectPM = new Rect(0, 0, 450, 650);

            // Probes for attached DMX hardware, so the default DMX settings depend on what is
            // connected at the moment of the reset.
            ResetDefaultDMX();

            // Disconnects the current gamepad before a new one replaces it.
            ResetDefaultGamepad();

            bShowTouchscreenControls = true;
        }

        /// <summary>
        /// Unlike SetBTWUserFolder, a missing or empty BTWUserFolder does not end the call: it is
        /// replaced by My Documents\BackingTrackWorkstation and created. Existing folders are left
        /// as they are, so repeat calls change nothing once all exist. The first create that throws
        /// stops the rest and shows a message.
        /// </summary>
        public void ResetDefaultUserFolders()
        {
            try
            {
                // Directory.Exists returns false for an empty string, so a new instance with no
                // folder set takes this branch.
                if (System.IO.Directory.Exists(this.BTWUserFolder) == false)
                {
                    this.BTWUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\BackingTrackWorkstation";
                    System.IO.Directory.CreateDirectory(this.BTWUserFolder);
                }
                // Each path is assigned before its folder is created, so after a failure the paths
                // set so far point at the new root while later ones keep their old values.
                this.BTWSongsFolder = this.BTWUserFolder + "\\BTW_Songs";
                if (System.IO.Directory.Exists(this.BTWSongsFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWSongsFolder);
                }
                this.BTWAudioFilesFolder = this.BTWUserFolder + "\\AudioFiles";
                if (System.IO.Directory.Exists(this.BTWAudioFilesFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWAudioFilesFolder);
                }
                this.BTWTextFilesFolder = this.BTWUserFolder + "\\TextFiles";
                if (System.IO.Directory.Exists(this.BTWTextFilesFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWTextFilesFolder);
                }

                // The DMX folder is created before its four subfolders, which are built from
                // BTWDMXFolder rather than from BTWUserFolder.
                this.BTWDMXFolder = this.BTWUserFolder + "\\DMX";
                if (System.IO.Directory.Exists(this.BTWDMXFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWDMXFolder);
                }
                this.BTWDMXDevicesFolder = this.BTWDMXFolder + "\\DMX_Devices";
                if (System.IO.Directory.Exists(this.BTWDMXDevicesFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWDMXDevicesFolder);
                }
                this.BTWDMXDevicePresetFolder = this.BTWDMXFolder + "\\DMX_Device_Presets";
                if (System.IO.Directory.Exists(this.BTWDMXDevicePresetFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWDMXDevicePresetFolder);
                }
                this.BTWDMXSceneFolder = this.BTWDMXFolder + "\\DMX_Scenes";
                if (System.IO.Directory.Exists(this.BTWDMXSceneFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWDMXSceneFolder);
                }
                this.BTWDMXSequenceFolder = this.BTWDMXFolder + "\\DMX_Sequences";
                if (System.IO.Directory.Exists(this.BTWDMXSequenceFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWDMXSequenceFolder);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could Not Create Default BTW User Folder." +
                    " Error: " + ex.Message, "Default User Folder Error...");
            }
        }

        /// <summary>
        /// Rebinds BTWUserFolder and all eight subfolder paths to sFolder, creating any subfolder
        /// that is missing. A folder that does not exist is ignored silently and leaves every path
        /// as it was; a failure while creating stops partway, shows the error and keeps the paths
        /// assigned before it.
        /// </summary>
        public void SetBTWUserFolder(string sFolder)
        {
            try
            {
                if (System.IO.Directory.Exists(sFolder) == false)
                {
                    return;
                }

                this.BTWUserFolder = sFolder;
                this.BTWSongsFolder = this.BTWUserFolder + "\\BTW_Songs";
                if (System.IO.Directory.Exists(this.BTWSongsFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWSongsFolder);
                }
                this.BTWAudioFilesFolder = this.BTWUserFolder + "\\AudioFiles";
                if (System.IO.Directory.Exists(this.BTWAudioFilesFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWAudioFilesFolder);
                }
                this.BTWTextFilesFolder = this.BTWUserFolder + "\\TextFiles";
                if (System.IO.Directory.Exists(this.BTWTextFilesFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWTextFilesFolder);
                }

                this.BTWDMXFolder = this.BTWUserFolder + "\\DMX";
                if (System.IO.Directory.Exists(this.BTWDMXFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWDMXFolder);
                }
                this.BTWDMXDevicesFolder = this.BTWDMXFolder + "\\DMX_Devices";
                if (System.IO.Directory.Exists(this.BTWDMXDevicesFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWDMXDevicesFolder);
                }
                this.BTWDMXDevicePresetFolder = this.BTWDMXFolder + "\\DMX_Device_Presets";
                if (System.IO.Directory.Exists(this.BTWDMXDevicePresetFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWDMXDevicePresetFolder);
                }
                this.BTWDMXSceneFolder = this.BTWDMXFolder + "\\DMX_Scenes";
                if (System.IO.Directory.Exists(this.BTWDMXSceneFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWDMXSceneFolder);
                }
                this.BTWDMXSequenceFolder = this.BTWDMXFolder + "\\DMX_Sequences";
                if (System.IO.Directory.Exists(this.BTWDMXSequenceFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(this.BTWDMXSequenceFolder);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Setting Up BTW User Folder: " + sFolder +
                    " Error: " + ex.Message, "User Folder Error...");
            }
        }

        /// <summary>
        /// Each of these small reset methods restores one group to the same values as its field
        /// initializers, so a single group can be reset on its own and matches what RestoreDefaults
        /// produces.
        /// </summary>
        public void ResetDefaultRTFScrollToPosFactor()
        {
            RTFScrollToScaleFactor = 0.3;
        }

        public void ResetDefaultRTFTimeLineProperties()
        {
            // Time Position Cursor
            isRTFTimeScaleLineOn = true;
            RTFTimeScaleLineWidth = 3;
            RTFTimeScaleLineA = 128;
            RTFTimeScaleLineR = 220;
            RTFTimeScaleLineG = 220;
            RTFTimeScaleLineB = 220;
        }

        public void ResetDefaultRTFCurrentTextLineProperties()
        {
            // Current Text Position Cursor
            isRTFCurrentTextLineOn = true;
            RTFCurrentTextLineWidth = 3;
            RTFCurrentTextLineA = 192;
            RTFCurrentTextLineR = 220;
            RTFCurrentTextLineG = 220;
            RTFCurrentTextLineB = 0;
        }

        public void ResetDefaultFontSizeMin()
        {
            MinFontHeight = 8;
        }

        public void ResetDefaultFontSizeMax()
        {
            MaxFontHeight = 250;
        }

        /// <summary>
        /// Opens a DMX object only to count attached devices. With at least one, the new settings
        /// are built from that object for device index 0; with none, the parameterless constructor
        /// is used. The object is closed once the settings are built, in both branches.
        /// </summary>
        public void ResetDefaultDMX()
        {
            dorrivioDMX dmx = new dorrivioDMX();
            uint uiDeviceCount = dmx.GetFTDI_DeviceCount();
            if (uiDeviceCount > 0)
            {
                DMX = new dorrivioVenueDMXSettings(dmx, 0);
            }
            else
            {
                DMX = new dorrivioVenueDMXSettings();
            }
            dmx.Close();
        }

        /// <summary>
        /// The null check lets this run even when no gamepad object is set; an existing one is
        /// disconnected before the new instance replaces it.
        /// </summary>
        public void ResetDefaultGamepad()
        {
            bGamepadOn = true;
            GamepadSelectedIndex = 0;
            if (Gamepad != null)
            {
                Gamepad.Disconnect();
            }
            Gamepad = new dorrivioGamepad();
            bMuteRightOnPanic = false;
            bMuteLeftOnPanic = true;
        }

        #endregion

        #region Window Positioning Methods

        /// <summary>
        /// Copies the main window's position, size, visibility and state into the EM fields;
        /// nothing reaches disk until WriteCFG runs.
        /// </summary>
        public void CaptureMainWindowEM(Window MainWindow)
        {
            mainWindowRectEM = new Rect(MainWindow.Left, MainWindow.Top, MainWindow.Width, MainWindow.Height);
            mainWindowVisibleEM = MainWindow.Visibility;
            mainWindowStateEM = MainWindow.WindowState;
        }

        /// <summary>
        /// Takes the pop-out bounds in every window state, unlike CapturePopOutWindowPM, which
        /// takes them only while the window is Normal.
        /// </summary>
        public void CapturePopOutWindowEM(Window PopOutWindow)
        {
            rtfPopOutWindowRectEM = new Rect(PopOutWindow.Left, PopOutWindow.Top, PopOutWindow.Width, PopOutWindow.Height);
            rtfPopOutWindowVisibleEM = PopOutWindow.Visibility;
            rtfPopOutWindowStateEM = PopOutWindow.WindowState;
        }

        /// <summary>
        /// Same as CaptureMainWindowEM, but fills the PM fields, so the two modes keep separate
        /// layouts.
        /// </summary>
        public void CaptureMainWindowPM(Window MainWindow)
        {
            mainWindowRectPM = new Rect(MainWindow.Left, MainWindow.Top, MainWindow.Width, MainWindow.Height);
            mainWindowVisiblePM = MainWindow.Visibility;
            mainWindowStatePM = MainWindow.WindowState;
        }

        /// <summary>
        /// Bounds are taken only while the window is Normal, so a maximized or minimized pop-out
        /// keeps the last normal rectangle; visibility and state are always taken. E.g. capturing a
        /// maximized window that was last 450 by 650 stores Maximized but keeps the 450 by 650
        /// rectangle.
        /// </summary>
        public void CapturePopOutWindowPM(Window PopOutWindow)
        {
            if (PopOutWindow.WindowState == WindowState.Normal)
            {
                rtfPopOutWindowRectPM = new Rect(PopOutWindow.Left, PopOutWindow.Top, PopOutWindow.Width, PopOutWindow.Height);
            }
            rtfPopOutWindowVisiblePM = PopOutWindow.Visibility;
            rtfPopOutWindowStatePM = PopOutWindow.WindowState;
        }

        #endregion

        #region Load/Save Methods

        /// <summary>
        /// Reads Filename. A missing file or any read failure leads to RestoreDefaults and
        /// WriteCFG, which writes the defaults to AppConfig.cfg in the user folder, replacing any
        /// file there, possibly the same one that failed to read. Sections read before a failure
        /// are applied first, and those RestoreDefaults does not cover keep the loaded values.
        /// </summary>
        public void LoadCFG()
        {
            if (System.IO.File.Exists(Filename))
            {
                if (_readCFG())
                {
                    return;
                }
            }
            _newCFG();
        }

        /// <summary>
        /// Filename changes only if sFile exists. Unlike the parameterless overload, a failed read
        /// does not fall back to defaults: it returns false with Filename left at sFile and any
        /// sections read before the failure applied.
        /// </summary>
        public bool LoadCFG(string sFile)
        {
            if (System.IO.File.Exists(sFile))
            {
                Filename = sFile;
                if (_readCFG())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// RestoreDefaults sets Filename before WriteCFG runs, so the new file goes to the user
        /// folder; a write failure is reported only through WriteCFG's message box, and this method
        /// does not return it.
        /// </summary>
        private void _newCFG()
        {
            RestoreDefaults();
            WriteCFG();
        }

        /// <summary>
        /// Filename is switched first because WriteCFG both opens it and stores it in the file; on
        /// failure the previous name is put back so later saves target the old file again.
        /// </summary>
        public bool SaveCFG(string sFile)
        {
            string sTemp = Filename;

            Filename = sFile;
            if (WriteCFG())
            {
                return true;
            }
            Filename = sTemp;
            return false;
        }

        /// <summary>
        /// Layout: the header string AppCFGEditMode, then tag strings each followed by a fixed run
        /// of values, and the string eof last. BinaryWriter writes strings length-prefixed, doubles
        /// in 8 bytes, floats and ints in 4, bools and bytes in 1. A new setting needs a tag here
        /// and a branch in _readCFGv1 reading the same types in the same order.
        /// </summary>
        public bool WriteCFG()
        {
            System.IO.BinaryWriter writer = null;
            try
            {
                // FileMode.Create truncates an existing file, so a write that fails partway leaves
                // a shortened file, which the next load reports as unreadable once the reader
                // reaches its end.
                writer = new System.IO.BinaryWriter(System.IO.File.Open(Filename, System.IO.FileMode.Create));
                writer.Write("AppCFGEditMode"); 

                #region AppName, Filename

                writer.Write("AppConfigName");
                writer.Write(AppConfigName);

                writer.Write("Filename");
                writer.Write(Filename);

                #endregion

                #region Window Positions
                writer.Write("MainWindowEM");
                // Written as Left, Top, Width, Height; the reader assigns them back to X, Y, Width
                // and Height, which hold the same numbers for the zero-initialized or captured
                // rectangles stored here.
                writer.Write(mainWindowRectEM.Left);
                writer.Write(mainWindowRectEM.Top);
                writer.Write(mainWindowRectEM.Width);
                writer.Write(mainWindowRectEM.Height);
                // Enum values go out as their int values and come back through a plain cast.
                writer.Write((int)mainWindowVisibleEM);
                writer.Write((int)mainWindowStateEM);

                writer.Write("MainWindowPM");
                writer.Write(mainWindowRectPM.Left);
                writer.Write(mainWindowRectPM.Top);
                writer.Write(mainWindowRectPM.Width);
                writer.Write(mainWindowRectPM.Height);
                writer.Write((int)mainWindowVisiblePM);
                writer.Write((int)mainWindowStatePM);

                writer.Write("AudioPanelGridLength");
                // Only the number is written, not the grid unit; the reader picks the unit.
                writer.Write(AudioPanelGridLength.Value);

                writer.Write("PMControlGridLength");
                writer.Write(PMControlGridLength.Value);

                #endregion

                #region Audio Settings

                writer.Write("AudioDeviceIndex");
                writer.Write(AudioDeviceIndex);

                writer.Write("AudioDeviceName");
                writer.Write(AudioDeviceName);

                writer.Write("AudioVolume");
                writer.Write(AudioVolume);

                writer.Write("AudioIsMuted");
                writer.Write(AudioIsMuted);

                writer.Write("AudioScrubLength");
                writer.Write(AudioScrubLength);

                writer.Write("AudioWaveformMaxPixelsPerSecond");
                writer.Write(AudioWaveformMaxPixelsPerSecond);

                writer.Write("AudioWaveformScrollDelay");
                writer.Write(AudioWaveformScrollDelay);

                writer.Write("AudioCursorMousePixelTolerance");
                writer.Write(AudioCursorMousePixelTolerance);

                writer.Write("AudioCursorLineProperties");
                writer.Write(AudioCursorLineWidth);
                writer.Write(AudioCursorLineA);
                writer.Write(AudioCursorLineR);
                writer.Write(AudioCursorLineG);
                writer.Write(AudioCursorLineB);

                #endregion

                #region Window Options Settings

                writer.Write("RTFPanelGridLengthEM");
                writer.Write(RTFPanelGridLengthEM.Value);

                writer.Write("RTFPopOutWindowEM");
                writer.Write(rtfPopOutWindowRectEM.Left);
                writer.Write(rtfPopOutWindowRectEM.Top);
                writer.Write(rtfPopOutWindowRectEM.Width);
                writer.Write(rtfPopOutWindowRectEM.Height);
                writer.Write((int)rtfPopOutWindowVisibleEM);
                writer.Write((int)rtfPopOutWindowStateEM);

                writer.Write("IsRTFPopOutWindowShownEM");
                writer.Write(IsRTFPopOutWindowShownEM);

                writer.Write("RTFPanelGridLengthPM");
                writer.Write(RTFPanelGridLengthPM.Value);

                writer.Write("RTFPopOutWindowPM");
                writer.Write(rtfPopOutWindowRectPM.Left);
                writer.Write(rtfPopOutWindowRectPM.Top);
                writer.Write(rtfPopOutWindowRectPM.Width);
                writer.Write(rtfPopOutWindowRectPM.Height);
                writer.Write((int)rtfPopOutWindowVisiblePM);
                writer.Write((int)rtfPopOutWindowStatePM);

                writer.Write("IsRTFPopOutWindowShownPM");
                writer.Write(IsRTFPopOutWindowShownPM);

                #endregion

                #region User Folders

                writer.Write("BTWUserFolder");
                writer.Write(this.BTWUserFolder);

                writer.Write("BTWSongsFolder");
                writer.Write(this.BTWSongsFolder);

                writer.Write("BTWAudioFilesFolder");
                writer.Write(this.BTWAudioFilesFolder);

                writer.Write("BTWTextFilesFolder");
                writer.Write(this.BTWTextFilesFolder);

                writer.Write("BTWDMXFolder");
                writer.Write(this.BTWDMXFolder);

                writer.Write("BTWDMXDevicesFolder");
                writer.Write(this.BTWDMXDevicesFolder);

                writer.Write("BTWDMXDevicePresetFolder");
                writer.Write(this.BTWDMXDevicePresetFolder);

                writer.Write("BTWDMXSceneFolder");
                writer.Write(this.BTWDMXSceneFolder);

                writer.Write("BTWDMXSequenceFolder");
                writer.Write(this.BTWDMXSequenceFolder);

                #endregion

                #region Text / RTF Settings

                writer.Write("TextColorAlert");
                writer.Write(TextColorAlertR);
                writer.Write(TextColorAlertG);
                writer.Write(TextColorAlertB);

                writer.Write("MaxFontHeight");
                writer.Write(MaxFontHeight);

                writer.Write("MinFontHeight");
                writer.Write(MinFontHeight);

                writer.Write("RTFTextColor");
                writer.Write(RTFTextColorR);
                writer.Write(RTFTextColorG);
                writer.Write(RTFTextColorB);

                writer.Write("RTFBackground");
                writer.Write(RTFBackgroundR);
                writer.Write(RTFBackgroundG);
                writer.Write(RTFBackgroundB);

                writer.Write("RTFTimeScaleLineProperties");
                writer.Write(isRTFTimeScaleLineOn);
                writer.Write(RTFTimeScaleLineWidth);
                writer.Write(RTFTimeScaleLineA);
                writer.Write(RTFTimeScaleLineR);
                writer.Write(RTFTimeScaleLineG);
                writer.Write(RTFTimeScaleLineB);

                writer.Write("RTFCurrentTextLineProperties");
                writer.Write(isRTFCurrentTextLineOn);
                writer.Write(RTFCurrentTextLineWidth);
                writer.Write(RTFCurrentTextLineA);
                writer.Write(RTFCurrentTextLineR);
                writer.Write(RTFCurrentTextLineG);
                writer.Write(RTFCurrentTextLineB);

                writer.Write("RTFScrollToScaleFactor");
                writer.Write(RTFScrollToScaleFactor);

                writer.Write("TextKeyFrameMaxTextLength");
                writer.Write(TextKeyFrameMaxTextLength);

                writer.Write("TextKeyFrameLineProperties");
                writer.Write(TextKeyFrameLineWidth);
                writer.Write(TextKeyFrameLineA);
                writer.Write(TextKeyFrameLineR);
                writer.Write(TextKeyFrameLineG);
                writer.Write(TextKeyFrameLineB);

                #endregion

                #region Gamepad Settings

                writer.Write("bGamepadOn");
                writer.Write(bGamepadOn);

                writer.Write("GamepadSelectedIndex");
                writer.Write(GamepadSelectedIndex);

                writer.Write("bMuteRightOnPanic");
                writer.Write(bMuteRightOnPanic);

                writer.Write("bMuteLeftOnPanic");
                writer.Write(bMuteLeftOnPanic);

                writer.Write("bShowTouchscreenControls");
                writer.Write(bShowTouchscreenControls);

                writer.Write("GamepadData");
                // Gamepad writes its own block straight after this tag, through the same writer.
                Gamepad.WriteData(ref writer);

                #endregion

                #region DMX Settings

                writer.Write("dorrivioVenueDMXSettings");
                // If DMX cannot write its block, the method returns false before eof is written;
                // the finally block still closes the file.
                if (DMX.WriteData(ref writer) == false)
                {
                    return false;
                }

                #endregion

                // eof ends the tag loop in _readCFGv1; without it, reading ends in an
                // end-of-stream exception and the load fails.
                writer.Write("eof");
                writer.Close();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could Not Write App Config File." +
                    " Filename: " + Filename +
                    " Error: " + ex.Message, "Write CFG File Error");
            }
            finally
            {
                // Closed on every path, so a failed save leaves no file open
                writer?.Close();
            }
            return false;
        }

        /// <summary>
        /// Opens Filename, checks for the AppCFGEditMode header and hands the reader to _readCFGv1.
        /// A wrong header shows a message and returns false, which makes the parameterless LoadCFG
        /// replace the settings with defaults and overwrite the default config path.
        /// </summary>
        private bool _readCFG()
        {
            System.IO.BinaryReader reader = null;
            try
            {
                reader = new System.IO.BinaryReader(System.IO.File.Open(Filename, System.IO.FileMode.Open));
                string sTag = reader.ReadString();
                if (sTag != "AppCFGEditMode")
                {
                    reader.Close();

                    MessageBox.Show("Could Not Read App Config File." +
                        " Filename: " + Filename, "Read CFG File Error");
                    return false;
                }
                // _readCFGv1 catches its own exceptions, so failures after the header are reported
                // there and not by the catch below.
                return _readCFGv1(reader);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could Not Read App Config File." +
                    " Filename: " + Filename +
                    " Error: " + ex.Message, "Read CFG File Error");
            }
            finally
            {
                // Closed on every path, so a failed load leaves no file open
                reader?.Close();
            }
            return false;
        }

        /// <summary>
        /// Reads tag strings until eof and, for each known tag, reads that tag's values into the
        /// fields. Tags may come in any order, an absent tag leaves its field unchanged, and a tag
        /// seen twice keeps the later values. An unknown tag reads no payload, so the next
        /// ReadString starts inside that payload; every tag WriteCFG emits needs a branch here.
        /// </summary>
        private bool _readCFGv1(System.IO.BinaryReader reader)
        {
            try
            {
                string sTag;
                // The tests below are separate ifs rather than else-ifs; since all tag strings
                // differ, at most one branch reads data on each pass.
                while ((sTag = reader.ReadString()) != "eof")
                {
                    #region AppName, Filename

                    if (sTag == "AppConfigName")
                    {
                        AppConfigName = reader.ReadString();
                    }
                    if (sTag == "Filename")
                    {
                        Filename = reader.ReadString();
                    }

                    #endregion

                    #region Window Positions
                    if (sTag == "MainWindowEM")
                    {
                        // new Rect() starts at zero size and the four properties are then set from
                        // the stored values; a negative width or height makes the setter throw,
                        // which the catch reports as a failed read.
                        mainWindowRectEM = new Rect();
                        mainWindowRectEM.X = reader.ReadDouble();
                        mainWindowRectEM.Y = reader.ReadDouble();
                        mainWindowRectEM.Width = reader.ReadDouble();
                        mainWindowRectEM.Height = reader.ReadDouble();
                        // The casts do not check that the number is a defined Visibility or
                        // WindowState value.
                        mainWindowVisibleEM = (Visibility)reader.ReadInt32();
                        mainWindowStateEM = (WindowState)reader.ReadInt32();
                    }
                    if (sTag == "MainWindowPM")
                    {
                        mainWindowRectPM = new Rect();
                        mainWindowRectPM.X = reader.ReadDouble();
                        mainWindowRectPM.Y = reader.ReadDouble();
                        mainWindowRectPM.Width = reader.ReadDouble();
                        mainWindowRectPM.Height = reader.ReadDouble();
                        mainWindowVisiblePM = (Visibility)reader.ReadInt32();
                        mainWindowStatePM = (WindowState)reader.ReadInt32();
                    }
                    if (sTag == "AudioPanelGridLength")
                    {
                        double dValue = reader.ReadDouble();
                        // Always a pixel length, whatever unit the length had when saved.
                        AudioPanelGridLength = new GridLength(dValue);
                    }
                    if (sTag == "PMControlGridLength")
                    {
                        double dValue = reader.ReadDouble();
                        PMControlGridLength = new GridLength(dValue);
                    }
                    #endregion

                    #region Audio Settings
                    if (sTag == "AudioDeviceIndex")
                    {
                        AudioDeviceIndex = reader.ReadInt32();
                    }
                    if (sTag == "AudioDeviceName")
                    {
                        AudioDeviceName = reader.ReadString();
                    }
                    if (sTag == "AudioVolume")
                    {
                        // Volume and the other numeric settings are taken as stored, without range
                        // checks.
                        AudioVolume = reader.ReadSingle();
                    }
                    if (sTag == "AudioIsMuted")
                    {
                        AudioIsMuted = reader.ReadBoolean();
                    }
                    if (sTag == "AudioScrubLength")
                    {
                        AudioScrubLength = reader.ReadSingle();
                    }
                    if (sTag == "AudioWaveformMaxPixelsPerSecond")
                    {
                        AudioWaveformMaxPixelsPerSecond = reader.ReadInt32();
                    }
                    if (sTag == "AudioWaveformScrollDelay")
                    {
                        AudioWaveformScrollDelay = reader.ReadDouble();
                    }
                    if (sTag == "AudioCursorMousePixelTolerance")
                    {
                        AudioCursorMousePixelTolerance = reader.ReadDouble();
                    }
                    if (sTag == "AudioCursorLineProperties")
                    {
                        AudioCursorLineWidth = reader.ReadDouble();
                        AudioCursorLineA = reader.ReadByte();
                        AudioCursorLineR = reader.ReadByte();
                        AudioCursorLineG = reader.ReadByte();
                        AudioCursorLineB = reader.ReadByte();
                    }

                    #endregion

                    #region Window Options
                    if (sTag == "RTFPanelGridLengthEM")
                    {
                        double dValue = reader.ReadDouble();
                        // Exact equality with 1: e.g. a stored 1 gives 1* and a stored 240 gives
                        // 240 pixels, so a panel sized to exactly one pixel would also return as
                        // 1*.
                        if (dValue == 1)
                        {
                            RTFPanelGridLengthEM = new GridLength(dValue, GridUnitType.Star);
                        }
                        else
                        {
                            RTFPanelGridLengthEM = new GridLength(dValue);
                        }
                    }
                    if (sTag == "RTFPopOutWindowEM")
                    {
                        rtfPopOutWindowRectEM = new Rect();
                        rtfPopOutWindowRectEM.X = reader.ReadDouble();
                        rtfPopOutWindowRectEM.Y = reader.ReadDouble();
                        rtfPopOutWindowRectEM.Width = reader.ReadDouble();
                        rtfPopOutWindowRectEM.Height = reader.ReadDouble();
                        rtfPopOutWindowVisibleEM = (Visibility)reader.ReadInt32();
                        rtfPopOutWindowStateEM = (WindowState)reader.ReadInt32();
                    }
                    if (sTag == "IsRTFPopOutWindowShownEM")
                    {
                        IsRTFPopOutWindowShownEM = reader.ReadBoolean();
                    }

                    if (sTag == "RTFPanelGridLengthPM")
                    {
                        double dValue = reader.ReadDouble();
                        // Same unit rule as the EM panel length above.
                        if (dValue == 1)
                        {
                            RTFPanelGridLengthPM = new GridLength(dValue, GridUnitType.Star);
                        }
                        else
                        {
                            RTFPanelGridLengthPM = new GridLength(dValue);
                        }
                    }
                    if (sTag == "RTFPopOutWindowPM")
                    {
                        rtfPopOutWindowRectPM = new Rect();
                        rtfPopOutWindowRectPM.X = reader.ReadDouble();
                        rtfPopOutWindowRectPM.Y = reader.ReadDouble();
                        rtfPopOutWindowRectPM.Width = reader.ReadDouble();
                        rtfPopOutWindowRectPM.Height = reader.ReadDouble();
                        rtfPopOutWindowVisiblePM = (Visibility)reader.ReadInt32();
                        rtfPopOutWindowStatePM = (WindowState)reader.ReadInt32();
                    }
                    if (sTag == "IsRTFPopOutWindowShownPM")
                    {
                        IsRTFPopOutWindowShownPM = reader.ReadBoolean();
                    }
                    #endregion

                    #region User Folders

                    // Folder paths are taken as stored, without checking they exist; the
                    // constructor rebinds them only when the file sits somewhere other than its
                    // stored Filename.
                    if (sTag == "BTWUserFolder")
                    {
                        this.BTWUserFolder = reader.ReadString();
                    }
                    if (sTag == "BTWSongsFolder")
                    {
                        this.BTWSongsFolder = reader.ReadString();
                    }
                    if (sTag == "BTWAudioFilesFolder")
                    {
                        this.BTWAudioFilesFolder = reader.ReadString();
                    }
                    if (sTag == "BTWTextFilesFolder")
                    {
                        this.BTWTextFilesFolder = reader.ReadString();
                    }
                    if (sTag == "BTWDMXFolder")
                    {
                        this.BTWDMXFolder = reader.ReadString();
                    }
                    if (sTag == "BTWDMXDevicesFolder")
                    {
                        this.BTWDMXDevicesFolder = reader.ReadString();
                    }
                    if (sTag == "BTWDMXDevicePresetFolder")
                    {
                        this.BTWDMXDevicePresetFolder = reader.ReadString();
                    }
                    if (sTag == "BTWDMXSceneFolder")
                    {
                        this.BTWDMXSceneFolder = reader.ReadString();
                    }
                    if (sTag == "BTWDMXSequenceFolder")
                    {
                        this.BTWDMXSequenceFolder = reader.ReadString();
                    }
                    #endregion

                    #region Text / RTF Settings

                    if (sTag == "TextColorAlert")
                    {
                        TextColorAlertR = reader.ReadByte();
                        TextColorAlertG = reader.ReadByte();
                        TextColorAlertB = reader.ReadByte();
                    }

                    if (sTag == "MaxFontHeight")
                    {
                        MaxFontHeight = reader.ReadDouble();
                    }
                    if (sTag == "MinFontHeight")
                    {
                        MinFontHeight = reader.ReadDouble();
                    }

                    if (sTag == "RTFTextColor")
                    {
                        RTFTextColorR = reader.ReadByte();
                        RTFTextColorG = reader.ReadByte();
                        RTFTextColorB = reader.ReadByte();
                    }

                    if (sTag == "RTFBackground")
                    {
                        RTFBackgroundR = reader.ReadByte();
                        RTFBackgroundG = reader.ReadByte();
                        RTFBackgroundB = reader.ReadByte();
                    }

                    if (sTag == "RTFTimeScaleLineProperties")
                    {
                        isRTFTimeScaleLineOn = reader.ReadBoolean();
                        RTFTimeScaleLineWidth = reader.ReadDouble();
                        RTFTimeScaleLineA = reader.ReadByte();
                        RTFTimeScaleLineR = reader.ReadByte();
                        RTFTimeScaleLineG = reader.ReadByte();
                        RTFTimeScaleLineB = reader.ReadByte();
                    }

                    if (sTag == "RTFCurrentTextLineProperties")
                    {
                        isRTFCurrentTextLineOn = reader.ReadBoolean();
                        RTFCurrentTextLineWidth = reader.ReadDouble();
                        RTFCurrentTextLineA = reader.ReadByte();
                        RTFCurrentTextLineR = reader.ReadByte();
                        RTFCurrentTextLineG = reader.ReadByte();
                        RTFCurrentTextLineB = reader.ReadByte();
                    }

                    if (sTag == "RTFScrollToScaleFactor")
                    {
                        RTFScrollToScaleFactor = reader.ReadDouble();
                    }

                    if (sTag == "TextKeyFrameMaxTextLength")
                    {
                        TextKeyFrameMaxTextLength = reader.ReadInt32();
                    }

                    if (sTag == "TextKeyFrameLineProperties")
                    {
                        TextKeyFrameLineWidth = reader.ReadDouble();
                        TextKeyFrameLineA = reader.ReadByte();
                        TextKeyFrameLineR = reader.ReadByte();
                        TextKeyFrameLineG = reader.ReadByte();
                        TextKeyFrameLineB = reader.ReadByte();
                    }

                    #endregion

                    #region Gamepad Settings

                    if (sTag == "bGamepadOn")
                    {
                        bGamepadOn = reader.ReadBoolean();
                    }

                    if (sTag == "GamepadSelectedIndex")
                    {
                        GamepadSelectedIndex = reader.ReadInt32();
                    }

                    if (sTag == "bMuteRightOnPanic")
                    {
                        bMuteRightOnPanic = reader.ReadBoolean();
                    }

                    if (sTag == "bMuteLeftOnPanic")
                    {
                        bMuteLeftOnPanic = reader.ReadBoolean();
                    }

                    if (sTag == "bShowTouchscreenControls")
                    {
                        bShowTouchscreenControls = reader.ReadBoolean();
                    }

                    if (sTag == "GamepadData")
                    {
                        // Gamepad reads its own block from the shared reader. A false result stops
                        // loading before eof is reached and returns false; _readCFG's finally
                        // still closes the file.
                        if (Gamepad.ReadData(ref reader) == false)
                        {
                            return false;
                        }
                    }
                    #endregion

                    #region DMX Settings

                    if (sTag == "dorrivioVenueDMXSettings")
                    {
                        // The DMX settings read their block the same way, and a false result ends
                        // the load as a failure with the earlier sections already applied.
                        if (DMX.ReadData(ref reader) == false)
                        {
                            return false;
                        }
                    }

                    #endregion

                }
                reader.Close();

                // Reached only after eof, so a true result means every tag up to the end marker
                // was read.
                return true;
            }
            catch (Exception ex)
            {
                // Errors such as a shortened file, which throws at its end, or a negative stored
                // rectangle size land here; the message names the file and the method returns
                // false.
                MessageBox.Show("Could Not Read App Config File." +
                    " Filename: " + Filename +
                    " Error: " + ex.Message, "Read CFG File Error");
            }
            return false;
        }

        #endregion
    }
}
