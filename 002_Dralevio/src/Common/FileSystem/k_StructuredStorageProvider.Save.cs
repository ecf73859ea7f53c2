using System.Collections.Generic;

namespace Dralevio.Common.FileSystem
{
  public partial class k_StructuredStorageProvider
  {
    /// <summary>
    /// Saving storage properties is not supported; does nothing, as in
    /// k_ShellFolderStorageProvider.
    /// </summary>
    public void Save(k_FileInfo ak_FileInfo, string as_PhysPath, IEnumerable<e_FileProperty> ak_Properties)
    {
    }
  }
}
