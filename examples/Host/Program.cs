// The host's part, short: loads the built plugin, hands it the plain host, has its output module show
// the share dialog for the MP4 named on the command line and, when the user shares, upload it.
//   Host VIDEO.mp4
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

internal sealed class Program : IOutputListener
{
    [STAThread]
    private static void Main(string[] args)
    {
        var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "YouTube.dll"));
        var plugin = (TechSmithPlugin)Activator.CreateInstance(assembly.GetTypes().Single(type => type.IsSubclassOf(typeof(TechSmithPlugin))));
        plugin.Initialize(new PlainHost(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlainHost")));
        var output = (TechSmithOutput)plugin.GetModules("YouTubeOutput").Single();
        var files = new FileMetadata[] { new VideoMetadata { Format = FileFormat.MP4, FilePath = Path.GetFullPath(args[0]), OtherInfo = string.Empty } };

        // The host is a WPF program: the output is prepared on its dispatcher.
        var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        application.Startup += async (sender, e) =>
        {
            if (await output.RequestPrepareOutputAsync(Path.GetFileNameWithoutExtension(args[0]), files, false))
            {
                var result = await output.RequestOutputAsync(files, new Program(), CancellationToken.None);
                Console.WriteLine($"{result.Result}: {result.Message}");
                foreach (var location in result.OutputLocations ?? Enumerable.Empty<string>())
                    Console.WriteLine("Output location: " + location);
                Console.WriteLine("Clipboard: " + result.ClipboardData);
            }
            application.Shutdown();
        };
        application.Run();
    }

    public void ReportOutputProgress(int percentComplete, int fileIndex) => Console.WriteLine($"Progress: {percentComplete}%");
}
