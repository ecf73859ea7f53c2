namespace Dralevio.Common
{
/// <summary>
/// A scheduler event that carries a caller-supplied state object, which is handed to its callback.
/// </summary>
public interface ICallbackSchedulerEvent : ISchedulerEvent
{

object State { get; set; }

} // inteface ICallbackSchedulerEvent



} // namespace Dralevio.Common
