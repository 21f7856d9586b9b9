using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace BackingTrackWorkstation
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            lblAppVersion.Content = "Version: Beta " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void cmdPerformanceModeSingleScreen_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first so a second click cannot open another performance window before this
            // one closes.
            cmdPerformanceModeSingleScreen.IsEnabled = false;
            dorrivioWinPerformanceMain winPerformance = new dorrivioWinPerformanceMain();
            Close();
            winPerformance.Show();
        }

        private void cmdEditMode_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first so a second click cannot open another editor window before this one
            // closes.
            cmdEditMode.IsEnabled = false;
            dorrivioWinEditMain winBTWEdit = new dorrivioWinEditMain();
            Close();
            winBTWEdit.Show();
        }

        private void cmdQuit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void winMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // .NET 8 defaults UseShellExecute to false, and a URL cannot be started without the
            // shell.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void winMain_Loaded(object sender, RoutedEventArgs e)
        {
            String[] cmdParms = Environment.GetCommandLineArgs();

            // Index 0 is the program path. The first song or setlist argument wins and any later
            // ones are ignored. The extension is matched in any case, so "SONG.BTS" opens too.
            for (int i = 0; i < cmdParms.Length; i++)
            {
                // Check for BTW extensions being passed in
                if (cmdParms[i].EndsWith(dorrivioBTWConstants.BTWSongFileExt, StringComparison.OrdinalIgnoreCase))
                {
                    dorrivioWinEditMain winEditMain = new dorrivioWinEditMain();
                    // The song is loaded once the editor's own Loaded handler has set up its panels
                    string sSongFile = cmdParms[i];
                    winEditMain.Loaded += (oSender, eArgs) => winEditMain.LoadBTWSongFile(sSongFile);
                    winEditMain.Show();
                    Close();  // We don't need this window anymore since we are loading the song
                    break;  // THIS MUST BE THE LAST STATEMENT OF THE FUNCTION OR ELSE WE ARE ACCESSING THE FORM AFTER ITS BEEN CLOSED BY ABOVE
                }
                else if (cmdParms[i].EndsWith(dorrivioBTWConstants.BTWSetlistFileExt, StringComparison.OrdinalIgnoreCase))
                {
                    dorrivioWinPerformanceMain winPerfMain = new dorrivioWinPerformanceMain();
                    winPerfMain.Show();
                    winPerfMain.LoadSetlistFile(cmdParms[i]);
                    Close();  // We don't need this window anymore since we are loading the setlist
                    break;  // THIS MUST BE THE LAST STATEMENT OF THE FUNCTION OR ELSE WE ARE ACCESSING THE FORM AFTER ITS BEEN CLOSED BY ABOVE
                }
            }

        }
    }
}
