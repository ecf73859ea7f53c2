/*
 * String-based JSON helpers. ToJson serializes any object with a DataContractJsonSerializer for
 * its runtime type and decodes the bytes as UTF-8. FromJson<T> encodes a string as UTF-8 and reads
 * it back as T. FromJson uses the same serializer settings as k_JsonBinarySerializer with type
 * hints off, with its own pass-through surrogate; ToJson uses the serializer's defaults.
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

namespace Dralevio.Longinus.Common
{
	//-----------------------------------------------------------------------
	public static class k_JsonExtension
	{
		//-----------------------------------------------------------------------
		public static string ToJson(this object ak_Object)
		{
			// ak_Object must not be null, since its runtime type selects the serializer.
			var lk_Stream = new MemoryStream();
			// Uses the runtime type, so a derived object held in a base-typed variable is written
			// with the derived contract's members.
			new DataContractJsonSerializer(ak_Object.GetType()).WriteObject(lk_Stream, ak_Object);
			lk_Stream.Flush();

			// Example: an object whose contract has one data member Name set to "a" yields
			// {"Name":"a"}.
			return Encoding.UTF8.GetString(lk_Stream.ToArray());
		}

		//-----------------------------------------------------------------------
		private static k_DummyDataContractSurrogate DummyDataContractSurrogate =
			new k_DummyDataContractSurrogate();

		//-----------------------------------------------------------------------
		public static T FromJson<T>(this string as_String)
		{
			// Malformed JSON, or JSON that does not fit T's contract, makes ReadObject throw a
			// SerializationException. Members unknown to T are dropped because extension data is
			// ignored.
			return (T) new DataContractJsonSerializer(typeof(T),  
													  new List<Type>(),                            
													  int.MaxValue,                                
													  true,
													  DummyDataContractSurrogate, 
													  false).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(as_String)));
		}

		//-----------------------------------------------------------------------
		private class k_DummyDataContractSurrogate : IDataContractSurrogate
		{
			//-----------------------------------------------------------------------
			public object GetCustomDataToExport(Type ak_ClrType, Type ak_DataContractType)
			{
				// Like the surrogate in k_JsonBinarySerializer, every member returns its input
				// unchanged or null.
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
