namespace Dralevio.Common.Diagnostics
{



/// <summary>
/// Turns a traced value into text.
/// </summary>
public interface ITraceFormatter
{
string Format (object value);
} // interface ITraceFormatter



} // namespace Dralevio.Common.Diagnostics
