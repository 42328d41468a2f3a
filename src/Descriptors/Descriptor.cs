namespace TachyonLink
{
    /// <summary>
    /// One piece of device identity read with CMD_GETDESCRIPTORS, keyed by its ID.
    /// </summary>
    public abstract class Descriptor
    {
        public DESCRIPTOR id;
        /// <summary>
        /// The raw bytes the device sent; null until content is set.
        /// </summary>
        public byte[] content;

        protected Descriptor(DESCRIPTOR id)
        {
            this.id = id;
        }

        public void SetContent(byte[] content)
        {
            this.content = content;
        }

        public void Clear()
        {
            content = null;
        }

        /// <summary>
        /// The descriptor as text, or null while it has no content.
        /// </summary>
        public abstract override string ToString();
    }
}
