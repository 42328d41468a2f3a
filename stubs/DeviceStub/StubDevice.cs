// Stand-in for the device: answers the serial protocol the way src/Link.cs speaks it, byte for
// byte, and holds real state (flash bytes, mode, EEPROM bytes). Not the device's firmware.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TachyonLink.Stubs
{
	public class StubDevice
	{
		/// <summary>
		/// 24-bit address space, erased (0xFF). Writes clear bits only, as on real flash.
		/// </summary>
		public byte[] flash = Enumerable.Repeat(Link.BlankByte, 1 << 24).ToArray();
		/// <summary>
		/// The settings bytes last written; GETSETTINGS sends them back.
		/// </summary>
		public byte[] eeprom = new byte[0];
		public bool bootMode;
		public uint pageSize = 128;
		public Key256 key = ParseKey("000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f");
		public uint graphicsAddress = 0x4000;
		/// <summary>
		/// Descriptors sent as they are; DESCR_INSTALLEDGRAPHICS is read from the pack type byte at
		/// graphicsAddress.
		/// </summary>
		public Dictionary<byte, byte[]> descriptors = new Dictionary<byte, byte[]>
		{
			{ (byte)DESCRIPTOR.DESCR_HWVER, Encoding.ASCII.GetBytes("TachyonHW-1") },
			{ (byte)DESCRIPTOR.DESCR_BOOTVER, Encoding.ASCII.GetBytes("TachyonBoot-1.0.0") },
			{ (byte)DESCRIPTOR.DESCR_FWVER, Encoding.ASCII.GetBytes("SampleFirmware-1.0.0") },
			{ 0x20, new byte[] { 0x01, 0x23, 0x45, 0x67 } },
		};
		public int commandsHandled;

		uint readAddress;
		Stream input, output;

		public static Key256 ParseKey(string hex)
		{
			byte[] bytes = ParseHex(hex);
			var words = new UInt32[8];
			for (int i = 0; i < 8; i++)
				words[i] = BitConverter.ToUInt32(bytes, i * 4);
			return new Key256(words);
		}

		public static byte[] ParseHex(string hex)
		{
			return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
		}

		/// <summary>
		/// CRC-8/SMBUS: polynomial 0x07, initial value 0, no reflection, no final XOR.
		/// </summary>
		public static byte Crc8(byte[] data, uint offset, uint length)
		{
			byte crc = 0;
			for (uint i = offset; i < offset + length; i++)
			{
				crc ^= data[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x07 : crc << 1);
			}
			return crc;
		}

		/// <summary>
		/// Serves the device end of the serial line until it closes.
		/// </summary>
		public void Run(string port)
		{
			using (input = new FileStream(port, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
			using (output = new FileStream(port, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
			{
				try
				{
					int b;
					while ((b = input.ReadByte()) != -1)
						Handle((CMD)b);
				}
				catch (IOException) { }
			}
		}

		void Handle(CMD cmd)
		{
			commandsHandled++;
			if (cmd == CMD.CMD_START)
			{
				Send(bootMode ? RESP.RESP_HANDSHAKE_BOOT : RESP.RESP_HANDSHAKE_APP);
				return;
			}
			if (cmd == CMD.CMD_EXIT)
			{
				Send(RESP.RESP_OK);
				return;
			}
			if (!Enum.IsDefined(typeof(CMD), cmd))
			{
				Send(RESP.RESP_UNDEFINED);
				return;
			}
			bool bootOnly = cmd == CMD.CMD_ERASEFLASHPAGE || cmd == CMD.CMD_WRITEFLASH || cmd == CMD.CMD_WRITEFLASHENC || cmd == CMD.CMD_EEWIPE;
			if ((bootOnly && !bootMode) || (cmd == CMD.CMD_WRITEGRAPHICS && bootMode))
			{
				Send(RESP.RESP_INVALID);
				return;
			}
			Send(RESP.RESP_ACK);
			switch (cmd)
			{
				case CMD.CMD_SETADDR:
					readAddress = Read24();
					break;
				case CMD.CMD_READFLASH:
					byte length = Read();
					Send(RESP.RESP_ACK);
					Send(flash.Skip((int)readAddress).Take(length).ToArray());
					readAddress += length;
					break;
				case CMD.CMD_WRITEFLASH:
					uint address = Read24();
					Send(RESP.RESP_ACK);
					WriteFlash(address, ReceiveBlocks());
					break;
				case CMD.CMD_WRITEFLASHENC:
					byte[] envar = ReadBytes(16);
					Send(RESP.RESP_ACK);
					address = Read24();
					Send(RESP.RESP_ACK);
					byte[] nonce = envar.Skip(4).ToArray();
					WriteFlash(address, ChaCha20.EncryptBytes(ReceiveBlocks(), key, nonce, BitConverter.ToUInt32(envar, 0)));
					break;
				case CMD.CMD_WRITEGRAPHICS:
					WriteFlash(graphicsAddress, ReceiveBlocks());
					break;
				case CMD.CMD_GETCRC8:
					address = Read24();
					Send(RESP.RESP_ACK);
					uint crcLength = Read24();
					Send(RESP.RESP_ACK);
					Send(Crc8(flash, address, crcLength));
					break;
				case CMD.CMD_ERASEFLASHPAGE:
					byte start = Read(), count = Read();
					Send(RESP.RESP_ACK);
					for (uint i = start * pageSize; i < (start + count) * pageSize; i++)
						flash[i] = Link.BlankByte;
					break;
				case CMD.CMD_EEWIPE:
					for (int i = 0; i < eeprom.Length; i++)
						eeprom[i] = Link.BlankByte;
					break;
				case CMD.CMD_SWITCHMODE_BOOT:
				case CMD.CMD_SWITCHMODE_APP:
					// Answered with the new mode's byte instead of a status byte.
					bootMode = cmd == CMD.CMD_SWITCHMODE_BOOT;
					Send(bootMode ? RESP.RESP_HANDSHAKE_BOOT : RESP.RESP_HANDSHAKE_APP);
					return;
				case CMD.CMD_GETDESCRIPTORS:
					var all = descriptors.ToList();
					all.Add(new KeyValuePair<byte, byte[]>((byte)DESCRIPTOR.DESCR_INSTALLEDGRAPHICS, new[] { flash[graphicsAddress] }));
					Send((byte)all.Count);
					foreach (var descriptor in all)
					{
						Send(descriptor.Key, (byte)descriptor.Value.Length);
						Send(descriptor.Value);
					}
					break;
				case CMD.CMD_DIAG:
					// Diagnostic data: the mode byte, commands handled and EEPROM bytes in use
					// (little-endian 16-bit each).
					Send(5, (byte)(bootMode ? RESP.RESP_HANDSHAKE_BOOT : RESP.RESP_HANDSHAKE_APP));
					Send(BitConverter.GetBytes((ushort)commandsHandled));
					Send(BitConverter.GetBytes((ushort)eeprom.Length));
					break;
				case CMD.CMD_GETSETTINGS:
					Send(BitConverter.GetBytes((ushort)eeprom.Length));
					Send(eeprom);
					break;
				case CMD.CMD_WRITESETTINGS:
					var settings = new List<byte>();
					int size = BitConverter.ToUInt16(ReadBytes(2), 0);
					Send(RESP.RESP_ACK);
					while (settings.Count < size)
					{
						settings.AddRange(ReadBytes(Math.Min(size - settings.Count, 255)));
						Send(RESP.RESP_ACK);
					}
					eeprom = settings.ToArray();
					break;
			}
			Send(RESP.RESP_OK);
		}

		/// <summary>
		/// Link's multi-block transfer: total length, then length byte / ack / data / ack per block.
		/// </summary>
		byte[] ReceiveBlocks()
		{
			uint total = Read24();
			Send(RESP.RESP_ACK);
			var data = new List<byte>();
			while (data.Count < total)
			{
				byte length = Read();
				Send(RESP.RESP_ACK);
				data.AddRange(ReadBytes(length));
				Send(RESP.RESP_ACK);
			}
			return data.ToArray();
		}

		void WriteFlash(uint address, byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
				flash[address + i] &= data[i];
		}

		byte Read()
		{
			int b = input.ReadByte();
			if (b == -1) throw new IOException("Line closed");
			return (byte)b;
		}

		byte[] ReadBytes(int count)
		{
			var bytes = new byte[count];
			for (int i = 0; i < count; i++)
				bytes[i] = Read();
			return bytes;
		}

		uint Read24()
		{
			byte[] bytes = ReadBytes(3);
			return (uint)(bytes[0] | bytes[1] << 8 | bytes[2] << 16);
		}

		void Send(RESP response)
		{
			Send((byte)response);
		}

		void Send(params byte[] bytes)
		{
			output.Write(bytes, 0, bytes.Length);
			output.Flush();
		}
	}
}
