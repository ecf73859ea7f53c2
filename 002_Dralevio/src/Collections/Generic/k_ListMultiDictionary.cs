using System.Collections.Generic;

namespace Dralevio.Collections.Generic
{
    /// We extend k_ListDictionary because it has knowledge about list semantics
    /// and we use the list's own Add to skip unique-key-only behavior of k_ListDictionary.Add.
    public class k_ListMultiDictionary<TKey, TValue> : k_ListDictionary<TKey, TValue>, IDictionary<TKey, TValue>
    {
        public k_ListMultiDictionary(){}

        public k_ListMultiDictionary(int ai_Capacity) : base(ai_Capacity){}

        /// <summary>
        /// Hides the unique-key Add: duplicate keys are appended. Lookups by key then find only the
        /// first match.
        /// </summary>
        public new void Add(TKey ak_Key, TValue ak_Value)
        {
            base.Add(new KeyValuePair<TKey, TValue>(ak_Key, ak_Value));
        }
    }
}
