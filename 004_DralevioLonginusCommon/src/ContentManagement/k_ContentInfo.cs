/*
 * Describes one piece of content by its size, block layout and two levels of checksums, and tracks
 * which blocks of a local file already match them. Each block hash is computed over a
 * k_PartialStream window of the file. The whole-content checksum built from a file is a hash of
 * the concatenated block hashes, not of the file bytes. A content stays unassigned until
 * CreateFile or AssignFile creates the completed-block bitset, and ReleaseFile clears it again.
 * BlockCount is derived lazily from Size and BlockSize and reset whenever either changes, so the
 * bitset has to be built after both are set.
 */
using System;
using System.IO;
using Dralevio.Collections.Specialized;
using System.Security.Cryptography;
using Dralevio.Collections;
using System.Xml.Serialization;
using Dralevio.Common;

namespace Dralevio.Longinus.Common.ContentManagement
{
    [XmlRoot("ContentInfo")]
	public class k_ContentInfo : IContentInfo, IEquatable<IContentInfo>
	{
		/// <summary>
		/// Byte lengths of stored checksums; CreateHashAlgorithm below only builds the SHA types,
		/// so Crc and Adler32 sizes serve stored data only.
		/// </summary>
		public static int ChecksumSizeBytes(e_ChecksumType ae_ChecksumType)
		{
			switch (ae_ChecksumType)
			{
				case e_ChecksumType.NoChecksum:				return 0;
				case e_ChecksumType.Crc:					return 4;
				case e_ChecksumType.Adler32:				return 4;
				case e_ChecksumType.SHA1:					return 20;
				case e_ChecksumType.SHA256:					return 32;
				case e_ChecksumType.SHA512:					return 64;
			}
			throw new ArgumentException("Unknown checksum type.", "ae_ChecksumType");
		}

		/// <summary>
		/// Any type outside the three SHA cases throws here, which makes AssignFile and the
		/// file-based constructor throw for a block checksum type of NoChecksum, Crc or Adler32.
		/// </summary>
		public static HashAlgorithm CreateHashAlgorithm(e_ChecksumType ae_ChecksumType)
		{
			switch (ae_ChecksumType)
			{
				case e_ChecksumType.SHA1:		return new SHA1Managed();
				case e_ChecksumType.SHA256:		return new SHA256Managed();
				case e_ChecksumType.SHA512:		return new SHA512Managed();
			}
			throw new ArgumentException("Unknown checksum type.", "ae_ChecksumType");
		}

		/// <summary>
		/// Hashes the al_Length bytes starting at al_Offset, read through a k_PartialStream that is
		/// created and disposed on each call.
		/// </summary>
		public static byte[] CalculateChecksum(FileStream ak_FileSteam, HashAlgorithm ak_HashAlgorithm, long al_Offset, long al_Length)
		{
			using (k_PartialStream lk_Stream = new k_PartialStream(ak_FileSteam, al_Offset, al_Length))
				return ak_HashAlgorithm.ComputeHash(lk_Stream);
		}

		public static byte[] CalculateBlockChecksums(FileStream ak_FileSteam, HashAlgorithm ak_HashAlgorithm, UInt32 aui_BlockSize, int ai_BlockCount)
		{
			// HashSize is in bits, so the shift gives bytes (256 becomes 32 for SHA256); each
			// block's hash lands at offset i times that size in one flat array, and a block count
			// of 0 yields an empty array.
			int li_ChecksumSize = ak_HashAlgorithm.HashSize >> 3;
			byte[] lk_Checksums = new byte[ai_BlockCount*li_ChecksumSize];
			for (int i=0; i!= ai_BlockCount; ++i)
			{
				long ll_Length = aui_BlockSize;
				// Only the last block takes whatever remains of the file: a 10-byte file with
				// block size 4 gives blocks of 4, 4 and 2 bytes.
				if (i == ai_BlockCount-1)
					ll_Length = ak_FileSteam.Length - i*aui_BlockSize;
				// An int times a UInt32 is evaluated as long, so offsets past 4 GB do not wrap.
				byte[] lk_Checksum = CalculateChecksum(ak_FileSteam, ak_HashAlgorithm, i*aui_BlockSize, ll_Length);
				Buffer.BlockCopy(lk_Checksum, 0, lk_Checksums, i*li_ChecksumSize, li_ChecksumSize);
			}
			return lk_Checksums;
		}

		#region Data

