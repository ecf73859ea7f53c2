/*
 * Authorization policy that hands one fixed principal to WCF. Evaluate adds a claim set holding
 * only the principal's identity name and stores the principal in the evaluation context under the
 * key "Principal". Returning true tells WCF the policy is complete, so it is not evaluated again.
 */
using System;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.Security.Principal;

namespace Dralevio.Longinus.Common.WcfHost.Authentication
{
	/// <summary>
	/// A class representing the current <see cref="IPrincipal"/>.
	/// </summary>
	internal class PrincipalAuthorizationPolicy : IAuthorizationPolicy
	{
		#region Constructor
		public PrincipalAuthorizationPolicy(IPrincipal principal)
		{
			this.principal = principal;
		}
		#endregion

		#region Interface IAuthorizationPolicy
		public string Id
		{
			get
			{
				return uniqueId.ToString();
			}
		}

		public ClaimSet Issuer
		{
			get
			{
				return ClaimSet.System;
			}
		}

		public bool Evaluate(EvaluationContext evaluationContext, ref object state)
		{
			// Add information about the claims
			evaluationContext.AddClaimSet(this, new DefaultClaimSet(Claim.CreateNameClaim(principal.Identity.Name)));
			evaluationContext.Properties["Principal"] = principal;

			// Always return true.
			return true;
		}
		#endregion

		#region Private Fields

		readonly IPrincipal principal;
		/// <summary>
		/// Generated once per instance, so Id stays the same for the policy's whole life.
		/// </summary>
		readonly Guid uniqueId = Guid.NewGuid();
		#endregion
	}
}
