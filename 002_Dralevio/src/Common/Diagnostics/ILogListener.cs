namespace Dralevio.Common.Diagnostics
{



/// <summary>
/// A listener registered with ITrace; it receives the entries that pass its filter.
/// </summary>
public interface ILogListener
{
void OnMessage (ITraceMessage traceEntry);
} // interface ILogListener



} // namespace Dralevio.Common.Diagnostics
