/*
 * Describes one piece of content addressed by Ri: its size, its split into fixed-size blocks with
 * per-block checksums, a whole-content checksum, and a bit set of completed blocks. It also binds
 * the content to a file on disk through create, assign and release calls.
 */
using Dralevio.Collections.Specialized;

namespace Dralevio.Longinus.Common.ContentManagement
{
  public interface IContentInfo
  {
    string Ri { get; }
    long Size { get; }

    uint BlockSize { get; }
    int BlockCount { get; }

    e_ChecksumType BlockChecksumType { get; }
    byte[] BlockChecksums { get; }

    e_ChecksumType ChecksumType { get; }
    byte[] Checksum { get; }

    string FilePath { get; }
    k_BitSet CompletedBlocks { get; }
    long CompletedBlockCount { get; }
    long CompletedByteCount { get; }
    bool IsComplete { get; }

    void CreateFile(string as_FilePath, bool ab_SetFilePath, bool ab_ReserveSpace);
    void AssignFile(string as_FilePath, bool ab_SetFilePath);
    void ReleaseFile(bool ab_DeleteFile);
    bool IsAssigned { get; }
  }
}
