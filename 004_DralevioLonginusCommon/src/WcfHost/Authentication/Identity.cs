using System;
using System.Security.Principal;

namespace Dralevio.Longinus.Common.WcfHost.Authentication
{
	/// <summary>
	/// <see cref="IIdentity"/> with settable properties.
	/// </summary>
	public class Identity : IIdentity
	{
		#region Interface IIdentity
		/// <summary>
		/// Gets the type of authentication used.
		/// </summary>
		/// <value></value>
		/// <returns>The type of authentication used to identify the user.
		/// </returns>
		public String AuthenticationType
		{
			// Stored as given with no checks; null is accepted for AuthenticationType and Name.
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether the user has been authenticated.
		/// </summary>
		/// <value></value>
		/// <returns>true if the user was authenticated; otherwise, false.
		/// </returns>
		public Boolean IsAuthenticated
		{
			// Independent of AuthenticationType and Name and never derived from them, so callers
			// set it explicitly.
			get;
			set;
		}

		/// <summary>
		/// Gets the name of the current user.
		/// </summary>
		/// <value></value>
		/// <returns>The name of the user on whose behalf the code is running.
		/// </returns>
		public String Name
		{
			get;
			set;
		}
		#endregion
	}
}
