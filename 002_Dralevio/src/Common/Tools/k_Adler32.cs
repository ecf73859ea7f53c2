using System;
using System.IO;

namespace Dralevio.Common.Tools
{
	/// <summary>
	/// Adler-32 checksum (RFC 1950).
	/// </summary>
	public static class k_Adler32
	{
		private const uint Modulus = 65521;
		// the most bytes that can be summed before the 32-bit sums must be reduced
		private const int MaxRun = 5552;

		/// <summary>
		/// Calculates the checksum of the stream from its current position to its end.
		/// </summary>
		public static uint Calculate(Stream ak_Stream)
		{
			uint lui_A = 1, lui_B = 0;
			byte[] lk_Buffer = new byte[MaxRun];
			int li_Read;
			while ((li_Read = ak_Stream.Read(lk_Buffer, 0, lk_Buffer.Length)) > 0)
			{
				for (int li_Index = 0; li_Index < li_Read; li_Index++)
				{
					lui_A += lk_Buffer[li_Index];
					lui_B += lui_A;
				}
				lui_A %= Modulus;
				lui_B %= Modulus;
			}
			return (lui_B << 16) | lui_A;
		}
	}
}
