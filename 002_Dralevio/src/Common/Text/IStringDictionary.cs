using System;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Receives texts and info blocks by string id and language id from an IStringLoader.
    /// </summary>
    public interface IStringDictionary
    {
        void Add(Int32 ai_Id, Int32 ai_Lcid, String as_String);

        void AddInfo(Int32 ai_Id, Int32 ai_Lcid, k_StringInfo ak_StringInfo);
    }
}
