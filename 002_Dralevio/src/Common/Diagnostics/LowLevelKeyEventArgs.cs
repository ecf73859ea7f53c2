using System;



namespace Dralevio.Common.Diagnostics
{



/// <summary>
/// Payload of LowLevelKeyEventHandler (a low-level keyboard hook event). Declaration only: no
/// interceptor is implemented.
/// </summary>
public class LowLevelKeyEventArgs : EventArgs
{
} // class LowLevelKeyEventArgs



} // namespace Dralevio.Common.Diagnostics
