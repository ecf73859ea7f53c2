using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dralevio.Collections.Specialized;
using Dralevio.Common;
using Dralevio.Data.Collections.SpecializedT;

namespace Dralevio.Collections.SpecializedT
{
    /// <summary>
    ///  Abstract base class for different IMultiBlackboardManager implementations
    /// </summary>
	public abstract class k_MultiBlackboardManagerBase : IMultiBlackboardManager
	{
        /// <summary>
        /// Registered change handlers, guarded by locking on this list. Each entry pairs a key
        /// prefix with change types and a handler; duplicates are never added.
        /// </summary>
        private readonly List<r_BlackboardChangeHandlerInfo> mk_HandlerInfos = new List<r_BlackboardChangeHandlerInfo>();
        
        /// <summary>
        /// Key prefix to get tracked board
        /// </summary>
        protected readonly string ms_TrackedBoardsPrefix;

        #region IMultiBlackboardManager Members

        /// <summary>
		/// Id subset of multiblackboard
		/// </summary>
		/// <param name="ai_Id">Multiblackboard id</param>
		/// <param name="as_KeyPrefix">Blackboard key prefix</param>
		protected abstract IBlackboard Create( int ai_Id, string as_KeyPrefix );

        /// <summary>
		/// Id subset of tracked multiblackboard
		/// </summary>
		/// <param name="ai_Id">Multiblackboard id</param>
		/// <param name="as_KeyPrefix">Blackboard key prefix</param>
		protected abstract ITrackedBlackboard CreateTracked( int ai_Id, string as_KeyPrefix );
  
        /// <summary>
        /// Generates sequence of ids of multiblackboard used in BlackboardManager (prefix <see cref="GetId"/> method).
        /// </summary>
        /// <param name="ai_MinId">Number of first blackboard</param>
        /// <param name="ai_MaxId">Number of last blackboard</param>
        /// <returns>Sequence of used ids in closed interval [<paramref name="ai_MinId"/>, <paramref name="ai_MaxId"/>]</returns>
        /// <remarks>
        /// This methods must enumerate blackboards in increasing order by Id.
        /// </remarks>
        public abstract IEnumerable<int> GetUsedIds( int ai_MinId, int ai_MaxId );

        /// <summary>
        ///  Method for obtaining blackboard id based upon its id
        /// </summary>
        /// <param name="ak_Blackboard">Blackboard, the id of which is to be obtained</param>
        /// <returns>Id of blackboard</returns>
        public abstract int GetId( IBlackboard ak_Blackboard );

