/*
 * Uploads a video to YouTube and runs the browser-based OAuth sign-in through one process-wide
 * manager that wraps a YouTubeLib instance. Each Upload, SetCredentials or sign-in builds a fresh
 * library, and Upload's exception paths, a finished successful upload and ClearCredentials drop it
 * again; until the next rebuild, GetUserName, GetCategories and IsUnlinkedAccount return empty
 * results or false. Upload reads tokens and metadata from YouTubeUserSettings, relays progress to
 * the current listener, and turns each outcome into a Success, Failure or Canceled result. Sign-in
 * runs on a BackgroundWorker and serves the redirect on a loopback port. The SignInCompleted
 * callback stores the exchanged tokens back in YouTubeUserSettings.
 */
using TechSmith.ExtensibilityFramework.Plugins.Output;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Threading;
using YouTube.Library;
using YouTubeOutput;
using System.Collections.Generic;
using WebUtil;
using WebUtil.Interfaces;

namespace YouTubeOutput
{
    public class YouTubeManager : IAuthorizationCallback
    {
        public Dispatcher UiDispatcher;
        private const string OAuthClientId = "YOUR_OAUTH_CLIENT_ID";
        private const string OAuthClientSecret = "YOUR_OAUTH_CLIENT_SECRET";

        private YouTubeLib _youTubeLibrary;
        /// <summary>
        /// Replaced on each Upload; UploadProgress reports to whichever listener was stored last.
        /// </summary>
        private IOutputListener _listener;
        private static YouTubeManager _theInstance;
        /// <summary>
        /// Loopback redirect address built for the current sign-in. SignInCompleted reuses it when
        /// exchanging the code, so both steps send the same redirect URI.
        /// </summary>
        private string _callbackUrl;

        public static YouTubeManager Instance()
        {
            // Created on the first call and returned unchanged on every later one.
            return _theInstance ?? (_theInstance = new YouTubeManager());
        }

        private void CreateYTLibrary()
        {
            // Each new library subscribes UploadProgress, so its progress events reach the
            // listener stored by Upload.
            _youTubeLibrary = new YouTubeLib(OAuthClientId, OAuthClientSecret);
            _youTubeLibrary.UploadProgressHandler += UploadProgress;
        }

        public OutputResultInfo Upload(string filePath, IOutputListener listener, CancellationToken cancelToken)
        {
            // A new library per upload means no progress subscription or authentication state
            // carries over from an earlier call.
            CreateYTLibrary();
            _listener = listener;

            try
            {
                // Authentication uses the stored tokens; if it throws, the upload is skipped and
                // the exception maps to the matching failure message below.
                _youTubeLibrary.AuthenticateUser(YouTubeUserSettings.AccessToken,
                    YouTubeUserSettings.RefreshToken);
                _youTubeLibrary.UploadVideo(filePath, YouTubeUserSettings.Title, YouTubeUserSettings.Description, 
                    YouTubeUserSettings.Keywords, YouTubeUserSettings.Category, 
                    YouTubeUserSettings.PrivacySetting, cancelToken);
            }
            catch (TaskCanceledException) when (cancelToken.IsCancellationRequested)
            {
                // There is no return here. Execution falls through to the token check below, which
                // reports Canceled. Any other TaskCanceledException, such as a request timeout, is
                // a failure caught below.
                CleanUpFailure();
            }
            catch (AuthenticationFailedException)
            {
                CleanUpFailure();
                return FailedResult(YouTube.Properties.Resources.ERROR_AUTHENTICATION_FAILED);
            }
            catch (ArgumentNullException)
            {
                CleanUpFailure();
                return FailedResult(YouTube.Properties.Resources.ERROR_UNINITIALIZED_ACCOUNT);
            }
            catch (UploadFailedException)
            {
                CleanUpFailure();
                return FailedResult(YouTube.Properties.Resources.ERROR_UPLOAD_FAILED);
            }
            catch (AggregateException ae)
            {
                // The catch falls through only when the first inner exception is a
                // TaskCanceledException and cancellation was requested. The token check below then
                // returns Canceled, so the cleared library is not used.
                CleanUpFailure();
                // when user hits cancel, we get a task canceled error, don't bother displaying
                if (ae.InnerExceptions[0].GetType() != typeof(TaskCanceledException) || !cancelToken.IsCancellationRequested)
                    return FailedResult(ae.InnerExceptions[0].Message);
            }
            catch (Exception e)
            {
                CleanUpFailure();
                return FailedResult(e.Message);
            }
                        
            // Turns false when the link or the embed code can't be fetched after the video has
            // been uploaded.
            bool success = true;
            var uploadUrl = string.Empty;
            var embedCode = string.Empty;
            if (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    var hdTag = YouTubeUserSettings.ClipboardHDTag;
                    var autoplayTag = YouTubeUserSettings.ClipboardAutoplayTag;
                    var loopTag = YouTubeUserSettings.ClipboardLoopTag;
                    var fullWindow = YouTubeUserSettings.ClipboardFullWindow;
                    uploadUrl = _youTubeLibrary.GetUploadUrl(hdTag, autoplayTag, loopTag, fullWindow);
                    embedCode = _youTubeLibrary.GetEmbedCode(hdTag, autoplayTag, loopTag);

                    // Progress is forced to 100 only after both strings are fetched. The handler
                    // is then detached, so later library events no longer report.
                    UploadProgress(100);
                    _youTubeLibrary.UploadProgressHandler = null;
                }
                catch (GetUrlFailedException)
                {
                    success = false;
                }
                catch (GetEmbedCodeFailedException)
                {
                    success = false;
                }
            }
            else
            {
                // A cancel requested at any point before this check reports Canceled, even if
                // UploadVideo itself returned normally.
                return new OutputResultInfo { Result = OutputResult.Canceled };
            }

