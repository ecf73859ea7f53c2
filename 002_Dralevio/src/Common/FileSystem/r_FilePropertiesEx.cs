/*
 * Holds a set of e_FileProperty values in two parts: a value below MaskedMax sets bit n of a
 * 64-bit mask, where n is its number, and a value at or above it goes into a list. The set can be
 * combined with e_FilePropertyMask through operators, split into a standard part (low 13 bits) and
 * an extended part, and enumerated as properties or as raw UInt16 numbers. Because this is a
 * struct holding a list reference, copies made by assignment, the operators, Convert or
 * ExtendedValues share one list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Dralevio.Common.FileSystem
{
	/// <summary>
	/// Implements collection storage and operations directly supporting <see cref="e_FileProperty"/> values.
	/// </summary>
	[Serializable]
	struct r_FilePropertiesEx : IEnumerable<e_FileProperty>, IEnumerable<UInt16>
	{
		/// <summary>
		/// Predefined set containing file system properties.
		/// </summary>
		public static readonly r_FilePropertiesEx SystemProperties = new r_FilePropertiesEx(e_FilePropertyMask.FileSystemMask);

		/// <summary>
		/// Only the mask is combined; the result reuses this set's list, so list-held values carry
		/// over unchanged.
		/// </summary>
		public static r_FilePropertiesEx operator &(r_FilePropertiesEx ar_Prop1, e_FilePropertyMask ae_Mask2)
		{ return new r_FilePropertiesEx(ar_Prop1.mul_Mask & (UInt64)ae_Mask2, ar_Prop1.mk_AdvValues); }

		public static r_FilePropertiesEx operator |(r_FilePropertiesEx ar_Prop1, e_FilePropertyMask ae_Mask2)
		{ return new r_FilePropertiesEx(ar_Prop1.mul_Mask | (UInt64)ae_Mask2, ar_Prop1.mk_AdvValues); }

		public static r_FilePropertiesEx operator^(r_FilePropertiesEx ar_Prop1, e_FilePropertyMask ae_Mask2)
		{ return new r_FilePropertiesEx(ar_Prop1.mul_Mask ^ (UInt64)ae_Mask2, ar_Prop1.mk_AdvValues); }

		/// <summary>
		/// List-held values are lost in this conversion; only mask bits survive.
		/// </summary>
		public static implicit operator e_FilePropertyMask(r_FilePropertiesEx ar_Prop)
		{ return (e_FilePropertyMask)ar_Prop.mul_Mask; }

		/// <summary>
		/// An input that already is this struct is unboxed and returned sharing its list; any other
		/// sequence is rebuilt value by value through Add.
		/// </summary>
		public static r_FilePropertiesEx Convert(IEnumerable<e_FileProperty> ak_List)
		{
			if (ak_List is r_FilePropertiesEx) 
				return (r_FilePropertiesEx)ak_List;
			return new r_FilePropertiesEx(ak_List);
		}




		private UInt64					mul_Mask;
		/// <summary>
		/// Add does no duplicate check, so a value added twice is enumerated twice and Remove takes
		/// out one occurrence.
		/// </summary>
		private readonly List<e_FileProperty>	mk_AdvValues;


		internal r_FilePropertiesEx(UInt64 aul_Mask)
		{
			mul_Mask = aul_Mask;
			mk_AdvValues = new List<e_FileProperty>();
		}

		public r_FilePropertiesEx(e_FilePropertyMask ae_Mask)
		{
			mul_Mask = (UInt64)ae_Mask;
			mk_AdvValues = new List<e_FileProperty>();
		}

		public r_FilePropertiesEx(IEnumerable<e_FileProperty> ak_List)
		{
			mul_Mask = 0;
			mk_AdvValues = new List<e_FileProperty>();
			foreach (var prop in ak_List)
				Add(prop);
		}

		public r_FilePropertiesEx(params e_FileProperty[] ak_List)
		{
			mul_Mask = 0;
			mk_AdvValues = new List<e_FileProperty>();
			foreach (var prop in ak_List)
				Add(prop);
		}

		/// <summary>
		/// The given list is shared, not copied.
		/// </summary>
		private r_FilePropertiesEx(UInt64 aul_Mask, List<e_FileProperty> ak_AdvValues)
		{
			mul_Mask = aul_Mask;
			mk_AdvValues = ak_AdvValues;
		}


		public Boolean HasValues
		{ get { return mul_Mask != 0 || mk_AdvValues.Count != 0; } }

		/// <summary>
		/// Bits 13 and up count as extended; for mask 0x2001, HasExtendedValues is true and
		/// StandardMask is 0x1.
		/// </summary>
		public Boolean HasExtendedValues
		{ get { return (mul_Mask & 0xFFFFFFFFFFFFE000) != 0 || mk_AdvValues.Count != 0; } }

		public e_FilePropertyMask StandardMask
		{ get { return (e_FilePropertyMask)(mul_Mask & 0x1FFF); } }

		public IEnumerable<e_FileProperty> ExtendedValues
		{
			get
			{
				return new r_FilePropertiesEx(mul_Mask & 0xFFFFFFFFFFFFE000, mk_AdvValues);
			}
		}


		/// <summary>
		/// Determines whether specified property is a member of the current set.
		/// </summary>
		public Boolean Contains(e_FileProperty ae_FileProperty)
		{
			if ((UInt16)ae_FileProperty >= (UInt16)e_FileProperty.MaskedMax)
				return mk_AdvValues.Contains(ae_FileProperty);
			// For property number 3 this tests bit 0x8.
			return (mul_Mask & ((UInt64)1 << (UInt16)ae_FileProperty)) != 0;
		}

		/// <summary>
		/// Determines whether current list contains at least one of specified properties.
		/// </summary>
		public Boolean ContainsMask(e_FilePropertyMask ae_FileProperties)
		{
			// Only mask bits are tested; list-held values never match.
			return (mul_Mask & (UInt64)ae_FileProperties) != 0;
		}


		public void Add(e_FileProperty ae_FileProperty)
		{
			if ((UInt16)ae_FileProperty >= (UInt16)e_FileProperty.MaskedMax)
				mk_AdvValues.Add(ae_FileProperty);
			else
				mul_Mask |= (UInt64)1 << (UInt16)ae_FileProperty;
		}

		public void Remove(e_FileProperty ae_FileProperty)
		{
			if ((UInt16)ae_FileProperty >= (UInt16)e_FileProperty.MaskedMax)
				mk_AdvValues.Remove(ae_FileProperty);
			else
			{
				unchecked
				{ mul_Mask &= ~((UInt64)1 << (UInt16)ae_FileProperty); }
			}
		}

		public void RemoveMask(e_FilePropertyMask ae_FileProperties)
		{
			mul_Mask &= ~(UInt64)ae_FileProperties;
		}

		public void Clear()
		{
			// Only the mask is zeroed; list-held values remain.
			mul_Mask = 0;
		}



		#region DEBUG:ToString()
		/// <summary>
		/// Returns a string that represents the current file properties mask.
		/// </summary>
		public override String ToString()
		{
			StringBuilder lk_Builder = new StringBuilder(512);
			foreach (e_FileProperty le_Property in this)
			{
				if (lk_Builder.Length != 0)
					lk_Builder.Append(",");
				lk_Builder.Append(le_Property.ToString());
			}
			return lk_Builder.ToString();
		}
		#endregion




		#region IEnumerable<e_FileProperty> Members

		public IEnumerator<e_FileProperty> GetEnumerator()
		{
			// Properties are tried from Name up to MaskedMax, so mask bits outside that range are
			// not yielded here.
			if (mul_Mask != 0)
			{
				// Common values.
				for (e_FileProperty le_Property = e_FileProperty.Name; le_Property != e_FileProperty.MaskedMax; le_Property++)
					if ((mul_Mask & ((UInt64)1 << (UInt16)le_Property)) != 0)
						yield return le_Property;
			}
			// Extended values.
			foreach (e_FileProperty le_Property in mk_AdvValues)
				yield return le_Property;
		}

		/// <summary>
		/// All 64 bit positions are scanned here, then list values are yielded as numbers.
		/// </summary>
		IEnumerator<UInt16> IEnumerable<UInt16>.GetEnumerator()
		{
			if (mul_Mask != 0)
			{
				for (UInt16 i = 0; i != 64; i++)
					if ((mul_Mask & ((UInt64)1 << i)) != 0)
						yield return i;
			}
			foreach (e_FileProperty le_Property in mk_AdvValues)
				yield return (UInt16)le_Property;
		}

		#endregion




		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
	}
}
