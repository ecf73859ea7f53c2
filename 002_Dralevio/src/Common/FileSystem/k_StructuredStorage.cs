/*
 * Opens a structured storage file through StgOpenStorageEx, asking for its IPropertySetStorage,
 * and reads OLE property values from it. A static table maps each known e_FileProperty to a
 * property-set format ID and a PROPSPEC. GetMappings groups the requested properties by set, so
 * GetValues opens each set once and reads all of its properties with one ReadMultiple call;
 * TryGetValue does the same for a single property. Each IPropertyStorage is released right after
 * its read, while the set storage lives until Dispose, so callers should dispose the object as the
 * provider does with using.
 */
using System.Diagnostics;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dralevio.Common.Win32Api;
using Dralevio.Collections.Generic;
using PROPSPEC = Dralevio.Common.Win32Api.Ole32Lib.PROPSPEC;
using STGM_Modes = Dralevio.Common.Win32Api.Ole32Lib.STGM_Modes;
using STGFMT = Dralevio.Common.Win32Api.Ole32Lib.STGFMT;
using IPropertySetStorage = Dralevio.Common.Win32Api.Ole32Lib.IPropertySetStorage;
using IPropertyStorage = Dralevio.Common.Win32Api.Ole32Lib.IPropertyStorage;
using STATPROPSETSTG = Dralevio.Common.Win32Api.Ole32Lib.STATPROPSETSTG;

namespace Dralevio.Common.FileSystem
{

  /// <summary>
  /// Provides access to structured storage files (files with the .doc, .xls, .ppt extension among others).
  /// </summary>
  [ComVisible(false)]
  public class k_StructuredStorage : System.IDisposable
  {

    /// <summary>
    /// Locates one property: the format ID of its property set and the PROPSPEC that names it
    /// inside that set.
    /// </summary>
    private struct r_GuidProp
    {
      internal System.Guid mr_Guid;
      internal PROPSPEC mr_Prop;

      internal r_GuidProp(ref System.Guid ar_Guid, ref PROPSPEC ar_Prop)
      {
        mr_Guid = ar_Guid;
        mr_Prop = ar_Prop;
      }
    }

    /// <summary>
    /// Two parallel lists for one property set: the i-th PROPSPEC is read into the i-th
    /// e_FileProperty, and GetValues pairs them by that shared index.
    /// </summary>
    private struct r_PropertyList
    {
      internal List<PROPSPEC> mk_OleProps;
      internal List<e_FileProperty> mk_Properties;

      internal r_PropertyList(List<PROPSPEC> ak_OleProps, List<e_FileProperty> ak_Properties)
      {
        mk_OleProps = ak_OleProps;
        mk_Properties = ak_Properties;
      }
    }

    /// <summary>
    /// The GUIDs are held in static fields because the calls below pass them by ref, which needs an
    /// assignable variable.
    /// </summary>
    private static System.Guid IID_IPropertySetStorage = Ole32Lib.IID_IPropertySetStorage;
    private static System.Guid FMTID_PropertyStorage = k_FormatId.FMTID_PropertyStorage;
    private static System.Guid FMTID_SummaryInformation = k_FormatId.FMTID_SummaryInformation;
    private static System.Guid FMTID_DocSummaryInformation = k_FormatId.FMTID_DocSummaryInformation;
    private static System.Guid FMTID_UserDefinedProperties = k_FormatId.FMTID_UserDefinedProperties;
    private static System.Guid FMTID_ImageSummaryInformation = k_FormatId.FMTID_ImageSummaryInformation;
    private static System.Guid FMTID_AudioSummaryInformation = k_FormatId.FMTID_AudioSummaryInformation;
    private static System.Guid FMTID_VideoSummaryInformation = k_FormatId.FMTID_VideoSummaryInformation;
    private static System.Guid FMTID_MediaFileSummaryInformation = k_FormatId.FMTID_MediaFileSummaryInformation;
    private static System.Guid FMTID_Music = k_FormatId.FMTID_Music;
    private static System.Guid FMTID_ImageProperties = k_FormatId.FMTID_ImageProperties;

    /// <summary>
    /// Provides a mapping for property key values to their respective property sets.
    /// </summary>
    private static Dictionary<e_FileProperty, r_GuidProp> mk_PropertyMap = new Dictionary<e_FileProperty, r_GuidProp>();

