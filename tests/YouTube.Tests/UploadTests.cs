/*
 * These xUnit tests drive the YouTube plugin through a Harness. A dialog view model is signed in
 * and filled, and Share is pressed. The output's RequestOutputAsync then sends files to the
 * harness server, whose stored videos, resource JSON and captions are checked. Each Listener
 * appends reported percentages to the shared _progress list. One test puts a fake xdg-open first
 * on PATH, so it can see when sign-in opens a browser without a real one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using PluginCommon.UI;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using Xunit;
using YouTube.Library;
using YouTube.Windows;
using PluginResources = CommonManagedRes.PluginResources;

namespace YouTube.Tests
{
    /// <summary>
    /// xUnit does not run tests in the same named collection in parallel with each other. These
    /// tests change the stored sign-in and the process-wide PATH.
    /// </summary>
    [Collection("Settings")]
    public class UploadTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so this list starts empty in every
        /// test and holds that test's reported percentages in order.
        /// </summary>
        private readonly List<int> _progress = new List<int>();

        [Fact]
        public async Task SharedVideoArrivesWithItsDetailsAndCaptions()
        {
            using var harness = new Harness();
            var viewModel = harness.NewViewModel();
            harness.SignIn(viewModel);
            viewModel.Title = "Our trip";
            viewModel.Description = "Two days by the sea.";
            viewModel.Tags = "sea,trip";
            viewModel.SelectedCategory = "27";
            viewModel.SelectedPrivacy = Privacy.Unlisted;

            // The upload below carries the title, tags, category and privacy set above, so Share
            // has to close with Accept first.
            Assert.Equal(PluginDialogResult.Accept, Share(viewModel));
            // Past one 10 MiB chunk, so that it arrives in two.
            var video = NewFile(11 * 1024 * 1024);
            var captions = NewFile(200);
            // OtherInfo is appended to the description unchanged, so its leading space gives "Two
            // days by the sea. Made with Plain Host."
            var result = await Output(harness, new VideoMetadata { Format = FileFormat.MP4, FilePath = video, CaptionFilePath = captions, OtherInfo = " Made with Plain Host." });

            // Passing the message makes a failed upload show its reason in the test output.
            Assert.True(OutputResult.Succeeded == result.Result, result.Message);
            Assert.Equal(PluginResources.YouTube_TOASTER_LINK, result.Message);
            var url = Assert.Single(result.OutputLocations);
            Assert.Equal(url, result.ClipboardData);
            var id = url.Substring("https://www.youtube.com/watch?v=".Length);
            // Substring only drops the prefix's length, so this check proves the URL really starts
            // with the watch prefix.
            Assert.Equal("https://www.youtube.com/watch?v=" + id, url);
            var arrived = harness.Server.Videos[id];
            Assert.Equal(File.ReadAllBytes(video), arrived.Bytes);
            var snippet = arrived.Resource["snippet"];
            Assert.Equal("Our trip", (string)snippet["title"]);
            Assert.Equal("Two days by the sea. Made with Plain Host.", (string)snippet["description"]);
            // The comma-separated "sea,trip" arrives as the two tags "sea" and "trip".
            Assert.Equal(new[] { "sea", "trip" }, snippet["tags"].AsArray().Select(t => (string)t));
            Assert.Equal("27", (string)snippet["categoryId"]);
            // Privacy.Unlisted is sent as the lowercase string "unlisted".
            Assert.Equal("unlisted", (string)arrived.Resource["status"]["privacyStatus"]);
            var caption = Assert.Single(arrived.Captions);
            Assert.Equal(File.ReadAllBytes(captions), caption.Bytes);
            // The file is larger than one chunk, so the upload should report at least one value
            // strictly between 0 and 100 before it ends at 100.
            Assert.Contains(_progress, percent => percent > 0 && percent < 100);
            Assert.Equal(100, _progress.Last());

            // Signing out after the upload clears the stored sign-in too.
            viewModel.SignOutCommand.Execute(null);
            // A new view model reads the stored sign-in, so this shows that sign-out cleared it.
            Assert.False(harness.NewViewModel().IsSignedIn);
        }

        [Fact]
        public async Task OutputFailuresAndCancellingGiveTheirResults()
        {
            using var harness = new Harness();
            var mp4 = new VideoMetadata { Format = FileFormat.MP4, FilePath = NewFile(1000), OtherInfo = "" };

            // Nothing has signed in with this harness yet, so the upload fails with the
            // authentication message.
            var notSignedIn = await Output(harness, mp4);
            Assert.Equal(OutputResult.Failed, notSignedIn.Result);
            Assert.Equal(PluginResources.YouTube_ERROR_AUTHENTICATION_FAILED, notSignedIn.Message);

            // With no files passed, the output fails with an empty message.
            var noMp4 = await Output(harness);
            Assert.Equal(OutputResult.Failed, noMp4.Result);
            Assert.Equal(string.Empty, noMp4.Message);

            var viewModel = harness.NewViewModel();
            harness.SignIn(viewModel);
            // A 101-character title is refused by the server, and no video is stored.
            viewModel.Title = new string('t', 101);
            Share(viewModel);
            var refused = await Output(harness, mp4);
            Assert.Equal(OutputResult.Failed, refused.Result);
            Assert.Contains("invalid video title", refused.Message);
            Assert.Empty(harness.Server.Videos);

            viewModel.Title = "Fine";
            Share(viewModel);
            // The token is already cancelled when the call starts, so the result is Cancelled.
            var cancelled = await harness.Output.RequestOutputAsync(new[] { mp4 }, new Listener(_progress), new CancellationToken(true));
            Assert.Equal(OutputResult.Cancelled, cancelled.Result);
        }

        [Fact]
        public void ShareNeedsSignInATitleAndValidText()
        {
            using var harness = new Harness();
            var viewModel = harness.NewViewModel();
            var textValid = true;
            // The handler ANDs its flag into IsValid, so setting textValid to false later makes
            // the whole check fail.
            viewModel.RequestUpdateTextValidation += (sender, e) => e.IsValid &= textValid;
            Assert.False(viewModel.CanShare);

            harness.SignIn(viewModel);
            Assert.True(viewModel.CanShare);
            Assert.True(viewModel.Buttons[0].Command.CanExecute(null));

            // A title of only whitespace counts as missing.
            viewModel.Title = " ";
            Assert.False(viewModel.CanShare);
            viewModel.Title = "A title";
            // The title is valid again, so only the failing text check disables the Share button.
            textValid = false;
            Assert.False(viewModel.Buttons[0].Command.CanExecute(null));
        }

        [Fact]
        [UnsupportedOSPlatform("windows")]
        public async Task CancelStopsAPendingSignInAndClosesTheDialog()
        {
            using var harness = new Harness();
            // A browser in which the user does nothing, and that says when it was opened.
            var browser = Directory.CreateTempSubdirectory().FullName;
            // When run, the script touches a file named "opened" next to itself, which marks that
            // the browser was launched.
            File.WriteAllText(Path.Combine(browser, "xdg-open"), "#!/bin/sh\ntouch \"$(dirname \"$0\")/opened\"\n");
            File.SetUnixFileMode(Path.Combine(browser, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
            var path = Environment.GetEnvironmentVariable("PATH");
            // Putting the folder first makes it found before any real xdg-open.
            Environment.SetEnvironmentVariable("PATH", browser + Path.PathSeparator + path);
            try
            {
                var viewModel = harness.NewViewModel();
                // Sign-in is started but not awaited, so it stays pending while the dialog is
                // cancelled.
                var signIn = YouTubeManager.Instance().AuthenticateAndSetCredentialsAsync();
                // Waiting until the browser opens makes sure Cancel hits a sign-in that is already
                // running.
                Harness.WaitUntil(() => File.Exists(Path.Combine(browser, "opened")));

                var closedWith = PluginDialogResult.Accept;
                viewModel.CloseRequested += (sender, result) => closedWith = result;
                viewModel.Buttons[1].Command.Execute(null);

                Assert.Equal(PluginDialogResult.Cancel, closedWith);
                // WaitAsync throws if sign-in has not finished within 30 seconds, and the
                // cancelled sign-in must report false.
                Assert.False(await signIn.WaitAsync(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        /// <summary>
        /// Presses Share and gives the result that the dialog was closed with.
        /// </summary>
        private static PluginDialogResult Share(YouTubeDialogViewModel viewModel)
        {
            // If Share never raises CloseRequested, the default Cancel is returned.
            var closedWith = PluginDialogResult.Cancel;
            viewModel.CloseRequested += (sender, result) => closedWith = result;
            var share = viewModel.Buttons[0].Command;
            Assert.True(share.CanExecute(null));
            share.Execute(null);
            return closedWith;
        }

        /// <summary>
        /// Every call uses a new Listener, but all of them write into the same _progress list.
        /// </summary>
        private Task<OutputResultInfo> Output(Harness harness, params FileMetadata[] files) =>
            harness.Output.RequestOutputAsync(files, new Listener(_progress), CancellationToken.None);

        private static string NewFile(int length)
        {
            var bytes = new byte[length];
            Random.Shared.NextBytes(bytes);
            // GetTempFileName creates an empty file, which the random bytes then overwrite.
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private sealed class Listener : IOutputListener
        {
            private readonly List<int> _progress;

            public Listener(List<int> progress) => _progress = progress;

            /// <summary>
            /// Only the percentage is recorded, and fileIndex is ignored.
            /// </summary>
            public void ReportOutputProgress(int percentComplete, int fileIndex) => _progress.Add(percentComplete);
        }
    }
}
