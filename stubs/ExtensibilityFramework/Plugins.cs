// Stand-in for the host's plugin framework (the TechSmith.ExtensibilityFramework namespaces that the
// plugin imports): only the members that the plugin calls, and the calls by which a host loads a
// plugin, hands it its contexts, gets its modules and has a module prepare and output.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TechSmith.ExtensibilityFramework
{
    /// <summary>
    /// A module that a plugin gives its host.
    /// </summary>
    public interface IFeatureModule
    {
    }
}

namespace TechSmith.ExtensibilityFramework.Plugins
{
    /// <summary>
    /// The class that the host looks for in a plugin's assembly.
    /// </summary>
    public abstract class TechSmithPlugin
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract Icon PluginIcon { get; }

        /// <summary>
        /// The contexts that the host handed over in Initialize.
        /// </summary>
        protected IAppContextProvider ContextProvider { get; private set; }

        /// <summary>
        /// Called by the host once, before it asks for modules.
        /// </summary>
        public void Initialize(IAppContextProvider contextProvider) => ContextProvider = contextProvider;

        /// <summary>
        /// Called by the host for each module it wants.
        /// </summary>
        public IEnumerable<IFeatureModule> GetModules(string moduleId) => CreateModules(moduleId);

        protected abstract IEnumerable<IFeatureModule> CreateModules(string moduleId);
    }

    /// <summary>
    /// Gives the contexts that the host offers.
    /// </summary>
    public interface IAppContextProvider
    {
        T GetContext<T>() where T : class;
    }

    /// <summary>
    /// What a plugin learns of the host program.
    /// </summary>
    public interface IPluginContext
    {
        string GetProductName();
        string GetProductDisplayName();
        bool UseExportTerminology { get; }
        IntPtr GetParentWindowHwnd();
    }

    /// <summary>
    /// The credentials that the host holds for its plugins.
    /// </summary>
    public interface IClientInfoContext
    {
        OAuthCredentials GetPluginCredentials(string pluginId);
    }

    /// <summary>
    /// Where the host keeps each module's settings.
    /// </summary>
    public interface ISettingsContext
    {
        string GetSettingsDirectory(string pluginId, string moduleId);
    }

    public class OAuthCredentials
    {
        public string OAuthClientID { get; set; }
        public string OAuthClientSecret { get; set; }
        public IEnumerable<string> Scopes { get; set; }
    }

    public enum FileFormat
    {
        MP4
    }

    public class FileMetadata
    {
        public FileFormat Format { get; set; }
        public string FilePath { get; set; }
    }

    public class VideoMetadata : FileMetadata
    {
        public string CaptionFilePath { get; set; }

        /// <summary>
        /// Extra information from the host, added to the video's description.
        /// </summary>
        public string OtherInfo { get; set; }
    }
}
