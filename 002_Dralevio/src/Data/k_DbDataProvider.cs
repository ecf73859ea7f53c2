using System;
using System.Configuration;
using Dralevio.Common.Components;

namespace Dralevio.Data
{
	/// <summary>
	/// Serves IDbDataProvider from the connectionStrings section of the application configuration.
	/// The default connection is the last one listed, which is the application's own last entry,
	/// since the machine-wide entries come first.
	/// </summary>
	public class k_DbDataProvider : IDbDataProvider, IComponent, IServiceLocator, IDisposable
	{
		public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
		{
		}

		public object FindService(Type ak_Type)
		{
			return ak_Type == typeof(IDbDataProvider) ? this : null;
		}

		public string GetProviderName()
		{
			return GetSettings(null).ProviderName;
		}

		public string GetProviderName(string as_ConnectionName)
		{
			return GetSettings(as_ConnectionName).ProviderName;
		}

		public string GetConnectionString()
		{
			return GetSettings(null).ConnectionString;
		}

		public string GetConnectionString(string as_ConnectionName)
		{
			return GetSettings(as_ConnectionName).ConnectionString;
		}

		public void Dispose()
		{
		}

		private static ConnectionStringSettings GetSettings(string as_ConnectionName)
		{
			ConnectionStringSettingsCollection lk_All = ConfigurationManager.ConnectionStrings;
			ConnectionStringSettings lk_Settings = as_ConnectionName != null ? lk_All[as_ConnectionName] :
				(lk_All.Count != 0 ? lk_All[lk_All.Count - 1] : null);
			if (lk_Settings == null)
				throw new ConfigurationErrorsException("Connection string '" + as_ConnectionName + "' not found in the application configuration");
			return lk_Settings;
		}
	}
}
