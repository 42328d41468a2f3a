using System;

namespace TachyonLink
{
    /// <summary>
    /// A descriptor whose first content byte is a value of the enum T.
    /// </summary>
    public class DescriptorEnum<T> : Descriptor where T : Enum
    {
        public DescriptorEnum(DESCRIPTOR id) : base(id) { }

        public override string ToString()
        {
            if (content == null || content.Length == 0)
                return null;
            return Enum.ToObject(typeof(T), content[0]).ToString();
        }
    }
}
