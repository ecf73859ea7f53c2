namespace Dralevio.Common.Components
{
/// <summary>
/// A component that can be turned on and off without being disposed.
/// </summary>
public interface IActivatable
{

bool IsActive { get; }

void Activate();

void Deactivate();

} // interface IActivatable



} // namespace Dralevio.Common.Components
