/*
 * Holds YouTube output choices and tokens in static properties and persists part of them.
 * LoadSettings reads privacy, category, refresh token and expiry from an XML file in the settings
 * directory, and the access token from the credential store under that directory's name;
 * SaveSettings writes the same values back. A failed read resets the defaults and rewrites the
 * file, and a failed write deletes the file so the next load starts over.
 */
using PluginCommon.Utils;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using YouTube.Library;

namespace YouTube
{
	/// <summary>
	/// Process-wide settings. SettingsDirectory must be set before calling LoadSettings or
	/// SaveSettings. Title, Description, Keywords and the clipboard settings are never written to the
	/// file and last only in memory.
	/// </summary>
	internal static class YouTubeUserSettings
	{
		public enum ClipboardContents
		{
			Url,
			Embed
		};

		private const string SettingsFileName = "YouTubeOutputSettingsV3.xml";

		/// <summary>
		/// Serialises SaveSettings so concurrent calls write the file one at a time.
		/// </summary>
		private static readonly object saveLock;

		/// <summary>
		/// Set when a failed save could not delete its file; it makes the next LoadSettings rewrite
		/// the file before reading it.
		/// </summary>
		private static bool SettingsDeleteFailed;

		private static string _settingsDirectory;

		public static string Title { get; set; }

		public static string Description { get; set; }

		public static string Keywords { get; set; }

		public static string Category { get; set; }

		public static Privacy PrivacySetting { get; set; }

		public static string AccessToken { get; set; }

		public static string RefreshToken { get; set; }

		public static DateTime AccessTokenExpiry { get; set; }

		public static ClipboardContents ClipboardContentsSetting { get; set; }

		public static bool ClipboardHDTag { get; set; }

		public static bool ClipboardAutoplayTag { get; set; }

		public static bool ClipboardLoopTag { get; set; }

		public static bool ClipboardFullWindow { get; set; }

		private static string SettingsPathWithFileName => _settingsDirectory + "\\" + SettingsFileName;

		public static string SettingsDirectory
		{
			set
			{
				_settingsDirectory = value;
			}
		}

		static YouTubeUserSettings()
		{
			saveLock = new object();
			SettingsDirectory = string.Empty;

			SetDefaults();
		}

		public static void LoadSettings()
		{
			CreateSettingsDirectory();
			// A missing file, or one left behind by a failed save, is first rewritten from the
			// current in-memory values, so the read below starts from a file this class wrote.
			if (!File.Exists(SettingsPathWithFileName) || SettingsDeleteFailed)
			{
				SaveSettings();
			}
			try
			{
				// A null XmlResolver keeps the reader from resolving external entities or DTDs.
				XmlReaderSettings readerSettings = new() { XmlResolver = null };
				using XmlReader xmlReader = XmlReader.Create(SettingsPathWithFileName, readerSettings);
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					// Elements are matched by name at any depth and unknown names are skipped; a
					// missing value attribute leaves Category or RefreshToken null.
					switch (xmlReader.Name)
					{
						case "privacy":
							PrivacySetting = ConvertStringToPrivacy(xmlReader.GetAttribute("value"));
							break;
						case "category":
							Category = xmlReader.GetAttribute("value");
							break;
						case "refreshToken":
							RefreshToken = xmlReader.GetAttribute("value");
							break;
						case "tokenExpiry":
							// Parsed with the invariant culture to match the invariant format
							// SaveSettings writes.
							AccessTokenExpiry = DateTime.Parse(xmlReader.GetAttribute("value"), DateTimeFormatInfo.InvariantInfo);
							break;
					}
				}

				// The access token is kept in the credential store, keyed by the settings
				// directory, not in the XML file.
				AccessToken = new CredentialManager().ReadCredential(_settingsDirectory).Password;
			}
			catch (Exception ex)
			{
				YouTubeLogger.Log(ex.Message);
				// Any read failure resets privacy, tokens and expiry, then writes them back over
				// the unreadable file.
				SetDefaults();
				SaveSettings();
			}
		}

		public static void SaveSettings()
		{
			CreateSettingsDirectory();
			lock (saveLock)
			{
				try
				{
					// Cleared up front; it is set again only if this attempt fails and its file
					// cannot be deleted.
					SettingsDeleteFailed = false;
					using (XmlTextWriter xmlTextWriter = new(SettingsPathWithFileName, Encoding.UTF8)
					{
						Formatting = Formatting.Indented
					})
					{
						xmlTextWriter.WriteStartElement("output_config");
						xmlTextWriter.WriteStartElement("privacy");
						xmlTextWriter.WriteAttributeString("value", PrivacySetting.ToString());
						xmlTextWriter.WriteEndElement();

						xmlTextWriter.WriteStartElement("category");
						xmlTextWriter.WriteAttributeString("value", Category);
						xmlTextWriter.WriteEndElement();
						xmlTextWriter.WriteStartElement("refreshToken");
						xmlTextWriter.WriteAttributeString("value", RefreshToken);
						xmlTextWriter.WriteEndElement();
						xmlTextWriter.WriteStartElement("tokenExpiry");
						xmlTextWriter.WriteAttributeString("value", AccessTokenExpiry.ToString(DateTimeFormatInfo.InvariantInfo));
						xmlTextWriter.WriteEndElement();
						xmlTextWriter.WriteEndElement();
					}
					// An empty access token is written too, so that a cleared sign-in replaces the
					// stored token.
					Credential credential = new(_settingsDirectory, "YouTube_Token", AccessToken, Credential.PersistenceType.LocalComputer);
					new CredentialManager().WriteCredential(credential);
				}
				catch (Exception ex)
				{
					YouTubeLogger.Log(ex.Message);
					try
					{
						// Removes a partly written file so the next LoadSettings finds none and
						// writes it afresh.
						File.Delete(SettingsPathWithFileName);
					}
					catch (Exception ex2)
					{
						YouTubeLogger.Log("Unable to delete settings: " + ex2.Message);
						SettingsDeleteFailed = true;
					}
				}
			}
		}

		private static void CreateSettingsDirectory()
		{
			if (!Directory.Exists(_settingsDirectory))
			{
				Directory.CreateDirectory(_settingsDirectory + "\\");
			}
		}

		private static Privacy ConvertStringToPrivacy(string privacySetting)
		{
			Privacy privacy = Privacy.Public;
			// Enum.IsDefined matches the name exactly, so any other string, including a different
			// casing, leaves Public.
			if (Enum.IsDefined(typeof(Privacy), privacySetting))
			{
				privacy = (Privacy)Enum.Parse(typeof(Privacy), privacySetting, ignoreCase: true);
			}
			return privacy;
		}

		private static void SetDefaults()
		{
			PrivacySetting = Privacy.Public;
			AccessToken = string.Empty;
			RefreshToken = string.Empty;
			AccessTokenExpiry = DateTime.Now;
		}
	}
}
