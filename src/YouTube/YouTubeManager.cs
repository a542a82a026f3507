/*
 * Drives YouTube sign-in, upload and account queries for an output plugin through a YouTubeLib
 * instance held in _youTubeLibrary. Upload, SetCredentials and AuthenticateAndSetCredentialsAsync
 * each replace that instance with a fresh one, while failures and a finished upload dispose it and
 * set it to null. Tokens and upload choices come from YouTubeUserSettings, and a browser sign-in
 * stores new tokens back there. Upload progress from the library is clamped and forwarded to the
 * listener given to Upload. IsUnlinkedAccount, GetUserName and GetCategories answer false or empty
 * until one of the replacing methods has run.
 */
using Google.Apis.Http;
using Google.Apis.Util;
using Google.Apis.YouTube.v3;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using YouTube.Library;

namespace YouTube
{
	internal sealed class YouTubeManager : IYouTubeManager, IDisposable
	{
		private readonly OAuthCredentials _OAuthCredentials;
		private readonly string _productName;
		private YouTubeLib _youTubeLibrary;
		private IOutputListener _listener;
		private PluginCommon.Utils.DefaultBrowserAuthenticator _authenticator;

		public bool ScopeMissing { get; private set; }

		private static YouTubeManager _instance;

		public YouTubeManager(OAuthCredentials OAuthCredentials, string productName)
		{
			_OAuthCredentials = OAuthCredentials;
			_productName = productName;
			_instance = this;
		}

		/// <summary>
		/// The most recently constructed manager, which is the one the plugin's output made.
		/// </summary>
		public static YouTubeManager Instance()
		{
			return _instance;
		}

		public void Dispose()
		{
			_youTubeLibrary?.Dispose();
			_authenticator?.Dispose();
		}

		/// <summary>
		/// Disposes any earlier library before replacing it, and subscribes UploadProgress so each
		/// new instance reports through the current _listener.
		/// </summary>
		private void CreateYouTubeLibrary()
		{
			_youTubeLibrary?.Dispose();
			_youTubeLibrary = new YouTubeLib(_OAuthCredentials, _productName);
			_youTubeLibrary.UploadProgressHandler += UploadProgress;
		}

		public OutputResultInfo Upload(VideoMetadata videoMetadata, IOutputListener listener, CancellationToken cancelToken)
		{
			CreateYouTubeLibrary();
			// Must be set before UploadVideo runs, because UploadProgress reports through this
			// listener without a null check.
			_listener = listener;
			try
			{
				// The bool result is ignored here; only exceptions thrown by these calls change
				// the outcome.
				_youTubeLibrary.AuthenticateUser(YouTubeUserSettings.AccessToken, YouTubeUserSettings.RefreshToken);

				_youTubeLibrary.UploadVideo(
					videoMetadata,
					YouTubeUserSettings.Title,
					YouTubeUserSettings.Description,
					YouTubeUserSettings.Keywords,
					YouTubeUserSettings.Category,
					YouTubeUserSettings.PrivacySetting,
					cancelToken);
			}
			catch (TaskCanceledException) when (cancelToken.IsCancellationRequested)
			{
				// No return here, so the cancellation check after the try block reports the
				// Cancelled result. Any other TaskCanceledException, such as a request timeout, is
				// a failure caught below.
				CleanUpFailure();
			}
			catch (AuthenticationFailedException)
			{
				CleanUpFailure();
				return FailedResult(CommonManagedRes.PluginResources.YouTube_ERROR_AUTHENTICATION_FAILED);
			}
			catch (ArgumentNullException)
			{
				CleanUpFailure();
				return FailedResult(CommonManagedRes.PluginResources.YouTube_ERROR_UNINITIALIZED_ACCOUNT);
			}
			catch (UploadFailedException)
			{
				CleanUpFailure();
				return FailedResult(CommonManagedRes.PluginResources.YouTube_ERROR_UPLOAD_FAILED);
			}
			catch (AggregateException ae)
			{
				CleanUpFailure();

				//Sometimes the TaskCanceledException is wrapped inside the AggregateException
				//Therefore need to check for this specifically; only a cancelled upload falls through
				if (ae.InnerExceptions[0].GetType() != typeof(TaskCanceledException) || !cancelToken.IsCancellationRequested)
				{
					YouTubeLogger.Log(ae);
					return FailedResult(ae.InnerExceptions[0].Message);
				}
			}
			catch (Exception ex)
			{
				YouTubeLogger.Log(ex);
				CleanUpFailure();
				return FailedResult(ex.Message);
			}

			bool uploadSucceeded = true;
			string uploadUrl = string.Empty;
			// Reached after success or after a caught cancellation. A cancellation has already set
			// _youTubeLibrary to null, so this check must return Cancelled before GetUploadUrl is
			// called.
			if (!cancelToken.IsCancellationRequested)
			{
				try
				{
					uploadUrl = _youTubeLibrary.GetUploadUrl();
					// Reports 100 percent once the URL is known, then detaches the handler so no
					// later library callback reaches the listener.
					UploadProgress(100.0);
					_youTubeLibrary.UploadProgressHandler = null;
				}
				catch (GetUrlFailedException)
				{
					uploadSucceeded = false;
				}
			}
			else
			{
				return new OutputResultInfo { Result = OutputResult.Cancelled };
			}
			if (!uploadSucceeded)
			{
				return FailedResult(CommonManagedRes.PluginResources.YouTube_ERROR_UPLOAD_FAILED);
			}
			// A finished upload releases the library, so IsUnlinkedAccount, GetUserName and
			// GetCategories return empty results until it is created again.
			_youTubeLibrary.Dispose();
			_youTubeLibrary = null;
			OutputResultInfo outputResultInfo = default(OutputResultInfo);
			outputResultInfo.Result = OutputResult.Succeeded;
			outputResultInfo.Message = CommonManagedRes.PluginResources.YouTube_TOASTER_LINK;
			outputResultInfo.OutputLocations = new List<string> { uploadUrl };
			outputResultInfo.ClipboardData = uploadUrl;
			// Runs when the user asks to open the result; UseShellExecute lets the shell hand the
			// URL to the default browser, which Process.Start does not do with the .NET Core
			// default of false.
			outputResultInfo.OpenOutputDestinationAction = delegate
			{
				using Process process = new Process();
				process.StartInfo = new ProcessStartInfo(uploadUrl)
				{
					UseShellExecute = true
				};
				process.Start();
			};
			return outputResultInfo;
		}

