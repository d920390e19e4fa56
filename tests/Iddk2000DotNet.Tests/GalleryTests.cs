/*
 * Tests the enrolment gallery: enrolling by capture and by template, commit and load, unenrolling,
 * enrollee lookups, 1:1 and 1:N comparison, and enrolment limits. EnrollAliceAndBob leaves bob's
 * capture current, so comparisons against the current capture match bob at distance 0 and alice at
 * a larger distance. Gallery reads the list through GetGalleryInfo or LoadGallery and checks that
 * count and used both equal the list length and that the capacity is 8.
 */
using System.Collections.Generic;
using System.Linq;
using Iddk2000DotNet;
using Xunit;

namespace Iddk2000DotNet.Tests
{
	public class GalleryTests : CameraTest
	{
		// Enrolls alice's eye (seed 1) by capture and bob's (seed 2) by template; the capture of bob's eye stays.
		void EnrollAliceAndBob()
		{
			Capture(Eye(1));
			Assert.Equal(IddkResult.OK, api.EnrollCapture("alice"));
			Capture(Eye(2));
			Assert.Equal(IddkResult.OK, api.EnrollTemplate("bob", Template()));
		}

		List<string> Gallery(bool load = false)
		{
			List<string> ids = new List<string>();
			IddkInteger count = new IddkInteger(), used = new IddkInteger(), max = new IddkInteger();
			Assert.Equal(IddkResult.OK, load ? api.LoadGallery(ids, count, used, max) : api.GetGalleryInfo(ids, count, used, max));
			Assert.Equal((ids.Count, ids.Count, 8), (count.Value, used.Value, max.Value));
			return ids;
		}

		[Fact]
		public void EnrollCommitLoadAndInfo()
		{
			EnrollAliceAndBob();
			Assert.Equal(new[] { "alice", "bob" }, Gallery());
			// LoadGallery replaces the in-memory gallery with the committed one, which the
			// constructor left empty.
			Assert.Empty(Gallery(load: true));

			EnrollAliceAndBob();
			Assert.Equal(IddkResult.OK, api.CommitGallery());
			// Unenrolling bob after the commit is not committed, so after closing and reopening
			// the device, the load still shows both enrollees.
			Assert.Equal(IddkResult.OK, api.UnenrollTemplate("bob"));
			Assert.Equal(IddkResult.OK, api.CloseDevice());
			Assert.Equal(IddkResult.OK, api.OpenDevice("iCAM stand-in"));
			Assert.Equal(new[] { "alice", "bob" }, Gallery(load: true));
		}

		[Fact]
		public void UnenrollOneAndAll()
		{
			EnrollAliceAndBob();
			Assert.Equal(IddkResult.OK, api.UnenrollTemplate("alice"));
			Assert.Equal(new[] { "bob" }, Gallery());
			// A null id unenrolls everyone.
			Assert.Equal(IddkResult.OK, api.UnenrollTemplate(null));
			Assert.Empty(Gallery());
		}

		[Fact]
		public void EnrolleeInfoAndTemplate()
		{
			Capture(Eye(1), eye: IddkEyeSubtype.Right);
			Assert.Equal(IddkResult.OK, api.EnrollCapture("alice"));
			IddkTemplateInfo info = new IddkTemplateInfo();
			Assert.Equal(IddkResult.OK, api.GetEnrolleeInfo("alice", info));
			Assert.Equal(IddkEyeSubtype.Right, info.EyeSubtype);
			IddkDataBuffer template = new IddkDataBuffer();
			Assert.Equal(IddkResult.OK, api.GetEnrolleeTemplate("alice", template));
			// The stored template equals the template of the capture it was enrolled from.
			Assert.Equal(Template().Data, template.Data);
		}

		[Fact]
		public void Compare11AndWithTemplate()
		{
			EnrollAliceAndBob();
			// bob's capture is current, so bob is at distance 0 and alice falls between 0.3 and
			// 0.4.
			Assert.Equal(IddkResult.OK, api.Compare11("bob", out float distance));
			Assert.Equal(0, distance);
			Assert.Equal(IddkResult.OK, api.Compare11("alice", out distance));
			Assert.InRange(distance, 0.3f, 0.4f);

			IddkDataBuffer aliceTemplate = new IddkDataBuffer();
			Assert.Equal(IddkResult.OK, api.GetEnrolleeTemplate("alice", aliceTemplate));
			Assert.Equal(IddkResult.OK, api.Compare11WithTemplate(aliceTemplate, out float withTemplate));
			// Comparing with alice's template directly gives the same distance as comparing by her
			// id.
			Assert.Equal(distance, withTemplate);
			Assert.Equal(IddkResult.OK, api.Compare11WithTemplate(Template(), out withTemplate));
			Assert.Equal(0, withTemplate);
		}

		[Fact]
		public void Compare1NRanksTheCloserFirst()
		{
			EnrollAliceAndBob();
			List<IddkComparisonResult> results = new List<IddkComparisonResult>();
			Assert.Equal(IddkResult.OK, api.Compare1N(1, results));
			// Results are ordered by ascending distance.
			Assert.Equal(new[] { "bob", "alice" }, results.Select(r => r.EnrollId));
			Assert.Equal(0, results[0].Distance);
			// A 0.25 threshold drops alice, whose distance is between 0.3 and 0.4.
			Assert.Equal(IddkResult.OK, api.Compare1N(0.25f, results));
			Assert.Equal(new[] { "bob" }, results.Select(r => r.EnrollId));
		}

		[Fact]
		public void GalleryRules()
		{
			EnrollAliceAndBob();
			Assert.Equal(IddkResult.GAL_IdNotExist, api.Compare11("carol", out _));
			Assert.Equal(IddkResult.GAL_IdNotExist, api.UnenrollTemplate("carol"));
			Assert.Equal(IddkResult.GAL_IdNotExist, api.GetEnrolleeInfo("carol", new IddkTemplateInfo()));
			// The current capture is bob's eye, so enrolling it under a new id is a duplicate, and
			// enrolling it under bob is refused because that id is already taken.
			Assert.Equal(IddkResult.GAL_EnrollDuplicated, api.EnrollCapture("carol"));
			Assert.Equal(IddkResult.GAL_IdSlotFull, api.EnrollCapture("bob"));
			Assert.Equal(IddkResult.InvalidParameter, api.EnrollCapture(""));
			// Empty ids and 32-character ids are both rejected.
			Assert.Equal(IddkResult.InvalidParameter, api.EnrollTemplate(new string('x', 32), Template()));
			// Enrolling the same template under new ids is accepted, so six more entries plus
			// alice and bob reach the capacity of 8, and a ninth is refused.
			for (int i = 2; i < 8; i++)
				Assert.Equal(IddkResult.OK, api.EnrollTemplate("user" + i, Template()));
			Assert.Equal(IddkResult.GAL_Full, api.EnrollTemplate("carol", Template()));
		}
	}
}
