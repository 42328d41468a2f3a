/*
 * Checks how a firmware package builds device settings and flash images. It covers carrying old
 * values into fresh copies, the little-endian binary settings layout, where the graphics lie and
 * how missing graphics fall back to stock, and the text each kind of descriptor gives.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TachyonLink;
using Xunit;

public class FirmwareTests
{
	static int Value(Settings settings, string name) => settings.settings.Single(s => s.name == name).value;

	[Fact]
	public void BuildSettingsCarriesOldValuesOverIntoCopies()
	{
		FirmwarePackage firmware = Samples.Firmware();
		FirmwarePackage older = Samples.Firmware();
		// The old settings have two profiles, fewer than the package has, so the last new profile
		// has no old counterpart.
		older.profileCount = 2;
		TachyonSettings old = older.BuildSettings();
		old.commonSettings.settings[0].value = 7;
		old.profiles[1].settings[1].value = 9;

		TachyonSettings result = firmware.BuildSettings(old);
		Assert.Equal(7, Value(result.commonSettings, "brightness"));
		Assert.Equal(300, Value(result.commonSettings, "sleepTimeout"));
		// Profile 1 takes the old 9, while profiles 0 and 2 keep the default 500.
		Assert.Equal(new[] { 500, 9, 500 }, result.profiles.Select(p => Value(p, "sensitivity")));
		// Building copies the defaults, so the package's own values stay unchanged.
		Assert.Equal(80, Value(firmware.commonSettings, "brightness"));
		Assert.Equal(500, Value(firmware.profileSettings, "sensitivity"));
	}

	[Fact]
	public void TachyonSettingsRoundTripsThroughBinary()
	{
		FirmwarePackage firmware = Samples.Firmware();
		TachyonSettings settings = firmware.BuildSettings();
		settings.commonSettings.settings[2].value = 0x12345678;
		settings.profiles[2].settings[1].value = 0xBEEF;
		var stream = new MemoryStream();
		settings.SerializeBin(stream);
		byte[] bytes = stream.ToArray();
		// 1 + 2 + 4 bytes of common settings, then three profiles of the same sizes.
		Assert.Equal(28, bytes.Length);
		// Brightness 80 takes one byte, sleepTimeout 300 takes two (0x2C 0x01), and odometer
		// 0x12345678 takes four (0x78 0x56 0x34 0x12).
		Assert.Equal(new byte[] { 80, 0x2C, 0x01, 0x78, 0x56, 0x34, 0x12 }, bytes.Take(7));

		// A fresh TachyonSettings supplies the names and sizes that DeserializeBin needs to split
		// the bytes.
		var read = new TachyonSettings(firmware);
		read.DeserializeBin(new MemoryStream(bytes));
		Assert.Equal(0x12345678, Value(read.commonSettings, "odometer"));
		Assert.Equal(new[] { 500, 500, 0xBEEF }, read.profiles.Select(p => Value(p, "sensitivity")));
	}

	[Fact]
	public void GraphicsImageTakesAllocatorAddressesAndStockForMissingGraphics()
	{
		FirmwarePackage firmware = Samples.Firmware();
		var warnings = new List<string>();
		// OnWarning is static, so this handler stays set after the test.
		Link.OnWarning = warnings.Add;
		var custom = new GraphicsPack(firmware.originalGrapics) { type = EGraphicsPackType.Custom };
		// Removing icons makes the image fall back to the stock icons and raise one warning naming
		// them.
		custom.graphics = custom.graphics.Where(g => g.name != "icons").ToArray();

		Image graphics = firmware.CreateGraphicsPackImage(custom);
		// gtype, logo (2 + 16), icons (6 x (2 + 8)) and digits (3 + 10 x 5) lie back to back.
		Assert.Equal(new[] { (0x4000u, 132u) }, graphics.sections.Select(s => (s.address, s.size)));
		Assert.Equal(132, graphics.data.Length);
		Assert.Equal(new byte[] { 0x64, 16, 8 }, graphics.data.Take(3));
		// Offset 0x13 (19) is where the icons start, and offset 0x15 is where their bitmap starts;
		// the digits start at 0x4F (79).
		Assert.Equal(new byte[] { 8, 8 }, graphics.data.Skip(0x13).Take(2));
		Assert.Equal(firmware.originalGrapics.Find("icons").bitmap.Take(8), graphics.data.Skip(0x15).Take(8));
		Assert.Equal(new byte[] { 5, 7, 1 }, graphics.data.Skip(0x4F).Take(3));
		Assert.Contains("icons", Assert.Single(warnings));

		Image full = firmware.GetImageWithGraphics();
		// The graphics section follows the package's two sections, so its first byte lands at data
		// offset 200 + 100 = 300.
		Assert.Equal(new[] { (0x0u, 200u), (0x200u, 100u), (0x4000u, 132u) }, full.sections.Select(s => (s.address, s.size)));
		Assert.Equal(firmware.image.data, full.data.Take(300));
		Assert.Equal((byte)EGraphicsPackType.Original, full.data[300]);
		// Append returns a new image, so the package's own image still has two sections.
		Assert.Equal(2, firmware.image.sections.Count);
	}

	[Fact]
	public void DescriptorTextIsNullUntilContentIsSet()
	{
		var text = new DescriptorString(DESCRIPTOR.DESCR_BOOTVER);
		var type = new DescriptorEnum<EGraphicsPackType>(DESCRIPTOR.DESCR_INSTALLEDGRAPHICS);
		var binary = new DescriptorBinary(0x20);
		Assert.Null(text.ToString());
		Assert.Null(type.ToString());
		Assert.Null(binary.ToString());

		text.SetContent(System.Text.Encoding.ASCII.GetBytes("TachyonBoot-1.0.0"));
		// The enum text comes from the first content byte alone.
		type.SetContent(new byte[] { 0x42 });
		binary.SetContent(new byte[] { 0x01, 0xAB });
		Assert.Equal("TachyonBoot-1.0.0", text.ToString());
		Assert.Equal("Original", type.ToString());
		Assert.Equal("01-AB", binary.ToString());
		// The byte passed to DescriptorBinary is cast directly to the ID.
		Assert.Equal((DESCRIPTOR)0x20, binary.id);

		text.Clear();
		Assert.Null(text.ToString());
	}
}
