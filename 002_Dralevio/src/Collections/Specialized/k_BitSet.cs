using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Dralevio.Common;
using Dralevio.Common.Tools;

namespace Dralevio.Collections.Specialized
{
	/// <summary>
	/// BitSet where length can be specified at initialization time.
	/// Operations for copy from and copy to byte arrays.
	/// </summary>
	[SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Argument null check by C# compiler" )]
	[SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Argument null check by C# compiler" )]
	[Serializable]
	public class k_BitSet : IEquatable<k_BitSet>, IEnumerable<bool>, IEnumerable
	{
		/// <summary>
		/// Bits are packed least-significant first: bit i lives in byte i/8 under mask 1 &lt;&lt;
		/// (i%8). Unused high bits of the last byte may hold garbage, for example after a
		/// complement or SetAll(true), so every comparison or count must mask them with
		/// LastByteMask.
		/// </summary>
		private readonly byte[] mk_Data;
		/// <summary>
		/// Logical bit count, which may be less than the capacity of mk_Data times 8.
		/// </summary>
		private readonly int mi_Length;

		#region Equals implementation

        /// <summary>
        /// Indicates where specified sets are equal
        /// </summary>
        /// <param name="ak_First">First set</param>
        /// <param name="ak_Second">Second set</param>
        /// <returns>True if both sets are not nulls, have the same length and equal bit by bit</returns>
		protected static bool Equals( k_BitSet ak_First, k_BitSet ak_Second )
		{
			if( (object)ak_First == (object)ak_Second )
				return true;

			if( (object)ak_First == null || (object)ak_Second == null )
				return false;

			if( ak_First.Length != ak_Second.Length )
				return false;

			if( ak_First.Length == 0 )
				return true;

			// Every byte except the last is compared in full. The last byte is compared only under
			// the mask, so padding bits do not affect equality.
			for( int li_Index = 0; li_Index < ak_First.mk_Data.Length - 1; li_Index++ )
				if( ak_First.mk_Data[ li_Index ] != ak_Second.mk_Data[ li_Index ] )
					return false;

			// The XOR finds the differing bits, and the mask keeps only the valid ones. For
			// example, with a length of 10 the mask is 0x03, so only bits 8 and 9 count.
			if( ( ( ak_First.mk_Data[ ak_First.mk_Data.Length - 1 ] ^ ak_Second.mk_Data[ ak_Second.mk_Data.Length - 1 ] ) & ak_First.LastByteMask ) != 0 )
				return false;

			return true;
		}

		/// <summary>
        /// Indicates where specified sets are equal
		/// </summary>
		/// <param name="ak_First">First set</param>
		/// <param name="ak_Second">Second set</param>
        /// <returns>True if both sets have the same length and equal bit by bit. False otherwise</returns>
		public static bool operator ==( k_BitSet ak_First, k_BitSet ak_Second )
		{
			return Equals( ak_First, ak_Second );
		}


		/// <summary>
        /// Indicates where specified sets aren't equal
		/// </summary>
		/// <param name="ak_First">First set</param>
		/// <param name="ak_Second">Second set</param>
        /// <returns>True if sets lengths aren't equal or bits aren't equal bit by bit. False otherwise</returns>
		public static bool operator!=( k_BitSet ak_First, k_BitSet ak_Second )
		{
			return !Equals( ak_First, ak_Second );
		}

		#endregion
		#region Set operations


		/// <summary>
        /// Union operation. The x | y operation results a set 
        /// containing all elements of set x and set y (also known as: “set sum”).
		/// </summary>
		/// <param name="ak_First">First set</param>
		/// <param name="ak_Second">Second set</param>
        /// <returns>A union of sets. This value is a new instance of type k_BitSet, result of operation of sets of type k_BitSet</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		protected static k_BitSet Union( k_BitSet ak_First, k_BitSet ak_Second )
		{
			// Only bit lengths are compared, so equal lengths guarantee equal byte-array lengths.
			// A null argument throws NullReferenceException.
			if( ak_First.mi_Length != ak_Second.mi_Length )
				throw new ArgumentException( "The sets has different sizes" );

			// The zeroed array is copied by the constructor, and the copy is then filled in place
			// through the private field.
			var lk_Result = new k_BitSet( new byte[ ak_First.mk_Data.Length ], ak_First.mi_Length );
			for( var li_Index = 0; li_Index != lk_Result.mk_Data.Length; li_Index++ )
				lk_Result.mk_Data[ li_Index ] = (byte)( ak_First.mk_Data[ li_Index ] | ak_Second.mk_Data[ li_Index ] );

			return lk_Result;
		}


		/// <summary>
        /// Union operation. The x + y operation results a set 
        /// containing all elements of set x and set y (also known as: “set sum”).
		/// </summary>
		/// <param name="ak_First">First set</param>
		/// <param name="ak_Second">Second set</param>
        /// <returns>A union of sets. This value is a new instance of type k_BitSet, result of operation of sets of type k_BitSet</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		public static k_BitSet operator +( k_BitSet ak_First, k_BitSet ak_Second )
		{
            // op_Addition
			return Union( ak_First, ak_Second );
		}


		/// <summary>
        /// Intersect or multiplication operation. The x * y operation results a set 
        /// containing all elements which are in both x and y (also known as: “set intersection”).
		/// </summary>
		/// <param name="ak_First">First set</param>
		/// <param name="ak_Second">Second set</param>
        /// <returns>An intersection of sets. This value is a new instance of type k_BitSet, result of operation of sets of type k_BitSet</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		protected static k_BitSet Intersection( k_BitSet ak_First, k_BitSet ak_Second )
		{
			if( ak_First.mi_Length != ak_Second.mi_Length )
				throw new ArgumentException( "The sets has different sizes" );

			var lk_Result = new k_BitSet( new byte[ ak_First.mk_Data.Length ], ak_First.mi_Length );
			for( var li_Index = 0; li_Index != lk_Result.mk_Data.Length; li_Index++ )
				lk_Result.mk_Data[ li_Index ] = (byte)( ak_First.mk_Data[ li_Index ] & ak_Second.mk_Data[ li_Index ] );

			return lk_Result;
		}


        /// <summary>
        /// Intersect or multiplication operation. The x * y operation results a set 
        /// containing all elements which are in both x and y (also known as: “set intersection”).
        /// </summary>
        /// <param name="ak_First">First set</param>
        /// <param name="ak_Second">Second set</param>
        /// <returns>An intersection of sets. This value is a new instance of type k_BitSet, result of operation of sets of type k_BitSet</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		public static k_BitSet operator *( k_BitSet ak_First, k_BitSet ak_Second )
		{
            // op_Multiply
            return Intersection( ak_First, ak_Second );
		}

        
        /// <summary>
        /// Symmetric difference operation. The x ^ y operation results 
        /// a set of all the elements in x or in y, but not both (also known as: “set symmetric difference“).
        /// </summary>
        /// <param name="ak_First">First set</param>
        /// <param name="ak_Second">Second set</param>
        /// <returns>A symmetric difference of sets. This value is a new instance of type k_BitSet, result of operation of sets of type k_BitSet</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		protected static k_BitSet SymDifference( k_BitSet ak_First, k_BitSet ak_Second )
		{
			if( ak_First.mi_Length != ak_Second.mi_Length )
				throw new ArgumentException( "The sets has different sizes" );

			// Padding bits of the result are XORs of the operands' padding, so they are
			// meaningless and must stay masked.
			var lk_Result = new k_BitSet( new byte[ ak_First.mk_Data.Length ], ak_First.mi_Length );
			for( var li_Index = 0; li_Index != lk_Result.mk_Data.Length; li_Index++ )
				lk_Result.mk_Data[ li_Index ] = (byte)( ak_First.mk_Data[ li_Index ] ^ ak_Second.mk_Data[ li_Index ] );

			return lk_Result;
		}


        /// <summary>
        /// Symmetric difference operation. The x ^ y operation results 
        /// a set of all the elements in x or in y, but not both (also known as: “set symmetric difference“).
        /// </summary>
        /// <param name="ak_First">First set</param>
        /// <param name="ak_Second">Second set</param>
        /// <returns>A symmetric difference of sets. This value is a new instance of type k_BitSet, result of operation of sets of type k_BitSet</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		public static k_BitSet operator ^( k_BitSet ak_First, k_BitSet ak_Second )
		{
            // op_ExclusiveOr
            return SymDifference( ak_First, ak_Second );
		}


        /// <summary>
        /// Relative complement or set difference operation. The x  - y operation results a set containing 
        /// all elements in x which are not in y (also known as: “relative complement“).
        /// </summary>
        /// <param name="ak_First">First set</param>
        /// <param name="ak_Second">Second set</param>
        /// <returns>A relative complement of sets. This value is a new instance of type k_BitSet, result of operation of sets of type k_BitSet</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		protected static k_BitSet RelComplement( k_BitSet ak_First, k_BitSet ak_Second )
		{
			if( ak_First.mi_Length != ak_Second.mi_Length )
				throw new ArgumentException( "The sets has different sizes" );

			var lk_Result = new k_BitSet( new byte[ ak_First.mk_Data.Length ], ak_First.mi_Length );
			// ~ is applied to an int and cast back to byte, so only the low 8 bits of the
			// complement are used.
			for( var li_Index = 0; li_Index != lk_Result.mk_Data.Length; li_Index++ )
				lk_Result.mk_Data[ li_Index ] = (byte)( ak_First.mk_Data[ li_Index ] & (byte)~ak_Second.mk_Data[ li_Index ] );

			return lk_Result;
		}


        /// <summary>
        /// Relative complement or set difference operation. The x  - y operation results a set containing 
        /// all elements in x which are not in y (also known as: “relative complement“).
        /// </summary>
        /// <param name="ak_First">First set</param>
        /// <param name="ak_Second">Second set</param>
        /// <returns>A relative complement of sets. This value is a new instance of type k_BitSet, result of operation of sets of type k_BitSet</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
        public static k_BitSet operator -( k_BitSet ak_First, k_BitSet ak_Second )
		{
            // op_Subtraction
            return RelComplement( ak_First, ak_Second );
		}


        /// <summary>
        /// Absolute complement operation. The -x operation results a set containing 
        /// all elements which are not x (also known as: “complement“).
        /// </summary>
        /// <param name="ak_First">Operating set</param>
        /// <returns>A absolute complement of set. This value is a new instance of k_BitSet, result of operation of sets of type k_BitSet</returns>
		protected static k_BitSet AbsComplement( k_BitSet ak_First )
		{
			// No length check is needed with a single operand. The result's padding bits become 1
			// wherever the source's were 0.
			var lk_Result = new k_BitSet( new byte[ ak_First.mk_Data.Length ], ak_First.mi_Length );
			for( var li_Index = 0; li_Index != lk_Result.mk_Data.Length; li_Index++ )
				lk_Result.mk_Data[ li_Index ] = (byte)~ak_First.mk_Data[ li_Index ];
			return lk_Result;
		}


        /// <summary>
        /// Absolute complement operation. The -x operation results a set containing 
        /// all elements which are not x (also known as: “complement“).
        /// </summary>
        /// <param name="ak_First">Operating set</param>
        /// <returns>A absolute complement of set. This value is a new instance of k_BitSet, result of operation of sets of type k_BitSet</returns>
        public static k_BitSet operator -( k_BitSet ak_First )
		{
            // op_UnaryNegation
			return AbsComplement( ak_First );
		}

		#endregion

		#region HexString operations


        /// <summary>
        /// Create a new instance from hex string representation
        /// </summary>
        /// <param name="as_String">String representation</param>
        /// <param name="ai_NumberOfBits">Length of set</param>
        /// <returns>A set with elements, defined by string representation</returns>
		public static k_BitSet FromHexString( string as_String, int ai_NumberOfBits )
		{
			return k_HexStringTools.ParseHexStringToSet( as_String, ai_NumberOfBits );
		}


        /// <summary>
        /// Create a new instance from hex string representation
        /// </summary>
        /// <param name="as_String">String representation</param>
        /// <returns>A set with elements, defined by string representation</returns>
		public static k_BitSet FromHexString( string as_String )
		{
			return k_HexStringTools.ParseHexStringToSet( as_String );
		}

		#endregion

		#region Constructors

        /// <summary>
        /// Create a new instance with specified byte[] and length.
        /// Data copying from the array. Modifications to the created set are made on a copy of array
        /// </summary>
        /// <param name="ak_Data">Data</param>
        /// <param name="ai_Length">Length</param>
        /// <exception cref="ArgumentNullException"><paramref name="ak_Data"/> is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">The data must be at least of size <paramref name="ai_Length"/> / 8</exception>
        public k_BitSet( byte[] ak_Data, int ai_Length )
        {
            if( ak_Data == null )
                throw new ArgumentNullException( "ak_Data" );

            // Byte count is length divided by 8, rounded up. For example, 10 bits need 2 bytes and
            // 16 bits need 2 bytes.
            var li_Length = ai_Length >> 3;

            if( ( ai_Length & 7 ) != 0 )
                li_Length++;

            // A longer array is accepted, and only the first li_Length bytes are copied. Any bits
            // past ai_Length in the last byte are carried over as padding.
            if( ak_Data.Length < li_Length )
                throw new ArgumentOutOfRangeException( "The data must be at least of size ai_Length/8" );

            mi_Length = ai_Length;
            mk_Data = new byte[ li_Length ];
            // A private copy is made so that later changes to the caller's array do not show
            // through.
            Buffer.BlockCopy( ak_Data, 0, mk_Data, 0, li_Length );
        }

        /// <summary>
        /// Create a new instance with specified byte[].
        /// Data copying from the array. Modifications to the created set are made on a copy of array.
        /// The length of created set is same as the length of array <paramref name="ak_Data"/> * 8 
        /// </summary>
        /// <param name="ak_Data">Data</param>
        public k_BitSet( byte[] ak_Data )
            : this( ak_Data, ak_Data.Length << 3 ) { }

        /// <summary>
        /// Create a new instance from specified boolean array.
        /// The length of created set is same as the length of array <paramref name="ak_Values"/>
        /// </summary>
        /// <param name="ak_Values">Boolean array</param>
        [SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Argument null check by C# compiler" )]
        public k_BitSet( bool[] ak_Values )
		{
			// A null array throws NullReferenceException here rather than ArgumentNullException.
			this.mi_Length = ak_Values.Length;
			int li_Length  = this.mi_Length >> 3;

			if( ( this.mi_Length & 7 ) != 0 )
				li_Length++;

			this.mk_Data = new byte[ li_Length ];
			for( var li_Index = 0; li_Index != ak_Values.Length; li_Index++ )
				this.Set( li_Index, ak_Values[ li_Index ] );
		}

		/// <summary>
        /// Create a new instance with specified bit count.
        /// All bits have value 0 (false).
		/// </summary>
		/// <param name="ai_BitCount">Bit count</param>
		public k_BitSet( int ai_BitCount )
		{
			this.mi_Length = ai_BitCount;
			int li_Length  = this.mi_Length >> 3;
			if( ( this.mi_Length & 7 ) != 0 )
				li_Length++;

            this.mk_Data = new byte[ li_Length ];
		}

        /// <summary>
        /// Create a new instance with specified bit count.
        /// All bits have value ab_Value
        /// </summary>
        /// <param name="ai_BitCount">Bit count</param>
        /// <param name="ab_Value">Bits value</param>
		public k_BitSet( int ai_BitCount, bool ab_Value )
			: this( ai_BitCount )
		{
			if( !ab_Value )
				return;

            // Whole bytes are filled, so padding bits are set as well. Readers rely on
            // LastByteMask to ignore them.
            for( int li_Index = 0; li_Index != this.mk_Data.Length; li_Index++ )
                this.mk_Data[ li_Index ] = 0xFF;
		}

		/// <summary>
        /// Create a new instance from specified set. Copy its length and elements.
		/// </summary>
		/// <param name="ak_BitSet">BitSet to copy</param>
		public k_BitSet( k_BitSet ak_BitSet )
			: this( ak_BitSet.mk_Data, ak_BitSet.mi_Length ) {}
		#endregion

		#region Properties

		private byte LastByteMask
		{
			get
			{
				var li_Rem = this.mi_Length & 7;
				if( li_Rem == 0 )
					return 0xFF;
				// Keeps the low li_Rem bits. For example, for a length of 13, li_Rem is 5 and the
				// mask is 0xFF >> 3, which is 0x1F.
				return (byte)( 0xFF >> ( 8 - li_Rem ) );
			}
		}


		/// <summary>
		/// BitSet length
		/// </summary>
		public int Length
		{
			get
			{
				return this.mi_Length;
			}
		}


		/// <summary>
        /// Indicates where all bits are set.
		/// </summary>
		public bool HasAllSet
		{
			get
			{
				// An empty set reports false here, even though vacuously all of its bits are set.
				if( this.mk_Data.Length == 0 )
					return false;

				for( var li_Index = 0; li_Index < this.mk_Data.Length - 1; li_Index++ )
					if( this.mk_Data[ li_Index ] != 0xFF )
						return false;

				var lb_Mask = this.LastByteMask;
				return ( this.mk_Data[ this.mk_Data.Length - 1 ] & lb_Mask ) == lb_Mask;
			}
		}


		/// <summary>
        /// Indicates where any bit is set.
		/// </summary>
		public bool HasAnySet
		{
			get
			{
				if( this.mk_Data.Length == 0 )
					return false;

				for( var li_Index = 0; li_Index < this.mk_Data.Length - 1; li_Index++ )
					if( this.mk_Data[ li_Index ] != 0 )
						return true;

				var lb_Mask = this.LastByteMask;
				return ( this.mk_Data[ this.mk_Data.Length - 1 ] & lb_Mask ) != 0;
			}
		}


		/// <summary>
        /// Indicates where no bit is set.
		/// </summary>
		public bool HasNoneSet
		{
			get
			{
				if( this.mk_Data.Length == 0 )
					return true;

				for( var li_Index = 0; li_Index < this.mk_Data.Length - 1; li_Index++ )
					if( this.mk_Data[ li_Index ] != 0 )
						return false;

				var lb_Mask = this.LastByteMask;
				return ( this.mk_Data[ this.mk_Data.Length - 1 ] & lb_Mask ) == 0;
			}
		}


		/// <summary>
        /// Count of set bits
		/// </summary>
		public int CountSet
		{
			get
			{
				var li_Result = 0;
			    // Counts bit by bit through IsSet, which costs time in proportion to the length,
			    // not the byte count.
			    for( var li_Index = 0; li_Index != this.mi_Length; li_Index++ )
			        if( this.IsSet( li_Index ) )
			            li_Result++;
			    return li_Result;
			}
		}


		/// <summary>
        /// Collection of indexes of set bits
		/// </summary>
		public IEnumerable<int> IndexesSet
		{
			get
			{
				for( var li_Index = 0; li_Index != this.mi_Length; li_Index++ )
					if( this.IsSet( li_Index ) )
						yield return li_Index;
			}
		}


		/// <summary>
        /// Collection of indexes of bits which are not set
		/// </summary>
		public IEnumerable<int> IndexesNonset
		{
			get
			{
				for( var li_Index = 0; li_Index != this.mi_Length; li_Index++ )
					if( !this.IsSet( li_Index ) )
						yield return li_Index;
			}
		}

		#endregion

		#region Get/Set methods

        /// <summary>
        /// Indicates where a specific bit is set
        /// </summary>
        /// <param name="ai_Index">Bit index</param>
        /// <returns>True if bit with specified index is set to true, false if it's set to false</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="ai_Index"/> is greater or equal to set length</exception>
        /// <remarks>Index starts from 0</remarks>
		[SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", MessageId = "System.ArgumentOutOfRangeException.#ctor(System.String)", Justification = "Currently it's valid, but better need review. TODO" )]
		public bool IsSet( int ai_Index )
		{
			// Only the upper bound is checked. A negative index fails later, when it is used as an
			// array index, instead of here.
			if( ai_Index >= this.mi_Length )
				throw new ArgumentOutOfRangeException( "ai_Index" );

			var li_Index = ai_Index >> 3;
			// The bit position within the byte is the low three bits of the index. For example,
			// index 11 selects byte 1 with mask 0x08.
			var lb_Mask = (byte)( 1 << ( ai_Index & 0x07 ) );
            return ( this.mk_Data[ li_Index ] & lb_Mask ) == lb_Mask;
        }

		/// <summary>
        /// Set the value of a specified bit
		/// </summary>
		/// <param name="ai_Index">Bit index</param>
		/// <param name="ab_Value">Bit value</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="ai_Index"/> is greater or equal to set length</exception>
        /// <remarks>Index starts from 0</remarks>
		[SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", MessageId = "0", Justification = "Currently it's valid, but better need review. TODO" )]
		public void Set( int ai_Index, bool ab_Value )
		{
			if( ai_Index >= this.mi_Length )
				throw new ArgumentOutOfRangeException( "ai_Index" );

			var li_Index = ai_Index >> 3;
            var lb_Mask  = (byte)( 1 << ( ai_Index & 0x07 ) );

            if( ab_Value )
                mk_Data[ li_Index ] |= lb_Mask;
            else
                mk_Data[ li_Index ] &= (byte)~lb_Mask;
            
		}

		/// <summary>
        /// Set the value of a specified bit
		/// </summary>
        /// <param name="ai_Index">Bit index</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="ai_Index"/> is greater or equal to set length</exception>
        /// <remarks>Index starts from 0</remarks>
		public bool this[ int ai_Index ]
		{
			get
			{
				return this.IsSet( ai_Index );
			}
			set
			{
				this.Set( ai_Index, value );
			}
		}


		/// <summary>
        /// Set the value of all bits
		/// </summary>
		/// <param name="ab_Value">Bits value</param>
		public void SetAll( bool ab_Value )
		{
			var lb_Value = ab_Value ? (byte)0xFF : (byte)0;
            // Sets padding bits too when the value is true, which is harmless because readers mask
            // them.
            for( var li_Index = 0; li_Index != this.mk_Data.Length; li_Index++ )
                this.mk_Data[ li_Index ] = lb_Value;
		}


        /// <summary>
        /// Clone instance
        /// </summary>
        /// <returns>clone</returns>
		public k_BitSet Clone()
		{
			return new k_BitSet( this );
		}


		/// <summary>
		/// Copy data to specified array
		/// </summary>
		/// <param name="ak_Data">Target array</param>
		/// <param name="ai_Index">Target index</param>
		/// <exception cref="ArgumentException">Source or target range is out of bounds</exception>
		public void CopyTo( byte[] ak_Data, int ai_Index )
		{
			// Copies the bytes of this set. Buffer.BlockCopy throws ArgumentException if the
			// target range runs out of bounds.
			Buffer.BlockCopy( this.mk_Data, 0, ak_Data, ai_Index, this.mk_Data.Length );
		}


		/// <summary>
		/// Copy data to a new array
		/// </summary>
		/// <returns>A new array with copied data</returns>
		public byte[] ToArray()
		{
			var ak_Data = new byte[ this.mk_Data.Length ];
			// The raw bytes are returned, including any padding bits in the last byte.
			Buffer.BlockCopy( this.mk_Data, 0, ak_Data, 0, this.mk_Data.Length );

			return ak_Data;
		}


		/// <summary>
        /// Union operation. The x or y operation results a set 
        /// containing all elements of set x and set y (also known as: “set sum” ).
		/// </summary>
        /// <param name="ak_Value">Value to operate</param>
		/// <returns>A set containing all elements of set x and set y</returns>
        /// <exception cref="Exception">Sets has different sizes</exception>
		public k_BitSet Unite( k_BitSet ak_Value )
		{
			return Union( this, ak_Value );
		}


		/// <summary>
        /// Union operation. The x or y operation results a set 
        /// containing all elements of set x and set y (also known as: “set sum” ).
		/// </summary>
		/// <param name="ak_Value">Value to operate</param>
		/// <returns>A set containing all elements of set x and set y</returns>
        /// <exception cref="Exception">Sets has different sizes</exception>
		public k_BitSet Or( k_BitSet ak_Value )
		{
			return Union( this, ak_Value );
		}


		/// <summary>
        /// Intersection operation. Computes the intersection of set x or y.
        /// An intersection is a set of elements from set x and set y.
		/// </summary>
		/// <param name="ak_Value">Value to operate</param>
		/// <returns>An intersection of set x and set y</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		public k_BitSet Intersect( k_BitSet ak_Value )
		{
			return Intersection( this, ak_Value );
		}


		/// <summary>
        /// Intersection operation. Computes the intersection of set x or y.
        /// An intersection is a set of elements from set x and set y.
		/// </summary>
		/// <param name="ak_Value">Value to operate</param>
		/// <returns>An intersection of set x and set y</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		public k_BitSet And( k_BitSet ak_Value )
		{
			return Intersection( this, ak_Value );
		}


		/// <summary>
        /// Symmetric difference operation. The x xor y operation results 
        /// a set of all the elements in x or in y, but not both (also known as: “set symmetric difference”).
		/// </summary>
		/// <remarks>
        /// More formally, X xor Y = ( X\Y ) ∪ ( Y\X ) = (X ∪ Y) \ (X ∩ Y)
		/// </remarks>
        /// <param name="ak_Value">Value to operate</param>
		/// <returns>All elements of X and Y, excluding elements which are in both sets</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		public k_BitSet SymSubstract( k_BitSet ak_Value )
		{
			return SymDifference( this, ak_Value );
		}


		/// <summary>
        /// Symmetric difference operation. The x xor y operation results 
        /// a set of all the elements in x or in y, but not both (also known as: “set symmetric difference”).
		/// </summary>
		/// <remarks>
        /// More formally, X xor Y = ( X\Y ) ∪ ( Y\X ) = (X ∪ Y) \ (X ∩ Y)
		/// </remarks>
        /// <param name="ak_Value">Value to operate</param>
		/// <returns>All elements of X and Y, excluding elements which are in both sets</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		public k_BitSet Xor( k_BitSet ak_Value )
		{
			return SymDifference( this, ak_Value );
		}


		/// <summary>
        /// Relative complement or set difference operation. The x - y operation results a set containing 
        /// all elements in x which are not in y (also known as: “relative complement”).
		/// </summary>
        /// <param name="ak_Value">Value to operate</param>
		/// <returns>All element in x which are not in y</returns>
        /// <exception cref="ArgumentException">Sets has different sizes</exception>
		public k_BitSet Substract( k_BitSet ak_Value )
		{
			return RelComplement( this, ak_Value );
		}


		/// <summary>
        /// Absolute complement operation. The complement( X ) operation results a set containing 
        /// all elements which are not X (also known as: “complement”).
		/// </summary>
		/// <returns>ALl element which are not in X</returns>
		public k_BitSet Complement()
		{
			return AbsComplement( this );
		}


		/// <summary>
        /// Absolute complement operation. The complement( X ) operation results a set containing 
        /// all elements which are not X (also known as: “complement”).
		/// </summary>
		/// <returns>ALl element which are not in X</returns>
		public k_BitSet Not()
		{
			return AbsComplement( this );
		}



		/// <summary>
        /// Return an enumerator, that iterates bitset elements (without indexes).
        /// Value of element is true, if bit is set, otherwise false
		/// </summary>
        /// <returns>Enumerator over bitset elements</returns>
        public IEnumerator<bool> GetEnumerator()
        {
            return new k_Enumerator( this );
        }


        /// <summary>
        /// Return an enumerator, that iterates bitset elements (without indexes).
        /// Value of element is true, if bit is set, otherwise false
        /// </summary>
        /// <returns>Enumerator over bitset elements</returns>
        IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region Equalify methods


		/// <summary>
        /// Indicates where current instance is equals to the other BitSet
		/// </summary>
		/// <param name="ak_Other">Other set</param>
		public bool Equals( k_BitSet ak_Other )
		{
			return Equals( this, ak_Other );
		}


        /// <summary>
        /// Convert to hex string representation
        /// </summary>
        /// <returns>String representation of set</returns>
		public string ToHexString()
		{
			return k_HexStringTools.ToHexString( this );
		}

        /// <summary>
        /// Indicates where current instance is equals to the other object
        /// </summary>
        /// <param name="ak_Other">Other obejct</param>
        /// <returns>True, when the instance is alike same as other object, otherwise false</returns>
        [SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", MessageId = "0", Justification = "Suppress" )]
        public override bool Equals( object ak_Other )
        {
            return Equals( this, ak_Other as k_BitSet );
        }


        /// <summary>
        /// HashCode for set
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            var li_Hash = 0;
            for( var li_Index = 0; li_Index != this.mk_Data.Length; li_Index++ )
            {
                // The last byte is masked so that sets which are equal under Equals also hash
                // equally, whatever their padding holds.
                var lb_Value = li_Index == this.mk_Data.Length - 1 ? (byte)( this.mk_Data[ li_Index ] & this.LastByteMask ) : this.mk_Data[ li_Index ];
                // Each byte is shifted left by 0 to 3 bits in turn before being XORed in, so
                // identical bytes at different positions do not always cancel out.
                li_Hash ^= lb_Value << ( li_Index & 3 );
            }
            return li_Hash;
        }

		#endregion

		#region Other methods


        /// <summary>
        /// Convert instance to human readable
        /// </summary>
        /// <returns>String representation of instance</returns>
		public override string ToString()
		{
		    // The capacity is two characters per bit plus brackets. For example, three bits give
		    // "[1,0,1]".
		    var lk_Builder = new StringBuilder( ( ( 2 * this.mi_Length ) + 1 ) );
		    lk_Builder.Append( '[' );

		    foreach( var lb_Value in this )
		    {
		        // Length 1 means only '[' has been written so far, so no comma goes before the
		        // first element.
		        if( lk_Builder.Length != 1 )
		            lk_Builder.Append( ',' );

		        lk_Builder.Append( lb_Value ? '1' : '0' );
		    }

		    lk_Builder.Append( ']' );
		    return lk_Builder.ToString();
		}

		#endregion


		#region inner types


        /// <summary>
        /// Enumerator for <see cref="Dralevio.Collections.Specialized.k_BitSet"/>
        /// </summary>
        private class k_Enumerator : IEnumerator<bool>
        {
            private k_BitSet mk_Set;
            private int mi_Index;


            internal k_Enumerator( k_BitSet ak_Set )
            {
                this.mk_Set = ak_Set;
                this.mi_Index = -1;
            }


            public bool Current
            {
                get
                {
                    // Reads through the indexer, so reading Current before MoveNext, when the
                    // index is -1, is not caught by the length check.
                    return this.mk_Set[ this.mi_Index ];
                }
            }


            #region IEnumerator<bool> Members

            object IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }


            public bool MoveNext()
            {
                // Stops once the last index has been yielded. For an empty set the index starts at
                // -1, which equals Length - 1, so there is nothing to enumerate.
                if( this.mi_Index == ( this.mk_Set.Length - 1 ) )
                    return false;

                this.mi_Index++;
                return true;
            }


            public void Reset()
            {
                this.mi_Index = -1;
            }

            #endregion


            #region IDisposable Members

            public void Dispose()
            {
                // Drops the set reference, so using the enumerator after Dispose fails with
                // NullReferenceException.
                this.mk_Set = null;
            }

            #endregion
        }
		#endregion
	}
}
