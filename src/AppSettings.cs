/*
 * Holds the application's options in one shared static instance that starts with the field
 * defaults, and reads or writes it as XML in AppSettings.xml, a path relative to the working
 * directory. Load replaces the instance from the file when it can; otherwise it writes the current
 * instance out, so a missing or unreadable file ends up rewritten.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace TachyonLink
{
    [Serializable]
    public class AppSettings
    {
        [XmlIgnore]
        public const string AppSettingsPath = "AppSettings.xml";

        [XmlIgnore]
        public static AppSettings Settings { get; private set; } = new AppSettings();

        public bool SkipConfirmations = false;
        public bool DontLoadDescriptorsOnConnect = false;
        public bool DontRefreshDescriptorsAfterFlash = false;
        public bool CheckForUpdatesOnConnect = true;
        public bool DontFlashGraphicsOnFWUpdate = false;
        public bool DiscardSettingsOnFWUpdate = false;
        
        public int InitialBaudrate = 115200;
        public int TimeoutMs = 6000;
        public bool VerifyAfterUpload = true;
        
        public bool DeveloperMode = false;

        public static void Load()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AppSettings));
            if (File.Exists(AppSettingsPath))
            {
                using (FileStream fileStream = new FileStream(AppSettingsPath, FileMode.Open))
                {
                    try
                    {
                        // Any deserialization failure is swallowed. Control then falls through to
                        // Save once the read stream is closed, which overwrites the bad file with
                        // the current settings.
                        Settings = ((AppSettings)xmlSerializer.Deserialize(fileStream));
                        return;
                    }
                    catch
                    { }
                }
            }

            Save();
        }

        public static void Save()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AppSettings));
            // FileMode.Create truncates an existing file.
            using (FileStream fileStream = new FileStream(AppSettingsPath, FileMode.Create))
            {
                xmlSerializer.Serialize(fileStream, Settings);
            }
        }
    }
}
