/*
 * Wraps Google's OAuth and YouTube Data API clients to sign a user in, upload a video with an
 * optional caption track, and list video categories. Sign-in runs either through GetOAuthUrl and
 * then ExchangeCodeForToken, or through AuthenticateUser with stored tokens; both end in
 * FinishAuthenticateUser, which refreshes the token and builds the two service clients that every
 * later call depends on. UploadVideo blocks on a chunked upload, and the response handler records
 * the new video id, uploads the caption and then signals the event that UploadVideo waits on.
 * GetUploadUrl reads that id afterwards, and progress is reported through UploadProgressHandler as
 * a percentage of the file length.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Http;
using Google.Apis.Oauth2.v2;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;
using TechSmith.ExtensibilityFramework.Plugins;
using Data = Google.Apis.Oauth2.v2.Data;
using Thread = System.Threading.Thread;

namespace YouTube.Library
{
    internal sealed class YouTubeLib : IDisposable
    {
        /// <summary>
        /// Placeholder that GetUploadUrl replaces with the uploaded video's id.
        /// </summary>
        private const string VideoId = "{ID}";
        private const string StandardVideoUrl = "https://www.youtube.com/watch?v=" + VideoId;
        private Google.Apis.YouTube.v3.YouTubeService _service;
        private Oauth2Service _oauth2Service;
        private Google.Apis.Auth.OAuth2.Responses.TokenResponse _token;
        private Google.Apis.Auth.OAuth2.UserCredential _userCredential;
        private readonly OAuthCredentials _OAuthCredentials;
        private readonly string _captionProductName;
        private readonly GoogleAuthorizationCodeFlow _authCodeFlow;

        /// <summary>
        /// Set by VideoUploadResponseReceived and waited on by UploadVideo; being auto-reset, each
        /// Set releases one wait and then closes again.
        /// </summary>
        private readonly AutoResetEvent _uploadCompleteEvent = new AutoResetEvent(false);
        /// <summary>
        /// Stays empty until a response arrives, and GetUploadUrl throws while it is empty.
        /// </summary>
        private string _strUploadId = string.Empty;
        /// <summary>
        /// File length captured by UploadVideo and used as the divisor in UploadProgressChanged.
        /// </summary>
        private long _bytesTotal;
        /// <summary>
        /// Kept in a field because the response handler receives only the Video and needs this path
        /// to find the caption file.
        /// </summary>
        private string _captionFilePath;
        public UploadProgressEvent UploadProgressHandler { get; set; }

        /// <summary>
        /// YOUTUBE_API_URL, when set, is the base address under which every Google endpoint used
        /// here is found; unset, Google's own endpoints are used.
        /// </summary>
        private static string ApiUrl => Environment.GetEnvironmentVariable("YOUTUBE_API_URL");

        public YouTubeLib(OAuthCredentials OAuthCredentials, string captionProductName)
        {
            _OAuthCredentials = OAuthCredentials ?? throw new ArgumentNullException(nameof(OAuthCredentials));
            _captionProductName = captionProductName ?? throw new ArgumentNullException(nameof(captionProductName));

            // When YOUTUBE_API_URL is set, the nested initializer points the authorization, token
            // and revoke endpoints under that address.
            var initializer = ApiUrl == null ? new GoogleAuthorizationCodeFlow.Initializer() :
                new ApiUrlInitializer(ApiUrl);
            initializer.ClientSecrets = new Google.Apis.Auth.OAuth2.ClientSecrets { ClientId = _OAuthCredentials.OAuthClientID, ClientSecret = _OAuthCredentials.OAuthClientSecret };
            initializer.Scopes = _OAuthCredentials.Scopes;
            // Requests that get a 503 response are retried with exponential back-off.
            initializer.DefaultExponentialBackOffPolicy = ExponentialBackOffPolicy.UnsuccessfulResponse503;

            _authCodeFlow = new GoogleAuthorizationCodeFlow(initializer);
        }

        public void Dispose()
        {
            _uploadCompleteEvent.Dispose();
            // The services are null until a sign-in succeeds, hence the null checks.
            _service?.Dispose();
            _oauth2Service?.Dispose();
            _authCodeFlow.Dispose();
        }

        public bool IsAuthenticated
        {
            // Both tokens are needed, so a token response without a refresh token counts as not
            // signed in.
            get { return !string.IsNullOrEmpty(AccessToken) && !string.IsNullOrEmpty(RefreshToken); }
        }

        public string AccessToken { get { return _token?.AccessToken; } }

        public string RefreshToken { get { return _token?.RefreshToken; } }

        public string GetUserName()
        {
            // Blocks on the async call and needs a successful sign-in first, because
            // _oauth2Service is null until FinishAuthenticateUser builds it.
            var task = _oauth2Service.Userinfo.Get().ExecuteAsync();
            task.Wait();
            return task.Result?.Email;
        }

        /// <summary>
        /// Returns true if account is linked and false if not linked.
        /// Linked means that the user has a youtube channel and can upload videos.
        /// May only be a problem with Brand accounts.
        /// YouTube API exception:
        ///     403 The authenticated user doesn't have permissions to upload and link the video to the YouTube channel.  
        ///     The upload status object will have a failureReason of uploadNotAllowedOnAccount.
        /// </summary>
        public bool IsUnlinkedAccount()
        {
            var channelsListRequest = _service.Channels.List("status");
            channelsListRequest.Mine = true;
            var channels = channelsListRequest.ExecuteAsync().Result.Items;
            // An account with no channels is reported as unlinked.
            if(channels == null)
                return true;

            // Unlinked unless at least one channel reports IsLinked true; a null IsLinked counts
            // as false.
            return !channels.Any(x => x.Status.IsLinked.GetValueOrDefault());
        }

        public string GetOAuthUrl(string callbackUrl)
        {
            // The same callback URL must later be passed to ExchangeCodeForToken, since OAuth
            // requires the redirect URI to match.
            return _authCodeFlow.CreateAuthorizationCodeRequest(callbackUrl).Build().ToString();
        }

        public bool ExchangeCodeForToken(string strAccessCode, string callbackUrl)
        {
            YouTubeLogger.Log($"ExchangeCodeForToken({callbackUrl})");
            try
            {
                // Blocking on Result wraps request failures in an AggregateException, which is
                // caught below.
                _token = _authCodeFlow.ExchangeCodeForTokenAsync(string.Empty, strAccessCode, callbackUrl, CancellationToken.None).Result;
            }
            catch (Google.Apis.Auth.OAuth2.Responses.TokenResponseException e)
            {
                //Won't get called but kept in order to avoid plugin holding on to old sign in credientals.
                YouTubeLogger.Log(e);
                return false;
            }
            catch (AggregateException exc)
            {
                YouTubeLogger.Log(exc);
                return false;
            }

            return FinishAuthenticateUser();
        }

        public bool AuthenticateUser(string accessToken, string refreshToken)
        {
            // Either token missing fails at once, without any network call.
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken))
                return false;

            _token = new Google.Apis.Auth.OAuth2.Responses.TokenResponse() { AccessToken = accessToken, RefreshToken = refreshToken };
            return FinishAuthenticateUser();
        }

        /// <summary>
        /// Creates service and services.
        /// </summary>
        private bool FinishAuthenticateUser()
        {
            if (IsAuthenticated)
            {
                // The fixed user id "me" ties this credential to the token held in _token.
                _userCredential = new Google.Apis.Auth.OAuth2.UserCredential(_authCodeFlow, "me", _token);

                bool bSuccess = false;

                try
                {
                    // Refreshing checks the tokens against the token endpoint and gets a fresh
                    // access token; on failure the method returns false and any existing services
                    // stay in place.
                    bSuccess = _userCredential.RefreshTokenAsync(CancellationToken.None).Result;
                }
                catch (AggregateException exc)
                {
                    YouTubeLogger.Log(exc);
                }

                if (!bSuccess)
                    return false;

                YouTubeLogger.Log("LoadAccessToken: Creating initializer");
                // BaseUri is null when the variable is unset, which leaves the library's default
                // endpoint.
                var initializer = new BaseClientService.Initializer { HttpClientInitializer = _userCredential, BaseUri = ApiUrl };
                // The old clients are disposed before being replaced, so signing in again does not
                // leave them open.
                _service?.Dispose();
                _oauth2Service?.Dispose();
                _service = new YouTubeService(initializer);
                _oauth2Service = new Oauth2Service(initializer);

                return true;
            }

            return false;
        }

        public void ClearAuthentication()
        {

            if (_token != null)
            {
                if (_userCredential == null)
                    _userCredential = new Google.Apis.Auth.OAuth2.UserCredential(_authCodeFlow, "me", _token);

                // The revoke task is started but not awaited, so sign-out does not wait for the
                // server.
                _userCredential.RevokeTokenAsync(CancellationToken.None);

                _token = null;
            }

            // From here on IsAuthenticated is false and UploadVideo throws
            // AuthenticationFailedException.
            _userCredential = null;

            _service?.Dispose();
            _service = null;
            _oauth2Service?.Dispose();
            _oauth2Service = null;
        }

        public void UploadVideo(VideoMetadata videoMetadata, string title, string description, string keywords, string category, Privacy privacyLevel, CancellationToken cancelToken)
        {
            // Requires a completed sign-in; the service exists only after FinishAuthenticateUser
            // succeeds.
            if (!IsAuthenticated || _service == null)
                throw new AuthenticationFailedException();

            _captionFilePath = videoMetadata.CaptionFilePath;

            string descriptionAddendum  = description + videoMetadata.OtherInfo;
            // OtherInfo is appended only if the combined text fits; with a 100-character limit, a
            // 90-character description plus 20 characters of OtherInfo gives 110, so only the
            // description is sent.
            bool useMetadata = descriptionAddendum.Length <= YouTubeConstants.MaxDescriptionChars;

            // Tags come from splitting on commas without trimming, so "a, b" gives "a" and " b",
            // and an empty string gives one empty tag.
            var video = new Video
            {
                Snippet = new VideoSnippet
                {
                    Title = title,
                    Description = useMetadata ? descriptionAddendum : description,
                    Tags = keywords.Split(','),
                    CategoryId = category
                },
                Status = new VideoStatus()
            };

            // Any other Privacy value leaves PrivacyStatus unset.
            switch (privacyLevel)
            {
                case Privacy.Public:
                    video.Status.PrivacyStatus = "public";
                    break;
                case Privacy.Private:
                    video.Status.PrivacyStatus = "private";
                    break;
                case Privacy.Unlisted:
                    video.Status.PrivacyStatus = "unlisted";
                    break;
            }

            // Open a local file as a stream to use as the content for the upload.
            using (var fileStream = new FileStream(videoMetadata.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                _bytesTotal = fileStream.Length;

                // Upload the video.
                var videoInsertRequest = _service.Videos.Insert(video, "snippet,status", fileStream, "video/*");
                // Each chunk is 10,485,760 bytes.
                videoInsertRequest.ChunkSize = 10 * 1024 * 1024;
                videoInsertRequest.ProgressChanged += UploadProgressChanged;
                videoInsertRequest.ResponseReceived += VideoUploadResponseReceived;
                // Blocks until the upload finishes or cancelToken cancels it; a failure is
                // reported in the returned status rather than thrown here.
                var uploadStatus = videoInsertRequest.UploadAsync(cancelToken).Result;
                if (uploadStatus?.Exception != null)
                {
                    YouTubeLogger.Log(uploadStatus.Exception);
                    throw uploadStatus.Exception;
                }

                // Polls once a second so that cancellation is noticed, and ends as soon as the
                // response handler has set the event.
                bool bSignaled = false;
                while (!cancelToken.IsCancellationRequested && !bSignaled)
                    bSignaled = _uploadCompleteEvent.WaitOne(1000);
            }
        }

        public string GetUploadUrl()
        {
            if (string.IsNullOrEmpty(_strUploadId))
                throw new GetUrlFailedException();

            return StandardVideoUrl.Replace(VideoId, _strUploadId);
        }

        public List<KeyValuePair<string, string>> GetCategories()
        {
            // Before sign-in an empty list is returned instead of throwing.
            if (_service == null)
                return new List<KeyValuePair<string, string>>();

            var listRequest = _service.VideoCategories.List("snippet");
            listRequest.RegionCode = "US";
            // CreateSpecificCulture turns a neutral UI culture such as "fr" into a specific one
            // such as "fr-FR" for the localized titles.
            listRequest.Hl = CultureInfo.CreateSpecificCulture(Thread.CurrentThread.CurrentUICulture.Name).Name;
            var catResponse = listRequest.Execute();

            var categoryList = new List<KeyValuePair<string, string>>();
            foreach (var cat in catResponse.Items)
            {
                // Only assignable categories are offered, as (title, id) pairs; the id is what
                // UploadVideo sends as CategoryId.
                if (cat.Snippet.Assignable.GetValueOrDefault())
                    categoryList.Add(new KeyValuePair<string, string>(cat.Snippet.Title, cat.Id));
            }

            return categoryList;
        }

        /// <summary>
        /// Steps run in this order so the id is stored and the caption is uploaded before the event
        /// releases UploadVideo.
        /// </summary>
        private void VideoUploadResponseReceived(Video video)
        {
            _strUploadId = video.Id;

            UploadCaption(video.Id);

            _uploadCompleteEvent.Set();
        }

        private void UploadCaption(string id)
        {
            // A null or missing caption path skips the caption, because File.Exists returns false
            // for both.
            if (!File.Exists(_captionFilePath))
                return;

            // The caption language is the two-letter code of the current UI culture, and its name
            // is the product name given to the constructor.
            var caption = new Caption()
            {
                Snippet = new CaptionSnippet()
                {
                    Name = _captionProductName,
                    Language = CultureInfo.CreateSpecificCulture(Thread.CurrentThread.CurrentUICulture.Name).TwoLetterISOLanguageName,
                    VideoId = id,
                    IsDraft = false,
                }
            };

            using (Stream fileStream = new FileStream(_captionFilePath, FileMode.Open))
            {
                var captionInsertRequest = _service.Captions.Insert(caption, "snippet", fileStream, "*/*");
                captionInsertRequest.Sync = false;
                // Runs synchronously on the thread that delivered the upload response.
                var uploadStatus = captionInsertRequest.Upload();
                if (uploadStatus?.Exception != null)
                {
                    YouTubeLogger.Log(uploadStatus.Exception);
                    throw uploadStatus.Exception;
                }
            }
        }

        void UploadProgressChanged(IUploadProgress progress)
        {
            // Skipped for an empty file, which avoids dividing by zero.
            if (_bytesTotal > 0 && UploadProgressHandler != null )
            {
                // For example, 5,242,880 bytes sent of 20,971,520 gives 25.0.
                var progressPercent = progress.BytesSent * 100.0 / _bytesTotal;
                UploadProgressHandler(progressPercent);
            }
        }

        public delegate void UploadProgressEvent(double progressPercent);

        /// <summary>
        /// The flow's initializer with the authorization, token and revoke endpoints under the
        /// given base address.
        /// </summary>
        private sealed class ApiUrlInitializer : GoogleAuthorizationCodeFlow.Initializer
        {
            public ApiUrlInitializer(string url) : base(url + "o/oauth2/v2/auth", url + "token", url + "revoke")
            {
            }
        }
    }
}
