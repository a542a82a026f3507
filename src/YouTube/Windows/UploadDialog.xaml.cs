/*
 * Collects the upload details: title, description, tags, category, clipboard options and privacy.
 * It pre-fills the controls from YouTubeUserSettings and writes them back when Upload is clicked.
 * The constructor stores the default title, builds the controls, then loads the saved options.
 * OnLoaded then focuses the title box. On Upload, the settings are reloaded from storage, the
 * fields shown here are overwritten from the controls and saved, and the dialog closes with
 * DialogResult true.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using YouTube.Library;

namespace YouTube.Windows
{
	public partial class UploadDialog
	{
		private string _titleText;

		/// <summary>
		/// The constructor assigns _titleText directly, before InitializeComponent, when
		/// UploadButton does not exist yet. So this setter, and its enabling rule, does not run for
		/// the default title.
		/// </summary>
		public string TitleText
		{
			get { return _titleText; }
			set
			{
				_titleText = value;
				UploadButton.IsEnabled = !String.IsNullOrWhiteSpace(value);
			}
		}

		public UploadDialog(string defaultTitle)
		{
			_titleText = defaultTitle;
			InitializeComponent();
			UseSavedSettings();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Put the focus on the title text box.
			TitleTextBox.Focus();
			// Selecting the whole title lets the first keystroke replace the default text.
			TitleTextBox.SelectAll();
		}

		private void UseSavedSettings()
		{
			// Items must be empty before ItemsSource is bound, or WPF throws.
			CategoryComboBox.Items.Clear();
			// Each category shows its Key, and SelectedValue returns its Value, which is what gets
			// saved as Category.
			Binding categoryBinding = new Binding { Source = YouTubeManager.Instance().GetCategories() };
			CategoryComboBox.SetBinding(ItemsControl.ItemsSourceProperty, categoryBinding);
			CategoryComboBox.DisplayMemberPath = "Key";
			CategoryComboBox.SelectedValuePath = "Value";
			// The saved Category is not restored, because the first category is always
			// preselected.
			CategoryComboBox.SelectedIndex = 0;

			HdTagCheckbox.IsChecked = YouTubeUserSettings.ClipboardHDTag;
			AutoplayTagCheckbox.IsChecked = YouTubeUserSettings.ClipboardAutoplayTag;
			LoopTagCheckBox.IsChecked = YouTubeUserSettings.ClipboardLoopTag;
			FullWindowTagCheckbox.IsChecked = YouTubeUserSettings.ClipboardFullWindow;

			// Clipboard content settings
			// An unmatched setting leaves both radio buttons unchecked; saving then falls back to
			// Url.
			switch (YouTubeUserSettings.ClipboardContentsSetting)
			{
				case YouTubeUserSettings.ClipboardContents.Url:
					UrlRadioButton.IsChecked = true;
					break;

				case YouTubeUserSettings.ClipboardContents.Embed:
					HtmlEmbedRadioButton.IsChecked = true;
					break;
			}

			// Privacy settings
			// An unmatched privacy value leaves every option unchecked; saving then falls back to
			// Public.
			switch (YouTubeUserSettings.PrivacySetting)
			{
				case Privacy.Public:
					PublicRadioButton.IsChecked = true;
					break;
				case Privacy.Private:
					PrivateRadioButton.IsChecked = true;
					break;
				case Privacy.Unlisted:
					UnlistedRadioButton.IsChecked = true;
					break;
			}
		}

		private bool SaveCurrentSettings()
		{
			// Save current settings.
			YouTubeUserSettings.Title = TitleTextBox.Text;
			YouTubeUserSettings.Description = DescriptionTextBox.Text;
			YouTubeUserSettings.Keywords = TagsTextBox.Text;
			// The stored category is the selected item's Value as text, not its displayed Key.
			YouTubeUserSettings.Category = CategoryComboBox.SelectedValue.ToString();

			// Clipboard setting.
			YouTubeUserSettings.ClipboardContents clipboardVal = YouTubeUserSettings.ClipboardContents.Url;
			if (UrlRadioButton.IsChecked == true)
				clipboardVal = YouTubeUserSettings.ClipboardContents.Url;
			else if (HtmlEmbedRadioButton.IsChecked == true)
				clipboardVal = YouTubeUserSettings.ClipboardContents.Embed;

			// Clipboard options.
			YouTubeUserSettings.ClipboardHDTag = HdTagCheckbox.IsEnabled && HdTagCheckbox.IsChecked == true;
			YouTubeUserSettings.ClipboardFullWindow = FullWindowTagCheckbox.IsEnabled && FullWindowTagCheckbox.IsChecked == true;
			YouTubeUserSettings.ClipboardAutoplayTag = AutoplayTagCheckbox.IsEnabled && AutoplayTagCheckbox.IsChecked == true;
			YouTubeUserSettings.ClipboardLoopTag = LoopTagCheckBox.IsEnabled && LoopTagCheckBox.IsChecked == true;

			// Privacy setting.
			Privacy privacyVal = Privacy.Public;
			if (PublicRadioButton.IsChecked == true)
				privacyVal = Privacy.Public;
			else if (PrivateRadioButton.IsChecked == true)
				privacyVal = Privacy.Private;
			else if (UnlistedRadioButton.IsChecked == true)
				privacyVal = Privacy.Unlisted;

			// Save settings.
			YouTubeUserSettings.ClipboardContentsSetting = clipboardVal;
			YouTubeUserSettings.PrivacySetting = privacyVal;
			YouTubeUserSettings.SaveSettings();

			return true;
		}

#pragma warning disable RCS1046, RCS1090
		private void OnUploadButtonClick(object sender, RoutedEventArgs e)
		{
			// Re-load saved settings
			YouTubeUserSettings.LoadSettings();

			if (SaveCurrentSettings())
			{
				// DialogResult true tells the caller of ShowDialog that the upload was confirmed.
				DialogResult = true;
				Close();

				return;
			}

			DialogResult = null;
			Close();
		}
#pragma warning restore RCS1046, RCS1090

		private void OnTermsLinkClicked(object sender, RoutedEventArgs e)
		{
			// UseShellExecute lets the shell choose the program that opens the terms link, rather
			// than treating the link as an executable path.
			Process.Start(new ProcessStartInfo(YouTubeConstants.LicenseTermsHyperlink) { UseShellExecute = true });
		}
	}
}
