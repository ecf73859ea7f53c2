/*
 * Data contract describing one service endpoint: its address, binding kind, contract type name,
 * transfer mode and known type names. The contract type is serialized only as a name. ContractType
 * resolves that name to a Type lazily and caches the result until ContractTypeName is assigned
 * again. The copy constructor copies each value and shares the source's KnownTypes array.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Dralevio.Longinus.Common.WcfHost
{
	//-----------------------------------------------------------------------
	[DataContract]
	//-----------------------------------------------------------------------
	public class k_ServiceInfo : IServiceInfo
	{
		//-----------------------------------------------------------------------
		string ms_Address;
		e_Binding me_Binding;
		string ms_ContractTypeName;
		TransferMode me_TransferMode;

		//-----------------------------------------------------------------------
		public k_ServiceInfo()
		{
		}

		public k_ServiceInfo(k_ServiceInfo ak_ServiceInfo)
			:this(ak_ServiceInfo.Address, ak_ServiceInfo.Binding, ak_ServiceInfo.ContractTypeName, ak_ServiceInfo.TransferMode, ak_ServiceInfo.KnownTypes)
		{
		}
		
		//-----------------------------------------------------------------------
		public k_ServiceInfo(string as_Address, e_Binding ae_Binding, string as_ContractTypeName, TransferMode ae_TransferMode, string[] ak_KnownTypes)
		{
			ms_Address = as_Address;
			me_Binding = ae_Binding;
			ms_ContractTypeName = as_ContractTypeName;
			me_TransferMode = ae_TransferMode;
			KnownTypes = ak_KnownTypes;
		}

		#region IServiceInfo Members

		//-----------------------------------------------------------------------
		#region Address
		[DataMember]
		public string Address
		{
			get
			{
				return ms_Address;
			}
			set
			{
				ms_Address = value;
			}
		}
		#endregion

		//-----------------------------------------------------------------------
		#region Binding
		[DataMember]
		public e_Binding Binding
		{
			get
			{
				return me_Binding;
			}
			set
			{
				me_Binding = value;
			}
		}
		#endregion

		//-----------------------------------------------------------------------
		Type mk_ContractType = null;
		#region ContractType
		/// <summary>
		/// ContractType is not a data member, so after deserialization it is rebuilt from the name
		/// on first read.
		/// </summary>
		public Type ContractType
		{
			get
			{
				// A failed lookup leaves the cache null, so the lookup is retried on every read
				// until it succeeds.
				if (mk_ContractType == null)
				{
					if (ms_ContractTypeName != null)
					{
						try
						{
							// Without throwOnError, Type.GetType returns null for an unknown name.
							// A name without an assembly part resolves only from the calling
							// assembly or the core library. The catch also absorbs load errors.
							mk_ContractType = Type.GetType(ms_ContractTypeName);
						}
							// ReSharper disable once EmptyGeneralCatchClause
						catch
						{
						}
					}
				}
				return mk_ContractType;
			}
		}

		#endregion
		//-----------------------------------------------------------------------
		#region ContractTypeName
		[DataMember]
		public string ContractTypeName
		{
			get
			{
				return ms_ContractTypeName;
			}
			set
			{
				// Dropping the cached Type keeps ContractType consistent with the new name.
				mk_ContractType = null;
				ms_ContractTypeName = value;
			}
		}

		#endregion

		//-----------------------------------------------------------------------
		#region TransferMode
		[DataMember]
		public TransferMode TransferMode
		{
			get
			{
				return me_TransferMode;
			}
			set
			{
				me_TransferMode = value;
			}
		}
		#endregion

		#endregion

		//-----------------------------------------------------------------------
		//-----------------------------------------------------------------------
		public override string ToString()
		{
			// Example: address "a" and contract name "N.IFoo" give "a, N.IFoo"; a null field
			// prints as an empty string.
			return ms_Address + ", " + ms_ContractTypeName;
		}

		#region KnownTypes
		[DataMember]
		public string[] KnownTypes { get; set; }
		#endregion
	}
}
