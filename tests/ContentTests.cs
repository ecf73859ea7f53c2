/*
 * Exercises content management: per-block checksums of a file, content records kept in an SQLite
 * catalogue with a storage directory, and file bodies moved block by block from a sender to a
 * receiver. xUnit builds a new instance for each test, so every test gets its own temporary
 * directory from the constructor, and Dispose deletes it. The files written are 2 * 4096 + 2 bytes
 * long. With a 4096-byte block size that gives three blocks, the last only 2 bytes long, so each
 * test also covers a short last block.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Dralevio.Collections.Specialized;
using Dralevio.Common.Components;
using Dralevio.Longinus.Common.ContentManagement;
using Xunit;

namespace Tests
{
    public class ContentTests : IDisposable
    {
        /// <summary>
        /// Must stay equal to the literal 4096 used in WriteFile's default size and in the Take(2 *
        /// 4096) below, or the block counts the tests expect no longer hold.
        /// </summary>
        private const uint BlockSize = 4096;
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets its own
        /// directory and tests running in parallel cannot share files.
        /// </summary>
        private readonly string ms_Dir = Path.Combine(Path.GetTempPath(), "ContentTests-" + Guid.NewGuid().ToString("N"));

        public ContentTests()
        {
            Directory.CreateDirectory(ms_Dir);
        }

        public void Dispose()
        {
            // Deletes recursively because tests create subdirectories such as "store" as well as
            // database files.
            Directory.Delete(ms_Dir, true);
        }

        /// <summary>Two full blocks and a 2-byte last block.</summary>
        private string WriteFile(string as_Name, int ai_Size = 2 * 4096 + 2)
        {
            string ls_Path = Path.Combine(ms_Dir, as_Name);
            // Byte i holds i * 7 truncated to 8 bits: for example, index 37 gives 259, stored as
            // 3. Neighbouring bytes differ, so flipping any one byte changes the checksum of its
            // block.
            File.WriteAllBytes(ls_Path, Enumerable.Range(0, ai_Size).Select(i => (byte)(i * 7)).ToArray());
            return ls_Path;
        }

        [Fact]
        public void SQLiteCatalogueAddsGetsSavesCreatesAndRemoves()
        {
            string ls_Storage = Path.Combine(ms_Dir, "store");
            string ls_Db = Path.Combine(ms_Dir, "content.db");
            // The using block disposes the manager before the database file is opened again
            // directly below.
            using (var lk_Manager = new k_SQLiteContentManager(k_SQLiteContentManager.MakeConnectionString(ls_Db), ls_Storage))
            {
                // Registers the written file under the name "src.bin" with checksums computed over
                // 4096-byte blocks. TryGet must return the same checksums and report the record as
                // complete.
                IContentInfo lk_Added = lk_Manager.AddFile("src.bin", WriteFile("src.bin"), BlockSize);
                IContentInfo lk_Got;
                Assert.True(lk_Manager.TryGet("src.bin", out lk_Got));
                Assert.Equal(lk_Added.Checksum, lk_Got.Checksum);
                Assert.Equal(lk_Added.BlockChecksums, lk_Got.BlockChecksums);
                Assert.True(lk_Got.IsComplete);

                // Creates a record that has the source's size and checksums but no data of its
                // own, as happens when content is about to be fetched.
                lk_Manager.Add(new k_ContentInfo("copy.bin", lk_Added.Size, BlockSize, lk_Added.BlockChecksumType, lk_Added.BlockChecksums,
                    lk_Added.ChecksumType, lk_Added.Checksum, null, null));
                // CreateFile allocates a file of the full size in storage. No block counts as
                // completed yet.
                IContentInfo lk_Created = lk_Manager.CreateFile("copy.bin", true);
                string ls_CopyPath = lk_Manager.ResolveFilePath("copy.bin");
                Assert.Equal(lk_Added.Size, new FileInfo(ls_CopyPath).Length);
                Assert.Equal(0, lk_Created.CompletedBlockCount);

                // Only the in-memory state changes here. SaveState writes it to the catalogue, and
                // the TryGet that follows reads back exactly [false, true, false].
                lk_Created.CompletedBlocks.Set(1, true);
                lk_Manager.SaveState(lk_Created);
                Assert.True(lk_Manager.TryGet("copy.bin", out lk_Got));
                Assert.Equal(new[] { false, true, false }, lk_Got.CompletedBlocks.ToArray<bool>());
                Assert.Equal(ls_CopyPath, lk_Got.FilePath);

                // Remove also deletes the backing file and leaves the other record untouched.
                Assert.True(lk_Manager.Remove("copy.bin"));
                Assert.False(File.Exists(ls_CopyPath));
                Assert.False(lk_Manager.Contains("copy.bin"));
                Assert.True(lk_Manager.Contains("src.bin"));
            }

            using (var lk_Connection = new SQLiteConnection("Data Source=" + ls_Db))
            {
                lk_Connection.Open();
                var lk_Command = lk_Connection.CreateCommand();
                lk_Command.CommandText = "PRAGMA auto_vacuum";
                Assert.Equal(1L, Convert.ToInt64(lk_Command.ExecuteScalar()));
            }
        }

        [Fact]
        public void ContentInfoVerifiesAPartialFileBlockByBlockAndRefusesAChangedBlock()
        {
            // This constructor hashes an existing file. The 8194-byte file gives 3 blocks, each
            // with a 32-byte checksum, plus one 64-byte checksum over the whole file.
            var lk_Source = new k_ContentInfo("src.bin", WriteFile("src.bin"), BlockSize);
            Assert.Equal(3, lk_Source.BlockCount);
            Assert.Equal(3 * 32, lk_Source.BlockChecksums.Length);
            Assert.Equal(64, lk_Source.Checksum.Length);

            // Block 0 changed, block 1 intact, block 2 missing.
            byte[] lk_Partial = File.ReadAllBytes(lk_Source.FilePath).Take(2 * 4096).ToArray();
            // Truncating to 8192 bytes removes block 2 entirely. Flipping byte 10 corrupts block 0
            // and leaves block 1 intact.
            lk_Partial[10] ^= 0xFF;
            string ls_PartialPath = Path.Combine(ms_Dir, "partial.bin");
            File.WriteAllBytes(ls_PartialPath, lk_Partial);

            var lk_Info = new k_ContentInfo("partial.bin", lk_Source.Size, BlockSize, lk_Source.BlockChecksumType, lk_Source.BlockChecksums,
                lk_Source.ChecksumType, lk_Source.Checksum, null, null);
            // Assigning the file with true checks the data on disk against the expected block
            // checksums. Only block 1 matches, so the completed byte count is one block, 4096.
            lk_Info.AssignFile(ls_PartialPath, true);
            Assert.Equal(new[] { false, true, false }, lk_Info.CompletedBlocks.ToArray<bool>());
            Assert.Equal(4096, lk_Info.CompletedByteCount);

            // ReleaseFile(true) detaches the record and deletes its file, but the expected
            // checksums stay in the record.
            lk_Info.ReleaseFile(true);
            Assert.False(lk_Info.IsAssigned);
            Assert.False(File.Exists(ls_PartialPath));
            Assert.Equal(lk_Source.BlockChecksums, lk_Info.BlockChecksums);
        }

        /// <summary>
        /// Pulls the body in chunks of at most 1000 bytes. When ab_WithEndMark is false it stops
        /// with 4 bytes still unsent, so that output can be followed by another sender's output as
        /// one continuous stream.
        /// </summary>
        private static List<byte[]> Send(k_ContentBodySender ak_Sender, bool ab_WithEndMark)
        {
            var lk_Chunks = new List<byte[]>();
            while (ak_Sender.RemainingBodyBytes > (ab_WithEndMark ? 0 : 4))
                lk_Chunks.Add(ak_Sender.GetBodyData(1000));
            return lk_Chunks;
        }

        [Fact]
        public void SenderAndReceiverMoveBlocksOutOfOrderWithAShortLastBlock()
        {
            var lk_Info = new k_ContentInfo("src.bin", WriteFile("src.bin"), BlockSize);
            byte[] lk_Source = File.ReadAllBytes(lk_Info.FilePath);
            var lk_Chunks = new List<byte[]>();
            long ll_Length;
            using (var lk_File = File.OpenRead(lk_Info.FilePath))
            {
                var lk_Map = new k_BitSet(3);
                lk_Map.Set(2, true);
                // The first sender sends only block 2 and leaves off its last 4 bytes. The
                // receiver therefore sees block 2, then blocks 0 and 1 from the second sender,
                // with no break between them.
                lk_Chunks.AddRange(Send(new k_ContentBodySender(lk_File, BlockSize, lk_Map), false));
                var lk_Sender = new k_ContentBodySender(lk_File, BlockSize, new k_BitSet(new[] { true, true, false }));
                // The length announced in advance must equal the bytes the second sender actually
                // produces, which the assertion below checks.
                ll_Length = lk_Sender.CalculateContentLength(lk_File.Length);
                var lk_Rest = Send(lk_Sender, true);
                Assert.Equal(ll_Length, lk_Rest.Sum(ak_Chunk => ak_Chunk.Length));
                lk_Chunks.AddRange(lk_Rest);
            }

            var lk_Target = new MemoryStream();
            var lk_Receiver = new k_ContentBodyReceiver(lk_Target, lk_Info);
            var lk_Completed = new List<long>();
            lk_Receiver.BlockChangedEvent += (al_Id, ae_State) =>
            {
                if (ae_State == k_ContentBodyReceiver.e_BlockState.Completed) lk_Completed.Add(al_Id);
            };
            foreach (byte[] lk_Chunk in lk_Chunks)
                lk_Receiver.AppendBodyData(lk_Chunk);

            // Blocks complete in the order they were sent (2, 0, 1), not in file order. Each block
            // is still written at its own offset, so the target ends up identical to the source.
            Assert.Equal(new long[] { 2, 0, 1 }, lk_Completed);
            Assert.Equal(0, lk_Receiver.RemainingBodyBytes);
            Assert.Equal(lk_Source, lk_Target.ToArray());
        }

        [Fact]
        public void ReceiverFlagsACorruptedBlock()
        {
            var lk_Info = new k_ContentInfo("src.bin", WriteFile("src.bin"), BlockSize);
            List<byte[]> lk_Chunks;
            using (var lk_File = File.OpenRead(lk_Info.FilePath))
                lk_Chunks = Send(new k_ContentBodySender(lk_File, BlockSize, new k_BitSet(3, true)), true);
            // Chunk 0 holds body bytes 0 to 999, so byte 100 of chunk 1 is body byte 1100.
            lk_Chunks[1][100] ^= 0xFF; // inside block 0

            var lk_States = new Dictionary<long, k_ContentBodyReceiver.e_BlockState>();
            var lk_Receiver = new k_ContentBodyReceiver(new MemoryStream(), lk_Info);
            // The dictionary keeps only the last state reported for each block.
            lk_Receiver.BlockChangedEvent += (al_Id, ae_State) => lk_States[al_Id] = ae_State;
            foreach (byte[] lk_Chunk in lk_Chunks)
                lk_Receiver.AppendBodyData(lk_Chunk);

            // One corrupted block is reported as Failed without stopping the blocks after it from
            // completing.
            Assert.Equal(k_ContentBodyReceiver.e_BlockState.Failed, lk_States[0]);
            Assert.Equal(k_ContentBodyReceiver.e_BlockState.Completed, lk_States[1]);
            Assert.Equal(k_ContentBodyReceiver.e_BlockState.Completed, lk_States[2]);
        }

        [Fact]
        public void ComponentLoadedFromALoaderConfigServesASQLiteContentManager()
        {
            string ls_Storage = Path.Combine(ms_Dir, "store");
            var lk_Loader = new k_ComponentLoader(null, new k_GlobalServiceTable());
            // Declares one component by its assembly-qualified type name, with the database path
            // and storage directory as arguments, and a set "Main" that contains it.
            lk_Loader.LoadConfiguration(new StringReader(
                "<Loader.config xmlns='http://schemas.dralevio.com/Pcf/LoaderConfig/2006'><Components>" +
                "<Component Id='Content' Type='" + typeof(k_DbContentManagerComponent).AssemblyQualifiedName + "'><Arguments>" +
                "<ContentDbFullName>" + Path.Combine(ms_Dir, "c.db") + "</ContentDbFullName><StorageDirectory>" + ls_Storage +
                "</StorageDirectory></Arguments></Component></Components>" +
                "<ComponentSets><Set Id='Main'><Add Components='Content'/></Set></ComponentSets></Loader.config>"));
            lk_Loader.ActivateSet("Main");
            // Single() fails unless exactly one component is active in the set.
            IComponent lk_Component = lk_Loader.GetActiveComponents("Main", false).Single();
            var lk_Manager = (IContentManager)lk_Component.FindService(typeof(IContentManager));
            lk_Manager.AddFile("a.bin", WriteFile("a.bin", 10), BlockSize);
            Assert.True(lk_Manager.Contains("a.bin"));
            // AddFile stores content under the storage directory using the content name as the
            // file name.
            Assert.Equal(Path.Combine(ls_Storage, "a.bin"), lk_Manager.ResolveFilePath("a.bin"));

            // Leaving the set disposes the component, which closes the database.
            lk_Loader.ActivateSet("WellKnownSet::Null");
            // ThrowsAny passes for any exception type, so this only checks that the manager can no
            // longer be used.
            Assert.ThrowsAny<Exception>(() => lk_Manager.Contains("a.bin"));
        }
    }
}
