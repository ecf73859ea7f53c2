/*
 * Tests the file-system library against a temporary directory that each test instance creates with
 * a five-byte a.txt and deletes in Dispose. k_FileInfo is read from disk and round-tripped through
 * XmlSerializer. k_LocalFileSystem creates, copies, moves, lists and deletes files and
 * directories. k_LocalFileSystemHive maps virtual paths to and from a root and refuses paths
 * outside it, and an added property provider stores and reads a custom property.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Dralevio.Common.FileSystem;
using Xunit;

namespace Tests
{
    public class FileSystemTests : IDisposable
    {
        /// <summary>
        /// Platform separator, so the paths built below are native ones.
        /// </summary>
        private static readonly char Sep = Path.DirectorySeparatorChar;
        private readonly string ms_Root = Path.Combine(Path.GetTempPath(), "fs" + Guid.NewGuid().ToString("N"));

        public FileSystemTests()
        {
            Directory.CreateDirectory(ms_Root);
            File.WriteAllText(Path.Combine(ms_Root, "a.txt"), "hello");
        }

        public void Dispose()
        {
            Directory.Delete(ms_Root, true);
        }

        /// <summary>
        /// Full path of a name under the test root.
        /// </summary>
        private string P(string as_Name)
        {
            return Path.Combine(ms_Root, as_Name);
        }

        [Fact]
        public void FileInfo_ReadFromDisk_WithContentType_AndXmlRoundTrip()
        {
            k_FileInfo lk_Info = k_FileInfo.GetFromSystem(P("a.txt"));
            Assert.Equal("a.txt", lk_Info.Name);
            Assert.Equal(ms_Root, lk_Info.DirectoryName);
            Assert.True(lk_Info.IsFile && lk_Info.HasLastWriteTime && !lk_Info.HasChecksum);
            Assert.Equal(5, lk_Info.Length);
            // Five bytes from 'hello'; the content type follows the extension, with .txt giving
            // text/plain.
            Assert.Equal("text/plain", lk_Info.ContentType);
            // An extension with no known type falls back to application/octet-stream.
            Assert.Equal("application/octet-stream", new k_FileInfo(null, "x.unknownext").ContentType);

            // The plain read leaves the checksum out (HasChecksum is false); asking for
            // FileSystemMax among the properties fills it in.
            k_FileInfo lk_Full = k_FileInfo.GetFromSystem(P("a.txt"), new[] { e_FileProperty.Name, e_FileProperty.DirectoryName, e_FileProperty.Attributes, e_FileProperty.Length, e_FileProperty.FileSystemMax });
            Assert.Equal(0x062C0215u, lk_Full.Checksum);
            var lk_Serializer = new XmlSerializer(typeof(k_FileInfo));
            var lk_Writer = new StringWriter();
            lk_Serializer.Serialize(lk_Writer, lk_Full);
            // 103547413 is 0x062C0215 in decimal, so the serialized checksum attribute holds the
            // same value as a decimal number.
            Assert.Contains("checksum=\"103547413\"", lk_Writer.ToString());
            var lk_Back = (k_FileInfo)lk_Serializer.Deserialize(new StringReader(lk_Writer.ToString()));
            // The deserialized info equals the original, checksum included.
            Assert.Equal(lk_Full, lk_Back);
            // A path that does not exist throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => k_FileInfo.GetFromSystem(P("missing")));

            // A bare name is found in the current directory.
            string ls_Name = "fs" + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(ls_Name, "");
            // The file is removed in finally, so a failed assertion does not leave it in the
            // working directory.
            try { Assert.True(k_LocalFileSystem.Default.Exists(k_LocalFileSystem.Default.Get(ls_Name))); }
            finally { File.Delete(ls_Name); }
        }

        [Fact]
        public void LocalFileSystem_ListCreateCopyMoveDelete()
        {
            var lk_Fs = new k_LocalFileSystem();
            // A relative path is not absolute; a path under the temp root is.
            Assert.False(lk_Fs.IsPathAbsolute("a" + Sep + "b"));
            Assert.True(lk_Fs.IsPathAbsolute(P("a")));
            // Creates d and its child e in one call.
            lk_Fs.CreateDirectory(P("d" + Sep + "e"));
            Assert.True(lk_Fs.CreateFile(P("d" + Sep + "e" + Sep + "X.TXT")).IsFile);
            // CreateFile refuses an existing file with IOException.
            Assert.Throws<IOException>(() => lk_Fs.CreateFile(P("a.txt")));
            lk_Fs.CopyFile(P("a.txt"), P("d" + Sep + "a.txt.bak"), false);
            lk_Fs.CopyFile(P("a.txt"), P("d" + Sep + "b.txt"), false);
            Assert.Equal(5, lk_Fs.GetFileSize(P("d" + Sep + "b.txt")));

            var lk_Props = new[] { e_FileProperty.Name, e_FileProperty.DirectoryName };
            // Non-recursive search of d: *.txt does not match a.txt.bak, so only b.txt comes back.
            Assert.Equal(new[] { "b.txt" }, lk_Fs.SearchChildren(P("d"), lk_Props, false, "*.txt", 0, null).Select(f => f.Name));
            // The recursive search filters by pattern on whole names, case-insensitively.
            Assert.Equal(new[] { "b.txt", "X.TXT" }, lk_Fs.SearchChildren(P("d"), lk_Props, true, "*.txt", 0, null).Select(f => f.Name).OrderBy(n => n));
            // With these flags only the directory e is listed, not the two files in d.
            Assert.Equal(new[] { "e" }, lk_Fs.GetChildren(P("d"), lk_Props, false, true, false, false).Select(f => f.Name));

            lk_Fs.CopyDirectory(P("d"), P("c"), false);
            Assert.True(lk_Fs.FileExists(P("c" + Sep + "e" + Sep + "X.TXT")));
            // The copy c holds a.txt.bak and b.txt at five bytes each, plus X.TXT, which adds
            // nothing, making 10.
            Assert.Equal(10, lk_Fs.CalcDirectorySize(P("c")));
            // Copying onto the existing c throws, and so does the try variant when it is given no
            // callbacks.
            Assert.Throws<IOException>(() => lk_Fs.CopyDirectory(P("d"), P("c"), false));
            Assert.Throws<IOException>(() => lk_Fs.TryCopyMoveDirectory(P("d"), P("c"), false, true, null, null, null, null));
            int li_Moved = 0;
            // The callback always returns true; the count asserted below matches the five entries
            // of d's tree, counting d itself: d, e, X.TXT, a.txt.bak and b.txt.
            Assert.True(lk_Fs.TryCopyMoveDirectory(P("d"), P("m"), false, true, null, (fs, src, dst, item, arg) => ++li_Moved > 0, null, null));
            Assert.Equal(5, li_Moved);
            Assert.False(lk_Fs.DirectoryExists(P("d")));
            lk_Fs.MoveFile(P("m" + Sep + "b.txt"), P("b.txt"), false);
            // Moving b.txt out of m leaves only the five bytes of a.txt.bak.
            Assert.Equal(5, lk_Fs.CalcDirectorySize(P("m")));

            lk_Fs.SetAttributes(P("c" + Sep + "e" + Sep + "X.TXT"), FileAttributes.ReadOnly);
            // X.TXT was made read-only first, and the recursive delete still removes c.
            lk_Fs.DeleteDirectory(P("c"), true);
            // A missing path gives the NonExistingAttributes value rather than throwing.
            Assert.Equal(k_LocalFileSystem.NonExistingAttributes, lk_Fs.GetAttributes(P("c")));
            // With null callbacks the recursive try-delete removes m and returns true.
            Assert.True(lk_Fs.TryDeleteDirectoryRecursively(P("m"), null, null, null, null));
            Assert.False(lk_Fs.Exists(P("m")));
            // A hidden file is left out even when it has another attribute too.
            File.WriteAllText(P(".h"), "");
            lk_Fs.SetAttributes(P(".h"), FileAttributes.ReadOnly);
            // The root now holds a.txt, the b.txt moved in above and .h; this listing must give
            // only the first two.
            Assert.Equal(new[] { "a.txt", "b.txt" }, lk_Fs.GetChildren(ms_Root, lk_Props, false, false, true, false).Select(f => f.Name).OrderBy(n => n));
        }

        [Fact]
        public void Hive_MapsPathsBelowItsRoot_AndRefusesEscapes()
        {
            // Root given with a trailing separator.
            var lk_Hive = new k_LocalFileSystemHive(ms_Root + Sep);
            Assert.Equal(P("a.txt"), lk_Hive.GetPhysicalPath(Sep + "a.txt"));
            // The leading separator is optional on the virtual side, and the mapped path of a.txt
            // starts with one.
            Assert.Equal(P("a.txt"), lk_Hive.GetPhysicalPath("a.txt"));
            Assert.Equal(Sep + "a.txt", lk_Hive.GetMappedPath(P("a.txt")));
            Assert.Equal(5, lk_Hive.Get("a.txt").Length);
            Assert.Throws<UnauthorizedAccessException>(() => lk_Hive.GetPhysicalPath(".." + Sep + "x"));
            // A path that climbs above the root once .. is resolved is refused, including
            // sub/../../x, which ends one level above the root.
            Assert.Throws<UnauthorizedAccessException>(() => lk_Hive.GetPhysicalPath("sub" + Sep + ".." + Sep + ".." + Sep + "x"));
            // A drive-qualified path is refused too.
            Assert.Throws<UnauthorizedAccessException>(() => lk_Hive.GetPhysicalPath("C:" + Sep + "x"));
            // Mapping back a physical path outside the root, here the root's parent, is refused.
            Assert.Throws<UnauthorizedAccessException>(() => lk_Hive.GetMappedPath(Path.GetTempPath()));
        }

        [Fact]
        public void Hive_ComparesItsRootExactlyOnLinux_AndRefusesASibling()
        {
            // Root given without a trailing separator.
            var lk_Hive = new k_LocalFileSystemHive(P("hive"));
            // The case differs, so the absolute path is not taken as lying under the root and is
            // appended to it as a virtual path: a root of <tmp>/hive and an input of
            // <tmp>/HIVE/secret.txt give <tmp>/hive<tmp>/HIVE/secret.txt, which is still below the
            // root.
            Assert.Equal(P("hive") + P("HIVE" + Sep + "secret.txt"), lk_Hive.GetPhysicalPath(P("HIVE" + Sep + "secret.txt")));
            // hive2 starts with the text of the root but is a sibling directory, so mapping it
            // back is refused.
            Assert.Throws<UnauthorizedAccessException>(() => lk_Hive.GetMappedPath(P("hive2" + Sep + "x")));
        }

        [Fact]
        public void CustomProperties_SavedBesideTheFile_AndReadBack()
        {
            // Property id cast from a number, then set and read like the named ones.
            const e_FileProperty Custom = (e_FileProperty)70;
            var lk_Fs = new k_LocalFileSystem();
            lk_Fs.ExtendedPropertyProviders.Add(new CustomPropertyProvider(lk_Fs));
            k_FileInfo lk_Info = lk_Fs.Get(P("a.txt"));
            lk_Info.Set(Custom, "blue");
            lk_Fs.Update(lk_Info, new[] { Custom });

            k_FileInfo lk_Read = lk_Fs.Get(P("a.txt"), new[] { e_FileProperty.Name, e_FileProperty.DirectoryName, Custom });
            Assert.Equal("blue", lk_Read.Get<string>(Custom));
            // A file system without the provider returns an info that lacks the property, so the
            // stored value is only reached through the provider.
            Assert.False(new k_LocalFileSystem().Get(P("a.txt"), new[] { e_FileProperty.Name, e_FileProperty.DirectoryName, Custom }).Has(Custom));
        }
    }
}
