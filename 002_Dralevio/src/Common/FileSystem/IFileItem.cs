/*
 * Describes a file or directory entry whose fields may each be unset, so most values come with a
 * Has flag to check before reading or relying on them.
 */
using System;
using System.IO;



namespace Dralevio.Common.FileSystem
{
public interface IFileItem
{
bool IsEmpty { get; }
bool HasName { get; }
string Name { get; set; }
bool HasDirectoryName { get; }
string DirectoryName { get; set; }
string FullPath { get; }
bool HasAttributes { get; }
FileAttributes Attributes { get; set; }
bool IsDirectory { get; }
bool IsFile { get; }
bool IsReadOnly { get; set; }
bool IsHidden { get; set; }
bool IsSystem { get; set; }
bool HasLastWriteTime { get; }
DateTime LastWriteTimeUtc { get; set; }
bool HasCreationTime { get; }
DateTime CreationTimeUtc { get; set; }
bool HasLastAccessTime { get; }
DateTime LastAccessTimeUtc { get; set; }
bool HasLength { get; }
long Length { get; set; }
} // inteerface IFileItem



} // namespace Dralevio.Common.FileSystem
