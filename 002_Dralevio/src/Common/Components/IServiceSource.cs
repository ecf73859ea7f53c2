namespace Dralevio.Common.Components
{



/// <summary>
/// A typed holder for a service. The class constraint means the service must be a reference type.
/// </summary>
public interface IServiceSource<TService> where TService : class
{

TService Service { get; }

} // interface IServiceSource<TService>



} // namespace Dralevio.Common.Components
