using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PluginCommon.Utils;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using Xunit;
using YouTube.Library;
using YouTube.Windows;
using PluginResources = CommonManagedRes.PluginResources;

namespace YouTube.Tests
{
    [Collection("Settings")]
    public class SignInTests
    {
        [Fact]
        public void SignInIsStoredAndRestoredByTheNextDialog()
        {
            using var harness = new Harness();
            var viewModel = harness.NewViewModel();
            Assert.False(viewModel.IsSignedIn);

            harness.SignIn(viewModel);

            Assert.True(viewModel.IsSignedIn, harness.Messages);
            Assert.Equal(harness.Server.Email, viewModel.Username);
            var names = viewModel.Categories.Select(c => c.Key).ToList();
            Assert.Equal(names.OrderBy(n => n), names);
            // The server's videoCategories response carries each category's assignable flag from
            // categories.json, and the dialog's list is expected to leave Short Movies out.
            Assert.DoesNotContain("Short Movies", names);
            Assert.Equal(viewModel.Categories[0].Value, viewModel.SelectedCategory);
            var settingsDirectory = Path.Combine(harness.Host.SettingsFolder, "output");
            // The access token is kept in the credential store under the output settings folder's
            // path as its target, and IsLive shows that the server issued it and has not revoked
            // it.
            var accessToken = new CredentialManager().ReadCredential(settingsDirectory).Password;
            Assert.True(harness.Server.IsLive(accessToken));

            YouTubeUserSettings.Category = "27";
            YouTubeUserSettings.PrivacySetting = Privacy.Unlisted;
            YouTubeUserSettings.SaveSettings();

            // The next run: nothing in memory, a new output and a new dialog.
            YouTubeUserSettings.AccessToken = YouTubeUserSettings.RefreshToken = YouTubeUserSettings.Category = string.Empty;
            YouTubeUserSettings.PrivacySetting = Privacy.Public;
            // A new output stands for the host's next run, so the second dialog is built on a
            // fresh manager.
            harness.Plugin.GetModules("output");
            var restored = harness.NewViewModel();

            Assert.True(restored.IsSignedIn);
            Assert.Equal(harness.Server.Email, restored.Username);
            Assert.Equal(viewModel.Categories, restored.Categories);
            Assert.Equal("27", restored.SelectedCategory);
            Assert.Equal(Privacy.Unlisted, restored.SelectedPrivacy);
        }

        [Fact]
        public void WithheldYouTubeScopeEndsSignedOutWithItsMessage()
        {
            using var harness = new Harness();
            // With the scope withheld, the consent and the token response grant only the other
            // scopes that were asked for.
            harness.Server.GrantsYouTubeScope = false;
            var viewModel = harness.NewViewModel();

            harness.SignIn(viewModel, string.Format(PluginResources.YouTube_ErrorScopeNotSelected, harness.Host.GetProductDisplayName()));

            Assert.False(viewModel.IsSignedIn);
            Assert.True(YouTubeManager.Instance().ScopeMissing);
            // An empty refresh token shows that nothing of the partial grant was kept.
            Assert.Equal(string.Empty, YouTubeUserSettings.RefreshToken);
        }

        [Fact]
        public void UnlinkedChannelEndsSignedOutWithTheCreateChannelLink()
        {
            using var harness = new Harness();
            harness.Server.ChannelLinked = false;
            var viewModel = harness.NewViewModel();

            harness.SignIn(viewModel, PluginResources.YouTube_UnlinkedAccountWarning);

            Assert.False(viewModel.IsSignedIn);
            Assert.Contains(YouTubeConstants.CreateChannelHyperlink, harness.Messages);
            Assert.Equal(string.Empty, YouTubeUserSettings.RefreshToken);
        }

        [Fact]
        public void SignOutRevokesTheTokenAndClearsTheStoredSignIn()
        {
            using var harness = new Harness();
            var viewModel = harness.NewViewModel();
            harness.SignIn(viewModel);
            var accessToken = YouTubeUserSettings.AccessToken;

            viewModel.SignOutCommand.Execute(null);

            Assert.False(viewModel.IsSignedIn);
            // The test polls instead of checking once, which allows the revoke to reach the server
            // after SignOutCommand returns.
            Harness.WaitUntil(() => !harness.Server.IsLive(accessToken));
            Assert.False(harness.NewViewModel().IsSignedIn);
            // ReadCredential gives an empty password when none is kept under the target, so empty
            // here means the stored access token is gone or blank.
            Assert.Equal(string.Empty, new CredentialManager().ReadCredential(Path.Combine(harness.Host.SettingsFolder, "output")).Password);
        }

        [Fact]
        public void FailedSignInEndsSignedOutWithTheSignInError()
        {
            using var harness = new Harness();
            var manager = new FailingManager();
            // FailingManager takes the place of YouTubeManager, so no request reaches the server;
            // the harness still supplies the host and captures the message.
            var viewModel = new YouTubeDialogViewModel(manager, harness.Host, "Title", false);

            harness.SignIn(viewModel, PluginResources.YouTube_IDS_SignInError);

            Assert.False(viewModel.IsSignedIn);
            Assert.True(manager.Cleared);
        }

        /// <summary>
        /// A manager whose sign-in fails on the way.
        /// </summary>
        private sealed class FailingManager : IYouTubeManager
        {
            public bool Cleared { get; private set; }
            public bool ScopeMissing => false;
            /// <summary>
            /// A faulted task stands for a sign-in that fails partway, after which the dialog is
            /// expected to call ClearCredentials and show the sign-in error.
            /// </summary>
            public Task<bool> AuthenticateAndSetCredentialsAsync() => Task.FromException<bool>(new IOException("connection reset"));
            public void ClearCredentials() => Cleared = true;
            public bool SetCredentials() => false;
            public string GetUserName() => string.Empty;
            public bool IsUnlinkedAccount() => false;
            public void CancelAuthentication() { }
            public List<KeyValuePair<string, string>> GetCategories() => new List<KeyValuePair<string, string>>();
            public OutputResultInfo Upload(VideoMetadata videoMetadata, IOutputListener listener, CancellationToken cancelToken) => default;
        }
    }
}
