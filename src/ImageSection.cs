using System;
using System.Xml.Serialization;

namespace TachyonLink
{
    /// <summary>
    /// One contiguous range of flash in an Image.
    /// </summary>
    [Serializable]
    public class ImageSection
    {
        [XmlAttribute] public uint address;
        [XmlAttribute] public uint size;

        public ImageSection() { }

        public ImageSection(uint address, uint size)
        {
            this.address = address;
            this.size = size;
        }

        /// <summary>
        /// The first address after the section.
        /// </summary>
        [XmlIgnore]
        public uint EndAddress => address + size;

        /// <summary>
        /// The last address inside the section.
        /// </summary>
        [XmlIgnore]
        public uint LastAddress => address + size - 1;
    }
}
