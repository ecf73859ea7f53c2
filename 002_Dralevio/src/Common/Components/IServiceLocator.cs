using System;



namespace Dralevio.Common.Components
{
/// <summary>
/// Looks up a service by its type. The return value must be cast to that type.
/// </summary>
public interface IServiceLocator
{
object FindService (Type ak_Type);
} // interface IServiceLocator



} // namespace Dralevio.Common.Components
