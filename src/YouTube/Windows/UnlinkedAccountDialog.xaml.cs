/*
 * Shows a window whose link click opens the channel-creation address from YouTubeConstants with
 * the system's registered handler.
 */
using System.Diagnostics;
using System.Windows;

namespace YouTube.Windows
{
    /// <summary>
    /// Interaction logic for UnlinkedAccountDialog.xaml
    /// </summary>
    public partial class UnlinkedAccountDialog : Window
    {
        public UnlinkedAccountDialog()
        {
            InitializeComponent();
        }

        private void OnCreateChannelLinkClick(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell open the address with its registered handler instead
            // of treating it as an executable path.
            Process.Start(new ProcessStartInfo(YouTubeConstants.CreateChannelHyperlink) { UseShellExecute = true });
        }
    }
}
