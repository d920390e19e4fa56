/*
 * Exercises capture: camera init, callback-driven capture, polling, stop, StartOnly mode with
 * OperateCapture, result images, quality, ISO images and templates. CaptureWithCallback starts a
 * capture whose callback gets either a batch of stream images or, when images is null, a status.
 * It signals an event on the first non-Capturing status so the test thread can wait for the end.
 * Most other tests use CameraTest.Capture, which shows a generated eye through eye.pgm and polls
 * until the status leaves Capturing. lastSender carries the callback's sender out to the test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Iddk2000DotNet;
using Xunit;

namespace Iddk2000DotNet.Tests
{
	public class CaptureTests : CameraTest
	{
		/// <summary>
		/// Written by the callback thread and read by the test only after the end signal.
		/// </summary>
		object lastSender;

		// Starts a capture whose callback records the stream images and the statuses, and waits for its end.
		List<IddkCaptureStatus> CaptureWithCallback(int frames, List<IddkImage> streamImages)
		{
			List<IddkCaptureStatus> statuses = new List<IddkCaptureStatus>();
			ManualResetEventSlim over = new ManualResetEventSlim();
			IDDKCAPTUREPROC callback = (sender, images, status, result) =>
			{
				lastSender = sender;
				// A call with images carries stream frames and a call without them carries a
				// status, so statuses records status calls only.
				if (images != null)
					streamImages.AddRange(images);
				else
					statuses.Add(status);
				// Any status other than Capturing ends the wait, whether Complete or Abort.
				if (images == null && status != IddkCaptureStatus.Capturing)
					over.Set();
			};
			Assert.Equal(IddkResult.OK, api.InitCamera(null, null));
			// The "sender" object passed here is what the callback receives as sender, which the
			// test checks afterwards.
			Assert.Equal(IddkResult.OK, api.StartCapture(IddkCaptureMode.FrameBased, frames, IddkQualityMode.Normal, IddkCaptureOperationMode.AutoCapture, IddkEyeSubtype.Right, false, callback, "sender"));
			// Fails after 10 seconds instead of hanging if no final status arrives.
			Assert.True(over.Wait(10000));
			return statuses;
		}

		[Fact]
		public void InitAndDeinitCamera()
		{
			IddkInteger width = new IddkInteger(), height = new IddkInteger();
			Assert.Equal(IddkResult.OK, api.InitCamera(width, height));
			// The frame size is 640 by 480, the same as the images Eye generates.
			Assert.Equal((640, 480), (width.Value, height.Value));
			Assert.Equal(IddkResult.OK, api.DeinitCamera());
			// After DeinitCamera, status queries report SE_NotInit.
			Assert.Equal(IddkResult.SE_NotInit, api.GetCaptureStatus(out _));
		}

		[Fact]
		public void CaptureWithTheCallbackThread()
		{
			Show(Eye(1));
			List<IddkImage> images = new List<IddkImage>();
			List<IddkCaptureStatus> statuses = CaptureWithCallback(4, images);
			// One status per frame: 4 frames give three Capturing and one Complete, along with 4
			// stream images, the first of which is exactly the shown eye.
			Assert.Equal(new[] { IddkCaptureStatus.Capturing, IddkCaptureStatus.Capturing, IddkCaptureStatus.Capturing, IddkCaptureStatus.Complete }, statuses);
			Assert.Equal(("sender", 4), (lastSender, images.Count));
			Assert.Equal(Eye(1), images[0].ImageData);
			// Template() asserts that a result template exists after a callback-driven capture.
			Template();
		}

		[Fact]
		public void StreamSwitchedOffCapturesWithStatusAlone()
		{
			Show(Eye(1));
			// With streaming off, no image calls arrive, but statuses still come one per frame: 3
			// frames give two Capturing and one Complete.
			Assert.Equal(IddkResult.OK, api.SetDeviceConfig(new IddkDeviceConfig { EnableStream = false }));
			List<IddkImage> images = new List<IddkImage>();
			List<IddkCaptureStatus> statuses = CaptureWithCallback(3, images);
			Assert.Empty(images);
			Assert.Equal(new[] { IddkCaptureStatus.Capturing, IddkCaptureStatus.Capturing, IddkCaptureStatus.Complete }, statuses);
		}

		[Fact]
		public void StopCaptureAborts()
		{
			Show(Eye(1));
			Assert.Equal(IddkResult.OK, api.InitCamera(null, null));
			// 100 frames keep the capture running long enough to stop it partway.
			Assert.Equal(IddkResult.OK, api.StartCapture(IddkCaptureMode.FrameBased, 100, IddkQualityMode.Normal, IddkCaptureOperationMode.AutoCapture, IddkEyeSubtype.Left, false, null, null));
			List<IddkImage> images = new List<IddkImage>();
			Assert.Equal(IddkResult.OK, api.GetStreamImage(images, out IddkCaptureStatus status));
			Assert.Equal((1, IddkCaptureStatus.Capturing), (images.Count, status));
			// Stopping leaves the status at Abort, and after that no stream frame or result
			// template is available.
			Assert.Equal(IddkResult.OK, api.StopCapture());
			Assert.Equal(IddkResult.OK, api.GetCaptureStatus(out status));
			Assert.Equal(IddkCaptureStatus.Abort, status);
			Assert.Equal(IddkResult.SE_NoFrameAvailable, api.GetStreamImage(images, out status));
			Assert.Equal(IddkResult.SE_NoQualifiedFrame, api.GetResultTemplate(new IddkDataBuffer()));
		}

		[Fact]
		public void OperateAndClearCapture()
		{
			// In StartOnly mode the capture completes without a result template; OperateCapture
			// then produces one.
			Capture(Eye(1), IddkCaptureOperationMode.StartOnly);
			Assert.Equal(IddkResult.SE_NoQualifiedFrame, api.GetResultTemplate(new IddkDataBuffer()));
			Assert.Equal(IddkResult.OK, api.OperateCapture());
			Template();
			// Capture defaults to the left eye, so clearing the right eye keeps the result and
			// clearing the left removes it.
			Assert.Equal(IddkResult.OK, api.ClearCapture(IddkEyeSubtype.Right));
			Template();
			Assert.Equal(IddkResult.OK, api.ClearCapture(IddkEyeSubtype.Left));
			Assert.Equal(IddkResult.SE_NoQualifiedFrame, api.GetResultTemplate(new IddkDataBuffer()));
		}

		[Fact]
		public void ResultImageQualityAndImageData()
		{
			Capture(Eye(1));
			List<IddkImage> images = new List<IddkImage>();
			Assert.Equal(IddkResult.OK, api.GetResultImage(IddkImageKind.K2, IddkImageFormat.MonoRaw, 100, images));
			Assert.Equal((640, 480, IddkImageFormat.MonoRaw), (images[0].ImageWidth, images[0].ImageHeight, images[0].ImageFormat));
			// The raw K2 result image is byte for byte the shown eye.
			Assert.Equal(Eye(1), images[0].ImageData);

			List<IddkIrisQuality> qualities = new List<IddkIrisQuality>();
			Assert.Equal(IddkResult.OK, api.GetResultQuality(qualities));
			Assert.Equal(100, qualities[0].TotalScore);
			// The generated eye scores 100 overall, with usable area between 80 and 90.
			Assert.InRange(qualities[0].UsableArea, 80, 90);

			IddkImage data = new IddkImage();
			Assert.Equal(IddkResult.OK, api.GetImageData(images[0], data));
			Assert.Equal(Eye(1), data.ImageData);
			Assert.Equal((640, 480), (data.ImageWidth, data.ImageHeight));
		}

		[Fact]
		public void IsoImage()
		{
			Capture(Eye(1));
			IddkDataBuffer iso = new IddkDataBuffer();
			Assert.Equal(IddkResult.OK, api.GetResultIsoImage(IddkIsoRevision.Iso2011, IddkImageFormat.MonoRaw, IddkImageKind.K2, 100, IddkEyeSubtype.Left, iso));
			// Six header bytes come first: 2, 2, then width and height big-endian (640 gives 2,
			// 128 and 480 gives 1, 224), followed by the raw pixels.
			Assert.Equal(new byte[] { 2, 2, 640 >> 8, 640 & 255, 480 >> 8, 480 & 255 }, iso.Data.Take(6));
			Assert.Equal(Eye(1), iso.Data.Skip(6));
		}

		[Fact]
		public void TemplateAndTemplateInfo()
		{
			Capture(Eye(1));
			IddkDataBuffer first = Template();
			Capture(Eye(1));
			// The same eye gives identical template bytes; a different seed and eye give different
			// bytes, and the template info records the eye.
			Assert.Equal(first.Data, Template().Data);
			Capture(Eye(2), eye: IddkEyeSubtype.Right);
			IddkDataBuffer other = Template();
			Assert.NotEqual(first.Data, other.Data);

			IddkTemplateInfo info = new IddkTemplateInfo();
			Assert.Equal(IddkResult.OK, api.GetTemplateInfo(other, info));
			Assert.Equal(IddkEyeSubtype.Right, info.EyeSubtype);
		}

		[Fact]
		public void NoEyeUnsupportedFormatNotATemplateAndNoInit()
		{
			// With no eye.pgm and with an all-black frame, capture still completes, but no
			// qualified frame results.
			Capture(null);
			Assert.Equal(IddkResult.SE_NoQualifiedFrame, api.GetResultImage(IddkImageKind.K2, IddkImageFormat.MonoRaw, 100, new List<IddkImage>()));
			Capture(new byte[640 * 480]);
			Assert.Equal(IddkResult.SE_NoQualifiedFrame, api.GetResultQuality(new List<IddkIrisQuality>()));

			Capture(Eye(1));
			Assert.Equal(IddkResult.UnsupportedImageFormat, api.GetResultImage(IddkImageKind.K2, IddkImageFormat.MonoJpeg2000, 100, new List<IddkImage>()));
			// The first 101 pixel bytes of an eye are not a template, so they are rejected as
			// corrupted.
			Assert.Equal(IddkResult.TPL_Corrupted, api.GetTemplateInfo(new IddkDataBuffer { Data = Eye(1).Take(101).ToArray() }, new IddkTemplateInfo()));

			Assert.Equal(IddkResult.OK, api.DeinitCamera());
			// After DeinitCamera, StartCapture needs another InitCamera.
			Assert.Equal(IddkResult.SE_NotInit, api.StartCapture(IddkCaptureMode.FrameBased, 3, IddkQualityMode.Normal, IddkCaptureOperationMode.AutoCapture, IddkEyeSubtype.Left, false, null, null));
		}
	}
}
