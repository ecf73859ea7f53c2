/*
 * Turns objects into JSON bytes and back with DataContractJsonSerializer, either for a known type
 * or with the type embedded in the data. The self-describing form writes a small JSON object
 * holding the type's full name and assembly name, followed directly by the object's own JSON. The
 * type-free Deserialize splits those two parts again, resolves the type and reads the rest. Every
 * serializer comes from CreateSerializer with the same settings: no extra known types, the maximum
 * object count, extension data ignored, and a surrogate that changes nothing.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Dralevio.Common.Serialization;

namespace Dralevio.Longinus.Common
{
	//-----------------------------------------------------------------------
	public class k_JsonBinarySerializer : IBinarySerializer
	{
		//-----------------------------------------------------------------------
		private static readonly k_DummyDataContractSurrogate DummyDataContractSurrogate =
			new k_DummyDataContractSurrogate();
		
		//-----------------------------------------------------------------------
		private static readonly List<Type> mk_EmptyTypes = new List<Type>();
		
		//-----------------------------------------------------------------------
		private static DataContractJsonSerializer CreateSerializer(Type ak_Type, bool ab_IncludeTypeInfo)
		{
			// The last argument controls whether __type hints are always emitted. Serialize and
			// the typed Deserialize pass false; the type-free Deserialize passes true.
			return new DataContractJsonSerializer
			(
				ak_Type, mk_EmptyTypes, int.MaxValue, true,
				DummyDataContractSurrogate, ab_IncludeTypeInfo
			);
		}

		//-----------------------------------------------------------------------
		public object Deserialize(Type ak_Type, byte[] ak_Data)
		{
			// Expects bytes from Serialize(Type, object), not the header form written by
			// Serialize(object).
			using (var lk_MemStrm = new MemoryStream(ak_Data))
				return CreateSerializer(ak_Type, false).ReadObject(lk_MemStrm);
		}

		//-----------------------------------------------------------------------
		public object Deserialize(byte[] ak_Data)
		{
			// The header prefix {"__type":" is 11 bytes long, so the type text starts at index 11
			// and ends at the next quote, which must be followed by '}'. Example: header
			// {"__type":"N.Foo:#Asm"} has its quote at 21 and '}' at 22, so the payload starts at
			// 23. The data must be at least 11 bytes long.
			int li_ColonIndex = Array.IndexOf(ak_Data, (byte) '"', 11);
			if (li_ColonIndex == -1 || li_ColonIndex == ak_Data.Length-1 ||
				ak_Data[li_ColonIndex + 1] != '}')
			{
				throw new SerializationException
				(
					"Could not find embedded type information"
				);
			}
			// Decodes the type text between the prefix and the closing quote as UTF-8.
			string ls_FullName = Encoding.UTF8.GetString(ak_Data, 11, li_ColonIndex - 11);
			int li_AssemblyNameIndex = ls_FullName.IndexOf('#');
			// Requires '#' at index 1 or later with ':' directly before it; a missing '#' gives -1
			// and is rejected.
			if (li_AssemblyNameIndex < 1 || ls_FullName[li_AssemblyNameIndex-1] != ':')
			{
				throw new SerializationException
				(
					"Could not read embedded type information"
				);
			}
			// Rewrites "N.Foo:#Asm" to "N.Foo,Asm", a form that Type.GetType accepts.
			ls_FullName = ls_FullName.Substring(0, li_AssemblyNameIndex - 1) + ',' +
				ls_FullName.Substring(li_AssemblyNameIndex + 1);
			// An unresolvable name throws here instead of returning null.
			var lk_Type = Type.GetType(ls_FullName, true);
			// Reads from just past the quote and '}', i.e. index li_ColonIndex+2, to the end of
			// the data.
			using (var lk_MemStrm = new MemoryStream(ak_Data, li_ColonIndex+2, ak_Data.Length-li_ColonIndex-2))
				return CreateSerializer(lk_Type, true).ReadObject(lk_MemStrm);
		}

		//-----------------------------------------------------------------------
		public byte[] Serialize(Type ak_Type, object ak_Graph)
		{
			using (var lk_MemStrm = new MemoryStream())
			{
				CreateSerializer(ak_Type, false).WriteObject(lk_MemStrm, ak_Graph);
				// ToArray returns only the bytes actually written.
				return lk_MemStrm.ToArray();
			}
		}

		//-----------------------------------------------------------------------
		public byte[] Serialize(object ak_Graph)
		{
			var lk_Type = ak_Graph.GetType();
			// The type-free Deserialize expects exactly this layout with no spaces: full name,
			// then ":#", then the simple assembly name.
			var ls_TypeJson = "{\"__type\":\"" + lk_Type.FullName + ":#" + lk_Type.Assembly.GetName(false).Name + "\"}";
			var lk_TypeBytes = Encoding.UTF8.GetBytes(ls_TypeJson);
			using (var lk_MemStrm = new MemoryStream())
			{
				lk_MemStrm.Write(lk_TypeBytes, 0, lk_TypeBytes.Length);
				// The object's JSON follows the header directly, so the result is two JSON objects
				// back to back rather than one JSON document.
				CreateSerializer(lk_Type, false).WriteObject(lk_MemStrm, ak_Graph);
				return lk_MemStrm.ToArray();
			}
		}
		
		//-----------------------------------------------------------------------
		private class k_DummyDataContractSurrogate : IDataContractSurrogate
		{
			//-----------------------------------------------------------------------
			public object GetCustomDataToExport(Type ak_ClrType, Type ak_DataContractType)
			{
				// Every member of this surrogate returns its input unchanged or null, so it does
				// not alter the data and only fills the surrogate argument of the serializer
				// constructor.
				return null;
			}

			//-----------------------------------------------------------------------
			public object GetCustomDataToExport(MemberInfo ak_MemberInfo, Type ak_DataContractType)
			{
				return null;
			}

			//-----------------------------------------------------------------------
			public Type GetDataContractType(Type ak_Type)
			{
				return ak_Type;
			}

			//-----------------------------------------------------------------------
			public object GetDeserializedObject(object ak_Object, Type ak_TargetType)
			{
				return ak_Object;
			}

			//-----------------------------------------------------------------------
			public void GetKnownCustomDataTypes(Collection<Type> ak_CustomDataTypes)
			{
			}

			//-----------------------------------------------------------------------
			public object GetObjectToSerialize(object ak_Object, Type ak_TargetType)
			{
				return ak_Object;
			}

			//-----------------------------------------------------------------------
			public Type GetReferencedTypeOnImport(string ak_TypeName, string ak_TypeNamespace, object ak_CustomData)
			{
				return null;
			}

			//-----------------------------------------------------------------------
			public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration ak_TypeDeclaration, CodeCompileUnit ak_CompileUnit)
			{
				return ak_TypeDeclaration;
			}
		}
	}
}
