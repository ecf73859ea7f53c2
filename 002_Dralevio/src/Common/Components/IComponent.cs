/*
 * A component is itself a service locator and is disposable; it is initialized with an outer
 * locator plus untyped arguments.
 */
using System;



namespace Dralevio.Common.Components
{
public interface IComponent : IServiceLocator, IDisposable
{

void Initialize (IServiceLocator ak_SvLocator, object ak_Arguments);

} // interface IComponent



} // namespace Dralevio.Common.Components
