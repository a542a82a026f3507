// Stand-in for the host program's side of the plugin framework: a plain host that the tests and the
// example share. Its contexts give a product name, no parent window, the OAuth client that the host
// holds, and a folder under which each module keeps its settings.
using System;
using System.IO;

namespace TechSmith.ExtensibilityFramework.Plugins
{
    public sealed class PlainHost : IAppContextProvider, IPluginContext, IClientInfoContext, ISettingsContext
    {
        public PlainHost(string settingsFolder)
        {
            SettingsFolder = settingsFolder;
        }

        public string SettingsFolder { get; }

        public bool UseExportTerminology => false;

        public T GetContext<T>() where T : class => this as T;

        public string GetProductName() => "PlainHost";

        public string GetProductDisplayName() => "Plain Host";

        public IntPtr GetParentWindowHwnd() => IntPtr.Zero;

        public OAuthCredentials GetPluginCredentials(string pluginId) => new OAuthCredentials
        {
            OAuthClientID = "plain-host-client",
            OAuthClientSecret = "plain-host-secret",
            Scopes = new[] { "https://www.googleapis.com/auth/youtube", "https://www.googleapis.com/auth/userinfo.email" }
        };

        public string GetSettingsDirectory(string pluginId, string moduleId) => Path.Combine(SettingsFolder, moduleId);
    }
}