		public bool SetCredentials()
		{
			CreateYouTubeLibrary();
			return _youTubeLibrary.AuthenticateUser(YouTubeUserSettings.AccessToken, YouTubeUserSettings.RefreshToken);
		}

		public async Task<bool> AuthenticateAndSetCredentialsAsync()
		{
			CreateYouTubeLibrary();
			string authCode = string.Empty;
			string scopes = string.Empty;
			// Cleared on every attempt and set only when sign-in returned a code whose granted
			// scopes lack the YouTube scope, so callers can read it after a false result.
			ScopeMissing = false;

			// Created once and reused by later sign-ins; only Dispose releases it.
			if (_authenticator == null)
			{
				_authenticator = new PluginCommon.Utils.DefaultBrowserAuthenticator("code",
						string.Format(CultureInfo.InvariantCulture, CommonManagedRes.PluginResources.SIGNIN_RESPONSE_HTML, _productName),
						string.Format(CultureInfo.InvariantCulture, CommonManagedRes.PluginResources.ERROR_RESPONSE_HTML, _productName));
			}

			// The same redirect URL builds the OAuth URL and is passed again to
			// ExchangeCodeForToken, so both requests carry one value.
			string redirectUrl = _authenticator.GetRedirectUrl();
			Uri authUri = new Uri(_youTubeLibrary.GetOAuthUrl(redirectUrl));
			// SignIn returns a thread that is joined on the thread pool, so the calling thread
			// stays free while the browser sign-in completes or CancelAuthentication ends it.
			await Task.Run(() => { _authenticator.SignIn(authUri).Join(); });
			if (_authenticator != null && _authenticator.SignInSuccess)
			{
				// AuthParams is parsed as a query string; for "code=abc&scope=x%20y" authCode
				// becomes "abc" and scopes becomes "x y".
				NameValueCollection responseOAuthParams = HttpUtility.ParseQueryString(_authenticator.AuthParams);
				authCode = responseOAuthParams["code"];
				scopes = responseOAuthParams["scope"];
			}

			try
			{
				// A missing code or scope, as after a cancelled or failed sign-in, skips to the
				// false return.
				if (!string.IsNullOrEmpty(authCode) && !string.IsNullOrEmpty(scopes))
				{
					if (!scopes.Contains(YouTubeService.Scope.Youtube))
					{
						ScopeMissing = true;
						return false;
					}

					// Tokens are stored and saved only after the exchange succeeds. If the exchange
					// fails or throws, the saved tokens stay unchanged and false is returned.
					if (!_youTubeLibrary.ExchangeCodeForToken(authCode, redirectUrl))
						return false;
					YouTubeUserSettings.AccessToken = _youTubeLibrary.AccessToken;
					YouTubeUserSettings.RefreshToken = _youTubeLibrary.RefreshToken;
					YouTubeUserSettings.SaveSettings();
					return true;
				}
			}
			catch
			{
				// eat it and fall through
			}

			return false;
		}

		public void CancelAuthentication()
		{
			_authenticator?.CancelSignIn();
		}

		public bool IsUnlinkedAccount()
		{
			// No library exists before sign-in or after a failure, a finished upload or
			// ClearCredentials, so this reports false without asking the service.
			if (_youTubeLibrary == null)
			{
				return false;
			}
			return _youTubeLibrary.IsUnlinkedAccount();
		}

		public void ClearCredentials()
		{
			// The token is revoked only when a library instance holds it; the stored tokens are
			// cleared in any case.
			_youTubeLibrary?.ClearAuthentication();
			YouTubeUserSettings.AccessToken = string.Empty;
			YouTubeUserSettings.RefreshToken = string.Empty;
			YouTubeUserSettings.SaveSettings();
			// Dropped without Dispose: the revocation started above is not awaited and runs on the
			// library's sign-in flow, which Dispose would close.
			_youTubeLibrary = null;
		}

		public string GetUserName()
		{
			if (_youTubeLibrary != null)
			{
				return _youTubeLibrary.GetUserName();
			}
			return string.Empty;
		}

		public List<KeyValuePair<string, string>> GetCategories()
		{
			if (_youTubeLibrary == null)
			{
				return new List<KeyValuePair<string, string>>();
			}
			return _youTubeLibrary.GetCategories();
		}

		private void CleanUpFailure()
		{
			_youTubeLibrary?.Dispose();
			_youTubeLibrary = null;
		}

		private void UploadProgress(double percentProgress)
		{
			// Clamps to 0 through 100 and then truncates: 104.7 becomes 100, -3 becomes 0, 57.9
			// becomes 57.
			percentProgress = Math.Max(Math.Min(percentProgress, 100.0), 0.0);
			_listener.ReportOutputProgress((int)percentProgress, 0);
		}

		private static OutputResultInfo FailedResult(string message)
		{
			return new OutputResultInfo
			{
				Result = OutputResult.Failed,
				Message = message
			};
		}
	}
}