            if (!success)
            {
                return FailedResult(YouTube.Properties.Resources.ERROR_UPLOAD_FAILED);
            }

            _youTubeLibrary = null;

            string clipboardData;
            switch (YouTubeUserSettings.ClipboardContentsSetting)
            {
                case YouTubeUserSettings.ClipboardContents.Url:
                    clipboardData = uploadUrl;
                    break;
                case YouTubeUserSettings.ClipboardContents.Embed:
                    clipboardData = embedCode;
                    break;
                default:
                    clipboardData = string.Empty;
                    break;
            }
            // The open action captures uploadUrl and passes it to Process.Start only when invoked.
            return new OutputResultInfo
            {
                Result = OutputResult.Success,
                Message = YouTube.Properties.Resources.TOASTER_LINK,
                OutputLocation = uploadUrl,
                ClipboardData = clipboardData,
                OpenOutputDestinationAction = () => Process.Start(uploadUrl)
            };
        }

        /// <summary>
        /// Builds a fresh library and returns what AuthenticateUser reports for the stored tokens;
        /// unlike Upload, nothing here catches its exceptions.
        /// </summary>
        public bool SetCredentials()
        {
            CreateYTLibrary();
            return _youTubeLibrary.AuthenticateUser(YouTubeUserSettings.AccessToken, 
                YouTubeUserSettings.RefreshToken);
        }

        /// <summary>
        /// Returns at once. completion runs after the worker ends and receives IsAuthenticated of
        /// the library created here; with a null completion the sign-in still runs and only the
        /// report is skipped.
        /// </summary>
        public void AuthenticateAndSetCredentialsAsync(Action<bool> completion)
        {
            CreateYTLibrary();

            var ipEndPoint = new IPEndPoint(IPAddress.Loopback, Helpers.FindRandomPort(IPAddress.Loopback));
            _callbackUrl = $"http://{ipEndPoint.Address}:{ipEndPoint.Port}/";

            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                var authUri = new Uri(_youTubeLibrary.GetOAuthUrl(_callbackUrl));

                // Passing this makes the manager the IAuthorizationCallback, so a received code
                // reaches SignInCompleted.
                var controller = new Authorization(this, ipEndPoint)
                {
                    GetResponseHtml = type =>
                    {
                        // Each known type returns a raw HTTP 200 response (status line, HTML
                        // content type, blank line) followed by the matching localized page. Any
                        // other type returns null.
                        switch (type)
                        {
                            case Authorization.ResponseType.Authorized:
                                return "HTTP/1.1 200 Okay\r\nContent-Type: text/html; charset=UTF-8 \r\n\r\n" + 
                                    string.Format(CultureInfo.CurrentCulture, YouTube.Properties.Resources.SIGNIN_RESPONSE_HTML);
                            case Authorization.ResponseType.Error:
                                return "HTTP/1.1 200 Okay\r\nContent-Type: text/html; charset=UTF-8 \r\n\r\n" + 
                                    string.Format(CultureInfo.CurrentCulture, YouTube.Properties.Resources.ERROR_RESPONSE_HTML);
                            case Authorization.ResponseType.NoPermission:
                                return "HTTP/1.1 200 Okay\r\nContent-Type: text/html; charset=UTF-8 \r\n\r\n" + 
                                    string.Format(CultureInfo.CurrentCulture, YouTube.Properties.Resources.NOPERMISSION_RESPONSE_HTML);
                        }
                        return null;
                    }
                };

                // Join blocks the background thread until the object returned by SignInAsync
                // finishes, keeping the worker busy for the whole sign-in.
                controller.SignInAsync(authUri).Join();
            };

