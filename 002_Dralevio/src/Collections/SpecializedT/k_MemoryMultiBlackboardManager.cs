using System.Collections.Generic;
using System.Linq;
using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
    /// <summary>
    /// In-memory blackboard store: one key table per id, shared by every board it hands out. Each
    /// entry carries the version of its last change; tracked boards keep deletions as entries
    /// with a null value until RemoveDeletionChanges.
    /// </summary>
    public class k_MemoryMultiBlackboardManager : k_MultiBlackboardManagerBase
    {
        /// <summary>
        /// Id, full key, (change version, item). Every access locks this dictionary.
        /// </summary>
        internal readonly Dictionary<int, Dictionary<string, KeyValuePair<long, r_Expirable>>> mk_Boards = new Dictionary<int, Dictionary<string, KeyValuePair<long, r_Expirable>>>();
        /// <summary>
        /// Versions recorded by ApplyChanges, keyed by id and board prefix.
        /// </summary>
        internal readonly Dictionary<string, long> mk_AppliedVersions = new Dictionary<string, long>();
        /// <summary>
        /// Last change version handed out, over all ids.
        /// </summary>
        internal long ml_Version;

        /// <param name="as_TrackedBoardsPrefix">Boards whose prefix starts with this are tracked; null for none.</param>
        public k_MemoryMultiBlackboardManager( string as_TrackedBoardsPrefix )
            : base( as_TrackedBoardsPrefix )
        {
        }

        protected override IBlackboard Create( int ai_Id, string as_KeyPrefix )
        {
            return new k_MemoryBlackboard( this, ai_Id, as_KeyPrefix, false );
        }

        protected override ITrackedBlackboard CreateTracked( int ai_Id, string as_KeyPrefix )
        {
            return new k_MemoryBlackboard( this, ai_Id, as_KeyPrefix, true );
        }

        public override IEnumerable<int> GetUsedIds( int ai_MinId, int ai_MaxId )
        {
            lock( mk_Boards )
                return mk_Boards.Where( p => p.Value.Count != 0 && p.Key >= ai_MinId && p.Key <= ai_MaxId ).Select( p => p.Key ).OrderBy( i => i ).ToList();
        }

        public override int GetId( IBlackboard ak_Blackboard )
        {
            return ak_Blackboard.Id;
        }
    }
}
