using System.Text;

namespace TachyonLink
{
    /// <summary>
    /// A descriptor whose content is ASCII text.
    /// </summary>
    public class DescriptorString : Descriptor
    {
        public DescriptorString(DESCRIPTOR id) : base(id) { }

        public override string ToString()
        {
            return content == null ? null : Encoding.ASCII.GetString(content);
        }
    }
}
