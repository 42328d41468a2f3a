/*
 * Drives the static Link client against a stub device served on a socat pty pair. Each test opens
 * a StubLine, connects, runs one operation, and then checks the device's flash or EEPROM together
 * with the errors, warnings and state changes recorded by the handlers. Disposing the line exits
 * Link if it is still ready, so the next test starts disconnected.
 */
using System;
using System.Linq;
using System.Text;
using TachyonLink;
using Xunit;

public class LinkTests
{
	/// <summary>
	/// A device already in boot mode connects to Idle_BOOT and raises exactly one warning. After
	/// Exit, commands are refused with an error and never reach the port.
	/// </summary>
	[Theory]
	[InlineData(false, ELinkState.Idle)]
	[InlineData(true, ELinkState.Idle_BOOT)]
	public void ConnectsInEitherModeAndExits(bool bootMode, ELinkState idle)
	{
		using (var line = new StubLine(bootMode))
		{
			Assert.True(Link.Connect(line.Port));
			Assert.Equal(idle, Link.State);
			Assert.Equal(bootMode ? 1 : 0, line.Warnings.Count);

			Assert.True(Link.Exit());
			Assert.Equal(ELinkState.Disconnected, Link.State);
			Assert.False(Link.GetCRC8(0, 1, out _));
			Assert.Equal(new[] { "Link is not connected or busy." }, line.Errors);
		}
	}

	[Fact]
	public void ConnectIsRefusedForUnsupportedBootloaderAndUnopenablePort()
	{
		using (var line = new StubLine())
		{
			// A port that cannot be opened leaves Link disconnected and reports a single error.
			Assert.False(Link.Connect("/nonexistent/port"));
			Assert.Equal(ELinkState.Disconnected, Link.State);
			Assert.Contains("Could not open port", line.Errors.Single());

			// An unrecognised boot version descriptor makes Connect stop at the version check and
			// end disconnected.
			line.Device.descriptors[(byte)DESCRIPTOR.DESCR_BOOTVER] = Encoding.ASCII.GetBytes("TachyonBoot-9.9.9");
			Link.Connect(line.Port);
			Assert.Equal(ELinkState.Disconnected, Link.State);
			Assert.Contains("Unsupported bootloader: 'TachyonBoot-9.9.9'", line.Errors.Last());
		}
	}

	[Fact]
	public void DescriptorsAreLoadedAndFirmwareMatched()
	{
		using (var line = new StubLine())
		{
			Assert.True(Link.Connect(line.Port));
			Assert.Equal("TachyonHW-1", Link.CurrentHardware);
			Assert.Equal("SampleFirmware-1.0.0", Link.CurrentFirmwareName);
			Assert.Equal("TachyonBoot-1.0.0", Link.Descriptors[DESCRIPTOR.DESCR_BOOTVER].ToString());
			Assert.Equal("Original", Link.Descriptors[DESCRIPTOR.DESCR_INSTALLEDGRAPHICS].ToString());
			// Descriptor 0x20 has no name, so it is read as raw bytes and shown as dash-separated
			// hex.
			Assert.Equal("01-23-45-67", Link.GetDescriptor<DescriptorBinary>((DESCRIPTOR)0x20).ToString());
			// The firmware is matched by name to the same instance that StubLine registered.
			Assert.Same(Link.AvailableFirmware["SampleFirmware-1.0.0"], Link.CurrentFirmware);
		}
	}

	[Fact]
	public void FlashFromAppModeWritesVerifiesAndSwitchesBack()
	{
		using (var line = new StubLine())
		{
			Assert.True(Link.Connect(line.Port));
			Image image = Link.CurrentFirmware.image;
			Assert.True(Link.FlashImage(image));

			Assert.Empty(line.Errors);
			// Flashing from app mode switches the device into boot mode and back, so the state
			// passes through Idle_BOOT and returns to Idle.
			Assert.Equal(new[] { ELinkState.Connecting, ELinkState.Idle, ELinkState.Idle_BOOT, ELinkState.Idle }, line.States.ToArray());
			Assert.False(line.Device.bootMode);
			// The assertions place the image's first 200 bytes at address 0 and its remaining 100
			// bytes at 0x200.
			Assert.Equal(image.data.Take(200), line.Device.flash.Take(200));
			Assert.Equal(image.data.Skip(200), line.Device.flash.Skip(0x200).Take(100));
		}
	}

