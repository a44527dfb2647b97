using System;
using System.Collections.Generic;
using System.Xml;
using utilities;

namespace OSFeedback
{
    /// <summary>
    /// Base class to build Xml document from any knid of event.
    /// if extra Node or attribute want to track , overwrite BuildXmlFromEvent
    /// </summary>
    public class LogEvent
    {
        #region data membors
        /// <summary>
        ///  Event name, what's the event      Required
        /// </summary>
        public EventName Event_Name = EventName.Invalid;

        /// <summary>
        /// Event catagory Required
        /// </summary>
        public EventCategory Event_Category = EventCategory.Invalid;

        /// <summary>
        /// Manager all infomation to be send to Torritix.
        /// </summary>
        public List<KeyPair> KeyParameters = new List<KeyPair>();
        #endregion

        #region interface
        /// <summary>
        /// Action: the event want to take 
        /// Status: the current enviorment Status
        /// </summary>
        public enum EventCategory
        {
            Action = 0,
            Status = 1,
            Invalid = 2
        };

        /// <summary>
        ///  Define what the event Name will be use for LiteNetlibbridge
        ///  Please --DO NOT-- change this enumlist!!!!!!!!!!!!!!!!!!!!!!!!!!
        /// </summary>
        public enum EventName
        {
            ActionCommonName = 0,    // use to track one action
            AgentFunction = 1,
            SosStatus = 2,
            HeartbeatInfo = 3,
            AccountInfo = 4,
            Network = 5,
            Diagslog = 6,
            ePSA = 7,
            ManifestFailUpdate = 8,
            DDRE_RESTORE = 9,
            VOC_APP = 10,
            DIAG_APP = 11,
            OSREPAIR_APP = 12,
            SYS_INFO = 13,
            UPDATER_TOO_MANY_ATTEMPTS = 14,
            ADAccount = 15,
            SOSVs = 16,
            POSTOSRI_EXIT = 17, 
            POSTOSRI_CIRRUS,
            POSTOSRI_DELLUPDATE,
            POSTOSRI_RESTORE,
            POSTOSRI_WU,
            OS_DOWN_LOAD_INFO,
            COSRI_APP_EXIT,
            Invalid          
        };

        /// <summary>
        /// Send Event Result
        /// </summary>
        public enum Result
        {
            RESPONSE_RECEIVED          = 0,  // response received, get back the correspond password
            RESPONSE_NOT_RECEIVED      = 1,  // no response received
            REQ_OR_ENV_ISSUE           = 2,  // the request issue or the built-in enviorment issue. such as no connection
            EXCEPTION_ON_BACKEND       = 3,  // MBI exception           
        };
        #endregion

        #region methods

        /// <summary>
        /// when you want to fill extra node or attribute , overwrite this function
        /// and call BuildXmlFromEvent in base class
        /// </summary>
        /// <param name="doc"></param>
        public virtual void BuildXmlFromEvent(ref XmlDocument doc)
        {
        }

        /// <summary>
        /// When inhert this base class and implement send function if want it be sent
        /// </summary>
        public virtual Result Send()
        {
            return Result.RESPONSE_RECEIVED;
        }
        #endregion
    }
}
