using System;
using System.IO;

namespace TachyonLink
{
    /// <summary>
    /// One group of named settings in the order the firmware package defines them. In a firmware
    /// package the values are the defaults.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public SSetting[] settings = new SSetting[0];

        public Settings() { }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public Settings(Settings other)
        {
            settings = (SSetting[])other.settings.Clone();
        }

        /// <summary>
        /// Takes the value that other holds under the same name; settings other lacks keep theirs.
        /// </summary>
        public void PopulateFrom(Settings other)
        {
            for (int i = 0; i < settings.Length; i++)
                foreach (var setting in other.settings)
                    if (setting.name == settings[i].name)
                        settings[i].value = setting.value;
        }

        /// <summary>
        /// Writes each value little-endian in its size, in order.
        /// </summary>
        public void SerializeBin(Stream s)
        {
            foreach (var setting in settings)
                s.Write(BitConverter.GetBytes(setting.value), 0, setting.size);
        }

        public void DeserializeBin(Stream s)
        {
            for (int i = 0; i < settings.Length; i++)
            {
                byte[] bytes = new byte[4];
                s.Read(bytes, 0, settings[i].size);
                settings[i].value = BitConverter.ToInt32(bytes, 0);
            }
        }
    }
}
