using System;
using System.Collections.Generic;
using System.IO;
using Dralevio.Common.IO;

namespace Dralevio.Common.FileSystem
{
	/// <summary>
	/// The disk back end of <see cref="k_LocalFileSystem"/>: reads and writes the standard properties
	/// of physical paths and does the file and directory operations.
	/// </summary>
	public class k_LocalFilePropertyProvider
	{
		public static readonly k_LocalFilePropertyProvider Default = new k_LocalFilePropertyProvider();

		// the entry at the path, which must exist; the info keeps what its Exists test read
		private static FileSystemInfo GetInfo(string as_PhysPath)
		{
			FileSystemInfo lk_Info = new FileInfo(as_PhysPath);
			if (!lk_Info.Exists)
			{
				lk_Info = new DirectoryInfo(as_PhysPath);
				if (!lk_Info.Exists)
					throw new FileNotFoundException("Could not find '" + as_PhysPath + "'.", as_PhysPath);
			}
			return lk_Info;
		}

		/// <summary>
		/// Loads the properties of the mask from the entry at the path; throws FileNotFoundException
		/// when there is none.
		/// </summary>
		public void Load(k_FileInfo ak_FileInfo, string as_PhysPath, e_FilePropertyMask ae_Properties)
		{
			Load(ak_FileInfo, new r_FileSystemItem(GetInfo(as_PhysPath)), ae_Properties);
		}

		/// <summary>
		/// Loads the properties of the mask from the item: the entry's own values, and for files the
		/// checksum, architecture and version information.
		/// </summary>
		public void Load(k_FileInfo ak_FileInfo, IFileItem ak_PhysItem, e_FilePropertyMask ae_Properties)
		{
			IFileInfoExt.CopyTo(ak_PhysItem, ak_FileInfo, ae_Properties & (e_FilePropertyMask.PathTypeContentTypeMask | e_FilePropertyMask.FileSystemAttributesMask));
			if (!ak_PhysItem.IsFile)
				return;
			string ls_Path = ak_PhysItem.FullPath;
			if ((ae_Properties & e_FilePropertyMask.Checksum) != 0)
				ak_FileInfo.Checksum = k_File.CalcFileChecksum(ls_Path);
			if ((ae_Properties & e_FilePropertyMask.Architecture) != 0)
				ak_FileInfo.Architecture = k_File.GetFileArchitecture(ls_Path);
			if ((ae_Properties & e_FilePropertyMask.VersionInfoMask) != 0)
			{
				Version lk_Version;
				string ls_Description;
				k_File.GetFileVersionNDescription(ls_Path, out lk_Version, out ls_Description);
				if ((ae_Properties & e_FilePropertyMask.Version) != 0)
					ak_FileInfo.Version = lk_Version;
				if ((ae_Properties & e_FilePropertyMask.Description) != 0)
					ak_FileInfo.Description = ls_Description;
			}
		}

		/// <summary>
		/// Writes the length, times and attributes of the mask that the file info has to the entry at
		/// the path. The attributes go last, so that a read-only flag does not block the others.
		/// </summary>
		public void Save(k_FileInfo ak_FileInfo, string as_PhysPath, e_FilePropertyMask ae_Properties)
		{
			FileSystemInfo lk_Info = GetInfo(as_PhysPath);
			if ((ae_Properties & e_FilePropertyMask.Length) != 0 && ak_FileInfo.HasLength && lk_Info is FileInfo)
				k_File.SetFileSize(as_PhysPath, ak_FileInfo.Length);
			if ((ae_Properties & e_FilePropertyMask.LastWriteTime) != 0 && ak_FileInfo.HasLastWriteTime)
				lk_Info.LastWriteTimeUtc = ak_FileInfo.LastWriteTimeUtc;
			if ((ae_Properties & e_FilePropertyMask.CreationTime) != 0 && ak_FileInfo.HasCreationTime)
				lk_Info.CreationTimeUtc = ak_FileInfo.CreationTimeUtc;
			if ((ae_Properties & e_FilePropertyMask.LastAccessTime) != 0 && ak_FileInfo.HasLastAccessTime)
				lk_Info.LastAccessTimeUtc = ak_FileInfo.LastAccessTimeUtc;
			if ((ae_Properties & e_FilePropertyMask.Attributes) != 0 && ak_FileInfo.HasAttributes)
				lk_Info.Attributes = ak_FileInfo.Attributes;
		}

