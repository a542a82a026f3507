/*
 * Declares the YouTube account operations: setting, clearing and checking credentials,
 * asynchronous authentication that can be cancelled, listing categories as key/value pairs, and
 * uploading a video's metadata while reporting to a listener under a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace YouTube
{
    public interface IYouTubeManager
    {
        bool SetCredentials();
        void ClearCredentials();
        string GetUserName();
        bool IsUnlinkedAccount();
        void CancelAuthentication();
        Task<bool> AuthenticateAndSetCredentialsAsync();
        List<KeyValuePair<string, string>> GetCategories();
        OutputResultInfo Upload(VideoMetadata videoMetadata, IOutputListener listener, CancellationToken cancelToken);
        bool ScopeMissing { get; }
    }
}
