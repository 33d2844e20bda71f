/*
 * Turns a remote status snapshot into a ConnectionState holding a plan code, a plan name and two
 * limits, then renders that state as an invariant-culture message. BuildStatusReport prefers
 * limits sent in the snapshot, then three fixed tiers matched by normalized code, and otherwise
 * marks both limits unlimited. FormatStatusMessage joins the name with fragments built by the
 * helpers below.
 */
namespace ApiClient
{
	public sealed partial class LicenseValidator
	{
		private static LicenseValidator.ConnectionState BuildStatusReport(LicenseValidator.RemoteStatusSnapshot remoteStatusSnapshot)
		{
			string input = NormalizeText(remoteStatusSnapshot == null ? string.Empty : remoteStatusSnapshot.PlanCode);
			// Any explicit limit or unlimited flag in the snapshot wins over the code tables, and
			// a blank PlanName gets the same fallback name as the final default.
			if (remoteStatusSnapshot != null && (remoteStatusSnapshot.MaxPrinters.HasValue || remoteStatusSnapshot.MaxAets.HasValue || remoteStatusSnapshot.UnlimitedPrinters || remoteStatusSnapshot.UnlimitedAets))
			{
				return new LicenseValidator.ConnectionState(input, IsNullOrEmptyText(remoteStatusSnapshot.PlanName) ? Module.q<string>(1269461709U) : remoteStatusSnapshot.PlanName, remoteStatusSnapshot.MaxPrinters, remoteStatusSnapshot.MaxAets, remoteStatusSnapshot.UnlimitedPrinters, remoteStatusSnapshot.UnlimitedAets);
			}
			// Any of six codes selects this tier with fixed limits 1 and 10; the state stores a
			// fixed code, not the input.
			if (AreEqual(input, Module.p<string>(4230813390U)) || AreEqual(input, Module.p<string>(2718852786U)) || AreEqual(input, Module.p<string>(2214865918U)) || AreEqual(input, Module.p<string>(823362572U)) || AreEqual(input, Module.q<string>(197101831U)) || AreEqual(input, Module.q<string>(4180203893U)))
			{
				return new LicenseValidator.ConnectionState(Module.p<string>(823362572U), Module.p<string>(1184734346U), new int?(1), new int?(10), false, false);
			}
			// This tier caps the first limit at 5 and sets the second limit's unlimited flag
			// instead of giving it a count.
			if (AreEqual(input, Module.t<string>(3518160922U)) || AreEqual(input, Module.p<string>(560290220U)) || AreEqual(input, Module.q<string>(2257034950U)) || AreEqual(input, Module.r<string>(550675574U)) || AreEqual(input, Module.p<string>(1064277088U)) || AreEqual(input, Module.t<string>(3665661219U)))
			{
				return new LicenseValidator.ConnectionState(Module.r<string>(2286512830U), Module.q<string>(3608450964U), new int?(5), null, false, true);
			}
			if (AreEqual(input, Module.s<string>(2714949808U)) || AreEqual(input, Module.s<string>(1256022034U)) || AreEqual(input, Module.t<string>(2292722143U)) || AreEqual(input, Module.p<string>(3557219553U)) || AreEqual(input, Module.r<string>(4081470323U)) || AreEqual(input, Module.s<string>(227967059U)))
			{
				return new LicenseValidator.ConnectionState(Module.t<string>(2099785443U), Module.s<string>(2385008379U), new int?(1), new int?(1), false, false);
			}
			// Unmatched or empty codes keep the normalized input, get no counts and set both
			// unlimited flags.
			return new LicenseValidator.ConnectionState(input, Module.q<string>(1269461709U), null, null, true, true);
		}

		/// <summary>
		/// The caller must pass a non-null snapshot; negotiation's DestinationPath names the plan
		/// when PlanName is blank.
		/// </summary>
		private static string FormatStatusMessage(LicenseValidator.RemoteStatusSnapshot remoteStatusSnapshot, LicenseValidator.ConnectionState negotiation)
		{
			return FormatText(GetInvariantCulture(), Module.p<string>(1332183479U), new object[]
			{
				CleanText(IsNullOrEmptyText(remoteStatusSnapshot.PlanName) ? negotiation.DestinationPath : remoteStatusSnapshot.PlanName),
				FormatCountLabel(negotiation),
				FormatOptionalValue(negotiation),
				FormatStatusDetails(remoteStatusSnapshot, negotiation)
			});
		}

		private static string FormatCountLabel(LicenseValidator.ConnectionState negotiation)
		{
			if (negotiation == null || negotiation.IsRetry)
			{
				return Module.r<string>(1485532968U);
			}
			// A missing RangeStart counts as 0, and only a count of exactly 1 drops the suffix: 1
			// gets an empty second argument, while 0 or 5 get the suffix value.
			int count = negotiation.RangeStart.GetValueOrDefault();
			return FormatText(GetInvariantCulture(), Module.q<string>(3258248848U), new object[]
			{
				count,
				(count == 1) ? string.Empty : Module.q<string>(2998361153U)
			});
		}

		private static string FormatOptionalValue(LicenseValidator.ConnectionState negotiation)
		{
			if (negotiation == null || negotiation.IsEnabled)
			{
				return Module.r<string>(2479510599U);
			}
			// A missing RangeEnd is formatted as 0.
			return FormatText(GetInvariantCulture(), Module.t<string>(2252881284U), new object[]
			{
				negotiation.RangeEnd.GetValueOrDefault()
			});
		}
	}
}
