namespace Dralevio.Common
{
/// <summary>
/// License details, exposed as read-only values.
/// </summary>
public interface ILicense
{
string Key { get; }
string CustomerName { get; }
} // interface ILicense



} // namespace Dralevio.Common
