/*
 * Registers the YouTube plugin with the extensibility framework: a fixed id and name, an icon read
 * from an embedded resource, and a single YouTubeOutput module for each requested module id.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using TechSmith.ExtensibilityFramework;
using TechSmith.ExtensibilityFramework.Plugins;

namespace YouTube
{
    public sealed class YouTubePlugin : TechSmithPlugin
    {
        public override string Id => "{841BFDCA-6A9A-4EBC-BC7E-194AA5DCE428}";
        public override string Name => "YouTube";
        
        public override Icon PluginIcon
        {
            get
            {
                const string resourcePath = "YouTube.YouTube.ico";
                // Each access reads the embedded resource again and builds a new Icon from it.
                using (var iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
                {
                    return new Icon(iconStream);
                }
            }
        }
        
        protected override IEnumerable<IFeatureModule> CreateModules(string moduleId) =>
            new IFeatureModule[]
            {
                new YouTubeOutput(this, ContextProvider, moduleId)
            };
    }
}
