namespace Dralevio.Common.FileSystem
{
	/// <summary>
	/// Bit masks of <see cref="e_FileProperty"/>: a single-bit member is 1 &lt;&lt; the property id.
	/// </summary>
	[System.Flags]
	public enum e_FilePropertyMask : ulong
	{
		Name = 1ul << (int)e_FileProperty.Name,
		DirectoryName = 1ul << (int)e_FileProperty.DirectoryName,
		Attributes = 1ul << (int)e_FileProperty.Attributes,
		LastWriteTime = 1ul << (int)e_FileProperty.LastWriteTime,
		CreationTime = 1ul << (int)e_FileProperty.CreationTime,
		LastAccessTime = 1ul << (int)e_FileProperty.LastAccessTime,
		Length = 1ul << (int)e_FileProperty.Length,
		Checksum = 1ul << (int)e_FileProperty.FileSystemMax,
		Type = 1ul << (int)e_FileProperty.Type,
		ContentType = 1ul << (int)e_FileProperty.ContentType,
		Architecture = 1ul << (int)e_FileProperty.Architecture,
		Version = 1ul << (int)e_FileProperty.Version,
		Description = 1ul << (int)e_FileProperty.Description,

		PathMask = Name | DirectoryName,
		NameTypeContentTypeMask = Name | Type | ContentType,
		PathTypeContentTypeMask = DirectoryName | NameTypeContentTypeMask,
		/// <summary>
		/// The values read from the file system entry itself.
		/// </summary>
		FileSystemAttributesMask = Attributes | LastWriteTime | CreationTime | LastAccessTime | Length,
		/// <summary>
		/// The default set loaded for a path.
		/// </summary>
		FileSystemMask = PathTypeContentTypeMask | FileSystemAttributesMask,
		/// <summary>
		/// A record with none of these is blank.
		/// </summary>
		ExistsMask = PathMask | FileSystemAttributesMask,
		/// <summary>
		/// The values read from the version resource.
		/// </summary>
		VersionInfoMask = Version | Description,
		VersionArchitecture = Version | Architecture,
		/// <summary>
		/// The values only a file (not a directory) has.
		/// </summary>
		FileOnlyMask = Length | Checksum,
		/// <summary>
		/// Every bit above the standard properties (StandardMax and up).
		/// </summary>
		ExtendedMask = ~((1ul << (int)e_FileProperty.StandardMax) - 1)
	}
}
