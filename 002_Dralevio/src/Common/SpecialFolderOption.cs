namespace Dralevio.Common
{
/// <summary>
/// Each option is a single bit, 0x4000 or 0x8000, and None is 0, so no options can be combined by
/// mistake.
/// </summary>
public enum SpecialFolderOption : int
{
None = 0, // Retrieves the path of the folder.
DoNotVerify = 0x4000, // Retrieves the path of the folder without verifying the existence of the folder.
Create = 0x8000 // Retrieves the path of the folder and, if it does not already exist, creates the folder.
} // enum SpecialFolderOption



} // namespace Dralevio.Common
