using System;
using System.Linq;
using System.Security.Principal;

namespace Dralevio.Longinus.Common.WcfHost.Authentication
{
	/// <summary>
	/// <see cref="IPrincipal"/>.
	/// </summary>
	public class Principal : IPrincipal
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="Principal"/> class.
		/// Set the <see cref="IIdentity"/> and the Roles.
		/// </summary>
		/// <param name="identity"> Use the passed in identity </param>
		/// <param name="roles"> Set the roles  </param>
		public Principal(IIdentity identity, string[] roles)
		{
			// Identity must be non-null; ToString reads Identity.Name without a check.
			if (identity == null)
			{
				throw new ArgumentNullException("identity");
			}

			Identity = identity;

			// The array is kept by reference, not copied. A null array means the principal is in
			// every role.
			this.roles = roles;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Principal"/> class. Use the passed in identity imply that it is in all roles
		/// </summary>
		/// <param name="identity"> Use the passed in identity </param>
		public Principal(IIdentity identity)
			: this(identity, null)
		{
		}

		#endregion

		#region Interface IPrincipal

		public IIdentity Identity { get; private set; }

		/// <summary>
		/// Return true if the passed in <paramref name="role"/> is contained in the list of roles, or if there is no list of roles.
		/// </summary>
		/// <param name="role"></param>
		/// <returns></returns>
		public bool IsInRole(string role)
		{
			// If not in roles implies that it is in all
			if (roles == null)
			{
				return true;
			}
			else
			{
				// Ordinal comparison ignoring case, so "Admin" matches "admin". An empty array
				// matches no role.
				return roles.Any(r => string.Equals(r, role, StringComparison.OrdinalIgnoreCase));
			}
		}
		#endregion

		#region Public Methods

		public override string ToString()
		{
			return string.Format("Principal: Identity name = {0}, roles = '{1}'",
				Identity.Name,
				roles == null ? "All" : string.Join(",", roles.ToArray()));
		}
		#endregion

		#region Private Members

		// These are the available roles
		readonly string[] roles;
		#endregion
	}
}
