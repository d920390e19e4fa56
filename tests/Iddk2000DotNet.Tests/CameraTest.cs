using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Iddk2000DotNet;
using Xunit;

// The stand-in's state is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Iddk2000DotNet.Tests
{
	// Opens the first camera with an empty gallery, and closes it after the test.
	public abstract class CameraTest : IDisposable
	{
		protected readonly Iddk2000APIs api = new Iddk2000APIs();

		protected CameraTest()
		{
			List<string> devices = new List<string>();
			Assert.Equal(IddkResult.OK, Iddk2000APIs.ScanDevices(devices));
			// Takes the first scanned device; the scan must return at least one.
			Assert.Equal(IddkResult.OK, api.OpenDevice(devices[0]));
			// A null id removes every enrollee; the commit also empties the stored gallery, which
			// LoadGallery reads.
			Assert.Equal(IddkResult.OK, api.UnenrollTemplate(null));
			Assert.Equal(IddkResult.OK, api.CommitGallery());
		}

		public void Dispose()
		{
			// The result is not checked, since a test may already have closed and reopened the
			// device.
			api.CloseDevice();
		}

		// A generated eye: every eye has the same dark pupil, iris ring and bright sclera; the iris texture comes from the seed.
		protected static byte[] Eye(int seed)
		{
			Random texture = new Random(seed);
			byte[] pixels = new byte[640 * 480];
			for (int i = 0; i < pixels.Length; i++)
			{
				// Pixel i lies at x = i % 640, y = i / 640, measured from the centre (320, 240);
				// pixel 153920 is the centre, with radius 0, so it gets pupil value 20.
				double radius = Math.Sqrt(Math.Pow(i % 640 - 320, 2) + Math.Pow(i / 640 - 240, 2));
				// The same seed always gives the same bytes, so equal seeds give equal templates.
				pixels[i] = (byte)(radius < 50 ? 20 : radius < 280 ? texture.Next(256) : 200);
			}
			return pixels;
		}

		// Puts an image in front of the camera (eye.pgm, the stand-in's default scene), or none.
		protected static void Show(byte[] pixels)
		{
			if (pixels == null)
				File.Delete("eye.pgm");
			else
				File.WriteAllBytes("eye.pgm", Encoding.ASCII.GetBytes("P5\n640 480\n255\n").Concat(pixels).ToArray());
		}

		// Inits the camera and captures the image until the capture is over.
		protected void Capture(byte[] pixels, IddkCaptureOperationMode mode = IddkCaptureOperationMode.AutoCapture, IddkEyeSubtype eye = IddkEyeSubtype.Left)
		{
			Show(pixels);
			Assert.Equal(IddkResult.OK, api.InitCamera(null, null));
			Assert.Equal(IddkResult.OK, api.StartCapture(IddkCaptureMode.FrameBased, 3, IddkQualityMode.Normal, mode, eye, true, null, null));
			IddkCaptureStatus status;
			// Polls with no timeout until the status leaves Capturing.
			do
				Assert.Equal(IddkResult.OK, api.GetCaptureStatus(out status));
			while (status == IddkCaptureStatus.Capturing);
			// Completion does not depend on an eye being found: a capture with no image also ends
			// Complete.
			Assert.Equal(IddkCaptureStatus.Complete, status);
		}

		protected IddkDataBuffer Template()
		{
			IddkDataBuffer template = new IddkDataBuffer();
			Assert.Equal(IddkResult.OK, api.GetResultTemplate(template));
			return template;
		}
	}
}
