using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace TachyonLink
{
    /// <summary>
    /// A flash image: a list of sections plus one contiguous data array that holds every section's
    /// bytes back to back, in section order.
    /// </summary>
    [Serializable]
    public class Image
    {
        public List<ImageSection> sections = new List<ImageSection>();
        public byte[] data;
        /// <summary>
        /// Null for a plain image; the 12-byte nonce when data is encrypted.
        /// </summary>
        public byte[] encryptionNonce;

        /// <summary>
        /// A section is split once it reaches this size, the 65535 bytes of one multi-block write.
        /// </summary>
        [XmlIgnore]
        public uint SectionMaxSize => 0xFFFF;

        [XmlIgnore]
        public uint TotalSize => (uint)sections.Sum(s => s.size);

        /// <summary>
        /// Returns a new image with this image's sections and data followed by other's; neither
        /// image is changed.
        /// </summary>
        public Image Append(Image other)
        {
            var result = new Image();
            foreach (var section in sections.Concat(other.sections))
                result.sections.Add(new ImageSection(section.address, section.size));
            result.data = data.Concat(other.data).ToArray();
            return result;
        }
    }
}
