/*
 * Contract for filling in a WCF user-name and password client credential.
 */
using System.ServiceModel.Security;

namespace Dralevio.Longinus.Common.WcfClient
{
	public interface IUserNamePasswordSetter
	{
		void Set( UserNamePasswordClientCredential ak_ClientCredential );
	}
}
