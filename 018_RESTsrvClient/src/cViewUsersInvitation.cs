/*
 * One invitation entry that names a plant by id and name, plus a per-entry result code and a team
 * flag that are kept out of the serialized form.
 */
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cViewUsersInvitation
    {
        #region Costanti

        public const string TAG_InvitationId = "InvitationId";
        public const string TAG_PlantId = "PlantId";
        public const string TAG_PlantName = "PlantName";

        #endregion

        #region Member Variable

        private int _InvitationId = 0;
        private int _PlantId = 0;
        private string _PlantName = "";

        #endregion

        #region Public Propertyes

        public int InvitationId
        {
            get { return _InvitationId; }
            set { _InvitationId = value; }
        }
        public int PlantId
        {
            get { return _PlantId; }
            set { _PlantId = value; }
        }
        public string PlantName
        {
            get { return _PlantName; }
            set { _PlantName = value; }
        }
        /// <summary>
        /// Reuses the enum of cViewUsersInvitationsResult, so each entry can carry its own status
        /// next to the list-level one.
        /// </summary>
        public cViewUsersInvitationsResult.enResultCode ResultCode { get; set; }
        public bool IsTeamAgreement { get; set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Writes only the invitation id, the plant id and the plant name, leaving out ResultCode
        /// and IsTeamAgreement. The ints default to 0 and are written as "0" when unset.
        /// </summary>
        internal Dictionary<string, string> toJSonString()
        {
            return new Dictionary<string, string>()
            {
                {TAG_InvitationId,InvitationId.ToString()},
                {TAG_PlantId,PlantId.ToString()},
                {TAG_PlantName,PlantName}
                
            };
        }
        #endregion
    }
}
