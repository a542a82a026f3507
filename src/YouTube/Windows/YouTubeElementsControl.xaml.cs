using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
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

        /// <summary>
        /// Joins each privacy radio button to SelectedPrivacy: the button is checked while the
        /// privacy is its parameter, and checking it selects that privacy.
        /// </summary>
        public static IValueConverter PrivacyConverter { get; } = new PrivacyValueConverter();

        private sealed class PrivacyValueConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                Equals(value, parameter);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                Equals(value, true) ? (Privacy)parameter : Binding.DoNothing;
        }
    }
}