        /// <summary>
        /// Initializes a new instance of the <see cref="k_MultiBlackboardManagerBase"/> class with tracked id range. 
        /// </summary>
        /// <param name="as_TrackedBoardsPrefix">Multiblackboard id prefix for tracked blackboards creation. If it is null or empty, there are no tracked blackboards.</param>
        public k_MultiBlackboardManagerBase( string as_TrackedBoardsPrefix )
        {
            // An empty prefix is stored as null, so NeedTracked can test for null alone to mean
            // that no tracked boards exist.
            ms_TrackedBoardsPrefix = string.IsNullOrEmpty( as_TrackedBoardsPrefix ) ? null : as_TrackedBoardsPrefix;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="k_MultiBlackboardManagerBase"/> class without tracked id range. 
        /// </summary>
        public k_MultiBlackboardManagerBase() {}

        /// <summary>
        /// Picks the handlers relevant to a board opened with the given key prefix, rewriting each
        /// handler prefix so it is relative to that board. For example, with board prefix "a." a
        /// handler on "a.b" becomes "b", and a handler on "a" becomes empty, which matches every
        /// key. Handlers whose prefix neither starts nor is started by the board prefix are
        /// dropped.
        /// </summary>
        private List<r_BlackboardChangeHandlerInfo> GetMatchedInfos( string as_KeyPrefix )
        {
            lock( mk_HandlerInfos )
            {
                // With no handlers, or with no board prefix, the live list itself is returned
                // rather than a copy, so callers get the shared instance and not a snapshot.
                if( mk_HandlerInfos.Count == 0 || string.IsNullOrEmpty( as_KeyPrefix ) )
                    return mk_HandlerInfos;

                var lk_MatchedInfos = new List<r_BlackboardChangeHandlerInfo>( mk_HandlerInfos.Count );
                foreach( var lk_ChangeHandlerInfo in mk_HandlerInfos )
                {
                    // Ordinal comparison keeps matching independent of culture, so prefix tests
                    // are exact character by character.
                    if( lk_ChangeHandlerInfo.Prefix.StartsWith( as_KeyPrefix, StringComparison.Ordinal ) )
                        lk_MatchedInfos.Add( new r_BlackboardChangeHandlerInfo( lk_ChangeHandlerInfo.Prefix.Substring( as_KeyPrefix.Length ), lk_ChangeHandlerInfo.Types, lk_ChangeHandlerInfo.Handler ) );
                    else if( as_KeyPrefix.StartsWith( lk_ChangeHandlerInfo.Prefix, StringComparison.Ordinal ) )
                        lk_MatchedInfos.Add( new r_BlackboardChangeHandlerInfo( string.Empty, lk_ChangeHandlerInfo.Types, lk_ChangeHandlerInfo.Handler ) );
                }

                return lk_MatchedInfos;
            }
        }

        /// <summary>
        /// A board counts as tracked only when tracked boards are configured and the requested
        /// prefix starts with the tracked prefix. A null or empty request prefix is never tracked.
        /// </summary>
        private bool NeedTracked( string as_KeyPrefix )
        {
            return ms_TrackedBoardsPrefix != null && !string.IsNullOrEmpty( as_KeyPrefix ) && as_KeyPrefix.StartsWith( ms_TrackedBoardsPrefix, StringComparison.Ordinal );
        }

		/// <summary>
		/// Get id subset of multiblackboard
		/// </summary>
		/// <param name="ai_Id">Id of multiblackboard subset</param>
		/// <returns>muiltiblackboard</returns>
	    public IBlackboard Get( int ai_Id, string as_KeyPrefix )
		{
			// The tracked or plain board is chosen from the prefix alone, before handlers are
			// considered, so the observable wrapper always sits on top of the chosen kind.
			IBlackboard lk_Blackboard = this.NeedTracked( as_KeyPrefix ) ? (IBlackboard) this.CreateTracked( ai_Id, as_KeyPrefix ) : this.Create( ai_Id, as_KeyPrefix );
            var lk_MatchedInfos       = this.GetMatchedInfos( as_KeyPrefix );
            // The board is wrapped only when some handler matches, so boards with no interested
            // handlers carry no notification overhead.
            return lk_MatchedInfos.Count == 0 ? lk_Blackboard : new k_ObservableBlackboard( lk_Blackboard, lk_MatchedInfos );
		}

        /// <summary>
        /// Gets multiply id subset of multiblackboard
        /// </summary>
        /// <param name="keyPrefix">Blackboard key prefix. If null returns multiblackboard itself</param>
        /// <returns>muiltiblackboard</returns>
        public IMultiBlackboard GetMulti( string keyPrefix )
        {
            IMultiBlackboard multiBlackboard;

            // Id -1 asks the concrete class for the multi-id board. The result must implement
            // IMultiBlackboard, otherwise the call throws NotSupportedException.
            var blackboard = this.NeedTracked( keyPrefix ) ? (IBlackboard)this.CreateTracked( -1 , keyPrefix ) : this.Create( -1, keyPrefix );
            var board = blackboard as IMultiBlackboard;
            if(board == null)
                throw new NotSupportedException();

            multiBlackboard = board;

            // A null prefix returns the bare multiboard with no handler wrapping at all, whereas
            // Get with a null prefix still wraps using every handler.
            if(keyPrefix == null)
                return multiBlackboard;

            var matchedInfos = this.GetMatchedInfos( keyPrefix );
            return matchedInfos.Count == 0 ? multiBlackboard : new ObservableMultiBlackboard( multiBlackboard, matchedInfos );
        }  

        /// <summary>
        /// Get tracked id subset of multiblackboard
        /// </summary>
        /// <param name="ai_Id">Multiblackboard id prefix</param>
        /// <returns>Tracked multiblackboard id subset</returns>
		public ITrackedBlackboard GetTracked( int ai_Id, string as_KeyPrefix )
		{
            // Always creates a tracked board, whatever the prefix or the tracked-prefix setting,
            // unlike Get.
            ITrackedBlackboard lk_Blackboard = this.CreateTracked( ai_Id, as_KeyPrefix );
            var lk_MatchedInfos              = this.GetMatchedInfos( as_KeyPrefix );
            return lk_MatchedInfos.Count == 0 ? lk_Blackboard : new k_ObservableBlackboard( lk_Blackboard, lk_MatchedInfos );
		}

        /// <summary>
		/// Add handler for change event
		/// </summary>
		/// <param name="as_KeyPrefix">Key prefix</param>
		/// <param name="ae_ChangeTypes">Type of change</param>
		/// <param name="ak_Handler">Handler</param>
        public void AddChangeHandler( string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler )
        {
            // Duplicates are detected by the equality of r_BlackboardChangeHandlerInfo over
            // prefix, types and handler, so the same handler may be registered again under a
            // different prefix or type set.
            var lk_HandlerInfo = new r_BlackboardChangeHandlerInfo( as_KeyPrefix, ae_ChangeTypes, ak_Handler );
            lock( this.mk_HandlerInfos )
            {
                if( this.mk_HandlerInfos.Contains( lk_HandlerInfo ) )
                    return;

                this.mk_HandlerInfos.Add( lk_HandlerInfo );
            }
        }

        /// <summary>
		/// Remove change event handler
		/// </summary>
		/// <param name="as_KeyPrefix">Event prefix</param>
		/// <param name="ae_ChangeTypes">Event type</param>
		/// <param name="ak_Handler">Handler</param>
        public void RemoveChangeHandler( string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler )
        {
            var lk_HandlerInfo = new r_BlackboardChangeHandlerInfo( as_KeyPrefix, ae_ChangeTypes, ak_Handler );
            lock( this.mk_HandlerInfos )
            {
                int li_Index;
                // Only the first equal entry is removed. Since AddChangeHandler never stores
                // duplicates, at most one entry can match.
                if( ( li_Index = this.mk_HandlerInfos.IndexOf( lk_HandlerInfo ) ) != -1 )
                    this.mk_HandlerInfos.RemoveAt( li_Index );
            }
        }

        /// <summary>
		/// Remove change event handler
		/// </summary>
		/// <param name="ak_Handler">Handler</param>
        public void RemoveChangeHandler( BlackboardChangeHandler ak_Handler )
        {
            lock( this.mk_HandlerInfos )
            {
                // Removes the handler from every prefix and change-type registration at once.
                this.mk_HandlerInfos.RemoveAll( ar_ChangeHandlerInfo => ar_ChangeHandlerInfo.Handler == ak_Handler );
            }
        }

		/// <summary>
        /// Remove expired values from blackboard
		/// </summary>
		public void RemoveExpired()
		{
            // The id sequence is enumerated twice below. If GetUsedIds yields lazily, each loop
            // re-runs the enumeration and can see a different set of ids.
            var ik_UsedIds = this.GetUsedIds( int.MinValue, int.MaxValue );
            if( this.ms_TrackedBoardsPrefix != null )
            {
                // Tracked boards are purged first, and only when a tracked prefix is configured. A
                // failure on one id is logged and does not stop the rest.
                foreach( var li_Id in ik_UsedIds )
                {
                    try
                    {
                        this.GetTracked( li_Id, ms_TrackedBoardsPrefix ).RemoveExpired();
                    }
                    catch( Exception lk_Exception )
                    {
                        Trace.TraceWarning( "Exception when removing expired tracked values from blackboard " + li_Id + ".", lk_Exception );
                    }
                }
            }

            foreach( var li_Id in ik_UsedIds )
            {
                try
                {
                    // A null prefix opens the whole board for each id, so every expired entry is
                    // removed, not just those under one prefix. Failures are logged per id and do
                    // not abort the loop.
                    this.Get( li_Id, null ).RemoveExpired();
                }
                catch( Exception lk_Exception )
                {
                    Trace.TraceWarning( "Exception when removing expired values from blackboard " + li_Id + ".", lk_Exception );
                }
            }
		}

		#endregion
	}
}
