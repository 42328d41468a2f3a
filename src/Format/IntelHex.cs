/*
 * Parses an Intel HEX text file into an Image, which holds one flat byte array of every data byte
 * plus a list of ImageSection entries giving the start address and length of each contiguous run.
 * Read scans the file character by character. At each ':' it parses the count, offset, type, data
 * and checksum fields as hex pairs, checks that the record sums to zero, and then applies the
 * record by its type. Extended address records set base addresses that later data records add to
 * their offsets. The end-of-file record stores the collected bytes and is the only successful
 * exit. Write always reports an error and returns false.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace TachyonLink.Format
{
	abstract class ImageFormat
	{
		public abstract bool Read(string path, out Image outImage);
		public abstract bool Write(string path, Image image);
	}

	class IntelHex : ImageFormat
	{
		const int EOF = -1;
		public override bool Read(string path, out Image outImage)
		{
			using (StreamReader sr = new StreamReader(path, Encoding.ASCII))
			{
				outImage = new Image();
				uint lastRecordAddress = 0;
				ushort extendedLinearAddress = 0;
				ushort extendedSegmentAddress = 0;
				// The byte count is a single byte, so no record can carry more than 255 data
				// bytes, and this buffer always has room.
				byte[] data = new byte[255];
				int b = sr.Read();
				List<byte> allData = new List<byte>();
				while (b != EOF)
				{
					if (b == ':')
					{
						// Read main record parameters
						byte cc, checksum = 0;
						string byteCountText = "";
						// Each field is read as a fixed number of characters. If the file ends
						// early, the loop stops and the field text is left short.
						for (cc = 0; cc < 2; cc++)
						{
							b = sr.Read();
							if (b == EOF) break;
							byteCountText += (char)b;
						}
						if (!byte.TryParse(byteCountText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte byteCount))
						{
							Link.Error($"Parsing error while reading file '{path}'");
							return false;
						}
						// The checksum is kept as a byte, so every addition wraps modulo 256, as
						// the format requires.
						checksum += byteCount;
						string offsetText = "";
						for (cc = 0; cc < 4; cc++)
						{
							b = sr.Read();
							if (b == EOF) break;
							offsetText += (char)b;
						}
						if (!ushort.TryParse(offsetText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort recordLoadOffset))
						{
							Link.Error($"Parsing error while reading file '{path}'");

							return false;
						}
						// Both bytes of the offset count toward the checksum; an offset of 0x1234
						// adds 0x12 + 0x34 = 0x46.
						checksum += (byte)((byte)recordLoadOffset + (byte)(recordLoadOffset >> 8));
						string typeText = "";
						for (cc = 0; cc < 2; cc++)
						{
							b = sr.Read();
							if (b == EOF) break;
							typeText += (char)b;
						}
						if (!byte.TryParse(typeText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte recordType))
						{
							Link.Error($"Parsing error while reading file '{path}'");

							return false;
						}
						checksum += recordType;
						// Read data depending on record type
						for (byte i = 0; i < byteCount; i++)
						{
							// Read byte pair
							string dataText = "";
							for (byte j = 0; j < 2; j++)
							{
								b = sr.Read();
								if (b == EOF) break;
								dataText += (char)b;
							}
							if (!byte.TryParse(dataText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out data[i]))
							{
								Link.Error($"Parsing error while reading file '{path}'");
								return false;
							}
							checksum += data[i];
						}
						// Read checksum
						string checksumText = "";
						for (cc = 0; cc < 2; cc++)
						{
							b = sr.Read();
							if (b == EOF) break;
							checksumText += (char)b;
						}
						if (!byte.TryParse(checksumText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte recordChecksum))
						{
							Link.Error($"Parsing error while reading file '{path}'");

							return false;
						}
						checksum += recordChecksum;

						// Adding the record's own checksum byte must bring the wrapped sum to
						// exactly zero; any other value rejects the whole file.
						if (checksum != 0)
						{
							Link.Error("Bad checksum in hex file");
							return false;
						}

						EHexRecordType type = (EHexRecordType)recordType;
						switch (type)
						{
							case EHexRecordType.DATA:
								// The record's address is the linear base shifted up 16 bits, plus
								// the offset, plus the segment base times 16. For a linear base of
								// 0x0800 and an offset of 0x0010, the address is 0x08000010.
								uint recordAddress = ((uint)extendedLinearAddress << 16) + recordLoadOffset + (extendedSegmentAddress * 16u);
								// A new section starts whenever this record does not begin where
								// the previous data record ended, and also for the first data
								// record.
								if (recordAddress != lastRecordAddress || outImage.sections.Count == 0)
									outImage.sections.Add(new ImageSection(recordAddress, 0));
								for (byte i = 0; i < byteCount; i++)
								{
									// A section that reaches SectionMaxSize is split in the middle
									// of a record. The size grows byte by byte, so the split falls
									// on the first byte past SectionMaxSize.
									if (outImage.sections.Last().size >= outImage.SectionMaxSize)
										outImage.sections.Add(new ImageSection(recordAddress + i, 0));
									allData.Add(data[i]);
									outImage.sections.Last().size++;
								}
								// This end address is what the next data record must match to
								// continue the same section.
								lastRecordAddress = recordAddress + byteCount;
								break;
							case EHexRecordType.EXTENDED_LINEAR_ADDRESS:
								// The two data bytes form the upper address word, high byte first.
								extendedLinearAddress = (ushort)((data[0] << 8) | data[1]);
								break;
							case EHexRecordType.EXTENDED_SEGMENT_ADDRESS:
								extendedSegmentAddress = (ushort)((data[0] << 8) | data[1]);
								break;
							// Start address records pass the checksum test but do not change the
							// image.
							case EHexRecordType.START_SEGMENT_ADDRESS:
							case EHexRecordType.START_LINEAR_ADDRESS:
								break;
							case EHexRecordType.END_OF_FILE:
								outImage.data = allData.ToArray();
								return true;
							default:
								Link.Error("Error while parsing HEX file: Unsupported HEX record type: " + recordType.ToString("X2"));
								return false;
						}
					}
					// Characters outside records, such as line breaks, are read and skipped here.
					b = sr.Read();
				}
			}
			// This point is reached only when the stream ends before an end-of-file record
			// appears.
			Link.Error("Error while parsing HEX file: Unexpected end of file");
			return false;
		}
		public override bool Write(string path, Image image)
		{
			Link.Error("Writing HEX files is not supported");
			return false;
		}
	}
}
