/*
 * Pairs a URL prefix with an optional account security identifier and resolves that identifier to
 * an account name when asked.
 */
using System;
using System.Security.Principal;

namespace Dralevio.Common.Tools
{
	public class UrlReservationInfo
	{
		public UrlReservationInfo(string urlPrefix, SecurityIdentifier accountSid)
		{
			if (urlPrefix == null) throw new ArgumentNullException("urlPrefix");

			UrlPrefix = urlPrefix;
			AccountSid = accountSid;
		}

		public string UrlPrefix { get; private set; }
		public SecurityIdentifier AccountSid { get; private set; }
		public string AccountName
		{
			get
			{
				if (AccountSid == null) return null;
				// Resolved on each read, not cached; Translate throws if the SID maps to no
				// account.
				return AccountSid.Translate(typeof(NTAccount)).Value;
			}
		}
	}
}
