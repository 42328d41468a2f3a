using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TachyonLink
{
    /// <summary>
    /// Represents a monochrome image, a set of images or a monochrome font.
    /// </summary>
    [Serializable]
    public class Graphic
    {
        /// <summary>
        /// The name of the graphic.
        /// </summary>
        [XmlAttribute]
        public string name;

        /// <summary>
        /// The width in pixels of the bitmap.
        /// </summary>
        [XmlAttribute]
        public int width;

        /// <summary>
        /// The height in pixels of the bitmap.
        /// </summary>
        [XmlAttribute]
        public int height;

        /// <summary>
        /// The type of the graphic.
        /// </summary>
        [XmlAttribute]
        public EGraphicType type;

        /// <summary>
        /// The space in pixels between letters.
        /// </summary>
        [XmlAttribute]
        public int spacing;

        /// <summary>
        /// The bitmap image data.
        /// </summary>
        public byte[] bitmap;

        /// <summary>
        /// The number of bytes comprising the bitmap.
        /// </summary>
        public int Bytecount { get { return GetBytecount(width, height); } }

        /// <summary>
        /// Number of individual elements in the graphic. Useful for images arrays or fonts.
        /// </summary>
        [XmlAttribute]
        public int elements = 1;

        /// <summary>
        /// Number of columns if the graphic has multiple elements.
        /// </summary>
        [XmlAttribute]
        public int columns = 1;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Graphic() { }

        /// <summary>
        /// Initializes a graphic with the specified width, height and number of elements.
        /// Bitmap content will be default-initialized.
        /// </summary>
        public Graphic(string name, int width, int height, int elements = 1)
        {
            this.name = name;
            this.width = width;
            this.height = height;
            this.elements = elements;
            // Element bitmaps are laid out consecutively, each Bytecount bytes long.
            bitmap = new byte[GetBytecount(width, height) * elements];
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public Graphic(Graphic other)
        {
            name = other.name;
            width = other.width;
            height = other.height;
            elements = other.elements;
            columns = other.columns;
            type = other.type;
            spacing = other.spacing;
            if (other.bitmap != null)
            {
                // A fresh array is allocated so edits to the copy never change the source bitmap.
                bitmap = new byte[other.bitmap.Length];
                other.bitmap.CopyTo(bitmap, 0);
            }
            else
                bitmap = new byte[other.Bytecount * other.elements];
        }

        /// <summary>
        /// Computes and returns the number of bytes defined by the specified width and height.
        /// </summary>
        public static int GetBytecount(int width, int height)
        {
            // A 5x3 bitmap has 15 bits, giving (15+7)/8 = 2 bytes.
            return (width * height + 7) / 8; // Add 7 to round up.
        }

        /// <summary>
        /// Gets the pixel data at the specified index.
        /// </summary>
        public int GetPixel(int i)
        {
            // Pixels are packed MSB first, row-major, eight per byte, so pixel 0 is bit 7 of byte
            // 0 and pixel 9 is bit 6 of byte 1. No bounds check is made here.
            int byteIndex = i / 8;
            int bitIndex = i % 8;
            return (bitmap[byteIndex] >> (7 - bitIndex)) & 1;
        }

        /// <summary>
        /// Sets the pixel at the specified index.
        /// </summary>
        public void SetPixel(int i, int value)
        {
            int byteIndex = i / 8;
            int bitIndex = i % 8;
            // Mask for the target bit; the pixel is cleared and then set only for a nonzero value,
            // so any nonzero value stores 1.
            byte newByte = (byte)(0x80 >> bitIndex);
            bitmap[byteIndex] = (byte)((bitmap[byteIndex] & ~newByte) | (value != 0 ? newByte : 0));
        }

        /// <summary>
        /// Gets the pixel value of the specified GraphicPixel.
        /// </summary>
        public int GetPixel(GraphicPixel pixel)
        {
            // Each element occupies Bytecount*8 bits, so elements start on byte boundaries with
            // padding bits after each. For a 5x3 element, Bytecount is 2 and element 1 starts at
            // bit 16, not 15.
            return GetPixel(width * pixel.y + pixel.x + Bytecount * 8 * pixel.element);
        }

        /// <summary>
        /// Sets the pixel value at the specified GraphicPixel.
        /// </summary>
        public void SetPixel(GraphicPixel pixel, int value)
        {
            SetPixel(width * pixel.y + pixel.x + Bytecount * 8 * pixel.element, value);
        }

        /// <summary>
        /// Checks if the specified pixel is within the bounds of the image.
        /// </summary>
        public bool ContainsPixel(GraphicPixel pixel)
        {
            return pixel.x >= 0 && pixel.x < width && pixel.y >= 0 && pixel.y < height && 
                pixel.element >=0 && pixel.element < elements;
        }

        /// <summary>
        /// Splits the specified element into the row and column its at.
        /// </summary>
        public void GetRowAndColumn(int element, out int row, out int column)
        {
            row = element / columns;
            column = element % columns;
        }

        /// <summary>
        /// Returns the number of rows.
        /// </summary>
        public int Rows()
        {
            // Ceiling division: 10 elements in 4 columns give 3 rows. Zero columns throws
            // DivideByZeroException, here and in GetRowAndColumn.
            return (elements + columns - 1) / columns;
        }

        /// <summary>
        /// Computes and returns the total length in bytes of the command to send this graphic
        /// over the Tachyon Link USB protocol.
        /// </summary>
        public int GetTotalSize()
        {
            switch (type)
            {
                case EGraphicType.Image:
                    // Width and height bytes precede the bitmap; image arrays repeat this two-byte
                    // header for every element.
                    return 2 + Bytecount;
                case EGraphicType.ImageArray:
                    return (2 + Bytecount) * elements;
                case EGraphicType.Font:
                    // Fonts carry one three-byte header (width, height, spacing) followed by all
                    // elements' bitmaps back to back.
                    return 3 + Bytecount * elements;
                default:
                    // Unknown types report size 0, while ToTachyonFormat throws for them after
                    // allocating an empty buffer.
                    return 0;
            }
        }

        /// <summary>
        /// Creates a buffer formatted for sending this graphic over the Tachyon Link USB protocol.
        /// </summary>
        public byte[] ToTachyonFormat()
        {
            byte[] buffer = new byte[GetTotalSize()];
            switch (type)
            {
                case EGraphicType.Image:
                case EGraphicType.ImageArray:
                    // Uses elements, so a plain Image with more than one element would index past
                    // the buffer sized for a single element.
                    for (int i = 0; i < elements; ++i)
                    {
                        int offset = i * (Bytecount + 2);
                        // Width and height are truncated to a byte, so values above 255 wrap in
                        // the header.
                        buffer[offset] = (byte)width;
                        buffer[offset + 1] = (byte)height;
                        for (int j = 0; j < Bytecount; ++j)
                        {
                            buffer[offset + 2 + j] = bitmap[i * Bytecount + j];
                        }
                    }
                    break;
                case EGraphicType.Font:
                    buffer[0] = (byte)width;
                    buffer[1] = (byte)height;
                    buffer[2] = (byte)spacing;
                    // Requires bitmap.Length to be exactly Bytecount*elements; a longer bitmap
                    // throws here.
                    bitmap.CopyTo(buffer, 3);
                    break;
                default:
                    throw new InvalidEnumArgumentException();
            }
            return buffer;
        }
    }
}
