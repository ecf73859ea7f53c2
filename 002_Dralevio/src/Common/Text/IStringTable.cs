/*
 * Declares lookup of localized texts by numeric id or by name, each with an optional explicit
 * language id, in Try, indexer and Load forms, plus k_StringInfo blocks by id only. Texts come
 * from the IStringLoader list kept through AddLoader and RemoveLoader and exposed read-only as
 * Loaders.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Localized texts by id or name. Without a language id, ActiveLcid is used; FallbackLcid and
    /// the language-neutral entries are tried after it.
    /// </summary>
    public interface IStringTable
    {
        Int32 ActiveLcid { get; set; }

        Int32 FallbackLcid { get; set; }

        /// <summary>
        /// The Try forms report whether a text was found through their Boolean result, with the
        /// text in the out parameter.
        /// </summary>
        Boolean TryLoad(Int32 ai_Id, out String as_String);

        Boolean TryLoad(Int32 ai_Id, Int32 ai_Lcid, out String as_String);

        Boolean TryLoad(String as_Name, out String as_String);

        Boolean TryLoad(String as_Name, Int32 ai_Lcid, out String as_String);

        Boolean TryLoadInfo(Int32 ai_Id, out k_StringInfo ak_StringInfo);

        Boolean TryLoadInfo(Int32 ai_Id, Int32 ai_Lcid, out k_StringInfo ak_StringInfo);

        String this[Int32 ai_Id] { get; }

        String this[Int32 ai_Id, Int32 ai_Lcid] { get; }

        String this[String as_Name] { get; }

        String this[String as_Name, Int32 ai_Lcid] { get; }

        String Load(Int32 ai_Id);

        String Load(Int32 ai_Id, Int32 ai_Lcid);

        String Load(String as_Name);

        String Load(String as_Name, Int32 ai_Lcid);

        k_StringInfo LoadInfo(Int32 ai_Id);

        k_StringInfo LoadInfo(Int32 ai_Id, Int32 ai_Lcid);

        void ClearCache();

        IStringMacroMap MacroMap { get; set; }

        IEnumerable<IStringLoader> Loaders { get; }

        void AddLoader(IStringLoader ak_Loader);

        void RemoveLoader(IStringLoader ak_Loader);
    }
}
