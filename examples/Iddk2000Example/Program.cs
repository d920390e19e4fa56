/*
 * Runs one capture, enroll and search pass from the command line. Main opens the first scanned
 * camera, hands it to Run and closes it whatever Run returns. Run waits on an event that the
 * capture callback sets, then reads quality, enrolls and commits the capture and lists the 1:N
 * matches. Check turns each SDK result into a printed message and a bool, so every step can stop
 * early.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Iddk2000DotNet;

namespace Iddk2000Example
{
	// Captures the eye in front of the first camera, enrolls it under the ID given on the command line,
	// and ranks the gallery against it.
	static class Program
	{
		/// <summary>
		/// Prints the call's name and code only on a non-OK result; callers stop at the first
		/// false.
		/// </summary>
		static bool Check(string call, IddkResult result)
		{
			if (result != IddkResult.OK)
				Console.WriteLine(call + " failed: " + result);
			return result == IddkResult.OK;
		}

		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("usage: Iddk2000Example <enrollee ID>");
				// Exit code 2 marks a usage error, 1 any SDK or device failure, and 0 success.
				return 2;
			}

			List<string> devices = new List<string>();
			if (!Check("ScanDevices", Iddk2000APIs.ScanDevices(devices)))
				return 1;
			if (devices.Count == 0)
			{
				Console.WriteLine("No camera found");
				return 1;
			}
			Iddk2000APIs camera = new Iddk2000APIs();
			if (!Check("OpenDevice", camera.OpenDevice(devices[0])))
				return 1;
			Console.WriteLine("Camera: " + devices[0]);
			bool ok = Run(camera, args[0]);
			camera.CloseDevice();
			return ok ? 0 : 1;
		}

		static bool Run(Iddk2000APIs camera, string enrollId)
		{
			if (!Check("InitCamera", camera.InitCamera(null, null)))
				return false;

			ManualResetEventSlim over = new ManualResetEventSlim();
			IddkResult captureResult = IddkResult.OK;
			IDDKCAPTUREPROC callback = (sender, images, status, result) =>
			{
				// Calls that carry images are skipped, so only status-only calls update
				// captureResult and the event.
				if (images != null)
					return;
				Console.WriteLine("Capture status: " + status);
				captureResult = result;
				// Any status other than Capturing releases over.Wait below.
				if (status != IddkCaptureStatus.Capturing)
					over.Set();
			};
			if (!Check("StartCapture", camera.StartCapture(IddkCaptureMode.FrameBased, 5, IddkQualityMode.Normal, IddkCaptureOperationMode.AutoCapture, IddkEyeSubtype.Left, true, callback, null)))
				return false;
			over.Wait();
			if (!Check("Capture", captureResult))
				return false;

			List<IddkIrisQuality> qualities = new List<IddkIrisQuality>();
			if (!Check("GetResultQuality", camera.GetResultQuality(qualities)))
				return false;
			Console.WriteLine("Quality: score {0}, usable area {1}%", qualities[0].TotalScore, qualities[0].UsableArea);

			// The || short-circuits, so the gallery is committed only after a successful
			// enrollment.
			if (!Check("EnrollCapture", camera.EnrollCapture(enrollId)) || !Check("CommitGallery", camera.CommitGallery()))
				return false;
			Console.WriteLine("Enrolled " + enrollId);

			List<IddkComparisonResult> results = new List<IddkComparisonResult>();
			// 1 is passed as the native maxDistance argument.
			if (!Check("Compare1N", camera.Compare1N(1, results)))
				return false;
			foreach (IddkComparisonResult result in results)
				Console.WriteLine("{0}: distance {1:0.000}", result.EnrollId, result.Distance);
			return true;
		}
	}
}
