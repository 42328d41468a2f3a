// Stand-in for the device: the console program that serves StubDevice on one end of a serial line.
using System;
using System.Globalization;
using System.Text;

namespace TachyonLink.Stubs
{
	static class Program
	{
		static void Main(string[] args)
		{
			var device = new StubDevice();
			string port = null;
			byte graphicsType = (byte)EGraphicsPackType.Original;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				string value = args[i + 1];
				switch (args[i])
				{
					case "--port": port = value; break;
					case "--mode": device.bootMode = value == "boot"; break;
					case "--page-size": device.pageSize = (uint)ParseNumber(value); break;
					case "--key": device.key = StubDevice.ParseKey(value); break;
					case "--graphics-address": device.graphicsAddress = (uint)ParseNumber(value); break;
					case "--graphics-type": graphicsType = (byte)ParseNumber(value); break;
					case "--hardware": device.descriptors[(byte)DESCRIPTOR.DESCR_HWVER] = Encoding.ASCII.GetBytes(value); break;
					case "--bootloader": device.descriptors[(byte)DESCRIPTOR.DESCR_BOOTVER] = Encoding.ASCII.GetBytes(value); break;
					case "--firmware": device.descriptors[(byte)DESCRIPTOR.DESCR_FWVER] = Encoding.ASCII.GetBytes(value); break;
					case "--extra":
						string[] parts = value.Split(':');
						device.descriptors[(byte)ParseNumber(parts[0])] = StubDevice.ParseHex(parts[1]);
						break;
					default:
						Console.Error.WriteLine($"Unknown option {args[i]}");
						return;
				}
			}
			if (port == null)
			{
				Console.Error.WriteLine("usage: DeviceStub --port PATH [--mode app|boot] [--page-size N] [--key HEX64] [--graphics-address N] [--graphics-type N] [--hardware S] [--bootloader S] [--firmware S] [--extra ID:HEX]");
				return;
			}
			device.flash[device.graphicsAddress] = graphicsType;
			Console.WriteLine($"Device on {port}, {(device.bootMode ? "BOOT" : "APP")} mode");
			device.Run(port);
		}

		static int ParseNumber(string text)
		{
			if (text.StartsWith("0x"))
				return int.Parse(text.Substring(2), NumberStyles.HexNumber);
			return int.Parse(text);
		}
	}
}
