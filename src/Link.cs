/*
 * Runs a byte-oriented command protocol with a device over a serial port, and publishes its
 * results through static state and delegate callbacks. Connect opens the port, performs a
 * handshake, and sets State to Idle (application mode) or Idle_BOOT (boot mode). Each command then
 * goes through InitiateCmd, which sends the command byte and waits for an ACK. The command
 * exchanges parameters, with a WaitForAck after each step, and ends with FinishCmd, which expects
 * RESP_OK. FlashImage puts these steps together: enter boot mode, erase pages, write the sections,
 * optionally verify them, and then restore the mode. The port, link state, descriptor table and
 * firmware catalogue are shared by every method.
 */
namespace TachyonLink
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Ports;
	using System.Net.Http;
	using System.Text;
	using System.Windows.Forms;
	using System.Linq;
	using System.Runtime.CompilerServices;

	using TachyonLink.Format;
	using TachyonLink.Properties;


	static class Link
	{
		/// <summary>
		/// Byte 0xFF is considered "blank" (i.e. it is not written, can be written to flash without erasing, and can be read to be of no value) 
		/// for certain intents and desireves.
		/// </summary>
		public const byte BlankByte = 0xFF;
		/// <summary>
		/// This is the largest block sent by WriteDataMultiBlock and read back during verification;
		/// it must fit in a single length byte.
		/// </summary>
		const int maxFlashBlockSize = 192;
		/// <summary>
		/// WriteSettingsBin sends the settings payload in chunks of this size, and waits for an ACK
		/// after each chunk.
		/// </summary>
		const int maxSettingsBlockSize = 255;
		const float _FlashImage_EraseProgressProportion = 0.1f;
		const float _FlashImage_WriteProgressProportion = 0.45f;
		const float _FlashImage_VerifyProgressProportion = 0.45f;

		/// <summary>
		/// FlashImage uses FlashPageSize from this device to work out which pages to erase, and
		/// refuses to run when it is null.
		/// </summary>
		public static Device Device;

		#region Events
		public delegate void OnLinkStateChanged_delegate(ELinkState newState);
		public delegate void OnDescriptorsUpdated_delegate();
		public delegate void MessageDelegate(string message);
		public delegate void OnProgressChanged_delegate(float progress);
		public delegate void OnStatusChanged_delegate(string status);

		public static OnLinkStateChanged_delegate OnLinkStateChanged;
		public static OnDescriptorsUpdated_delegate OnDescriptorsUpdated;
		public static MessageDelegate OnTimeout;
		public static MessageDelegate OnError;
		public static MessageDelegate OnWarning;
		public static OnProgressChanged_delegate OnProgressChanged;
		public static OnStatusChanged_delegate OnStatusChanged;
		#endregion
		#region Public Properties

		public static FirmwarePackage CurrentFirmware { get; set; }
		public static string CurrentFirmwareName => Descriptors[DESCRIPTOR.DESCR_FWVER].ToString();
		public static string CurrentHardware => Descriptors[DESCRIPTOR.DESCR_HWVER].ToString();

		/// <summary>
		/// The cast throws if the stored descriptor has a different type, and the lookup throws if
		/// the id is absent.
		/// </summary>
		public static T GetDescriptor<T>(DESCRIPTOR id) where T : Descriptor => (T)Descriptors[id];

		public static ELinkState State
		{
			get => _state;
			// Every assignment raises OnLinkStateChanged, even when the state is unchanged. The
			// handler is called without a null check, so it must be set before Connect runs.
			private set
			{
				_state = value;
				OnLinkStateChanged(_state); // Raise event
			}
		}
		/// <summary>
		/// Only these two idle states accept commands. Connecting or Disconnected make InitiateCmd
		/// fail.
		/// </summary>
		public static bool IsReady => _state == ELinkState.Idle || _state == ELinkState.Idle_BOOT;
		#endregion
		#region Private Vars
		static SerialPort ser = null;
		/// <summary>
		/// A list of bootloaders that this version of the software supports. The link
		/// checks this list when establishing a connection
		/// </summary>
		public static SortedSet<string> supportedBootloaders = new SortedSet<string>
		{
			"TachyonBoot-X.0.0",
			"TachyonBoot-X.1.0",
			"TachyonBoot-1.0.0"
		};
		public static Dictionary<string, FirmwarePackage> AvailableFirmware = new Dictionary<string, FirmwarePackage>();
		/// <summary>
		/// These entries are seeded with typed descriptors so that LoadDescriptors fills them in
		/// place. Ids that arrive from the device without an entry here are added as raw
		/// DescriptorBinary objects.
		/// </summary>
		public static Dictionary<DESCRIPTOR, Descriptor> Descriptors = new Dictionary<DESCRIPTOR, Descriptor>
		{
			{ DESCRIPTOR.DESCR_HWVER, new DescriptorString(DESCRIPTOR.DESCR_HWVER) },
			{ DESCRIPTOR.DESCR_FWVER, new DescriptorString(DESCRIPTOR.DESCR_FWVER)  },
			{ DESCRIPTOR.DESCR_INSTALLEDGRAPHICS, new DescriptorEnum<EGraphicsPackType>(DESCRIPTOR.DESCR_INSTALLEDGRAPHICS) },
			{ DESCRIPTOR.DESCR_BOOTVER, new DescriptorString(DESCRIPTOR.DESCR_BOOTVER) }
		};
		static ELinkState _state = ELinkState.Disconnected;
		#endregion
		#region Public Sizes
		public static Dictionary<DESCRIPTOR, string> DescriptorDisplayNames = new Dictionary<DESCRIPTOR, string>
		{
			{ DESCRIPTOR.DESCR_HWVER, "Hardware" },
			{ DESCRIPTOR.DESCR_BOOTVER, "Bootloader version" },
			{ DESCRIPTOR.DESCR_FWVER, "Firmware version" },
			{ DESCRIPTOR.DESCR_INSTALLEDGRAPHICS, "Installed Graphics Pack" }
		};

		#endregion

		/// <summary>
		/// Rebuilds the catalogue from every file in the firmware directory. A file that throws
		/// while loading is skipped without a message. When two packages share a name, the first
		/// one is kept and an error is reported.
		/// </summary>
		public static void LoadFirmwarePackages()
		{
			AvailableFirmware.Clear();
			string[] files = Directory.GetFiles(Application.StartupPath + FirmwarePackage.FWDirectory);
			foreach (string file in files)
			{
				try
				{
					FirmwarePackage fp;
					using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
						fp = FirmwarePackage.Load(fs);
					if (fp != null)
						if (AvailableFirmware.ContainsKey(fp.name))
							Error($"Multiple firmware packages installed with the same name: '{fp.name}'");
						else
							AvailableFirmware.Add(fp.name, fp);
				}
				catch
				{

				}
			}
		}

		#region UI Helpers

		static void SetProgress(float progress)
		{
			if (OnProgressChanged != null)
				OnProgressChanged(progress);
		}
		static void SetStatus(string status)
		{
			if (OnStatusChanged != null)
				OnStatusChanged(status);
		}
		#endregion
		#region Serial Protocol
		#region Connection
		public static bool Connect(string portName)
		{
			if (State != ELinkState.Disconnected) return false;
			if (string.IsNullOrWhiteSpace(portName))
			{
				Error("Cannot connect: no port name was specified");
				return false;
			}
			State = ELinkState.Connecting;
			// The port opens at the initial baud rate. ReadTimeout is what lets ReadByte report a
			// missing response instead of blocking forever.
			ser = new SerialPort(portName, AppSettings.Settings.InitialBaudrate);

			ser.ReadTimeout = AppSettings.Settings.TimeoutMs;
			try
			{
				ser.Open();
			}
			catch
			{
				Error($"Could not open port '{portName}'");
				State = ELinkState.Disconnected;
				return false;
			}
			if (ser.IsOpen)
			{
				// The single byte that answers CMD_START decides the mode: the boot handshake
				// gives Idle_BOOT and the application handshake gives Idle.
				WriteCmd(CMD.CMD_START);
				if (ReadByte(out byte response))
				{
					if (response == (byte)RESP.RESP_HANDSHAKE_BOOT || response == (byte)RESP.RESP_HANDSHAKE_APP)
					{
						if (response == (byte)RESP.RESP_HANDSHAKE_BOOT)
						{
							if (!AppSettings.Settings.SkipConfirmations)
								Warning("Link started in BOOT mode. Functionality will be limited to basic operations only. If this was not intended, disconnect the lnik and make sure that the device is turned on before reconnecting.");
							State = ELinkState.Idle_BOOT;
						}
						else
							State = ELinkState.Idle;

						ser.BaudRate = AppSettings.Settings.InitialBaudrate; // Connection is OK to probe at initial baudrates

						// Read descriptors to make sure that we are communicating with the right thing
						if (!AppSettings.Settings.DontLoadDescriptorsOnConnect)
						{
							// A missing boot version only raises a warning. A version outside
							// supportedBootloaders triggers Exit, which closes the port and sets
							// the state to Disconnected.
							LoadDescriptors();
							string bootver = Descriptors[DESCRIPTOR.DESCR_BOOTVER].ToString();
							if (bootver == null)
								Warning("Could not determine bootloader version.");
							else if (!supportedBootloaders.Contains(bootver))
							{
								Error($"Unsupported bootloader: '{bootver}' Disconnecting.\r\nPlease make sure your TachyonLink application is up to date.");
								Exit();
							}
						}
						return true;
					}
					else Error($"Failed to start link: Bad response from device: {response.ToString("X2")}");
				}
				else Error("Failed to start link: No response from device. Make sure that the correct port is selected and the device is connected and turned on.");
				// Every failed handshake path closes the port here before the state falls back to
				// Disconnected.
				ser.Close();
			}
			else Error("Failed to start link: Port is not open");
			State = ELinkState.Disconnected;
			return false;
		}
		#endregion
		#region Commands
		public static bool FlashImage(Image image, bool useInternalWrite = false)
		{
			if (Device == null)
			{
				Error("Cannot Flash image - Device is undefined");
				return false;
			}

			// Only a link in application mode is switched to boot mode for flashing. The flag
			// records that the mode must be restored at the end.
			bool restoreAppState = State == ELinkState.Idle;
			if (restoreAppState)
			{
				SetStatus("Switching to BOOT mode");
				if (!SwitchModeBOOT())
					return false;
			}
			SetStatus("Erasing memory");
			SetProgress(0);
			// Pages are erased per section. If a section starts on the page where the previous
			// section ended, that page is skipped. With 64-byte pages, a section covering
			// 0x00–0x5F ends on page 1; a next section at 0x70 of length 0x20 then starts on page
			// 2 instead of page 1. A section lying wholly inside that page gets a count of 0.
			uint prevFlashedSectionEndPage = uint.MaxValue;
			foreach(var section in image.sections)
			{
				uint startPage = section.address / Device.FlashPageSize;
				if (startPage == prevFlashedSectionEndPage) startPage++;
				uint endPage = section.LastAddress / Device.FlashPageSize;
				uint numPages = endPage - startPage + 1;
				// The erase command carries the start page and the count as single bytes, so both
				// must fit in a byte.
				if (startPage > byte.MaxValue) throw new ArgumentException("First page must be below 255");
				if (numPages > byte.MaxValue) throw new ArgumentException("Page count must be below 255");
				if (!EraseFlashPages((byte)startPage, (byte)numPages)) return false;
				prevFlashedSectionEndPage = endPage;
			}

			// The presence of a nonce selects encrypted writes, and it also turns off verification
			// further down.
			bool useEncryption = image.encryptionNonce != null;
			EncryptionVariable envar;
			if (useEncryption)
			{
				envar = new EncryptionVariable(0, image.encryptionNonce);
			}
			else envar = new EncryptionVariable();

			SetStatus("Writing memory");
			int imagePos = 0;
			// The internal path sends the image's single section in application mode using
			// CMD_WRITEGRAPHICS, with no address, and then returns to boot mode.
			if (useInternalWrite)
			{
				SetStatus("Switching to APP mode");
				if (!SwitchModeAPP())
				{
					Error("Failed to switch to APP mode before internal flash");
					return false;
				}
				SetStatus("Writing memory (internal)");
				if (image.sections.Count != 1)
					throw new ArgumentException("Image doesn't have exactly 1 section (internal write)");
				if (!WriteDataInternal(image.data, 0, image.sections.First().size, CMD.CMD_WRITEGRAPHICS)) return false;
				SetStatus("Switching to BOOT mode");
				if (!SwitchModeBOOT())
				{
					Error("Failed to switch to BOOT mode after internal flash");
					return false;
				}
			}
			else
			{
				foreach (var section in image.sections)
				{
					int addr = (int)section.address;
					int length = (int)section.size;
					if (useEncryption)
					{
						if (!WriteDataEncrypted(image.data, imagePos, addr, length, envar))
							return false;
						// The position advances by one step per 64-byte block, rounded up; a
						// 130-byte section moves it by (130 + 63) / 64 = 3.
						envar.Position += (uint)((length + 63) / 64);
					}
					else
					{
						if (!WriteData(image.data, imagePos, addr, length)) return false;
					}
					// Sections are stored back to back in image.data, so the running offset
					// locates each section's bytes.
					imagePos += (int)section.size;
				}
			}
			if (AppSettings.Settings.VerifyAfterUpload && !useEncryption)
			{
				SetStatus("Verifying");
				imagePos = 0;
				int mismatches = 0;
				foreach (var section in image.sections)
				{
					// The address is set once per section. The following ReadData calls read
					// successive blocks without setting it again.
					if (!SetAddress(section.address)) return false;
					uint length = section.size;
					while (length != 0)
					{
						// A 500-byte section is read as blocks of 192, 192 and 116 bytes.
						byte blockLength = (byte)Math.Min(maxFlashBlockSize, length);
						byte[] loadBlock = new byte[blockLength];
						if (!ReadData(ref loadBlock, 0, blockLength)) return false;
						for (int i = 0; i < loadBlock.Length; i++)
							if (loadBlock[i] != image.data[imagePos + i])
								mismatches++;
						length -= blockLength;
						imagePos += blockLength;
						SetStatus($"Verifying {imagePos}/{image.TotalSize} B");
						SetProgress((float)imagePos / image.TotalSize);
					}
				}
				// Mismatches only raise an error message; flashing still goes on to restore the
				// mode and return true.
				if (mismatches > 0)
					Error($"{mismatches} mismatches were found during verification. The file probably did not upload correctly.");
			}
			if (restoreAppState)
			{
				SetStatus("Switching back to APP mode");
				if (!SwitchModeAPP())
					Warning("Failed to switch back to APP mode after flashing");
			}
			// The descriptors are read again so that the firmware version shown reflects what was
			// just flashed.
			if (!AppSettings.Settings.DontRefreshDescriptorsAfterFlash)
				LoadDescriptors();
			return true;
		}

		/// <summary>
		/// Sends a 24-bit address, low byte first; 0x012345 is sent as 45 23 01. Bits above 23 are
		/// dropped.
		/// </summary>
		public static bool SetAddress(uint address)
		{
			if (!InitiateCmd(CMD.CMD_SETADDR)) return false; //+0
			WriteByte((byte)(address & 0xff));
			WriteByte((byte)((address >> 8) & 0xff));
			WriteByte((byte)((address >> 16) & 0xff));
			return FinishCmd("SetAddress");
		}
		/// <summary>
		/// Sends the low three bytes of the address, which BitConverter gives low byte first on a
		/// little-endian host. It then streams the data with WriteDataMultiBlock.
		/// </summary>
		public static bool WriteData(byte[] buffer, int offset, int address, int length)
		{
			if (!InitiateCmd(CMD.CMD_WRITEFLASH)) return false;
			byte[] addr = BitConverter.GetBytes(address);
			ser.Write(addr, 0, 3);
			if (!WaitForAck("WriteData (send address)")) return false; //+1
			WriteDataMultiBlock(buffer, offset, (uint)length);
			return FinishCmd("WriteData");
		}

		/// <summary>
		/// The encryption variable is sent and acknowledged before the address and data, in that
		/// order.
		/// </summary>
		public static bool WriteDataEncrypted(byte[] buffer, int offset, int address, int length, EncryptionVariable envar)
		{
			if (!InitiateCmd(CMD.CMD_WRITEFLASHENC)) return false;
			byte[] envarBytes = envar.Bytes;
			ser.Write(envarBytes, 0, envarBytes.Length);

			if (!WaitForAck("WriteDataEncrypted (send envar)")) return false; //+1
			byte[] addr = BitConverter.GetBytes(address);
			ser.Write(addr, 0, 3);
			if (!WaitForAck("WriteData (send address)")) return false;
			WriteDataMultiBlock(buffer, offset, (uint)length);
			return FinishCmd("WriteDataEncrypted");
		}

		/// <summary>
		/// Writes in the target's internal format without an address. The length is limited to 16
		/// bits.
		/// </summary>
		public static bool WriteDataInternal(byte[] buffer, int offset, uint length, CMD cmd)
		{
			if (!InitiateCmd(cmd)) return false;
			if (length > ushort.MaxValue)
				throw new ArgumentException("length is larger than uint16 max value");
			WriteDataMultiBlock(buffer, offset, length);
			return FinishCmd("WriteDataInternal");
		}

		/// <summary>
		/// Sends the total length as three bytes and waits for an ACK. Each block is then sent as
		/// one length byte, an ACK, the block data, and another ACK. A 400-byte write goes out as
		/// blocks of 192, 192 and 16 bytes, with status and progress updated after each block.
		/// </summary>
		static bool WriteDataMultiBlock(byte[] buffer, int offset, uint length)
		{
			if (length > ushort.MaxValue)
				throw new ArgumentException("(WriteDataMultiBlock) Length is larger than uint16 max value");
			byte[] l = BitConverter.GetBytes(length);
			ser.Write(l, 0, 3);
			if (!WaitForAck("WriteDataMultiBlock (send total length)")) return false;

			uint totalBytesRemaining = length;
			int bufferPosition = 0;
			while (totalBytesRemaining > 0)
			{
				uint blockSize = Math.Min(totalBytesRemaining, maxFlashBlockSize);
				if (blockSize > byte.MaxValue)
					throw new ArgumentException("(WriteDataMultiBlock) Block size exceeds max byte value");
				WriteByte((byte)blockSize);
				if (!WaitForAck("WriteDataMultiBlock (send block length)")) return false;
				ser.Write(buffer, offset + bufferPosition, (int)blockSize);

				if (!WaitForAck("WriteDataMultiBlock (send block data)")) return false; //+1
				bufferPosition += (int)blockSize;
				totalBytesRemaining -= blockSize;

				SetStatus($"Flashing {bufferPosition}/{length} B");
				SetProgress((float)bufferPosition / length);
			}
			return true;
		}
		/// <summary>
		/// Requests a block of the given length from the current device address and reads the reply
		/// one byte per serial call. A timeout ends the read with an error.
		/// </summary>
		public static bool ReadData(ref byte[] buffer, int offset, byte length)
		{
			if (!InitiateCmd(CMD.CMD_READFLASH)) return false;
			WriteByte(length);
			if (!WaitForAck("ReadData (send length)")) return false; //+1
			try
			{
				for (int i = 0; i < length; i++)
					ser.Read(buffer, i, 1);
			}
			catch (TimeoutException)
			{
				Error($"ReadData failed: Device timed out during reading");
				return false;
			}
			if (!FinishCmd("ReadData")) return false;
			return true;
		}
		/// <summary>
		/// Calculate CRC8 value over a block of flash
		/// </summary>
		/// <param name="address">Starting address</param>
		/// <param name="length">Number of bytes</param>
		/// <param name="crcResult">Returns result</param>
		/// <returns>If command succeeded</returns>
		public static bool GetCRC8(int address, int length, out byte crcResult)
		{
			// The initial 0xFF is what the caller sees if a failure happens before the CRC byte is
			// read.
			crcResult = 0xff;
			if (!InitiateCmd(CMD.CMD_GETCRC8)) return false;
			// The address and the length each go out as their low three bytes, and each is
			// acknowledged separately before the CRC byte arrives.
			byte[] addr = BitConverter.GetBytes(address);
			ser.Write(addr, 0, 3);
			if (!WaitForAck("GetCRC8 (send address)")) return false; // +1
			byte[] len = BitConverter.GetBytes(length);
			ser.Write(len, 0, 3);
			if (!WaitForAck("GetCRC8 (send length)")) return false; // +2
			if (!ReadByte(out crcResult)) return false;
			if (!FinishCmd("GetCRC8")) return false;

			return true;
		}
		/// <summary>
		/// Known descriptors are cleared first. If the read fails, they stay empty and
		/// OnDescriptorsUpdated is not raised. CurrentFirmware is then chosen by matching the
		/// firmware version text against the catalogue.
		/// </summary>
		public static bool LoadDescriptors()
		{
			foreach (var desc in Descriptors)
				desc.Value.Clear();
			if (!ReadDescriptors(out List<DescriptorBinary> descriptors))
				return false;

			foreach (var desc in descriptors)
			{
				if (Descriptors.ContainsKey(desc.id))
				{
					Descriptors[desc.id].SetContent(desc.content);
				}
				else
					Descriptors.Add(desc.id, desc);
			}

			string fwver = Descriptors[DESCRIPTOR.DESCR_FWVER].ToString();
			if (fwver != null && AvailableFirmware.ContainsKey(fwver))
				CurrentFirmware = AvailableFirmware[fwver];
			else CurrentFirmware = null;
			if (OnDescriptorsUpdated != null)
				OnDescriptorsUpdated();
			return true;
		}
		/// <summary>
		/// The start page and the page count are sent back to back, and the device acknowledges
		/// them once.
		/// </summary>
		public static bool EraseFlashPages(byte start, byte count)
		{
			if (!InitiateCmd(CMD.CMD_ERASEFLASHPAGE)) return false;
			WriteByte(start);
			WriteByte(count);
			if (!WaitForAck("EraseFlashPages (send count)")) return false;
			if (!FinishCmd("EraseFlashPages")) return false;
			return true;
		}

		/// <summary>
		/// Switches to boot mode for the wipe when needed, in the same way FlashImage does, and
		/// switches back afterwards.
		/// </summary>
		public static bool WipeEEPROM()
		{
			bool restoreAppState = State == ELinkState.Idle;
			if (restoreAppState)
			{
				SetStatus("Switching to BOOT mode");
				if (!SwitchModeBOOT()) return false;
			}
			if (!InitiateCmd(CMD.CMD_EEWIPE)) return false;
			if (!FinishCmd("WipeEEPROM")) return false;
			if (restoreAppState)
			{
				SetStatus("Switching back to APP mode");
				if (!SwitchModeAPP())
					Warning("Failed to switch back to APP mode after wiping EEPROM");
			}
			return true;
		}
		public static bool ReadSettingsBin(out byte[] settingsBin)
		{
			settingsBin = null;
			if (!InitiateCmd(CMD.CMD_GETSETTINGS)) return false;
			List<byte> ans = new List<byte>();
			byte[] temp = new byte[2];
			for (int i = 0; i < 2; i++)
			{
				if (!ReadByte(out temp[i]))
				{
					Error("ReadSettings failed: device timed out while initiating transmission");
					return false;
				}
			}
			// The payload length comes as two bytes, low byte first on a little-endian host; 0x34
			// 0x01 means 308 bytes.
			int toRead = BitConverter.ToUInt16(temp, 0);
			for (int i = 0; i < toRead; i++)
			{
				if (!ReadByte(out temp[0]))
				{
					Error("ReadSettings failed: device timed out during transmission");
					return false;
				}
				ans.Add(temp[0]);
			}
			settingsBin = ans.ToArray();
			if (!FinishCmd("ReadSettings")) return false;
			return true;
		}
		public static TachyonSettings ReadSettings(FirmwarePackage firmware)
		{
			if (firmware == null)
			{
				Error("ReadSettings: firmware is null");
				return null;
			}
			if (!ReadSettingsBin(out byte[] settingsBin)) return null;
			// The firmware package supplies the settings layout that is used to decode the raw
			// bytes.
			TachyonSettings ans = new TachyonSettings(firmware);


			using (MemoryStream ms = new MemoryStream(settingsBin, writable: false))
			{
				ans.DeserializeBin(ms);
			}
			return ans;
		}
		public static bool WriteSettingsBin(byte[] settingsBin)
		{
			if (!InitiateCmd(CMD.CMD_WRITESETTINGS)) return false;
			byte[] size = BitConverter.GetBytes(settingsBin.Length);
			// Only the low two bytes of the length are sent. The payload then follows in chunks of
			// 255 bytes, each one acknowledged; 600 bytes go out as 255, 255 and 90.
			ser.Write(size, 0, 2);
			if (!WaitForAck("WriteSettings")) return false;

			int toWrite = settingsBin.Length;
			int position = 0;
			while (toWrite > 0)
			{
				int chunk = Math.Min(toWrite, maxSettingsBlockSize);
				ser.Write(settingsBin, position, chunk);
				position += chunk;
				toWrite -= chunk;
				if (!WaitForAck("WriteSettings")) return false;
			}
			if (!FinishCmd("WriteSettings")) return false;
			return true;
		}
		public static bool WriteSettings(TachyonSettings settings, FirmwarePackage firmware)
		{
			if (firmware == null)
			{
				Error("WriteSettings: firmware is null");
				return false;
			}
			// The settings are first converted to the layout of the target firmware and then
			// serialized.
			TachyonSettings firmwareSettings = firmware.BuildSettings(settings);
			using (MemoryStream ms = new MemoryStream())
			{
				firmwareSettings.SerializeBin(ms);
				return WriteSettingsBin(ms.ToArray());
			}
		}
		/// <summary>
		/// Read descriptors without updating Link.Descriptors
		/// </summary>
		/// <param name="descriptors">List of descriptors read from device</param>
		/// <returns>If the command succeeded</returns>
		public static bool ReadDescriptors(out List<DescriptorBinary> descriptors)
		{
			descriptors = new List<DescriptorBinary>();
			if (!InitiateCmd(CMD.CMD_GETDESCRIPTORS)) return false;
			// The reply is a count byte followed by that many descriptors, each one read by
			// ReadDescriptor.
			if (!ReadByte(out byte count)) return false;
			for (int i = 0; i < count; i++)
			{
				if (!ReadDescriptor(out DescriptorBinary temp)) return false;
				descriptors.Add(temp);
			}
			if (!FinishCmd("ReadHWVersion")) return false;
			return true;
		}

		public static bool RunDiagnostic(out byte[] diagData)
		{
			diagData = null;
			if (!InitiateCmd(CMD.CMD_DIAG)) return false;

			// The diagnostic reply is a one-byte size followed by that many bytes, so it is at
			// most 255 bytes long.
			if (!ReadByte(out byte dataSize))
			{
				Error("RunDiagnostic failed: device timed out while sending diag data size");
				return false;
			}
			diagData = new byte[dataSize];
			for (byte i = 0; i < dataSize; i++)
			{
				if (!ReadByte(out diagData[i]))
				{
					Error("RunDiagnostic failed: device timed out while sending diag data");
					diagData = null;
					return false;
				}
			}
			if (!FinishCmd("RunDiagnostic")) return false;
			
			return true;
		}

		public static bool SwitchModeBOOT()
		{
			if (State == ELinkState.Idle_BOOT)
			{
				Error("Application is already in BOOT mode!");
				return false;
			}
			if (!InitiateCmd(CMD.CMD_SWITCHMODE_BOOT)) return false;
			// Bytes that are not the boot handshake are discarded. Only a read timeout ends the
			// loop without a mode change.
			while (ReadByte(out byte ack))
			{
				if (ack == (byte)RESP.RESP_HANDSHAKE_BOOT)
				{
					State = ELinkState.Idle_BOOT;
					return true;
				}
			}
			Error("Device timed out while switching to BOOT mode");
			return false;
		}
		public static bool SwitchModeAPP()
		{
			if (State == ELinkState.Idle)
			{
				Error("Application is already in APP mode!");
				return false;
			}
			if (!InitiateCmd(CMD.CMD_SWITCHMODE_APP)) return false;
			// This works the same as SwitchModeBOOT but waits for the application handshake and
			// sets State to Idle.
			while (ReadByte(out byte ack))
			{
				if (ack == (byte)RESP.RESP_HANDSHAKE_APP)
				{
					State = ELinkState.Idle;
					return true;
				}
			}
			Error("Device timed out while switching to APP mode");
			return false;
		}

		public static bool InitiateCmd(CMD cmd)
		{
			if (!IsReady) { Error("Link is not connected or busy."); return false; }
			// When the port is found closed, Exit is called; it returns false because the port is
			// not open, and sets the state to Disconnected.
			if (!ser.IsOpen)
			{
				Error("Serial port was closed (disconnected)");
				Exit();
				return false;
			}
			WriteCmd(cmd);
			return (WaitForAck("Initiate " + cmd.ToString()));
		}

		public static bool Exit()
		{
			if (!IsReady) { Error("Link is not connected or busy."); return false; }
			bool result;
			if (ser.IsOpen)
			{
				// The exit command is sent directly rather than through InitiateCmd, so its only
				// reply is the final status.
				WriteCmd(CMD.CMD_EXIT);
				result = FinishCmd("EXIT");
				ser.Close();
			}
			else
				result = false;
			State = ELinkState.Disconnected;
			return result;
		}
		#endregion
		#region Low Level

		/// <summary>
		/// Wait until the device acknowledges or reports an error/timeout
		/// </summary>
		/// <param name="errorSource">Short snippet of name of caller used to append error messages on failure</param>
		/// <returns>If the last command succeeded</returns>
		public static bool FinishCmd(string errorSource = "")
		{
			if (ReadByte(out byte ack))
			{
				bool ok = ack == (byte)RESP.RESP_OK;
				if (!ok)
					Error(errorSource + " failed: Device returned error code " + ack.ToString("X2"));
				return ok;
			}
			Error(errorSource + " failed: Device did not acknowledge (Timeout)");
			return false;
		}

		/// <summary>
		/// Wait for device acknowledge an intermediate step or reports error/timeout
		/// </summary>
		/// <param name="errorSource">Short snippet of name of caller used to append error messages on failure</param>
		/// <returns>If the last command succeeded</returns>
		public static bool WaitForAck(string errorSource = "")
		{
			if (ReadByte(out byte ack))
			{
				bool ok = ack == (byte)RESP.RESP_ACK;
				if (!ok)
					Error(errorSource + " failed: Device did not acknowledge (" + ack.ToString("X2") + ")");
				return ok;
			}
			Error(errorSource + " failed: Device did not acknowledge (Timeout)");
			return false;
		}

		static void WriteByte(byte data)
		{
			byte[] b = { data };
			ser.Write(b, 0, 1);
		}
		static void WriteCmd(CMD cmd)
		{
			WriteByte((byte)cmd);
		}
		/// <summary>
		/// Read next byte in buffer, with blocking with timeout
		/// </summary>
		/// <param name="outData">Returned data</param>
		/// <returns>False if timeout</returns>
		static bool ReadByte(out byte outData)
		{
			byte[] b = new byte[1];
			try
			{
				ser.Read(b, 0, 1);
			}
			catch (TimeoutException)
			{
				outData = 0;
				return false;
			}
			outData = b[0];
			return true;
		}
		/// <summary>
		/// On the wire, a descriptor is an id byte, a size byte, and then that many content bytes.
		/// If a timeout occurs after the id, the descriptor keeps that id but gets no content.
		/// </summary>
		static bool ReadDescriptor(out DescriptorBinary descriptor)
		{
			if (!ReadByte(out byte id))
			{
				Error("ReadDescriptor failed: Device timed out while reading descriptor ID");
				descriptor = new DescriptorBinary(0);
				return false;
			}
			descriptor = new DescriptorBinary(id);
			if (!ReadByte(out byte size))
			{
				Error("ReadDescriptor failed: Device timed out while reading descriptor size");
				return false;
			}
			List<byte> dataTemp = new List<byte>();
			for (int j = 0; j < size; j++)
			{
				if (!ReadByte(out byte temp))
				{
					Error("ReadDescriptor failed: Device timed out during data transfer");
					return false;
				}
				dataTemp.Add(temp);
			}
			descriptor.SetContent(dataTemp.ToArray());
			return true;
		}

		/// <summary>
		/// OnError is called without a null check, so a handler must be assigned before any failing
		/// path runs; the same applies to Warning.
		/// </summary>
		public static void Error(string message)
		{
			OnError(message);
		}

		public static void Warning(string message)
		{
			OnWarning(message);
		}

		#endregion
		#endregion
	}
}
