using System;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
    /// <summary>
    /// Multiblackboard with ids shifted by some i_OffsetId:
    ///  - Calls (Gets, Sets, Removes) with id = i_Id actually refer to id = i_Id + i_OffsetId.
    ///  - Ids returned by methods like GetMultiple, FindAllMultiple are shifted back by i_OffsetId.
    /// </summary>
    public class k_ShiftedIdMultiBlackboard : IMultiBlackboard
    {
        /// <summary>
        /// Added to every outgoing id and subtracted from every id that comes back. For example,
        /// with offset 100, id 5 here is id 105 in the source board.
        /// </summary>
        private int mi_IdOffset;
        /// <summary>
        /// Set to null by Dispose. Any call after disposal dereferences null.
        /// </summary>
        private IMultiBlackboard mk_MultiBlackboard;

        /// <summary>
        /// Create multiblackboard with ids shifted by some <paramref name="ai_IdOffset"/>
        /// </summary>
        /// <param name="ai_IdOffset">Difference between ids in this blackboard and src blackboard</param>
        /// <param name="ak_SrcBlackboard">Blockboard source</param>
        public k_ShiftedIdMultiBlackboard( int ai_IdOffset, IMultiBlackboard ak_SrcBlackboard )
        {
            if( ak_SrcBlackboard == null )
                throw new ArgumentNullException( "ak_SrcBlackboard" );

            this.mi_IdOffset = ai_IdOffset;
            this.mk_MultiBlackboard = ak_SrcBlackboard;
        }

        #region IMultiBlackboard Members

        /// <summary>
        /// Gets blackboard key prefix.
        /// </summary>
        /// <returns>Blackboard key prefix as it was passed at createing BlackboardManager.Get( ... )</returns>
        public string GetPrefix()
        {
            // The prefix is passed through unchanged, since only ids are shifted.
            return mk_MultiBlackboard.GetPrefix();
        }

        /// <summary>
        /// Enumerates multiblackboard items (one item per id)
        /// </summary>
        /// <param name="ak_Ids">Collection of ids to enumerate</param>
        /// <param name="as_Key">Blackboard item to find in all blackboards</param>
        /// <returns>Single key item for each id in blackboard</returns>
        public IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> GetMultiple( IEnumerable<int> ak_Ids, string as_Key )
        {
            // Both the shift on ids going out and the shift back on results happen lazily as the
            // result is enumerated, not when this method is called. Int addition is unchecked by
            // default, so ids near int.MaxValue wrap around.
            foreach( var lk_Item in mk_MultiBlackboard.GetMultiple( ak_Ids.Select( ai_Id => ai_Id + this.mi_IdOffset ), as_Key ) )
            {
                yield return new KeyValuePair<int, KeyValuePair<string, r_Expirable>>( lk_Item.Key - this.mi_IdOffset, lk_Item.Value );
            }
        }

        /// <summary>
		/// Gets all string keys by blackboard id
		/// </summary>
		/// <param name="ak_Ids">Collection of blackboards id</param>
		/// <param name="as_KeySearchPattern">Key search pattern</param>
		/// <returns>Enumerator over keys and values</returns>
		/// <remarks>
        /// If key is more than one value at same time, then enumerator will return all of them.
		/// </remarks>
        public IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> FindAllMultiple( IEnumerable<int> ak_Ids, string as_KeySearchPattern )
        {
            // The same two-way shift as GetMultiple, so callers only ever see ids in this board's
            // own numbering.
            foreach( var lk_Item in mk_MultiBlackboard.FindAllMultiple( ak_Ids.Select( ai_Id => ai_Id + this.mi_IdOffset ), as_KeySearchPattern ) )
            {
                yield return new KeyValuePair<int, KeyValuePair<string, r_Expirable>>( lk_Item.Key - this.mi_IdOffset, lk_Item.Value );
            }
        }

		/// <summary>
		/// Set key/value to cells with specified identifiers
		/// </summary>
		/// <param name="ak_Ids">Collection of blackboards id</param>
		/// <param name="as_Key">Key</param>
		/// <param name="ar_Item">Value</param>
        public void SetMultiple( IEnumerable<int> ak_Ids, string as_Key, r_Expirable ar_Item )
        {
            // The ids are shifted lazily, inside whatever enumeration the source board performs.
            mk_MultiBlackboard.SetMultiple( ak_Ids.Select( ai_Id => ai_Id + this.mi_IdOffset ), as_Key, ar_Item );
        }

        /// <summary>
        /// Removes all items with specified key from blackboards with specified ids
        /// </summary>
        /// <param name="ak_Ids">Collection of blackboards id</param>
        /// <param name="as_Key">Key</param>
        public int RemoveMultiple( IEnumerable<int> ak_Ids, string as_Key )
        {
            return mk_MultiBlackboard.RemoveMultiple( ak_Ids.Select( ai_Id => ai_Id + this.mi_IdOffset ), as_Key );
        }

        /// <summary>
		/// Removes all items with specified key pattern from blackboards with specified ids
		/// </summary>
		/// <param name="ak_Ids">Collection of blackboards id</param>
        /// <param name="as_KeySearchPattern">Search key pattern</param>
		/// <returns>Number of removed items</returns>
        public int RemoveAllMultiple( IEnumerable<int> ak_Ids, string as_KeySearchPattern )
        {
            return mk_MultiBlackboard.RemoveAllMultiple( ak_Ids.Select( ai_Id => ai_Id + this.mi_IdOffset ), as_KeySearchPattern );
        }

        #endregion

        #region IDisposable Members

        /// <summary>
		/// Clear internal resources
		/// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls are harmless, because the reference is cleared after the
            // first call.
            if( mk_MultiBlackboard == null )
                return;

            mk_MultiBlackboard.Dispose();
            mk_MultiBlackboard = null;
        }

        #endregion
    }
}