        private string ms_Ri;
        private Int64 ml_Size;
		private UInt32 mui_BlockSize;
		/// <summary>
		/// Cached block count; 0 means not yet computed, and the Size and BlockSize setters reset
		/// it to 0.
		/// </summary>
		private int mi_BlockCount;
        private e_ChecksumType me_BlockChecksumType;
        /// <summary>
        /// Concatenated per-block hashes in block order, one slot of the block checksum type's byte
        /// size per block.
        /// </summary>
        private byte[] mk_BlockChecksums;
        private e_ChecksumType me_ChecksumType;
        private byte[] mk_Checksum;

        private string ms_FilePath;
		/// <summary>
		/// One bit per block, set when that block's bytes match its stored hash; null while no file
		/// is assigned, which IsAssigned and FilePath rely on.
		/// </summary>
		private k_BitSet mk_CompletedBlocks;
		/// <summary>
		/// Stays -1 unless the id-taking constructor supplies a value.
		/// </summary>
		internal int mi_Id = -1;

		#endregion
        #region Construction

        /// <summary>
        /// Leaves every field at its default, so the content is unassigned and the checksum arrays
        /// are null until the properties set them.
        /// </summary>
        public k_ContentInfo()
        {
        }

		public k_ContentInfo(string as_Ri, Int64 al_Size, UInt32 aui_BlockSize, 
			e_ChecksumType ae_BlockChecksumType, byte[] ak_BlockChecksums,
			e_ChecksumType ae_ChecksumType, byte[] ak_Checksum,
			string as_FilePath, byte[] ak_CompletedBlockBytes)
			: this(-1, as_Ri, al_Size, aui_BlockSize, 
				ae_BlockChecksumType, ak_BlockChecksums, ae_ChecksumType, ak_Checksum, as_FilePath, ak_CompletedBlockBytes)
        {
        }

		public k_ContentInfo(int ai_Id, string as_Ri, Int64 al_Size, UInt32 aui_BlockSize,
			e_ChecksumType ae_BlockChecksumType, byte[] ak_BlockChecksums,
			e_ChecksumType ae_ChecksumType, byte[] ak_Checksum,
			string as_FilePath, byte[] ak_CompletedBlockBytes)
        {
			if (as_Ri == null)
				throw new ArgumentNullException("as_Ri");
			if (ak_BlockChecksums == null)
				throw new ArgumentNullException("ak_BlockChecksums");
			if (ak_Checksum == null)
				throw new ArgumentNullException("ak_Checksum");

			mi_Id = ai_Id;
            ms_Ri = as_Ri;
            ml_Size = al_Size;
			mui_BlockSize = aui_BlockSize;
            me_BlockChecksumType = ae_BlockChecksumType;
			mk_BlockChecksums = ak_BlockChecksums;
            me_ChecksumType = ae_ChecksumType;
            mk_Checksum = ak_Checksum;
			ms_FilePath = as_FilePath;
			// The bitset is rebuilt only when stored bytes are given, and null leaves the content
			// unassigned. It has to follow the Size and BlockSize assignments because BlockCount
			// derives from them.
			if (ak_CompletedBlockBytes != null)
				mk_CompletedBlocks = new k_BitSet(ak_CompletedBlockBytes, BlockCount);
        }

		/// <summary>
		/// Describes an existing file as complete, using SHA256 for the block hashes and SHA512
		/// over those hashes for the overall checksum.
		/// </summary>
		public k_ContentInfo(string as_Ri, string as_FilePath, UInt32 aui_BlockSize)
		{
			if (as_Ri == null)
				throw new ArgumentNullException("as_Ri");
			if (as_FilePath == null)
				throw new ArgumentNullException("as_FilePath");

			mi_Id = -1;
			ms_Ri = as_Ri;
			
			mui_BlockSize = aui_BlockSize;
			me_BlockChecksumType = e_ChecksumType.SHA256;
			me_ChecksumType = e_ChecksumType.SHA512;
			using (FileStream lk_File = File.OpenRead(as_FilePath))
			{
				ml_Size = lk_File.Length;
				// Reading BlockCount here also caches mi_BlockCount, which the bitset constructor
				// below reads directly.
				mk_BlockChecksums = CalculateBlockChecksums(lk_File, 
					CreateHashAlgorithm(me_BlockChecksumType), mui_BlockSize, BlockCount);
				mk_Checksum = CreateHashAlgorithm(me_ChecksumType).ComputeHash(mk_BlockChecksums);
			}

			ms_FilePath = as_FilePath;
			// The file described has to be complete
			mk_CompletedBlocks = new k_BitSet(mi_BlockCount, true);
		}

		#endregion
		#region Properties

