/*
 * Checks that YouTubePlugin, initialized on a plain host, builds a YouTubeOutput on each
 * GetModules("output") call, offers only MP4, can cancel and report progress, and has its name, id
 * and embedded icon.
 */
using System.IO;
using System.Linq;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using Xunit;

namespace YouTube.Tests
{
    [Collection("Settings")]
    public class PluginTests
    {
        [Fact]
        public void HostGetsOneYouTubeOutputForMp4PerCall()
        {
            var plugin = new YouTubePlugin();
            plugin.Initialize(new PlainHost(Directory.CreateTempSubdirectory().FullName));

            var first = Assert.Single(plugin.GetModules("output"));
            var second = Assert.Single(plugin.GetModules("output"));

            // NotSame shows that each call constructs a new output rather than returning a cached
            // one.
            Assert.NotSame(first, second);
            var output = Assert.IsType<YouTubeOutput>(first);
            Assert.Equal(new[] { FileFormat.MP4 }, output.SupportedFileFormats.ToArray());
            Assert.True(output.CanCancel);
            Assert.True(output.CanReportProgress);
            Assert.Equal("YouTube", plugin.Name);
            Assert.Equal("{841BFDCA-6A9A-4EBC-BC7E-194AA5DCE428}", plugin.Id);
            Assert.NotNull(typeof(YouTubePlugin).Assembly.GetManifestResourceStream("YouTube.YouTube.ico"));
        }
    }
}
