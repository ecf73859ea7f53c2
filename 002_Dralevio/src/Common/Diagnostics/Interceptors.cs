/*
 * Delegates and enums used to intercept keyboard, mouse, hardware, shell and system messages.
 */
using System;



namespace Dralevio.Common.Diagnostics
{
public delegate void LowLevelKeyEventHandler(object sender, LowLevelKeyEventArgs e);



public enum InterceptorType : int
{
	Keyboard = 2,
	KeyboardLowLevel = 13,
	Mouse = 7,
	MouseLowLevel = 14,
	Hardware = 8,
	Shell = 10,

	/// <summary>
	/// Max = 15 lies above every other member, the largest of which is 14.
	/// </summary>
	Max = 15,
}



[Flags]
public enum InterceptorScope : byte
{
	/// <summary>
	/// CurrentThread is zero, so a HasFlag test for it always succeeds; System = 3 includes the
	/// MainProcessThread bit.
	/// </summary>
	CurrentThread = 0,
	MainProcessThread = 1,
	System = MainProcessThread | 2,
}



public delegate bool SystemMessageHandler (IntPtr wParam, IntPtr lParam, ref IntPtr result);



} // namespace Dralevio.Common.Diagnostics
