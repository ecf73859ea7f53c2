/*
 * Tests IO helpers of the common library: file checksums, sizes and architecture detection, path
 * joining and splitting with backslash separators, a stream that exposes a window of another
 * stream, and the XML round trip of a geographic address. The file test works in its own temporary
 * directory, which is removed in finally.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Dralevio.Common;
using Dralevio.Common.IO;
using Xunit;

namespace Tests
{
    public class IOTests
    {
        [Fact]
        public void File_ChecksumSizesAndArchitecture()
        {
            string ls_Dir = Path.Combine(Path.GetTempPath(), "io" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(ls_Dir, "sub"));
            try
            {
                string ls_File = Path.Combine(ls_Dir, "w.txt");
                File.WriteAllText(ls_File, "Wikipedia");
                File.WriteAllBytes(Path.Combine(ls_Dir, "sub", "z.bin"), new byte[6000]);
                Assert.Equal(0x11E60398u, k_File.CalcFileChecksum(ls_File));
                // Fixed expected checksums for the nine-byte text and for the 6000 zero bytes.
                Assert.Equal(0x1770_0001u, k_File.CalcFileChecksum(Path.Combine(ls_Dir, "sub", "z.bin")));
                // Truncates w.txt to 4 bytes.
                k_File.SetFileSize(ls_File, 4);
                Assert.Equal(4, k_File.GetFileSize(ls_File));
                // The 4 bytes of w.txt plus the 6000 of sub/z.bin; with false, subdirectories are
                // skipped and only the 4 remain.
                Assert.Equal(6004, k_File.CalcDirectorySize(ls_Dir));
                Assert.Equal(4, k_File.CalcDirectorySize(ls_Dir, false));

                e_ProcessorArchitecture le_Architecture;
                // A text file yields no architecture: the try form returns false and sets Unknown.
                Assert.False(k_File.TryGetFileArchitecture(ls_File, out le_Architecture));
                Assert.Equal(e_ProcessorArchitecture.Unknown, le_Architecture);
                Assert.Equal(e_ProcessorArchitecture.MSIL, k_File.GetFileArchitecture(typeof(k_File).Assembly.Location));
                // Resource string id 1 gives null for this assembly rather than throwing.
                Assert.Null(k_File.GetFileResourceString(typeof(k_File).Assembly.Location, 1));
            }
            finally
            {
                Directory.Delete(ls_Dir, true);
            }
        }

        [Fact]
        public void Path_CombineSplitAndRelative()
        {
            // Separators doubled at a join collapse to one: 'a\' and '\b' meet as a\b.
            Assert.Equal("a\\b\\c", k_Path.Combine("a\\", "\\b", "c"));
            // The overload that takes a char joins with that separator.
            Assert.Equal("a/b", k_Path.Combine('/', "a", "b"));
            Assert.Equal("c", k_Path.GetRelativePath("a\\b", "a\\b\\c"));
            Assert.Equal("", k_Path.GetRelativePath("a\\b", "a\\b"));
            // An unrelated base gives null.
            Assert.Null(k_Path.GetRelativePath("x", "a\\b"));
            // a\bc is not under a\b, even though its text starts with it.
            Assert.Null(k_Path.GetRelativePath("a\\b", "a\\bc"));
            string ls_Parent, ls_Name;
            k_Path.SplitWS("a\\b", out ls_Parent, out ls_Name);
            // SplitWS keeps the trailing separator on the parent; Split of a bare name gives an
            // empty parent and the name itself.
            Assert.Equal("a\\", ls_Parent);
            k_Path.Split("b", out ls_Parent, out ls_Name);
            Assert.Equal("", ls_Parent);
            Assert.Equal("b", ls_Name);
        }

        [Fact]
        public void PartialStream_ReadsAndWritesInsideItsWindow()
        {
            var lk_Base = new MemoryStream(Encoding.ASCII.GetBytes("0123456789"));
            // A window of 5 bytes starting at offset 2 of the base, so reads see '23456'.
            var lk_Part = new k_PartialStream(lk_Base, 2, 5);
            var lk_Buffer = new byte[10];
            Assert.Equal(5, lk_Part.Read(lk_Buffer, 0, 10));
            Assert.Equal("23456", Encoding.ASCII.GetString(lk_Buffer, 0, 5));
            // At the window's end a read returns 0, though the base has more bytes.
            Assert.Equal(0, lk_Part.Read(lk_Buffer, 0, 1));
            // End means the window's end: 5 - 2 = 3 inside the window, which is base offset 2 + 3
            // = 5.
            Assert.Equal(3, lk_Part.Seek(-2, SeekOrigin.End));
            lk_Part.Write(Encoding.ASCII.GetBytes("xyz"), 0, 3);
            // Only two of the three bytes fit before the window ends, so base bytes 5 and 6 become
            // x and y and z is dropped.
            Assert.Equal("01234xy789", Encoding.ASCII.GetString(lk_Base.ToArray()));
            Assert.Throws<IOException>(() => lk_Part.Seek(-1, SeekOrigin.Begin));
            // Seeking before the window throws IOException; a window of 5 at offset 8 would end at
            // 13, past the 10-byte base, so it is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new k_PartialStream(lk_Base, 8, 5));
        }

        [Fact]
        public void GeoAddress_XmlRoundTrip()
        {
            var lk_Address = new k_GeoAddress("CH", "ZH", "8000", "Zurich", "Main 1", "", new r_GeoCoordinates(47.37, 8.54));
            var lk_Text = new StringBuilder();
            using (XmlWriter lk_Writer = XmlWriter.Create(lk_Text))
            {
                lk_Writer.WriteStartElement("address");
                // ToXml writes inside an element that the caller opens and closes.
                lk_Address.ToXml(lk_Writer);
                lk_Writer.WriteEndElement();
            }
            using (XmlReader lk_Reader = XmlReader.Create(new StringReader(lk_Text.ToString())))
            {
                lk_Reader.ReadToFollowing("address");
                k_GeoAddress lk_Read = k_GeoAddress.FromXml(lk_Reader);
                Assert.Equal(lk_Address, lk_Read);
                Assert.Equal(8.54, lk_Read.Longitude);
                // FromXml starts on the address element and leaves the reader on its end element;
                // Longitude is the second coordinate, 8.54.
                Assert.Equal(XmlNodeType.EndElement, lk_Reader.NodeType);
            }
        }
    }
}
