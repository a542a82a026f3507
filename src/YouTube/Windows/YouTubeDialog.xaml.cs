/*
 * Hosts the YouTube upload form as plugin dialog content. It builds the view model and answers the
 * view model's text-validation requests from the WPF validation state of the title, description
 * and tags boxes. Once the dialog has loaded, it initializes the view model.
 */
using System.Windows;
using System.Windows.Controls;
using PluginCommon;
using PluginCommon.UI;
using PluginCommon.ValidationRules;
using TechSmith.ExtensibilityFramework.Plugins;

namespace YouTube.Windows
{
    internal partial class YouTubeDialog : PluginDialogContent
    {
        private readonly YouTubeDialogViewModel _youtubeDialogViewModel;

        public YouTubeDialog(IYouTubeManager youtubeManager, IPluginContext pluginContext, string suggestedTitle, bool usesExportTerm)
        {
            InitializeComponent();

            _youtubeDialogViewModel = new YouTubeDialogViewModel(youtubeManager, pluginContext, suggestedTitle, usesExportTerm);

            ViewModel = _youtubeDialogViewModel;

            // The subscription happens only if DataContext implements ITextValidationOperation;
            // otherwise no validation requests reach this dialog.
            if (DataContext is ITextValidationOperation validatableDataContext) {
                validatableDataContext.RequestUpdateTextValidation += OnRequestUpdateTextValidation;
            }
        }

        private void OnRequestUpdateTextValidation(object sender, TextValidationEventArgs e)
        {
            // Update the valid state for all textbox's validation logic that requires it.
            e.IsValid = IsValidTextBox(titleAndDescriptionUserControl.titleTextBox) &&
                           IsValidTextBox(titleAndDescriptionUserControl.descriptionTextBox) &&
                            IsValidTextBox(youtubeElementsUserControl.tagsTextBox);
        }

        /// <summary>
        /// Returns whether a box has no WPF validation error; combined with &amp;&amp; in the
        /// handler above, a single errored box makes the whole form invalid.
        /// </summary>
        private static bool IsValidTextBox(TextBox textBox)
        {
            // If the textbox isn't found, the text isn't important for this method to take into account.
            if (textBox == null) {
                return true;
            }

            // Valid if not errored.
            return !Validation.GetHasError(textBox);
        }

        /// <summary>
        /// Initialization waits for Loaded so it runs once the visual tree exists; a DataContext
        /// without ISupportsInitialize is left uninitialized.
        /// </summary>
        private void YoutubeDialog_Loaded(object sender, RoutedEventArgs e) {
            if (DataContext is ISupportsInitialize initViewModel) {
                initViewModel.Initialize();
            }
        }

    }
}