	[Fact]
	public void FlashOfEncryptedImageLeavesPlainBytesInFlash()
	{
		using (var line = new StubLine(bootMode: true))
		{
			Assert.True(Link.Connect(line.Port));
			byte[] plain = Enumerable.Range(0, 150).Select(i => (byte)(i * 13)).ToArray();
			byte[] nonce = Enumerable.Range(1, 12).Select(i => (byte)i).ToArray();
			var image = new Image { encryptionNonce = nonce };
			image.sections.Add(new ImageSection(0x1000, 100));
			image.sections.Add(new ImageSection(0x1100, 50));
			// The second section continues the counter after the first section's two 64-byte blocks.
			image.data = ChaCha20.EncryptBytes(plain.Take(100).ToArray(), line.Device.key, nonce, 0)
				.Concat(ChaCha20.EncryptBytes(plain.Skip(100).ToArray(), line.Device.key, nonce, 2)).ToArray();
			// Link receives only the ciphertext and the nonce, yet flash ends up holding the plain
			// bytes at each section's address.
			Assert.True(Link.FlashImage(image));

			Assert.Empty(line.Errors);
			Assert.Equal(plain.Take(100), line.Device.flash.Skip(0x1000).Take(100));
			Assert.Equal(plain.Skip(100), line.Device.flash.Skip(0x1100).Take(50));
		}
	}

	[Fact]
	public void InternalWriteFlashesGraphicsPack()
	{
		using (var line = new StubLine())
		{
			Assert.True(Link.Connect(line.Port));
			var pack = new GraphicsPack(Link.CurrentFirmware.originalGrapics) { type = EGraphicsPackType.Custom };
			Image image = Link.CurrentFirmware.CreateGraphicsPackImage(pack);
			// The internal write puts the pack at 0x4000, changes the installed graphics
			// descriptor to Custom and ends in Idle.
			Assert.True(Link.FlashImage(image, useInternalWrite: true));

			Assert.Empty(line.Errors);
			Assert.Equal(image.data, line.Device.flash.Skip(0x4000).Take(image.data.Length));
			Assert.Equal("Custom", Link.Descriptors[DESCRIPTOR.DESCR_INSTALLEDGRAPHICS].ToString());
			Assert.Equal(ELinkState.Idle, Link.State);

			// One section past the 65535 bytes one write takes is refused, not cut short. Large
			// pages keep the erase within its 255-page limit.
			Link.Device.FlashPageSize = line.Device.pageSize = 1024;
			// 0x10100 is 65792 bytes, which is 257 bytes over the limit. At 1024-byte pages its
			// erase spans 65 pages.
			var large = new Image { data = new byte[0x10100] };
			large.sections.Add(new ImageSection(0x4000, 0x10100));
			Assert.Throws<ArgumentException>(() => Link.FlashImage(large, useInternalWrite: true));
		}
	}

	[Fact]
	public void GetCRC8ComputesOverDeviceFlash()
	{
		using (var line = new StubLine())
		{
			// The digits are placed in device flash before connecting, so the device's CRC over 9
			// bytes at 0x300 covers them.
			Encoding.ASCII.GetBytes("123456789").CopyTo(line.Device.flash, 0x300);
			Assert.True(Link.Connect(line.Port));
			Assert.True(Link.GetCRC8(0x300, 9, out byte crc));
			Assert.Equal(0xF4, crc);
		}
	}

	[Fact]
	public void SettingsAreWrittenAndReadBack()
	{
		using (var line = new StubLine())
		{
			Assert.True(Link.Connect(line.Port));
			TachyonSettings settings = Link.CurrentFirmware.BuildSettings();
			// Only profile 1 gets a new value for its third setting. The other two profiles read
			// back 0x00FF00, and the whole write takes 28 EEPROM bytes.
			settings.commonSettings.settings[0].value = 42;
			settings.profiles[1].settings[2].value = 0x0A0B0C;
			Assert.True(Link.WriteSettings(settings, Link.CurrentFirmware));
			Assert.Equal(28, line.Device.eeprom.Length);

			TachyonSettings read = Link.ReadSettings(Link.CurrentFirmware);
			Assert.Equal(42, read.commonSettings.settings[0].value);
			Assert.Equal(new[] { 0x00FF00, 0x0A0B0C, 0x00FF00 }, read.profiles.Select(p => p.settings[2].value));
		}
	}

	[Fact]
	public void RunDiagnosticReturnsDeviceData()
	{
		using (var line = new StubLine())
		{
			Assert.True(Link.Connect(line.Port));
			Assert.True(Link.RunDiagnostic(out byte[] diagData));
			// Only the payload's length and its first byte are checked.
			Assert.Equal(5, diagData.Length);
			Assert.Equal(0x9B, diagData[0]);
		}
	}

	[Fact]
	public void WipeEEPROMFromAppModeBlanksIt()
	{
		using (var line = new StubLine())
		{
			line.Device.eeprom = new byte[] { 1, 2, 3 };
			Assert.True(Link.Connect(line.Port));
			Assert.True(Link.WipeEEPROM());
			// Wiping keeps the EEPROM's length, sets every byte to 0xFF and leaves the link in
			// app-mode Idle.
			Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, line.Device.eeprom);
			Assert.Equal(ELinkState.Idle, Link.State);
			Assert.Empty(line.Errors);
		}
	}
}
