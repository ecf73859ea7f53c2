namespace Dralevio.Common.FileSystem {
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// A simple bitmask containing the set of modified properties
    /// </summary>
    // A struct acts like an int or double. We're going to do full mask manipulation on standard file properties. So this makes it easier to do that without indirection on each call to make it a full ctor method
    [System.Serializable]
    public struct r_FileProperties : IEnumerable<e_FileProperty>, IEnumerable<ushort>, IXmlSerializable {
        /// <summary>
        /// A property bag representing all system properties of a file
        /// </summary>
        public static readonly r_FileProperties SystemProperties = new r_FileProperties(e_FilePropertyMask.FileSystemMask);

        // the bits of the properties that are stored in the system meta-data - all other bits are extended values
        private const ulong StandardBits = 0x1FFFul;

        /// <summary>
        /// Bit n stands for the property with ordinal n, for example Name = 0 gives 1ul &lt;&lt; 0.
        /// </summary>
        internal ulong mul_Mask;

        #region Operators
        /// <summary>
        /// Determines the intersection bitmask of the two property bags
        /// </summary>
        /// <param name="ar_Prop1">the first bag</param>
        /// <param name="ar_Prop2">the second bag</param>
        /// <returns>the new bag which has only the properties which exist in both bags</returns>
        public static r_FileProperties operator &(r_FileProperties ar_Prop1, r_FileProperties ar_Prop2) {
            return new r_FileProperties(ar_Prop1.mul_Mask & ar_Prop2.mul_Mask);
        }
        /// <summary>
        /// Determines the intersection bitmask of the two property bags
        /// </summary>
        /// <param name="ar_Prop1">the first bag</param>
        /// <param name="ae_Mask2">the second bag, represented as a mask</param>
        /// <returns>the new bag which has only the properties which exist in both bags</returns>
        public static r_FileProperties operator &(r_FileProperties ar_Prop1, e_FilePropertyMask ae_Mask2) {
            return new r_FileProperties(ar_Prop1.mul_Mask & (ulong)ae_Mask2);
        }
        /// <summary>
        /// Determines the intersection bitmask of the two property bags
        /// </summary>
        /// <param name="ae_Mask1">the first bag, represented as a mask</param>
        /// <param name="ar_Prop2">the second bag</param>
        /// <returns>the new bag which has only the properties which exist in both bags</returns>
        public static r_FileProperties operator &(e_FilePropertyMask ae_Mask1, r_FileProperties ar_Prop2) {
            return new r_FileProperties((ulong)ae_Mask1 & ar_Prop2.mul_Mask);
        }
        /// <summary>
        /// Determines the union bitmask of the two property bags
        /// </summary>
        /// <param name="ar_Prop1">the first bag</param>
        /// <param name="ar_Prop2">the second bag</param>
        /// <returns>the new bag which has all of the properties in either bags</returns>
        public static r_FileProperties operator |(r_FileProperties ar_Prop1, r_FileProperties ar_Prop2) {
            return new r_FileProperties(ar_Prop1.mul_Mask | ar_Prop2.mul_Mask);
        }
        /// <summary>
        /// Determines the union bitmask of the two property bags
        /// </summary>
        /// <param name="ar_Prop1">the first bag</param>
        /// <param name="ae_Mask2">the second bag, represented as a mask</param>
        /// <returns>the new bag which has all of the properties in either bags</returns>
        public static r_FileProperties operator |(r_FileProperties ar_Prop1, e_FilePropertyMask ae_Mask2) {
            return new r_FileProperties(ar_Prop1.mul_Mask | (ulong)ae_Mask2);
        }
        /// <summary>
        /// Determines the union bitmask of the two property bags
        /// </summary>
        /// <param name="ae_Mask1">the first bag, represented as a mask</param>
        /// <param name="ar_Prop2">the second bag</param>
        /// <returns>the new bag which has all of the properties in either bags</returns>
        public static r_FileProperties operator |(e_FilePropertyMask ae_Mask1, r_FileProperties ar_Prop2) {
            return new r_FileProperties((ulong)ae_Mask1 | ar_Prop2.mul_Mask);
        }
        /// <summary>
        /// Determines the exclusion bitmask of the two property bags
        /// </summary>
        /// <param name="ar_Prop1">the first bag</param>
        /// <param name="ar_Prop2">the second bag</param>
        /// <returns>the new bag which has the properties that are in exactly one of the bags</returns>
        public static r_FileProperties operator ^(r_FileProperties ar_Prop1, r_FileProperties ar_Prop2) {
            return new r_FileProperties(ar_Prop1.mul_Mask ^ ar_Prop2.mul_Mask);
        }
        /// <summary>
        /// Determines the exclusion bitmask of the two property bags
        /// </summary>
        /// <param name="ar_Prop1">the first bag</param>
        /// <param name="ae_Mask2">the second bag, represented as a mask</param>
        /// <returns>the new bag which has the properties that are in exactly one of the bags</returns>
        public static r_FileProperties operator ^(r_FileProperties ar_Prop1, e_FilePropertyMask ae_Mask2) {
            return new r_FileProperties(ar_Prop1.mul_Mask ^ (ulong)ae_Mask2);
        }
        /// <summary>
        /// Determines the exclusion bitmask of the two property bags
        /// </summary>
        /// <param name="ae_Mask1">the first bag, represented as a mask</param>
        /// <param name="ar_Prop2">the second bag</param>
        /// <returns>the new bag which has the properties that are in exactly one of the bags</returns>
        public static r_FileProperties operator ^(e_FilePropertyMask ae_Mask1, r_FileProperties ar_Prop2) {
            return new r_FileProperties((ulong)ae_Mask1 ^ ar_Prop2.mul_Mask);
        }
        /// <summary>
        /// Converts a property bag to a mask
        /// </summary>
        /// <param name="ar_Prop">the bag to convert</param>
        /// <returns>the resultant mask (or ull)</returns>
        public static implicit operator e_FilePropertyMask(r_FileProperties ar_Prop) {
            return ar_Prop.Mask;
        }
        /// <summary>
        /// Inverts a property bag
        /// </summary>
        /// <param name="ar_Prop">the bag to invert</param>
        /// <returns>the inversion of the bag</returns>
        public static r_FileProperties operator ~(r_FileProperties ar_Prop) {
            // Flips all 64 bits, including ones that do not stand for any defined property.
            return new r_FileProperties(~ar_Prop.mul_Mask);
        }
        #endregion

        #region Static Helpers
        /// <summary>
        /// Make a mask from the enumerable list. It will attempt to convert the enumerable to a property bag
        /// if possible for efficiencies sake
        /// </summary>
        /// <param name="ak_List">the list to convert</param>
        /// <returns>the mask representing the list</returns>
        public static e_FilePropertyMask MakeMask(IEnumerable<e_FileProperty> ak_List) {
            // The cast works only when the list is a boxed r_FileProperties; any other list falls
            // back to enumerating.
            try {
                // if we are converting an enumerable to our mask, check if it is a property class and do the optimized thing
                r_FileProperties lr_Prop = (r_FileProperties)ak_List;
                return lr_Prop.Mask;
            }
            catch {
                // if this isn't a property mask, then add them all together
                r_FileProperties lr_Mask = new r_FileProperties(ak_List);
                return lr_Mask.Mask;
            }
        }
        /// <summary>
        /// Converts the input enumerable to a property bag
        /// </summary>
        /// <param name="ak_List">the input enumerable</param>
        /// <returns>the resultant property bag</returns>
        public static r_FileProperties Convert(IEnumerable<e_FileProperty> ak_List) {
            try {
                return (r_FileProperties)ak_List;
            }
            catch {
                return new r_FileProperties(ak_List);
            }
        }
        #endregion

        internal r_FileProperties(ulong aul_Mask) {
            mul_Mask = aul_Mask;
        }
        /// <summary>
        /// Initializes a new instance of the r_FileProperties class
        /// </summary>
        /// <param name="ae_Mask">the mask to initialize the bag with</param>
        public r_FileProperties(e_FilePropertyMask ae_Mask) {
            mul_Mask = (ulong)ae_Mask;
        }
        /// <summary>
        /// Initializes a new instance of the r_FileProperties class
        /// </summary>
        /// <param name="ak_List">the list to initialize the bag with</param>
        public r_FileProperties(IEnumerable<e_FileProperty> ak_List) {
            mul_Mask = 0;
            foreach (e_FileProperty le_Property in ak_List) {
                // An ordinal of 64 or more makes Add throw, so every entry must fit in the bag.
                Add((ushort)le_Property);
            }
        }
        /// <summary>
        /// Initializes a new instance of the r_FileProperties class
        /// </summary>
        /// <param name="ak_List">the list to initialize the bag with</param>
        public r_FileProperties(params e_FileProperty[] ak_List) {
            mul_Mask = 0;
            foreach (e_FileProperty le_Property in ak_List) {
                Add((ushort)le_Property);
            }
        }

        /// <summary>
        /// True if the bag has any properties set
        /// </summary>
        public bool HasValues {
            get { return mul_Mask != 0; }
        }
        /// <summary>
        /// The mask of the property bag
        /// </summary>
        public e_FilePropertyMask Mask {
            get { return (e_FilePropertyMask)mul_Mask; }
        }
        /// <summary>
        /// True if extended values are specified
        /// </summary>
        public bool HasExtendedValues {
            // Bits 0 to 12 (StandardBits = 0x1FFF) are the system properties; any higher bit
            // counts as extended.
            get { return (mul_Mask & ~StandardBits) != 0; }
        }
        /// <summary>
        /// The mask of the extended values (if any)
        /// </summary>
        public e_FilePropertyMask ExtendedMask {
            get { return (e_FilePropertyMask)(mul_Mask & ~StandardBits); }
        }
        /// <summary>
        /// The properties that are stored in the system meta=data
        /// </summary>
        public e_FilePropertyMask StandardMask {
            get { return (e_FilePropertyMask)(mul_Mask & StandardBits); }
        }
        /// <summary>
        /// A property bag of the extended properties (if any)
        /// </summary>
        public IEnumerable<e_FileProperty> ExtendedValues {
            get { return (IEnumerable<e_FileProperty>)new r_FileProperties(mul_Mask & ~StandardBits); }
        }

        /// <summary>
        /// True if the property is contained in the bag
        /// </summary>
        /// <param name="aw_FileProperty">the property to test for</param>
        public bool Contains(ushort aw_FileProperty) {
            // Bits above 63 cannot be stored, so these are always reported as absent rather than
            // throwing.
            if (aw_FileProperty >= 64) {
                return false;
            }
            return (mul_Mask & (1ul<<aw_FileProperty)) != 0;
        }
        /// <summary>
        /// True if the property is contained in the bag
        /// </summary>
        /// <param name="ae_FileProperty">the property to test for</param>
        public bool Contains(e_FileProperty ae_FileProperty) {
            return Contains((ushort)ae_FileProperty);
        }
        /// <summary>
        /// True if any of the properties in the mask are contained in the bag
        /// </summary>
        /// <param name="aul_FileProperties">the properties to check for - represented by a ull</param>
        public bool ContainsMask(ulong aul_FileProperties) {
            return (mul_Mask & aul_FileProperties) != 0;
        }
        /// <summary>
        /// True if any of the properties in the mask are contained in the bag
        /// </summary>
        /// <param name="ae_FileProperties">the properties to check for - represented by a mask</param>
        public bool ContainsMask(e_FilePropertyMask ae_FileProperties) {
            return ContainsMask((ulong)ae_FileProperties);
        }
        /// <summary>
        /// True if all of the properties in the mask are contained in the bag
        /// </summary>
        /// <param name="aul_FileProperties">the properties to check for - represented by a ull</param>
        public bool ContainsAllMask(ulong aul_FileProperties) {
            // With an empty mask, x & 0 == 0 always holds, so the result is true.
            return (mul_Mask & aul_FileProperties) == aul_FileProperties;
        }
        /// <summary>
        /// True if all of the properties in the mask are contained in the bag
        /// </summary>
        /// <param name="ae_FileProperties">the properties to check for - represented by a mask</param>
        public bool ContainsAllMask(e_FilePropertyMask ae_FileProperties) {
            return ContainsAllMask((ulong)ae_FileProperties);
        }
        /// <summary>
        /// Adds the property to the bag
        /// </summary>
        /// <param name="aw_FileProperty">the prop to add</param>
        public void Add(ushort aw_FileProperty) {
            if (aw_FileProperty >= 64) {
                // Shifting 1ul by 64 or more would wrap the shift count to a lower bit, so the
                // value is rejected here.
                throw new System.ArgumentOutOfRangeException("aw_FileProperty");
            }
            mul_Mask |= 1ul << aw_FileProperty;
        }
        /// <summary>
        /// Adds the property to the bag
        /// </summary>
        /// <param name="ae_FileProperty">the prop to add</param>
        public void Add(e_FileProperty ae_FileProperty) {
            Add((ushort)ae_FileProperty);
        }
        /// <summary>
        /// Adds a mask of properties to the bag
        /// </summary>
        /// <param name="aul_FileProperties">the prop mask to add</param>
        public void AddMask(ulong aul_FileProperties) {
            mul_Mask |= aul_FileProperties;
        }
        /// <summary>
        /// Adds a mask of properties to the bag
        /// </summary>
        /// <param name="ae_FileProperties">the prop mask to add</param>
        public void AddMask(e_FilePropertyMask ae_FileProperties) {
            AddMask((ulong)ae_FileProperties);
        }
        /// <summary>
        /// Removes the property from the bag
        /// </summary>
        /// <param name="ae_FileProperty">the prop to remove</param>
        public void Remove(e_FileProperty ae_FileProperty) {
            Remove((ushort)ae_FileProperty);
        }
        /// <summary>
        /// Removes the property from the bag
        /// </summary>
        /// <param name="aw_FileProperty">the prop to remove</param>
        public void Remove(ushort aw_FileProperty) {
            if (aw_FileProperty >= 64) {
                throw new System.ArgumentOutOfRangeException("aw_FileProperty");
            }
            // Clears one bit only; the other bits are left untouched.
            mul_Mask &= ~(1ul << aw_FileProperty);
        }
        /// <summary>
        /// Removes a mask of properties from the bag
        /// </summary>
        /// <param name="aul_FileProperties">the prop mask to remove</param>
        public void RemoveMask(ulong aul_FileProperties) {
            mul_Mask &= ~aul_FileProperties;
        }
        /// <summary>
        /// Removes a mask of properties from the bag
        /// </summary>
        /// <param name="ae_FileProperties">the prop mask to remove</param>
        public void RemoveMask(e_FilePropertyMask ae_FileProperties) {
            RemoveMask((ulong)ae_FileProperties);
        }
        /// <summary>
        /// Clears the property bag of all of its properties
        /// </summary>
        public void Clear() {
            mul_Mask = 0;
        }

        /// <summary>
        /// Returns the mask of properties represented as a string (for describing the mask)
        /// </summary>
        public override string ToString() {
            return Mask.ToString();
        }

        /// <summary>
        /// Enumerates the e_FileProperty's associated with the bag
        /// </summary>
        public IEnumerator<e_FileProperty> GetEnumerator() {
            ulong lul_Mask = mul_Mask;
            e_FileProperty le_Property = e_FileProperty.Name;
            if (lul_Mask != 0) {
                // Stops at MaskedMax, so bits at or above that ordinal are never yielded even if
                // they are set.
                while (le_Property != e_FileProperty.MaskedMax) {
                    if ((lul_Mask & (1ul<<(ushort)le_Property)) != 0) {
                        yield return le_Property;
                    }
                    // Steps through each ordinal in turn, so the loop must reach MaskedMax exactly
                    // or it would not end.
                    le_Property = (e_FileProperty)(ushort)((ushort)le_Property + 1);
                }
            }
        }
        IEnumerator<ushort> IEnumerable<ushort>.GetEnumerator() {
            ulong lul_Mask = mul_Mask;
            if (lul_Mask != 0) {
                // Walks all 64 bits, unlike the typed enumerator, which stops at MaskedMax.
                for (ushort lw_FileProp = 0; lw_FileProp != 64; lw_FileProp++) {
                    if ((lul_Mask & (1ul<<lw_FileProp)) != 0) {
                        yield return lw_FileProp;
                    }
                }
            }
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        #region IXmlSerializable Members
        /// <summary>
        /// Gets the schema
        /// </summary>
        /// <returns>the schema</returns>
        public XmlSchema GetSchema() {
            return null;
        }
        /// <summary>
        /// The XML deserializer
        /// </summary>
        /// <param name="ak_Reader">the reader that contains the object</param>
        public void ReadXml(XmlReader ak_Reader) {
            string raw = ak_Reader.GetAttribute("mask");
            if (raw != null) {
                // A missing mask attribute leaves the current mask unchanged; WriteXml leaves the
                // attribute out when the mask is zero.
                mul_Mask = XmlConvert.ToUInt64(raw);
            }
            ak_Reader.Skip();
        }
        /// <summary>
        /// The XML serializer
        /// </summary>
        /// <param name="ak_Writer">the writer that should contain the object</param>
        public void WriteXml(XmlWriter ak_Writer) {
            // An empty bag writes no attribute, and ReadXml reads that back as an unchanged mask.
            if (mul_Mask != 0) {
                ak_Writer.WriteAttributeString("mask", XmlConvert.ToString(mul_Mask));
            }
        }
        #endregion
    }
}
