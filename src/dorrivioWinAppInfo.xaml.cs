using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Navigation;

namespace BackingTrackWorkstation
{
    /// <summary>
    /// Interaction logic for dorrivioWinAppInfo.xaml
    /// </summary>
    public partial class dorrivioWinAppInfo : Window
    {
        
        public dorrivioWinAppInfo()
        {
            InitializeComponent();

            // The version comes from the executing assembly's metadata and is shown in its
            // four-part form.
            lblAppVersion.Content = "Version: Beta " + Assembly.GetExecutingAssembly().GetName().Version;
        }
        /*****************************************************************************
         * FUNCTION: Hyperlink_RequestNavigate
         *
         * DESCRIPTION: called when the website hyper link is clicked on
         *   Opens the web site in your default browser
         *
         * INPUTS:
         *		
		 * OUTPUTS:
		 *		
		 *
		 * RETURNS: void
		 *
		 * CREATED: 5/26/2017
		 * MODIFIED:
		 *				
		 *				
		 ******************************************************************************/
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true on .NET 8 to open a URL in the default browser. Without
            // it, the URL would be started as a program and fail.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marks the request handled so no other handler processes the navigation.
            e.Handled = true;
        }
        /*****************************************************************************
         * FUNCTION: Window_Loaded
         *
         * DESCRIPTION:
         *   occurs after the window is loaded.
         *
         * INPUTS:
         *		
		 * OUTPUTS:
		 *		
		 *
		 * RETURNS: void
		 *
		 * CREATED: 5/26/2017
		 * MODIFIED:
		 *				
		 *				
		 ******************************************************************************/
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }//end Window_Loaded
    }//end class dorrivioWinAppInfo
}
