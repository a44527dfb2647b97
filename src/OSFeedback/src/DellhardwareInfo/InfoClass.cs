/*
 * Bundles seven strings describing an application and the machine it runs on, all filled by one
 * constructor.
 */
namespace OSFeedback
{
    public class HiddenInfo
    {
        public string AppName;
        public string AppVer;
        public string BiosVer;
        public string OSlanguage;
        public string OSVer;
        public string ServiceTag;
        public string SystemModel;


        /// <summary>
        /// All parameters are strings matched by position, so swapped arguments still compile;
        /// nulls are stored unchanged.
        /// </summary>
        public HiddenInfo(string strAppName, string strAppVer, string strBiosVer, string strOslangugae,
                            string strOSver, string strServiceTag, string strSystemModel)
        {
            AppName = strAppName;
            AppVer = strAppVer;
            BiosVer = strBiosVer;
            OSlanguage = strOslangugae;
            OSVer = strOSver;
            ServiceTag = strServiceTag;
            SystemModel = strSystemModel;
        }
    }
}
