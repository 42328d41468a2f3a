using System;

namespace TachyonLink
{
    /// <summary>
    /// A descriptor the tool does not interpret; its text is the content in hex.
    /// </summary>
    public class DescriptorBinary : Descriptor
    {
        public DescriptorBinary(byte id) : base((DESCRIPTOR)id) { }

        public override string ToString()
        {
            return content == null ? null : BitConverter.ToString(content);
        }
    }
}
