/*
 * Firewall exception contract keyed by application name: query the firewall state, add, check and
 * remove exceptions. IFirewallHelper2 adds an overload that limits the exception to chosen network
 * profiles.
 */
namespace Dralevio.Longinus.Common.Networking
{
  public interface IFirewallHelper
  {
    bool ExceptionsNotAllowed { get; }
    bool FirewallEnabled { get; } 
    void AddException(string as_ApplicationName, string as_ProcessImageFileName);
    bool HasException(string as_ApplicationName);
    void RemoveException(string as_ApplicationName);
  }

  public interface IFirewallHelper2 : IFirewallHelper
  {
    void AddException(string as_ApplicationName, string as_ProcessImageFileName, ExceptionProfiles ae_Profiles);
  }
}
