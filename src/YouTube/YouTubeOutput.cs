/*
 * Exposes YouTube upload as an output module that accepts only MP4. Each constructor loads user
 * settings and publishes the plugin context as a static property; the first also fetches client
 * info and builds a YouTubeManager from the plugin's credentials, while the second takes an
 * injected manager. PrepareOutputAsync shows the upload dialog on the UI thread and reports
 * whether the user accepted. OutputAsync then runs the upload on a thread-pool thread, turning a
 * missing MP4 or any thrown upload exception into a failed result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PluginCommon;
using PluginCommon.UI;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using System.Windows.Threading;
using System.Windows;
using YouTube.Library;
using YouTube.Windows;

namespace YouTube
{
    internal sealed class YouTubeOutput : TechSmithOutput
    {
        private readonly IYouTubeManager _youtubeManager;

        /// <summary>
        /// Static and shared by all instances; each constructor overwrites it, so the most recently
        /// built module's context wins.
        /// </summary>
        public static IPluginContext Context { get; private set; }
        public static IClientInfoContext ClientInfoContext { get; private set; }

        public static Dispatcher UIThreadDispatcher => Application.Current.Dispatcher;


        public YouTubeOutput(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId) :
            base(plugin, appContextProvider, moduleId) {
            // SettingsDirectory is assigned before LoadSettings so the settings are read from this
            // module's directory.
            YouTubeUserSettings.SettingsDirectory = SettingsDirectory;
            YouTubeUserSettings.LoadSettings();
            Context = PluginContext;
            ClientInfoContext = appContextProvider.GetContext<IClientInfoContext>();
            _youtubeManager = new YouTubeManager(ClientInfoContext.GetPluginCredentials(PluginId), Context.GetProductName());
        }

        /// <summary>
        /// This constructor never assigns ClientInfoContext, so that property keeps whatever an
        /// earlier instance set, or null if none did.
        /// </summary>
        public YouTubeOutput(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId, IYouTubeManager youTubeManager) :
            base (plugin, appContextProvider, moduleId) {
            YouTubeUserSettings.SettingsDirectory = SettingsDirectory;
            YouTubeUserSettings.LoadSettings();
            Context = PluginContext;
            _youtubeManager = youTubeManager ?? throw new ArgumentNullException(nameof(youTubeManager));
        }

        public override bool CanCancel => true;
        public override bool CanReportProgress => true;

        public override IEnumerable<FileFormat> SupportedFileFormats => new [] {
            FileFormat.MP4
        };

        protected override async Task<bool> PrepareOutputAsync(string suggestedFileName, IEnumerable<FileMetadata> files, bool promptlessOutput) {
            // Off the UI thread, the method re-enters itself through the dispatcher; Invoke
            // returns the inner Task, which is awaited here, so the dialog is always created and
            // shown on the UI thread.
            if (!UIThreadDispatcher.CheckAccess()) {
                return
                    await UIThreadDispatcher.Invoke(()
                            => PrepareOutputAsync(suggestedFileName, files, promptlessOutput))
                        .ConfigureAwait(false);
            }
            try
            {
                var dialog = new YouTubeDialog(_youtubeManager, Context, suggestedFileName, Context.UseExportTerminology);
                // True only when the user confirms with Share; cancelling or closing the dialog
                // yields false.
                return PluginDialog.ShowPluginDialog(dialog, PluginContext.GetParentWindowHwnd()) == PluginDialogResult.Accept;
            }

            catch (Exception ex)
            {
                YouTubeLogger.Log(ex);
                // Rethrows after logging so the caller still sees the failure.
                throw;
            }
        }

        protected override async Task<OutputResultInfo> OutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken) {
            // Task.Run keeps the blocking upload call off the calling thread.
            return await Task.Run(() => Output(files, listener, cancelToken));
        }

        private OutputResultInfo Output(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken)
        {
            var mp4Video = GetMP4VideoMetadata(files);
            // With no MP4 among the files, the method returns a failure with an empty message
            // instead of throwing.
            if (mp4Video == null) {
                return FailedResult(string.Empty);
            }
            try
            {
                return _youtubeManager.Upload(mp4Video, listener, cancelToken);
            }
            catch (Exception ex)
            {
                // Upload exceptions become a failed result carrying the general error text, a
                // space, then the exception message.
                return FailedResult(CommonManagedRes.PluginResources.ErrorGeneral + " " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null when no file has the MP4 format, which Output treats as failure.
        /// </summary>
        private static VideoMetadata GetMP4VideoMetadata(IEnumerable<FileMetadata> files) => 
            (VideoMetadata) files.FirstOrDefault(f => f.Format == FileFormat.MP4);
    }
}
