/*
 * Host-side service info with a settable flag for whether the service is advertised.
 */
namespace Dralevio.Longinus.Common.WcfHost
{
	public interface IService : IServiceInfo
	{
		bool IsAdvertised { get; set; }
	}
}
