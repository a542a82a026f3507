using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PluginCommon;
using PluginCommon.DataTypes;
using PluginCommon.UI;
using PluginCommon.ValidationRules;
using TechSmith.ExtensibilityFramework.Plugins;
using WPFCommonViewModel.Command;
using YouTube.Library;
using PluginResources = CommonManagedRes.PluginResources;

namespace YouTube.Windows
{
    /// <summary>
    /// View model for the share dialog; sharing is enabled only while the user is signed in, the
    /// title is not blank and the view reports its text as valid.
    /// </summary>
    internal sealed class YouTubeDialogViewModel : PluginDialogViewModel, ISupportsInitialize, ITextValidationOperation,        ITitleAndDescriptionViewModel, ISignInViewModel
    {
    private readonly IYouTubeManager _youtubeManager;
    private string _username;
    private string _title;
    private string _description;
    private string _tags;
    private string _selectedCategory;
    private Privacy _selectedPrivacy;
    private bool _isSignedIn;

    /// <summary>
    /// Command for signing in.
    /// </summary>
    public RelayCommand SignInCommand { get; }

    /// <summary>
    /// Command for signing out.
    /// </summary>
    public RelayCommand SignOutCommand { get; }

    /// <summary>
    /// Command for opening the YouTube Terms of Service.
    /// </summary>
    public RelayCommand LaunchTermsOfServiceCommand { get; private set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="youtubeManager">Manager for YouTube related tasks.</param>
    /// <param name="pluginContext">A standard PluginContext object.</param>
    /// <param name="suggestedTitle">The suggested title for the video when the dialog is shown.</param>
    /// <param name="usesExportTerm">Does the calling application dialog use the term "Export", or should it use the term "Share".</param>
    public YouTubeDialogViewModel(IYouTubeManager youtubeManager, IPluginContext pluginContext, string suggestedTitle, bool usesExportTerm)
    {
      // Tags and category start empty rather than null so settings saving and the
      // selected-category check never see null.
      _tags = _selectedCategory = string.Empty;

      // Both dependencies are required; the commands and sign-in flow below use them without null
      // checks.
      PluginContext = pluginContext ?? throw new System.ArgumentNullException(nameof(pluginContext));
      _youtubeManager = youtubeManager ?? throw new System.ArgumentNullException(nameof(youtubeManager));

      Title = suggestedTitle;
      WindowTitle = usesExportTerm ? PluginResources.YouTube_IDS_ShareDialogTitleExport : PluginResources.YouTube_IDS_ShareDialogTitleShare;

      Buttons.Add(new PluginButtonViewModel(usesExportTerm ? PluginResources.YouTube_IDS_Export : PluginResources.YouTube_IDS_Share, true, new RelayCommand(OnShareClicked, () => CanShare)));
      Buttons.Add(new PluginButtonViewModel(PluginResources.ButtonTextCancel, false, new RelayCommand(OnCancelClicked)));

      SignedInAsText = PluginResources.YouTube_IDS_SignedInAs;
      SignOutButtonText = PluginResources.YouTube_IDS_SignOutButton;
      SignInButtonText = PluginResources.YouTube_IDS_SignInButton;
      NotSignedInText = PluginResources.NotSignedIn;

      // The parent window handle is read when the command runs, not at construction, so the
      // message boxes are owned by whatever window is current then.
      SignInCommand = new RelayCommand(() => SignIn(pluginContext.GetParentWindowHwnd()));
      SignOutCommand = new RelayCommand(SignOut);
      LaunchTermsOfServiceCommand = new RelayCommand(GoToYoutubeTermsOfService);

      LicenseAgreementTextWithoutHyperlink = usesExportTerm ?
          string.Format(CultureInfo.InvariantCulture, PluginResources.YouTube_IDS_LicenseAgreement, PluginResources.ButtonTextExportNoAccel) :
          string.Format(CultureInfo.InvariantCulture, PluginResources.YouTube_IDS_LicenseAgreement, PluginResources.ButtonTextShareNoAccel);
      // Filled lazily by InitializeCategories once the user is signed in; it stays empty while
      // signed out.
      Categories = new ObservableCollection<KeyValuePair<string, string>>();
    }

    protected override string GetLogoResource()
    {
      // Picks the logo that contrasts with the current theme; the pack URIs must match resource
      // names in the Youtube assembly.
      return ThemeHelper.IsLightTheme ? "pack://application:,,,/Youtube;component/images/YouTubeLogoLight.png" : "pack://application:,,,/Youtube;component/images/YouTubeLogoDark.png";
    }

    /// <summary>
    /// Label to show along with the title field ("Title:")
    /// </summary>
    public string TitleText => PluginResources.TitleLabel;

    /// <summary>
    /// Label to show along with the title description ("Description:")
    /// </summary>
    public string DescriptionText => PluginResources.DescriptionLabel;

    /// <summary>
    /// Title's maximum number of allowed characters
    /// </summary>
    public int MaxTitleChars => YouTubeConstants.MaxTitleChars;

    /// <summary>
    /// Description's maximum number of allowed characters       
    /// </summary>
    public int MaxDescriptionChars => YouTubeConstants.MaxDescriptionChars;
    
    /// <summary>
    /// Text shown next to fields that must be filled in before sharing.
    /// </summary>
    public string Required => PluginResources.YouTube_IDS_Required;
    
    /// <summary>
    /// Text for the sign out button.
    /// </summary>
    public string SignOutButtonText { get; set; }

    /// <summary>
    /// Text for the sign in button.
    /// </summary>
    public string SignInButtonText { get; set; }

    /// <summary>
    /// Text for informing the user, they are not signed in.
    /// </summary>
    public string NotSignedInText { get; set; }

    /// <summary>
    ///Text which is the label for the <see cref="Username"/> field.
    /// </summary>
    public string SignedInAsText { get; set; }

    /// <summary>
    /// Username of current signed in user.
    /// </summary>
    /// <remarks>Setter fires <see cref="PropertyChanged"/>.</remarks>
    public string Username
    {
      get => _username;
      set => SetProperty(ref _username, value);
    }

    /// <summary>
    /// Text related to the license agreement that should be displayed without the hyperlink.
    /// It is intended that this text will be displayed along side of <see cref="LaunchTermsOfServiceCommand"/>.
    /// </summary>
    public string LicenseAgreementTextWithoutHyperlink { get; set; }

    /// <summary>
    /// Title of video.
    /// </summary>
    /// <remarks>Setter fires <see cref="PropertyChanged"/>.</remarks>
    public string Title
    {
      get => _title;
      set
      {
        // CanShare depends on Title, so the Share button's enabled state is refreshed whenever the
        // title changes.
        if (SetProperty(ref _title, value))
          OnPropertyChanged(nameof(CanShare));
      }
    }

    /// <summary>
    /// Caption which indicates the limit and how many charactes user still have
    /// </summary>
    public string DescriptionLimitIndicator => string.Format(CultureInfo.InvariantCulture, "{0} / {1}", Description?.Length ?? 0, MaxDescriptionChars);

    /// <summary>
    /// Description of video.
    /// </summary>
    /// <remarks>Setter fires <see cref="PropertyChanged"/>.</remarks>
    public string Description
    {
      get => _description;
      set
      {
        // The limit indicator is derived from Description and must be re-raised with it.
        if (SetProperty(ref _description, value))
          OnPropertyChanged(nameof(DescriptionLimitIndicator));
      }
    }

    public IPluginContext PluginContext { get; }


    /// <summary>
    /// Any tags used for video.
    /// </summary>
    /// <remarks>Setter fires <see cref="PropertyChanged"/>.</remarks>
    public string Tags
    {
      get => _tags;
      set
      {
        // Tags may affect text validation, so CanShare is re-evaluated when they change.
        if (SetProperty(ref _tags, value))
          OnPropertyChanged(nameof(CanShare));
      }
    }

    /// <summary>
    /// Collection of categories user could select from.
    /// </summary>
    public ObservableCollection<KeyValuePair<string, string>> Categories { get; set; }

    /// <summary>
    /// Selected category to assigned video too.
    /// </summary>
    /// <remarks>Setter fires <see cref="PropertyChanged"/>.</remarks>
    public string SelectedCategory
    {
      get => _selectedCategory;
      set => SetProperty(ref _selectedCategory, value);
    }

    /// <summary>
    /// Selected privacy setting for video.
    /// </summary>
    /// <remarks>Setter fires <see cref="PropertyChanged"/>.</remarks>
    public Privacy SelectedPrivacy
    {
      get => _selectedPrivacy;
      set => SetProperty(ref _selectedPrivacy, value);
    }

    /// <summary>
    /// Called when view models indicates it needs text valid checked.
    /// </summary>
    public event EventHandler<TextValidationEventArgs> RequestUpdateTextValidation;

    /// <summary>
    /// Asks the view to validate its text boxes before deciding; a handler must be attached to
    /// RequestUpdateTextValidation, because the event is invoked without a null check.
    /// </summary>
    public bool CanShare
    {
      get
      {
        var validationArgs = new TextValidationEventArgs();
        RequestUpdateTextValidation.Invoke(this, validationArgs);
        return IsSignedIn && !string.IsNullOrWhiteSpace(Title) && validationArgs.IsValid;
      }
    }

    /// <summary>
    /// Is user signed in.
    /// </summary>
    /// <remarks>Setter fires <see cref="PropertyChanged"/>.</remarks>
    public bool IsSignedIn
    {
      get => _isSignedIn;
      set
      {
        // Only a real change to the signed-in state refreshes CanShare and loads categories, so
        // repeated sets do not trigger extra category requests.
        if (SetProperty(ref _isSignedIn, value))
        {
          OnPropertyChanged(nameof(CanShare));
          // Categories need an authenticated service, so they are loaded only on the transition to
          // signed in.
          if (_isSignedIn)
            InitializeCategories();
        }
      }
    }
    /// <summary>
    /// Called once the dialog is set up; restores the saved privacy setting and any stored sign-in.
    /// </summary>
    public void Initialize()
    {
      LoadSettings();
    }

    private void OnShareClicked()
    {
      // Reloads the stored settings first so that any values this dialog does not edit keep their
      // saved state when the settings are written back.
      YouTubeUserSettings.LoadSettings();
      SaveCurrentSettings();
      RequestCloseDialog(PluginDialogResult.Accept);
    }

    private void OnCancelClicked()
    {
      // Stops any sign-in still waiting for the browser before the dialog closes.
      _youtubeManager.CancelAuthentication();
      RequestCloseDialog(PluginDialogResult.Cancel);
    }

    private void SaveCurrentSettings()
    {
      YouTubeUserSettings.Title = Title;
      YouTubeUserSettings.Description = Description;
      YouTubeUserSettings.Keywords = Tags;
      YouTubeUserSettings.Category = SelectedCategory;
      YouTubeUserSettings.PrivacySetting = SelectedPrivacy;
      YouTubeUserSettings.SaveSettings();
    }

    private void SignOut()
    {
      // Cleared before the credentials are removed so the UI disables sharing first.
      IsSignedIn = false;
      _youtubeManager.ClearCredentials();
    }

    private void SignIn(System.IntPtr ownerHwnd)
    {
      SignInAsync(ownerHwnd);
    }

    /// <summary>
    /// async void so the command can start it without awaiting; every failure must be caught here
    /// because an exception would otherwise escape to the dispatcher.
    /// </summary>
    private async void SignInAsync(System.IntPtr ownerHwnd)
    {
      try
      {
        if (await _youtubeManager.AuthenticateAndSetCredentialsAsync())
        {
          Username = _youtubeManager.GetUserName();
          // Set before the linked-account check so the service and categories exist; it is undone
          // right away if the account has no channel.
          IsSignedIn = true;

          // An account without a linked channel cannot upload, so the user is signed out and
          // pointed to channel creation.
          if (_youtubeManager.IsUnlinkedAccount())
          {
            SignOut();
            // Brings the dialog back in front of the browser used for sign-in before showing the
            // message.
            RequestForegroundChange();
            PluginMessageBoxWrapper.ShowModal(ownerHwnd, PluginResources.YouTube_AccountWindowTitle, null, PluginResources.YouTube_UnlinkedAccountWarning, MessageBoxImageType.Information, PluginResources.ButtonTextOk, null, null, YouTubeConstants.CreateChannelHyperlink);
          }
          else
          {
            RequestForegroundChange();
          }
        }
        else
        {
          // Sign-in succeeded but without the permissions the plugin asked for; the user is told
          // which product needs them.
          if (_youtubeManager.ScopeMissing)
          {
            IsSignedIn = false;
            RequestForegroundChange();
            PluginMessageBoxWrapper.ShowModal(ownerHwnd, PluginResources.ErrorSigningInTitle, null, string.Format(PluginResources.YouTube_ErrorScopeNotSelected, PluginContext.GetProductDisplayName()), MessageBoxImageType.Error, PluginResources.OkButtonTextNoAccel);
          }
          else
          {
            IsSignedIn = false;
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any failure during sign-in leaves the user signed out so a half-set state never enables
        // sharing.
        SignOut();
        YouTubeLogger.Log(exc);
        RequestForegroundChange();
        PluginMessageBoxWrapper.ShowModal(ownerHwnd, this.WindowTitle, null, PluginResources.YouTube_IDS_SignInError, MessageBoxImageType.Information, PluginResources.ButtonTextOk);
      }
    }

    private void LoadSettings()
    {
      try
      {
        // Privacy is restored here, while the category is restored only after the list is loaded
        // in InitializeSelectedCategory.
        YouTubeUserSettings.LoadSettings();
        
        SelectedPrivacy = YouTubeUserSettings.PrivacySetting;
        // Tries the stored credentials; setting IsSignedIn true also loads the categories.
        IsSignedIn = _youtubeManager.SetCredentials();
        if (IsSignedIn)
          Username = _youtubeManager.GetUserName();
      }
      catch (System.Exception exc)
      {
        // A broken stored sign-in is cleared rather than reported, so the dialog opens signed out.
        SignOut();
        YouTubeLogger.Log(exc);
      }
    }

    private void InitializeCategories()
    {
      // Loads the list only once; signing out and back in keeps the existing list.
      if (Categories.Count > 0)
        return;

      // Sorted by the displayed name, which is the key; the value is the category id.
      var categories = _youtubeManager.GetCategories().OrderBy(c => c.Key);
      foreach (var category in categories)
        Categories.Add(category);

      InitializeSelectedCategory();
    }

    private void InitializeSelectedCategory()
    {
      // Keeps a category already chosen in this session.
      if (!string.IsNullOrEmpty(SelectedCategory))
        return;

      if (Categories.Count <= 0)
        return;

      // Uses the saved category only if it is still in the list, otherwise falls back to the first
      // category so a valid id is always selected.
      SelectedCategory = string.IsNullOrEmpty(YouTubeUserSettings.Category) || !Categories.Any(l => l.Value == YouTubeUserSettings.Category) ? Categories.First().Value : YouTubeUserSettings.Category;
    }

    public void GoToYoutubeTermsOfService()
    {
      // UseShellExecute is needed on .NET to open a URL in the default browser.
      Process.Start(new ProcessStartInfo(YouTubeConstants.LicenseTermsHyperlink) { UseShellExecute = true });
    }
  }
}
