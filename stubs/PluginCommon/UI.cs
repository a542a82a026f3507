// Stand-in for the host maker's shared plugin library (PluginCommon.UI): the dialog content, its
// view model base and the interfaces that the dialog window reads.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using WPFCommonViewModel.Command;

namespace PluginCommon.UI
{
    public enum PluginDialogResult
    {
        Accept,
        Cancel
    }

    /// <summary>
    /// The content that PluginDialog shows; setting ViewModel sets the DataContext.
    /// </summary>
    public class PluginDialogContent : UserControl
    {
        private PluginDialogViewModel _viewModel;

        public PluginDialogViewModel ViewModel
        {
            get => _viewModel;
            set => DataContext = _viewModel = value;
        }
    }

    /// <summary>
    /// Base of a plugin dialog's view model; the dialog window acts on its requests.
    /// </summary>
    public abstract class PluginDialogViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<PluginDialogResult> CloseRequested;

        public event EventHandler ForegroundRequested;

        public string WindowTitle { get; set; }

        public ObservableCollection<PluginButtonViewModel> Buttons { get; } = new ObservableCollection<PluginButtonViewModel>();

        /// <summary>
        /// The pack URI of the logo shown at the top of the dialog.
        /// </summary>
        protected internal abstract string GetLogoResource();

        /// <summary>
        /// Returns whether the value changed; only then is PropertyChanged raised.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void RequestCloseDialog(PluginDialogResult result) => CloseRequested?.Invoke(this, result);

        protected void RequestForegroundChange() => ForegroundRequested?.Invoke(this, EventArgs.Empty);
    }

    public class PluginButtonViewModel
    {
        public PluginButtonViewModel(string text, bool isDefault, RelayCommand command)
        {
            Text = text;
            IsDefault = isDefault;
            Command = command;
        }

        public string Text { get; }
        public bool IsDefault { get; }
        public RelayCommand Command { get; }
    }

    /// <summary>
    /// Called by the content once it is loaded.
    /// </summary>
    public interface ISupportsInitialize
    {
        void Initialize();
    }

    public interface ITitleAndDescriptionViewModel
    {
        string Title { get; set; }
        string Description { get; set; }
        int MaxTitleChars { get; }
        int MaxDescriptionChars { get; }
    }

    /// <summary>
    /// A view model whose dialog shows a sign-in row and a license text with its link.
    /// </summary>
    public interface ISignInViewModel
    {
        bool IsSignedIn { get; }
        string Username { get; }
        string SignedInAsText { get; }
        string NotSignedInText { get; }
        string SignInButtonText { get; }
        string SignOutButtonText { get; }
        RelayCommand SignInCommand { get; }
        RelayCommand SignOutCommand { get; }
        string LicenseAgreementTextWithoutHyperlink { get; }
        RelayCommand LaunchTermsOfServiceCommand { get; }
    }
}
