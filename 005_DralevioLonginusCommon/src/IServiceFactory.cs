/*
 * Creates sessions over a service contract InterfaceT, which must be a reference type.
 */
namespace Dralevio.Longinus.Common
{
  public interface IServiceFactory<InterfaceT>
    where InterfaceT : class
  {
    IServiceSession<InterfaceT> CreateSession();
  }
}