    /// <summary>
    /// Runs once before the type is first used; only these five keys get mappings, so GetMappings
    /// drops any other e_FileProperty and TryGetValue returns false for it.
    /// </summary>
    static k_StructuredStorage()
    {
      AddMapping(e_FileProperty.StandardMax, 2, ref FMTID_SummaryInformation);
      AddMapping(e_FileProperty.Subject, 3, ref FMTID_SummaryInformation);
      AddMapping(e_FileProperty.Author, 4, ref FMTID_SummaryInformation);
      AddMapping(e_FileProperty.Keywords, 5, ref FMTID_SummaryInformation);
      AddMapping(e_FileProperty.Comments, 6, ref FMTID_SummaryInformation);
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException on a repeated key, so each e_FileProperty can be
    /// mapped only once.
    /// </summary>
    private static void AddMapping(e_FileProperty ae_Property, int ai_PropertyId, ref System.Guid ar_PropertySetGuid)
    {
      PROPSPEC lk_Prop = new PROPSPEC(ai_PropertyId);
      mk_PropertyMap.Add(ae_Property, new r_GuidProp(ref ar_PropertySetGuid, ref lk_Prop));
    }

    /// <summary>
    /// Example: requesting Author, Subject and an unmapped key gives one entry for
    /// FMTID_SummaryInformation with OleProps [4, 3] and Properties [Author, Subject]; the unmapped
    /// key is dropped.
    /// </summary>
    private static IDictionary<System.Guid, r_PropertyList> GetMappings(IEnumerable<e_FileProperty> ak_Properties)
    {
      k_ListDictionary<System.Guid, r_PropertyList> lk_Mappings = new k_ListDictionary<System.Guid, r_PropertyList>();

      foreach (e_FileProperty le_Prop in ak_Properties)
      {
        r_GuidProp lk_GuidProp;
        if (mk_PropertyMap.TryGetValue(le_Prop, out lk_GuidProp))
        {
          r_PropertyList lk_PropertyList;
          if (!lk_Mappings.TryGetValue(lk_GuidProp.mr_Guid, out lk_PropertyList))
          {
            lk_PropertyList = new r_PropertyList(new List<PROPSPEC>(), new List<e_FileProperty>());
            lk_Mappings.Add(lk_GuidProp.mr_Guid, lk_PropertyList);
          }
          // r_PropertyList is a struct, but its fields are list references, so adding through the
          // copy from TryGetValue fills the lists held in lk_Mappings.
          lk_PropertyList.mk_OleProps.Add(lk_GuidProp.mr_Prop);
          lk_PropertyList.mk_Properties.Add(le_Prop);
        }
      }
      return lk_Mappings;
    }

    private IPropertySetStorage mk_PropertySetStorage;

    public k_StructuredStorage(string as_FilePath, bool ab_ReadOnly)
    {
      // Both modes open the file exclusively; the read-only case adds no access flag, leaving the
      // read access that STGM gives when no access bits are set.
      STGM_Modes re_Mode = STGM_Modes.ShareExclusive;
      if (!ab_ReadOnly)
      {
        re_Mode |= STGM_Modes.AccessReadWrite;
      }
      int li_Hr = Ole32Lib.StgOpenStorageEx(
          as_FilePath,
          re_Mode,
          STGFMT.STGFMT_ANY,
          0,
          System.IntPtr.Zero,
          System.IntPtr.Zero,
          ref IID_IPropertySetStorage,
          out mk_PropertySetStorage);
      // A failed HRESULT becomes an exception, so a constructed object always holds an opened
      // property set storage.
      if (li_Hr != Ole32Lib.S_OK)
      {
        Marshal.ThrowExceptionForHR(li_Hr);
      }
    }

    /// <summary>
    /// Returns a COM enumerator over the property sets defined in the file.
    /// </summary>
    internal System.Collections.Generic.IEnumerator<STATPROPSETSTG> PropertySets
    {
      // Every get builds a new enumerator from a fresh Enum() call.
      get { return new ComEnumeratorSTATPROPSETSTG(mk_PropertySetStorage.Enum()); }
    }

    /// <summary>
    /// Returns IEnumerable over the property set GUIDs defined in the file.
    /// </summary>
    public System.Collections.Generic.IEnumerable<System.Guid> PropertySetGuids
    {
      // Runs lazily, only as the caller iterates, and each new iteration asks PropertySets for a
      // new enumerator.
      get
      {
        System.Collections.Generic.IEnumerator<STATPROPSETSTG> lk_PropertySets = PropertySets;
        while (lk_PropertySets.MoveNext())
        {
          yield return lk_PropertySets.Current.FmtID;
        }
      }
    }

    /// <summary>
    /// The caller owns the returned IPropertyStorage and must release it, as TryGetValue and
    /// GetValues do with ReleaseComObject.
    /// </summary>
    internal IPropertyStorage GetProperties(ref System.Guid ar_SetGuid, bool ab_ReadOnly)
    {
      STGM_Modes re_Mode = (ab_ReadOnly ? (STGM_Modes.ShareExclusive | STGM_Modes.AccessRead)
          : (STGM_Modes.ShareExclusive | STGM_Modes.AccessReadWrite));
      return mk_PropertySetStorage.Open(ref ar_SetGuid, re_Mode);
    }
    /// <summary>
    /// These helpers each open one fixed property set with the same read-only or read-write choice.
    /// </summary>
    internal IPropertyStorage GetSummaryProperties(bool ab_ReadOnly)
    {
      return GetProperties(ref FMTID_SummaryInformation, ab_ReadOnly);
    }
    internal IPropertyStorage GetDocSummaryProperties(bool ab_ReadOnly)
    {
      return GetProperties(ref FMTID_DocSummaryInformation, ab_ReadOnly);
    }
    internal IPropertyStorage GetUserDefinedProperties(bool ab_ReadOnly)
    {
      return GetProperties(ref FMTID_UserDefinedProperties, ab_ReadOnly);
    }
    internal IPropertyStorage GetImageSummaryProperties(bool ab_ReadOnly)
    {
      return GetProperties(ref FMTID_ImageSummaryInformation, ab_ReadOnly);
    }
    internal IPropertyStorage GetAudioSummaryProperties(bool ab_ReadOnly)
    {
      return GetProperties(ref FMTID_AudioSummaryInformation, ab_ReadOnly);
    }
    internal IPropertyStorage GetVideoSummaryProperties(bool ab_ReadOnly)
    {
      return GetProperties(ref FMTID_VideoSummaryInformation, ab_ReadOnly);
    }
    internal IPropertyStorage GetMediaFileSummaryProperties(bool ab_ReadOnly)
    {
      return GetProperties(ref FMTID_MediaFileSummaryInformation, ab_ReadOnly);
    }
    internal IPropertyStorage GetMusicProperties(bool ab_ReadOnly)
    {
      return GetProperties(ref FMTID_Music, ab_ReadOnly);
    }
    internal IPropertyStorage GetImageProperties(bool ab_ReadOnly)
    {
      return GetProperties(ref FMTID_ImageProperties, ab_ReadOnly);
    }

    /// <summary>
    /// Returns true only for a mapped property whose set opens and reads without a COMException;
    /// the value is cast straight to T, so T must match the boxed type ReadMultiple produced. On
    /// failure the error is traced and ak_Value is default(T).
    /// </summary>
    public bool TryGetValue<T>(e_FileProperty ae_Property, out T ak_Value)
    {
      try
      {
        r_GuidProp lk_GuidProp;
        IPropertyStorage lk_PropertyStorage;
        if (mk_PropertyMap.TryGetValue(ae_Property, out lk_GuidProp) &&
            (lk_PropertyStorage = GetProperties(ref lk_GuidProp.mr_Guid, true)) != null)
        {
          PROPSPEC[] lk_Specs = new PROPSPEC[] { lk_GuidProp.mr_Prop };
          object[] lk_Values = new object[1];
          try
          {
            lk_PropertyStorage.ReadMultiple(1, lk_Specs, lk_Values);
          }
          finally
          {
            // Releases the property storage even when ReadMultiple throws; the cast below works on
            // the managed object already in lk_Values.
            Marshal.ReleaseComObject(lk_PropertyStorage);
          }
          ak_Value = (T)lk_Values[0];
          return true;
        }
      }
      catch (System.Runtime.InteropServices.COMException lk_Exception)
      {
        Trace.TraceError(lk_Exception.ToString());
      }
      ak_Value = default(T);
      return false;
    }

    /// <summary>
    /// Reads one property set at a time; a COMException in one set is traced, its properties are
    /// left out and the other sets are still read, so the result can hold fewer keys than were
    /// requested.
    /// </summary>
    public IDictionary<e_FileProperty, object> GetValues(IEnumerable<e_FileProperty> ak_Properties)
    {
      k_ListDictionary<e_FileProperty, object> lk_Values = new k_ListDictionary<e_FileProperty, object>();
      foreach (KeyValuePair<System.Guid, r_PropertyList> lk_MapL in GetMappings(ak_Properties))
      {
        System.Guid lr_Guid = lk_MapL.Key;
        try
        {
          IPropertyStorage lk_Props;
          if ((lk_Props = GetProperties(ref lr_Guid, true)) != null)
          {
            PROPSPEC[] props = lk_MapL.Value.mk_OleProps.ToArray();
            object[] values = new object[props.Length];
            try
            {
              lk_Props.ReadMultiple(props.Length, props, values);
            }
            finally
            {
              Marshal.ReleaseComObject(lk_Props);
            }
            // Pairs each read value with its key by the shared index of the two lists in
            // r_PropertyList.
            for (int i = 0; i != props.Length; ++i)
            {
              lk_Values.Add(lk_MapL.Value.mk_Properties[i], values[i]);
            }
          }
        }
        catch (System.Runtime.InteropServices.COMException lk_Exception)
        {
          Trace.TraceError(lk_Exception.ToString());
        }
      }
      return lk_Values;
    }

    ~k_StructuredStorage()
    {
      // The finalizer reuses Dispose to release the COM object if the caller did not.
      Dispose();
    }

    public void Dispose()
    {
      // ReleaseComObject returns the remaining reference count; the field is cleared only when
      // that count reaches zero, after which further calls do nothing.
      if (mk_PropertySetStorage != null && Marshal.ReleaseComObject(mk_PropertySetStorage) == 0)
      {
        mk_PropertySetStorage = null;
      }
    }
  }
}
