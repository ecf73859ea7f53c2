/*
 * Extension methods that register services on an IWcfHost with shorter argument lists. Each one
 * builds a k_ServiceConfig, or fills in its InterfaceType, and forwards to the host's AddService,
 * AddHost or RemoveService. The service name defaults to the simple name of TService, so two
 * interfaces with the same simple name in different namespaces get the same service name. The
 * AddHostAndService forms register the host first and then the service under it. The SetService
 * forms add a service only when the host lacks one of that name, and return whether they added it.
 */
using System;
using System.ServiceModel;

namespace Dralevio.Longinus.Common.WcfHost
{
	//-----------------------------------------------------------------------
	//-----------------------------------------------------------------------
	public static class IWcfHostExt
	{
		//-----------------------------------------------------------------------
		public static void AddService(
			this IWcfHost ak_WcfHost, 
			string as_HostName,
			string as_Name, 
			Type ak_InterfaceType)
		{
			// All other settings keep the k_ServiceConfig constructor defaults.
			ak_WcfHost.AddService(as_HostName, as_Name, new k_ServiceConfig { InterfaceType = ak_InterfaceType });
		}

		//-----------------------------------------------------------------------
		public static void AddService<TService>(
			this IWcfHost ak_WcfHost, 
			string as_HostName, 
			bool ab_UseNameInPath)
		{
			var lk_InterfaceType = typeof (TService);
			var lk_Config = new k_ServiceConfig { InterfaceType = lk_InterfaceType, UseNameInPath = ab_UseNameInPath };

			// Type.Name has no namespace and, for generic types, carries an arity suffix. Example:
			// IFoo<T> is registered as "IFoo`1".
			ak_WcfHost.AddService(as_HostName, lk_InterfaceType.Name, lk_Config);
		}

		//-----------------------------------------------------------------------
		public static void AddService<TService>(
			this IWcfHost ak_WcfHost,
			string as_HostName)
		{
			// Passes false for UseNameInPath, the same value as the config default.
			ak_WcfHost.AddService<TService>(as_HostName, false);
		}

		//-----------------------------------------------------------------------
		public static void AddHostAndService<TService>(
			this IWcfHost ak_WcfHost, 
			TService ak_Instance, 
			string as_HostName,
			e_Binding ae_DisabledBindings)
		{
			Type lk_InterfaceType = typeof(TService);

			// Registers the host under as_HostName before adding the service to that host name.
			ak_WcfHost.AddHost(ak_Instance, as_HostName);
			ak_WcfHost.AddService(as_HostName, lk_InterfaceType.Name, new k_ServiceConfig
			{ 
				InterfaceType = lk_InterfaceType, 
				DisabledBindings = ae_DisabledBindings
			});
		}	
		
		//-----------------------------------------------------------------------
		public static void AddHostAndService<TService>(
			this IWcfHost ak_WcfHost, 
			TService ak_Instance, 
			string as_HostName,
			k_ServiceConfig ak_Config)
		{
			Type lk_InterfaceType = typeof(TService);

			// InterfaceType is filled in only when it is unset, so an interface type given by the
			// caller wins. The caller's config object is modified in place.
			if (ak_Config.InterfaceType == null)
				ak_Config.InterfaceType = lk_InterfaceType;

			ak_WcfHost.AddHost(ak_Instance, as_HostName);
			// The service name still comes from TService, even when the config names a different
			// InterfaceType.
			ak_WcfHost.AddService(as_HostName, lk_InterfaceType.Name, ak_Config);
		}	
		
		//-----------------------------------------------------------------------
		public static void AddHostAndService<TService, TServiceImpl>(
			this IWcfHost ak_WcfHost, 
			object[] ak_ConstructorParams, 
			string as_HostName,
			k_ServiceConfig ak_Config)
		{
			Type lk_InterfaceType = typeof(TService);

			if (ak_Config.InterfaceType == null)
				ak_Config.InterfaceType = lk_InterfaceType;

			// Here the host receives the implementation type and its constructor arguments instead
			// of an instance.
			ak_WcfHost.AddHost(typeof(TServiceImpl), ak_ConstructorParams, as_HostName);
			ak_WcfHost.AddService(as_HostName, lk_InterfaceType.Name, ak_Config);
		}	
		
		#region SetXXX


		//-----------------------------------------------------------------------
		public static bool SetService(
			this IWcfHost ak_WcfHost, 
			string as_HostName,
			string as_Name, 
			k_ServiceConfig ak_ServiceConfig)
		{
			// Returns false and leaves an existing registration untouched; this method never
			// replaces a registration.
			if (ak_WcfHost.ContainsService(as_HostName, as_Name))
				return false;

			ak_WcfHost.AddService(as_HostName, as_Name, ak_ServiceConfig);
			return true;
		}
		
		//-----------------------------------------------------------------------
		public static bool SetService<TService>(
			this IWcfHost ak_WcfHost, 
			string as_HostName,
			string as_Name, 
			Type ak_InterfaceType)
		{
			// Same add-if-absent rule, with a config built from ak_InterfaceType alone.
			if (ak_WcfHost.ContainsService(as_HostName, as_Name))
				return false;

			AddService(ak_WcfHost, as_HostName, as_Name, ak_InterfaceType);
			return true;
		}

		//-----------------------------------------------------------------------
		public static bool SetService<TService>(
			this IWcfHost ak_WcfHost, 
			string as_HostName, 
			bool ab_UseNameInPath)
		{
			var lk_InterfaceType = typeof (TService);
			var lk_Config = new k_ServiceConfig { InterfaceType = lk_InterfaceType, UseNameInPath = ab_UseNameInPath };

			// Example: SetService<IFoo>("h", true) adds service IFoo on host h with UseNameInPath
			// set, or returns false if h already has IFoo.
			return ak_WcfHost.SetService(as_HostName, lk_InterfaceType.Name, lk_Config);
		}

		//-----------------------------------------------------------------------
		public static bool SetService<TService>(
			this IWcfHost ak_WcfHost,
			string as_HostName)
		{
			return ak_WcfHost.SetService<TService>(as_HostName, false);
		}
		#endregion


		#region RemoveXXX

		//-----------------------------------------------------------------------
		public static bool RemoveService<TService>(
			this IWcfHost ak_WcfHost,
			string as_HostName)
		{
			var lk_InterfaceType = typeof (TService);

			// Removes by the simple type name, which is the same name the generic Add and Set
			// forms register under.
			return ak_WcfHost.RemoveService(as_HostName, lk_InterfaceType.Name);
		}
		
		#endregion
	}
}
