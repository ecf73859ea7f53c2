using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Dralevio.Collections.Specialized
{
    /// Ordinal 64-bit set. Support _partial_ set theory operators, like union and intersection,
    /// plus additional non-set theory, like subtract and symmetric subtract.
    /// Note: complement is available with method Complement (or unary -)
    ///       empty set is available with method Clear
    ///       and access to individual bits to get/set with indexer
    [Serializable]
    public class k_BitSet64 : IEquatable<k_BitSet64>, IEnumerable<bool>, IXmlSerializable
    {
        /// <summary>
        /// Holds the whole set: bit i of the mask is set exactly when index i is in the set, for i
        /// in 0..63.
        /// </summary>
        internal UInt64 mul_Mask = 0;

        /// <summary>
        /// Two nulls compare equal and one null compares unequal, so the == and != operators never
        /// throw on null operands.
        /// </summary>
        protected static bool Equals(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            if(ReferenceEquals(ak_First, ak_Second))
                return true;
            if(ReferenceEquals(ak_First, null) || ReferenceEquals(ak_Second, null))
                return false;                        
            return ak_First.mul_Mask == ak_Second.mul_Mask;
        }

        /// Comparison operator, compares masks for equality
        public static bool operator==(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            return Equals(ak_First, ak_Second);
        }

        /// Comparison operator, compares masks for equality
        public static bool operator!=(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            return !Equals(ak_First, ak_Second);
        }

        /// <summary>
        /// Neither operand may be null here; the mask is read directly, so a null operand throws
        /// NullReferenceException.
        /// </summary>
        protected static k_BitSet64 Union(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            return new k_BitSet64(ak_First.mul_Mask | ak_Second.mul_Mask);
        }

        /// Returns new set that is the union of ak_First and ak_Second sets, ie contains
        /// all set bits from both sets
        public static k_BitSet64 operator+(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            return Union(ak_First, ak_Second);
        }

        protected static k_BitSet64 Intersection(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            return new k_BitSet64(ak_First.mul_Mask & ak_Second.mul_Mask);
        }

        /// Returns new set that is the intersection of ak_First and ak_Second sets, ie contains
        /// bits only set in _both_ ak_First and ak_Second sets (bits that are set in 
        /// only one of the sets are not set in intersection)
        public static k_BitSet64 operator*(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            return Intersection(ak_First, ak_Second);
        }

        protected static k_BitSet64 SymDifference(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            return new k_BitSet64(ak_First.mul_Mask ^ ak_Second.mul_Mask);
        }

        /// Returns new set that is the symmetric difference of ak_First and ak_Second sets, ie contains
        /// bits that are set in _either_ ak_First or ak_Second sets (bits that are set in 
        /// both sets are _not_ set in symmetric difference)
        public static k_BitSet64 operator^(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            return SymDifference(ak_First, ak_Second);
        }

        /// <summary>
        /// Keeps the bits of the first set that are not in the second. Example: 0b1101 - 0b0110
        /// gives 0b1001.
        /// </summary>
        protected static k_BitSet64 RelComplement(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            return new k_BitSet64(ak_First.mul_Mask & ~ak_Second.mul_Mask);
        }

        /// Set difference operator. Equivalent to bitset multiplication with bitset complement operator
        /// - Operator. Set operator that returns new bitset that is equivalent to 
        /// ak_First * ak_Second.Complement() operation
        public static k_BitSet64 operator-(k_BitSet64 ak_First, k_BitSet64 ak_Second)
        {
            return RelComplement(ak_First, ak_Second);
        }

        /// <summary>
        /// Flips all 64 bits, so the complement of an empty set is the full set with HasAllSet
        /// true.
        /// </summary>
        protected static k_BitSet64 AbsComplement(k_BitSet64 ak_First)
        {          
            return new k_BitSet64(~ak_First.mul_Mask);
        }

        /// Absolute complement operator. Unary - operator. Returns all zeros set as all ones set and all 
        /// ones set as all zeros.
        public static k_BitSet64 operator-(k_BitSet64 ak_First)
        {
            return AbsComplement(ak_First);
        }

        /// Implicit decay to underlying bit-mask type
        public static implicit operator UInt64(k_BitSet64 ak_Set)
        {
            return ak_Set.mul_Mask;
        }

        /// <summary>
        /// The index is not checked, and C# masks a long shift count to its low 6 bits, so 64 would
        /// wrap to bit 0. Callers must keep the index within 0..63.
        /// </summary>
        private static UInt64 _GetMask(int ai_Index)
        {
            // Index 63 gives 1L << 63, which is negative as a long; the cast keeps the top bit,
            // giving 0x8000000000000000.
            return (UInt64) (1L << ai_Index);
        }

        #region Static

        /// <summary>
        /// Duplicate indexes are harmless because OR is idempotent, and an empty sequence gives
        /// mask 0. Any index outside 0..63 throws from GetMask before the mask is returned.
        /// </summary>
        public static UInt64 MakeMask(System.Collections.Generic.IEnumerable<int> ak_Indexes)
        {
            UInt64 mask = 0;

            foreach(var ind in ak_Indexes)
                mask |= GetMask(ind);
            return mask;
        }

        public static UInt64 GetMask(int ai_Index)
        {
            if(ai_Index < 0 || ai_Index >= 64)
                throw new ArgumentOutOfRangeException("ai_Index", ai_Index, "An index must be between 0 and 63");
            return _GetMask(ai_Index);
        }

        /// <summary>
        /// Returns the same instance when the argument is already a k_BitSet64, so the result can
        /// share state with the caller's set.
        /// </summary>
        public static k_BitSet64 Convert(IEnumerable<int> ak_Indexes)
        {
            // A k_BitSet64 is only IEnumerable<bool>, so this cast can succeed only if a subclass
            // also implements IEnumerable<int>.
            var set = ak_Indexes as k_BitSet64;
            if(set == null)
                return new k_BitSet64(ak_Indexes);
            return set;
        }
        #endregion

        #region Constructors
        /// Default constructor, sets constructor to all zeroes, no bits are set
        public k_BitSet64() {}

        /// Constructor initializing underlying bit-mask type from passed mask
        public k_BitSet64(UInt64 aul_Mask)
        {
            mul_Mask = aul_Mask; 
        }

        /// Constructor forming instance from a list of bit indexes.
        /// Throws ArgumentOutOfRangeException when any index outside of sets range passed to constructor
        public k_BitSet64(System.Collections.Generic.IEnumerable<int> ak_List)
        {
            mul_Mask = MakeMask(ak_List);
        }

        /// <summary>
        /// An empty argument list produces the empty set.
        /// </summary>
        public k_BitSet64(params int[] ak_List)
        {
            mul_Mask = MakeMask(ak_List);
        }
        #endregion

        #region Properties
        /// Returns 'true' if any of the bits are set, otherwise returns 'false'
        public bool HasAnySet
        {
            get {return mul_Mask != 0;}
        }    

        /// Returns 'true' if all bits are set, otherwise returns 'false'
        public bool HasAllSet
        {
            get {return mul_Mask == UInt64.MaxValue;}
        }    

        /// Returns 'true' if no bits are set, otherwise returns 'false'
        public bool HasNoneSet
        {
            get {return mul_Mask == 0;}
        }

        /// Gets the number of bits that are set
        public int CountSet
        {
            get 
            {
                int cnt = 0;
                // Checks each of the 64 bits one at a time. Example: mask 0b1011 gives 3.
                for(int i=0;i!=64;i++)
                    if((mul_Mask & _GetMask(i)) != 0)
                        ++cnt;
                return cnt;
            }
        }

        /// Returns number of bits that are not set (64 - CountSet)
        public int CountNonset
        {
            get {return 64 - CountSet;}
        }

        /// Enumerator of all set indexes.
        public IEnumerable<int> IndexesSet
        {
            get 
            { 
                // Skips the loop when the set is empty; the result is the same either way.
                if(mul_Mask != 0)
                    for(int i=0;i!=64;i++)
                        if((mul_Mask & _GetMask(i)) != 0)
                            yield return i;
            }
        }

        /// Enumerator of all non-set indexes
        public IEnumerable<int> IndexesNonset
        {
            get 
            { 
                // Skips the loop when the set is full, so a full set yields no indexes.
                if(mul_Mask != UInt64.MaxValue)
                    for(int i=0;i!=64;i++)
                        if((mul_Mask & _GetMask(i)) == 0)
                            yield return i;
            }
        }
        #endregion

        #region Accessors
        /// Gets a boolean value indicating whether a bit in the bitset is set at a specific ak_Index 
        public bool IsSet(int ai_Index)
        {
            var mask = GetMask(ai_Index);
            return (mul_Mask & mask) != 0;
        }

        /// Gets a boolean value indicating whether a bit in the bitset is not set at a specific ak_Index
        public bool IsNotSet(int ai_Index)
        {
            var mask = GetMask(ai_Index);
            return (mul_Mask & mask) == 0;
        }

        /// Gets a boolean value indicating whether any bit in the bitset is set at the the passed set of indexes
        public bool IsAnySet(params int[] ak_Indexes)
        {
            // An empty index list gives mask 0, so the result is false.
            var mask = MakeMask(ak_Indexes);
            return (mul_Mask & mask) != 0;
        }

        /// Gets a boolean value indicating whether all bits in the bitset are set at the passed set of indexes
        public bool AreAllSet(params int[] ak_Indexes)
        {
            // An empty index list gives mask 0, so the result is true because 0 == 0.
            var mask = MakeMask(ak_Indexes);
            return (mul_Mask & mask) == mask;
        }

        public void Set(int ai_Index, bool ab_Value)
        {
            var mask = GetMask(ai_Index);
            if(ab_Value)
                mul_Mask |= mask;
            else
                mul_Mask &= ~mask;
        }
        
        /// Sets all indexes in ak_Indexes array to boolean ab_Value
        public void SetAll(int[] ak_Indexes, bool ab_Value)
        {
            var mask = MakeMask(ak_Indexes);
            if(ab_Value)
                mul_Mask |= mask;
            else
                mul_Mask &= ~mask;
        }
        #endregion

        /// Gets a boolean value indicating whether any bit in the bitset is set at the the passed mask
        public bool IsAnySet(UInt64 aul_Mask)
        {
            return (mul_Mask & aul_Mask) != 0;
        }

        /// Gets a boolean value indicating whether all bits in the bitset are set at the the passed mask
        public bool AreAllSet(UInt64 aul_Mask)
        {
            // Mask 0 always gives true.
            return (mul_Mask & aul_Mask) == aul_Mask;
        }

        public void SetAll(UInt64 aul_Mask, bool ab_Value)
        {
            if(ab_Value)
                mul_Mask |= aul_Mask;
            else
                mul_Mask &= ~aul_Mask;
        }

        /// <summary>
        /// Out-of-range indexes throw ArgumentOutOfRangeException through GetMask, for both get and
        /// set.
        /// </summary>
        public bool this[int ai_Index]
        {
            get {return IsSet(ai_Index);}
            set {Set(ai_Index, value);}
        }

        /// Clears the set, makes this instance an equivalent to an empty set
        public void Clear()
        {
            mul_Mask = 0;
        }

        /// Returns a union of this and ak_Value bit sets, ie
        /// new set containing all bits 
        public k_BitSet64 Unite(k_BitSet64 ak_Value)
        {
            return Union(this, ak_Value);
        }

        /// Returns an intersection of this and ak_Value bit sets
        public k_BitSet64 Intersect(k_BitSet64 ak_Value)
        {
            return Intersection(this, ak_Value);
        }

        /// Returns a symmetric subtraction of this and ak_Value bit sets
        public k_BitSet64 SymSubtract(k_BitSet64 ak_Value)
        {
            return SymDifference(this, ak_Value);
        }

        /// Returns a relative subtraction of ak_Value set from this set. Equivalent to calling Intersect(ak_Value.Complement()) 
        public k_BitSet64 Subtract(k_BitSet64 ak_Value)
        {
            return RelComplement(this, ak_Value);
        }

        public k_BitSet64 Complement()
        {
            return AbsComplement(this);
        }

        /// Returns enumerator for bits (true/false values) in the set. Always 64 bits
        public IEnumerator<bool> GetEnumerator()
        {
            for(int i=0;i!=64;i++)
                yield return (mul_Mask & _GetMask(i)) != 0;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// Reads from ak_Reader serialized bitset
        public void ReadXml(XmlReader ak_Reader)
        {
            // Reads only the "mask" attribute. When it is missing, the current mask is kept, so
            // reading into an instance that already has bits set leaves them unchanged.
            var mask = ak_Reader.GetAttribute("mask");
            if(mask != null)
                mul_Mask = XmlConvert.ToUInt64(mask);
            ak_Reader.Skip();
        }

        public void WriteXml(XmlWriter ak_Writer)
        {
            // An empty set writes no attribute; on read the missing attribute leaves the mask
            // unchanged, so it comes back as 0 only in a fresh instance.
            if(mul_Mask != 0)
                ak_Writer.WriteAttributeString("mask", XmlConvert.ToString(mul_Mask));
        }

        public bool[] ToArray()
        {
            var arr = new bool[64];
            for(int i=0;i!=64;i++)
                arr[i] = this[i];
            return arr;
        }

        public bool Equals(k_BitSet64 ak_Other)
        {
            return Equals(this, ak_Other);
        }

        public override bool Equals(object ak_Other)
        {
            return Equals(this, ak_Other as k_BitSet64);
        }

        /// <summary>
        /// Keeps only the low 32 bits, so sets that differ only in bits 32..63 share a hash code.
        /// </summary>
        public override int GetHashCode()
        {            
            return (int) mul_Mask;
        }

        public override string ToString()
        {
            // The result is always "[" plus 64 digits with 63 commas plus "]", 129 chars; the
            // buffer then grows past its 129-char capacity.
            var sb = new StringBuilder(32*4 + 1);
            sb.Append('[');
            foreach(var b in this)
            {
                // A length of 1 means only '[' has been written, so no comma goes before the first
                // digit.
                if(sb.Length != 1)
                    sb.Append(',');
                sb.Append(b ? '1' : '0');
            }
            sb.Append(']');
            return sb.ToString();
        }
    }
}
