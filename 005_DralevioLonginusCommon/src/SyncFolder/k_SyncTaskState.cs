/*
 * Progress and error state of a sync task, kept in public data-member fields; the copy constructor
 * duplicates them, and HasError and IsSynchronized derive booleans from LastError and Stage.
 */
using System;
using System.Runtime.Serialization;
using Dralevio.Longinus.Common.DigitalSignage;
using Dralevio.Longinus.Common.Torrent;


namespace Dralevio.Longinus.Common.SyncFolder
{
    [DataContract(Name = "SyncTaskState")]
    [Serializable]
    public class k_SyncTaskState
    {
	    #region Constructors
	    public k_SyncTaskState()
            : base()
        {
        }

        /// <summary>
        /// Copies all six fields from another state and throws ArgumentNullException for a null
        /// source; passing a k_MachineSyncTaskState copies only these base fields, not its
        /// TorrentInfoHash64.
        /// </summary>
        public k_SyncTaskState(k_SyncTaskState ak_State)
            : this()
        {
            if (ak_State == null)
            {
                throw new ArgumentNullException("ak_State");
            }

            CreationTimeUtc = ak_State.CreationTimeUtc;
            Stage = ak_State.Stage;
            CombinedProgress = ak_State.CombinedProgress;
            LastError = ak_State.LastError;
            LastErrorText = ak_State.LastErrorText;
            LastStepChangeTimeUtc = ak_State.LastStepChangeTimeUtc;
        }
        #endregion


	    #region DataMembers
	    [DataMember]
	    public DateTime CreationTimeUtc;

        [DataMember]
        public e_SyncTaskStage Stage;

        /// <summary>
        /// An unsigned whole number; nothing in this class limits it to 100.
        /// </summary>
        [DataMember]
        public ushort CombinedProgress;

        [DataMember]
        public DateTime LastStepChangeTimeUtc;

        [DataMember]
        public string LastErrorText;

        [DataMember]
        public e_SyncErrors LastError;
        #endregion


	    #region Properties
	    /// <summary>
	    /// Any LastError other than e_SyncErrors.None counts as an error, whatever LastErrorText
	    /// holds.
	    /// </summary>
	    public bool HasError
        {
            get { return this.LastError != e_SyncErrors.None; }
        }

        public bool IsSynchronized
        {
            get { return this.Stage == e_SyncTaskStage.Synchronized; }
        }
        #endregion
    }
}
