/*
 * Holds fixed links to the license terms and the channel creation page, plus character limits for
 * a video's description, title and tags.
 */
namespace YouTube
{
    public static class YouTubeConstants
    {
        public const string LicenseTermsHyperlink = @"http://www.youtube.com/t/terms";
        public const string CreateChannelHyperlink = "https://www.youtube.com/create_channel";
        public const int MaxDescriptionChars = 5000;
        public const int MaxTitleChars = 100;
        public const int MaxTagChars = 300;
    }
}
