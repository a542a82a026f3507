using System.Windows;
using System.Windows.Controls;
using YouTube.Library;

namespace YouTube.Windows
{
    /// <summary>
    /// Interaction logic for YouTubeElementsControl.xaml
    /// </summary>
    public partial class YouTubeElementsControl : UserControl
    {
        /// <summary>
        /// Holds the tags, category and privacy fields; it binds to the dialog view model through
        /// its data context.
        /// </summary>
        public YouTubeElementsControl()
        {
            InitializeComponent();
        }
    }
}
