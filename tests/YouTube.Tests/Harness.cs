using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using Xunit;
using YouTube.Windows;

namespace YouTube.Tests
{
    /// <summary>
    /// YouTubeUserSettings and the standard error are process-wide: the tests that touch them run one
    /// at a time.
    /// </summary>
    [CollectionDefinition("Settings", DisableParallelization = true)]
    public class SettingsCollection
    {
    }

    /// <summary>
    /// The plugin as the host loads it, pointed at a new stand-in YouTube server, with the browser
    /// stand-in on PATH and the message boxes' standard error captured.
    /// </summary>
    internal sealed class Harness : IDisposable
    {
        private readonly StringWriter _messages = new StringWriter();
        private readonly TextWriter _standardError = Console.Error;

        public Harness()
        {
            Environment.SetEnvironmentVariable("YOUTUBE_API_URL", Server.Url);
            var browser = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/bin"));
            var path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(browser))
                Environment.SetEnvironmentVariable("PATH", browser + Path.PathSeparator + path);
            // A new settings folder starts from the values in memory: those of another test are dropped.
            YouTubeUserSettings.AccessToken = YouTubeUserSettings.RefreshToken = string.Empty;
            YouTubeUserSettings.Category = null;
            Host = new PlainHost(Directory.CreateTempSubdirectory().FullName);
            Plugin.Initialize(Host);
            Output = (TechSmithOutput)Plugin.GetModules("output").Single();
            Console.SetError(TextWriter.Synchronized(_messages));
        }

        public YouTubeServer.YouTubeServer Server { get; } = new YouTubeServer.YouTubeServer();
        public YouTubePlugin Plugin { get; } = new YouTubePlugin();
        public PlainHost Host { get; }
        public TechSmithOutput Output { get; }
        public string Messages => _messages.ToString();

        /// <summary>
        /// The dialog's view model as YouTubeDialog makes it, with the manager of the newest output,
        /// and its view reporting the text valid.
        /// </summary>
        public YouTubeDialogViewModel NewViewModel()
        {
            var viewModel = new YouTubeDialogViewModel(YouTubeManager.Instance(), Host, "Suggested title", false);
            viewModel.RequestUpdateTextValidation += (sender, e) => e.IsValid = true;
            viewModel.Initialize();
            return viewModel;
        }

        /// <summary>
        /// Runs the sign-in command until the dialog is asked to the front again.
        /// </summary>
        public void SignIn(YouTubeDialogViewModel viewModel, string expectedMessage = null)
        {
            var foreground = new ManualResetEventSlim();
            viewModel.ForegroundRequested += (sender, e) => foreground.Set();
            viewModel.SignInCommand.Execute(null);
            Assert.True(foreground.Wait(TimeSpan.FromSeconds(30)));
            if (expectedMessage != null)
                WaitUntil(() => Messages.Contains(expectedMessage));
        }

        public static void WaitUntil(Func<bool> condition)
        {
            for (var waited = 0; !condition(); waited += 50)
            {
                Assert.True(waited < 30000, "timed out");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Console.SetError(_standardError);
            Server.Dispose();
        }
    }
}
