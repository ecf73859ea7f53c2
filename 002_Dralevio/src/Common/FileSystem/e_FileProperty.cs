namespace Dralevio.Common.FileSystem
{
	/// <summary>
	/// File property ids. The numbers are stored (XML masks, custom property keys): never renumber.
	/// Ids below MaskedMax have a bit in <see cref="e_FilePropertyMask"/> (1 &lt;&lt; id); ids from
	/// MaskedMax up are free custom ids.
	/// </summary>
	public enum e_FileProperty : ushort
	{
		Name = 0,
		DirectoryName = 1,
		Attributes = 2,
		LastWriteTime = 3,
		CreationTime = 4,
		LastAccessTime = 5,
		Length = 6,
		/// <summary>
		/// End of the file system fields; the slot also holds the checksum.
		/// </summary>
		FileSystemMax = 7,
		Type = 8,
		ContentType = 9,
		Architecture = 10,
		Version = 11,
		Description = 12,
		/// <summary>
		/// End of the standard properties (bits 0 to 12); the slot also holds the document title.
		/// </summary>
		StandardMax = 13,
		Subject = 14,
		Author = 15,
		Copyright = 16,
		Customer = 17,
		Keywords = 18,
		Comments = 19,
		/// <summary>
		/// Start of the shell properties, which run up to Max.
		/// </summary>
		Resolution = 20,
		AudioDuration = 21,
		VideoDuration = 22,
		AudioBitRate = 23,
		VideoBitRate = 24,
		AudioCompression = 25,
		VideoCompression = 26,
		VideoFrameWidth = 27,
		VideoFrameHeight = 28,
		Max = VideoFrameHeight,
		/// <summary>
		/// First id without a mask bit (custom properties).
		/// </summary>
		MaskedMax = 64
	}
}
