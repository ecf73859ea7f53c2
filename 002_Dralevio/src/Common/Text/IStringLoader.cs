using System;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Fills a string dictionary from some store.
    /// </summary>
    public interface IStringLoader
    {
        /// <summary>
        /// True when the text of ai_Id was found in one of the given languages.
        /// </summary>
        Boolean TryLoad(Int32 ai_Id, Int32[] ak_Lcids, IStringDictionary ak_StringDictionary);

        /// <summary>
        /// True when a string of that name exists; its info block with the Name goes to the
        /// dictionary.
        /// </summary>
        Boolean TryResolveName(String as_Name, IStringDictionary ak_StringDictionary);
    }
}
