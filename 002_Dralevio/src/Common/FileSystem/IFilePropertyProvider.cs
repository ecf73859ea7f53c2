/*
 * Moves selected file properties between a k_FileInfo and a physical path: Load fills the info
 * from a source path, and Save writes it to a destination path.
 */
using System.Collections.Generic;



namespace Dralevio.Common.FileSystem
{
public interface IFilePropertyProvider
{
void Load (k_FileInfo ak_FileInfo, string as_SrcPhysPath, IEnumerable<e_FileProperty> ak_Properties);
void Save (k_FileInfo ak_FileInfo, string as_DestPhysPath, IEnumerable<e_FileProperty> ak_Properties);
} // interface IFilePropertyProvider



} // namespace Dralevio.Common.FileSystem
