// Stand-in for the host's plugin framework: the output module's part (see Plugins.cs).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TechSmith.ExtensibilityFramework.Plugins.Output
{
    /// <summary>
    /// A module that outputs the host's produced files somewhere.
    /// </summary>
    public abstract class TechSmithOutput : IFeatureModule
    {
        protected TechSmithOutput(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId)
        {
            PluginId = plugin.Id;
            PluginContext = appContextProvider.GetContext<IPluginContext>();
            SettingsDirectory = appContextProvider.GetContext<ISettingsContext>().GetSettingsDirectory(PluginId, moduleId);
        }

        protected IPluginContext PluginContext { get; }
        protected string PluginId { get; }
        protected string SettingsDirectory { get; }

        public abstract bool CanCancel { get; }
        public abstract bool CanReportProgress { get; }
        public abstract IEnumerable<FileFormat> SupportedFileFormats { get; }

        /// <summary>
        /// Called by the host before the files are produced; false stops the output.
        /// </summary>
        public Task<bool> RequestPrepareOutputAsync(string suggestedFileName, IEnumerable<FileMetadata> files, bool promptlessOutput) =>
            PrepareOutputAsync(suggestedFileName, files, promptlessOutput);

        /// <summary>
        /// Called by the host once the files are produced.
        /// </summary>
        public Task<OutputResultInfo> RequestOutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken) =>
            OutputAsync(files, listener, cancelToken);

        protected abstract Task<bool> PrepareOutputAsync(string suggestedFileName, IEnumerable<FileMetadata> files, bool promptlessOutput);

        protected abstract Task<OutputResultInfo> OutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken);

        protected OutputResultInfo FailedResult(string message) => new OutputResultInfo { Result = OutputResult.Failed, Message = message };
    }

    public enum OutputResult
    {
        Succeeded,
        Failed,
        Cancelled
    }

    public struct OutputResultInfo
    {
        public OutputResult Result;
        public string Message;
        public List<string> OutputLocations;
        public string ClipboardData;
        public Action OpenOutputDestinationAction;
    }

    /// <summary>
    /// Hears an output's progress.
    /// </summary>
    public interface IOutputListener
    {
        void ReportOutputProgress(int percentComplete, int fileIndex);
    }
}
