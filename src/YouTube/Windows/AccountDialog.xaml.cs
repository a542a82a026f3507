/*
 * A WPF dialog that signs a YouTube account in or out through the YouTubeManager singleton and
 * keeps a username label and a single toggle button in step with a local sign-in state. The button
 * runs async authentication when signed out and clears the credentials when signed in.
 * LoadSettings reads the stored settings and sets the starting state from whatever credentials
 * exist. Closing the window cancels any authentication still pending. ShowAccountDialog shows the
 * dialog modally over a native parent window and then reports whether credentials are set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using OutputUtils;

namespace YouTube.Windows
{
	public partial class AccountDialog
	{
		private enum SignInState { SignedIn, SignedOut }

		private readonly bool _autoclose;
		/// <summary>
		/// Starts as SignedOut, so a click before LoadSettings finds credentials attempts a
		/// sign-in.
		/// </summary>
		private SignInState _signInState = SignInState.SignedOut;

		public AccountDialog(bool autoclose)
		{
			_autoclose = autoclose;
			InitializeComponent();
		}

		/// <summary>
		/// This is an async void event handler that nothing awaits, so any exception from signing
		/// in or out is caught here and shown in a message box instead of escaping.
		/// </summary>
		private async void AuthButtonClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				switch (_signInState)
				{
					case SignInState.SignedOut:
						await SignInAsync();
						break;

					case SignInState.SignedIn:
						SignOut();
						break;
				}
			}
			catch (Exception x)
			{
				MessageBox.Show(x.Message);
			}
		}

		public void LoadSettings()
		{
			try
			{
				YouTubeUserSettings.LoadSettings();
				if (YouTubeManager.Instance().SetCredentials())
				{
					_signInState = SignInState.SignedIn;
					ShowSignedInControls();
				}
				else
				{
					_signInState = SignInState.SignedOut;
					ShowSignedOutControls();
				}
			}
			finally
			{
				// Runs in finally so the button text follows whatever state was reached even if
				// loading settings or setting credentials throws, and the exception still
				// propagates.
				SetSignInOutButtonText();
			}
		}

		#region Private Methods

		private async Task SignInAsync()
		{
			if (await YouTubeManager.Instance().AuthenticateAndSetCredentialsAsync())
			{
				OnSignedIn();
			}
			else
			{
				OnSignInFail();
			}
		}

		private void OnClosed(object sender, EventArgs e)
		{
			YouTubeManager.Instance().CancelAuthentication();
		}

		private void OnSignedIn()
		{
			this.ForegroundAndActivate();
			_signInState = SignInState.SignedIn;
			ShowSignedInControls();
			SetSignInOutButtonText();

			// An unlinked account first counts as signed in and is then signed straight back out,
			// and the dialog is not auto-closed.
			if (YouTubeManager.Instance().IsUnlinkedAccount())
			{
				// External Youtube Channels can't currently be linked to this plugin. Sign the user back out.
				SignOut();
				return;
			}

			if (_autoclose)
				Close();
		}

		private void OnSignInFail()
		{
			this.ForegroundAndActivate();
			// Only the state is reset, and the labels and button text are left alone. Sign-in is
			// only attempted from SignedOut, so they already show the signed-out view.
			_signInState = SignInState.SignedOut;
		}

		private void SignOut()
		{
			_signInState = SignInState.SignedOut;
			YouTubeManager.Instance().ClearCredentials();
			ShowSignedOutControls();
			SetSignInOutButtonText();
		}

		private void ShowSignedInControls()
		{
			string username = YouTubeManager.Instance().GetUserName();

			// When credentials are set but no username comes back, the label shows an error text
			// in red. A real name resets the colour to black.
			if (String.IsNullOrEmpty(username))
			{
				username = Properties.Resources.ERROR_USERNAME;
				UsernameLabel.Foreground = System.Windows.Media.Brushes.Red;
			}
			else
			{
				UsernameLabel.Foreground = System.Windows.Media.Brushes.Black;
			}

			UsernameLabel.Text = username;
		}

		private void ShowSignedOutControls()
		{
			UsernameLabel.Text = Properties.Resources.NOT_SIGNED_IN;
		}

		private void SetSignInOutButtonText()
		{
			if (_signInState == SignInState.SignedOut)
				AuthButton.Content = Properties.Resources.SIGN_IN_BTN_TEXT;
			else if (_signInState == SignInState.SignedIn)
				AuthButton.Content = Properties.Resources.SIGN_OUT_BTN_TEXT;
		}

		#endregion

		#region Internal Methods

		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
			Justification = "Dialog will be disposed")]
		internal bool ShowAccountDialog(IntPtr parentHwnd)
		{
			// Setting Owner to the native handle parents this WPF window to a non-WPF window, so
			// ShowDialog is modal over it.
			WindowInteropHelper interopHelper = new WindowInteropHelper(this) { Owner = parentHwnd };
			ShowDialog();
			// The result is read from the manager after the dialog closes, not from _signInState,
			// so it reflects whatever credentials remain.
			return YouTubeManager.Instance().SetCredentials();
		}

		#endregion
	}
}
