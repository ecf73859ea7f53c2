/*
 * Sends and reassembles a block-structured content body that moves in chunks of any size. Each
 * block travels as a 4-byte block id followed by the block's bytes, and a 4-byte id of -1 ends the
 * body. k_ContentBodySender reads the blocks flagged in a bit map from its stream and emits them
 * in ascending order. k_ContentBodyReceiver writes each incoming block at its id times the block
 * size in its stream, then checks it against that block's SHA-256 checksum. Both raise events per
 * block, and both expose RemainingBodyBytes as the count of bytes still pending.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Dralevio.Collections.Specialized;
using Dralevio.Common;


namespace Dralevio.Longinus.Common.ContentManagement {
    /// <summary>
    /// Parsing state carries across calls: ml_CurrentBlockId is null between blocks, holds a block
    /// id while that block's bytes arrive, and is -1 once the end marker has been read.
    /// </summary>
    public class k_ContentBodyReceiver {
        public k_ContentBodyReceiver(Stream ak_Stream, IContentInfo ak_ContentInfo) {
            mk_Stream = ak_Stream;
            mk_ContentInfo = ak_ContentInfo;

            ml_CurrentBlockId = null;
        }


        /// <summary>
        /// Example: BlockSize 1024 with 1000 bytes of the current block received gives 1024 - 1000
        /// + 4 = 28.
        /// </summary>
        public long RemainingBodyBytes {
            get {
                if (ml_CurrentBlockId != null && ml_CurrentBlockId == -1) {
                    return 0;
                } else if (ml_CurrentBlockId == null) {
                    return 4; //We need 4 bytes to determine if we are done
                }

                return CurrentBlockSize() - ml_DownloadedFromCurrent + 4; //+4 for block id
            }
        }


        /// <summary>
        /// A chunk may end anywhere, inside a block id or inside a block's data, and the state
        /// fields carry the position over to the next call.
        /// </summary>
        public void AppendBodyData(byte[] ak_DataChunk) {
            // Bytes of an incomplete block id left from the previous chunk are put in front of
            // this chunk, so the id is read from contiguous bytes.
            if (mk_BodyCache != null) {
                byte[] lk_TotalBytes = new byte[mk_BodyCache.Length + ak_DataChunk.Length];


                Buffer.BlockCopy(mk_BodyCache, 0, lk_TotalBytes, 0, mk_BodyCache.Length);
                Buffer.BlockCopy(ak_DataChunk, 0, lk_TotalBytes, mk_BodyCache.Length, ak_DataChunk.Length);
                mk_BodyCache = null;
                ak_DataChunk = lk_TotalBytes;
            }

            long li_CurPos = 0;


            while (li_CurPos < ak_DataChunk.Length) {
                // Fewer than 4 bytes where an id should start: they wait in mk_BodyCache until the
                // next chunk completes them. Example: a chunk ending with 3 bytes of an id stores
                // those 3 bytes and stops.
                if (ml_CurrentBlockId == null && ak_DataChunk.Length - li_CurPos < 4) {
                    mk_BodyCache = new byte[ak_DataChunk.Length - li_CurPos];
                    Buffer.BlockCopy(ak_DataChunk, (int)li_CurPos, mk_BodyCache, 0, mk_BodyCache.Length);
                    break;
                }

                if (ml_CurrentBlockId == null) //We need next block id
                {
                    // BitConverter reads the id in the machine's byte order, the same order the
                    // sender's BitConverter.GetBytes writes.
                    ml_CurrentBlockId = BitConverter.ToInt32(ak_DataChunk, (int)li_CurPos);

                    if (ml_CurrentBlockId == -1) //We are done
                    {
                        // Bytes after the end marker in this chunk are not processed.
                        break;
                    }

                    // An id outside 0 to BlockCount - 1 would place data outside the content, so
                    // it ends parsing with an exception.
                    if (ml_CurrentBlockId < 0 || ml_CurrentBlockId >= mk_ContentInfo.BlockCount) {
                        throw new InvalidDataException("Invalid block id " + ml_CurrentBlockId + " in content data.");
                    }

                    if (BlockChangedEvent != null) {
                        BlockChangedEvent(ml_CurrentBlockId.HasValue ? ml_CurrentBlockId.Value : -1,
                            e_BlockState.Started);
                    }

                    li_CurPos += 4;
                }

                // Bytes of the current block still missing; the last block may be shorter than
                // BlockSize, see CurrentBlockSize.
                long li_BlockBytes = CurrentBlockSize() - ml_DownloadedFromCurrent;

                // The chunk ends before the block does. Everything left is written at the block's
                // offset plus what was already received, and the block stays open. Example: block
                // 2, BlockSize 1024, 100 bytes in: writing starts at 2148.
                if (ak_DataChunk.Length - li_CurPos < li_BlockBytes) {
                    mk_Stream.Position = (ml_CurrentBlockId.HasValue ? ml_CurrentBlockId.Value : -1) * mk_ContentInfo.BlockSize +
                        ml_DownloadedFromCurrent;
                    mk_Stream.Write(ak_DataChunk, (int)li_CurPos, (int)(ak_DataChunk.Length - li_CurPos));
                    ml_DownloadedFromCurrent += ak_DataChunk.Length - li_CurPos;
                    li_CurPos = ak_DataChunk.Length;
                } else {
                    mk_Stream.Position = (ml_CurrentBlockId.HasValue ? ml_CurrentBlockId.Value : -1) * mk_ContentInfo.BlockSize +
                        ml_DownloadedFromCurrent;
                    mk_Stream.Write(ak_DataChunk, (int)li_CurPos, (int)li_BlockBytes);
                    ml_DownloadedFromCurrent += li_BlockBytes;

                    li_CurPos += li_BlockBytes;
                    // Must run before ml_CurrentBlockId is cleared, since FinishCurrentBlock uses
                    // it for the block offset, the block size and the checksum slot.
                    FinishCurrentBlock();

                    ml_CurrentBlockId = null;
                    ml_DownloadedFromCurrent = 0;
                }
            }
        }


        /// <summary>
        /// Each block is BlockSize long except the last, which holds Size modulo BlockSize, or a
        /// full BlockSize when that remainder is 0. Example: Size 2500, BlockSize 1024, BlockCount
        /// 3 gives a last block of 452 bytes.
        /// </summary>
        private long CurrentBlockSize() {
            if (ml_CurrentBlockId == mk_ContentInfo.BlockCount - 1) {
                long ll_LastBlockSize = mk_ContentInfo.Size % mk_ContentInfo.BlockSize;

                return ll_LastBlockSize == 0 ? mk_ContentInfo.BlockSize : ll_LastBlockSize;
            } else {
                return mk_ContentInfo.BlockSize;
            }
        }


        /// <summary>
        /// Hashes the finished block as it now stands in mk_Stream, not the bytes as received, and
        /// reports Completed or Failed through BlockChangedEvent.
        /// </summary>
        private void FinishCurrentBlock() {
            Stream lk_Stream = new k_PartialStream(mk_Stream, (ml_CurrentBlockId.HasValue ? ml_CurrentBlockId.Value : -1) *
                mk_ContentInfo.BlockSize, CurrentBlockSize());
            SHA256 lk_Hash = new SHA256Managed();
            byte[] lk_HashBytes = lk_Hash.ComputeHash(lk_Stream);

            bool lb_CheckSumOk = true;
            int li_ByteIndex = 0;


            // BlockChecksums is one flat array with HashSize / 8 bytes per block, 32 for SHA-256,
            // so block 3 compares against entries 96 to 127. Every byte is compared, and any
            // mismatch marks the block Failed.
            foreach (byte lb_1 in lk_HashBytes) {
                if (lb_1 !=
                    mk_ContentInfo.BlockChecksums[
                        (ml_CurrentBlockId.HasValue ? ml_CurrentBlockId.Value : -1) * (lk_Hash.HashSize / 8) + li_ByteIndex]) {
                    lb_CheckSumOk = false;
                }

                li_ByteIndex++;
            }

            if (BlockChangedEvent != null) {
                BlockChangedEvent(ml_CurrentBlockId.HasValue ? ml_CurrentBlockId.Value : -1, lb_CheckSumOk ? e_BlockState.Completed :
                    e_BlockState.Failed);
            }
        }


        private IContentInfo mk_ContentInfo;
        /// <summary>
        /// Holds the 1 to 3 bytes of a block id split across chunks; null when none are pending.
        /// </summary>
        private byte[] mk_BodyCache;
        private long? ml_CurrentBlockId;
        /// <summary>
        /// Bytes of the current block received so far; reset to 0 when a block completes.
        /// </summary>
        private long ml_DownloadedFromCurrent;
        private Stream mk_Stream;
        public event BlockChangedDelegate BlockChangedEvent;

        public delegate void BlockChangedDelegate(long ai_BlockId, e_BlockState ae_Result);

        public enum e_BlockState {
            Started = 0,
            Completed = 1,
            Failed = 2
        }
    }
}


namespace Dralevio.Longinus.Common.ContentManagement {
    /// <summary>
    /// Walks mk_BlockMap upward. mi_BlockIndex is the block being sent, equals mk_BlockMap.Length
    /// once every flagged block is out and only the end marker remains, and is -1 after the end
    /// marker has been returned.
    /// </summary>
    public class k_ContentBodySender {
        public k_ContentBodySender(Stream ak_Stream, long al_BlockSize, k_BitSet ak_BlockMap) {
            mk_Stream = ak_Stream;
            ml_BlockSize = al_BlockSize;
            mk_BlockMap = ak_BlockMap;
            // Positions the stream on the first flagged block. With no flag set, mi_BlockIndex
            // ends at the map length, and the first GetBodyData call returns only the end marker.
            AdvanceNextBlock();
        }


        public long RemainingBodyBytes {
            get {
                if (mi_BlockIndex == mk_BlockMap.Length) {
                    return 4; //This means we need to send 4 bytes to mark end of the content
                } else if (mi_BlockIndex == -1) {
                    return 0;
                } else {
                    // The 4 accounts for one block id or the end marker still to be sent.
                    return 4 + RemainingBlockBytes;
                }
            }
        }


        /// <summary>
        /// Skips unflagged blocks from mi_BlockIndex on, seeks to the first flagged one, and
        /// records where it ends and how long it is; the last block runs to the stream's end.
        /// Example: BlockSize 1024, three blocks, length 2500: block 2 starts at 2048 and is 452
        /// bytes.
        /// </summary>
        private bool AdvanceNextBlock() {
            while (mi_BlockIndex < mk_BlockMap.Length) {
                if (mk_BlockMap[mi_BlockIndex]) {
                    long ll_Pos = mi_BlockIndex * ml_BlockSize;

                    ml_BlockEndPosition = mi_BlockIndex != mk_BlockMap.Length - 1 ? ll_Pos + ml_BlockSize : mk_Stream.Length;
                    ml_CurrentBlockSize = mi_BlockIndex != mk_BlockMap.Length - 1 ? ml_BlockSize : mk_Stream.Length - ll_Pos;
                    mk_Stream.Seek(ll_Pos, SeekOrigin.Begin);
                    return true;
                }

                mi_BlockIndex++;
            }

            return false;
        }


        /// <summary>
        /// Total bytes GetBodyData yields for al_StreamLength: for each flagged block, 4 for its id
        /// plus its data, then 4 for the end marker. Example: BlockSize 1024, all three of three
        /// blocks flagged, length 2500: 4 + 2 * 1028 + 456 = 2516.
        /// </summary>
        public long CalculateContentLength(long al_StreamLength) {
            long ll_NeededBytes = 4; //The end mark


            for (int li_Index1 = 0; li_Index1 < mk_BlockMap.Length - 1; li_Index1++) {
                if (mk_BlockMap[li_Index1]) {
                    ll_NeededBytes += 4 + ml_BlockSize;
                }
            }

            if (mk_BlockMap[mk_BlockMap.Length - 1]) {
                ll_NeededBytes += 4 + (al_StreamLength - ml_BlockSize * (mk_BlockMap.Length - 1));
            }

            return ll_NeededBytes;
        }


        private long CurrentBlockSize {
            get { return ml_CurrentBlockSize; }
        }

        /// <summary>
        /// Returns the next piece of the body, at most al_MaxChunkSize bytes. A block's id precedes
        /// only its first piece, so a block larger than the limit spans several calls. After the
        /// end marker it returns an empty array.
        /// </summary>
        public byte[] GetBodyData(long al_MaxChunkSize) {
            if (RemainingBodyBytes == 0) {
                return new byte[0];
            }

            long ll_RemBlockBytes = RemainingBlockBytes;


            // All flagged blocks are sent: the index becomes -1, and its 4 bytes as an int form
            // the end marker the receiver looks for.
            if (mi_BlockIndex == mk_BlockMap.Length) {
                mi_BlockIndex = -1;
                return BitConverter.GetBytes(mi_BlockIndex);
            }

            // The stream is at a block start exactly when the remaining bytes equal the block
            // size, which is how a block's first piece is detected. At a block start
            // al_MaxChunkSize must be at least 4 to hold the id.
            byte[] lk_RetDat = new byte[Math.Min(ll_RemBlockBytes == CurrentBlockSize ? ll_RemBlockBytes + 4 : ll_RemBlockBytes,
                al_MaxChunkSize)];
            int li_BytesToRead = lk_RetDat.Length;
            int li_OffSet = 0;


            if (ll_RemBlockBytes == CurrentBlockSize) {
                Buffer.BlockCopy(BitConverter.GetBytes(mi_BlockIndex), 0, lk_RetDat, 0, 4);
                li_OffSet = 4;
                li_BytesToRead -= 4;
            }

            // A short read means the stream ended before the block did, and it is raised as an
            // exception.
            if (mk_Stream.Read(lk_RetDat, li_OffSet, li_BytesToRead) != li_BytesToRead) {
                throw new InvalidDataException("Invalid file data, could not read from file");
            }

            // The block is fully read. The event fires before mi_BlockIndex moves on, so it
            // reports the block just sent.
            if (RemainingBlockBytes == 0) {
                if (BlockSendEvent != null) {
                    BlockSendEvent(mi_BlockIndex);
                }

                mi_BlockIndex++;
                AdvanceNextBlock();
            }

            return lk_RetDat;
        }


        /// <summary>
        /// Derived from the stream's current position, so anything else that moves mk_Stream
        /// changes what is sent next.
        /// </summary>
        private long RemainingBlockBytes {
            get { return ml_BlockEndPosition - mk_Stream.Position; }
        }


        private k_BitSet mk_BlockMap;
        private int mi_BlockIndex;
        private long ml_BlockEndPosition;
        private long ml_BlockSize;
        private long ml_CurrentBlockSize;
        private Stream mk_Stream;
        public event BlockSendDelegate BlockSendEvent;

        public delegate void BlockSendDelegate(long ai_BlockId);
    }
}
