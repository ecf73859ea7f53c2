/*
 * Keeps file properties whose numeric value is at or above MaskedMax as XML stored at the file's
 * full path with ":properties" appended. Load reads that document into a key-to-value map and
 * copies the requested values into the k_FileInfo. Save reads any existing document through the
 * same stream, merges in the values the k_FileInfo has, and rewrites the whole document in place.
 * Requested properties below the threshold are ignored by both methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Dralevio.Common.FileSystem
{
	public class CustomPropertyProvider : IFilePropertyProvider
	{
		[XmlRoot]
		public class StoredProperties
		{
			[XmlRoot]
			public class Property
			{
				[XmlAttribute]
				public Int32 PropertyKey;

				[XmlText]
				public String Value;
			}

			[XmlArray]
			[XmlArrayItem]
			public Property[]	Properties;
		}

		/// <summary>
		/// Both methods drop requested properties below this value, comparing them as UInt16.
		/// </summary>
		private const e_FileProperty	SupportedMin = e_FileProperty.MaskedMax;
		private readonly IFileSystem	fileSystem;


		public CustomPropertyProvider(IFileSystem fileSystem)
		{
			if (fileSystem == null)
				throw new ArgumentNullException("fileSystem");
			this.fileSystem = fileSystem;
		}

		public void Load(k_FileInfo ak_FileInfo, String as_SrcPhysPath, IEnumerable<e_FileProperty> ak_Properties)
		{
			// The filter is lazy, so Any and the loop below each re-run it over ak_Properties.
			var lk_ReducedProperties = ak_Properties.Where(prop => (UInt16)prop >= (UInt16)SupportedMin);
			if (!lk_ReducedProperties.Any())
				return;
			var lk_Path = fileSystem.GetFullPath(ak_FileInfo) + ":properties";
			var lk_Serializer = new XmlSerializer(typeof(StoredProperties));
			Dictionary<Int32, String> lk_ValueMap;
			try
			{
				using (Stream lk_Stream = fileSystem.OpenRead(lk_Path))
				{
					var lk_StoredProps = (StoredProperties)lk_Serializer.Deserialize(XmlReader.Create(lk_Stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
					// A duplicate PropertyKey makes ToDictionary throw ArgumentException, which,
					// like a missing stream or bad XML, is a SystemException and ends Load without
					// changes.
					lk_ValueMap = lk_StoredProps.Properties.ToDictionary(prop => prop.PropertyKey, prop => prop.Value);
				}
			}
			catch (SystemException) { return; }
			foreach (e_FileProperty le_Prop in lk_ReducedProperties)
			{
				String ls_Value;
				// Keys are the property's UInt16 value widened to Int32, the same form Save
				// writes.
				if (lk_ValueMap.TryGetValue((UInt16)le_Prop, out ls_Value))
					ak_FileInfo.Set(le_Prop, ls_Value);
			}
		}

		public void Save(k_FileInfo ak_FileInfo, String as_DestPhysPath, IEnumerable<e_FileProperty> ak_Properties)
		{
			var lk_ReducedProperties = ak_Properties.Where(prop => (UInt16)prop >= (UInt16)SupportedMin);
			if (!lk_ReducedProperties.Any())
				return;
			var lk_Path = fileSystem.GetFullPath(ak_FileInfo) + ":properties";
			var lk_Serializer = new XmlSerializer(typeof(StoredProperties));
			Dictionary<Int32, String> lk_ValueMap;
			// ReadWrite on one stream lets the stored values be read first and then overwritten in
			// place.
			using (Stream lk_Stream = fileSystem.Open(lk_Path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
			{
                // A zero-length stream, such as one just created, has no XML to parse, so an empty
                // map is started.
                if (lk_Stream.Length != 0)
                {
                    var lk_StoredProps = (StoredProperties)lk_Serializer.Deserialize(XmlReader.Create(lk_Stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                    lk_ValueMap = lk_StoredProps.Properties.ToDictionary(prop => prop.PropertyKey, prop => prop.Value);
                }
                else
                    lk_ValueMap = new Dictionary<Int32, String>(lk_ReducedProperties.Count());
				// Stored values not requested, or absent from ak_FileInfo, are kept; present ones
				// overwrite or add entries as strings.
				foreach (e_FileProperty le_Prop in lk_ReducedProperties)
					if (ak_FileInfo.Has(le_Prop))
						lk_ValueMap[(UInt16)le_Prop] = ak_FileInfo.Get<String>(le_Prop);
				var lk_StoredProperties = new StoredProperties
				{
					Properties = lk_ValueMap.Select(prop => new StoredProperties.Property { PropertyKey = prop.Key, Value = prop.Value }).ToArray()
				};
				lk_Stream.Position = 0;
				lk_Serializer.Serialize(lk_Stream, lk_StoredProperties);
				// Truncates at the end of the new XML, so a shorter document leaves no trailing
				// bytes of the old one to break the next read.
				lk_Stream.SetLength(lk_Stream.Position);
			}
		}
	}
}
