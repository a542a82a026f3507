/*
 * Holds the plugin's upload and clipboard options in static properties and stores most of them in
 * an XML file in a caller-chosen directory. The static constructor fills in defaults. LoadSettings
 * and SaveSettings both build the path from the directory set through SettingsDirectory and create
 * that directory when it is missing. LoadSettings writes the in-memory values when no file exists,
 * then reads one element per setting, and on any read or parse error restores the defaults and
 * rewrites the file. Title, Description and Keywords are never written or read, so they last only
 * while the process runs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using YouTube.Library;

namespace YouTubeOutput
{
    public static class YouTubeUserSettings
    {
        /// <summary>
        /// Names are stored as text and must match exactly when read back; anything else loads as
        /// Url.
        /// </summary>
        public enum ClipboardContents
        {
            Url,
            Embed,
        }

        private static string _settingsDirectory;        
        /// <summary>
        /// With a directory of C:\Data, the path is C:\Data\YouTubeOutputSettingsV3.xml.
        /// </summary>
        private static string SettingsPathWithFileName =>
                _settingsDirectory + "\\" + _settingsFileName;

        public static string Title { get; set; }
        public static string Description { get; set; }
        public static string Keywords { get; set; }
        public static string Category { get; set; }
        public static ClipboardContents ClipboardContentsSetting { get; set; }
        public static Privacy PrivacySetting { get; set; }
        public static int MaxVideoLengthInSeconds { get; set; }
        public static int MaxVideoSizeInMegabytes { get; set; }
        public static string AccessToken { get; set; }
        public static string RefreshToken { get; set; }
        public static DateTime AccessTokenExpiry { get; set; }
        public static bool ClipboardHDTag { get; set; }
        public static bool ClipboardAutoplayTag { get; set; }
        public static bool ClipboardLoopTag { get; set; }
        public static bool ClipboardFullWindow { get; set; }
        private static string _settingsFileName;

        /// <summary>
        /// Write-only; the directory is neither checked nor created here, only when loading or
        /// saving.
        /// </summary>
        public static string SettingsDirectory
        {
            set { _settingsDirectory = value; }
        }

        static YouTubeUserSettings()
        {
            // V3 new settings file, with accompanying Google tokens.
            _settingsFileName = "YouTubeOutputSettingsV3.xml";
            // Until a caller sets it, the directory is empty and the path is a backslash followed
            // by the file name.
            SettingsDirectory = string.Empty;
            // Defaults are in place from first use, so the values exist even if LoadSettings is
            // never called.
            SetDefaults();
        }

        public static void LoadSettings()
        {
            CreateSettingsDirectory();

            // A missing file is created from the values now in memory, which are the defaults
            // unless a caller changed them. The read below then has a file to open.
            if (!File.Exists(SettingsPathWithFileName))
            {
                SaveSettings();
            }

            var reader = new XmlTextReader(SettingsPathWithFileName);
            // DTD processing is prohibited and no resolver is set, so the file can't pull in
            // external entities or DTDs.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            reader.XmlResolver = null;
            try
            {
                // Elements may come in any order. Unknown names are skipped, and a setting with no
                // element keeps its current value.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "clipboard":
                                // A missing value attribute yields null, which makes
                                // Enum.IsDefined throw; the catch below then resets everything.
                                ClipboardContentsSetting = ConvertStringToClipboardContents(reader.GetAttribute("value"));
                                break;
                            case "privacy":
                                PrivacySetting = ConvertStringToPrivacy(reader.GetAttribute("value"));
                                break;
                            case "category":
                                Category = reader.GetAttribute("value");
                                break;
                            case "maxVideoLengthInSeconds":
                                // int.Parse throws on a missing or non-numeric value, which also
                                // ends in the reset below.
                                MaxVideoLengthInSeconds = int.Parse(reader.GetAttribute("value"));
                                break;
                            case "maxVideoSizeInMegabytes":
                                MaxVideoSizeInMegabytes = int.Parse(reader.GetAttribute("value"));
                                break;
                            case "accessToken":
                                AccessToken = reader.GetAttribute("value");
                                break;
                            case "refreshToken":
                                RefreshToken = reader.GetAttribute("value");
                                break;
                            case "tokenExpiry":
                                // Both the write and this parse use the invariant date format, so
                                // they round-trip whatever the user's culture.
                                AccessTokenExpiry = DateTime.Parse(reader.GetAttribute("value"), DateTimeFormatInfo.InvariantInfo);
                                break;
                            case "HDTag":
                                // Only 1 gives true: 0 or 2 give false, while text such as true
                                // throws and triggers the reset.
                                ClipboardHDTag = int.Parse(reader.GetAttribute("value")) == 1;
                                break;
                            case "AutoplayTag":
                                ClipboardAutoplayTag = int.Parse(reader.GetAttribute("value")) == 1;
                                break;
                            case "LoopTag":
                                ClipboardLoopTag = int.Parse(reader.GetAttribute("value")) == 1;
                                break;
                            case "FullWindow":
                                ClipboardFullWindow = int.Parse(reader.GetAttribute("value")) == 1;
                                break;
                            default:
                                break;
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception)
            {
                // Something went wrong, reset to defaults and save
                reader.Close();
                // SetDefaults overwrites the values read before the bad element, except Category,
                // which it doesn't touch; the save then replaces the broken file.
                SetDefaults();
                SaveSettings();
            }
        }

        /// <summary>
        /// Writes every stored value under an output_config root, using the element names
        /// LoadSettings matches.
        /// </summary>
        public static void SaveSettings()
        {
            CreateSettingsDirectory();

            // The writer replaces any existing file. It is created outside the try, so an
            // exception from opening reaches the caller.
            var writer = new XmlTextWriter(SettingsPathWithFileName, Encoding.UTF8);
            try
            {
                writer.Formatting = Formatting.Indented;

                writer.WriteStartElement("output_config");

                writer.WriteStartElement("clipboard");
                // Enum ToString gives the member name, such as Embed, which is the form the
                // converters expect on load.
                writer.WriteAttributeString("value", ClipboardContentsSetting.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("privacy");
                writer.WriteAttributeString("value", PrivacySetting.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("category");
                writer.WriteAttributeString("value", Category);
                writer.WriteEndElement();

                writer.WriteStartElement("maxVideoLengthInSeconds");
                writer.WriteAttributeString("value", MaxVideoLengthInSeconds.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("maxVideoSizeInMegabytes");
                writer.WriteAttributeString("value", MaxVideoSizeInMegabytes.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("accessToken");
                writer.WriteAttributeString("value", AccessToken);
                writer.WriteEndElement();

                writer.WriteStartElement("refreshToken");
                writer.WriteAttributeString("value", RefreshToken);
                writer.WriteEndElement();

                writer.WriteStartElement("tokenExpiry");
                writer.WriteAttributeString("value", AccessTokenExpiry.ToString(DateTimeFormatInfo.InvariantInfo));
                writer.WriteEndElement();

                // Booleans are stored as 1 or 0 to match the == 1 checks in LoadSettings.
                int value = ClipboardHDTag ? 1 : 0;
                writer.WriteStartElement("HDTag");
                writer.WriteAttributeString("value", value.ToString());
                writer.WriteEndElement();

                value = ClipboardAutoplayTag ? 1 : 0;
                writer.WriteStartElement("AutoplayTag");
                writer.WriteAttributeString("value", value.ToString());
                writer.WriteEndElement();

                value = ClipboardLoopTag ? 1 : 0;
                writer.WriteStartElement("LoopTag");
                writer.WriteAttributeString("value", value.ToString());
                writer.WriteEndElement();

                value = ClipboardFullWindow ? 1 : 0;
                writer.WriteStartElement("FullWindow");
                writer.WriteAttributeString("value", value.ToString());
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Close();
            }
            catch (Exception)
            {
                // Save file is now corrupt. Delete it.
                writer.Close();
                // After this delete, the next LoadSettings finds no file and writes a fresh one.
                File.Delete(SettingsPathWithFileName);
            }
        }

        #region Helpers
        private static void CreateSettingsDirectory()
        {
            if (!Directory.Exists(_settingsDirectory))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(_settingsDirectory + "\\");
            }
        }

        private static ClipboardContents ConvertStringToClipboardContents(string clipboardSetting)
        {
            var contents = ClipboardContents.Url;
            // IsDefined matches names case-sensitively, so "embed" falls back to Url, while a null
            // name throws.
            if (Enum.IsDefined(typeof(ClipboardContents), clipboardSetting))
            {
                contents = (ClipboardContents)Enum.Parse(typeof(ClipboardContents), clipboardSetting, true);
            }

            return contents;
        }

        private static Privacy ConvertStringToPrivacy(string privacySetting)
        {
            // Same rule as above: an exact Privacy member name is parsed, and anything else
            // becomes Public.
            var privacy = Privacy.Public;
            if (Enum.IsDefined(typeof(Privacy), privacySetting))
            {
                privacy = (Privacy)Enum.Parse(typeof(Privacy), privacySetting, true);
            }

            return privacy;
        }

        private static void SetDefaults()
        {
            ClipboardContentsSetting = ClipboardContents.Url;
            PrivacySetting = Privacy.Public;
            // 15 × 60 = 900 seconds.
            MaxVideoLengthInSeconds = 15 * 60;
            // 256 × 8 = 2048 megabytes.
            MaxVideoSizeInMegabytes = 256 * 8;
            AccessToken = string.Empty;
            RefreshToken = string.Empty;
            // Set to the current local time on each reset.
            AccessTokenExpiry = DateTime.Now;
            ClipboardHDTag = false;
            ClipboardAutoplayTag = false;
            ClipboardLoopTag = false;
            ClipboardFullWindow = false;
        }
        #endregion Helpers
    }
}
