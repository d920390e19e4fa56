/*
 * Tests the admin gallery, login roles, device lock, LED and sleep logging, and recovery against
 * the camera that CameraTest opens with an empty committed gallery. Log swaps process stderr (file
 * descriptor 2) for a temp file around an action, so the SDK's log lines can be compared as text;
 * it turns the SDK config's EnableLog on or off for the action and resets the config to defaults
 * afterwards. Admins reads the admin gallery and checks that the reported count equals the list
 * length. Identities come from Eye seeds shown through Capture, so the seed decides which enrollee
 * a later login or enrolment matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Iddk2000DotNet;
using Xunit;

namespace Iddk2000DotNet.Tests
{
	public class AdminTests : CameraTest
	{
		/// <summary>
		/// Raw libc descriptor calls, so the redirection works at descriptor level and catches any
		/// write to descriptor 2 in this process, not only writes through Console.Error.
		/// </summary>
		[DllImport("libc")] static extern int dup(int fd);
		[DllImport("libc")] static extern int dup2(int fd, int fd2);
		[DllImport("libc")] static extern int close(int fd);

		// What the stand-in writes to stderr during the action, with the SDK config's EnableLog on or off.
		static string Log(bool enableLog, Action action)
		{
			string path = Path.GetTempFileName();
			Assert.Equal(IddkResult.OK, Iddk2000APIs.SetSdkConfig(new IddkConfig { EnableLog = enableLog }));
			// Keeps a duplicate of the real stderr; without it descriptor 2 could not be pointed
			// back after the action and would stay on the temp file.
			int stderr = dup(2);
			using (FileStream file = File.OpenWrite(path))
			{
				// On Unix the SafeFileHandle value is the file descriptor, so dup2 makes
				// descriptor 2 write into the temp file.
				dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
				action();
				// Restores stderr before the file stream is disposed, then closes the spare
				// duplicate so no descriptor is left open.
				dup2(stderr, 2);
				close(stderr);
			}
			// SDK config is static and process-wide, so it goes back to defaults here so that
			// EnableLog does not carry into later tests.
			Assert.Equal(IddkResult.OK, Iddk2000APIs.SetSdkConfig(new IddkConfig()));
			// Read after the using block, once the stream is closed.
			return File.ReadAllText(path);
		}

		List<string> Admins()
		{
			List<string> ids = new List<string>();
			IddkInteger count = new IddkInteger();
			// Fills ids and count; the last two outputs are not requested.
			Assert.Equal(IddkResult.OK, api.GetAdminGalleryInfo(ids, count, null, null));
			Assert.Equal(ids.Count, count.Value);
			return ids;
		}

		[Fact]
		public void LedsAreLoggedWhenEnabled()
		{
			string log = Log(true, () =>
			{
				Assert.Equal(IddkResult.OK, api.ControlLed(IddkLedId.Green, true, 500));
				Assert.Equal(IddkResult.OK, api.ControlBlinkingLed(IddkLedId.Red, false, 100, 1000));
				Assert.Equal(IddkResult.InvalidParameter, api.ControlLed((IddkLedId)7, true, 500));
			});
			// LEDs are logged by number, with the Green call shown as 1 and Red as 2; the call
			// with the out-of-range id 7 is refused and logs nothing, so exactly two lines appear.
			Assert.Equal("iddk2000 stand-in: LED 1 on, duration 500 ms\niddk2000 stand-in: LED 2 blinking off, half cycle 100 ms, duration 1000 ms\n", log);
			// With EnableLog off, the same successful call writes nothing at all.
			Assert.Empty(Log(false, () => api.ControlLed(IddkLedId.Green, true, 500)));
		}

		[Fact]
		public void AdminsAndUserRoles()
		{
			Capture(Eye(1));
			Assert.Equal(IddkResult.OK, api.EnrollAsAdmin("root"));
			Capture(Eye(2));
			Assert.Equal(IddkResult.OK, api.EnrollCapture("bob"));
			// bob is enrolled only as a user, so he is not listed until SetUserRole promotes him,
			// after which he follows root in order.
			Assert.Equal(new[] { "root" }, Admins());
			Assert.Equal(IddkResult.OK, api.SetUserRole("bob", IddkSystemRole.Admin));
			Assert.Equal(new[] { "root", "bob" }, Admins());
			Assert.Equal(IddkResult.OK, api.UnenrollAdmin("root"));
			List<string> admins = Admins();
			Assert.Equal(new[] { "bob" }, admins);
			Assert.Equal(IddkResult.OK, api.SetUserRole("bob", IddkSystemRole.User));
			// After demotion bob is still enrolled, but he is no longer in the admin gallery, so
			// UnenrollAdmin reports his id as missing.
			Assert.Equal(IddkResult.GAL_IdNotExist, api.UnenrollAdmin("bob"));
			Assert.Equal(IddkResult.OK, api.SetUserRole("bob", IddkSystemRole.Admin));
			Assert.Equal(IddkResult.OK, api.UnenrollAdmin("bob"));
			// The list still holds "bob" from before and comes back empty, so the call replaces
			// the list's contents instead of appending; a null count is accepted.
			Assert.Equal(IddkResult.OK, api.GetAdminGalleryInfo(admins, null, null, null));
			Assert.Empty(admins);
		}

		[Fact]
		public void LoginAndLogout()
		{
			Capture(Eye(1));
			Assert.Equal(IddkResult.OK, api.EnrollAsAdmin("root"));
			Assert.Equal(IddkResult.OK, api.Login("root", IddkSystemRole.Admin));
			// An admin session may demote itself, and the session stays usable until Logout.
			Assert.Equal(IddkResult.OK, api.SetUserRole("root", IddkSystemRole.User));
			Assert.Equal(IddkResult.OK, api.Logout());
			Assert.Equal(IddkResult.OK, api.Login("root", IddkSystemRole.User));
			// A User session may not raise a role, not even its own.
			Assert.Equal(IddkResult.SEC_PrivilegeRestricted, api.SetUserRole("root", IddkSystemRole.Admin));
			Assert.Equal(IddkResult.OK, api.Logout());
			// With no session open, the role change is allowed again.
			Assert.Equal(IddkResult.OK, api.SetUserRole("root", IddkSystemRole.Admin));
		}

		[Fact]
		public void LockAndUnlock()
		{
			Assert.Equal(IddkResult.OK, api.InitCamera(null, null));
			Assert.Equal(IddkResult.OK, api.LockDevice());
			ManualResetEventSlim calledBack = new ManualResetEventSlim();
			// While the device is locked, StartCapture is refused and the 100 ms wait confirms the
			// callback is never invoked.
			Assert.Equal(IddkResult.DEV_Locked, api.StartCapture(IddkCaptureMode.FrameBased, 3, IddkQualityMode.Normal, IddkCaptureOperationMode.AutoCapture, IddkEyeSubtype.Left, false, (sender, images, status, result) => calledBack.Set(), null));
			Assert.False(calledBack.Wait(100));
			Assert.Equal(IddkResult.OK, api.UnlockDevice());
			// After UnlockDevice, capture and enrolment work as usual.
			Capture(Eye(1));
			Assert.Equal(IddkResult.OK, api.EnrollCapture("alice"));
		}

		[Fact]
		public void SleepIsLogged()
		{
			string log = Log(true, () =>
			{
				Assert.Equal(IddkResult.OK, api.SleepDevice(IddkSleepCode.Standby, 10));
				Assert.Equal(IddkResult.OK, api.SleepDevice(IddkSleepCode.Sleep, 20));
			});
			// Each sleep call is logged with its code and argument, in call order.
			Assert.Equal("iddk2000 stand-in: standby, argument 10\niddk2000 stand-in: sleep, argument 20\n", log);
		}

		[Fact]
		public void RecoveryOfCameraAndGallery()
		{
			Capture(Eye(1));
			Assert.Equal(IddkResult.OK, api.EnrollCapture("alice"));
			// Gallery recovery drops the enrolled alice.
			Assert.Equal(IddkResult.OK, api.Recovery(IddkRecoveryCode.Gallery));
			Assert.Equal(IddkResult.GAL_IdNotExist, api.GetEnrolleeInfo("alice", new IddkTemplateInfo()));
			Assert.Equal(IddkResult.OK, api.Recovery(IddkRecoveryCode.Camera));
			// Camera recovery discards the captured result, so enrolling right after finds no
			// qualified frame.
			Assert.Equal(IddkResult.SE_NoQualifiedFrame, api.EnrollCapture("alice"));
			// A 100-frame capture is still running when the next recovery comes, and that recovery
			// leaves it in Abort.
			Assert.Equal(IddkResult.OK, api.StartCapture(IddkCaptureMode.FrameBased, 100, IddkQualityMode.Normal, IddkCaptureOperationMode.AutoCapture, IddkEyeSubtype.Left, false, null, null));
			Assert.Equal(IddkResult.OK, api.Recovery(IddkRecoveryCode.Camera));
			Assert.Equal(IddkResult.OK, api.GetCaptureStatus(out IddkCaptureStatus status));
			Assert.Equal(IddkCaptureStatus.Abort, status);
			// Unknown recovery code 7 is rejected.
			Assert.Equal(IddkResult.InvalidParameter, api.Recovery((IddkRecoveryCode)7));
		}

		[Fact]
		public void RefusedLoginRestrictedUserLockedDeviceAndDeepSleep()
		{
			Capture(Eye(1));
			Assert.Equal(IddkResult.OK, api.EnrollCapture("alice"));
			// alice is enrolled only as a user, so an admin login fails even while her eye is
			// shown.
			Assert.Equal(IddkResult.AuthenFailed, api.Login("alice", IddkSystemRole.Admin));
			Capture(Eye(2));
			// The eye from seed 2 does not match alice's enrolment, so the user login fails as
			// well.
			Assert.Equal(IddkResult.AuthenFailed, api.Login("alice", IddkSystemRole.User));

			Capture(Eye(1));
			Assert.Equal(IddkResult.OK, api.Login("alice", IddkSystemRole.User));
			// A User session cannot enroll admins, lock the device or reset certificates.
			Assert.Equal(IddkResult.SEC_PrivilegeRestricted, api.EnrollAsAdmin("root"));
			Assert.Equal(IddkResult.SEC_PrivilegeRestricted, api.LockDevice());
			Assert.Equal(IddkResult.SEC_PrivilegeRestricted, api.ResetCertificates(true, true));
			Assert.Equal(IddkResult.OK, api.Logout());

			// With no session open, LockDevice succeeds, and 1:N comparison is then refused with
			// DEV_Locked until the unlock.
			Assert.Equal(IddkResult.OK, api.LockDevice());
			Assert.Equal(IddkResult.DEV_Locked, api.Compare1N(1, new List<IddkComparisonResult>()));
			Assert.Equal(IddkResult.OK, api.UnlockDevice());

			// Standby and Sleep are accepted elsewhere, but DeepSleep is not supported.
			Assert.Equal(IddkResult.UnsupportedCommand, api.SleepDevice(IddkSleepCode.DeepSleep, 0));
		}
	}
}
