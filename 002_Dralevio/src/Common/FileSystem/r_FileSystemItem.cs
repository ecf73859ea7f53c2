/*
 * Wraps a FileSystemInfo as an IFileItem, taking a snapshot of its attributes at construction and
 * keeping attribute edits only in the struct until something writes them back. Every Has* flag
 * derives from IsEmpty, which is true for a default instance or for an entry that did not exist
 * when it was wrapped. The time setters, unlike the attribute setters, go straight through to the
 * FileSystemInfo.
 */
using System;
using System.IO;

namespace Dralevio.Common.FileSystem
{
	/// <summary>
	/// An <see cref="IFileItem"/> over a <see cref="FileSystemInfo"/>. The attributes are read once and
	/// may be changed on the item; <see cref="k_LocalFilePropertyProvider.Save(IFileItem, e_FilePropertyMask)"/>
	/// writes them back. An item whose entry does not exist is empty.
	/// </summary>
	public struct r_FileSystemItem : IFileItem
	{
		private readonly FileSystemInfo mk_Info;
		/// <summary>
		/// Because this is a struct field, a copy of the item carries its own attributes, so flag
		/// changes on a copy do not reach the original, while both copies share mk_Info.
		/// </summary>
		private FileAttributes me_Attributes;

		public r_FileSystemItem(FileSystemInfo ak_Info)
		{
			mk_Info = ak_Info;
			// A missing entry gets the NonExistingAttributes sentinel, which IsEmpty tests for;
			// Exists and Attributes are read here once, not on each access.
			me_Attributes = ak_Info.Exists ? ak_Info.Attributes : k_LocalFileSystem.NonExistingAttributes;
		}

		public bool IsEmpty
		{
			get { return mk_Info == null || me_Attributes == k_LocalFileSystem.NonExistingAttributes; }
		}

		public bool HasName
		{
			get { return !IsEmpty; }
		}

		public string Name
		{
			get { return mk_Info.Name; }
			set { throw new NotSupportedException(); }
		}

		public bool HasDirectoryName
		{
			get { return !IsEmpty && DirectoryName != null; }
		}

		public string DirectoryName
		{
			get
			{
				// A file reports its own directory, and a directory reports its parent's full
				// path, or null for a root such as C:\, which makes HasDirectoryName false.
				FileInfo lk_File = mk_Info as FileInfo;
				if (lk_File != null)
					return lk_File.DirectoryName;
				DirectoryInfo lk_Parent = ((DirectoryInfo)mk_Info).Parent;
				return lk_Parent == null ? null : lk_Parent.FullName;
			}
			set { throw new NotSupportedException(); }
		}

		public string FullPath
		{
			get { return mk_Info.FullName; }
		}

		public bool HasAttributes
		{
			get { return !IsEmpty; }
		}

		public FileAttributes Attributes
		{
			get { return me_Attributes; }
			// Only the in-memory copy changes; assigning the sentinel value makes the item empty.
			set { me_Attributes = value; }
		}

		public bool IsDirectory
		{
			get { return HasAttributes && (me_Attributes & FileAttributes.Directory) != 0; }
		}

		public bool IsFile
		{
			get { return HasAttributes && (me_Attributes & FileAttributes.Directory) == 0; }
		}

		public bool IsReadOnly
		{
			get { return HasAttributes && (me_Attributes & FileAttributes.ReadOnly) != 0; }
			set { me_Attributes = value ? me_Attributes | FileAttributes.ReadOnly : me_Attributes & ~FileAttributes.ReadOnly; }
		}

		public bool IsHidden
		{
			get { return HasAttributes && (me_Attributes & FileAttributes.Hidden) != 0; }
			set { me_Attributes = value ? me_Attributes | FileAttributes.Hidden : me_Attributes & ~FileAttributes.Hidden; }
		}

		public bool IsSystem
		{
			get { return HasAttributes && (me_Attributes & FileAttributes.System) != 0; }
			set { me_Attributes = value ? me_Attributes | FileAttributes.System : me_Attributes & ~FileAttributes.System; }
		}

		public bool HasLastWriteTime
		{
			get { return !IsEmpty; }
		}

		public DateTime LastWriteTimeUtc
		{
			get { return mk_Info.LastWriteTimeUtc; }
			// Writes the time to the file system at once through FileSystemInfo.
			set { mk_Info.LastWriteTimeUtc = value; }
		}

		public bool HasCreationTime
		{
			get { return !IsEmpty; }
		}

		public DateTime CreationTimeUtc
		{
			get { return mk_Info.CreationTimeUtc; }
			set { mk_Info.CreationTimeUtc = value; }
		}

		public bool HasLastAccessTime
		{
			get { return !IsEmpty; }
		}

		public DateTime LastAccessTimeUtc
		{
			get { return mk_Info.LastAccessTimeUtc; }
			set { mk_Info.LastAccessTimeUtc = value; }
		}

		/// <summary>
		/// Only files have a length.
		/// </summary>
		public bool HasLength
		{
			get { return IsFile; }
		}

		public long Length
		{
			get { return IsFile ? ((FileInfo)mk_Info).Length : 0; }
			set { throw new NotSupportedException(); }
		}
	}
}
