using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TachyonLink;
using TachyonLink.Stubs;
using Xunit;

// Link is static and the editor tests share one display: nothing runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Samples
{
	/// <summary>
	/// The sample firmware package that the build places in the Firmware folder.
	/// </summary>
	public static FirmwarePackage Firmware()
	{
		using (var stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Firmware", "SampleFirmware-1.0.0.tfpk")))
			return FirmwarePackage.Load(stream);
	}
}

/// <summary>
/// A socat pty pair with the stand-in device served on one end; Port is the end Link opens.
/// Attaches Link's handlers, recording what they report.
/// </summary>
sealed class StubLine : IDisposable
{
	public readonly StubDevice Device = new StubDevice();
	public readonly string Port;
	public readonly List<string> Errors = new List<string>();
	public readonly List<string> Warnings = new List<string>();
	public readonly List<ELinkState> States = new List<ELinkState>();
	readonly Process socat;
	readonly Thread deviceThread;

	public StubLine(bool bootMode = false)
	{
		string name = Path.Combine(Path.GetTempPath(), "tachyon-" + Guid.NewGuid().ToString("N"));
		Port = name + "-link";
		string devicePort = name + "-device";
		socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={devicePort}") { UseShellExecute = false });
		while (!File.Exists(Port) || !File.Exists(devicePort))
			Thread.Sleep(20);
		Device.bootMode = bootMode;
		Device.flash[Device.graphicsAddress] = (byte)EGraphicsPackType.Original;
		deviceThread = new Thread(() => Device.Run(devicePort)) { IsBackground = true };
		deviceThread.Start();

		Link.OnError = Errors.Add;
		Link.OnWarning = Warnings.Add;
		Link.OnLinkStateChanged = States.Add;
		Link.Device = new TachyonLink.Device { FlashPageSize = Device.pageSize };
		FirmwarePackage firmware = Samples.Firmware();
		Link.AvailableFirmware.Clear();
		Link.AvailableFirmware.Add(firmware.name, firmware);
	}

	public void Dispose()
	{
		if (Link.IsReady)
			Link.Exit();
		socat.Kill();
		socat.WaitForExit();
		deviceThread.Join(5000);
	}
}
