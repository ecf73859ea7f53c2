/*
 * Extension methods for the file item, file info and file system interfaces. A lookup table of
 * content types is loaded once from an embedded XML resource and is keyed by the value of the
 * info's Type. Name helpers split the item name at its last dot. The copy and equality methods
 * work over the Has flags or a property mask, and compare timestamps with a one-millisecond
 * tolerance. ReadXml and WriteXml move the same properties through invariant-culture text
 * attributes, with times written to whole seconds, so a written element can be read back into
 * another info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Globalization;
using Dralevio.Common;
using Dralevio.Common.Properties;

namespace Dralevio.Common.FileSystem
{
  public static class IFileInfoExt
  {
    #region Content type

    /// <summary>
    /// Holds MIME names keyed by extension. It is filled only by the static constructor and is
    /// read-only afterwards. Keys are compared case-insensitively under the current culture, so
    /// "JPG" and "jpg" find the same entry.
    /// </summary>
    internal static readonly Dictionary<string, string> mk_ContentTypes;


    /// <summary>
    /// A null Type returns null rather than a content type. A Type that is not in the table falls
    /// back to application/octet-stream, so a caller never gets null for an item that has a Type.
    /// </summary>
    public static string GetContentType(this IFileInfo ak_Info)
    {
      string ext = ak_Info.Type;
      if (ext == null) return null;
      string content_type;
      if (!mk_ContentTypes.TryGetValue(ext, out content_type))
        content_type = "application/octet-stream";
      return content_type;
    }

    /// <summary>
    /// Runs once, before the first use of the class. If the resource cannot be parsed, or a type
    /// element has no ext attribute (a null key, which the dictionary rejects), the type
    /// initializer fails and every member of the class becomes unusable.
    /// </summary>
    static IFileInfoExt()
    {
      mk_ContentTypes = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
      #region Mime Types List
      using (XmlReader reader = XmlReader.Create(new StringReader(Resources.MimeTypes)))
      {
        reader.MoveToContent();
        // ReadToFollowing finds every "type" element in document order, at any depth.
        while (reader.ReadToFollowing("type"))
        {
          // The indexer is used rather than Add, so a repeated ext keeps the name from its last
          // element instead of throwing.
          mk_ContentTypes[reader.GetAttribute("ext")] = reader.GetAttribute("name");
        }
      }
      #endregion
    }
    #endregion

    #region ICopyable, IExtentable, INameable
    /// <summary>
    /// The extension is taken after the last dot. For example, "a.tar.gz" gives "gz", "a." gives an
    /// empty string, "a" gives null, and ".cfg" gives "cfg". The result is also null when no name
    /// is set.
    /// </summary>
    public static string GetExtention(this IFileItem ak_Item)
    {
      if (!ak_Item.HasName)
        return null;
      string name = ak_Item.Name;
      int index = name.LastIndexOf('.');
      if (index == -1)
        return null;
      if (index == name.Length - 1)
        return String.Empty;
      return name.Substring(index + 1, name.Length - index - 1);
    }

    /// <summary>
    /// Only the part after the last dot is replaced. For example, "a.tar.gz" with "zip" becomes
    /// "a.tar.zip". A null or empty value removes the extension, so "a.txt" becomes "a". A name
    /// with no dot just gains the new suffix.
    /// </summary>
    public static void SetExtention(this IFileItem ak_Item, string as_Value)
    {
      if (!ak_Item.HasName)
        throw new InvalidOperationException("Name have to be set");

      string name = ak_Item.Name;
      int index = name.LastIndexOf('.');
      if (index != -1)
        name = name.Remove(index);
      if (!String.IsNullOrEmpty(as_Value))
        name += '.' + as_Value;
      ak_Item.Name = name;
    }

    /// <summary>
    /// Uses the same last-dot rule as GetExtention. For example, "a.tar.gz" gives "a.tar", a name
    /// with no dot is returned whole, and no name gives null.
    /// </summary>
    public static string GetNameWithoutExtention(this IFileItem ak_Item)
    {
      if (!ak_Item.HasName)
        return null;
      string name = ak_Item.Name;
      int index = name.LastIndexOf('.');
      if (index == -1)
        return name;
      return name.Substring(0, index);
    }
    #endregion

    #region String

    /// <summary>
    /// This format has no fraction of a second, so times written by WriteXml and read by ReadXml
    /// lose their milliseconds. For example, 12:00:00.750 comes back as 12:00:00.
    /// </summary>
    public const string DateTimeFormat = @"yyyy-MM-dd HH:mm:ss";

    #endregion

    #region Copy

    /// <summary>
    /// Builds the mask only from the seven properties that IFileItem reports through Has flags. The
    /// overload of Equals without a mask uses it to require that both items have the same set of
    /// properties.
    /// </summary>
    public static e_FilePropertyMask IndexesMask(this IFileItem ak_Item)
    {
      e_FilePropertyMask mask = 0;

      if (ak_Item.HasName)
        mask |= e_FilePropertyMask.Name;
      if (ak_Item.HasDirectoryName)
        mask |= e_FilePropertyMask.DirectoryName;
      if (ak_Item.HasAttributes)
        mask |= e_FilePropertyMask.Attributes;
      if (ak_Item.HasLastWriteTime)
        mask |= e_FilePropertyMask.LastWriteTime;
      if (ak_Item.HasCreationTime)
        mask |= e_FilePropertyMask.CreationTime;
      if (ak_Item.HasLastAccessTime)
        mask |= e_FilePropertyMask.LastAccessTime;
      if (ak_Item.HasLength)
        mask |= e_FilePropertyMask.Length;

      return mask;
    }

    /// <summary>
    /// A property is copied only when it is requested in the mask and the source has it. Properties
    /// the source lacks leave the destination's value as it was.
    /// </summary>
    public static void CopyTo(this IFileItem ak_SrcItem, IFileItem ak_DestItem, e_FilePropertyMask ae_Properties)
    {
      // Name is copied when any bit of NameTypeContentTypeMask is requested, not only the Name
      // bit.
      if ((ae_Properties & e_FilePropertyMask.NameTypeContentTypeMask) != 0 && ak_SrcItem.HasName)
        ak_DestItem.Name = ak_SrcItem.Name;
      if ((ae_Properties & e_FilePropertyMask.DirectoryName) != 0 && ak_SrcItem.HasDirectoryName)
        ak_DestItem.DirectoryName = ak_SrcItem.DirectoryName;
      if ((ae_Properties & e_FilePropertyMask.Attributes) != 0 && ak_SrcItem.HasAttributes)
        ak_DestItem.Attributes = ak_SrcItem.Attributes;
      if ((ae_Properties & e_FilePropertyMask.LastWriteTime) != 0 && ak_SrcItem.HasLastWriteTime)
        ak_DestItem.LastWriteTimeUtc = ak_SrcItem.LastWriteTimeUtc;
      if ((ae_Properties & e_FilePropertyMask.CreationTime) != 0 && ak_SrcItem.HasCreationTime)
        ak_DestItem.CreationTimeUtc = ak_SrcItem.CreationTimeUtc;
      if ((ae_Properties & e_FilePropertyMask.LastAccessTime) != 0 && ak_SrcItem.HasLastAccessTime)
        ak_DestItem.LastAccessTimeUtc = ak_SrcItem.LastAccessTimeUtc;
      if ((ae_Properties & e_FilePropertyMask.Length) != 0 && ak_SrcItem.HasLength)
        ak_DestItem.Length = ak_SrcItem.Length;

    }

    /// <summary>
    /// Copies every property the source has set, with no mask.
    /// </summary>
    public static void CopyTo(this IFileItem ak_SrcItem, IFileItem ak_DestItem)
    {
      if (ak_SrcItem.HasName)
        ak_DestItem.Name = ak_SrcItem.Name;
      if (ak_SrcItem.HasDirectoryName)
        ak_DestItem.DirectoryName = ak_SrcItem.DirectoryName;
      if (ak_SrcItem.HasAttributes)
        ak_DestItem.Attributes = ak_SrcItem.Attributes;
      if (ak_SrcItem.HasLastWriteTime)
        ak_DestItem.LastWriteTimeUtc = ak_SrcItem.LastWriteTimeUtc;
      if (ak_SrcItem.HasCreationTime)
        ak_DestItem.CreationTimeUtc = ak_SrcItem.CreationTimeUtc;
      if (ak_SrcItem.HasLastAccessTime)
        ak_DestItem.LastAccessTimeUtc = ak_SrcItem.LastAccessTimeUtc;
      if (ak_SrcItem.HasLength)
        ak_DestItem.Length = ak_SrcItem.Length;

    }

    /// <summary>
    /// Wraps the FileSystemInfo in r_FileSystemItem. The cast makes the call bind to the IFileItem
    /// overload with the same arguments.
    /// </summary>
    public static void CopyTo(this System.IO.FileSystemInfo ak_SrcSystemInfo, IFileItem ak_DestItem, e_FilePropertyMask ae_Properties)
    {
      CopyTo((IFileItem)new r_FileSystemItem(ak_SrcSystemInfo), ak_DestItem, ae_Properties);
    }

    public static void CopyTo(this System.IO.FileSystemInfo ak_SrcSystemInfo, IFileItem ak_DestItem)
    {
      CopyTo((IFileItem)new r_FileSystemItem(ak_SrcSystemInfo), ak_DestItem);
    }

    /// <summary>
    /// Copies only the listed properties that the source reports through Has. Listed properties
    /// that the source lacks are skipped, not cleared.
    /// </summary>
    public static void CopyTo(this IFileInfo ak_SrcInfo, IFileInfo ak_DestInfo, IEnumerable<e_FileProperty> ak_Properties)
    {
      foreach (e_FileProperty prop in ak_Properties)
      {
        if (ak_SrcInfo.Has(prop))
          ak_DestInfo.Set<object>(prop, ak_SrcInfo.Get<object>(prop));
      }
    }

    /// <summary>
    /// Copies every property in the source's Indexes, with the value passed through untyped.
    /// </summary>
    public static void CopyTo(this IFileInfo ak_SrcInfo, IFileInfo ak_DestInfo)
    {
      foreach (e_FileProperty prop in ak_SrcInfo.Indexes)
        ak_DestInfo.Set<object>(prop, ak_SrcInfo.Get<object>(prop));
    }

    #endregion

    #region Equals

    /// <summary>
    /// Two times are equal only when their Kind matches and their ticks differ by at most one
    /// millisecond (10000 ticks). For example, a difference of 10000 ticks counts as equal, but
    /// 10001 ticks does not.
    /// </summary>
    private static bool DateTimeEquals(DateTime time1, DateTime time2)
    {
      if (time1.Kind != time2.Kind)
        return false;

      return Math.Abs(time1.Ticks - time2.Ticks) <= TimeSpan.TicksPerMillisecond;
    }

    /// <summary>
    /// Compares only the properties selected in the mask, with timestamps compared through
    /// DateTimeEquals. It does not check the Has flags, so the caller must pass only properties
    /// that both items have.
    /// </summary>
    public static bool Equals(this IFileItem ak_Item, IFileItem ak_OtherItem, e_FilePropertyMask ae_Properties)
    {
      if ((ae_Properties & e_FilePropertyMask.Name) != 0 && ak_Item.Name != ak_OtherItem.Name)
        return false;
      if ((ae_Properties & e_FilePropertyMask.DirectoryName) != 0 && ak_Item.DirectoryName != ak_OtherItem.DirectoryName)
        return false;
      if ((ae_Properties & e_FilePropertyMask.Attributes) != 0 && ak_Item.Attributes != ak_OtherItem.Attributes)
        return false;
      if ((ae_Properties & e_FilePropertyMask.LastWriteTime) != 0 && !DateTimeEquals(ak_Item.LastWriteTimeUtc, ak_OtherItem.LastWriteTimeUtc))
        return false;
      if ((ae_Properties & e_FilePropertyMask.CreationTime) != 0 && !DateTimeEquals(ak_Item.CreationTimeUtc, ak_OtherItem.CreationTimeUtc))
        return false;
      if ((ae_Properties & e_FilePropertyMask.LastAccessTime) != 0 && !DateTimeEquals(ak_Item.LastAccessTimeUtc, ak_OtherItem.LastAccessTimeUtc))
        return false;
      if ((ae_Properties & e_FilePropertyMask.Length) != 0 && ak_Item.Length != ak_OtherItem.Length)
        return false;
      return true;
    }

    /// <summary>
    /// Two references to the same item are equal, and null is equal only to null. Otherwise both
    /// items must have exactly the same set of properties before their values are compared.
    /// </summary>
    public static bool Equals(this IFileItem ak_Item, IFileItem ak_OtherItem)
    {
      if ((object) ak_Item == (object) ak_OtherItem)
        return true;
      if (ak_Item == null || ak_OtherItem == null)
        return false;

      e_FilePropertyMask mask = IndexesMask(ak_Item);
      if (IndexesMask(ak_OtherItem) != mask)
        return false;

      return Equals(ak_Item, ak_OtherItem, mask);
    }

    /// <summary>
    /// The index masks must match first. Non-time properties are then compared with Object.Equals,
    /// and the three timestamps are compared afterwards with the millisecond tolerance.
    /// </summary>
    public static bool Equals(this IFileInfo ak_Info, IFileInfo ak_OtherInfo)
    {
      if ((Object)ak_Info == (Object)ak_OtherInfo)
        return true;
      if (ak_Info == null || ak_OtherInfo == null)
        return false;

      e_FilePropertyMask mask = ak_Info.IndexesMask;
      if (ak_OtherInfo.IndexesMask != mask)
        return false;

      // The mask is narrowed to the groups that are compared by value here. The time properties
      // are kept out of this loop and handled by the DateTimeEquals checks that follow.
      foreach (e_FileProperty prop in new r_FileProperties(mask & (e_FilePropertyMask.Attributes | e_FilePropertyMask.VersionArchitecture | e_FilePropertyMask.FileOnlyMask | e_FilePropertyMask.PathTypeContentTypeMask | e_FilePropertyMask.ExtendedMask)))
      {
        if (!Object.Equals(ak_Info.Get<object>(prop), ak_OtherInfo.Get<object>(prop)))
          return false;
      }

      if ((mask & e_FilePropertyMask.CreationTime) != 0 && !DateTimeEquals(ak_Info.CreationTimeUtc, ak_OtherInfo.CreationTimeUtc))
        return false;
      if ((mask & e_FilePropertyMask.LastAccessTime) != 0 && !DateTimeEquals(ak_Info.LastAccessTimeUtc, ak_OtherInfo.LastAccessTimeUtc))
        return false;
      if ((mask & e_FilePropertyMask.LastWriteTime) != 0 && !DateTimeEquals(ak_Info.LastWriteTimeUtc, ak_OtherInfo.LastWriteTimeUtc))
        return false;

      return true;
    }

    #endregion

    #region XML

    /// <summary>
    /// Reads the attributes of the element at the reader's current position. It sets a property for
    /// each known attribute name and ignores unknown names. "location" and "dirname" both set
    /// DirectoryName, and "size" and "length" both set Length. A value that fails to parse throws
    /// from the parse call, after any earlier attributes have already been applied.
    /// </summary>
    public static void ReadXml(this IFileInfo ak_FileInfo, XmlReader ak_Reader)
    {
      while (ak_Reader.MoveToNextAttribute())
      {
        switch (ak_Reader.Name)
        {
          case "name":
            ak_FileInfo.Name = ak_Reader.Value;
            break;
          case "location":
          case "dirname":
            ak_FileInfo.DirectoryName = ak_Reader.Value;
            break;
          case "attributes":
            // Attributes are stored as an unsigned decimal number, surrounded by optional white
            // space, in invariant culture.
            ak_FileInfo.Attributes = (FileAttributes)UInt32.Parse(ak_Reader.Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo);
            break;
          case "modified":
            // The text must match DateTimeFormat exactly. The parsed time is then marked as UTC
            // without being converted, so its Kind matches the times that the Equals methods
            // compare.
            ak_FileInfo.LastWriteTimeUtc = DateTime.SpecifyKind(DateTime.ParseExact(ak_Reader.Value, DateTimeFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite), DateTimeKind.Utc);
            break;
          case "created":
            ak_FileInfo.CreationTimeUtc = DateTime.SpecifyKind(DateTime.ParseExact(ak_Reader.Value, DateTimeFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite), DateTimeKind.Utc);
            break;
          case "accessed":
            ak_FileInfo.LastAccessTimeUtc = DateTime.SpecifyKind(DateTime.ParseExact(ak_Reader.Value, DateTimeFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite), DateTimeKind.Utc);
            break;
          case "size":
          case "length":
            // Parsed as unsigned, to match the unsigned form WriteXml writes, then cast to Int64.
            ak_FileInfo.Length = (Int64)UInt64.Parse(ak_Reader.Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo);
            break;
          case "checksum":
            ak_FileInfo.Checksum = UInt32.Parse(ak_Reader.Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo);
            break;
          case "architecture":
            // Enum.Parse matches the name case-sensitively and throws on a name that is not in
            // e_ProcessorArchitecture.
            ak_FileInfo.Architecture = (e_ProcessorArchitecture)Enum.Parse(typeof(e_ProcessorArchitecture), ak_Reader.Value);
            break;
          case "version":
            ak_FileInfo.Version = new Version(ak_Reader.Value);
            break;
          case "description":
            ak_FileInfo.Description = ak_Reader.Value;
            break;
        }
      }
    }

    /// <summary>
    /// Opens only the "dir" or "file" element. The caller must write the attributes and the end
    /// element itself.
    /// </summary>
    public static void WriteXmlStartElement(this IFileInfo ak_FileInfo, XmlWriter ak_Writer)
    {
      ak_Writer.WriteStartElement(ak_FileInfo.IsDirectory ? "dir" : "file");
    }

    /// <summary>
    /// Writes one complete "dir" or "file" element, with the info's properties as its attributes.
    /// </summary>
    public static void WriteXmlElement(this IFileInfo ak_FileInfo, XmlWriter ak_Writer)
    {
      ak_Writer.WriteStartElement(ak_FileInfo.IsDirectory ? "dir" : "file");

      WriteXml(ak_FileInfo, ak_Writer);

      ak_Writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the properties as attributes, so the writer must still be inside a start tag. A
    /// property is written only when its Has flag is set. The names "location" and "size" are among
    /// those that ReadXml accepts.
    /// </summary>
    public static void WriteXml(this IFileInfo ak_FileInfo, XmlWriter ak_Writer)
    {
      if (ak_FileInfo.HasName)
      {
        ak_Writer.WriteAttributeString("name", ak_FileInfo.Name);
      }
      if (ak_FileInfo.HasDirectoryName)
      {
        ak_Writer.WriteAttributeString("location", ak_FileInfo.DirectoryName);
      }
      if (ak_FileInfo.HasAttributes)
      {
        ak_Writer.WriteAttributeString("attributes", ((UInt32) ak_FileInfo.Attributes).ToString(null, NumberFormatInfo.InvariantInfo));
      }
      if (ak_FileInfo.HasLastWriteTime)
      {
        ak_Writer.WriteAttributeString("modified", ak_FileInfo.LastWriteTimeUtc.ToString(DateTimeFormat, DateTimeFormatInfo.InvariantInfo));
      }
      if (ak_FileInfo.HasCreationTime)
      {
        ak_Writer.WriteAttributeString("created", ak_FileInfo.CreationTimeUtc.ToString(DateTimeFormat, DateTimeFormatInfo.InvariantInfo));
      }
      if (ak_FileInfo.HasLastAccessTime)
      {
        ak_Writer.WriteAttributeString("accessed", ak_FileInfo.LastAccessTimeUtc.ToString(DateTimeFormat, DateTimeFormatInfo.InvariantInfo));
      }
      if (ak_FileInfo.HasLength)
      {
        ak_Writer.WriteAttributeString("size", ((UInt64) ak_FileInfo.Length).ToString(null, NumberFormatInfo.InvariantInfo));
      }
      if (ak_FileInfo.HasChecksum)
      {
        ak_Writer.WriteAttributeString("checksum", ak_FileInfo.Checksum.ToString(null, NumberFormatInfo.InvariantInfo));
      }
      if (ak_FileInfo.HasArchitecture)
      {
        ak_Writer.WriteAttributeString("architecture", ak_FileInfo.Architecture.ToString());
      }
      if (ak_FileInfo.HasVersion)
      {
        ak_Writer.WriteAttributeString("version", ak_FileInfo.Version.ToString());
      }
      if (ak_FileInfo.HasDescription)
      {
        ak_Writer.WriteAttributeString("description", ak_FileInfo.Description);
      }
    }

    #endregion

    #region IFileSystem

    /// <summary>
    /// Removes at most one separator, so "a//" becomes "a/". An empty path is returned unchanged,
    /// and a null path throws.
    /// </summary>
    public static string RemoveTrailingSeparator(this IFileSystem ak_FileSystem, string as_Path)
    {
      if (as_Path == null)
        throw new ArgumentNullException("as_Path");
      if (as_Path.Length != 0 && as_Path[as_Path.Length - 1] == ak_FileSystem.DirectorySeparator)
        return as_Path.Substring(0, as_Path.Length - 1);
      else
        return as_Path;
    }

    /// <summary>
    /// Mirrors RemoveTrailingSeparator at the start of the path. Only a single leading separator is
    /// removed.
    /// </summary>
    public static string RemoveLeadingSeparator(this IFileSystem ak_FileSystem, string as_Path)
    {
      if (as_Path == null)
        throw new ArgumentNullException("as_Path");
      if (as_Path.Length != 0 && as_Path[0] == ak_FileSystem.DirectorySeparator)
        return as_Path.Substring(1, as_Path.Length - 1);
      else
        return as_Path;
    }

    #endregion

  }
}
