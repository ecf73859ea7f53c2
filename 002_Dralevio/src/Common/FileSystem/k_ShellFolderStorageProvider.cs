using System;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Common.IO;

namespace Dralevio.Common.FileSystem
{
	public class k_ShellFolderStorageProvider : IFilePropertyProvider
	{
		#region IFilePropertyProvider Members

		/// <summary>
		/// Acquire storage files (folder or document visual properties).
		/// </summary>
		public void Load(k_FileInfo ak_FileInfo, IFileSystem ak_FileSystem, String as_Path, IEnumerable<e_FileProperty> ak_Properties)
		{
			Load(ak_FileInfo, ak_FileSystem.GetPhysicalPath(as_Path), ak_Properties);
		}

		/// <summary>
		/// Acquire storage files (folder or document visual properties).
		/// </summary>
		public void Load(k_FileInfo ak_FileInfo, String as_PhysPath, IEnumerable<e_FileProperty> ak_Properties)
		{
			// Only properties the shell storage can supply are asked for; if none remain, no
			// storage is opened.
			var lk_ReducedProperties = ak_Properties.Where(prop => k_ShellFolderStorage.IsPropertySupported(prop));
			if (!lk_ReducedProperties.Any())
				return;
			// The storage is disposed after reading, even when GetValues throws.
			using (var lk_ShellFolderStorage = new k_ShellFolderStorage(as_PhysPath))
			{
				foreach (var lk_PropValue in lk_ShellFolderStorage.GetValues(lk_ReducedProperties))
				{
					Object lr_CurrentValue;

					// Values already present and not null win over the storage, so shell data only
					// fills in gaps.
					if (!ak_FileInfo.TryGet(lk_PropValue.Key, out lr_CurrentValue) || lr_CurrentValue == null)
						ak_FileInfo.Set(lk_PropValue.Key, lk_PropValue.Value);
				}
			}
		}

		/// <summary>
		/// Saving storage properties is not supported; does nothing.
		/// </summary>
		public void Save(k_FileInfo ak_FileInfo, IFileSystem ak_FileSystem, String as_Path, IEnumerable<e_FileProperty> ak_Properties)
		{
			Save(ak_FileInfo, ak_FileSystem.GetPhysicalPath(as_Path), ak_Properties);
		}

		/// <summary>
		/// Saving storage properties is not supported; does nothing.
		/// </summary>
		public void Save(k_FileInfo ak_FileInfo, String as_PhysPath, IEnumerable<e_FileProperty> ak_Properties)
		{
		}

		#endregion
	}
}
