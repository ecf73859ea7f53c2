/*
 * Connects IFilePropertyProvider to k_StructuredStorage; the overloads taking a file-system path
 * resolve it with GetPhysicalPath and forward to the overload taking a physical path.
 */
using System.Collections.Generic;

namespace Dralevio.Common.FileSystem
{

  public partial class k_StructuredStorageProvider : IFilePropertyProvider
  {
    public void Load(k_FileInfo ak_FileInfo, IFileSystem ak_FileSystem, string as_Path, IEnumerable<e_FileProperty> ak_Properties)
    {
      Load(ak_FileInfo, ak_FileSystem.GetPhysicalPath(as_Path), ak_Properties);
    }

    public void Load(k_FileInfo ak_FileInfo, string as_PhysPath, IEnumerable<e_FileProperty> ak_Properties)
    {
      // Opens the file read-only and copies each value returned by GetValues into ak_FileInfo;
      // properties that were not found or failed to read are not set.
      using (k_StructuredStorage lk_Storage = new k_StructuredStorage(as_PhysPath, true))
      {
        foreach (KeyValuePair<e_FileProperty, object> lk_Prop in lk_Storage.GetValues(ak_Properties))
        {
          ak_FileInfo.Set<object>(lk_Prop.Key, lk_Prop.Value);
        }
      }
    }

    public void Save(k_FileInfo ak_FileInfo, IFileSystem ak_FileSystem, string as_Path, IEnumerable<e_FileProperty> ak_Properties)
    {
      Save(ak_FileInfo, ak_FileSystem.GetPhysicalPath(as_Path), ak_Properties);
    }
  }
}
