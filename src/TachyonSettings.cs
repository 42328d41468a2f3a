using System.IO;

namespace TachyonLink
{
    /// <summary>
    /// The device's settings, laid out by a firmware package: the common settings, then each
    /// profile in order.
    /// </summary>
    public class TachyonSettings
    {
        public Settings commonSettings;
        public Settings[] profiles;

        /// <summary>
        /// Starts from copies of the package's defaults, so changing one profile changes no other
        /// and not the package.
        /// </summary>
        public TachyonSettings(FirmwarePackage firmware)
        {
            commonSettings = new Settings(firmware.commonSettings);
            profiles = new Settings[firmware.profileCount];
            for (int i = 0; i < profiles.Length; i++)
                profiles[i] = new Settings(firmware.profileSettings);
        }

        public void SerializeBin(Stream s)
        {
            commonSettings.SerializeBin(s);
            foreach (var profile in profiles)
                profile.SerializeBin(s);
        }

        public void DeserializeBin(Stream s)
        {
            commonSettings.DeserializeBin(s);
            foreach (var profile in profiles)
                profile.DeserializeBin(s);
        }
    }
}
