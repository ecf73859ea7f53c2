using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Dralevio.Common.Security;
using Dralevio.Common.Tools;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.IO
{
	/// <summary>
	/// <para>k_File implements basic disk system operations.</para>
	/// <para>Use the k_File class for file system operations.</para>
	/// </summary>
	public static class k_File
	{
		/// <summary>
		/// Translates a <see cref="FileAccess"/> enumeration to an access mask.
		/// </summary>
		/// <param name="access">File access to translate.</param>
		/// <returns>Access mask for specified access.</returns>
		private static UInt32 GetFileAccess(FileAccess access)
		{
			switch (access)
			{
				case FileAccess.Read: return Kernel32Lib.GENERIC_READ;
				case FileAccess.Write: return Kernel32Lib.GENERIC_WRITE;
				case FileAccess.ReadWrite: return Kernel32Lib.GENERIC_READ | Kernel32Lib.GENERIC_WRITE;
				default: throw new ArgumentOutOfRangeException("access");
			}
		}

		/// <summary>
		/// Gets available free space on disk where the file at given path belongs to
		/// </summary>
		public static Int64 GetDiskFreeSpace(String as_PhysPath)
		{
			Int64 li_Free, li_Size, li_Total;
			if (!Kernel32Lib.GetDiskFreeSpaceEx(as_PhysPath, out li_Free, out li_Size, out li_Total))
				throw Kernel32Lib.ConvertException(new Win32Exception());
			return li_Free;
		}


		/// <summary>
		/// Gets total disk space of disk where file given path 
		/// </summary>
		public static Int64 GetDiskSpace(String as_PhysPath)
		{
			Int64 li_Free, li_Size, li_Total;
			if (!Kernel32Lib.GetDiskFreeSpaceEx(as_PhysPath, out li_Free, out li_Size, out li_Total))
				throw Kernel32Lib.ConvertException(new Win32Exception());
			return li_Size;
		}

		/// <summary>
		/// Gets the size of free and total space of specified disk.
		/// </summary>
		public static void GetDiskSpaces(String as_PhysPath, out Int64 al_AvailableFreeSpace, out Int64 al_TotalSpace)
		{
			Int64 li_Free;
			// The third and second out parameters of the call are swapped compared with
			// GetDiskFreeSpace: free bytes available to the caller go to al_AvailableFreeSpace,
			// total bytes to al_TotalSpace, and the total free bytes are discarded.
			if (!Kernel32Lib.GetDiskFreeSpaceEx(as_PhysPath, out al_AvailableFreeSpace, out al_TotalSpace, out li_Free))
				throw Kernel32Lib.ConvertException(new Win32Exception());
		}

		/// <summary>
		/// Gets disk information for the disk the file is located at.
		/// </summary>
		public static void GetDiskInfo(String as_PhysInfo, out String as_VolumeName, out UInt32 aui_VolumeSerial, out UInt32 aui_Flags, out String as_FileSystemName)
		{
			UInt32 lui_MaxNameLength;
			StringBuilder lk_Name = new StringBuilder(Kernel32Lib.MAX_PATH);
			StringBuilder lk_FileSystemName = new StringBuilder(32);
			// Capacities are passed as the buffer lengths, so a volume name longer than MAX_PATH
			// or a file system name longer than 32 characters makes the call fail and throw rather
			// than truncate.
			if (!Kernel32Lib.GetVolumeInformation(as_PhysInfo, lk_Name, (UInt32)lk_Name.Capacity, out aui_VolumeSerial, out lui_MaxNameLength, out aui_Flags, lk_FileSystemName, (UInt32)lk_FileSystemName.Capacity))
				throw Kernel32Lib.ConvertException(new Win32Exception());
			as_VolumeName = lk_Name.ToString();
			as_FileSystemName = lk_FileSystemName.ToString();
		}





		/// <summary>
		/// Gets cumulative length of all regular files in directories on specified directory.
		/// </summary>
		public static Int64 CalcDirectorySize(String as_PhysPath)
		{ return CalcDirectorySize(new DirectoryInfo(as_PhysPath), true); }

		public static Int64 CalcDirectorySize(String as_PhysPath, Boolean ab_Recursive)
		{ return CalcDirectorySize(new DirectoryInfo(as_PhysPath), ab_Recursive); }

		/// <summary>
		/// Gets cumulative length of all regular files in directories on specified directory.
		/// </summary>
		public static Int64 CalcDirectorySize(DirectoryInfo ak_SrcPhysDirInfo)
		{
			return CalcDirectorySize(ak_SrcPhysDirInfo, true);
		}

		/// <summary>
		/// Gets cumulative length of all regular files in directories on specified directory.
		/// </summary>
		public static Int64 CalcDirectorySize(DirectoryInfo ak_SrcPhysDirInfo, Boolean ab_Recursive)
		{
			// Any exception in this directory or below is traced and swallowed, so the result is a
			// partial sum that only covers files counted before the failure, and never a thrown
			// error.
			Int64 li_Size = 0;
			try
			{
				// Each FileInfo.Length is summed as reported, so hard-linked files are counted
				// once per name.
				foreach (FileInfo lk_Child in ak_SrcPhysDirInfo.GetFiles())
					li_Size += lk_Child.Length;
				if (ab_Recursive)
					foreach (DirectoryInfo lk_ChildDir in ak_SrcPhysDirInfo.GetDirectories())
						li_Size += CalcDirectorySize(lk_ChildDir, true);
			}
			catch (Exception lk_Exc) { Trace.TraceError(lk_Exc.ToString()); }
			return li_Size;
		}





		/// <summary>
		/// Opens the specified file.
		/// </summary>
		public static FileStream Open(String path, FileMode mode, FileAccess access, FileShare share)
		{
			// The FileShare and FileMode enum values are passed straight through as the native
			// share and creation-disposition numbers, while FileAccess goes through GetFileAccess.
			// Append has no native number: it opens or creates, and the stream then seeks to the end.
			IntPtr handle = Kernel32Lib.CreateFile(
				path,
				GetFileAccess(access),
				share,
				IntPtr.Zero,
				mode == FileMode.Append ? FileMode.OpenOrCreate : mode,
				0,
				IntPtr.Zero
			);
			// CreateFile signals failure with INVALID_HANDLE_VALUE, which is -1, so the comparison
			// is done on the 64-bit value to work in both 32-bit and 64-bit processes.
			if (handle.ToInt64() == -1)
				throw new Win32Exception();
			// The SafeFileHandle owns the native handle from here on, and disposing the returned
			// FileStream closes it.
			SafeFileHandle fileHandle = new SafeFileHandle(handle, true);
			FileStream stream = new FileStream(fileHandle, access);
			if (mode == FileMode.Append)
				stream.Seek(0, SeekOrigin.End);
			return stream;
		}

		public static FileStream OpenRead(String path)
		{ return Open(path, FileMode.Open, FileAccess.Read, FileShare.Read); }

		public static FileStream OpenWrite(String path)
		{ return Open(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None); }

		public static FileStream Open(String path, FileMode mode)
		{ return Open(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite, FileShare.None); }

		public static FileStream Open(String path, FileMode mode, FileAccess access)
		{ return Open(path, mode, access, FileShare.None); }

		public static FileStream Create(String path)
		{ return Open(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None); }





		/// <summary>
		/// Gets the length of the specified file.
		/// </summary>
		public static Int64 GetFileSize(String as_PhysPath)
		{
			using (FileStream fs = new FileStream(as_PhysPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				return fs.Length;
		}

		/// <summary>
		/// Gets the length of the specified file.
		/// </summary>
		public static Int64 GetFileSize2(String as_PhysPath)
		{
			return new FileInfo(as_PhysPath).Length;
		}

		/// <summary>
		/// Sets the length of the specified file.
		/// </summary>
		public static void SetFileSize(String as_PhysPath, Int64 al_NewSize)
		{
			using (FileStream fs = new FileStream(as_PhysPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				fs.SetLength(al_NewSize);
		}

		/// <summary>
		/// Calculates file checksum using ADLER32 algorithm.
		/// </summary>
		public static UInt32 CalcFileChecksum(String as_PhysPath)
		{
			using (FileStream lk_Stream = new FileStream(as_PhysPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				return k_Adler32.Calculate(lk_Stream);
		}

		/// <summary>
		/// Determines architecture of specified file.
		/// </summary>
		public static e_ProcessorArchitecture GetFileArchitecture(String as_PhysPath)
		{
			return PEImageHelper.GetArchitecture(as_PhysPath);
		}

		/// <summary>
		/// Determines architecture of specified file.
		/// </summary>
		public static Boolean TryGetFileArchitecture(String as_PhysPath, out e_ProcessorArchitecture ae_Architecture)
		{
			ae_Architecture = PEImageHelper.GetArchitecture(as_PhysPath);
			// Unknown is the only result treated as failure; errors thrown by GetArchitecture
			// still propagate.
			return ae_Architecture != e_ProcessorArchitecture.Unknown;
		}

		public static String GetFileResourceString(String physPath, Int32 id)
		{
			return PEImageHelper.GetStringResource(physPath, id);
		}

		/// <summary>
		/// Retrieves file version and description.
		/// </summary>
		public static void GetFileVersionNDescription(String as_PhysPath, out Version ak_Version, out String as_Description)
		{
			var lk_FileInfo = FileVersionInfo.GetVersionInfo(as_PhysPath);
			// A file without a version resource has a null FileVersion; the numeric parts are used
			// instead of parsing the string, because the string form can carry extra text.
			ak_Version = lk_FileInfo.FileVersion != null ? new Version(lk_FileInfo.FileMajorPart, lk_FileInfo.FileMinorPart, lk_FileInfo.FileBuildPart, lk_FileInfo.FilePrivatePart) : null;
			as_Description = lk_FileInfo.FileDescription;
		}

		/// <summary>
		/// Tries to retrieve file version.
		/// </summary>
		/// <param name="as_PhysPath">Physical path.</param>
		/// <param name="ak_Version">The file version.</param>
		/// <returns><c>True</c> when file version retrieved.</returns>
		public static Boolean TryGetFileVersion(String as_PhysPath, out Version ak_Version)
		{
			var lk_FileInfo = FileVersionInfo.GetVersionInfo(as_PhysPath);
			if (lk_FileInfo.FileVersion == null)
			{
				ak_Version = null;
				return false;
			}
			ak_Version = new Version(lk_FileInfo.FileMajorPart, lk_FileInfo.FileMinorPart, lk_FileInfo.FileBuildPart, lk_FileInfo.FilePrivatePart);
			return true;
		}


		/// <summary>
		/// Creates link located at as_DestPhysPath to the file at as_SrcPhysPath.
		/// </summary>
		public static void CreateFileHardLink(String as_DestPhysPath, String as_SrcPhysPath, Boolean ab_Overwrite)
		{
			// Try link.
			if (Kernel32Lib.CreateHardLink(as_DestPhysPath, as_SrcPhysPath, IntPtr.Zero))
				return;
			// Check for errors.
			var li_Error = Kernel32Lib.GetLastError();
			// The single & evaluates both operands, and the retry happens only when the link name
			// already exists and overwrite was requested.
			if (li_Error == Kernel32Lib.ERROR_FILE_EXISTS & ab_Overwrite)
			{
				// Delete destination file.
				Kernel32Lib.DeleteFile(as_DestPhysPath);
				// Try again.
				if (Kernel32Lib.CreateHardLink(as_DestPhysPath, as_SrcPhysPath, IntPtr.Zero))
					return;
				// The error is read right after the failed retry, before any other native call can
				// overwrite the thread's last error.
				li_Error = Kernel32Lib.GetLastError();
			}
			// Fail.
			var lk_Exc = new Win32Exception(li_Error);
			throw lk_Exc;
		}


		/// <summary>
		/// Opens a file on the specified path with the specified access type via CreateFile.
		/// </summary>
		private static SafeFileHandle OpenReparsePoint(String as_SrcPhysPath, FileAccess ae_Access)
		{
			// Set Backup privilege.
			using (var lk_Token = k_AccessToken.OpenCurrent(e_TokenAccess.ChangePrivileges))
				lk_Token.ChangePrivilege(k_AccessToken.e_Privilege.Backup, true);

			// Open file handle.
			IntPtr lh_Reparse = Kernel32Lib.CreateFile(
				as_SrcPhysPath, (UInt32)ae_Access,
				FileShare.Read | FileShare.Write | FileShare.Delete, IntPtr.Zero,
				FileMode.OpenOrCreate,
				Kernel32Lib.FILE_FLAG_OPEN_REPARSE_POINT | Kernel32Lib.FILE_FLAG_BACKUP_SEMANTICS,
				IntPtr.Zero);
			// Failure is tested as a value at or below zero on the 32-bit value, which also covers
			// INVALID_HANDLE_VALUE (-1).
			if (lh_Reparse.ToInt32() <= 0)
				throw new Win32Exception();
			return new SafeFileHandle(lh_Reparse, true);
		}

		/// <summary>
		/// Tries to retrieve file attributes of the specified file.
		/// </summary>
		/// <param name="as_PhysPath">Path to file.</param>
		/// <param name="ae_Attributes">The attributes if operation succeeded, otherwise, a value with all bits set.</param>
		/// <returns><c>True</c> when the file attribute are returned, otherwise, <c>False</c>.</returns>
		public static Boolean TryGetAttributes(String as_PhysPath, out FileAttributes ae_Attributes)
		{
			try
			{
				ae_Attributes = File.GetAttributes(as_PhysPath);
				return true;
			}
			catch { }
			// Casting -1 sets every bit, so a caller that ignores the return value and tests a
			// single flag sees it as set.
			ae_Attributes = (FileAttributes)(-1);
			return false;
		}

		/// <summary>
		/// Creates directory junction at <paramref name="as_DestPhysPath" /> for the specified <paramref name="as_SrcPhysPath" /> (re-direction).
		/// </summary>
		/// <param name="as_DestPhysPath">Path to created junction.</param>
		/// <param name="as_SrcPhysPath">Path to existing directory.</param>
		/// <param name="ab_Overwrite">When <c>true</c> existing directory at the <paramref name="as_DestPhysPath" /> is reused and junction is created.</param>
		/// <exception cref="System.ArgumentException">Specified paths are invalid</exception>
		/// <exception cref="System.IO.IOException">Directory already exists on the specified path.</exception>
		public static void CreateDirectoryJunction(String as_DestPhysPath, String as_SrcPhysPath, Boolean ab_Overwrite)
		{
			// A junction needs an existing empty directory at the destination; with overwrite an
			// existing directory is reused as it is.
			if (!Directory.Exists(as_DestPhysPath))
				Directory.CreateDirectory(as_DestPhysPath);
			else if (!ab_Overwrite)
				throw new IOException("Directory '" + as_DestPhysPath + "' already exists.");
			CreateReparsePoint(as_DestPhysPath, as_SrcPhysPath, true, ab_Overwrite);
		}


		/// <summary>
		/// Creates a symbolic link for the specified paths.
		/// </summary>
		/// <param name="as_DestPhysPath">The symbolic link to create.</param>
		/// <param name="as_SrcPhysPath">Path string to existing file or directory and resolved when the user opens <paramref name="as_DestPhysPath"/>.</param>
		/// <param name="ab_Overwrite">If set to <c>true</c> existing destination will be overwritten.</param>
		/// <exception cref="System.ArgumentException">Specified paths are invalid.</exception>
		/// <exception cref="System.IO.IOException">Path of same name has already exists.</exception>
		public static void CreateSymbolicLink(String as_DestPhysPath, String as_SrcPhysPath, Boolean ab_Overwrite)
		{
			FileAttributes lk_Attrs;
			// A symbolic link to a directory must be placed on a directory, and one to a file on a
			// file, so the empty node follows the kind of the source.
			if (!TryGetAttributes(as_DestPhysPath, out lk_Attrs))
			{
				// Create empty node.
				if ((File.GetAttributes(as_SrcPhysPath) & FileAttributes.Directory) != 0)
					Directory.CreateDirectory(as_DestPhysPath);
				else
					using (File.Create(as_DestPhysPath)) { }
			}
			else if (!ab_Overwrite)
				throw new IOException(((lk_Attrs & FileAttributes.Directory) != 0 ? "Directory" : "File") + " '" + as_DestPhysPath + "' already exists.");
			// Create reparse point.
			CreateReparsePoint(as_DestPhysPath, as_SrcPhysPath, false, ab_Overwrite);
		}

		internal static void CreateReparsePoint(String as_DestPhysPath, String as_SrcPhysPath, Boolean ab_IsJunctionPoint, Boolean ab_Overwrite)
		{
			Object lr_Struct;
			Int32 li_Size;
			if (ab_IsJunctionPoint)
			{
				var lk_Buffer = new Kernel32Lib.MOUNT_POINT_REPARSE_BUFFER(as_SrcPhysPath);
				li_Size = lk_Buffer.Size;
				lr_Struct = lk_Buffer;
			}
			else
			{
				var lk_Buffer = new Kernel32Lib.SYMBOLIC_LINK_REPARSE_BUFFER(as_SrcPhysPath);
				li_Size = lk_Buffer.Size;
				lr_Struct = lk_Buffer;
			}

			// The destination already exists at this point, so OpenOrCreate only opens it and the
			// reparse data is written onto it.
			using (SafeFileHandle lk_Handle = OpenReparsePoint(as_DestPhysPath, FileAccess.Write))
			{
				// Prepare data.
				var lh_Buffer = GCHandle.Alloc(lr_Struct, GCHandleType.Pinned);
				try
				{
					Int32 li_Ret;
					// li_Size comes from the buffer itself and not from the marshalled struct
					// size, so only the used part of the buffer is passed.
					if (!Kernel32Lib.DeviceIoControl(lk_Handle.DangerousGetHandle(), Kernel32Lib.FSCTL_SET_REPARSE_POINT, lh_Buffer.AddrOfPinnedObject(), li_Size, IntPtr.Zero, 0, out li_Ret, IntPtr.Zero))
						throw new Win32Exception();
				}
				finally
				{
					lh_Buffer.Free();
				}
			}
		}
	}
}
