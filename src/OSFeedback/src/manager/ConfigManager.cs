/*
 * Holds two fixed name-value settings tables, one for backend event upload and one for feedback
 * events, which Init fills when the object is constructed. Init picks release or debug backend
 * credentials from the build type and a backend switch, then sets a static flag so later calls
 * return early. The typed properties convert the stored strings on every read: counts and
 * intervals through Convert.ToInt32, and the key and secret through Base64 then UTF-8 decoding.
 * The feedback table has no key or secret entries, so ApiKey and SecKey read only the backend
 * table.
 */
using System;
using System.Text;

using System.Collections.Specialized;
using System.Collections.Generic;


namespace OSFeedback
{
    /// <summary>
    ///  access APP base event setting
    ///  APP_Name
    ///  Post_Interval
    ///  MaxEvent Count
    ///
    /// </summary>
    public class ConfigManager : utilities.Singleton<ConfigManager>
    {
        #region data membors
        /// <summary>
        /// config for Backend
        /// </summary>
        protected System.Collections.Specialized.NameValueCollection _configs;

        /// <summary>
        /// config for Feedback
        /// </summary>
        public System.Collections.Specialized.NameValueCollection _feedbackconfigs;

        /// <summary>
        /// Guards the Initialized flag
        /// </summary>
        private object _mutex = new object();

        /// <summary>
        /// Static, so once any instance has run Init, every later Init call on any instance returns
        /// at the check and leaves that instance's tables as they are.
        /// </summary>
        private static bool _initialized;

        #endregion

        #region    fields
        protected List<string> _allowed_item = new List<string>() {
            API_KEY,
            SEC_KEY,
            MAX_EVENT_NR,
            POST_INTERVAL,
            MAX_EVENT_POST,
            APP_NAME
        };

        private const char kvDelim = ':';

        protected const string API_KEY = "api.key";
        protected const string SEC_KEY = "sec.key";
        protected const string APP_NAME = "app.name";

        /// <summary>
        /// These key names are shared by both tables, so the same constant reads the backend or the
        /// feedback value depending on which collection is indexed.
        /// </summary>
        protected const string MAX_EVENT_NR = "max.event.nr";
        protected const string POST_INTERVAL = "post.interval";
        protected const string MAX_EVENT_POST = "max.event.post";

        #endregion 

        #region properties

        public System.Collections.Specialized.NameValueCollection Config
        {
            get { return _configs; }
        }

        public System.Collections.Specialized.NameValueCollection FeedbackConfig
        {
            get { return _feedbackconfigs; }
        }

        /// <summary>
        /// Max count of event in backend xml
        /// </summary>
        public int MaxEventNr
        {
            get
            {
                // Reads through the singleton Instance rather than this object, and converts on
                // every call. For example, "5000" gives 5000, a missing key (null) gives 0, and
                // non-numeric text throws FormatException.
                return Convert.ToInt32(Instance.Config[MAX_EVENT_NR]);
            }
        }

        /// <summary>
        /// Max count of event in feedback xml
        /// </summary>
        public int FDMaxEventNr
        {
            get
            {
                // Same conversion applied to the feedback table, which Init fills with "15", so
                // this returns 15.
                return Convert.ToInt32(Instance.FeedbackConfig[MAX_EVENT_NR]);
            }
        }

        /// <summary>
        /// Post interval to upload the event
        /// </summary>
        public int PostInterval
        {
            get
            {
                return Convert.ToInt32(Instance.Config[POST_INTERVAL]);
            }
        }

        /// <summary>
        /// Max count of event upload everytime
        /// </summary>
        public int MaxEventPost
        {
            get
            {
                return Convert.ToInt32(Instance.Config[MAX_EVENT_POST]);
            }
        }

        public String ApiKey
        {
            // Decoded on each read; the stored value must be valid Base64, or
            // Convert.FromBase64String throws FormatException.
            get { return Decode(Config[API_KEY]); }
        }

        public String SecKey
        {
            get { return Decode(Config[SEC_KEY]); }
        }

        public String AppName
        {
            get
            {
                return Config[APP_NAME];
            }
        }

        /// <summary>
        /// Initialized flag
        /// true, the Configure Manager is initialized
        /// false, not initialized
        /// </summary>
        protected bool Initialized
        {
            get
            {
                return _initialized;
            }
            set
            {
                lock (_mutex)
                {
                    _initialized = value;
                }
            }
        }
        #endregion
        public ConfigManager()
        {
            // Filling the tables in the constructor means the typed properties can be read
            // straight after the singleton is created.
            Init();
        }

        /// <summary>
        /// Initialize the backend and feedback configuration once
        /// </summary>
        public void Init(string pathBase = null)
        {
            LogWrapper.Logger.Debug(String.Format("ConfigManager.Init(): Initialized={0}", Initialized));

            #region check exists
            // Makes Init idempotent. A repeated call, including one with a different pathBase,
            // changes nothing.
            if (Initialized)
                return;
            #endregion
            // get Switch from Registry as per the Github Issue No.11 - [DAWS] Consistant backend dev and prd 
            bool releasebackendType = utilities.ExcalDebugSwitcher.GetDawsBackendType();

            string appName = @"AO29Ry4GU29AyUlQn5xozgSjW/OU3ru0LGwAANq1GiOCQpAN0UcnalyU+tFOKrG4";
            appName = "Excalibur"; // Hard coded to remove dependency on encrypted string
            // The release table is chosen only when the build is a release build and the switch
            // returns false. A debug build, or a true switch, selects the debug table. Apart from
            // the two keys, both tables hold identical values: interval 5, max 5000 stored and 50
            // per post.
            if (utilities.Utils.IsReleaseBuild() && !releasebackendType)
            {
                _configs = new NameValueCollection
                    {
                        {API_KEY, "<RELEASE_API_KEY_BASE64>"},
                        {SEC_KEY, "<RELEASE_SEC_KEY_BASE64>"},
                        {APP_NAME, appName},
                        {POST_INTERVAL, "5"},
                        {MAX_EVENT_NR, "5000"},
                        {MAX_EVENT_POST, "50"}
                    };
            }
            else
            {
                _configs = new NameValueCollection
                    {
                        {API_KEY, "<DEBUG_API_KEY_BASE64>"},
                        {SEC_KEY, "<DEBUG_SEC_KEY_BASE64>"},
                        {APP_NAME,appName},
                        {POST_INTERVAL, "5"},
                        {MAX_EVENT_NR, "5000"},
                        {MAX_EVENT_POST, "50"}
                    };
            }

            // The feedback table is always built the same way, whichever branch ran above, and has
            // far smaller limits (15 stored, 15 per post) than the backend table.
            _feedbackconfigs = new NameValueCollection
                                   {                   
                                       {APP_NAME, ""},
                                       {POST_INTERVAL, "5"},
                                       {MAX_EVENT_NR, "15"},
                                       {MAX_EVENT_POST, "15"}
                                   };

            // Set only after both tables are assigned, so the flag is never true while _configs or
            // _feedbackconfigs is still unassigned for this instance.
            Initialized = true;
        }

        private static String Decode(String encodedText)
        {
            
            // Turns the Base64 text back into bytes, then reads those bytes as UTF-8 to get the
            // plain string.
            var decodedBytes = Convert.FromBase64String(encodedText);
            var decodedText = Encoding.UTF8.GetString(decodedBytes);
            return decodedText;
        }
    }
}
