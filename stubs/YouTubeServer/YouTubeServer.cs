// Stand-in for Google's sign-in endpoints (plain: one account, whose consent is given at once) and
// YouTube's Data API v3 (working: the account's channel, the video categories, and resumable uploads
// of videos and captions, checked as YouTube checks them), on 127.0.0.1, as the Google.Apis clients
// call them under YOUTUBE_API_URL. The categories come from categories.json beside it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace YouTubeServer
{
    /// <summary>
    /// Serves Google's sign-in, token and revoke endpoints and the YouTube endpoints on a loopback
    /// port, one request at a time under _lock. ServeAsync hands each request to Handle, which lets
    /// the three OAuth paths through without a token and requires a live bearer token on every
    /// other path. Consent issues a code, Token exchanges that code or a refresh token for an
    /// access token, and Revoke drops a grant. StartUpload and then ContinueUpload collect a
    /// resumable upload into Videos.
    /// </summary>
    public sealed class YouTubeServer : IDisposable
    {
        private const string YouTubeScope = "https://www.googleapis.com/auth/youtube";
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly JsonArray _categories;
        private readonly Dictionary<string, (string RedirectUri, string Scope)> _codes = new();
        private readonly HashSet<string> _refreshTokens = new();
        private readonly Dictionary<string, string> _refreshTokenOfAccessToken = new();
        private readonly Dictionary<string, UploadSession> _uploads = new();

        public YouTubeServer(int port = 0)
        {
            _categories = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "categories.json"))).AsArray();
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public string Url { get; }

        /// <summary>
        /// The one account's email.
        /// </summary>
        public string Email { get; set; } = "viewer@example.com";

        /// <summary>
        /// Whether the account's channel is linked, so that it can upload.
        /// </summary>
        public bool ChannelLinked { get; set; } = true;

        /// <summary>
        /// Whether the account's consent grants the YouTube scope when it is asked for.
        /// </summary>
        public bool GrantsYouTubeScope { get; set; } = true;

        /// <summary>
        /// The uploaded videos by id.
        /// </summary>
        public ConcurrentDictionary<string, StoredVideo> Videos { get; } = new();

        /// <summary>
        /// An access token stays live until its grant is revoked, even though Token reports
        /// expires_in as 3599 seconds; Google's access tokens stop working once that time runs out.
        /// </summary>
        public bool IsLive(string accessToken)
        {
            lock (_lock)
                return accessToken != null && _refreshTokenOfAccessToken.ContainsKey(accessToken);
        }

        public void Dispose() => _listener.Close();

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var body = new MemoryStream();
                (request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(request.InputStream, CompressionMode.Decompress) : request.InputStream).CopyTo(body);
                var path = request.Url.AbsolutePath.TrimStart('/');
                var query = HttpUtility.ParseQueryString(request.Url.Query);
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body.ToArray()));
                lock (_lock)
                {
                    if (path == "o/oauth2/v2/auth")
                        Consent(query, response);
                    else if (path == "token")
                        Token(form, response);
                    else if (path == "revoke")
                        Revoke(query["token"] ?? form["token"], response);
                    else if (!IsLive(request.Headers["Authorization"]?.Replace("Bearer ", "")))
                        SendError(response, 401, "Invalid Credentials");
                    else
                        Api(request, path, query, body.ToArray(), response);
                }
            }
            catch (Exception ex)
            {
                SendError(response, 500, ex.Message);
            }
        }

        /// <summary>
        /// The account consents at once: back to redirect_uri with a new code and the scopes granted.
        /// </summary>
        private void Consent(System.Collections.Specialized.NameValueCollection query, HttpListenerResponse response)
        {
            var code = NewId(20);
            var granted = string.Join(" ", (query["scope"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Where(scope => GrantsYouTubeScope || scope != YouTubeScope));
            _codes[code] = (query["redirect_uri"], granted);
            var location = query["redirect_uri"] + "?code=" + code + "&scope=" + Uri.EscapeDataString(granted);
            if (query["state"] != null)
                location += "&state=" + Uri.EscapeDataString(query["state"]);
            response.Redirect(location);
            response.Close();
        }

        private void Token(System.Collections.Specialized.NameValueCollection form, HttpListenerResponse response)
        {
            var token = new JsonObject { ["token_type"] = "Bearer", ["expires_in"] = 3599 };
            string refreshToken;
            // The client id and secret in the form are not checked here, whereas Google's token
            // endpoint rejects a request without a valid client.
            if (form["grant_type"] == "authorization_code" && form["code"] != null && _codes.Remove(form["code"], out var issued) && issued.RedirectUri == form["redirect_uri"])
            {
                refreshToken = NewId(30);
                _refreshTokens.Add(refreshToken);
                token["refresh_token"] = refreshToken;
                token["scope"] = issued.Scope;
            }
            else if (form["grant_type"] == "refresh_token" && form["refresh_token"] != null && _refreshTokens.Contains(form["refresh_token"]))
            {
                refreshToken = form["refresh_token"];
            }
            else
            {
                Send(response, 400, new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "Bad Request" });
                return;
            }
            var accessToken = NewId(30);
            _refreshTokenOfAccessToken[accessToken] = refreshToken;
            token["access_token"] = accessToken;
            Send(response, 200, token);
        }

        /// <summary>
        /// Forgets the grant that the token belongs to, with all its access tokens.
        /// </summary>
        private void Revoke(string token, HttpListenerResponse response)
        {
            var refreshToken = token != null && _refreshTokenOfAccessToken.TryGetValue(token, out var owner) ? owner : token;
            if (refreshToken == null || !_refreshTokens.Remove(refreshToken))
            {
                Send(response, 400, new JsonObject { ["error"] = "invalid_token" });
                return;
            }
            foreach (var accessToken in _refreshTokenOfAccessToken.Where(pair => pair.Value == refreshToken).Select(pair => pair.Key).ToList())
                _refreshTokenOfAccessToken.Remove(accessToken);
            Send(response, 200, new JsonObject());
        }

        private void Api(HttpListenerRequest request, string path, System.Collections.Specialized.NameValueCollection query, byte[] body, HttpListenerResponse response)
        {
            switch (path)
            {
                case "oauth2/v2/userinfo":
                    Send(response, 200, new JsonObject { ["id"] = "1", ["email"] = Email, ["verified_email"] = true });
                    break;
                case "youtube/v3/channels":
                    // string.GetHashCode is randomized per process in .NET, so this channel id
                    // changes each time the server starts, unlike a YouTube channel id, which
                    // stays fixed.
                    Send(response, 200, List(new JsonObject { ["id"] = "UC" + Email.GetHashCode().ToString("x8"), ["status"] = new JsonObject { ["isLinked"] = ChannelLinked } }));
                    break;
                case "youtube/v3/videoCategories":
                    Send(response, 200, List(_categories.Select(category => new JsonObject
                    {
                        ["id"] = category["id"].DeepClone(),
                        ["snippet"] = new JsonObject { ["title"] = category["title"].DeepClone(), ["assignable"] = category["assignable"].DeepClone() }
                    }).ToArray()));
                    break;
                case "youtube/v3/videos":
                    // Only a single id is looked up: a comma-separated list, which YouTube's
                    // videos.list accepts, matches nothing here.
                    Send(response, 200, List(Videos.TryGetValue(query["id"] ?? "", out var video) ? new[] { video.Resource.DeepClone() } : new JsonNode[0]));
                    break;
                case "upload/youtube/v3/videos":
                case "upload/youtube/v3/captions":
                    if (query["upload_id"] == null)
                        StartUpload(path, JsonNode.Parse(body).AsObject(), response);
                    else
                        ContinueUpload(request, query["upload_id"], body, response);
                    break;
                default:
                    SendError(response, 404, "Not Found");
                    break;
            }
        }

        /// <summary>
        /// Opens an upload session for the resource sent, after checking it as YouTube does.
        /// </summary>
        private void StartUpload(string path, JsonObject resource, HttpListenerResponse response)
        {
            var snippet = resource["snippet"];
            string reason = null;
            if (path.EndsWith("videos"))
            {
                var title = (string)snippet?["title"] ?? "";
                var categoryId = (string)snippet?["categoryId"];
                if (title.Length < 1 || title.Length > 100)
                    reason = "The request metadata specifies an invalid video title.";
                else if (!_categories.Any(category => (string)category["id"] == categoryId && (bool)category["assignable"]))
                    reason = "The request metadata specifies an invalid or non-assignable video category.";
            }
            else if (!Videos.ContainsKey((string)snippet?["videoId"] ?? ""))
            {
                reason = "The video that the caption track names was not found.";
            }
            if (reason != null)
            {
                SendError(response, 400, reason);
                return;
            }
            var uploadId = NewId(16);
            _uploads[uploadId] = new UploadSession { IsCaption = !path.EndsWith("videos"), Resource = resource };
            response.AddHeader("Location", Url + path + "?uploadType=resumable&upload_id=" + uploadId);
            Send(response, 200, new JsonObject());
        }

        /// <summary>
        /// Takes one chunk, at the Content-Range it names; 308 until the last byte has come.
        /// </summary>
        private void ContinueUpload(HttpListenerRequest request, string uploadId, byte[] chunk, HttpListenerResponse response)
        {
            if (!_uploads.TryGetValue(uploadId, out var upload))
            {
                SendError(response, 404, "Upload session not found.");
                return;
            }
            // "bytes first-last/total", or "bytes */total" with no bytes.
            var range = (request.Headers["Content-Range"] ?? "bytes */*").Substring("bytes ".Length).Split('/');
            if (range[0] != "*" && long.Parse(range[0].Split('-')[0]) == upload.Bytes.Length)
                upload.Bytes.Write(chunk, 0, chunk.Length);
            if (range[1] == "*" || upload.Bytes.Length < long.Parse(range[1]))
            {
                if (upload.Bytes.Length > 0)
                    response.AddHeader("Range", "bytes=0-" + (upload.Bytes.Length - 1));
                response.StatusCode = 308;
                response.Close();
                return;
            }
            _uploads.Remove(uploadId);
            var resource = upload.Resource;
            resource["id"] = NewId(upload.IsCaption ? 20 : 11);
            if (upload.IsCaption)
                Videos[(string)resource["snippet"]["videoId"]].Captions.Add((resource, upload.Bytes.ToArray()));
            else
                Videos[(string)resource["id"]] = new StoredVideo { Resource = resource, Bytes = upload.Bytes.ToArray() };
            Send(response, 200, resource);
        }

        private static JsonObject List(params JsonNode[] items) => new JsonObject { ["items"] = new JsonArray(items) };

        private static string NewId(int length)
        {
            const string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
            return new string(Enumerable.Range(0, length).Select(_ => characters[Random.Shared.Next(characters.Length)]).ToArray());
        }

        private static void SendError(HttpListenerResponse response, int status, string message) =>
            Send(response, status, new JsonObject { ["error"] = new JsonObject { ["code"] = status, ["message"] = message } });

        private static void Send(HttpListenerResponse response, int status, JsonNode json)
        {
            var bytes = Encoding.UTF8.GetBytes(json.ToJsonString());
            response.StatusCode = status;
            response.ContentType = "application/json; charset=UTF-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private sealed class UploadSession
        {
            public bool IsCaption;
            public JsonObject Resource;
            public MemoryStream Bytes = new MemoryStream();
        }
    }

    /// <summary>
    /// A video as it arrived: its resource, its bytes, and its caption tracks with theirs.
    /// </summary>
    public sealed class StoredVideo
    {
        public JsonObject Resource { get; set; }
        public byte[] Bytes { get; set; }
        public List<(JsonObject Resource, byte[] Bytes)> Captions { get; } = new();
    }
}
