/*
 * Tracker statistics set once through the constructor and read through get-only properties; the
 * private fields carry DataMember, so data contract serialization writes and reads them directly.
 */
using System.Runtime.Serialization;


namespace Dralevio.Longinus.Common.Torrent
{
    [DataContract]
    public class k_TrackerState
    {
        #region Datamembers
        [DataMember]
        long ml_Complete;

        [DataMember]
        long ml_Downloaded;

        [DataMember]
        long ml_Incomplete;

        [DataMember]
        string ms_Name;

        [DataMember]
        int mi_PeerCount;
        #endregion


        #region Propeties
        public long Complete
        {
            get { return this.ml_Complete; }
        }
        public long Downloaded
        {
            get { return this.ml_Downloaded; }
        }
        public long Incomplete
        {
            get { return this.ml_Incomplete; }
        }
        public string Name
        {
            get { return this.ms_Name; }
        }
        #endregion


        #region Constructor
        /// <summary>
        /// The parameters come in the order name, complete, incomplete, downloaded, peer count,
        /// which differs from the order of the fields and properties, so callers passing arguments
        /// by position must follow this signature.
        /// </summary>
        public k_TrackerState(string as_Name, long al_Complete, long al_Incomplete, long al_Downloaded, int ai_PeerCount)
            : base()
        {
            ms_Name = as_Name;
            ml_Complete = al_Complete;
            ml_Incomplete = al_Incomplete;
            ml_Downloaded = al_Downloaded;
            mi_PeerCount = ai_PeerCount;
        }
        #endregion
    }
}
