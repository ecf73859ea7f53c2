/*
 * Reads an XML string file into a caller-supplied IStringDictionary, either to find one string by
 * id and locale (TryLoad) or to find a string id by its Name metadata (TryResolveName). Each call
 * stores its request in mk_Context and parses the main file, then the files linked by Locale or
 * Meta Src attributes, then optionally a probed .meta file, and clears the context afterwards.
 * While parsing, ReadString adds each String with a non-zero Id under the Lcid held in mi_Lcid,
 * and ReadMetaInfo adds metadata. Both check each entry against the request. The whole file set is
 * read again on every call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Dralevio.Configuration;

namespace Dralevio.Common.Text
{
  public class k_XmlStringLoader : IStringLoader
  {
    #region enums, structs
    private enum e_StringType
    {
      TextPlain,
      TextHtml,
      TextXml,
      ApplicationXHtmlXml
    }

    /// <summary>
    /// Holds one request and its answer for the length of a TryLoad or TryResolveName call. In id
    /// mode mi_Id and mk_Lcids are the question and ms_String starts null as the answer; in name
    /// mode ms_String is the question and mi_Id starts at 0 as the answer.
    /// </summary>
    private class k_OperationalContext
    {
      internal int mi_Id;
      internal int[] mk_Lcids;
      internal string ms_String;
      internal IStringDictionary mk_Dictionary;

      internal k_OperationalContext(int ai_Id, int[] ak_Lcids, IStringDictionary ak_Dictionary)
      {
        mi_Id = ai_Id;
        mk_Lcids = ak_Lcids;
        mk_Dictionary = ak_Dictionary;
      }
      internal k_OperationalContext(string as_String, IStringDictionary ak_Dictionary)
      {
        ms_String = as_String;
        mk_Dictionary = ak_Dictionary;
      }
    }
    #endregion

    #region members
    private string ms_FullFileName;
    private int mi_DefaultLocaleId;
    private string ms_Version;
    private bool mb_Autoprobing;
    private string ms_Basename;

    /// <summary>
    /// Lcid that String elements are currently filed under: LoadStringFile sets the file's value,
    /// ReadLocales changes it at each Locale start, and the end of a Locale restores the file's
    /// value.
    /// </summary>
    private int mi_Lcid;
    #endregion

    /// <summary>
    /// Non-null only during TryLoad or TryResolveName; ReadString and ReadMetaInfo dereference it,
    /// so LoadStringTable must run inside one of those calls.
    /// </summary>
    private k_OperationalContext mk_Context;

    #region helpers

    /// <summary>
    /// Maps the MIME values of Type and DefaultType attributes; any other value counts as plain
    /// text.
    /// </summary>
    private static e_StringType ConvertMimeToType(string as_Value)
    {
      switch (as_Value)
      {
        case "text/html":
          return e_StringType.TextHtml;
        case "text/xml":
          return e_StringType.TextXml;
        case "application/xhtml+xml":
          return e_StringType.ApplicationXHtmlXml;
        default:
          return e_StringType.TextPlain;
      }
    }

    #endregion

    /// <summary>
    /// Resolves the name against the current directory once, so later loads use the stored full
    /// path; the file must exist now, though it is opened only when a load runs.
    /// </summary>
    public k_XmlStringLoader(string as_FileName)
    {
      FileInfo lk_FileInfo = new FileInfo(as_FileName);
      if (!lk_FileInfo.Exists)
        throw new FileNotFoundException("k_XmlStringLoader: File not found \"" + lk_FileInfo.FullName + "\"");

      ms_FullFileName = lk_FileInfo.FullName;
    }

    #region xml loading functions

    /// <summary>
    /// Settings from a Strings element stay on the instance and are not reset between calls, so
    /// AutoProbing and BaseName from any file read, linked ones included, remain in force for later
    /// loads.
    /// </summary>
    private void ReadStringTable(XmlTextReader ak_Reader)
    {
      while (ak_Reader.MoveToNextAttribute())
      {
        switch (ak_Reader.Name)
        {
          case "DefaultLcid":
            mi_DefaultLocaleId = XmlConvert.ToInt32(ak_Reader.Value);
            break;
          case "AutoProbing":
            mb_Autoprobing = XmlConvert.ToBoolean(ak_Reader.Value);
            break;
          case "BaseName":
            ms_Basename = ak_Reader.Value;
            break;
          case "Version":
            ms_Version = ak_Reader.Value;
            break;
        }
      }
    }

    private string ReadLocales(XmlTextReader ak_Reader)
    {
      string ls_Src = string.Empty;
      // Strings under a Locale without Lcid are stored under UInt16.MaxValue, like strings
      // outside any Locale.
      mi_Lcid = UInt16.MaxValue;

      while (ak_Reader.MoveToNextAttribute())
      {
        switch (ak_Reader.Name)
        {
          case "Lcid":
            // XmlConvert.ToUInt16 throws for values outside 0-65535 or for non-numbers, which
            // aborts the whole load.
            mi_Lcid = XmlConvert.ToUInt16(ak_Reader.Value);
            break;
          case "DefaultType":
            ConvertMimeToType(ak_Reader.Value);
            break;
          case "Src":
            ls_Src = ak_Reader.Value;
            break;
        }
      }
      return ls_Src;
    }

    private void ReadString(XmlTextReader ak_Reader)
    {
      int li_Id = 0;
      while (ak_Reader.MoveToNextAttribute())
      {
        switch (ak_Reader.Name)
        {
          case "Id":
            li_Id = XmlConvert.ToInt32(ak_Reader.Value);
            break;
          case "Type":
            ConvertMimeToType(ak_Reader.Value);
            break;
        }
      }
      // Moves from the attribute list back to the element so ReadString reads its text content.
      ak_Reader.MoveToContent();
      string ls_Value = ak_Reader.ReadString();
      // An Id of 0, which is also the value when the Id attribute is missing, skips the string
      // entirely.
      if (li_Id != 0)
      {
        mk_Context.mk_Dictionary.Add(li_Id, mi_Lcid, ls_Value);
        // Only the first match in reading order is kept. The main file is read before linked
        // files, so for Lcids {1031, 65535} a language-neutral string in the main file wins over a
        // 1031 string in a linked Locale file, whatever the array order.
        if (mk_Context.ms_String == null && li_Id == mk_Context.mi_Id && mk_Context.mk_Lcids != null)
          if (Array.IndexOf(mk_Context.mk_Lcids, mi_Lcid) != -1)
            mk_Context.ms_String = ls_Value;
      }
    }

    /// <summary>
    /// Reads only the Group element's own attributes; the String elements inside a Group are still
    /// read by the main loop and filed under the current Lcid.
    /// </summary>
    private void ReadGroup(XmlTextReader ak_Reader)
    {
      int li_Id = 0;
      string ls_Name = string.Empty;
      while (ak_Reader.MoveToNextAttribute())
      {
        switch (ak_Reader.Name)
        {
          case "Id":
            li_Id = XmlConvert.ToInt32(ak_Reader.Value);
            break;
          case "Name":
            ls_Name = ak_Reader.Value;
            break;
        }
      }
    }

    private string ReadMeta(XmlTextReader ak_Reader)
    {
      string ls_Src = string.Empty;
      while (ak_Reader.MoveToNextAttribute())
        if (ak_Reader.Name == "Src")
          ls_Src = ak_Reader.Value;
      return ls_Src;
    }

    private void ReadMetaInfo(XmlTextReader ak_Reader)
    {
      int li_Id = 0;
      ushort ls_Lcid = UInt16.MaxValue;
      while (ak_Reader.MoveToNextAttribute())
      {
        switch (ak_Reader.Name)
        {
          case "StringId":
            li_Id = XmlConvert.ToInt32(ak_Reader.Value);
            break;
          case "Lcid":
            ls_Lcid = XmlConvert.ToUInt16(ak_Reader.Value);
            break;
        }
      }
      // ReadSubtree needs the reader on the element, not on an attribute. Disposing the subtree
      // reader leaves the outer reader on the MetaInfo end tag, so the main loop never sees its
      // children, even when the id is missing and the method returns early.
      ak_Reader.MoveToElement();
      using (XmlReader lk_MetaReader = ak_Reader.ReadSubtree())
      {
        if (li_Id == 0)
          return;

        k_StringInfo lk_StringInfo = new k_StringInfo(0);
        bool lb_Advanced = false;
        // ReadElementContentAsInt and ReadElementContentAsBoolean leave the reader on the node
        // after the element; lb_Advanced makes the loop examine that node instead of reading past
        // it. A Width or Expandable value that does not parse throws and aborts the load.
        while (lb_Advanced || lk_MetaReader.Read())
        {
          lb_Advanced = false;
          if (lk_MetaReader.NodeType == XmlNodeType.Element)
          {
            switch (lk_MetaReader.Name)
            {
              case "Name":
                lk_StringInfo.TryAddMetaProperty("Name", lk_MetaReader.ReadString());
                break;
              case "Description":
                lk_StringInfo.TryAddMetaProperty("Description", lk_MetaReader.ReadString());
                break;
              case "Width":
                lk_StringInfo.TryAddMetaProperty("Width", lk_MetaReader.ReadElementContentAsInt());
                lb_Advanced = true;
                break;
              case "Expandable":
                lk_StringInfo.IsExpandable = lk_MetaReader.ReadElementContentAsBoolean();
                lb_Advanced = true;
                break;
            }
          }
        }
        mk_Context.mk_Dictionary.AddInfo(li_Id, ls_Lcid, lk_StringInfo);
        // In name mode the first MetaInfo whose Name equals the requested name supplies its
        // StringId; Name "Title" on StringId 12 sets mi_Id to 12, and the mi_Id check then blocks
        // later matches.
        if (mk_Context.mi_Id == 0 && mk_Context.ms_String != null)
        {
          object lp_Name = null;
          if (lk_StringInfo.TryGetMetaProperty("Name", ref lp_Name))
          {
            string ls_Value = lp_Name as string;
            if (ls_Value == mk_Context.ms_String)
              mk_Context.mi_Id = li_Id;
          }
        }
      }
    }

    /// <summary>
    /// Returns the Src values of Locale and Meta elements, relative to the main file's directory,
    /// each with the Lcid that the strings of that file are filed under: the linking Locale's, or
    /// language neutral for Meta. Files found this way are read, but links inside them are not
    /// followed.
    /// </summary>
    private IEnumerable<KeyValuePair<string, int>> LoadStringFile(string as_File, int ai_FileLcid)
    {
      List<KeyValuePair<string, int>> lk_Files = new List<KeyValuePair<string, int>>();
      using (XmlTextReader lk_Reader = new XmlTextReader(as_File))
      {
        // With no resolver, DTDs and external entities referenced by the file are not fetched.
        lk_Reader.XmlResolver = null;
        string ls_Src = string.Empty;
        // Strings outside any Locale take the file's Lcid, language neutral for the main file.
        mi_Lcid = ai_FileLcid;
        while (lk_Reader.Read())
        {
          if (lk_Reader.NodeType == XmlNodeType.EndElement && lk_Reader.Name == "Locale")
            mi_Lcid = ai_FileLcid;
          if (lk_Reader.NodeType == XmlNodeType.Element)
          {
            switch (lk_Reader.Name)
            {
              case "Strings":
                ReadStringTable(lk_Reader);
                break;
              case "Locale":
                // Read before ReadLocales moves onto the attributes; an empty Locale element has
                // no end tag, so the Lcid it set must be reset here instead.
                bool lb_Empty = lk_Reader.IsEmptyElement;
                ls_Src = ReadLocales(lk_Reader);
                if (ls_Src.Length > 0)
                {
                  // Pairs the Src with the Lcid just read from this Locale, before any reset, so
                  // the linked file's strings outside a Locale are filed under that Lcid.
                  lk_Files.Add(new KeyValuePair<string, int>(ls_Src, mi_Lcid));
                }
                if (lb_Empty)
                  mi_Lcid = ai_FileLcid;
                break;
              case "String":
                ReadString(lk_Reader);
                break;
              case "Group":
                ReadGroup(lk_Reader);
                break;
              case "Meta":
                ls_Src = ReadMeta(lk_Reader);
                if (ls_Src.Length > 0)
                {
                  lk_Files.Add(new KeyValuePair<string, int>(ls_Src, UInt16.MaxValue));
                }
                break;
              case "MetaInfo":
                ReadMetaInfo(lk_Reader);
                break;
            }
          }
        }
      }
      return lk_Files;
    }
    #endregion

    public void LoadStringTable(string as_File)
    {
      string ls_Path = Path.GetDirectoryName(as_File);
      // iterate locales, loads localized string files
      foreach (KeyValuePair<string, int> lk_File in LoadStringFile(as_File, UInt16.MaxValue))
      {
        // Src is relative to the main file's directory; a rooted Src makes Path.Combine return it
        // unchanged.
        string ls_SubFile = Path.Combine(ls_Path, lk_File.Key);
        LoadStringFile(ls_SubFile, lk_File.Value);
      }
      // Errors in the probed .meta file, its absence included, are only traced, while errors in
      // the main or linked files reach the caller; entries added before an error stay in the
      // dictionary. With no BaseName read, the probed name is just ".meta".
      if (mb_Autoprobing)
      {
        try
        {
          string ls_MetaFile = Path.Combine(ls_Path, ms_Basename + ".meta");
          LoadStringFile(ls_MetaFile, UInt16.MaxValue);
        }
        catch (Exception lk_Exception)
        {
          Trace.TraceError(lk_Exception.ToString());
        }
      }
    }

    /// <summary>
    /// Returns true only if a String with ai_Id was found under one of ak_Lcids, so a null ak_Lcids
    /// always gives false. Either way the dictionary receives every string read, and the finally
    /// clears the context even when parsing throws.
    /// </summary>
    public bool TryLoad(int ai_Id, int[] ak_Lcids, IStringDictionary ak_StringDictionary)
    {
      try
      {
        mk_Context = new k_OperationalContext(ai_Id, ak_Lcids, ak_StringDictionary);
        LoadStringTable(ms_FullFileName);

        return mk_Context.ms_String != null;
      }
      finally
      {
        mk_Context = null;
      }
    }

    /// <summary>
    /// Like TryLoad, fills the dictionary with everything read; the result only tells whether a
    /// MetaInfo Name equal to as_Name was found.
    /// </summary>
    public bool TryResolveName(string as_Name, IStringDictionary ak_StringDictionary)
    {
      try
      {
        mk_Context = new k_OperationalContext(as_Name, ak_StringDictionary);
        LoadStringTable(ms_FullFileName);

        return mk_Context.mi_Id != 0;
      }
      finally 
      {
        mk_Context = null;
      }
    }
  }
}
