/*
 * Tests the file formats and helpers that run without a device: Intel HEX parsing into image
 * sections, the ChaCha20 cipher, and XML round trips of the allocator and the settings file. The
 * hex tests build records with Record and pass them through ReadHex. They then check the sections
 * and the flat data that the reader returns, and read errors through the static Link.OnError hook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using TachyonLink;
using TachyonLink.Format;
using Xunit;

public class FormatTests
{
	/// <summary>
	/// Builds one Intel HEX line from the count, the big-endian 16-bit address, the type and the
	/// data, then appends the two's-complement checksum so that all bytes sum to zero mod 256; a
	/// byte sum of 0x1F3 gives a checksum of 0x0D.
	/// </summary>
	static string Record(int address, EHexRecordType type, params byte[] data)
	{
		var bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
		bytes.AddRange(data);
		bytes.Add(unchecked((byte)-bytes.Sum(b => b)));
		return ":" + BitConverter.ToString(bytes.ToArray()).Replace("-", "");
	}

	/// <summary>
	/// The reader takes a path, so the records go through a real temporary file. The error handler
	/// is replaced on every call, so messages land in the list passed to this call.
	/// </summary>
	static bool ReadHex(IEnumerable<string> records, out Image image, List<string> errors)
	{
		string path = Path.GetTempFileName();
		File.WriteAllLines(path, records);
		Link.OnError = errors.Add;
		bool ok = new IntelHex().Read(path, out image);
		File.Delete(path);
		return ok;
	}

	[Fact]
	public void IntelHexReadsSectionsAndData()
	{
		byte[] a = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
		var records = new[]
		{
			Record(0x0000, EHexRecordType.DATA, a.Take(16).ToArray()),
			Record(0x0010, EHexRecordType.DATA, a.Skip(16).ToArray()),
			Record(0, EHexRecordType.EXTENDED_LINEAR_ADDRESS, 0x00, 0x01),
			Record(0x0000, EHexRecordType.DATA, 0xDE, 0xAD, 0xBE, 0xEF),
			Record(0, EHexRecordType.END_OF_FILE),
		};
		Assert.True(ReadHex(records, out Image image, new List<string>()));
		// The two contiguous records merge into one 32-byte section at 0. The extended linear
		// address 0x0001 moves the next record to 0x10000, which starts a second section.
		Assert.Equal(new[] { (0x0u, 32u), (0x10000u, 4u) }, image.sections.Select(s => (s.address, s.size)));
		Assert.Equal(a.Concat(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }), image.data);

		var errors = new List<string>();
		// Overwrites the last two hex digits, which are the second record's checksum, with zero;
		// the reader rejects the record and reports a single error.
		records[1] = records[1].Substring(0, records[1].Length - 2) + "00";
		Assert.False(ReadHex(records, out image, errors));
		Assert.Equal(new[] { "Bad checksum in hex file" }, errors);
	}

	[Fact]
	public void IntelHexSplitsSectionsWithinOneMultiBlockWrite()
	{
		// 4097 records of 16 bytes: the split falls on the last byte of record 4095.
		byte[] block = Enumerable.Repeat((byte)0x5A, 16).ToArray();
		var records = Enumerable.Range(0, 4096).Select(i => Record(i * 16, EHexRecordType.DATA, block)).ToList();
		records.Add(Record(0, EHexRecordType.EXTENDED_LINEAR_ADDRESS, 0x00, 0x01));
		records.Add(Record(0x0000, EHexRecordType.DATA, block));
		records.Add(Record(0, EHexRecordType.END_OF_FILE));
		Assert.True(ReadHex(records, out Image image, new List<string>()));
		// The 65552 contiguous bytes split into a 65535-byte section and a second section with the
		// remaining 17 bytes, while the flat data keeps all 4097 × 16 bytes.
		Assert.Equal(new[] { (0x0u, 65535u), (0xFFFFu, 17u) }, image.sections.Select(s => (s.address, s.size)));
		Assert.Equal(4097 * 16, image.data.Length);
	}

	[Fact]
	public void ChaCha20MatchesRfc7539()
	{
		byte[] keyBytes = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
		var key = new Key256(Enumerable.Range(0, 8).Select(i => BitConverter.ToUInt32(keyBytes, i * 4)).ToArray());
		byte[] nonce = { 0, 0, 0, 0, 0, 0, 0, 0x4a, 0, 0, 0, 0 };
		byte[] plain = Encoding.ASCII.GetBytes("Ladies and Gentlemen of the class of '99: If I could offer you only one tip for the future, sunscreen would be it.");
		byte[] encrypted = ChaCha20.EncryptBytes(plain, key, nonce, 1);
		Assert.Equal("6E2E359A2568F98041BA0728DD0D6981E97E7AEC1D4360C20A27AFCCFD9FAE0BF91B65C5524733AB8F593DABCD62B3571639D624E65152AB8F530C359F0861D807CA0DBF500D6A6156A38E088A22B65E52BC514D16CCF806818CE91AB77937365AF90BBF74A35BE6B40B8EEDF2785E42874D",
			BitConverter.ToString(encrypted).Replace("-", ""));
		// Applying the same key, nonce and counter to the ciphertext restores the plaintext,
		// because the keystream is XORed both ways.
		Assert.Equal(plain, ChaCha20.EncryptBytes(encrypted, key, nonce, 1));
	}

	[Fact]
	public void AllocatorRoundTripsThroughXmlAndMatchesOneWay()
	{
		var allocator = new Allocator();
		allocator.allocations.Add("gtype", 0x4000);
		allocator.allocations.Add("logo", 0x4001);
		var serializer = new XmlSerializer(typeof(Allocator));
		var stream = new MemoryStream();
		serializer.Serialize(stream, allocator);
		stream.Position = 0;
		var read = (Allocator)serializer.Deserialize(stream);
		Assert.Equal(allocator.allocations.ToList(), read.allocations.ToList());

		read.allocations.Add("icons", 0x4013);
		// The assertions show that a match allows the argument to hold extra entries, but not to
		// lack an entry or map a name to another address; null does not match.
		Assert.True(allocator.IsMatchFor(read));
		Assert.False(read.IsMatchFor(allocator));
		read.allocations["logo"] = 0x4002;
		Assert.False(allocator.IsMatchFor(read));
		Assert.False(allocator.IsMatchFor(null));
	}

	[Fact]
	public void AppSettingsReplacesUnreadableFileWithDefaults()
	{
		// Overwrites the settings file at its real path with unparseable text. Load then rewrites
		// the file with the default values.
		File.WriteAllText(AppSettings.AppSettingsPath, "not xml");
		AppSettings.Load();
		using (var stream = File.OpenRead(AppSettings.AppSettingsPath))
		{
			var saved = (AppSettings)new XmlSerializer(typeof(AppSettings)).Deserialize(stream);
			Assert.Equal(6000, saved.TimeoutMs);
			Assert.True(saved.VerifyAfterUpload);
		}
	}
}
