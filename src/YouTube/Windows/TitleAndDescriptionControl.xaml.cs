using System.Windows.Controls;

namespace YouTube.Windows
{
	/// <summary>
	/// Interaction logic for TitleAndDescriptionControl.xaml
	/// </summary>
	public partial class TitleAndDescriptionControl : UserControl
	{
		public TitleAndDescriptionControl()
		{
			// Must run first; it creates titleTextBox and descriptionTextBox from the XAML.
			InitializeComponent();
		}
	}
}
