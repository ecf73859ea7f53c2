/*
 * Hosts a k_DbContentManager as a component. Initialize picks a database provider, connection
 * string and storage directory from the optional arguments and the environment, then builds the
 * manager. FindService hands the manager out as IContentManager until Dispose releases it.
 */
using Dralevio.Common.Components;
using System;
using System.Xml.Serialization;
using Dralevio.Data;
namespace Dralevio.Longinus.Common.ContentManagement
{
    [ComponentConfigurationType(typeof(k_DbContentManagerComponent.k_Arguments))]
    public class k_DbContentManagerComponent : IComponent, IServiceLocator, IDisposable
    {
        /// <summary>
        /// Every field may be left out, and Initialize also accepts a null or foreign arguments
        /// object.
        /// </summary>
        [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
        public class k_Arguments
        {
            [XmlElement("ContentDbFullName")]
            public string ms_ContentDbFullName;
            [XmlElement("ConnectionName")]
            public string ms_ConnectionName;
            [XmlElement("StorageDirectory")]
            public string ms_StorageDirectory;
        }

        private k_DbContentManager mk_DbContentManager;

        public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
        {
            k_Arguments lk_Args = ak_Arguments as k_Arguments;
            string ls_ConnectionString = null;
            string ls_ProviderName = null;
            var envDesc = ak_SvLocator.EnsureEnvironmentDescription();
            // Source precedence: an explicit database file path becomes a SQLite connection,
            // otherwise a named connection from IDbDataProvider is used, otherwise the provider's
            // default connection.
            if (lk_Args != null && lk_Args.ms_ContentDbFullName != null)
            {
                string ls_DbFullName = lk_Args.ms_ContentDbFullName;
                ls_DbFullName = envDesc.ExpandPath(lk_Args.ms_ContentDbFullName);
                ls_ProviderName = "System.Data.SQLite";
                ls_ConnectionString = "Data Source=" + ls_DbFullName + ";Version=3;New=True;Cache Size=1000;";
            }
            else if (lk_Args != null && lk_Args.ms_ConnectionName != null)
            {
                IDbDataProvider lk_DataProvider = IServiceLocatorExt.FindThrow<IDbDataProvider>(ak_SvLocator);
                ls_ProviderName = lk_DataProvider.GetProviderName(lk_Args.ms_ConnectionName);
                ls_ConnectionString = lk_DataProvider.GetConnectionString(lk_Args.ms_ConnectionName);
            }
            if (ls_ProviderName == null)
            {
                IDbDataProvider lk_DataProvider = IServiceLocatorExt.FindThrow<IDbDataProvider>(ak_SvLocator);
                ls_ProviderName = lk_DataProvider.GetProviderName();
                ls_ConnectionString = lk_DataProvider.GetConnectionString();
            }

            string ls_StorageDirectory = null;
            if (lk_Args != null)
                ls_StorageDirectory = lk_Args.ms_StorageDirectory;
            if (ls_StorageDirectory == null)
            {
                ls_StorageDirectory = envDesc.ExpandPath("$(StorageDirectory)");
                // If ExpandPath returns the macro unchanged, the environment is treated as having
                // no StorageDirectory, and a path under common application data is built instead.
                if (ls_StorageDirectory == "$(StorageDirectory)")
                    ls_StorageDirectory = envDesc.ExpandPath("$(CommonApplicationData)\\$(CompanyName)\\$(ProductName)");
            }
            else ls_StorageDirectory = envDesc.ExpandPath(ls_StorageDirectory);

            mk_DbContentManager = k_DbContentManager.CreateContentManager(
                ls_ProviderName, ls_ConnectionString, ls_StorageDirectory);
        }

        /// <summary>
        /// Returns null for any other type, and also before Initialize or after Dispose.
        /// </summary>
        public object FindService(Type ak_Type)
        {
            if (ak_Type == typeof(IContentManager))
                return mk_DbContentManager;
            return null;
        }

        public void Dispose()
        {
            // Nulling the field afterwards makes a second Dispose call do nothing.
            if (mk_DbContentManager != null)
            {
                mk_DbContentManager.Dispose();
                mk_DbContentManager = null;
            }
        }
    }
}
