/*
 * Runs each Link job once against a device on a serial port and prints every result. The port is
 * the first argument, and a .hex image and a .tgpk pack are picked from any argument by their
 * extension. It connects, prints the descriptors and finds the installed firmware's package. Then
 * it flashes an image, checks a CRC-8, writes and reads back settings, optionally flashes the
 * pack, runs the diagnostic and wipes the EEPROM. Exit code 2 means usage, 1 a failed required
 * step, and 0 a successful final Exit.
 */
using System;
using System.IO;
using System.Linq;
using TachyonLink.Format;

namespace TachyonLink.Example
{
	/// <summary>
	/// Runs each Link job once against the device on the given port:
	/// LinkExample PORT [IMAGE.hex] [PACK.tgpk]
	/// </summary>
	static class Program
	{
		/// <summary>
		/// The flash page size of the device (the stand-in device's default).
		/// </summary>
		const uint devicePageSize = 128;

		static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("usage: LinkExample PORT [IMAGE.hex] [PACK.tgpk]");
				// Usage errors give 2, which keeps them apart from the 1 returned when a device
				// step fails.
				return 2;
			}
			string hexPath = args.FirstOrDefault(a => a.EndsWith(".hex"));
			string packPath = args.FirstOrDefault(a => a.EndsWith(".tgpk"));

			AppSettings.Load();
			// The handlers are set before loading and connecting, so messages raised by those
			// calls already reach the console.
			Link.OnError = message => Console.WriteLine("Error: " + message);
			Link.OnWarning = message => Console.WriteLine("Warning: " + message);
			Link.OnLinkStateChanged = state => Console.WriteLine("State: " + state);
			Link.OnStatusChanged = status => Console.WriteLine("Status: " + status);
			Link.LoadFirmwarePackages();

			if (!Link.Connect(args[0]) || !Link.IsReady)
				return 1;
			foreach (var descriptor in Link.Descriptors)
			{
				// An ID with no display name falls back to its number, so key 0x20 prints as "ID
				// 0x20".
				string name = Link.DescriptorDisplayNames.TryGetValue(descriptor.Key, out string displayName) ? displayName : $"ID 0x{(int)descriptor.Key:X2}";
				Console.WriteLine($"{name}: {descriptor.Value}");
			}
			FirmwarePackage firmware = Link.CurrentFirmware;
			Console.WriteLine("Firmware package: " + (firmware?.name ?? "none installed matches"));
			if (firmware == null)
			{
				Link.Exit();
				return 1;
			}
			// This is set before any flash job below runs.
			Link.Device = new Device { FlashPageSize = devicePageSize };

			Image image;
			// Without a .hex argument, the package's own image with its graphics appended is
			// flashed.
			if (hexPath != null)
			{
				if (!new IntelHex().Read(hexPath, out image))
					return 1;
			}
			else image = firmware.GetImageWithGraphics();
			if (!Link.FlashImage(image))
				return 1;
			Console.WriteLine($"Flashed {image.sections.Count} section(s), {image.TotalSize} B");

			// Only the first section is checked: a section at 0x000000 of 200 bytes prints the
			// range 0x000000..0x0000C7.
			ImageSection first = image.sections[0];
			if (Link.GetCRC8((int)first.address, (int)first.size, out byte crc))
				Console.WriteLine($"CRC-8 of 0x{first.address:X6}..0x{first.LastAddress:X6}: 0x{crc:X2}");

			TachyonSettings settings = firmware.BuildSettings();
			// Raising the first common setting by one makes the written value differ from the
			// package default, so the read-back shows the new value.
			settings.commonSettings.settings[0].value++;
			Console.WriteLine($"Writing settings with {settings.commonSettings.settings[0].name} = {settings.commonSettings.settings[0].value}");
			if (Link.WriteSettings(settings, firmware))
			{
				TachyonSettings read = Link.ReadSettings(firmware);
				if (read != null)
				{
					PrintSettings("Common", read.commonSettings);
					for (int i = 0; i < read.profiles.Length; i++)
						PrintSettings($"Profile {i}", read.profiles[i]);
				}
			}

			if (packPath != null)
			{
				GraphicsPack pack;
				using (var stream = File.OpenRead(packPath))
					pack = GraphicsPack.Load(stream);
				Image graphics = firmware.CreateGraphicsPackImage(pack);
				if (graphics != null && Link.FlashImage(graphics, useInternalWrite: true))
					Console.WriteLine($"Flashed graphics pack '{packPath}' ({graphics.TotalSize} B), installed: {Link.Descriptors[DESCRIPTOR.DESCR_INSTALLEDGRAPHICS]}");
			}

			if (Link.RunDiagnostic(out byte[] diagData))
				Console.WriteLine("Diagnostic data: " + BitConverter.ToString(diagData));
			if (Link.WipeEEPROM())
				Console.WriteLine("EEPROM wiped");
			// A failed diagnostic or wipe only skips its message, and the exit code depends on
			// Exit alone.
			return Link.Exit() ? 0 : 1;
		}

		static void PrintSettings(string title, Settings settings)
		{
			Console.WriteLine(title + ": " + string.Join(", ", settings.settings.Select(s => $"{s.name}={s.value}")));
		}
	}
}
