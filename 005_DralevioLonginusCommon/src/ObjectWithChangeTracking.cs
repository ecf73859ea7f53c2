/*
 * Tracks which writable public properties of a derived object have been modified, using one bit
 * per property in a bit set that is serialized with the object. A property's bit index is its
 * position in the array from GetEditableProperties. Derived setters pass that index to
 * SetPropValue, which stores the new value and sets the bit only when the value differs. Callers
 * query bits by index or by property name, map set bits back to PropertyInfo objects, and clear
 * them with AcceptChange or AcceptChanges.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Dralevio.Collections.Specialized;

namespace Dralevio.Longinus.Common
{
	//-----------------------------------------------------------------------
	[Serializable]
	[DataContract]
	public class ObjectWithChangeTracking : IObjectWithChangeTracking
	{
		//-----------------------------------------------------------------------
		[DataMember]
		protected k_BitSet64 changes;
		
		//-----------------------------------------------------------------------
		protected static PropertyInfo[] GetEditableProperties(Type type)
		{
			// Keeps only public instance properties that have a setter, in reverse of reflection
			// order. Every bit index elsewhere is a position in this array, so adding, removing or
			// reordering writable properties shifts the indexes of the properties after them.
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(prop => prop.CanWrite)
				.Reverse()
				.ToArray();
		}
		
		//-----------------------------------------------------------------------
		protected static int FindPropertyIndex(PropertyInfo[] properties, string name)
		{
			// Returns -1 when no property has this exact, case-sensitive name. The name-based
			// members below use the result directly as a bit index, so the name must belong to an
			// editable property.
			return Array.FindIndex(properties, prop => prop.Name == name);
		}
		
		//-----------------------------------------------------------------------
		protected ObjectWithChangeTracking(SerializationInfo info, StreamingContext context)
		{
			// Reads the bit set stored under the name "changes" and falls back to an empty set
			// when the stored value is null.
			this.changes = (k_BitSet64) info.GetValue("changes", typeof(k_BitSet64)) ?? new k_BitSet64();
		}

		//-----------------------------------------------------------------------
		public ObjectWithChangeTracking()
		{
			this.changes = new k_BitSet64();
		}
		
		//-----------------------------------------------------------------------
		public ObjectWithChangeTracking(ObjectWithChangeTracking other)
		{
			// Copies the bits through their ulong value into a new set, so later changes on either
			// object do not show up in the other.
			this.changes = new k_BitSet64((ulong) other.changes);
		}
		
		//-----------------------------------------------------------------------
		protected virtual PropertyInfo[] GetEditableProperties()
		{
			// By default this reflects over the runtime type on each call. The name-based members
			// and ChangedProperties all go through it, and a derived type may override it.
			return GetEditableProperties(GetType());
		}
		
		//-----------------------------------------------------------------------
		protected bool SetPropValue<T>(ref T origValue, T value, int propIndex)
		{
			// Equals(object, object) handles null on either side. Example: assigning 5 over 5
			// returns false and leaves the bit alone, while assigning 6 stores it, sets the bit at
			// propIndex and returns true.
			if (Equals(origValue, value))
				return false;
			origValue = value;
			SetChanged(propIndex);
			return true;
		}
		
		//-----------------------------------------------------------------------
		protected bool SetPropValue<T>(ref T? origValue, T? value, int propIndex) where T : struct
		{
			// The value counts as unchanged when both sides are null, or when both hold values
			// that compare equal. Null to 3 and 3 to null both count as changes.
			if (origValue.HasValue == value.HasValue &&
				(!origValue.HasValue || Equals(origValue.Value, value.Value)))
				return false;
			origValue = value;
			SetChanged(propIndex);
			return true;
		}

		//-----------------------------------------------------------------------
		[IgnoreDataMember]
		public bool HasChanges
		{
			get { return this.changes.HasAnySet; }
		}

		//-----------------------------------------------------------------------
		[IgnoreDataMember]
		public System.Collections.Generic.IEnumerable<int> ChangedIndexes
		{
			get
			{
				return this.changes.IndexesSet;
			}
			set
			{
				// Replaces the whole set, so any index not listed in value becomes unchanged.
				this.changes = new k_BitSet64(value);
			}
		}

		//-----------------------------------------------------------------------
		[IgnoreDataMember]
		public System.Collections.Generic.IEnumerable<PropertyInfo> ChangedProperties
		{
			get
			{
				// Evaluation is deferred until enumeration, and GetEditableProperties is called
				// once for each set bit.
				return this.changes.IndexesSet.Select(i => GetEditableProperties()[i]);
			}
		}

		//-----------------------------------------------------------------------
		public bool IsChanged(string name)
		{
			// Looks up the bit index by property name through the same array the setters use.
			return this.changes[FindPropertyIndex(GetEditableProperties(), name)];
		}

		//-----------------------------------------------------------------------
		public bool IsChanged(int index)
		{
			return this.changes[index];
		}

		//-----------------------------------------------------------------------
		public bool IsAnyChanged(params int[] indexes)
		{
			return this.changes.IsAnySet(indexes);
		}

		//-----------------------------------------------------------------------
		public bool AreAllChanged(params int[] indexes)
		{
			return this.changes.AreAllSet(indexes);
		}

		//-----------------------------------------------------------------------
		public void SetChanged(int index)
		{
			this.changes[index] = true;
		}

		//-----------------------------------------------------------------------
		public void SetChanged(string name)
		{
			// Marks a property changed by name without assigning it.
			this.changes[FindPropertyIndex(GetEditableProperties(), name)] = true;
		}

		//-----------------------------------------------------------------------
		public void AcceptChange(int index)
		{
			this.changes[index] = false;
		}

		//-----------------------------------------------------------------------
		public void AcceptChange(string name)
		{
			this.changes[FindPropertyIndex(GetEditableProperties(), name)] = false;
		}

		//-----------------------------------------------------------------------
		public void AcceptChanges(params int[] indexes)
		{
			// Clears only the listed bits and leaves all others as they are.
			this.changes.SetAll(indexes, false);
		}

		//-----------------------------------------------------------------------
		public void AcceptChanges()
		{
			// Clears every bit, after which HasChanges is false.
			this.changes.Clear();
		}
	}
}
