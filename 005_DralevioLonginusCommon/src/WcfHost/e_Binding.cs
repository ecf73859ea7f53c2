/*
 * Flag set of binding kinds that can be combined into masks.
 */
using System;

namespace Dralevio.Longinus.Common.WcfHost
{
	[Flags]
	public enum e_Binding
	{
		None		= 0x00,
		Http		= 1 << 0x00,
		Tcp			= 1 << 0x01,
		NetNamedPipe= 1 << 0x02,
		/// <summary>
		/// -1 has every bit set, so it matches any flag, including ones added later.
		/// </summary>
		All			= -1
	}
}
