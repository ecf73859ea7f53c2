using System;
using System.Diagnostics;

namespace Dralevio.Common.Diagnostics
{
	/// <summary>
	/// Process helpers.
	/// </summary>
	public static class k_Process
	{
		/// <summary>
		/// True when the process is a 32-bit process on a 64-bit system (WOW64).
		/// </summary>
		public static bool Is32BitOn64BitProcessor(Process ak_Process)
		{
			if (!Environment.Is64BitOperatingSystem)
				return false;
			using (Process lk_Current = Process.GetCurrentProcess())
			{
				if (ak_Process.Id == lk_Current.Id)
					return !Environment.Is64BitProcess;
			}
			bool lb_Wow64;
			if (!Win32Api.Kernel32Lib.IsWow64Process(ak_Process.Handle, out lb_Wow64))
				throw new System.ComponentModel.Win32Exception();
			return lb_Wow64;
		}
	}
}
