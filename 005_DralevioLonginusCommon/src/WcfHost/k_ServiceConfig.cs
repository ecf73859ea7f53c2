/*
 * Options bag passed with each service registration on the host. The constructor sets these
 * defaults: advertised, no bindings disabled, buffered transfer, name not in path, transport
 * security for HTTP, no explicit HTTP listener port, no known types, and authorization required.
 * InterfaceType is left null; the IWcfHostExt helpers fill it in when it is unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Dralevio.Longinus.Common.WcfHost
{
	//-----------------------------------------------------------------------
	//-----------------------------------------------------------------------
	public class k_ServiceConfig
	{
		//-----------------------------------------------------------------------
		public k_ServiceConfig()
		{
			Advertise = true;
			DisabledBindings = e_Binding.None;
			TransferMode = TransferMode.Buffered;
			UseNameInPath = false;
			HttpSecurityMode = WebHttpSecurityMode.Transport;
			HttpListenerPort = null;
			KnownTypes = Enumerable.Empty<Type>();
			AuthorizationRequired = true;
		}

		public bool Advertise { get; set; }

		public e_Binding DisabledBindings { get; set; }

		public Type InterfaceType { get; set; }

		public TransferMode TransferMode { get; set; }

		public bool UseNameInPath { get; set; }

		public WebHttpSecurityMode HttpSecurityMode { get; set; }

		public int? HttpListenerPort { get; set; }

		public IEnumerable<Type> KnownTypes { get; set; }
		
		public bool AuthorizationRequired { get; set; }
	}
}
