/*
 * A service locator that also accepts registrations keyed by interface type. TryRegisterService
 * reports failure through its bool, while RegisterService has no result.
 */
using System;



namespace Dralevio.Common.Components
{



public interface IGlobalServiceTable : IServiceLocator
{

bool TryRegisterService (object ak_Service, Type ak_InterfaceType);

void RegisterService (object ak_Service, Type ak_InterfaceType);

bool UnregisterService (object ak_Service, Type ak_InterfaceType);

} // interface IGlobalServiceTable



} // namespace Dralevio.Common.Components
