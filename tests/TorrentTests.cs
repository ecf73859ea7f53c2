/*
 * Drives k_TorrentClient through a two-file torrent built in memory over 22 bytes written to a
 * temporary directory. The tests add the torrent, hash check the files, start, stop and remove it.
 * They also cover the errors for a relative save path, a duplicate add and a check of a running
 * torrent. xUnit creates a new instance per test, so each test gets its own directory, deleted in
 * Dispose. MakeTorrent also stores the bencoded info dictionary in mk_Info, which tests hash to
 * get the torrent's key, so MakeTorrent must run before that hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Dralevio.Longinus.Common.Torrent;
using Xunit;

namespace Tests
{
    public class TorrentTests : IDisposable
    {
        private readonly string ms_Dir = Path.Combine(Path.GetTempPath(), "torrent-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Byte i holds i*7, so the 22 bytes run from 0 to 147 and fit in a byte; a.bin gets the
        /// first 12 and b.bin the last 10.
        /// </summary>
        private readonly byte[] mk_Data = Enumerable.Range(0, 22).Select(li => (byte)(li * 7)).ToArray();
        private byte[] mk_Info;

        public TorrentTests()
        {
            Directory.CreateDirectory(ms_Dir);
            File.WriteAllBytes(Path.Combine(ms_Dir, "a.bin"), mk_Data.Take(12).ToArray());
            File.WriteAllBytes(Path.Combine(ms_Dir, "b.bin"), mk_Data.Skip(12).ToArray());
        }

        public void Dispose()
        {
            Directory.Delete(ms_Dir, true);
        }

        private static byte[] Ascii(string as_Text)
        {
            return Encoding.ASCII.GetBytes(as_Text);
        }

        /// <summary>
        /// A two-file torrent with 8-byte pieces: piece 1 spans both files, piece 2 lies in b.bin.
        /// </summary>
        private byte[] MakeTorrent()
        {
            byte[] lk_Pieces;
            using (var lk_Sha1 = SHA1.Create())
            {
                // With 8-byte pieces, 22 bytes make three pieces of 8, 8 and 6 bytes at offsets 0,
                // 8 and 16. Their 20-byte SHA-1 digests join into the 60 bytes the pieces key
                // announces below.
                lk_Pieces = Enumerable.Range(0, 3).SelectMany(li => lk_Sha1.ComputeHash(mk_Data, li * 8, Math.Min(8, 22 - li * 8))).ToArray();
            }
            // The bencoded info dictionary holds file lengths 12 and 10, piece length 8 and the
            // pieces string, whose length prefix must equal the digest bytes.
            mk_Info = Ascii("d5:filesld6:lengthi12e4:pathl5:a.binee" + "d6:lengthi10e4:pathl5:b.bineee"
                + "4:name4:data12:piece lengthi8e6:pieces60:").Concat(lk_Pieces).Concat(Ascii("e")).ToArray();
            // The info dictionary is wrapped in the outer dictionary together with an announce URL
            // on loopback port 1.
            return Ascii("d8:announce27:http://127.0.0.1:1/announce4:info").Concat(mk_Info).Concat(Ascii("e")).ToArray();
        }

        [Fact]
        public void ClientAddsHashChecksStartsStopsAndRemovesATorrent()
        {
            // Port 0 on loopback lets the system pick a free port, which NetworkPort then reports
            // as above zero.
            using (var lk_Client = new k_TorrentClient(new IPEndPoint(IPAddress.Loopback, 0), false, false, false))
            {
                var lk_States = new System.Collections.Generic.List<string>();
                lk_Client.TorrentStateChangedEvent += (ak_Sender, ak_Hash, ak_State) => lk_States.Add(ak_State.TorrentState);
                lk_Client.AddTorrent(MakeTorrent(), ms_Dir);
                string ls_Hash;
                using (var lk_Sha1 = SHA1.Create())
                {
                    // The client keys torrents by the Base64 of the SHA-1 of the info dictionary
                    // bytes.
                    ls_Hash = Convert.ToBase64String(lk_Sha1.ComputeHash(mk_Info));
                }
                Assert.True(lk_Client.HasTorrent(ls_Hash));
                Assert.True(lk_Client.NetworkPort > 0);

                lk_Client.CheckHash(ls_Hash, true, TimeSpan.FromSeconds(10));
                var lk_State = lk_Client.GetState(ls_Hash, 1000);
                // BitMap has one byte per piece, set to 1 where the data on disk matches that
                // piece's hash.
                Assert.Equal(new byte[] { 1, 1, 1 }, lk_State.BitMap);
                Assert.Equal("Stopped", lk_State.TorrentState);
                // A check of a stopped torrent raises Hashing and then Stopped, leaving the
                // torrent Stopped.
                Assert.Equal(new[] { "Hashing", "Stopped" }, lk_States);

                var lk_Changed = mk_Data.Skip(12).ToArray();
                // Byte 9 of b.bin is overall byte 21, in the last piece, so only piece 2 fails the
                // next check.
                lk_Changed[9] ^= 0xFF;
                File.WriteAllBytes(Path.Combine(ms_Dir, "b.bin"), lk_Changed);
                lk_Client.CheckHash(ls_Hash, true, TimeSpan.FromSeconds(10));
                lk_State = lk_Client.State.Single();
                Assert.Equal(new byte[] { 1, 1, 0 }, lk_State.BitMap);
                Assert.False(lk_State.Complete);

                Assert.True(lk_Client.StartTorrent(ls_Hash));
                Assert.Equal("Downloading", lk_Client.GetState(ls_Hash, 1000).TorrentState);
                Assert.True(lk_Client.StopTorrent(ls_Hash));
                Assert.True(lk_Client.RemoveTorrent(ls_Hash));
                Assert.False(lk_Client.HasTorrent(ls_Hash));
                Assert.Equal(0, lk_Client.TorrentCount);
            }
        }

        [Fact]
        public void ClientHashChecksAgainAfterACheckOfARunningTorrentFailed()
        {
            using (var lk_Client = new k_TorrentClient(new IPEndPoint(IPAddress.Loopback, 0), false, false, false))
            {
                lk_Client.AddTorrent(MakeTorrent(), ms_Dir);
                var ls_Hash = lk_Client.State.Single().InfoHash64;
                Assert.True(lk_Client.StartTorrent(ls_Hash));
                // Checking while the torrent runs throws InvalidOperationException; the lines
                // after show the torrent can still be stopped and checked again.
                Assert.Throws<InvalidOperationException>(() => lk_Client.CheckHash(ls_Hash, true, TimeSpan.FromSeconds(10)));
                Assert.True(lk_Client.StopTorrent(ls_Hash));

                // A zeroed b.bin breaks piece 1, which holds b.bin bytes 0 to 3, and piece 2.
                // Piece 0 lies wholly in a.bin and still matches.
                File.WriteAllBytes(Path.Combine(ms_Dir, "b.bin"), new byte[10]);
                lk_Client.CheckHash(ls_Hash, true, TimeSpan.FromSeconds(10));
                Assert.Equal(new byte[] { 1, 0, 0 }, lk_Client.GetState(ls_Hash, 1000).BitMap);
            }
        }

        [Fact]
        public void ClientRefusesARelativeSavePathAndTheSameTorrentTwice()
        {
            using (var lk_Client = new k_TorrentClient(new IPEndPoint(IPAddress.Loopback, 0), false, false, false))
            {
                // A relative save path throws ArgumentException and nothing is added.
                Assert.Throws<ArgumentException>(() => lk_Client.AddTorrent(MakeTorrent(), "relative"));
                lk_Client.AddTorrent(MakeTorrent(), ms_Dir);
                // Adding the same torrent a second time throws and leaves the count at one.
                Assert.ThrowsAny<Exception>(() => lk_Client.AddTorrent(MakeTorrent(), ms_Dir));
                Assert.Equal(1, lk_Client.TorrentCount);
            }
        }
    }
}
