/*
 * Serializable data contract, named ExceptionInfo in serialized data, that carries an exception's
 * message, the class and method it came from, and its type as plain strings.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Dralevio.Longinus.Common.WcfHost
{
	//-----------------------------------------------------------------------
	[Serializable]
	[DataContract(Name="ExceptionInfo")]
	//-----------------------------------------------------------------------
	public class k_ExceptionInfo
	{
		[DataMember] public string Message { get; set; }
		[DataMember] public string SourceClass { get; set; }
		[DataMember] public string SourceMethod { get; set; }
		[DataMember] public string Type { get; set; }
	}
}
