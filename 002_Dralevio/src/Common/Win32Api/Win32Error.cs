namespace Dralevio.Common.Win32Api
{
    /// <summary>
    /// Win32 error codes that the code compares with.
    /// </summary>
    internal enum Win32Error
    {
        ERROR_SUCCESS = 0
    }
}