        [XmlElement("Ri")]
        public string Ri
        {
            get {return ms_Ri;}
            set {ms_Ri = value;}
        }

        [XmlElement("Size")]
        public Int64 Size
        {
            get {return ml_Size;}
            set 
			{
				ml_Size = value;
				mi_BlockCount = 0; // Unknown
			}
        }

        [XmlElement("BlockSize")]
		public UInt32 BlockSize
        {
            get {return mui_BlockSize;}
			set
			{
				mui_BlockSize = value;
				mi_BlockCount = 0; // Unknown
			}
        }

		/// <summary>
		/// Left out of XML because it is derived from Size and BlockSize.
		/// </summary>
		[XmlIgnore]
		public int BlockCount
		{
			get 
			{
				// With Size or BlockSize at 0 the count stays 0, which also keeps
				// CalculateBlockCount from dividing by zero.
				if (mi_BlockCount == 0 && ml_Size != 0 && mui_BlockSize != 0)
					mi_BlockCount = CalculateBlockCount(ml_Size, mui_BlockSize);
				return mi_BlockCount; 
			}
		}

        [XmlElement("BlockChecksumType")]
        public e_ChecksumType BlockChecksumType
        {
            get {return me_BlockChecksumType;}
            set {me_BlockChecksumType = value;}
        }

        [XmlElement("BlockChecksums")]
        public byte[] BlockChecksums
        {
			get {return mk_BlockChecksums;}
			set { mk_BlockChecksums = value; }
        }

        [XmlElement("ChecksumType")]
        public e_ChecksumType ChecksumType
        {
            get {return me_ChecksumType;}
            set {me_ChecksumType = value;}
        }

        [XmlElement("Checksum")]
        public byte[] Checksum
        {
            get {return mk_Checksum;}
            set {mk_Checksum = value;}
        }

		/// <summary>
		/// Falls back to Ri when blocks are tracked but no separate path was stored, as after
		/// CreateFile or AssignFile with ab_SetFilePath false; null when unassigned.
		/// </summary>
		public string FilePath
		{
			get { return ms_FilePath ?? (mk_CompletedBlocks != null ? ms_Ri : null); }
		}

		public k_BitSet CompletedBlocks
		{
			get { return mk_CompletedBlocks; }
		}

		public bool IsAssigned
		{
			get { return ms_FilePath != null || mk_CompletedBlocks != null; }
		}

		public long CompletedBlockCount
		{
			// -1 signals that no file is assigned, which keeps it distinct from 0 completed
			// blocks.
			get { return mk_CompletedBlocks != null ? mk_CompletedBlocks.CountSet : -1; }
		}

		public long CompletedByteCount
		{
			get 
			{ 
				if (mk_CompletedBlocks == null)
					return -1;
				int li_CountSet = mk_CompletedBlocks.CountSet;
				if (li_CountSet == 0)
					return 0;
				if (!mk_CompletedBlocks[mk_CompletedBlocks.Length-1]) // All full blocks
					return li_CountSet*mui_BlockSize;
				// The last block may be shorter: Size 10 with BlockSize 4 leaves a 2-byte last
				// block, so completed blocks 0 and 2 count as (2-1)*4+2 = 6 bytes.
				long ll_LastBlockSize = ml_Size - (mk_CompletedBlocks.Length-1)*mui_BlockSize;
				return (li_CountSet-1)*mui_BlockSize+ll_LastBlockSize; 
			}
		}

		public bool IsComplete
		{
			// Needs an assigned file, since it reads the bitset without a null check.
			get {return mk_CompletedBlocks.HasAllSet;}
		}

		#endregion
		#region Methods

		/// <summary>
		/// FileMode.CreateNew fails if the file already exists, and ab_ReserveSpace extends the new
		/// file to Size up front. The fresh bitset has every block clear, and it alone makes
		/// IsAssigned true even when the path is not stored.
		/// </summary>
		public void CreateFile(string as_FilePath, bool ab_SetFilePath, bool ab_ReserveSpace)
		{
			// Create the file
			if (IsAssigned)
				throw new InvalidOperationException("The file is already associated");
			using (FileStream lk_File = File.Open(as_FilePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite))
				if (ab_ReserveSpace)
					lk_File.SetLength(ml_Size);

			if (ab_SetFilePath)
				ms_FilePath = as_FilePath; // Mark that we assigned the file
			// Clear the completed blocks
			mk_CompletedBlocks = new k_BitSet(BlockCount);
		}

