// Stand-in for the host maker's shared plugin libraries (PluginCommon.Utils): the system's credential
// store, kept in a file of the user's, and the sign-in through the user's browser, which listens on
// 127.0.0.1 for the redirect that ends it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace PluginCommon.Utils
{
    public class Credential
    {
        public enum PersistenceType
        {
            Session,
            LocalComputer,
            Enterprise
        }

        public Credential(string target, string username, string password, PersistenceType persistence)
        {
            Target = target;
            Username = username;
            Password = password;
            Persistence = persistence;
        }

        public string Target { get; }
        public string Username { get; }
        public string Password { get; }
        public PersistenceType Persistence { get; }
    }

    /// <summary>
    /// Keeps each password under its credential's target.
    /// </summary>
    public class CredentialManager
    {
        private static readonly object FileLock = new object();

        private static string StorePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "PluginCommon", "credentials.json");

        public void WriteCredential(Credential credential)
        {
            lock (FileLock)
            {
                var passwords = ReadAll();
                passwords[credential.Target] = credential.Password;
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
                File.WriteAllText(StorePath, JsonSerializer.Serialize(passwords));
            }
        }

        /// <summary>
        /// Where none is kept under the target, the credential's password is empty.
        /// </summary>
        public Credential ReadCredential(string target)
        {
            lock (FileLock)
            {
                ReadAll().TryGetValue(target, out var password);
                return new Credential(target, string.Empty, password ?? string.Empty, Credential.PersistenceType.LocalComputer);
            }
        }

        private static Dictionary<string, string> ReadAll() =>
            File.Exists(StorePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(StorePath)) : new Dictionary<string, string>();
    }

    /// <summary>
    /// Signs in through the system browser: the sign-in page redirects to GetRedirectUrl's address,
    /// where this listens, with the response in the query string.
    /// </summary>
    public class DefaultBrowserAuthenticator : IDisposable
    {
        private readonly string _responseType;
        private readonly string _successHtml;
        private readonly string _errorHtml;
        private HttpListener _listener;
        private CancellationTokenSource _cancelSource = new CancellationTokenSource();

        public DefaultBrowserAuthenticator(string responseType, string successHtml, string errorHtml)
        {
            _responseType = responseType;
            _successHtml = successHtml;
            _errorHtml = errorHtml;
        }

        public bool SignInSuccess { get; private set; }

        /// <summary>
        /// The query string of the redirect, without its '?'.
        /// </summary>
        public string AuthParams { get; private set; }

        /// <summary>
        /// Starts listening on a free port of 127.0.0.1 and gives its address.
        /// </summary>
        public string GetRedirectUrl()
        {
            _listener?.Close();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var url = $"http://127.0.0.1:{port}/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(url);
            _listener.Start();
            return url;
        }

        /// <summary>
        /// Opens the browser at the sign-in page; the thread ends when the redirect has been answered
        /// or CancelSignIn is called.
        /// </summary>
        public Thread SignIn(Uri uri)
        {
            SignInSuccess = false;
            AuthParams = string.Empty;
            _cancelSource = new CancellationTokenSource();
            var listener = _listener;
            var cancelToken = _cancelSource.Token;
            var thread = new Thread(() =>
            {
                try
                {
                    var contextTask = listener.GetContextAsync();
                    Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
                    contextTask.Wait(cancelToken);
                    var context = contextTask.Result;
                    AuthParams = context.Request.Url.Query.TrimStart('?');
                    SignInSuccess = !string.IsNullOrEmpty(HttpUtility.ParseQueryString(AuthParams)[_responseType]);
                    var page = Encoding.UTF8.GetBytes(SignInSuccess ? _successHtml : _errorHtml);
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // Cancelled, stopped, or no browser to open.
                    SignInSuccess = false;
                }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        public void CancelSignIn() => _cancelSource.Cancel();

        public void Dispose()
        {
            _cancelSource.Cancel();
            _listener?.Close();
        }
    }
}
