/*
 * Describes a package loaded from XML that holds a program image, stock graphics, their address
 * layout and setting templates. BuildSettings makes a settings set seeded from the package and,
 * when given older settings, carries their values over. CreateGraphicsPackImage lays graphics out
 * at the allocator's addresses in one image, filling gaps in a custom pack from the stock pack.
 * GetImageWithGraphics appends that image to the package image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace TachyonLink
{
    [Serializable]
    public class FirmwarePackage
    {
        /// <summary>
        /// The filter strings use the file dialog format of description and pattern pairs. The
        /// strict one allows only package files.
        /// </summary>
        [XmlIgnore]
        public const string StrictFileFilter = "Tachyon Firmware Package (*.tfpk)|*.tfpk";
        [XmlIgnore]
        public const string FileFilter = "Tachyon Firmware Package (*.tfpk)|*.tfpk|All Files (*.*)|*.*";
        [XmlIgnore]
        public const string FWDirectory = "\\Firmware";
        [XmlIgnore]
        public const string FileExtension = ".tfpk";

        [XmlAttribute]
        public string name;
        public string[] compatibleHardware;

        public GraphicsPack originalGrapics;
        public Allocator graphicsAllocator;
        public Settings commonSettings;
        public Settings profileSettings;
        public int profileCount;
        public Image image;

        public static FirmwarePackage Load(Stream s)
        {
            var serializer = new XmlSerializer(typeof(FirmwarePackage));
            return (FirmwarePackage)serializer.Deserialize(s);
        }

        public TachyonSettings BuildSettings(TachyonSettings other = null)
        {
            var result = new TachyonSettings(this);
            if (other != null)
            {
                result.commonSettings.PopulateFrom(other.commonSettings);
                // Only profiles that both sides have are copied. With profileCount 4 and two old
                // profiles, profiles 0 and 1 are carried over, and 2 and 3 keep the package
                // values.
                int cnt = Math.Min(profileCount, other.profiles.Length);
                for (int i = 0; i < cnt; i ++)
                {
                    result.profiles[i].PopulateFrom(other.profiles[i]);
                }
            }
            return result;
        }

        public Image GetImageWithGraphics()
        {
            // Without a stock graphics pack, the package image is returned alone.
            if (originalGrapics != null)
            {
                return image.Append(CreateGraphicsPackImage());
            }
            return image;
        }

        public Image CreateGraphicsPackImage(GraphicsPack customGP = null)
        {
            var result = new Image();

            var gp = customGP ?? originalGrapics;

            var missing = new List<string>();
            var data = new List<byte>();

            foreach (var entry in graphicsAllocator.allocations)
            {
                string name = entry.Key;
                int addr = entry.Value;
                int size;

                // The name gtype is not a graphic. It reserves one byte that holds the pack's
                // type.
                if (name == "gtype")
                {
                    size = 1;
                    data.Add((byte)gp.type);
                }
                else
                {

                    var graphic = gp.Find(name);
                    if (graphic == null)
                    {
                        // Falls back to the stock graphic and records the name for the warning
                        // below.
                        graphic = originalGrapics.Find(name);
                        missing.Add(name);
                    }

                    if (graphic == null)
                    {
                        Link.Error($"Graphic '{name}' could not be found in neither stock or custom graphics pack.");
                        return null;
                    }

                    size = graphic.GetTotalSize();
                    data.AddRange(graphic.ToTachyonFormat());
                }


                // Data is appended back to back, so a section grows only when this address equals
                // the last section's EndAddress. If a section ends at 0x120, an entry at 0x120 of
                // size 0x10 extends it by 0x10, while an entry at 0x200 opens a new section.
                if (result.sections.Count > 0 && result.sections.Last().EndAddress == addr)
                {
                    result.sections.Last().size += (uint)size;
                }
                else
                {
                    result.sections.Add(new ImageSection((uint)addr, (uint)size));
                }
            }

            result.data = data.ToArray();

            if (missing.Count > 0)
            {
                string message = missing.Count + " graphic(s) were missing from the graphics pack and were replaced by stock graphics:";
                foreach (var entry in missing)
                {
                    message += "\r\n    " + entry;
                }
                Link.Warning(message);
            }

            return result;
        }
    }
}