            worker.RunWorkerCompleted += (sender, e) =>
            {
                // BackgroundWorker raises this event even when DoWork threw; the result comes from
                // the library, not from e.
                completion?.Invoke(_youTubeLibrary.IsAuthenticated);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns false without a library. When the library reports an unlinked account, a modal
        /// UnlinkedAccountForm is shown before true is returned.
        /// </summary>
        public bool IsUnlinkedAccount()
        {
            if (_youTubeLibrary == null)
                return false;

            bool unlinked = _youTubeLibrary.IsUnlinkedAccount();
            if (unlinked)
            {
                using (var form = new UnlinkedAccountForm())
                {
                    form.ShowDialog();
                }
            }
            return unlinked;
        }
        
        public void ClearCredentials()
        {
            // The token is revoked only when a library holds it; the stored tokens are cleared in
            // any case.
            _youTubeLibrary?.ClearAuthentication();

            YouTubeUserSettings.AccessToken = string.Empty;
            YouTubeUserSettings.RefreshToken = string.Empty;
            YouTubeUserSettings.SaveSettings();

            _youTubeLibrary = null;
        }

        /// <summary>
        /// Without a library this returns an empty name instead of calling the service.
        /// </summary>
        public string GetUserName()
        {
            if (_youTubeLibrary == null)
                return string.Empty;

            return _youTubeLibrary.GetUserName();
        }
                

        /// <summary>
        /// Without a library this returns a new empty list instead of calling the service.
        /// </summary>
        public List<KeyValuePair<string, string>> GetCategories()
        {
            if (_youTubeLibrary == null)
                return new List<KeyValuePair<string, string>>();
            
            return _youTubeLibrary.GetCategories();
        }

        private void CleanUpFailure()
        {            
            _youTubeLibrary = null;      
        }

        /// <summary>
        /// Clamps to 0–100, then the cast truncates: 104.7 reports 100, -3 reports 0, and 57.9
        /// reports 57. The second argument is always 0 here.
        /// </summary>
        private void UploadProgress(double percentProgress)
        {
            percentProgress = Math.Max(Math.Min(percentProgress, 100), 0);
            _listener.ReportOutputProgress((int) percentProgress, 0);
        }

        /// <summary>
        /// Failure result with only a message; no location or clipboard data is set.
        /// </summary>
        private OutputResultInfo FailedResult(string message) => new OutputResultInfo
        {
            Result = OutputResult.Failure,
            Message = message
        };

        /// <summary>
        /// A null or empty code is ignored, and any exception from the exchange or the save is
        /// swallowed. A failed sign-in therefore shows only through the IsAuthenticated value
        /// handed to the completion.
        /// </summary>
        public void SignInCompleted(string authCode)
        {
            try
            {
                if (!string.IsNullOrEmpty(authCode))
                {
                    // Sends the same _callbackUrl that built the sign-in URL, because OAuth
                    // requires the token request's redirect URI to match it.
                    _youTubeLibrary.ExchangeCodeForToken(authCode, _callbackUrl);
                    YouTubeUserSettings.AccessToken = _youTubeLibrary.AccessToken;
                    YouTubeUserSettings.RefreshToken = _youTubeLibrary.RefreshToken;
                    YouTubeUserSettings.SaveSettings();
                }
            }
            catch
            {
                // Ignored
            }
        }

        /// <summary>
        /// SignInFailed, SignInCanceled and SignInTimedOut change no state; the outcome shows only
        /// through IsAuthenticated.
        /// </summary>
        public void SignInFailed(Exception ex)
        {
        }

        public void SignInCanceled()
        {
        }

        public void SignInTimedOut()
        {
        }
    }
}
