// Starts the stand-in for Google's sign-in endpoints and YouTube's API (see YouTubeServer.cs):
//   YouTubeServer [--port N] [--email ADDRESS] [--unlinked] [--withhold-youtube-scope]
using System;
using System.Threading;

var portIndex = Array.IndexOf(args, "--port");
var server = new YouTubeServer.YouTubeServer(portIndex >= 0 ? int.Parse(args[portIndex + 1]) : 0);
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port": i++; break;
        case "--email": server.Email = args[++i]; break;
        case "--unlinked": server.ChannelLinked = false; break;
        case "--withhold-youtube-scope": server.GrantsYouTubeScope = false; break;
    }
}
Console.WriteLine("Listening at " + server.Url + " (set YOUTUBE_API_URL to it); Ctrl+C stops.");
Thread.Sleep(Timeout.Infinite);
