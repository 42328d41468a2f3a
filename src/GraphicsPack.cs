using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace TachyonLink
{
    /// <summary>
    /// Represents a graphics pack for Tachyon enclosures.
    /// </summary>
    [Serializable]
    public class GraphicsPack
    {
        /// <summary>
        /// File extension(s) for graphics packs, without the catch-all filter.
        /// </summary>
        [XmlIgnore]
        public const string StrictFileFilter = "Tachyon Graphics Pack (*.tgpk)|*.tgpk";

        /// <summary>
        /// File extension(s) for graphics packs.
        /// </summary>
        [XmlIgnore]
        public const string FileFilter = StrictFileFilter + "|All Files(*.*)|*.*";

        /// <summary>
        /// The directory on the memory card used for storing graphics.
        /// </summary>
        [XmlIgnore]
        public const string GraphicsDirectory = @"\Graphics";

        /// <summary>
        /// The list of individual graphics.
        /// </summary>
        public Graphic[] graphics;

        /// <summary>
        /// The filename of the template that generated this pack.
        /// </summary>
        [XmlAttribute]
        public string template = "";

        /// <summary>
        /// This pack's purpose determines what added space is used for implementing various features,
        /// and thus what buffer size is required.
        /// </summary>
        [XmlAttribute]
        public EGraphicsPackType type = EGraphicsPackType.None;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GraphicsPack()
        {
            // Starts empty rather than null so Find and the copy constructor can iterate without a
            // null check.
            graphics = new Graphic[0];
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public GraphicsPack(GraphicsPack other)
        {
            template = other.template;
            // Each graphic is deep-copied through Graphic's copy constructor, so the new pack
            // shares no bitmaps with the source. A null graphics array or element throws.
            graphics = new Graphic[other.graphics.Length];
            type = other.type;
            for (int i = 0; i < other.graphics.Length; ++i)
                graphics[i] = new Graphic(other.graphics[i]);
        }

        /// <summary>
        /// Finds a graphic by the specified name in this gfx-pack.
        /// If no match is found the function will return null.
        /// </summary>
        public Graphic Find(string name)
        {
            // Returns the first match in array order when names are duplicated; comparison is
            // ordinal and case-sensitive.
            foreach (var graphic in graphics)
            {
                if (graphic.name == name)
                    return graphic;
            }
            return null;
        }

        /// <summary>
        /// Loads a GraphicsPack from an XML-serialized TGPK file.
        /// </summary>
        public static GraphicsPack Load(Stream s)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GraphicsPack));
            // DTDs are rejected and no resolver is set, so a pack file cannot pull in external
            // entities or documents while being read.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            // The reader is disposed after deserializing, but the stream passed in remains owned
            // by the caller.
            using (XmlReader reader = XmlReader.Create(s, settings))
                return (GraphicsPack)serializer.Deserialize(reader);
        }
    }
}
