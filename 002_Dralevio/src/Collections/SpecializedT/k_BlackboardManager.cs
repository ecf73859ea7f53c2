namespace Dralevio.Collections.SpecializedT
{
    /// <summary>
    /// The boards of one id of a multi-blackboard manager. Handlers are registered on the
    /// multi-blackboard manager, so they hear every id and get it as their first argument.
    /// </summary>
    public class k_BlackboardManager : IBlackboardManager
    {
        private readonly IMultiBlackboardManager mk_Manager;
        private readonly int mi_Id;

        public k_BlackboardManager( IMultiBlackboardManager ak_Manager, int ai_Id )
        {
            mk_Manager = ak_Manager;
            mi_Id = ai_Id;
        }

        public IBlackboard Get( string as_KeyPrefix )
        {
            return mk_Manager.Get( mi_Id, as_KeyPrefix );
        }

        public ITrackedBlackboard GetTracked( string as_KeyPrefix )
        {
            return mk_Manager.GetTracked( mi_Id, as_KeyPrefix );
        }

        public void AddChangeHandler( string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler )
        {
            mk_Manager.AddChangeHandler( as_KeyPrefix, ae_ChangeTypes, ak_Handler );
        }

        public void RemoveChangeHandler( string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler )
        {
            mk_Manager.RemoveChangeHandler( as_KeyPrefix, ae_ChangeTypes, ak_Handler );
        }

        public void RemoveChangeHandler( BlackboardChangeHandler ak_Handler )
        {
            mk_Manager.RemoveChangeHandler( ak_Handler );
        }
    }
}
