using System;
using System.Runtime.InteropServices;

namespace Dralevio.Common
{
	/// <summary>
	/// Describes the processor of the current system.
	/// </summary>
	public class k_ProcessorInfo
	{
		private readonly e_ProcessorArchitecture me_Architecture;

		private k_ProcessorInfo(e_ProcessorArchitecture ae_Architecture)
		{
			me_Architecture = ae_Architecture;
		}

		/// <summary>
		/// Gets the processor of the current system: with ab_Native the machine's own, otherwise the
		/// one the current process sees (Intel for a 32-bit process on a 64-bit machine).
		/// </summary>
		public static k_ProcessorInfo GetForCurrentSystem(bool ab_Native)
		{
			switch (ab_Native ? RuntimeInformation.OSArchitecture : RuntimeInformation.ProcessArchitecture)
			{
				case System.Runtime.InteropServices.Architecture.X86: return new k_ProcessorInfo(e_ProcessorArchitecture.Intel);
				case System.Runtime.InteropServices.Architecture.X64: return new k_ProcessorInfo(e_ProcessorArchitecture.AMD64);
				case System.Runtime.InteropServices.Architecture.Arm: return new k_ProcessorInfo(e_ProcessorArchitecture.ARM);
				default: return new k_ProcessorInfo(e_ProcessorArchitecture.Unknown);
			}
		}

		/// <summary>
		/// True for the 64-bit architectures.
		/// </summary>
		public static bool Is64BitProcessor(e_ProcessorArchitecture ae_Architecture)
		{
			return ae_Architecture == e_ProcessorArchitecture.AMD64 || ae_Architecture == e_ProcessorArchitecture.IA64 || ae_Architecture == e_ProcessorArchitecture.Alpha64;
		}

		/// <summary>
		/// The processor architecture.
		/// </summary>
		public e_ProcessorArchitecture Architecture
		{
			get { return me_Architecture; }
		}
	}
}
