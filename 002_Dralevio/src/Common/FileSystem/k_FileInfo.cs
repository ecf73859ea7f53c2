namespace Dralevio.Common.FileSystem {
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Dralevio.Collections.Generic;

    using SDC = System.Drawing;

    /// <summary>
    /// The concrete implementation of IFileInfo
    /// </summary>
    [System.Serializable]
    [XmlRoot("file")]
    public class k_FileInfo : IFileInfo, IFileItem, IXmlSerializable, System.IEquatable<IFileInfo> {
        /// <summary>
        /// This is a pointer to the default local file system
        /// </summary>
        public static IFileSystem DefaultFileSystem = k_LocalFileSystem.Default;
        // this is the lower range of the file system specific meta-data indexes
        private const e_FileProperty AdvMin = e_FileProperty.FileSystemMax;
        // this is a combination of the masks of all of our extended properties - note that it is possible that FileSystemMask itself contains bits from this range
        // if Checksum, Arch or VersionINfoMask are changed, this also needs to be updated
        private const e_FilePropertyMask AdvMask = e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.ExtendedMask | e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture;
        // these are our standard properties - the most common ones (name, directory, attribs, size, time(s))
        private string ms_Name;
        /// <summary>
        /// Stored with any trailing separator removed, so every writer must go through the
        /// DirectoryName setter or SetStd rather than assign this field directly.
        /// </summary>
        private string ms_DirectoryName;
        /// <summary>
        /// Only meaningful while the Attributes bit is set in mr_Indexes; the Is* getters check
        /// HasAttributes first for that reason.
        /// </summary>
        private FileAttributes me_Attributes;
        private System.DateTime mr_LastWriteTimeUtc;
        private System.DateTime mr_CreationTimeUtc;
        private System.DateTime mr_LastAccessTimeUtc;
        /// <summary>
        /// A value of zero is a real length only when the Length bit is set; use HasLength to tell
        /// it apart from unset.
        /// </summary>
        private long ml_Length;
        // these are all of our StandardMask and AdvMask values
        private r_FileProperties mr_Indexes;
        // this is used to store all of our extended properties. It is alloc'd lazily, the first time that someone adds an advanced file property
        private k_ListDictionary<e_FileProperty, object> mk_AdvProperties;

        // we don't want Type and ContentType to reside in our properties - so we treat both of them as the Name property
        // we need to do this anywhere we interact with our Indexes - otherwise it gets unwieldy
        private static e_FileProperty FilterTypeContentType(e_FileProperty ae_Property) {
            // yes flags, but we wnt to quantify all possible properties and this makes it clear
            switch (ae_Property) {
            // Every property except Type and ContentType maps to itself, so bit lookups for
            // ordinary properties are unchanged.
            default:
                return ae_Property;

            // Type and ContentType are derived from the name, so "has Type" or "has ContentType"
            // means the Name bit is set.
            case e_FileProperty.Type:
            case e_FileProperty.ContentType:
                return e_FileProperty.Name;
            }
        }
        /// <summary>
        /// Determines if two FileInfo objects are equal
        /// </summary>
        /// <param name="ak_A">lhs side</param>
        /// <param name="ak_B">rhs side</param>
        /// <returns>true is the objects are equal and false if they are not</returns>
        public static bool operator ==(k_FileInfo ak_A, k_FileInfo ak_B) {
            // The object casts stop this operator from calling itself again; a null left side is
            // equal only to a null right side.
            if ((object)ak_A == null) {
                return (object)ak_B == null;
            }
            else {
                // Equality against the right side, including null, is decided by
                // Equals(IFileInfo).
                return ak_A.Equals(ak_B);
            }
        }
        /// <summary>
        /// Determines if two FileInfo objects are not equal
        /// </summary>
        /// <param name="ak_A">lhs side</param>
        /// <param name="ak_B">rhs side</param>
        /// <returns>true is the objects do not equal and false if they do</returns>
        public static bool operator !=(k_FileInfo ak_A, k_FileInfo ak_B) {
            // Negates == so the null handling stays the same for both operators.
            return !(ak_A == ak_B);
        }
        /// <summary>
        /// Creates a new directory
        /// </summary>
        public static k_FileInfo NewDirectory(string as_DirectoryName, string as_Name) {
            return new k_FileInfo(as_DirectoryName, as_Name, FileAttributes.Directory);
        }
        /// <summary>
        /// Creates a new "pure" file
        /// </summary>
        public static k_FileInfo NewFile(string as_DirectoryName, string as_Name) {
            return new k_FileInfo(as_DirectoryName, as_Name, FileAttributes.Normal);
        }
        /// <summary>
        /// Gets the file information from the file system
        /// </summary>
        /// <param name="as_Path">the path to the file to retrieve</param>
        /// <returns>the file</returns>
        public static k_FileInfo GetFromSystem(string as_Path) {
            // Always reads through the local file system, not DefaultFileSystem, even if
            // DefaultFileSystem has been reassigned.
            return k_LocalFileSystem.Default.Get(as_Path);
        }
        /// <summary>
        /// Gets the file information from the file system - and loads the supplied properties
        /// </summary>
        /// <param name="as_Path">the path to the file to retrieve</param>
        /// <param name="ak_Properties">the properties whose values should be loaded</param>
        public static k_FileInfo GetFromSystem(string as_Path, IEnumerable<e_FileProperty> ak_Properties) {
            return k_LocalFileSystem.Default.Get(as_Path, ak_Properties);
        }

        /// <summary>
        /// Initializes a new instance of the k_FileInfo class
        /// </summary>
        public k_FileInfo() {
        }
        /// <summary>
        /// Initializes a new instance of the k_FileInfo class
        /// </summary>
        /// <param name="as_DirectoryName">the directory name</param>
        /// <param name="as_Name">the name of the file</param>
        public k_FileInfo(string as_DirectoryName, string as_Name) {
            // A null argument leaves the property unset, which is not the same as setting it to
            // null: the index bit stays clear.
            if (as_DirectoryName != null) {
                DirectoryName = as_DirectoryName;
            }
            if (as_Name != null) {
                Name = as_Name;
            }
        }
        /// <summary>
        /// Initializes a new instance of the k_FileInfo class
        /// </summary>
        /// <param name="as_DirectoryName">the directory name</param>
        /// <param name="as_Name">the name of the file</param>
        /// <param name="ae_Attributes">the type of the file</param>
        public k_FileInfo(string as_DirectoryName, string as_Name, FileAttributes ae_Attributes) {
            // Null names and a zero attribute value leave their bits clear, so the object can
            // still report IsEmpty.
            if (as_DirectoryName != null) {
                DirectoryName = as_DirectoryName;
            }
            if (as_Name != null) {
                Name = as_Name;
            }
            // Zero attributes are treated as "not given"; neither IsFile nor IsDirectory can be
            // true until Attributes is set.
            if (ae_Attributes != default(FileAttributes)) {
                Attributes = ae_Attributes;
            }
        }

        /// <summary>
        /// Initializes a new instance of the k_FileInfo class
        /// </summary>
        /// <param name="ak_FileSystemInfo">a windows file or directory info</param>
        /// <param name="ae_Properties">the properties that should be loaded</param>
        public k_FileInfo(FileSystemInfo ak_FileSystemInfo, e_FilePropertyMask ae_Properties) {
            // we don't want the filesystem to have to be able to work with FileInfo elements that aren't the default type - so we can't pass
            // a FileSystemInfo directly to LoadFileInfo since it needs an IFileInfo - so we have to wrap it in our item and pass that in
            k_LocalFilePropertyProvider.Default.Load(this, new r_FileSystemItem(ak_FileSystemInfo), ae_Properties);
        }

        // this is our accessor to retrieve the value of one of our standard properties
        private bool TryGetStd(e_FileProperty ae_Property, out object ak_Value) {
            // A field holding its default value is returned only when its bit is set, so unset and
            // default can be told apart.
            if (mr_Indexes.Contains(ae_Property)) {
                // the order of these is by expected order of chance for use
                switch (ae_Property) {
                case e_FileProperty.Name:
                    ak_Value = ms_Name;
                    break;

                case e_FileProperty.DirectoryName:
                    ak_Value = ms_DirectoryName;
                    break;

                case e_FileProperty.Attributes:
                    ak_Value = me_Attributes;
                    break;

                case e_FileProperty.LastWriteTime:
                    ak_Value = mr_LastWriteTimeUtc;
                    break;

                case e_FileProperty.CreationTime:
                    ak_Value = mr_CreationTimeUtc;
                    break;

                case e_FileProperty.LastAccessTime:
                    ak_Value = mr_LastAccessTimeUtc;
                    break;

                case e_FileProperty.Length:
                    ak_Value = ml_Length;
                    break;

                // Any standard-range property without a backing field lands here and reports as
                // missing, even if its bit is set.
                default:
                    // this isn't an index so we can't handle it
                    ak_Value = null;
                    return false;
                }
                return true;
            }
            else {
                // this value wasn't set
                ak_Value = null;
                return false;
            }
        }
        // this is our accessor to retrieve the value of one of our advanced properties
        private bool TryGetAdv(e_FileProperty ae_Property, out object ak_Value) {
            switch (ae_Property) {
                // these are special cases - because they are derived values - we don't want to store this information, but it's useful to be able to manipulate it
            case e_FileProperty.Type:
                // Type and ContentType are computed from the name on every call, never stored, and
                // count as present only when they compute to non-null.
                ak_Value = Type;
                return ak_Value != null;

            case e_FileProperty.ContentType:
                ak_Value = ContentType;
                return ak_Value != null;
            }
            // The dictionary is created on the first SetAdv, so null here just means no advanced
            // property was ever set.
            if (mk_AdvProperties != null) {
                return mk_AdvProperties.TryGetValue(ae_Property, out ak_Value);

            }
            else {
                ak_Value = null;
                return false;
            }
        }
        // this is our accessor to retrieve the typed value of one of our properties
        private T GetAdv<T>(e_FileProperty ae_Property) {
            // Any failure, such as a missing key or a value of the wrong type, falls through to
            // the catch and returns default(T) instead of throwing.
            try {
                switch (ae_Property) {
                    // these are special cases - because they are derived values - we don't want to store this information, but it's useful to be able to manipulate it
                case e_FileProperty.Type:
                    return (T)(object)Type;

                case e_FileProperty.ContentType:
                    return (T)(object)ContentType;
                }
                if (mk_AdvProperties == null) {
                    return default(T);
                }
                else {
                    // The indexer throws on a missing key; the catch below turns that into
                    // default(T).
                    return (T)mk_AdvProperties[ae_Property];
                }
            }
            catch {
                return default(T);
            }
        }

        // this is our mutator to assign the value of one of our standard properties
        private void SetStd(e_FileProperty ae_Property, object ak_Value) {
            // The bit is set before the switch, so a property with no matching case is still
            // marked present even though nothing is stored for it.
            mr_Indexes.Add(ae_Property);
            // the order of these is by expected order of chance for use
            switch (ae_Property) {
            case e_FileProperty.Name:
                ms_Name = (string)ak_Value;
                break;

            case e_FileProperty.DirectoryName:
                // Normalised in the same way as the DirectoryName setter, so values set through
                // the property and through Set compare equal.
                ms_DirectoryName = IFileInfoExt.RemoveTrailingSeparator(DefaultFileSystem, (string)ak_Value);
                break;

            case e_FileProperty.Attributes:
                me_Attributes = (FileAttributes)ak_Value;
                break;

            case e_FileProperty.LastWriteTime:
                mr_LastWriteTimeUtc = (System.DateTime)ak_Value;
                break;

            case e_FileProperty.CreationTime:
                mr_CreationTimeUtc = (System.DateTime)ak_Value;
                break;

            case e_FileProperty.LastAccessTime:
                mr_LastAccessTimeUtc = (System.DateTime)ak_Value;
                break;

            case e_FileProperty.Length:
                ml_Length = (long)ak_Value;
                break;
            }
        }
        // this is our mutator to assign the value of one of our advanced properties
        private void SetAdv(e_FileProperty ae_Property, object ak_Value) {
            // Type is an alias for part of the name: setting it rewrites Name and does not put an
            // entry in the dictionary.
            if (ae_Property == e_FileProperty.Type) {
                // we treat this as an alias
                Type = (string)ak_Value;
            }
            else {
                // Only ordinals below 64 fit in the ulong bag; higher properties live only in the
                // dictionary and never appear in IndexesMask.
                if ((ushort)ae_Property < 64) {
                    mr_Indexes.Add(ae_Property);
                }

                if (mk_AdvProperties == null) {
                    // Created on first use so objects with only standard properties do not carry a
                    // dictionary.
                    mk_AdvProperties = new k_ListDictionary<e_FileProperty, object>();
                }
                // Overwrites any existing value, so setting the same property twice keeps only the
                // last value.
                mk_AdvProperties[ae_Property] = ak_Value;
            }
        }

        // this is our accessor to remove a standard property - it clears its indexes bit and resets to it's default value
        private bool RemoveStd(e_FileProperty ae_Property) {
            // Clears the bit first; the switch below then resets the backing field.
            mr_Indexes.Remove(ae_Property);
            // the order of these is by expected order of chance for use
            switch (ae_Property) {
            // CreationTime and LastAccessTime have no case here, so their fields keep their old
            // values once the bit is cleared. The getters do not check the bit.
            case e_FileProperty.Name:
                ms_Name = null;
                break;

            case e_FileProperty.DirectoryName:
                ms_DirectoryName = null;
                break;

            case e_FileProperty.Attributes:
                me_Attributes = default(System.IO.FileAttributes);
                break;

            case e_FileProperty.LastWriteTime:
                mr_LastWriteTimeUtc = default(System.DateTime);
                break;

            case e_FileProperty.Length:
                ml_Length = default(long);
                break;
            }
            // Always returns true, even when the property was never set.
            return true;
        }
        // this is our accessor to remove an advanced property - it clears its indexes bit and removes it from the dictionary
        private bool RemoveAdv(e_FileProperty ae_Property) {
            // Clears the bit only for properties that fit in the 64-bit bag, which mirrors SetAdv.
            if ((ushort)ae_Property < 64) {
                mr_Indexes.Remove(ae_Property);
            }
            // The result comes only from the dictionary. It is false when nothing was ever stored,
            // even if a bit had been set.
            return mk_AdvProperties != null ? mk_AdvProperties.Remove(ae_Property) : false;
        }

        #region IXmlSerializable Members
        /// <summary>
        /// Gets the schema
        /// </summary>
        /// <returns>the schema</returns>
        public XmlSchema GetSchema() {
            return null;
        }
        /// <summary>
        /// The XML deserializer
        /// </summary>
        /// <param name="ak_Reader">the reader that contains the object</param>
        public void ReadXml(XmlReader ak_Reader) {
            IFileInfoExt.ReadXml(this, ak_Reader);
            ak_Reader.MoveToElement();
            ak_Reader.Skip();
        }
        /// <summary>
        /// The XML serializer
        /// </summary>
        /// <param name="ak_Writer">the writer that should contain the object</param>
        public void WriteXml(XmlWriter ak_Writer) {
            IFileInfoExt.WriteXml(this, ak_Writer);
        }
        #endregion

        // this returns true if our object has not been initialized
        /// <summary>
        /// True if this is just a blank object (empty)
        /// </summary>
        public bool IsEmpty {
            // Empty means that none of the bits in ExistsMask is set; advanced-only data does not
            // count unless its bit is in that mask.
            get { return !mr_Indexes.ContainsMask(e_FilePropertyMask.ExistsMask); }
        }
        /// <summary>
        /// The name of the file without any directory information.
        /// </summary>
        public string Name {
            get { return ms_Name; }
            set {
                ms_Name = value;
                // Any assignment, including null, marks Name as present.
                mr_Indexes.AddMask(e_FilePropertyMask.Name);
            }
        }
        /// <summary>
        /// The name of the directory that contains this file.
        /// </summary>
        public string DirectoryName {
            get { return ms_DirectoryName; }
            set {
                // Strips a trailing separator using DefaultFileSystem rules, so a value like
                // "dir/" is stored as "dir".
                ms_DirectoryName = IFileInfoExt.RemoveTrailingSeparator(DefaultFileSystem, value);
                mr_Indexes.AddMask(e_FilePropertyMask.DirectoryName);
            }
        }
        /// <summary>
        /// The fully qualified name of this file
        /// </summary>
        public string FullPath {
            get { return DefaultFileSystem.GetFullPath(this); }
        }
        /// <summary>
        /// The file type attributes
        /// </summary>
        public FileAttributes Attributes {
            get { return me_Attributes; }
            set {
                me_Attributes = value;
                mr_Indexes.AddMask(e_FilePropertyMask.Attributes);
            }
        }
        /// <summary>
        /// If true, this is a directory
        /// </summary>
        public bool IsDirectory {
            // False when attributes were never set, even though me_Attributes is then zero.
            get { return HasAttributes && (me_Attributes & FileAttributes.Directory) != 0; }
        }
        /// <summary>
        /// If true, this is a file and not a directory
        /// </summary>
        public bool IsFile {
            // Needs Attributes to be set as well; an object with no attributes is neither a file
            // nor a directory.
            get { return HasAttributes && (me_Attributes & FileAttributes.Directory)  == 0; }
        }
        /// <summary>
        /// If true, this is a read-only file
        /// </summary>
        public bool IsReadOnly {
            get { return HasAttributes && (me_Attributes & FileAttributes.ReadOnly) != 0; }
            set {
                if (value) {
                    // Changing a flag marks the whole attribute set as present, with any unset
                    // flags left at zero.
                    me_Attributes |= FileAttributes.ReadOnly;
                }
                else {
                    me_Attributes &= ~FileAttributes.ReadOnly;
                }
                mr_Indexes.AddMask(e_FilePropertyMask.Attributes);
            }
        }
        /// <summary>
        /// If true, this is a hidden file
        /// </summary>
        public bool IsHidden {
            get { return HasAttributes && (me_Attributes & FileAttributes.Hidden) != 0; }
            set {
                if (value) {
                    me_Attributes |= FileAttributes.Hidden;
                }
                else {
                    me_Attributes &= ~FileAttributes.Hidden;
                }
                mr_Indexes.AddMask(e_FilePropertyMask.Attributes);
            }
        }
        /// <summary>
        /// If true, this is a system level file
        /// </summary>
        public bool IsSystem {
            get { return HasAttributes && (me_Attributes & FileAttributes.System) != 0; }
            set {
                if (value) {
                    me_Attributes |= FileAttributes.System;
                }
                else {
                    me_Attributes &= ~FileAttributes.System;
                }
                mr_Indexes.AddMask(e_FilePropertyMask.Attributes);
            }
        }
        /// <summary>
        /// The time at which this file was last written to (modified) - this is based on the local machine
        /// and should be in terms of UTC time - use ToLocalTime to adjust for local time.
        /// </summary>
        public System.DateTime LastWriteTimeUtc {
            get { return mr_LastWriteTimeUtc; }
            set {
                mr_LastWriteTimeUtc = value;
                mr_Indexes.AddMask(e_FilePropertyMask.LastWriteTime);
            }
        }
        /// <summary>
        /// The time at which this file was created - this is based on the local machine
        /// and should be in terms of UTC time - use ToLocalTime to adjust for local time.
        /// </summary>
        public System.DateTime CreationTimeUtc {
            get { return mr_CreationTimeUtc; }
            set {
                mr_CreationTimeUtc = value;
                mr_Indexes.AddMask(e_FilePropertyMask.CreationTime);
            }
        }
        /// <summary>
        /// The date at which this file was last accessed (either read, written or executed) - this is based on the local machine
        /// and should be in terms of UTC time - use ToLocalTime to adjust for local time.
        /// </summary>
        public System.DateTime LastAccessTimeUtc {
            get { return mr_LastAccessTimeUtc; }
            set {
                mr_LastAccessTimeUtc = value;
                mr_Indexes.AddMask(e_FilePropertyMask.LastAccessTime);
            }
        }
        /// <summary>
        /// The length of the data contained within our content
        /// </summary>
        public long Length {
            get { return ml_Length; }
            set {
                ml_Length = value;
                mr_Indexes.AddMask(e_FilePropertyMask.Length);
            }
        }
        /// <summary>
        /// A checksum of the file contents
        /// </summary>
        public uint Checksum {
            // Checksum is stored under FileSystemMax, the first slot after the standard
            // properties, so it goes through the advanced dictionary.
            get { return GetAdv<uint>(e_FileProperty.FileSystemMax); }
            set {
                SetAdv(e_FileProperty.FileSystemMax, value);
            }
        }
        /// <summary>
        /// The extension (sans '.') of our file type
        /// </summary>
        public string Type {
            get { return IFileInfoExt.GetExtention(this); }
            set { IFileInfoExt.SetExtention(this, value); }
        }
        /// <summary>
        /// The content type based on the extension/type
        /// </summary>
        public string ContentType {
            get { return IFileInfoExt.GetContentType(this); }
        }
        /// <summary>
        /// The processor architecture that the file applies to
        /// </summary>
        public e_ProcessorArchitecture Architecture {
            get { return GetAdv<e_ProcessorArchitecture>(e_FileProperty.Architecture); }
            set {
                // Unknown is treated as "no architecture": the entry is removed instead of being
                // stored.
                if (value == e_ProcessorArchitecture.Unknown) {
                    RemoveAdv(e_FileProperty.Architecture);
                }
                else {
                    SetAdv(e_FileProperty.Architecture, value);
                }
            }
        }
        /// <summary>
        /// The version number of what is in this file (if any)
        /// </summary>
        public System.Version Version {
            get { return GetAdv<System.Version>(e_FileProperty.Version); }
            set {
                // Null removes the entry, so HasVersion turns false rather than reporting a stored
                // null.
                if (value == null) {
                    RemoveAdv(e_FileProperty.Version);
                }
                else {
                    SetAdv(e_FileProperty.Version, value);
                }
            }
        }
        /// <summary>
        /// A textual description of what this file is in relation to the user
        /// </summary>
        public string Description {
            get { return GetAdv<string>(e_FileProperty.Description); }
            set {
                if (value == null) {
                    RemoveAdv(e_FileProperty.Description);
                }
                else {
                    SetAdv(e_FileProperty.Description, value);
                }
            }
        }
        /// <summary>
        /// A textual description of the subject of this file
        /// </summary>
        public string Subject {
            get { return GetAdv<string>(e_FileProperty.Subject); }
            // Unlike Description, null here is stored as a value and still counts as present.
            set { SetAdv(e_FileProperty.Subject, value); }
        }
        /// <summary>
        /// The author of this file
        /// </summary>
        public string Author {
            get { return GetAdv<string>(e_FileProperty.Author); }
            set { SetAdv(e_FileProperty.Author, value); }
        }
        /// <summary>
        /// The copyright assertation for this file.
        /// </summary>
        public string Copyright {
            get { return GetAdv<string>(e_FileProperty.Copyright); }
            set { SetAdv(e_FileProperty.Copyright, value); }
        }
        /// <summary>
        /// The customer this file is made for/sold to
        /// </summary>
        public string Customer {
            get { return GetAdv<string>(e_FileProperty.Customer); }
            set { SetAdv(e_FileProperty.Customer, value); }
        }
        /// <summary>
        /// The keywords which define what this file should be enabled for
        /// </summary>
        public string Keywords {
            get { return GetAdv<string>(e_FileProperty.Keywords); }
            set { SetAdv(e_FileProperty.Keywords, value); }
        }
        /// <summary>
        /// Any additional comments that are helpful to know about this file.
        /// </summary>
        public string Comments {
            get { return GetAdv<string>(e_FileProperty.Comments); }
            set { SetAdv(e_FileProperty.Comments, value); }
        }
        /// <summary>
        /// The resoultion of this content (if it is an image or video)
        /// </summary>
        public SDC.Size Resolution {
            get { return GetAdv<SDC.Size>(e_FileProperty.Resolution); }
        }
        /// <summary>
        /// The duration of this content (if it is a sound or video)
        /// </summary>
        public System.TimeSpan Duration {
            // Video duration takes precedence; audio duration is used only when no video duration
            // can be read as a TimeSpan.
            get { System.TimeSpan result; return TryGet(e_FileProperty.VideoDuration, out result) ? result : Get<System.TimeSpan>(e_FileProperty.AudioDuration); }
        }
        /// <summary>
        /// The audio compression used for this content (if it is a sound or video)
        /// </summary>
        public string AudioCompression {
            get { return GetAdv<string>(e_FileProperty.AudioCompression); }
        }
        /// <summary>
        /// The video compression used for this content (if it is a sound or video)
        /// </summary>
        public string VideoCompression {
            get { return GetAdv<string>(e_FileProperty.VideoCompression); }
        }
        /// <summary>
        /// The bitrate used for sampling the audio for this content (if it is a sound or video)
        /// </summary>
        public int AudioBitRate {
            get { return GetAdv<int>(e_FileProperty.AudioBitRate); }
        }
        /// <summary>
        /// The bitrate used for sampling the video for this content (if it is a sound or video)
        /// </summary>
        public int VideoBitRate {
            get { return GetAdv<int>(e_FileProperty.VideoBitRate); }
        }

        /// <summary>
        /// Returns true if any of the supplied properties is present
        /// </summary>
        /// <param name="ae_Properties">the properties to check for</param>
        public bool HasAny(e_FilePropertyMask ae_Properties) {
            // True if any one bit in the mask is set, not all of them; HasAll checks for all.
            return mr_Indexes.ContainsMask(ae_Properties);
        }
        /// <summary>
        /// Returns true if all of the properties in the mask are present
        /// </summary>
        /// <param name="ae_Properties">the properties to check for</param>
        public bool HasAll(e_FilePropertyMask ae_Properties) {
            return mr_Indexes.ContainsAllMask(ae_Properties);
        }
        /// <summary>
        /// The list of property indexes which are set for this object
        /// </summary>
        public IEnumerable<e_FileProperty> Indexes {
            // Values come from two sources: bag bits below FileSystemMax, then dictionary keys.
            // Properties at FileSystemMax or above appear only once, through the dictionary.
            get { 
                foreach (e_FileProperty le_Property in mr_Indexes) {
                    // only yield the standard properties - this is a special case for ourselves
                    if (le_Property < e_FileProperty.FileSystemMax) {
                        yield return le_Property;
                    }
                }
                if (mk_AdvProperties != null) {
                    foreach (KeyValuePair<e_FileProperty, object> lk_Prop in mk_AdvProperties) {
                        yield return lk_Prop.Key;
                    }
                }
            }
        }
        /// <summary>
        /// A mask which contains all of the property indecies - this does include extended properties
        /// </summary>
        public e_FilePropertyMask IndexesMask {
            get { return mr_Indexes.Mask; }
        }
        /// <summary>
        /// True if the property is present
        /// </summary>
        /// <param name="ae_Property">the property to check for</param>
        public bool Has(e_FileProperty ae_Property) {
            // Ordinals of 64 or more cannot be held in the bag, so for them only the dictionary
            // can answer.
            if ((ushort)ae_Property < 64) {
                return mr_Indexes.Contains(FilterTypeContentType(ae_Property));
            }
            else {
                return mk_AdvProperties != null && mk_AdvProperties.ContainsKey(ae_Property);
            }
        }
        /// <summary>
        /// Returns true if the name is present
        /// </summary>
        public bool HasName {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.Name); }
        }
        /// <summary>
        /// Returns true if the directory name is present
        /// </summary>
        public bool HasDirectoryName {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.DirectoryName); }
        }
        /// <summary>
        /// Returns true if the architecture is present
        /// </summary>
        public bool HasArchitecture {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.Architecture); }
        }
        /// <summary>
        /// Returns true if the attributes are present
        /// </summary>
        public bool HasAttributes {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.Attributes); }
        }
        /// <summary>
        /// Returns true if the last write time is present
        /// </summary>
        public bool HasLastWriteTime {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.LastWriteTime); }
        }
        /// <summary>
        /// Returns true if the creation time is present
        /// </summary>
        public bool HasCreationTime {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.CreationTime); }
        }
        /// <summary>
        /// Returns true if the last access time is present
        /// </summary>
        public bool HasLastAccessTime {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.LastAccessTime); }
        }
        /// <summary>
        /// Returns true if the length is present
        /// </summary>
        public bool HasLength {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.Length); }
        }
        /// <summary>
        /// Returns true if the checksum is present
        /// </summary>
        public bool HasChecksum {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.Checksum); }
        }
        /// <summary>
        /// Returns true if the type is present
        /// </summary>
        public bool HasType {
            // Type is derived from the name, so it counts as present whenever Name is set, even if
            // the name has no extension.
            get { return HasName; }
        }
        /// <summary>
        /// Returns true if the content type is present
        /// </summary>
        public bool HasContentType {
            // Computed on every call; there is no stored bit for ContentType.
            get { return ContentType != null; }
        }
        /// <summary>
        /// Returns true if the version is present
        /// </summary>
        public bool HasVersion {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.Version); }
        }
        /// <summary>
        /// Returns true if the description is present
        /// </summary>
        public bool HasDescription {
            get { return mr_Indexes.ContainsMask(e_FilePropertyMask.Description); }
        }

        /// <summary>
        /// tries to get the value of the file property
        /// </summary>
        /// <typeparam name="T">the type of the file property</typeparam>
        /// <param name="ae_Property">the property to retrieve the value of</param>
        /// <param name="ak_Value">the value of the property (if true is returned)</param>
        /// <returns>true if the value was present</returns>
        public bool TryGet<T>(e_FileProperty ae_Property, out T ak_Value) {
            object lk_Value;
            // Properties below FileSystemMax come from fields; all others, including the derived
            // Type and ContentType, come from TryGetAdv.
            bool lb_Result = ((ae_Property < e_FileProperty.FileSystemMax) ? TryGetStd(ae_Property, out lk_Value) : TryGetAdv(ae_Property, out lk_Value));
            if (lb_Result) {
                try {
                    // A stored value of the wrong type reports false with default(T) rather than
                    // throwing.
                    ak_Value = (T)lk_Value;
                }
                catch {
                    ak_Value = default(T);
                    lb_Result = false;
                }
            }
            else {
                ak_Value = default(T);
            }
            return lb_Result;
        }
        /// <summary>
        /// Gets the value of the file property
        /// </summary>
        /// <typeparam name="T">the type of the file property</typeparam>
        /// <param name="ae_Property">the property to retrieve the value of</param>
        /// <returns>the value of the property (if set - if not - the default value of the type)</returns>
        public T Get<T>(e_FileProperty ae_Property) {
            object lk_Value;
            bool lb_Result = ((ae_Property < e_FileProperty.FileSystemMax) ? TryGetStd(ae_Property, out lk_Value) : TryGetAdv(ae_Property, out lk_Value));
            if (lb_Result) {
                try {
                    // An InvalidCastException is swallowed, so a type mismatch looks the same as
                    // an unset property.
                    return (T)lk_Value;
                }
                catch { }
            }
            return default(T);
        }
        /// <summary>
        /// Sets the value of a file property
        /// </summary>
        /// <typeparam name="T">the type of the file property</typeparam>
        /// <param name="ae_Property">the property to set</param>
        /// <param name="ak_Value">the value to set it to</param>
        public void Set<T>(e_FileProperty ae_Property, T ak_Value) {
            // The split at FileSystemMax must match TryGet and Remove, or a value is stored where
            // the reader does not look.
            if (ae_Property < e_FileProperty.FileSystemMax) {
                SetStd(ae_Property, ak_Value);
            }
            else {
                SetAdv(ae_Property, ak_Value);
            }
        }
        /// <summary>
        /// Removes the specified property (if it exists)
        /// </summary>
        /// <param name="ae_Property">the property to remove</param>
        /// <returns>true if it existed and was removed</returns>
        public bool Remove(e_FileProperty ae_Property) {
            return ae_Property < e_FileProperty.FileSystemMax ? RemoveStd(ae_Property) : RemoveAdv(ae_Property);
        }
        /// <summary>
        /// Copies all of our properties to the target item - so that the target item has the same
        /// values as our item.  Please note that the target will be modified (if it has any values
        /// already set to something else...
        /// </summary>
        /// <param name="ak_Info">the target item to copy our values to (will be modified to match us)
        /// </param>
        public void CopyTo(IFileInfo ak_Info) {
            // The standard properties are copied first, then every dictionary entry is written
            // through Set.
            IFileInfoExt.CopyTo(this, ak_Info);
            if (mk_AdvProperties != null) {
                foreach (KeyValuePair<e_FileProperty, object> lk_Prop in mk_AdvProperties) {
                    ak_Info.Set(lk_Prop.Key, lk_Prop.Value);
                }
            }
        }
        /// <summary>
        /// Copies a specific range of our properties to the target item
        /// </summary>
        /// <param name="ak_Info">the target item to copy our values to (will be modified to match us)
        /// </param>
        /// <param name="ar_Properties">the properties to copy to the target item</param>
        public void CopyTo(IFileInfo ak_Info, r_FileProperties ar_Properties) {
            // Limits the requested properties to those actually set here, so nothing unset is
            // copied across.
            ar_Properties &= mr_Indexes;
            IFileInfoExt.CopyTo(this, ak_Info, ar_Properties.Mask);
            if (ar_Properties.ContainsMask(e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.ExtendedMask | e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture)) {
                // Only advanced properties that fit in the bag can be chosen here; any property
                // above 63 is never copied by this overload.
                foreach (e_FileProperty le_Property in new r_FileProperties(ar_Properties.Mask & (e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.ExtendedMask | e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture))) {
                    // The indexer throws if a bit is set with no matching dictionary entry.
                    ak_Info.Set(le_Property, mk_AdvProperties[le_Property]);
                }
            }
        }
        /// <summary>
        /// Copies a specific range of our properties to the target item
        /// </summary>
        /// <param name="ak_Info">the target item to copy our values to (will be modified to match us)
        /// </param>
        /// <param name="ak_Properties">the properties to copy to the target item</param>
        public void CopyTo(IFileInfo ak_Info, IEnumerable<e_FileProperty> ak_Properties) {
            CopyTo(ak_Info, r_FileProperties.Convert(ak_Properties));
        }

        /// <summary>
        /// Determines if the supplied object is equal to us or not
        /// </summary>
        /// <param name="ak_Other">the other object to check</param>
        /// <returns>true for equals and false for not equal</returns>
        public bool Equals(IFileInfo ak_Other) {
            // Goes through the k_FileInfo == operator only when ak_Other is typed as k_FileInfo;
            // otherwise this is a plain reference comparison.
            if (this == ak_Other) return true;
            if (ak_Other == null) {
                return false;
            }
            // Different presence masks mean not equal, without comparing any values.
            if (mr_Indexes.Mask != ak_Other.IndexesMask) {
                return false;
            }
            if (!IFileInfoExt.Equals(this, ak_Other, mr_Indexes.Mask)) {
                return false;
            }
            // if we have any advanced file properties, then check if they are all equal as well
            if (mk_AdvProperties != null) {
                // Dictionary entries above the 64-bit range are not covered by the mask check, so
                // each value is compared here against the other object's Get result.
                foreach (KeyValuePair<e_FileProperty, object> lk_Prop in mk_AdvProperties) {
                    if (!object.Equals(lk_Prop.Value, ak_Other.Get<object>(lk_Prop.Key))) {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Determines if the supplied object is equal to us or not
        /// </summary>
        /// <param name="ak_Other">the other object to check</param>
        /// <returns>true for equals and false for not equal</returns>
        public override bool Equals(object ak_Other) {
            return Equals(ak_Other as IFileInfo);
        }

        /// <summary>
        /// Generates a hash code based on the contents/properties
        /// </summary>
        public override int GetHashCode() {
            // Built from the full path and the checksum. Equal objects share both, so equal
            // objects give equal hash codes.
            return IsEmpty ? 0 : ToString().GetHashCode() ^ (int)Checksum;
        }

        /// <summary>
        /// Returns the fully qualified name of this file
        /// </summary>
        public override string ToString() {
            return FullPath;
        }
    }
}
