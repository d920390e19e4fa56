/*
 * Tests camera and customer certificates and encrypted results. The constructor clears the
 * customer certificate (ResetCertificates with the first flag set) and sets known nonvolatile
 * info, so each test starts unable to encrypt until it installs CustomerCertificate. Encrypted
 * outputs change with the volatile info passed in and with the nonvolatile info. Buffer wraps
 * ASCII text in a data buffer for these calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Iddk2000DotNet;
using Xunit;

namespace Iddk2000DotNet.Tests
{
	public class SecurityTests : CameraTest
	{
		/// <summary>
		/// PEM-framed text that UpdateCustomerCertificate accepts; its bare body without the BEGIN
		/// and END lines is refused with SEC_BadData.
		/// </summary>
		static readonly IddkDataBuffer CustomerCertificate = Buffer("-----BEGIN CERTIFICATE-----\nQ049Y3VzdG9tZXI=\n-----END CERTIFICATE-----\n");

		static IddkDataBuffer Buffer(string text)
		{
			return new IddkDataBuffer { Data = Encoding.ASCII.GetBytes(text) };
		}

		public SecurityTests()
		{
			Assert.Equal(IddkResult.OK, api.ResetCertificates(true, false));
			Assert.Equal(IddkResult.OK, api.UpdateNonvolatileInfo(Buffer("nonvolatile")));
		}

		string CameraCertificate()
		{
			IddkDataBuffer certificate = new IddkDataBuffer();
			Assert.Equal(IddkResult.OK, api.GetCameraCertificate(certificate));
			return Encoding.ASCII.GetString(certificate.Data);
		}

		IddkDataBuffer EncryptedTemplate(string volatileInfo)
		{
			IddkDataBuffer encrypted = new IddkDataBuffer();
			Assert.Equal(IddkResult.OK, api.GetEncryptedResultTemplate(Buffer(volatileInfo), encrypted));
			return encrypted;
		}

		[Fact]
		public void CameraCertificateAndReset()
		{
			string certificate = CameraCertificate();
			Assert.StartsWith("-----BEGIN CERTIFICATE-----\n", certificate);
			Assert.EndsWith("\n-----END CERTIFICATE-----\n", certificate);
			// The line between the PEM markers is base64, and its decoded bytes contain the
			// subject CN.
			Assert.Contains("CN=iCAM stand-in", Encoding.ASCII.GetString(System.Convert.FromBase64String(certificate.Split('\n')[1])));
			Assert.Equal(IddkResult.OK, api.ResetCertificates(false, false));
			Assert.Equal(certificate, CameraCertificate());
			// Without either flag the certificate stays the same, while the second flag replaces
			// the camera certificate.
			Assert.Equal(IddkResult.OK, api.ResetCertificates(false, true));
			Assert.NotEqual(certificate, CameraCertificate());
		}

		[Fact]
		public void CustomerCertificateAndCameraPassword()
		{
			Capture(Eye(1));
			Assert.Equal(IddkResult.OK, api.UpdateCustomerCertificate(CustomerCertificate));
			EncryptedTemplate("volatile");
			Assert.Equal(IddkResult.OK, api.ResetCertificates(true, false));
			// Once the customer certificate is cleared, encryption fails with SEC_BadKey.
			Assert.Equal(IddkResult.SEC_BadKey, api.GetEncryptedResultTemplate(Buffer("volatile"), new IddkDataBuffer()));
			Assert.Equal(IddkResult.OK, api.UpdateCameraCertificate(null, Buffer("password")));
		}

		[Fact]
		public void EncryptedImageIsoImageAndTemplate()
		{
			Capture(Eye(1));
			Assert.Equal(IddkResult.OK, api.UpdateCustomerCertificate(CustomerCertificate));
			List<IddkDataBuffer> images = new List<IddkDataBuffer>();
			Assert.Equal(IddkResult.OK, api.GetEncryptedResultImage(IddkImageKind.K2, IddkImageFormat.MonoRaw, 100, Buffer("v1"), images));
			// 6 bytes beyond the 307200 pixel bytes, 307206 in all, and the bytes after the first
			// six are not the plain pixels.
			Assert.Equal(4 + 2 + 640 * 480, images[0].Data.Length);
			Assert.NotEqual(Eye(1), images[0].Data.Skip(6));

			IddkDataBuffer iso = new IddkDataBuffer(), otherIso = new IddkDataBuffer();
			Assert.Equal(IddkResult.OK, api.GetEncryptedResultIsoImage(IddkIsoRevision.Iso2011, IddkImageFormat.MonoRaw, IddkImageKind.K2, 100, IddkEyeSubtype.Left, Buffer("v1"), iso));
			Assert.Equal(IddkResult.OK, api.GetEncryptedResultIsoImage(IddkIsoRevision.Iso2011, IddkImageFormat.MonoRaw, IddkImageKind.K2, 100, IddkEyeSubtype.Left, Buffer("v2"), otherIso));
			// The ISO image adds its own six-byte header, giving 307212 bytes; different volatile
			// info gives different encrypted bytes.
			Assert.Equal(4 + 2 + 6 + 640 * 480, iso.Data.Length);
			Assert.NotEqual(iso.Data.Skip(6), otherIso.Data.Skip(6));

			byte[] template = Template().Data, encrypted = EncryptedTemplate("v1").Data;
			// The encrypted template is the plain template plus six bytes.
			Assert.Equal(4 + 2 + template.Length, encrypted.Length);
			Assert.NotEqual(template, encrypted.Skip(6));
			Assert.NotEqual(encrypted, EncryptedTemplate("v2").Data);
			Assert.Equal(IddkResult.OK, api.UpdateNonvolatileInfo(Buffer("other nonvolatile")));
			// Changing the nonvolatile info changes the ciphertext even with the same volatile
			// info.
			Assert.NotEqual(encrypted, EncryptedTemplate("v1").Data);
		}

		[Fact]
		public void EncryptedEnrolleeTemplateEnrollAndCompare()
		{
			Capture(Eye(1));
			Assert.Equal(IddkResult.OK, api.UpdateCustomerCertificate(CustomerCertificate));
			Assert.Equal(IddkResult.OK, api.EnrollCapture("alice"));
			IddkDataBuffer encrypted = new IddkDataBuffer();
			Assert.Equal(IddkResult.OK, api.GetEncryptedEnrolleeTemplate(Buffer("volatile"), "alice", encrypted));
			// An encrypted enrollee template can be enrolled again, and it decrypts to the
			// original template.
			Assert.Equal(IddkResult.OK, api.EnrollEncryptedTemplate("copy", encrypted));
			IddkDataBuffer copy = new IddkDataBuffer();
			Assert.Equal(IddkResult.OK, api.GetEnrolleeTemplate("copy", copy));
			Assert.Equal(Template().Data, copy.Data);

			Assert.Equal(IddkResult.OK, api.Compare11WithEncryptedTemplate(encrypted, out float distance));
			// The encrypted template is compared with the current capture: distance 0 for the same
			// eye, and 0.3 to 0.4 for seed 2.
			Assert.Equal(0, distance);
			Capture(Eye(2));
			Assert.Equal(IddkResult.OK, api.Compare11WithEncryptedTemplate(encrypted, out distance));
			Assert.InRange(distance, 0.3f, 0.4f);
		}

		[Fact]
		public void NoCustomerCertificateNotPemAndEmptyPassword()
		{
			Capture(Eye(1));
			// With no customer certificate, every encrypted operation fails with SEC_BadKey, and
			// an empty password is invalid.
			Assert.Equal(IddkResult.SEC_BadKey, api.GetEncryptedResultTemplate(Buffer("volatile"), new IddkDataBuffer()));
			Assert.Equal(IddkResult.SEC_BadKey, api.EnrollEncryptedTemplate("alice", Template()));
			Assert.Equal(IddkResult.SEC_BadData, api.UpdateCustomerCertificate(Buffer("Q049Y3VzdG9tZXI=")));
			Assert.Equal(IddkResult.SEC_BadKey, api.Compare11WithEncryptedTemplate(Template(), out _));
			Assert.Equal(IddkResult.InvalidParameter, api.UpdateCameraCertificate(null, new IddkDataBuffer()));

			Assert.Equal(IddkResult.OK, api.UpdateCustomerCertificate(CustomerCertificate));
			// A plain template is not valid encrypted data.
			Assert.Equal(IddkResult.SEC_BadData, api.EnrollEncryptedTemplate("alice", Template()));
			IddkDataBuffer encrypted = EncryptedTemplate("volatile");
			Assert.Equal(IddkResult.OK, api.UpdateNonvolatileInfo(Buffer("other nonvolatile")));
			// Once the nonvolatile info changes, a template encrypted earlier decrypts as
			// corrupted.
			Assert.Equal(IddkResult.TPL_Corrupted, api.EnrollEncryptedTemplate("alice", encrypted));
		}
	}
}
