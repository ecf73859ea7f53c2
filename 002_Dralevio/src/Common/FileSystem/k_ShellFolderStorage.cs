/*
 * Reads media and image details of a single file through the Windows shell's folder detail
 * columns. The constructor resolves the file's directory from the desktop folder, binds that
 * directory as an IShellFolder2 and gets the file's item ID list. It then records which detail
 * columns carry the property keys in the static map. TryGetValueRaw turns an e_FileProperty into a
 * property key and finds its column. It reads the column's display text for the file and caches
 * that text per key. Dispose releases the two COM folders and frees both ID lists, and the
 * finalizer calls Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Dralevio.Common.Win32Api;
using Dralevio.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;
using IShellFolder = Dralevio.Common.Win32Api.Shell32Lib.IShellFolder;
using IShellFolder2 = Dralevio.Common.Win32Api.Shell32Lib.IShellFolder2;
using PropertyKey = Dralevio.Common.Win32Api.Shell32Lib.PropertyKey;
using SFGAO = Dralevio.Common.Win32Api.Shell32Lib.SFGAO;
using SHCOLSTATEF = Dralevio.Common.Win32Api.Shell32Lib.SHCOLSTATEF;
using ShellDetails = Dralevio.Common.Win32Api.Shell32Lib.ShellDetails;

namespace Dralevio.Common.FileSystem
{
  [ComVisibleAttribute(false)]
  public class k_ShellFolderStorage
    : IDisposable
  {
    private static Guid IID_IPropertySetStorage = Ole32Lib.IID_IPropertySetStorage;
    private static Guid FMTID_PropertyStorage = k_FormatId.FMTID_PropertyStorage;
    private static Guid FMTID_SummaryInformation = k_FormatId.FMTID_SummaryInformation;
    private static Guid FMTID_DocSummaryInformation = k_FormatId.FMTID_DocSummaryInformation;
    private static Guid FMTID_UserDefinedProperties = k_FormatId.FMTID_UserDefinedProperties;
    private static Guid FMTID_ImageSummaryInformation = k_FormatId.FMTID_ImageSummaryInformation;
    private static Guid FMTID_AudioSummaryInformation = k_FormatId.FMTID_AudioSummaryInformation;
    private static Guid FMTID_VideoSummaryInformation = k_FormatId.FMTID_VideoSummaryInformation;
    private static Guid FMTID_MediaFileSummaryInformation = k_FormatId.FMTID_MediaFileSummaryInformation;
    private static Guid FMTID_Music = k_FormatId.FMTID_Music;

    private static Guid FMTID_ImageProperties = k_FormatId.FMTID_ImageProperties;
    /// <summary>
    /// Maps each supported property to a shell property key, which is a format id plus a property
    /// id. It is static and is filled once by the static constructor.
    /// </summary>
    private static Dictionary<e_FileProperty, PropertyKey> mk_PropertyMap = new Dictionary<e_FileProperty, PropertyKey>();

    /// <summary>
    /// GenerateColumnMapping treats this result as the end of the column list. Any other non-zero
    /// result only skips the current column.
    /// </summary>
    private const int ElementNotFoundResult = -2147316575;

    /// <summary>
    /// The supported range is inclusive and depends on the numeric order of e_FileProperty. A
    /// property inside the range that has no entry in mk_PropertyMap still yields no value.
    /// </summary>
    public const e_FileProperty SupportedMin = e_FileProperty.Resolution;
    public const e_FileProperty SupportedMax = e_FileProperty.Max;

    public static bool IsPropertySupported(e_FileProperty ae_Property)
    {
      return ae_Property >= SupportedMin && ae_Property <= SupportedMax;
    }

    /// <summary>
    /// The bound folder of the file's directory. mr_FileItemPtr is the file's ID list relative to
    /// this folder, and mr_ItemListPtr is the directory's ID list relative to the desktop. Both ID
    /// lists are freed with FreeCoTaskMem in Dispose.
    /// </summary>
    private IShellFolder2 mk_ShellFolder2;
    private IShellFolder mk_DesktopShellFolder;
    private IntPtr mr_FileItemPtr;
    private IntPtr mr_ItemListPtr;

    /// <summary>
    /// AudioDuration and VideoDuration map to the same key, so they share one column and one cached
    /// value. AddMapping uses Add, so mapping the same property twice would throw.
    /// </summary>
    static k_ShellFolderStorage()
    {
      AddMapping(e_FileProperty.AudioDuration, 3, FMTID_AudioSummaryInformation);
      AddMapping(e_FileProperty.VideoDuration, 3, FMTID_AudioSummaryInformation);
      AddMapping(e_FileProperty.AudioBitRate, 4, FMTID_AudioSummaryInformation);
      AddMapping(e_FileProperty.VideoBitRate, 8, FMTID_VideoSummaryInformation);
      AddMapping(e_FileProperty.AudioCompression, 10, FMTID_AudioSummaryInformation);
      AddMapping(e_FileProperty.VideoCompression, 10, FMTID_VideoSummaryInformation);
      AddMapping(e_FileProperty.VideoFrameWidth, 3, FMTID_VideoSummaryInformation);
      AddMapping(e_FileProperty.VideoFrameHeight, 4, FMTID_VideoSummaryInformation);
      AddMapping(e_FileProperty.Resolution, 13, FMTID_ImageSummaryInformation);
    }

    /// <summary>
    /// Requires mk_ShellFolder2 to be bound already, which is why the constructor calls it last. It
    /// probes at most 1000 columns. It keeps only the columns whose property key appears in
    /// mk_PropertyMap, and records each one with its default state.
    /// </summary>
    internal void GenerateColumnMapping()
    {
      for (uint col = 0; col < 1000; col++)
      {
        PropertyKey prop_key;
        SHCOLSTATEF state;
        int res = mk_ShellFolder2.GetDefaultColumnState(col, out state);
        if (res == ElementNotFoundResult)
          break;
        if (res != 0)
          continue;

        res = mk_ShellFolder2.MapColumnToSCID(col, out prop_key);
        if (res == ElementNotFoundResult)
          break;
        if (res != 0)
          continue;

        // The key is matched field by field, on pid and fmtid.
        if (!mk_PropertyMap.Values.Any(p => p.pid == prop_key.pid && p.fmtid == prop_key.fmtid))
          continue;

        mk_ColumnMappings.Add(new k_ColumnMapping{ mui_Column = col, mr_PropertyKey = prop_key, me_State = state });
      }
    }

    /// <summary>
    /// Caches display text per property key for this file. A failed read of a detail is cached as
    /// null, so it is not asked for again.
    /// </summary>
    private Dictionary<PropertyKey, object> mk_LoadedProperties = new Dictionary<PropertyKey, object>();
    private List<k_ColumnMapping> mk_ColumnMappings = new List<k_ColumnMapping>();

    /// <summary>
    /// The path is split into directory and file name. For example, C:\dir\a.mp3 gives C:\dir and
    /// a.mp3. The directory is parsed relative to the desktop, and the file name relative to the
    /// bound directory folder.
    /// </summary>
    public k_ShellFolderStorage(string as_FilePath)
    {
      string file_name = Path.GetFileName(as_FilePath);
      string dir_name = Path.GetDirectoryName(as_FilePath);

      Shell32Lib.SHGetDesktopFolder(out mk_DesktopShellFolder);

      SFGAO attibutes = 0;
      uint eaten = 0;
      mk_DesktopShellFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, dir_name, ref eaten, out mr_ItemListPtr, ref attibutes);

      Guid guid = typeof(IShellFolder2).GUID;
      mk_ShellFolder2 = mk_DesktopShellFolder.BindToObject(mr_ItemListPtr, IntPtr.Zero, ref guid) as IShellFolder2;

      mk_ShellFolder2.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, file_name, ref eaten, out mr_FileItemPtr, ref attibutes);

      GenerateColumnMapping();
    }

    /// <summary>
    /// When the raw lookup succeeds but finds no text, T's default is returned with true. The
    /// stored values are strings, so a T other than string or object makes the cast throw.
    /// </summary>
    public bool TryGetValue<T>(e_FileProperty ae_Property, out T ak_Value)
    {
      object val;
      bool res = TryGetValueRaw(ae_Property, out val);
      if (!res || val == null)
      {
        ak_Value = default(T);
        return res;
      }

      ak_Value = (T)val;
      return res;
    }

    /// <summary>
    /// Two parallel lists, where the property id at each index belongs to the property at the same
    /// index. The lists are reference types, so items added through a copy of this struct also
    /// reach the copy stored in a dictionary.
    /// </summary>
    private struct r_PropertyList
    {
      internal List<UInt32> mk_PropIds;
      internal List<e_FileProperty> mk_Properties;

      internal r_PropertyList(List<UInt32> ak_PropIds, List<e_FileProperty> ak_Properties)
      {
        mk_PropIds = ak_PropIds;
        mk_Properties = ak_Properties;
      }
    }

    /// <summary>
    /// Returns false when the property has no key, when no column carries that key, or when a COM
    /// call throws; the exception is traced. When the column exists but GetDetailsOf returns
    /// non-zero, the result is true with a null value.
    /// </summary>
    internal bool TryGetValueRaw(e_FileProperty ae_Property, out object ak_Value)
    {
      try
      {
        PropertyKey prop_key;
        if (!mk_PropertyMap.TryGetValue(ae_Property, out prop_key))
        {
          ak_Value = null;
          return false;
        }

        object val = null;
        if (!mk_LoadedProperties.TryGetValue(prop_key, out val))
        {
          // When more than one column carries the key, the first recorded column is used.
          k_ColumnMapping mapping = mk_ColumnMappings.FirstOrDefault(c => c.mr_PropertyKey.fmtid == prop_key.fmtid && c.mr_PropertyKey.pid == prop_key.pid);
          if (mapping == null)
          {
            ak_Value = null;
            return false;
          }

          ShellDetails str;
          if (mk_ShellFolder2.GetDetailsOf(mr_FileItemPtr, mapping.mui_Column, out str) == 0)
          {
            // The text is copied into a MAX_PATH-character buffer. StrRetToBuf frees a STRRET_WSTR
            // string itself.
            StringBuilder sb = new StringBuilder(Kernel32Lib.MAX_PATH);
            Shell32Lib.StrRetToBuf(ref str.str, mr_FileItemPtr, sb, Kernel32Lib.MAX_PATH);
            val = sb.ToString();
          }

          mk_LoadedProperties.Add(prop_key, val);
        }

        ak_Value = val;
        return true;
      }
      catch (COMException e)
      {
        Trace.TraceError(e.ToString());

        ak_Value = null;
        return false;
      }
    }

    /// <summary>
    /// Unsupported properties are left out of the result. Supported ones are always added, with
    /// null when no value could be read, and the order of the input is kept.
    /// </summary>
    public IDictionary<e_FileProperty, object> GetValues(IEnumerable<e_FileProperty> ak_Properties)
    {
      Dralevio.Collections.Generic.k_ListDictionary<e_FileProperty, object> values = new Dralevio.Collections.Generic.k_ListDictionary<e_FileProperty, object>();
      foreach (e_FileProperty prop in ak_Properties)
      {
        if (IsPropertySupported(prop))
        {
          object val;
          TryGetValueRaw(prop, out val);
          values.Add(new KeyValuePair<e_FileProperty, object>(prop, val));
        }
      }
      return values;
    }

    private static void AddMapping(e_FileProperty ae_Property, int ai_PropertyId, Guid ar_PropertySetGuid)
    {
      mk_PropertyMap.Add(ae_Property, new PropertyKey { fmtid = ar_PropertySetGuid, pid = (uint)ai_PropertyId });
    }

    /// <summary>
    /// Groups the mapped properties by format id. For example, AudioBitRate (pid 4) and
    /// AudioCompression (pid 10) end up in one audio entry with pids [4, 10]. Properties that are
    /// not mapped are skipped.
    /// </summary>
    private static IDictionary<Guid, r_PropertyList> GetMappings(IEnumerable<e_FileProperty> ak_Properties)
    {
      var prop_ids = new k_ListDictionary<Guid, r_PropertyList>();
      foreach (e_FileProperty prop in ak_Properties)
      {
        PropertyKey prop_key;
        if (!mk_PropertyMap.TryGetValue(prop, out prop_key))
          continue;
        r_PropertyList prop_list;
        if (!prop_ids.TryGetValue(prop_key.fmtid, out prop_list))
        {
          prop_list = new r_PropertyList(new List<UInt32>(), new List<e_FileProperty>());
          prop_ids.Add(prop_key.fmtid, prop_list);
        }
        prop_list.mk_PropIds.Add(prop_key.pid);
        prop_list.mk_Properties.Add(prop);
      }
      return prop_ids;
    }

    /// <summary>
    /// Runs Dispose if the object was not disposed explicitly.
    /// </summary>
    ~k_ShellFolderStorage()
    {
      Dispose();
    }

    /// <summary>
    /// Each field is cleared after it is released, so a second call, such as the one from the
    /// finalizer, does nothing.
    /// </summary>
    public void Dispose()
    {
      if (mk_DesktopShellFolder != null)
        Marshal.ReleaseComObject(mk_DesktopShellFolder);
      mk_DesktopShellFolder = null;

      if (mk_ShellFolder2 != null)
        Marshal.ReleaseComObject(mk_ShellFolder2);
      mk_ShellFolder2 = null;

      if (mr_FileItemPtr != IntPtr.Zero)
        Marshal.FreeCoTaskMem(mr_FileItemPtr);
      mr_FileItemPtr = IntPtr.Zero;

      if (mr_ItemListPtr != IntPtr.Zero)
        Marshal.FreeCoTaskMem(mr_ItemListPtr);
      mr_ItemListPtr = IntPtr.Zero;
    }

    /// <summary>
    /// One detail column that carries a mapped property: its column index, its property key and its
    /// default column state.
    /// </summary>
    private class k_ColumnMapping
    {
      public UInt32 mui_Column;
      public PropertyKey mr_PropertyKey;
      public SHCOLSTATEF me_State;
    }
  }
}
