namespace Dralevio.Common
{
/// <summary>
/// The values are spaced 100 apart, so a value between two members can be cast in.
/// </summary>
public enum e_EventHandlerPriority: short
{
Lowest = 0,
Low = 100,
Medium = 200,
High = 300,
Highest = 400,
} // enum e_EventHandlerPriority



} // namespace Dralevio.Common
