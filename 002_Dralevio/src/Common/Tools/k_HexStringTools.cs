using System;
using System.Text;
using Dralevio.Collections.Specialized;

namespace Dralevio.Common.Tools
{
	/// <summary>
	/// Hex form of a k_BitSet: its bytes in order (bit 0 is the low bit of the first byte), two
	/// upper-case digits each.
	/// </summary>
	public static class k_HexStringTools
	{
		public static k_BitSet ParseHexStringToSet( string as_String, int ai_NumberOfBits )
		{
			if( as_String == null )
				throw new ArgumentNullException( "as_String" );
			if( ( as_String.Length & 1 ) != 0 )
				throw new FormatException( "The hex string must have an even length" );

			var lk_Data = new byte[ as_String.Length / 2 ];
			for( var li_Index = 0; li_Index != lk_Data.Length; li_Index++ )
				lk_Data[ li_Index ] = Convert.ToByte( as_String.Substring( li_Index * 2, 2 ), 16 );

			return new k_BitSet( lk_Data, ai_NumberOfBits );
		}

		/// <summary>
		/// The set gets 8 bits for each byte of the string.
		/// </summary>
		public static k_BitSet ParseHexStringToSet( string as_String )
		{
			return ParseHexStringToSet( as_String, ( as_String ?? string.Empty ).Length / 2 * 8 );
		}

		/// <summary>
		/// Padding bits past the set's length are written as 0.
		/// </summary>
		public static string ToHexString( k_BitSet ak_Set )
		{
			var lk_Data = ak_Set.ToArray();
			if( ( ak_Set.Length & 7 ) != 0 )
				lk_Data[ lk_Data.Length - 1 ] &= (byte)( 0xFF >> ( 8 - ( ak_Set.Length & 7 ) ) );

			var lk_Builder = new StringBuilder( lk_Data.Length * 2 );
			foreach( var lb_Byte in lk_Data )
				lk_Builder.Append( lb_Byte.ToString( "X2" ) );
			return lk_Builder.ToString();
		}
	}
}
