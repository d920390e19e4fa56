/*
 * Declares the entry points of the native Iddk2000 library as P/Invoke stubs, one extern per
 * native function, grouped by purpose. The Miscellaneous group, Iddk_OpenDevice and
 * Iddk_GetImageData take no device handle; every other stub takes the handle that Iddk_OpenDevice
 * writes out. Lists come back as a native pointer plus a count, and the caller reads the entries
 * from that pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Iddk2000DotNet
{
	// Declarations of the native IDDK 2000 SDK (Iddk2000) functions called by Iddk2000APIs.
	internal static class IddkNativeMethods
	{
		/// <summary>
		/// Given without an extension; the runtime adds the platform's library prefix and suffix
		/// when it probes for the file.
		/// </summary>
		const string Dll = "Iddk2000";

		#region Miscellaneous API
		/// <summary>
		/// The only import whose return is a raw number instead of an IddkResult code.
		/// </summary>
		[DllImport(Dll)] internal static extern uint Iddk_GetSdkVersion();
		/// <summary>
		/// size goes by reference, so the native side can both read and update it; sdkDescription
		/// is a raw buffer supplied by the caller.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetSdkDescription(IntPtr sdkDescription, ref int size);
		/// <summary>
		/// ref passes the struct's address, so the native code can read and write the caller's
		/// copy; the Set form is declared the same way.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetSdkConfig(ref InternalIddkConfig iddkConfig);
		[DllImport(Dll)] internal static extern IddkResult Iddk_SetSdkConfig(ref InternalIddkConfig iddkConfig);
		/// <summary>
		/// Returns a native pointer to the device descriptions and their count; the caller reads
		/// the entries from that pointer.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_ScanDevices(out IntPtr deviceDescs, out int numberOfDevices);
		#endregion

		#region Device Control API
		/// <summary>
		/// The string is marshalled with the default DllImport character set; the handle written to
		/// hDevice is what every later device call takes.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_OpenDevice(string deviceDesc, out IntPtr hDevice);
		[DllImport(Dll)] internal static extern IddkResult Iddk_CloseDevice(IntPtr hDevice);
		/// <summary>
		/// The info object is a class, so it travels as a pointer, and [In, Out] copies what the
		/// native code writes back into it.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetDeviceInfo(IntPtr hDevice, [In, Out] IddkDeviceInfo deviceInfo);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetDeviceConfig(IntPtr hDevice, [In, Out] IddkDeviceConfig deviceConfig);
		[DllImport(Dll)] internal static extern IddkResult Iddk_SetDeviceConfig(IntPtr hDevice, [In, Out] IddkDeviceConfig deviceConfig);
		[DllImport(Dll)] internal static extern IddkResult Iddk_InitCamera(IntPtr hDevice, out int imageWidth, out int imageHeight);
		[DllImport(Dll)] internal static extern IddkResult Iddk_DeinitCamera(IntPtr hDevice);
		/// <summary>
		/// autoLeds is a bool and marshals as a four-byte BOOL by default. captureProc becomes a
		/// native function pointer that stays valid only while the delegate is still referenced.
		/// param goes as a pointer to its bytes, or as a null pointer when null.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_StartCapture(IntPtr hDevice, IddkCaptureMode captureMode, int captureModeParam, IddkQualityMode qualityMode, IddkCaptureOperationMode operationMode, IddkEyeSubtype eyeSubtype, bool autoLeds, IDDKCAPTUREPROC captureProc, byte[] param);
		[DllImport(Dll)] internal static extern IddkResult Iddk_StopCapture(IntPtr hDevice);
		[DllImport(Dll)] internal static extern IddkResult Iddk_ClearCapture(IntPtr hDevice, IddkEyeSubtype eyeSubtype);
		[DllImport(Dll)] internal static extern IddkResult Iddk_OperateCapture(IntPtr hDevice);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetCaptureStatus(IntPtr hDevice, out IddkCaptureStatus captureStatus);
		/// <summary>
		/// Hands back an image array pointer, its count and the current capture status in one call.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetStreamImage(IntPtr hDevice, out IntPtr images, out int numberOfImages, out IddkCaptureStatus captureStatus);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetResultImage(IntPtr hDevice, IddkImageKind imageKind, IddkImageFormat imageFormat, byte compressionQuality, out IntPtr images, out int numberOfImages);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetResultQuality(IntPtr hDevice, out IntPtr qualities, out int numberOfQualities);
		/// <summary>
		/// Takes an image pointer instead of a device handle and copies its data into the out
		/// InternalIddkImage.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetImageData(IntPtr lanvevexImage, out InternalIddkImage image);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetResultIsoImage(IntPtr hDevice, IddkIsoRevision isoRevision, IddkImageFormat imageFormat, IddkImageKind imageKind, byte compressionQuality, IddkEyeSubtype eyeSubtype, out InternalIddkDataBuffer isoImage);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetResultTemplate(IntPtr hDevice, out InternalIddkDataBuffer template);
		/// <summary>
		/// template is a raw pointer to template data; the info object is filled in place through
		/// [In, Out].
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetTemplateInfo(IntPtr hDevice, IntPtr template, [In, Out] IddkTemplateInfo templateInfo);
		#endregion

		#region Enrolling & Gallery API
		/// <summary>
		/// enrollIds is ref, so a pointer goes in and the native side may replace it; the ID count
		/// and slot figures come back as out ints.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_LoadGallery(IntPtr hDevice, ref IntPtr enrollIds, out int numberOfEnrollIds, out int numberOfUsedSlots, out int numberOfMaxSlots);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetGalleryInfo(IntPtr hDevice, ref IntPtr enrollIds, out int numberOfEnrollIds, out int numberOfUsedSlots, out int numberOfMaxSlots);
		[DllImport(Dll)] internal static extern IddkResult Iddk_EnrollTemplate(IntPtr hDevice, string enrollId, IntPtr template);
		/// <summary>
		/// Program enrolls through this stub and then calls Iddk_CommitGallery, in that order.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_EnrollCapture(IntPtr hDevice, string enrollId);
		[DllImport(Dll)] internal static extern IddkResult Iddk_UnenrollTemplate(IntPtr hDevice, string unenrollId);
		[DllImport(Dll)] internal static extern IddkResult Iddk_CommitGallery(IntPtr hDevice);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetEnrolleeInfo(IntPtr hDevice, string enrolleeId, [In, Out] IddkTemplateInfo templateInfo);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetEnrolleeTemplate(IntPtr hDevice, string enrolleeId, out InternalIddkDataBuffer template);
		#endregion

		#region Template Comparison API
		/// <summary>
		/// The comparison distance comes back through an out float.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_Compare11(IntPtr hDevice, string enrollId, out float distance);
		[DllImport(Dll)] internal static extern IddkResult Iddk_Compare11WithTemplate(IntPtr hDevice, IntPtr template, out float distance);
		/// <summary>
		/// maxDistance goes in as a float, and the results come back as a native pointer and count.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_Compare1N(IntPtr hDevice, float maxDistance, out IntPtr comparisonResults, out int numberOfResults);
		#endregion

		#region Tamper-resistance APIs
		[DllImport(Dll)] internal static extern IddkResult Iddk_UpdateCustomerCertificate(IntPtr hDevice, IntPtr signedX509Cert);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetCameraCertificate(IntPtr hDevice, out InternalIddkDataBuffer camX509Cert);
		/// <summary>
		/// Certificate, password and nonvolatile data go in as raw pointers, so the caller must
		/// keep that memory valid for the whole call.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_UpdateCameraCertificate(IntPtr hDevice, IntPtr signedPfxCert, IntPtr encryptedPassword);
		[DllImport(Dll)] internal static extern IddkResult Iddk_UpdateNonvolatileInfo(IntPtr hDevice, IntPtr encryptedNonvolatile);
		/// <summary>
		/// Same image arguments as Iddk_GetResultImage plus a volatileInfo pointer, returning an
		/// array pointer and count.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetEncryptedResultImage(IntPtr hDevice, IddkImageKind imageKind, IddkImageFormat imageFormat, byte compressionQuality, IntPtr volatileInfo, out IntPtr encryptedImages, out int numberOfImages);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetEncryptedResultIsoImage(IntPtr hDevice, IddkIsoRevision isoRevision, IddkImageFormat imageFormat, IddkImageKind imageKind, byte compressionQuality, IddkEyeSubtype eyeSubtype, IntPtr volatileInfo, out InternalIddkDataBuffer encryptedIsoImage);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetEncryptedResultTemplate(IntPtr hDevice, IntPtr volatileInfo, out InternalIddkDataBuffer encryptedTemplate);
		[DllImport(Dll)] internal static extern IddkResult Iddk_EnrollEncryptedTemplate(IntPtr hDevice, string enrollId, IntPtr encryptedTemplate);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetEncryptedEnrolleeTemplate(IntPtr hDevice, IntPtr volatileInfo, string enrollId, out InternalIddkDataBuffer encryptedTemplate);
		[DllImport(Dll)] internal static extern IddkResult Iddk_Compare11WithEncryptedTemplate(IntPtr hDevice, IntPtr encryptedTemplate, out float distance);
		#endregion

		#region Miscellaneous APIs - admin
		/// <summary>
		/// on is a single byte rather than a bool, which would marshal as four bytes.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_ControlLed(IntPtr hDevice, IddkLedId ledId, byte on, uint duration);
		[DllImport(Dll)] internal static extern IddkResult Iddk_ControlBlinkingLed(IntPtr hDevice, IddkLedId ledId, byte on, uint halfCycle, uint duration);
		[DllImport(Dll)] internal static extern IddkResult Iddk_EnrollAsAdmin(IntPtr hDevice, string enrollId);
		[DllImport(Dll)] internal static extern IddkResult Iddk_UnenrollAdmin(IntPtr hDevice, string enrollId);
		[DllImport(Dll)] internal static extern IddkResult Iddk_SetUserRole(IntPtr hDevice, string enrollId, IddkSystemRole userRole);
		/// <summary>
		/// The role enum is marshalled as its underlying integer.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_Login(IntPtr hDevice, string enrollId, IddkSystemRole sysRole);
		[DllImport(Dll)] internal static extern IddkResult Iddk_Logout(IntPtr hDevice);
		[DllImport(Dll)] internal static extern IddkResult Iddk_GetAdminGalleryInfo(IntPtr hDevice, ref IntPtr enrollIds, out int numberOfEnrollIds, out int numberOfUsedSlots, out int numberOfMaxSlots);
		[DllImport(Dll)] internal static extern IddkResult Iddk_LockDevice(IntPtr hDevice);
		[DllImport(Dll)] internal static extern IddkResult Iddk_UnlockDevice(IntPtr hDevice);
		/// <summary>
		/// Both flags are single bytes, again avoiding the four-byte bool marshalling.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_ResetCertificates(IntPtr hDevice, byte deleteCustCert, byte regenCamCert);
		[DllImport(Dll)] internal static extern IddkResult Iddk_SleepDevice(IntPtr hDevice, IddkSleepCode sleepCode, uint sleepArg);
		/// <summary>
		/// None of these stubs throws on a failed result code, so every caller has to check the
		/// returned IddkResult itself.
		/// </summary>
		[DllImport(Dll)] internal static extern IddkResult Iddk_Recovery(IntPtr hDevice, IddkRecoveryCode code);
		#endregion
	}
}