		/// <summary>
		/// Writes the item's attributes back to its entry.
		/// </summary>
		public void Save(IFileItem ak_PhysItem, e_FilePropertyMask ae_Properties)
		{
			if ((ae_Properties & e_FilePropertyMask.Attributes) != 0)
				SaveAttributes(ak_PhysItem.FullPath, ak_PhysItem.Attributes);
		}

		/// <summary>
		/// The entries of the directory whose names match the wildcard filter.
		/// </summary>
		public IEnumerable<IFileItem> GetChildren(IFileItem ak_Parent, string as_NameFilter)
		{
			// taken as a whole, so that the caller may change or delete entries while it goes through them
			foreach (FileSystemInfo lk_Child in new DirectoryInfo(ak_Parent.FullPath).GetFileSystemInfos(as_NameFilter))
				yield return new r_FileSystemItem(lk_Child);
		}

		/// <summary>
		/// The directory at the path; empty when there is no directory there.
		/// </summary>
		public IFileItem GetDirectory(string as_PhysPath)
		{
			return new r_FileSystemItem(new DirectoryInfo(as_PhysPath));
		}

		public void CreateDirectory(string as_PhysPath)
		{
			Directory.CreateDirectory(as_PhysPath);
		}

		/// <summary>
		/// Creates an empty file; throws IOException when the file exists.
		/// </summary>
		public void CreateFile(string as_PhysPath)
		{
			using (new FileStream(as_PhysPath, FileMode.CreateNew)) { }
		}

		public void SaveAttributes(string as_PhysPath, FileAttributes ae_Attributes)
		{
			File.SetAttributes(as_PhysPath, ae_Attributes);
		}

		public bool TryLoadAttributes(string as_PhysPath, out FileAttributes ae_Attributes)
		{
			return k_File.TryGetAttributes(as_PhysPath, out ae_Attributes);
		}

		/// <summary>
		/// The attributes of the entry at the path, or NonExistingAttributes when there is none.
		/// </summary>
		public FileAttributes LoadAttributes(string as_PhysPath)
		{
			FileAttributes le_Attributes;
			k_File.TryGetAttributes(as_PhysPath, out le_Attributes);
			return le_Attributes;
		}

		public void CopyFile(string as_SrcPhysPath, string as_DestPhysPath, bool ab_Overwrite)
		{
			File.Copy(as_SrcPhysPath, as_DestPhysPath, ab_Overwrite);
		}

		public void MoveFile(string as_SrcPhysPath, string as_DestPhysPath, bool ab_Overwrite)
		{
			if (ab_Overwrite && File.Exists(as_DestPhysPath))
				File.Delete(as_DestPhysPath);
			File.Move(as_SrcPhysPath, as_DestPhysPath);
		}

		/// <summary>
		/// Moves the directory; with ab_Overwrite an existing destination directory is deleted first.
		/// </summary>
		public void MoveDirectory(string as_SrcPhysPath, string as_DestPhysPath, bool ab_Overwrite)
		{
			if (ab_Overwrite && Directory.Exists(as_DestPhysPath))
				Directory.Delete(as_DestPhysPath, true);
			Directory.Move(as_SrcPhysPath, as_DestPhysPath);
		}

		public void DeleteFile(string as_PhysPath)
		{
			File.Delete(as_PhysPath);
		}

		/// <summary>
		/// Deletes the file, or the directory, which must be empty.
		/// </summary>
		public void Delete(IFileItem ak_PhysItem)
		{
			if (ak_PhysItem.IsDirectory)
				Directory.Delete(ak_PhysItem.FullPath);
			else
				File.Delete(ak_PhysItem.FullPath);
		}

		public long GetFileSize(string as_PhysPath)
		{
			return k_File.GetFileSize(as_PhysPath);
		}

		public long CalcDirectorySize(string as_PhysPath)
		{
			return k_File.CalcDirectorySize(as_PhysPath);
		}

		public Stream OpenFile(string as_PhysPath, FileMode ae_Mode, FileAccess ae_Access, FileShare ae_Share)
		{
			// FileStream refuses Windows paths of alternate data streams ("file:stream"); CreateFile opens them
			if (Path.DirectorySeparatorChar == '\\' && as_PhysPath.LastIndexOf(':') > 1)
				return k_File.Open(as_PhysPath, ae_Mode, ae_Access, ae_Share);
			return new FileStream(as_PhysPath, ae_Mode, ae_Access, ae_Share);
		}
	}
}
