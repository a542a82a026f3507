namespace YouTube.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The strings of Resources.resx, looked up in the current UI culture.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("YouTube.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string ERROR_USERNAME => ResourceManager.GetString("ERROR_USERNAME", Culture);

        internal static string NOT_SIGNED_IN => ResourceManager.GetString("NOT_SIGNED_IN", Culture);

        internal static string SIGN_IN_BTN_TEXT => ResourceManager.GetString("SIGN_IN_BTN_TEXT", Culture);

        internal static string SIGN_OUT_BTN_TEXT => ResourceManager.GetString("SIGN_OUT_BTN_TEXT", Culture);
    }
}
