/*
 * Tests the static SDK calls and device open and close without CameraTest, so each test creates,
 * opens and closes its own Iddk2000APIs instance. SDK config is process-wide, which is why
 * SdkConfigSetThenGet puts the defaults back at its end.
 */
using System.Collections.Generic;
using Iddk2000DotNet;
using Xunit;

namespace Iddk2000DotNet.Tests
{
	public class SdkAndDeviceTests
	{
		[Fact]
		public void SdkVersionAndDescription()
		{
			Assert.Equal(0x03030000u, Iddk2000APIs.GetSdkVersion());
			Assert.Equal(IddkResult.OK, Iddk2000APIs.GetSdkDescription(out string description));
			Assert.Contains("stand-in", description);
			// The description must carry no NUL characters.
			Assert.DoesNotContain('\0', description);
		}

		[Fact]
		public void SdkConfigSetThenGet()
		{
			IddkConfig config = new IddkConfig { CommStd = IddkCommStd.Uart, UartBaudrate = 115200, ResetOnOpenDevice = true };
			Assert.Equal(IddkResult.OK, Iddk2000APIs.SetSdkConfig(config));
			IddkConfig read = new IddkConfig();
			Assert.Equal(IddkResult.OK, Iddk2000APIs.GetSdkConfig(read));
			// EnableLog reads back false because the config that was set left it at its default.
			Assert.Equal((IddkCommStd.Uart, 115200, true, false), (read.CommStd, read.UartBaudrate, read.ResetOnOpenDevice, read.EnableLog));
			Assert.Equal(IddkResult.OK, Iddk2000APIs.SetSdkConfig(new IddkConfig()));
		}

		[Fact]
		public void ScanDevices()
		{
			List<string> devices = new List<string> { "old" };
			Assert.Equal(IddkResult.OK, Iddk2000APIs.ScanDevices(devices));
			// The existing "old" entry is replaced, not appended to.
			Assert.Equal(new[] { "iCAM stand-in" }, devices);
		}

		[Fact]
		public void OpenAndCloseDevice()
		{
			Iddk2000APIs api = new Iddk2000APIs();
			Assert.Equal(IddkResult.OK, api.OpenDevice("iCAM stand-in"));
			// While one instance holds the device open, a second instance cannot open it.
			Assert.Equal(IddkResult.DeviceAlreadyOpen, new Iddk2000APIs().OpenDevice("iCAM stand-in"));
			Assert.Equal(IddkResult.OK, api.CloseDevice());
			// Closing releases the device, so it can be opened again.
			Assert.Equal(IddkResult.OK, api.OpenDevice("iCAM stand-in"));
			Assert.Equal(IddkResult.OK, api.CloseDevice());
		}

		[Fact]
		public void DeviceInfo()
		{
			Iddk2000APIs api = new Iddk2000APIs();
			Assert.Equal(IddkResult.OK, api.OpenDevice("iCAM stand-in"));
			IddkDeviceInfo info = new IddkDeviceInfo();
			Assert.Equal(IddkResult.OK, api.GetDeviceInfo(info));
			// The serial number is exactly eight uppercase hex digits.
			Assert.Matches("^[0-9A-F]{8}$", info.SerialNumber);
			api.CloseDevice();
		}

		[Fact]
		public void DeviceConfigSetThenGet()
		{
			Iddk2000APIs api = new Iddk2000APIs();
			Assert.Equal(IddkResult.OK, api.OpenDevice("iCAM stand-in"));
			IddkDeviceConfig config = new IddkDeviceConfig();
			Assert.Equal(IddkResult.OK, api.GetDeviceConfig(config));
			// Streaming is on by default, and the change made by SetDeviceConfig reads back.
			Assert.True(config.EnableStream);
			Assert.Equal(IddkResult.OK, api.SetDeviceConfig(new IddkDeviceConfig { EnableStream = false }));
			Assert.Equal(IddkResult.OK, api.GetDeviceConfig(config));
			Assert.False(config.EnableStream);
			api.CloseDevice();
		}

		[Fact]
		public void UnknownOrClosedDeviceAndMissingArguments()
		{
			Iddk2000APIs api = new Iddk2000APIs();
			Assert.Equal(IddkResult.DeviceNotFound, api.OpenDevice("iCAM 9999"));
			// An instance that never opened a device reports InvalidHandle, while one that was
			// opened and then closed reports DeviceNotOpen, even for a second close.
			Assert.Equal(IddkResult.InvalidHandle, api.GetDeviceInfo(new IddkDeviceInfo()));
			Assert.Equal(IddkResult.OK, api.OpenDevice("iCAM stand-in"));
			Assert.Equal(IddkResult.OK, api.CloseDevice());
			Assert.Equal(IddkResult.DeviceNotOpen, api.GetDeviceConfig(new IddkDeviceConfig()));
			Assert.Equal(IddkResult.DeviceNotOpen, api.CloseDevice());

			// Null output or input objects are rejected with InvalidParameter.
			Assert.Equal(IddkResult.InvalidParameter, Iddk2000APIs.ScanDevices(null));
			Assert.Equal(IddkResult.InvalidParameter, Iddk2000APIs.GetSdkConfig(null));
			Assert.Equal(IddkResult.InvalidParameter, api.GetDeviceInfo(null));
			Assert.Equal(IddkResult.InvalidParameter, api.SetDeviceConfig(null));
		}
	}
}
