/*
 * Exposes the local disk through a file system interface by turning logical paths into physical
 * ones and handing the disk work to a property provider, which reads and writes item data and
 * lists, creates, copies, moves and deletes items. Lookups split a path into directory and name
 * themselves and ask the provider only for the remaining properties. Any registered extended
 * providers then add their own values. Child searches tag each entry with selector bits held in
 * FileAttributes values, so one attribute mask can choose files, directories or both, and they
 * recurse lazily through iterators. Recursive copy, move and delete walk the tree depth-first, and
 * the Try variants call caller callbacks before, after and on error for each item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Security.Cryptography;

namespace Dralevio.Common.FileSystem
{
	public class k_LocalFileSystem : IFileSystem
	{
		/// <summary>
		/// Shared instance built with the parameterless constructor, so it uses the default
		/// property provider and starts with no extended providers.
		/// </summary>
		public static readonly k_LocalFileSystem	Default						= new k_LocalFileSystem();
		/// <summary>
		/// All bits set; Exists reports an item as missing when the attribute read returns exactly
		/// this value.
		/// </summary>
		public const FileAttributes					NonExistingAttributes		= (FileAttributes) (- 1);
		/// <summary>
		/// Only these attributes are carried over to a copied directory, and they are written after
		/// its content has been copied.
		/// </summary>
		public const FileAttributes					CopiableAttributes			= FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System;
		/// <summary>
		/// Cleared on an item before it is deleted, and on a source directory before a move removes
		/// it.
		/// </summary>
		public const FileAttributes					ReadOnlyHiddenMask			= FileAttributes.ReadOnly | FileAttributes.Hidden;
		/// <summary>
		/// Together with ParentDirectoryAddOnMask (NoScrubData, 0x20000), FilesOnlyMask and
		/// Directory, these are the bits the search code treats as choosing the kind of item rather
		/// than as real attributes; DirectoriesAndFilesMask is FilesOnlyMask | Directory.
		/// </summary>
		public const FileAttributes					CurrentDirectoryAddOnMask	= (FileAttributes) 0x00010000;
		public const FileAttributes					ParentDirectoryAddOnMask	= FileAttributes.NoScrubData;
		public const FileAttributes					FilesOnlyMask				= (FileAttributes) 0x00040000;
		public const FileAttributes					DirectoriesOnlyMask			= FileAttributes.Directory;
		public const FileAttributes					DirectoriesAndFilesMask		= (FileAttributes) 0x00040010;
		/// <summary>
		/// AllDirectoriesOnlyMask is Directory plus both add-on bits (0x10 | 0x10000 | 0x20000);
		/// AllDirectoriesAndFilesMask adds FilesOnlyMask to that, and its complement below is the
		/// set of plain attributes.
		/// </summary>
		internal const FileAttributes				AllDirectoriesOnlyMask		= (FileAttributes) 0x00030010;
		internal const FileAttributes				AllDirectoriesAndFilesMask	= (FileAttributes) 0x00070010;
		private const FileAttributes				AttributesOnlyMask			= unchecked((FileAttributes) 0xFFF8FFEF);	// = ~(AllDirectoriesAndFilesMask)
		// the drive letter separator; Mono reports '/' as Path.VolumeSeparatorChar
		protected const char						VolumeSeparatorChar			= ':';


		/// <summary>
		/// Does the disk work for every operation; it is set once by a constructor and never
		/// replaced.
		/// </summary>
		protected readonly k_LocalFilePropertyProvider mk_Provider;
		// maybe mutiple interface for providing individual complementary properties for FileInfo
		protected ICollection<IFilePropertyProvider> mk_ExtendedProviders;

		/// <summary>
		/// Lets a derived class supply its own provider; a null provider is rejected here rather
		/// than failing on first use.
		/// </summary>
		protected k_LocalFileSystem(k_LocalFilePropertyProvider ak_Provider)
		{
			if(ak_Provider == null)
				throw new ArgumentNullException("ak_Provider");

			mk_Provider = ak_Provider;
		}

		public k_LocalFileSystem()
		{
			mk_Provider = k_LocalFilePropertyProvider.Default;
		}


		/// <summary>
		/// Fills ak_FileInfo from the logical path for the name and directory parts and from the
		/// physical path for everything else; extended providers run only when the property set has
		/// extended values and at least one provider was registered.
		/// </summary>
		private void _Load(k_FileInfo ak_FileInfo, string as_Path, string as_PhysPath, r_FilePropertiesEx ar_FileProperties)
		{
			e_FilePropertyMask	lt_FileDataMask = ar_FileProperties.StandardMask;

			if(( lt_FileDataMask & e_FilePropertyMask.PathTypeContentTypeMask ) != 0)
			{
				string ls_Directory, ls_Name;
				// The directory and name come from the logical path text, so they are set even if
				// the item does not exist; only the provider call below touches the disk.
				SplitPath(as_Path, out ls_Directory, out ls_Name);
				if(( lt_FileDataMask & e_FilePropertyMask.DirectoryName ) != 0)
					ak_FileInfo.DirectoryName = ls_Directory;
				if(( lt_FileDataMask & e_FilePropertyMask.NameTypeContentTypeMask ) != 0)
					ak_FileInfo.Name = ls_Name;

				// Drops the path, name and type bits once they are handled, so the provider is
				// asked only for checksum, architecture, version, file system attribute and
				// extended data; if nothing else was asked for, the provider is not called.
				lt_FileDataMask &= (e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture | e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.FileSystemAttributesMask | e_FilePropertyMask.ExtendedMask);
			}

			if(lt_FileDataMask != 0)
				mk_Provider.Load(ak_FileInfo, as_PhysPath, lt_FileDataMask);

			if(mk_ExtendedProviders != null && ar_FileProperties.HasExtendedValues)
			{
				foreach(IFilePropertyProvider lk_ExtendedProvider in mk_ExtendedProviders)
					lk_ExtendedProvider.Load(ak_FileInfo, as_PhysPath, ar_FileProperties.ExtendedValues);
			}
		}

		/// <summary>
		/// Unlike _Load, passes the whole standard mask to the provider; the callers remove the
		/// path and type bits before calling.
		/// </summary>
		private void _Save(k_FileInfo ak_FileInfo, string as_Path, string as_PhysPath, r_FilePropertiesEx ar_FileProperties)
		{
			if(ar_FileProperties.StandardMask != 0)
				mk_Provider.Save(ak_FileInfo, as_PhysPath, ar_FileProperties.StandardMask);

			if(mk_ExtendedProviders != null && ar_FileProperties.HasExtendedValues)
			{
				foreach(IFilePropertyProvider lk_ExtendedProvider in mk_ExtendedProviders)
					lk_ExtendedProvider.Save(ak_FileInfo, as_PhysPath, ar_FileProperties.ExtendedValues);
			}
		}

		/// <summary>
		/// Lazily yields the matching children of ak_ParentPhysItem, depth-first when
		/// ab_Recursively is set; as_ParentPath is the logical path used for DirectoryName and for
		/// building child paths.
		/// </summary>
		private IEnumerable<k_FileInfo> _SearchChildren(string as_ParentPath, IFileItem ak_ParentPhysItem, r_FilePropertiesEx ar_FileProperties, bool ab_Recursively, string as_NameFilter, FileAttributes ae_AttributeFilter, FileAttributes ae_ExcludedAttributes, Predicate<k_FileInfo> ak_CustomFilter)
		{
			// Splits the filter into selector bits and plain attribute bits; for example
			// AttributesOnlyMask | Directory gives Directory as the selector part and every plain
			// bit as the additional part.
			FileAttributes	le_DirectoryFileFlags	= ae_AttributeFilter & AllDirectoriesAndFilesMask;
			FileAttributes	le_AdditionalFlags		= ae_AttributeFilter & AttributesOnlyMask;
			foreach(IFileItem lk_ChildPhysItem in mk_Provider.GetChildren(ak_ParentPhysItem, as_NameFilter))
			{
				// A file gets FilesOnlyMask so it can be told apart from a directory; a directory
				// with no plain attribute gets Normal, so it still passes the
				// at-least-one-plain-attribute test below.
				FileAttributes	le_Attributes = lk_ChildPhysItem.Attributes;
				if(( le_Attributes & FileAttributes.Directory ) == 0)
					le_Attributes |= FilesOnlyMask;
				else if(( le_Attributes & AttributesOnlyMask ) == 0)
					le_Attributes |= FileAttributes.Normal;

				// A child passes only if it has at least one of the requested plain attributes, none
				// of the excluded ones, and all its selector bits are already in the filter. A file
				// tagged FilesOnlyMask fails a directories-only filter, and a plain directory fails a
				// files-only filter.
				if(( le_Attributes & le_AdditionalFlags ) != 0 && ( le_Attributes & ae_ExcludedAttributes ) == 0 && ( ( (int) le_Attributes & (int) AllDirectoriesAndFilesMask | (int) le_DirectoryFileFlags ) == (int) le_DirectoryFileFlags ))
				{
					k_FileInfo ls_NewChild = new k_FileInfo();
					// DirectoryName receives the logical parent path, not the physical one.
					if(ar_FileProperties.ContainsMask(e_FilePropertyMask.DirectoryName)) ls_NewChild.DirectoryName = as_ParentPath;
					if(ar_FileProperties.ContainsMask(e_FilePropertyMask.NameTypeContentTypeMask)) ls_NewChild.Name = lk_ChildPhysItem.Name;
 
					// The name and directory were already set from the listing, so only the
					// non-path property groups are loaded from the child item.
					mk_Provider.Load(ls_NewChild, lk_ChildPhysItem, (e_FilePropertyMask) ( ar_FileProperties & ( e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture | e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.FileSystemAttributesMask | e_FilePropertyMask.ExtendedMask ) ));

					if(mk_ExtendedProviders != null && ar_FileProperties.HasExtendedValues)
					{
						foreach(IFilePropertyProvider lk_ExtendedProvider in mk_ExtendedProviders)
							lk_ExtendedProvider.Load(ls_NewChild, lk_ChildPhysItem.FullPath, ar_FileProperties.ExtendedValues);
					}

					// The custom filter sees the fully loaded info, so it can test any requested
					// property.
					if(ak_CustomFilter == null || ak_CustomFilter(ls_NewChild))
						yield return ls_NewChild; 
				}
				// Recursion does not depend on whether the directory itself passed the filter, so
				// a filtered-out directory, for example a hidden one, is still descended into;
				// results from deeper levels are yielded up through each nested iterator.
				if(ab_Recursively && ( le_Attributes & FileAttributes.Directory ) != 0)
				{
					foreach(k_FileInfo lk_RecChild in _SearchChildren(as_ParentPath + Path.DirectorySeparatorChar + lk_ChildPhysItem.Name, lk_ChildPhysItem, ar_FileProperties, ab_Recursively, as_NameFilter, ae_AttributeFilter, ae_ExcludedAttributes, ak_CustomFilter))
						yield return lk_RecChild; 
				}
			}
		}

		/// <summary>
		/// Copies only children whose physical FullPath is in allowedToCopyPaths, creating each
		/// directory, filling it, then writing its copiable attributes.
		/// </summary>
		private void _CopyDirectoryContent(IFileItem ak_SrcPhysItem, string as_DestPhysPath, IEnumerable<string> allowedToCopyPaths)
		{
			foreach(IFileItem lk_SrcChildPhysItem in mk_Provider.GetChildren(ak_SrcPhysItem, "*"))
			{
				// Matching is an exact string comparison against the list, done by a linear scan
				// when the list is the array CopyDirectory passes.
				if(!allowedToCopyPaths.Contains(lk_SrcChildPhysItem.FullPath)) continue;
				string	ls_DestChildPhysPath = as_DestPhysPath + Path.DirectorySeparatorChar + lk_SrcChildPhysItem.Name;

				if(lk_SrcChildPhysItem.IsDirectory)
				{
					mk_Provider.CreateDirectory(ls_DestChildPhysPath);

					_CopyDirectoryContent(lk_SrcChildPhysItem, ls_DestChildPhysPath, allowedToCopyPaths);

					// write attributes to directory, which are not able to create with CreateDirectory()
					if(( lk_SrcChildPhysItem.Attributes & CopiableAttributes ) != 0)
						mk_Provider.SaveAttributes(ls_DestChildPhysPath, lk_SrcChildPhysItem.Attributes & CopiableAttributes);
				} else
					mk_Provider.CopyFile(lk_SrcChildPhysItem.FullPath, ls_DestChildPhysPath, true);
			}
		}

		/// <summary>
		/// Copies or moves one item and, for a directory, its whole subtree; returns false when a
		/// callback asks to stop, and true when the item finished or an error callback chose to go
		/// on.
		/// </summary>
		private bool _TryCopyMoveFileSystemInfo(IFileItem ak_SrcPhysItem, string as_SrcPath, string as_DestPhysPath, string as_DestPath, bool ab_Move, BinaryOpCondition ak_PreContinue, BinaryOpCondition ak_PostContinue, BinaryOpErrorCondition ak_ErrorContinue, object ak_Parameter)
		{
			try
			{
				// A false from the pre-callback skips this item and also makes every caller up the
				// recursion return false, ending the whole operation.
				if(ak_PreContinue != null && ! ak_PreContinue(this, as_SrcPath, as_DestPath, ak_SrcPhysItem, ak_Parameter))
					return false;

				if(ak_SrcPhysItem.IsDirectory)
				{
					mk_Provider.CreateDirectory(as_DestPhysPath);

					foreach(IFileItem lk_SrcChildPhysItem in mk_Provider.GetChildren(ak_SrcPhysItem, "*"))
					{
						// Stops at the first child that returns false; later siblings are not
						// visited.
						if(!_TryCopyMoveFileSystemInfo(lk_SrcChildPhysItem, as_SrcPath + Path.DirectorySeparatorChar + lk_SrcChildPhysItem.Name, as_DestPhysPath + Path.DirectorySeparatorChar + lk_SrcChildPhysItem.Name, as_DestPath + Path.DirectorySeparatorChar + lk_SrcChildPhysItem.Name, ab_Move, ak_PreContinue, ak_PostContinue, ak_ErrorContinue, ak_Parameter))
							return false;
					}

					// write attributes to directory, which are not able to create with CreateDirectory()
					if(( ak_SrcPhysItem.Attributes & CopiableAttributes ) != 0)
						mk_Provider.SaveAttributes(as_DestPhysPath, ak_SrcPhysItem.Attributes & CopiableAttributes);

					// Clears ReadOnly and Hidden on the source directory and saves them through
					// the provider before Delete is called on it.
					if(ab_Move && ( ak_SrcPhysItem.Attributes & ReadOnlyHiddenMask ) != 0)
					{
						// remove ReadOnly and Hidden attributes from source directory
						ak_SrcPhysItem.Attributes &= ~ReadOnlyHiddenMask;

						mk_Provider.Save(ak_SrcPhysItem, e_FilePropertyMask.Attributes);
					}

					// If some children were skipped through the error callback, the source
					// directory may still hold content here; any exception Delete raises is
					// handled by this level's catch.
					if(ab_Move)
						mk_Provider.Delete(ak_SrcPhysItem);
				} else
				{
					// Files are always moved or copied with overwrite on; TryCopyMoveDirectory
					// performs the only overwrite check, once, for the top directory.
					if(ab_Move)
						mk_Provider.MoveFile(ak_SrcPhysItem.FullPath, as_DestPhysPath, true);
					else
						mk_Provider.CopyFile(ak_SrcPhysItem.FullPath, as_DestPhysPath, true);
				}

				if(ak_PostContinue != null && ! ak_PostContinue(this, as_SrcPath, as_DestPath, ak_SrcPhysItem, ak_Parameter))
					return false;
			} catch(Exception ke_Ex)
			{
				// If the error callback returns true, this item is skipped and the caller
				// continues with the next sibling; without a callback, any exception ends the
				// operation with false.
				if(ak_ErrorContinue == null || ! ak_ErrorContinue(this, as_SrcPath, as_DestPath, ak_SrcPhysItem, ke_Ex, ak_Parameter))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Deletes everything below ak_PhysItem depth-first, emptying each child directory before
		/// calling Delete on it. There is no error handling, so the first exception propagates and
		/// leaves the remaining items in place.
		/// </summary>
		private void _DeleteDirectoryContent(IFileItem ak_PhysItem)
		{
			foreach(IFileItem lk_PhysChild in mk_Provider.GetChildren(ak_PhysItem, "*"))
			{
				if(( lk_PhysChild.Attributes & ReadOnlyHiddenMask ) != 0)
				{
					lk_PhysChild.Attributes &= ~ReadOnlyHiddenMask;
					mk_Provider.Save(lk_PhysChild, e_FilePropertyMask.Attributes);
				}
				if(lk_PhysChild.IsDirectory)
					_DeleteDirectoryContent(lk_PhysChild);

				mk_Provider.Delete(lk_PhysChild);
			}
		}

		/// <summary>
		/// Deletes ak_PhysItem and, for a directory, its children first, calling the callbacks for
		/// every item on the way; the return value and callback rules are the same as in
		/// _TryCopyMoveFileSystemInfo.
		/// </summary>
		private bool _TryDeleteDirectoryInfo(IFileItem ak_PhysItem, string as_Path, UnaryOpCondition ak_PreContinue, UnaryOpCondition ak_PostContinue, UnaryOpErrorCondition ak_ErrorContinue, object ak_Parameter)
		{
			try
			{
				if(ak_PreContinue != null && ! ak_PreContinue(this, as_Path, ak_PhysItem, ak_Parameter))
					return false;

				// Attributes are cleared on files and directories alike, before any children are
				// processed.
				if(( ak_PhysItem.Attributes & ReadOnlyHiddenMask ) != 0)
				{
					ak_PhysItem.Attributes &= ~( ReadOnlyHiddenMask );
					mk_Provider.Save(ak_PhysItem, e_FilePropertyMask.Attributes);
				}

				if(ak_PhysItem.IsDirectory)
				{
					foreach(IFileItem lk_PhysChild in mk_Provider.GetChildren(ak_PhysItem, "*"))
					{
						if(!_TryDeleteDirectoryInfo(lk_PhysChild, as_Path + Path.DirectorySeparatorChar + lk_PhysChild.Name, ak_PreContinue, ak_PostContinue, ak_ErrorContinue, ak_Parameter))
							return false;
					}
				}

				// Runs for a file directly, and for a directory only after all its children were
				// handled.
				mk_Provider.Delete(ak_PhysItem);

				// The post-callback runs after the item is gone; returning false stops the rest of
				// the tree.
				if(ak_PostContinue != null && ! ak_PostContinue(this, as_Path, ak_PhysItem, ak_Parameter))
					return false;
			} catch(Exception ke_Ex)
			{
				if(ak_ErrorContinue == null || ! ak_ErrorContinue(this, as_Path, ak_PhysItem, ke_Ex, ak_Parameter))
					return false;
			}

			return true;
		}

		#region properties
		/// <summary>
		/// The platform separator, the same character every path method here splits and joins on.
		/// </summary>
		public char DirectorySeparator
		{
			get { return Path.DirectorySeparatorChar; }
		}

		/// <summary>
		/// These filter properties expose the selector constants, so callers can build attribute
		/// filters for SearchChildren without knowing the bit values.
		/// </summary>
		public FileAttributes FilesOnlyFilter
		{
			get { return FilesOnlyMask; }
		}

		public FileAttributes DirectoriesOnlyFilter
		{
			get { return DirectoriesOnlyMask; }
		}

		public FileAttributes DirectoriesAndFilesFilter
		{
			get { return DirectoriesAndFilesMask; }
		}

		public FileAttributes CurrentDirectoryAddOnFilter
		{
			get { return CurrentDirectoryAddOnMask; }
		}

		public FileAttributes ParentDirectoryAddOnFilter
		{
			get { return ParentDirectoryAddOnMask; }
		}

		/// <summary>
		/// Creates the collection on first access; until then mk_ExtendedProviders stays null and
		/// every load and save skips extended providers.
		/// </summary>
		public ICollection<IFilePropertyProvider> ExtendedPropertyProviders
		{
			get
			{
				if(mk_ExtendedProviders == null)
					mk_ExtendedProviders = new LinkedList<IFilePropertyProvider>();

				return mk_ExtendedProviders;
			}
		}
		#endregion

		#region path methods
		/// <summary>
		/// Absolute paths are returned unchanged; others are resolved by Path.GetFullPath against
		/// the process's current directory. For example "a\b" becomes the current directory plus
		/// "\a\b".
		/// </summary>
		public virtual string GetPhysicalPath(string as_Path)
		{
			if(IsPathAbsolute(as_Path))
				return as_Path;

			return Path.GetFullPath(as_Path);
		}

		/// <summary>
		/// Returns the physical path unchanged, so a relative path turned physical by
		/// GetPhysicalPath does not map back to its relative form.
		/// </summary>
		public virtual string GetMappedPath(string as_PhysPath)
		{
			return as_PhysPath;
		}

		/// <summary>
		/// For "C:\a\b" gives "C:\a", for "C:\a" gives "C:", and for a name with no separator gives
		/// an empty string, unlike SplitPath, which gives ".".
		/// </summary>
		public string GetDirectoryName(string as_Path)
		{
			int	li_Pos = as_Path.LastIndexOf(Path.DirectorySeparatorChar);
			if(li_Pos == -1)
				return string.Empty;

			return as_Path.Substring(0, li_Pos);
		}

		/// <summary>
		/// For "C:\a\b" gives "b"; a path ending in a separator gives an empty name, which is why
		/// the lookups strip trailing separators first.
		/// </summary>
		public string GetName(string as_Path)
		{
			int	li_Length	= as_Path.Length;
			int	li_Pos		= as_Path.LastIndexOf(Path.DirectorySeparatorChar);
			if(li_Pos == -1)
				return as_Path;

			return as_Path.Substring(li_Pos + 1, li_Length - li_Pos - 1);
		}

		public void SplitPath(string as_Path, out string as_DirectoryName, out string as_Name)
		{
			int	li_Length	= as_Path.Length;
			int	li_Pos		= as_Path.LastIndexOf(Path.DirectorySeparatorChar);
			if(li_Pos != -1)
			{
				as_DirectoryName	= as_Path.Substring(0, li_Pos);
				as_Name				= as_Path.Substring(li_Pos + 1, li_Length - li_Pos - 1);
				return;
			}

			// A bare name lies in the current directory; an empty directory name would stand for
			// the root.
			as_DirectoryName	= ".";
			as_Name				= as_Path;
		}

		/// <summary>
		/// An absolute name replaces the directory; otherwise a separator is inserted only when
		/// needed, so "C:\" + "x" gives "C:\x" and "C:\a" + "x" gives "C:\a\x". An empty directory
		/// gives the name alone.
		/// </summary>
		public string CombinePath(string as_DirectoryName, string as_Name)
		{
			if(as_DirectoryName == null || as_Name == null)
				throw new ArgumentNullException(as_DirectoryName == null ? "as_DirectoryName" : "as_Name");

			if(IsPathAbsolute(as_Name))
				return as_Name;

			if(as_DirectoryName.Length == 0 || as_DirectoryName[as_DirectoryName.Length - 1] == Path.DirectorySeparatorChar)
				return as_DirectoryName + as_Name;

			return as_DirectoryName + Path.DirectorySeparatorChar + as_Name;
		}

		/// <summary>
		/// A path counts as absolute if it starts with the separator or has a volume separator as
		/// its second character, so "C:", "C:\x" and "C:x" all pass and GetPhysicalPath leaves them
		/// unchanged.
		/// </summary>
		public virtual bool IsPathAbsolute(string as_Path)
		{
			if(as_Path == null)
				throw new ArgumentNullException("as_Path");

			return ( as_Path.Length != 0 && as_Path[0] == Path.DirectorySeparatorChar ) || ( as_Path.Length >= 2 && as_Path[1] == VolumeSeparatorChar );
		}

		/// <summary>
		/// True only for the bare separator, "C:" or "C:\"; "C:\a" and "\a" are not roots.
		/// </summary>
		public bool IsPathRoot(string as_Path)
		{
			if(as_Path == null)
				throw new ArgumentNullException("as_Path");

			return ( as_Path.Length == 1 && as_Path[0] == Path.DirectorySeparatorChar )
				|| ( ( as_Path.Length == 2 || ( as_Path.Length == 3 && as_Path[2] == Path.DirectorySeparatorChar ) ) && as_Path[1] == VolumeSeparatorChar );
		}

		/// <summary>
		/// Joins DirectoryName and Name when the info holds all path properties, falls back to the
		/// name alone, and returns null when there is no name.
		/// </summary>
		public string GetFullPath(k_FileInfo ak_FileInfo)
		{
			if(ak_FileInfo.HasAll(e_FilePropertyMask.PathMask))
				return ak_FileInfo.DirectoryName + Path.DirectorySeparatorChar + ak_FileInfo.Name;

			if(ak_FileInfo.HasAny(e_FilePropertyMask.Name))
				return ak_FileInfo.Name;

			return null;
		}
		#endregion

		#region attribute methods
		/// <summary>
		/// Any exception from the lookup, including the ArgumentNullException that IsPathAbsolute
		/// throws for a null path, is reported as false.
		/// </summary>
		public bool Exists(string as_Path)
		{
			try
			{
				return GetAttributes(as_Path) != NonExistingAttributes;
			} catch
			{
				return false;
			}
		}

		/// <summary>
		/// The path must exist and lack the Directory bit; a failed attribute read gives false.
		/// </summary>
		public bool FileExists(string as_FilePath)
		{
			FileAttributes	le_Attributes;
			return TryGetAttributes(as_FilePath, out le_Attributes) && ( le_Attributes & FileAttributes.Directory ) == 0;
		}

		public bool DirectoryExists(string as_DirectoryPath)
		{
			FileAttributes	le_Attributes;
			return TryGetAttributes(as_DirectoryPath, out le_Attributes) && ( le_Attributes & FileAttributes.Directory ) != 0;
		}

		/// <summary>
		/// The logical path is made physical first, so a relative path is looked up against the
		/// current directory.
		/// </summary>
		public bool TryGetAttributes(string as_Path, out FileAttributes ae_Attributes)
		{
			return mk_Provider.TryLoadAttributes(GetPhysicalPath(as_Path), out ae_Attributes);
		}

		public FileAttributes GetAttributes(string as_Path)
		{
			return mk_Provider.LoadAttributes(GetPhysicalPath(as_Path));
		}

		public void SetAttributes(string as_Path, FileAttributes ae_FileAttributes)
		{
			mk_Provider.SaveAttributes(GetPhysicalPath(as_Path), ae_FileAttributes);
		}

		public long GetFileSize(string as_Path)
		{
			return mk_Provider.GetFileSize(GetPhysicalPath(as_Path));
		}

		public long CalcDirectorySize(string as_Path)
		{
			return mk_Provider.CalcDirectorySize(GetPhysicalPath(as_Path));
		}
		#endregion

		#region file info methods
		/// <summary>
		/// An info without a name gives a null path, which Exists turns into false through its
		/// catch.
		/// </summary>
		public bool Exists(k_FileInfo ak_FileInfo)
		{
			return Exists(GetFullPath(ak_FileInfo));
		}

		/// <summary>
		/// The trailing separator is stripped so "C:\a\" splits into "C:" and "a" instead of an
		/// empty name; any failure gives false and a null info.
		/// </summary>
		public bool TryGet(string as_Path, out k_FileInfo ak_FileInfo)
		{
			try
			{
				as_Path = IFileInfoExt.RemoveTrailingSeparator(this, as_Path);
				ak_FileInfo = new k_FileInfo();
				_Load(ak_FileInfo, as_Path, GetPhysicalPath(as_Path), r_FilePropertiesEx.SystemProperties);
				return true;
			} catch
			{
				ak_FileInfo = null;
				return false;
			}
		}

		/// <summary>
		/// Same as TryGet but lets any exception propagate to the caller.
		/// </summary>
		public k_FileInfo Get(string as_Path)
		{
			as_Path = IFileInfoExt.RemoveTrailingSeparator(this, as_Path);
			k_FileInfo	lk_FileInfo = new k_FileInfo();
			_Load(lk_FileInfo, as_Path, GetPhysicalPath(as_Path), r_FilePropertiesEx.SystemProperties);
			return lk_FileInfo;
		}

		public bool TryGet(string as_Path, IEnumerable<e_FileProperty> ak_Properties, out k_FileInfo ak_FileInfo)
		{
			try
			{
				as_Path = IFileInfoExt.RemoveTrailingSeparator(this, as_Path);
				ak_FileInfo = new k_FileInfo();
				_Load(ak_FileInfo, as_Path, GetPhysicalPath(as_Path), r_FilePropertiesEx.Convert(ak_Properties));
				return true;
			} catch
			{
				ak_FileInfo = null;
				return false;
			}
		}

		public k_FileInfo Get(string as_Path, IEnumerable<e_FileProperty> ak_Properties)
		{
			as_Path = IFileInfoExt.RemoveTrailingSeparator(this, as_Path);
			k_FileInfo	lk_FileInfo = new k_FileInfo();
			_Load(lk_FileInfo, as_Path, GetPhysicalPath(as_Path), r_FilePropertiesEx.Convert(ak_Properties));
			return lk_FileInfo;
		}

		/// <summary>
		/// Reloads only the non-path property groups; the info's name and directory stay as they
		/// are and also supply the path that is read.
		/// </summary>
		public void Refresh(k_FileInfo ak_FileInfo, IEnumerable<e_FileProperty> ak_Properties)
		{
			string	ls_Path = GetFullPath(ak_FileInfo);
			_Load(ak_FileInfo, ls_Path, GetPhysicalPath(ls_Path), r_FilePropertiesEx.Convert(ak_Properties) & ( e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture | e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.FileSystemAttributesMask | e_FilePropertyMask.ExtendedMask ));
		}

		/// <summary>
		/// Writes only the non-path property groups of the info back to the item its own name and
		/// directory point to.
		/// </summary>
		public void Update(k_FileInfo ak_FileInfo, IEnumerable<e_FileProperty> ak_Properties)
		{
			string	ls_Path = GetFullPath(ak_FileInfo);
			_Save(ak_FileInfo, ls_Path, GetPhysicalPath(ls_Path), r_FilePropertiesEx.Convert(ak_Properties) & ( e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture | e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.FileSystemAttributesMask | e_FilePropertyMask.ExtendedMask ));
		}

		/// <summary>
		/// Only the lookup inside TryGet is guarded; the parent of "C:\a\b" is read as "C:\a".
		/// </summary>
		public bool TryGetParent(string as_Path, IEnumerable<e_FileProperty> ak_Properties, out k_FileInfo ak_ParentFileInfo)
		{
			as_Path = IFileInfoExt.RemoveTrailingSeparator(this, as_Path);
			return TryGet(GetDirectoryName(as_Path), ak_Properties, out ak_ParentFileInfo);
		}

		public k_FileInfo GetParent(string as_Path, IEnumerable<e_FileProperty> ak_Properties)
		{
			as_Path = IFileInfoExt.RemoveTrailingSeparator(this, as_Path);
			return Get(GetDirectoryName(as_Path), ak_Properties);
		}

		/// <summary>
		/// Lists every direct child of the directory without any attribute filter, so hidden and
		/// system items are included. Being an iterator, it does not touch the disk until
		/// enumeration starts.
		/// </summary>
		public IEnumerable<k_FileInfo> GetChildren(string as_ParentPath, IEnumerable<e_FileProperty> ak_Properties)
		{
			as_ParentPath = IFileInfoExt.RemoveTrailingSeparator(this, as_ParentPath);
			r_FilePropertiesEx	lr_Properties = r_FilePropertiesEx.Convert(ak_Properties);
			foreach(IFileItem lk_ChildPhysItem in mk_Provider.GetChildren(mk_Provider.GetDirectory(GetPhysicalPath(as_ParentPath)), "*"))
			{
				k_FileInfo	lk_NewChild = new k_FileInfo();
				if(lr_Properties.ContainsMask(e_FilePropertyMask.DirectoryName)) lk_NewChild.DirectoryName = as_ParentPath;
				if(lr_Properties.ContainsMask(e_FilePropertyMask.NameTypeContentTypeMask)) lk_NewChild.Name = lk_ChildPhysItem.Name;

				mk_Provider.Load(lk_NewChild, lk_ChildPhysItem, (e_FilePropertyMask) lr_Properties & ( e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture | e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.FileSystemAttributesMask | e_FilePropertyMask.ExtendedMask ));

				if(mk_ExtendedProviders != null && lr_Properties.HasExtendedValues)
				{
					foreach(IFilePropertyProvider lk_ExtendedProvider in mk_ExtendedProviders)
						lk_ExtendedProvider.Load(lk_NewChild, lk_ChildPhysItem.FullPath, lr_Properties.ExtendedValues);
				}

				yield return lk_NewChild;
			}
		}

		/// <summary>
		/// Builds an attribute filter from the flags and returns the lazy search; GetDirectory runs
		/// right away here, since this method is not an iterator itself.
		/// </summary>
		public IEnumerable<k_FileInfo> GetChildren(string as_ParentPath, IEnumerable<e_FileProperty> ak_Properties, bool ab_Recursively, bool ab_Directories, bool ab_Files, bool ab_IncludeHidden)
		{
			// Starting from AttributesOnlyMask accepts any attribute; when they are not wanted,
			// Hidden and System are excluded, so a hidden file that also has other attributes is
			// left out too.
			FileAttributes	le_AttributeFilter = AttributesOnlyMask;
			FileAttributes	le_ExcludedAttributes = ab_IncludeHidden ? 0 : FileAttributes.Hidden | FileAttributes.System;
			if(ab_Directories)
				le_AttributeFilter |= FileAttributes.Directory;
			if(ab_Files)
				le_AttributeFilter |= FilesOnlyMask;

			as_ParentPath = IFileInfoExt.RemoveTrailingSeparator(this, as_ParentPath);
			return _SearchChildren(as_ParentPath, mk_Provider.GetDirectory(GetPhysicalPath(as_ParentPath)), r_FilePropertiesEx.Convert(ak_Properties), ab_Recursively, "*", le_AttributeFilter, le_ExcludedAttributes, null);
		}

		/// <summary>
		/// Searches with a wildcard name filter and an attribute filter; a null or empty name
		/// filter means "*", and the search never excludes attributes.
		/// </summary>
		public IEnumerable<k_FileInfo> SearchChildren(string as_ParentPath, IEnumerable<e_FileProperty> ak_Properties, bool ab_Recursively, string as_NameFilter, FileAttributes ae_AttributeFilter, Predicate<k_FileInfo> ak_CustomFilter)
		{
			if(string.IsNullOrEmpty(as_NameFilter))
				as_NameFilter = "*";

			Predicate<k_FileInfo>	lk_Filter = ak_CustomFilter;
			if(ab_Recursively && ( as_NameFilter.Length != 1 || as_NameFilter[0] != '*' ))
			{
				// the name filter is applied on the results, so that the recursion reaches all subdirectories
				if(ak_CustomFilter != null)
					lk_Filter = new Predicate<k_FileInfo>(new k_CombyNameFilter(as_NameFilter, ak_CustomFilter).IsMatch);
				else
					lk_Filter = new Predicate<k_FileInfo>(new k_NameFilter(as_NameFilter).IsMatch);

				as_NameFilter = "*";
			}

			// Without any file or directory selector bit the search defaults to files; for example
			// a filter of Hidden alone becomes Hidden | FilesOnlyMask and finds hidden files only.
			if(( ae_AttributeFilter & FilesOnlyMask ) == 0 && ( ae_AttributeFilter & AllDirectoriesOnlyMask ) == 0)
				ae_AttributeFilter |= FilesOnlyMask;
			// Without any plain attribute bit every attribute is accepted; for example
			// DirectoriesOnlyMask becomes Directory | AttributesOnlyMask and finds all
			// directories.
			if(( ae_AttributeFilter & AttributesOnlyMask ) == 0)
				ae_AttributeFilter |= AttributesOnlyMask;

			as_ParentPath = IFileInfoExt.RemoveTrailingSeparator(this, as_ParentPath);
			return _SearchChildren(as_ParentPath, mk_Provider.GetDirectory(GetPhysicalPath(as_ParentPath)), r_FilePropertiesEx.Convert(ak_Properties), ab_Recursively, as_NameFilter, ae_AttributeFilter, 0, lk_Filter);
		}
		#endregion

		#region create, copy, move and delete methods
		/// <summary>
		/// Creates the directory and returns its info loaded with the system property set; the
		/// logical path, minus any trailing separator, supplies the name and directory.
		/// </summary>
		public k_FileInfo CreateDirectory(string as_Path)
		{
			as_Path = IFileInfoExt.RemoveTrailingSeparator(this, as_Path);
			string	ls_PhysPath = GetPhysicalPath(as_Path);
			mk_Provider.CreateDirectory(ls_PhysPath);

			k_FileInfo	lk_FileInfo = new k_FileInfo();
			_Load(lk_FileInfo, as_Path, ls_PhysPath, r_FilePropertiesEx.SystemProperties);
			return lk_FileInfo;
		}

		/// <summary>
		/// Unlike CreateDirectory, this does not strip a trailing separator, so the path must name
		/// the file directly.
		/// </summary>
		public k_FileInfo CreateFile(string as_Path)
		{
			string	ls_PhysPath = GetPhysicalPath(as_Path);
			mk_Provider.CreateFile(ls_PhysPath);

			k_FileInfo	lk_FileInfo = new k_FileInfo();
			_Load(lk_FileInfo, as_Path, ls_PhysPath, r_FilePropertiesEx.SystemProperties);
			return lk_FileInfo;
		}

		/// <summary>
		/// Creates a file or directory as IsFile says, then saves the rest of the info's
		/// properties; the path and type bits are removed because the create call already fixed
		/// them.
		/// </summary>
		public void Create(k_FileInfo ak_NewInfo)
		{
			string	ls_Path		= GetFullPath(ak_NewInfo);
			string	ls_PhysPath	= GetPhysicalPath(ls_Path);
			if(ak_NewInfo.IsFile)
				mk_Provider.CreateFile(ls_PhysPath);
			else
				mk_Provider.CreateDirectory(ls_PhysPath);

			r_FilePropertiesEx	lr_Properties = new r_FilePropertiesEx(ak_NewInfo.Indexes);
			lr_Properties.RemoveMask(e_FilePropertyMask.PathTypeContentTypeMask);
			_Save(ak_NewInfo, ls_Path, ls_PhysPath, lr_Properties);
		}

		/// <summary>
		/// The child's path is the parent info's full path plus the child's Name, so both infos
		/// need a name set.
		/// </summary>
		public void CreateChild(k_FileInfo ak_ParentInfo, k_FileInfo ak_NewChildInfo)
		{
			string	ls_ParentPath		= GetFullPath(ak_ParentInfo);
			string	ls_ParentPhysPath	= GetPhysicalPath(ls_ParentPath);
			string	ls_ChildPhysPath	= ls_ParentPhysPath + Path.DirectorySeparatorChar + ak_NewChildInfo.Name;
			if(ak_NewChildInfo.IsFile)
				mk_Provider.CreateFile(ls_ChildPhysPath);
			else
				mk_Provider.CreateDirectory(ls_ChildPhysPath);

			string	ls_ChildPath = ls_ParentPath + Path.DirectorySeparatorChar + ak_NewChildInfo.Name;
			r_FilePropertiesEx	lr_Properties = new r_FilePropertiesEx(ak_NewChildInfo.Indexes);
			lr_Properties.RemoveMask(e_FilePropertyMask.PathTypeContentTypeMask);
			_Save(ak_NewChildInfo, ls_ChildPath, ls_ChildPhysPath, lr_Properties);
		}

		public void CopyFile(string as_SrcPath, string as_DestPath, bool ab_Overwrite)
		{
			mk_Provider.CopyFile(GetPhysicalPath(as_SrcPath), GetPhysicalPath(as_DestPath), ab_Overwrite);
		}

		/// <summary>
		/// Copies the subtree into as_DestPath, creating it when missing; an existing destination
		/// is an error unless ab_Overwrite is set, in which case its files are overwritten in
		/// place.
		/// </summary>
		public void CopyDirectory(string as_SrcPath, string as_DestPath, bool ab_Overwrite)
		{
			// Lists every descendant, hidden ones included, as physical paths before anything is
			// written; items that appear in the source during the copy, such as a destination
			// nested inside it, are not in the list and are skipped.
			string[]	lk_AllowedPaths = SearchChildren(as_SrcPath, new e_FileProperty[] { e_FileProperty.Name, e_FileProperty.DirectoryName }, true, "*", DirectoriesAndFilesFilter, null)
				.Select(lk_Element => GetPhysicalPath(lk_Element.FullPath))
				.ToArray();

			as_SrcPath	= IFileInfoExt.RemoveTrailingSeparator(this, as_SrcPath);
			as_DestPath	= IFileInfoExt.RemoveTrailingSeparator(this, as_DestPath);

			IFileItem	lk_SrcPhysItem	= mk_Provider.GetDirectory(GetPhysicalPath(as_SrcPath));
			string		ls_DestPhysPath	= GetPhysicalPath(as_DestPath);

			FileAttributes	le_DestAttributes;
			if(!mk_Provider.TryLoadAttributes(ls_DestPhysPath, out le_DestAttributes))
				mk_Provider.CreateDirectory(ls_DestPhysPath);
			else if(!ab_Overwrite)
				throw new IOException("Directory " + as_DestPath + " already exists");

			_CopyDirectoryContent(lk_SrcPhysItem, ls_DestPhysPath, lk_AllowedPaths);

			// write attributes to directory, which are not able to create with CreateDirectory()
			if(( lk_SrcPhysItem.Attributes & CopiableAttributes ) != 0)
				mk_Provider.SaveAttributes(ls_DestPhysPath, lk_SrcPhysItem.Attributes & CopiableAttributes);
		}

		/// <summary>
		/// Checks for an existing destination once and then copies or moves the tree item by item
		/// with the callbacks; the check's exception is thrown directly and never reaches the error
		/// callback.
		/// </summary>
		public bool TryCopyMoveDirectory(string as_SrcPath, string as_DestPath, bool ab_Overwrite, bool ab_Move, BinaryOpCondition ak_PreContinue, BinaryOpCondition ak_PostContinue, BinaryOpErrorCondition ak_ErrorContinue, object ak_Parameter)
		{
			as_SrcPath	= IFileInfoExt.RemoveTrailingSeparator(this, as_SrcPath);
			as_DestPath	= IFileInfoExt.RemoveTrailingSeparator(this, as_DestPath);

			IFileItem	lk_SrcPhysItem = mk_Provider.GetDirectory(GetPhysicalPath(as_SrcPath));
			if(!ab_Overwrite && !mk_Provider.GetDirectory(GetPhysicalPath(as_DestPath)).IsEmpty)
				throw new IOException("Directory " + as_DestPath + " already exists");

			return _TryCopyMoveFileSystemInfo(lk_SrcPhysItem, as_SrcPath, GetPhysicalPath(as_DestPath), as_DestPath, ab_Move, ak_PreContinue, ak_PostContinue, ak_ErrorContinue, ak_Parameter);
		}

		public void MoveFile(string as_SrcPath, string as_DestPath, bool ab_Overwrite)
		{
			mk_Provider.MoveFile(GetPhysicalPath(as_SrcPath), GetPhysicalPath(as_DestPath), ab_Overwrite);
		}

		/// <summary>
		/// Moves in a single provider call, without callbacks or per-item attribute handling.
		/// </summary>
		public void MoveDirectory(string as_SrcPath, string as_DestPath, bool ab_Overwrite)
		{
			mk_Provider.MoveDirectory(GetPhysicalPath(as_SrcPath), GetPhysicalPath(as_DestPath), ab_Overwrite);
		}

		public void DeleteFile(string as_Path)
		{
			mk_Provider.DeleteFile(GetPhysicalPath(as_Path));
		}

		/// <summary>
		/// Returns without doing anything when the provider reports the directory as empty;
		/// otherwise clears ReadOnly and Hidden, empties it depth-first if asked, and deletes it.
		/// </summary>
		public void DeleteDirectory(string as_Path, bool ab_Recursively)
		{
			as_Path = IFileInfoExt.RemoveTrailingSeparator(this, as_Path);
			IFileItem	lk_PhysItem = mk_Provider.GetDirectory(GetPhysicalPath(as_Path));
			if(lk_PhysItem.IsEmpty)
				return;

			if(( lk_PhysItem.Attributes & ReadOnlyHiddenMask ) != 0)
			{
				lk_PhysItem.Attributes &= ~ReadOnlyHiddenMask;
				mk_Provider.Save(lk_PhysItem, e_FilePropertyMask.Attributes);
			}

			if(ab_Recursively)
				_DeleteDirectoryContent(lk_PhysItem);

			mk_Provider.Delete(lk_PhysItem);
		}

		/// <summary>
		/// Returns true at once when the provider reports the directory as empty; otherwise the
		/// callback-driven delete decides the result.
		/// </summary>
		public bool TryDeleteDirectoryRecursively(string as_Path, UnaryOpCondition ak_PreContinue, UnaryOpCondition ak_PostContinue, UnaryOpErrorCondition ak_ErrorContinue, object ak_Parameter)
		{
			as_Path = IFileInfoExt.RemoveTrailingSeparator(this, as_Path);
			IFileItem	lk_PhysItem = mk_Provider.GetDirectory(GetPhysicalPath(as_Path));
			if(lk_PhysItem.IsEmpty)
				return true;

			return _TryDeleteDirectoryInfo(lk_PhysItem, as_Path, ak_PreContinue, ak_PostContinue, ak_ErrorContinue, ak_Parameter);
		}
		#endregion

		#region stream and image methods
		/// <summary>
		/// FileShare.Read lets others read the file while this stream is open, but not write to it.
		/// </summary>
		public Stream OpenRead(string as_Path)
		{
			return mk_Provider.OpenFile(GetPhysicalPath(as_Path), FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		/// <summary>
		/// The caller's mode decides whether the file is created, truncated or appended; other
		/// readers are still allowed.
		/// </summary>
		public Stream OpenWrite(string as_Path, FileMode ae_Mode)
		{
			return mk_Provider.OpenFile(GetPhysicalPath(as_Path), ae_Mode, FileAccess.Write, FileShare.Read);
		}

		public Stream Open(string as_Path, FileMode ae_Mode, FileAccess ae_Access, FileShare ae_Share)
		{
			return mk_Provider.OpenFile(GetPhysicalPath(as_Path), ae_Mode, ae_Access, ae_Share);
		}

		/// <summary>
		/// The source image is disposed once the thumbnail is made, which releases the file; the
		/// caller owns the returned thumbnail. The abort callback is required by GetThumbnailImage
		/// and always returns false.
		/// </summary>
		public Image GetThumbnail(string as_Path, int ai_Width, int ai_Height)
		{
			using(Image lk_Image = Image.FromFile(GetPhysicalPath(as_Path)))
			{
				return lk_Image.GetThumbnailImage(ai_Width, ai_Height, () => false, IntPtr.Zero);
			}
		}

		/// <summary>
		/// ExtractAssociatedIcon takes a file path, so as_FileType must name a file; the size
		/// arguments are not used, and the bitmap comes at the icon's own size.
		/// </summary>
		public Image GetAssociatedImage(string as_FileType, int ai_Width, int ai_Height)
		{
			using(Icon lk_Icon = Icon.ExtractAssociatedIcon(as_FileType))
			{
				return lk_Icon.ToBitmap();
			}
		}
		#endregion

		#region class k_NameFilter
		/// <summary>
		/// Matches a whole file name against a wildcard pattern, ignoring case.
		/// </summary>
		protected class k_NameFilter
		{
			protected readonly Regex	mk_RegEx;

			public k_NameFilter(string as_NameFilter)
			{
				// Turns a wildcard pattern into a regular expression for the whole name, for example
				// "*.txt" becomes "^.*\.txt$".
				string	ls_RegEx = "^" + Regex.Escape(as_NameFilter).Replace("\\*", ".*").Replace("\\?", ".") + "$";

				// "?" matches exactly one character, so "a?.log" becomes "^a.\.log$" and matches
				// "ab.log" but not "abc.log".
				mk_RegEx = new Regex(ls_RegEx, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			}

			public bool IsMatch(k_FileInfo ak_FileInfo)
			{
				return mk_RegEx.IsMatch(ak_FileInfo.Name);
			}
		}

		/// <summary>
		/// Requires both the name pattern and the custom predicate to match; the predicate runs
		/// only for names that match.
		/// </summary>
		protected class k_CombyNameFilter : k_NameFilter
		{
			private readonly Predicate<k_FileInfo>	mk_CustomFilter;

			public k_CombyNameFilter(string as_NameFilter, Predicate<k_FileInfo> ak_CustomFilter) : base(as_NameFilter)
			{
				if(ak_CustomFilter == null)
					throw new ArgumentNullException("ak_CustomFilter");

				mk_CustomFilter = ak_CustomFilter;
			}
		
			/// <summary>
			/// This method hides the base method rather than overriding it, so a call through a
			/// k_NameFilter reference runs only the name check; SearchChildren binds the predicate
			/// on the derived type.
			/// </summary>
			public new bool IsMatch(k_FileInfo ak_FileInfo)
			{
				return mk_RegEx.IsMatch(ak_FileInfo.Name) && mk_CustomFilter(ak_FileInfo);
			}
		}
		#endregion
	}
}