		/// <summary>
		/// Marks as completed only the blocks whose current bytes hash to their stored block
		/// checksum. A file longer than Size stays assigned with no blocks completed. A shorter
		/// file is checked only up to its own length, with its last partial block hashed at
		/// whatever length remains.
		/// </summary>
		public void AssignFile(string as_FilePath, bool ab_SetFilePath)
		{
			if (IsAssigned)
				throw new InvalidOperationException("The file is already associated");
			if (as_FilePath == null)
				throw new ArgumentNullException("as_FilePath");

			if (ab_SetFilePath)
				ms_FilePath = as_FilePath; // Mark that we assigned the file
			// Create a bitset for all the blocks (assume they're all clear)
			mk_CompletedBlocks = new k_BitSet(BlockCount);
			
			// Verify blocks
			using (FileStream lk_File = File.OpenRead(as_FilePath))
			{
				if (lk_File.Length > ml_Size)
					return;

				HashAlgorithm lk_Sha = CreateHashAlgorithm(me_BlockChecksumType);
				int li_ChecksumSize = lk_Sha.HashSize >> 3;
				int li_BlockCount = CalculateBlockCount(lk_File.Length, mui_BlockSize);
				for (int i=0; i!=li_BlockCount; ++i)
				{
					long ll_Length = mui_BlockSize;
					if (i == li_BlockCount-1)
						ll_Length = lk_File.Length - i*mui_BlockSize;
					byte[] lk_Checksum = CalculateChecksum(lk_File, lk_Sha, i*mui_BlockSize, ll_Length);
					// Compares the fresh hash with this block's slot in the concatenated
					// BlockChecksums array.
					if (ArrayPartsEquals(lk_Checksum, mk_BlockChecksums, i*li_ChecksumSize))
						mk_CompletedBlocks.Set(i, true);
				}
			}
		}

		/// <summary>
		/// Deletes through FilePath, which may be the Ri fallback; clearing both fields makes
		/// IsAssigned false, so the content can be assigned again.
		/// </summary>
		public void ReleaseFile(bool ab_DeleteFile)
		{
			if (!IsAssigned)
				return;
			if (ab_DeleteFile)
				File.Delete(FilePath);
			ms_FilePath = null;
			mk_CompletedBlocks = null;
		}

		#endregion
		#region IContentInfo Members

		/// <summary>
		/// Compares every descriptive field plus the assignment state. The byte arrays go through
		/// IListExt.EqualsTo, while CompletedBlocks is compared with the == operator.
		/// </summary>
		public bool Equals(IContentInfo ak_Other)
		{
			return Ri == ak_Other.Ri 
				&& Size == ak_Other.Size 
				&& ChecksumType == ak_Other.ChecksumType 
				&& IListExt.EqualsTo(Checksum, ak_Other.Checksum)
				&& BlockSize == ak_Other.BlockSize 
				&& BlockChecksumType == ak_Other.BlockChecksumType 
				&& IListExt.EqualsTo(BlockChecksums, ak_Other.BlockChecksums)
				&& CompletedBlocks == ak_Other.CompletedBlocks
				&& FilePath == ak_Other.FilePath;
		}

		public override bool Equals(object ak_Object)
		{
			if (!(ak_Object is IContentInfo))
				return false;
			return Equals(ak_Object as IContentInfo);
		}

		public override int GetHashCode()
		{
			// Uses Ri alone; objects equal under Equals share Ri and therefore the hash.
			return Ri.GetHashCode();
		}

		#endregion
		#region Internal Methods

		/// <summary>
		/// Ceiling division: 10/4 gives 2, and since 2*4 != 10 it becomes 3, while 8/4 stays 2. The
		/// block size passed in must not be zero.
		/// </summary>
		static internal int CalculateBlockCount(Int64 al_Size, UInt32 aui_BlockSize)
		{
			int li_Count = (int)(al_Size / aui_BlockSize);
			if (li_Count * aui_BlockSize != al_Size)
				++li_Count;
			return li_Count;
		}

		#endregion
		#region Private Methods

		/// <summary>
		/// True when all of ak_Arr1 matches ak_Arr2 from ai_Arr2Index on; ak_Arr2 must hold that
		/// many bytes past the index.
		/// </summary>
		private static bool ArrayPartsEquals(byte[] ak_Arr1, byte[] ak_Arr2, int ai_Arr2Index)
		{
			for (int i=0; i!=ak_Arr1.Length; ++i)
				if (ak_Arr1[i] != ak_Arr2[ai_Arr2Index++])
					return false;
			return true;
		}

		#endregion
	}
}
