/*
 * Holds the process-wide feedback settings: a fixed questionnaire layout, per-question lookup
 * tables of tag IDs, the survey id and token, HTTP header values, a hidden system-info string and
 * the primary screen size. Init fills all of these once, from FeedbackQuestionnaireSetting
 * constants, an optional HiddenInfo and the screen list, then sets Initialized so later calls
 * return at once. Most setters take a shared lock object, while getters read fields directly. The
 * three numeric limits are not stored here; every read goes to the feedback section of
 * ConfigManager and converts the text to an int.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using TorritixSupportCore;
using DSTATS;
using utilities;

namespace OSFeedback
{
    /// <summary>
    /// Consumer Feedback related config managment
    /// </summary>
    public class FeedbackConfigManage : Singleton<FeedbackConfigManage>
    {
        /// <summary>
        /// Lock object taken by eight setters in this class; Location, ContentType and HiddenData
        /// assign without it, and every getter reads without it.
        /// </summary>
        private object _mutex = new object();

        //save questionnaire, it never modify after initialization
        private ScoreQuestion[] _questionnaire = new ScoreQuestion[(int)ConsumerIDs.END];

        //cache id of tag. each question id corresponds a hash table which containts all tag ID of this question and its value.
        private Hashtable _tagIDs = new Hashtable();

        /// <summary>
        /// Overwritten from FeedbackQuestionnaireSetting by Init, so a value set through SurveyId
        /// before Init runs does not survive it.
        /// </summary>
        private long _surveyId;
        private string _token;

        //cache control for http request
        private string _cacheControl = "no-cache";
        //location for http request
        private string _location = "TORRITIX API Application";
        //ContentType for http request
        private string _ContentType = "application/x-www-form-urlencoded";
        //hiden value, refer to BuildHiddenData in this file
        private string _hiddenData = string.Empty;

        /// <summary>
        /// Seven placeholders, filled by BuildHiddenData in this order: application name,
        /// application version, BIOS revision, OS language, OS version, service tag and system
        /// model. Values are inserted verbatim through string.Format, and a null argument becomes
        /// an empty string.
        /// </summary>
        const string FmrHiddenData = "['App_Name~{0}','App_Version~{1}','BIOS_Revision~{2}','OS_Language~{3}','OS_Version~{4}','Service_Tag~{5}','System_Model~{6}']";
        
        /// <summary>
        /// Questionaire data
        /// </summary>
        public ScoreQuestion[] Questionnaire
        {
            get
            {
                return _questionnaire;
            }
            set
            {
                // Replaces the whole array reference under the lock; code that fetched the old
                // array through the getter keeps that old array.
                lock(_mutex)
                {
                    _questionnaire = value;
                }
            }
        }

        /// <summary>
        /// tagIDs data
        /// </summary>
        public Hashtable TagIDs
        {
            get
            {
                return _tagIDs;
            }
            set
            {
                lock(_mutex)
                {
                    _tagIDs = value;
                }
            }
        }

                /// <summary>
        /// Survey Id
        /// </summary>
        public long SurveyId
        {
            get
            {
                return _surveyId;
            }
            set
            {
                lock (_mutex)
                {
                    _surveyId = value;
                }
            }
        }
        

        /// <summary>
        /// token id
        /// </summary>
        public string Token
        {
            get
            {
                return _token;
            }
            set
            {
                lock (_mutex)
                {
                    _token = value;
                }
            }
        }

        /// <summary>
        /// cache control 
        /// </summary>
        public string CacheControl
        {
            get
            {
                return _cacheControl;
            }
            set
            {
                lock(_mutex)
                {
                    _cacheControl = value;
                }
            }
        }

        /// <summary>
        /// Stored as text because Init writes Rectangle.Height.ToString(), and FeedbackEvent copies
        /// it unchanged into its request fields.
        /// </summary>
        private string _ScreenHeight;
        /// <summary>
        /// Screen Height
        /// </summary>
        public string ScreenHeight
        {
            get{return _ScreenHeight;}
            set
            {
                lock (_mutex)
                {
                    _ScreenHeight = value;
                }
            }

        }

        private string _ScreenWidth;
        /// <summary>
        /// Screen Width
        /// </summary>
        public string ScreenWidth
        {
            get { return _ScreenWidth; }
            set
            {
                lock (_mutex)
                {
                    _ScreenWidth = value;
                }
            }

        }

        
        /// <summary>
        /// http request value for Location
        /// </summary>
        public string Location
        {
            get
            {
                return _location;
            }
            // Assigns without taking the lock, unlike most setters in this class.
            set
            {
                _location = value;
            }
        }
        
        /// <summary>
        /// Http request for Content Type
        /// </summary>
        public string ContentType
        {
            get
            {
                return _ContentType;
            }
            set
            {
                _ContentType = value;
            }
        }
        
        /// <summary>
        /// value for hidden
        /// </summary>
        public string HiddenData
        {
            get
            {
                return _hiddenData;
            }
            // BuildHiddenData writes through this setter, so each new FeedbackEvent picks up the
            // latest formatted string.
            set
            {
                _hiddenData = value;
            }
        }

        /// <summary>
        /// Names the four feedback configuration keys declared below; the initializer can use
        /// constants declared after it because const values are fixed at compile time.
        /// </summary>
        protected List<string> _allowed_item = new List<string>() { APP_NAME, MAX_EVENT_NR,
                                                                        POST_INTERVAL, MAX_EVENT_POST };

        protected const string APP_NAME = "app.name";
        protected const string MAX_EVENT_NR = "max.event.nr";
        protected const string POST_INTERVAL = "post.interval";
        protected const string MAX_EVENT_POST = "max.event.post";

        /// <summary>
        /// read max event number from config file
        /// </summary>
        public int MaxEventNr
        {
            get 
            { 
                // Looked up again on every access. Convert.ToInt32 turns a null value into 0 and
                // throws FormatException on text that is not an integer; e.g. "20" gives 20.
                return Convert.ToInt32(ConfigManager.Instance.FeedbackConfig[MAX_EVENT_NR]);
            }
        }

        /// <summary>
        /// read post interval from config file
        /// </summary>
        public int PostInterval
        {
            get 
            { 
                // Same conversion; FeedbackEventManager copies this once in its constructor and
                // passes it to InitTimer.
                return Convert.ToInt32(ConfigManager.Instance.FeedbackConfig[POST_INTERVAL]);
            }
        }

        /// <summary>
        /// read max event number to post from config file
        /// </summary>
        public int MaxEventPost
        {
            get 
            {
                // Same conversion; copied once into FeedbackEventManager.MaxEventPost when that
                // manager is constructed.
                return Convert.ToInt32(ConfigManager.Instance.FeedbackConfig[MAX_EVENT_POST]);
            }
        }

        /// <summary>
        /// Static, so the once-only flag belongs to the type; Init checks it first and sets it only
        /// after every table has been built.
        /// </summary>
        private static bool _initialized = false;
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

        /// <summary>
        /// build hidden data from the hidden info
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string BuildHiddenData(HiddenInfo info)
        {
            // A null info leaves HiddenData unchanged and returns null. Otherwise the formatted
            // string is stored in HiddenData and also returned, so FeedbackEvent objects created
            // after this call carry it.
            if (null == info)
            {
                return null;
            }
            HiddenData = string.Format(FmrHiddenData,info.AppName,info.AppVer,info.BiosVer,info.OSlanguage,info.OSVer,info.ServiceTag,info.SystemModel);
            return HiddenData;
        }
        /// <summary>
        /// initilize
        /// </summary>
        /// <param name="hideInfo">hidden info</param>
        /// <returns></returns>
        public bool Init(HiddenInfo hideInfo)
        {
            LogWrapper.Logger.Debug(string.Format("ConfigManager.Init(): Initialized={0}", Initialized));
            // The body runs only once; a second call returns true without rebuilding the tables or
            // applying hideInfo, so a different HiddenInfo passed later has no effect unless
            // BuildHiddenData is called directly.
            if (Initialized)
            {
                return true;
            }

            // Cleared first because Hashtable.Add throws ArgumentException on a repeated key.
            // Afterwards _tagIDs maps each question ID to an inner Hashtable keyed by tag ID:
            // satisfaction and likelihood tags map to box IDs as int; comment type, email and
            // agreement tags map to the tag ID's own text; and the comment question maps to an
            // empty table.
            _tagIDs.Clear();
            _surveyId = FeedbackQuestionnaireSetting.SURVEY_ID;
            _token = FeedbackQuestionnaireSetting.TOKEN;
            Hashtable tagIDsOfOneQuestion = null;
            // Reallocated only when the array is null or too short. A longer array set through
            // Questionnaire is kept, and slots 0 to ConsumerIDs.END - 1 are then overwritten with
            // fresh ScoreQuestion objects, so QuestionName values cast to int must stay below
            // ConsumerIDs.END.
            if (_questionnaire == null || _questionnaire.Length < (int)ConsumerIDs.END)
            {
                _questionnaire = new ScoreQuestion[(int)ConsumerIDs.END];

            }
            for (int i = 0; i < (int)ConsumerIDs.END; ++i)
            {
                _questionnaire[i] = new ScoreQuestion();
            }

            // Only the question ID and type are set on this ScoreQuestion; its tags are recorded
            // in the lookup table, not in a Tags array.
            _questionnaire[(int)QuestionName.Satisfaction].QuestionId = FeedbackQuestionnaireSetting.SATISFACTION_QUESTION_ID;
            _questionnaire[(int)QuestionName.Satisfaction].TypeId = FeedbackQuestionnaireSetting.SATISFACTION_QUESTION_TYPE;
            tagIDsOfOneQuestion = new Hashtable();
            // Eleven entries, for tags 0 to 10. Every tag ID here must be distinct, because Add
            // throws on a duplicate and Init then exits by exception with Initialized still false,
            // so the next call starts over.
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_0_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_0);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_1_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_1);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_2_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_2);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_3_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_3);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_4_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_4);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_5_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_5);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_6_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_6);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_7_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_7);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_8_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_8);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_9_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_9);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.SATISFACTION_10_TAG_ID, (int)SatisfactionBoxId.SATISFACTION_10);
            // Lookups go question ID first, then tag ID; e.g.
            // _tagIDs[SATISFACTION_QUESTION_ID][SATISFACTION_7_TAG_ID] yields
            // (int)SatisfactionBoxId.SATISFACTION_7.
            _tagIDs.Add(FeedbackQuestionnaireSetting.SATISFACTION_QUESTION_ID, tagIDsOfOneQuestion);

            _questionnaire[(int)QuestionName.Likelihood].QuestionId = FeedbackQuestionnaireSetting.LIKELIHOOD_QUESTION_ID;
            _questionnaire[(int)QuestionName.Likelihood].TypeId = FeedbackQuestionnaireSetting.LIKELIHOOD_QUESTION_TYPE;
            tagIDsOfOneQuestion = new Hashtable();
            // Same eleven-point layout as satisfaction, mapped to LikelihoodBoxId values.
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_0_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_0);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_1_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_1);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_2_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_2);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_3_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_3);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_4_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_4);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_5_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_5);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_6_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_6);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_7_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_7);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_8_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_8);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_9_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_9);
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_10_TAG_ID, (int)LikelihoodBoxId.LIKELIHOOD_10);
            _tagIDs.Add(FeedbackQuestionnaireSetting.LIKELIHOOD_QUESTION_ID, tagIDsOfOneQuestion);

            _questionnaire[(int)QuestionName.CommentType].QuestionId = FeedbackQuestionnaireSetting.COMMENT_TYPE_QUESTION_ID;
            _questionnaire[(int)QuestionName.CommentType].TypeId = FeedbackQuestionnaireSetting.COMMENT_TYPE_QUESTION_TYPE;
            tagIDsOfOneQuestion = new Hashtable();
            // Here the value is the tag ID's own text, not a box position; e.g. the key
            // COMMENT_TYPE_DEFECT_TAG_ID maps to COMMENT_TYPE_DEFECT_TAG_ID.ToString().
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.COMMENT_TYPE_POSITIVE_TAG_ID, FeedbackQuestionnaireSetting.COMMENT_TYPE_POSITIVE_TAG_ID.ToString());
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.COMMENT_TYPE_NEGATIVE_TAG_ID, FeedbackQuestionnaireSetting.COMMENT_TYPE_NEGATIVE_TAG_ID.ToString());
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.COMMENT_TYPE_SUGGESTION_TAG_ID, FeedbackQuestionnaireSetting.COMMENT_TYPE_SUGGESTION_TAG_ID.ToString());
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.COMMENT_TYPE_DEFECT_TAG_ID, FeedbackQuestionnaireSetting.COMMENT_TYPE_DEFECT_TAG_ID.ToString());
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.COMMENT_TYPE_NOT_LEAVE_TAG_ID, FeedbackQuestionnaireSetting.COMMENT_TYPE_NOT_LEAVE_TAG_ID.ToString());
            _tagIDs.Add(FeedbackQuestionnaireSetting.COMMENT_TYPE_QUESTION_ID, tagIDsOfOneQuestion);

            _questionnaire[(int)QuestionName.Comment].QuestionId = FeedbackQuestionnaireSetting.COMMENT_QUESTION_ID;
            _questionnaire[(int)QuestionName.Comment].TypeId = FeedbackQuestionnaireSetting.COMMENT_QUESTION_TYPE;
            // The free-text comment question has no tags, but an empty table is still registered,
            // so indexing _tagIDs by its question ID finds a table rather than the null a
            // Hashtable returns for a missing key.
            tagIDsOfOneQuestion = new Hashtable();
            _tagIDs.Add(FeedbackQuestionnaireSetting.COMMENT_QUESTION_ID, tagIDsOfOneQuestion);

            _questionnaire[(int)QuestionName.EMail].QuestionId = FeedbackQuestionnaireSetting.EMAIL_QUESTION_ID;
            _questionnaire[(int)QuestionName.EMail].TypeId = FeedbackQuestionnaireSetting.EMAIL_QUESTION_TYPE;
            // In Init, the email question is the only one given a Tags array: one unselected tag
            // with an empty comment and EMAIL_TAG_ID.
            _questionnaire[(int)QuestionName.EMail].Tags = new Tag[1];
            Tag tag = new Tag();
            tag.Comment = string.Empty;
            tag.Selected = false;
            tag.TagId = FeedbackQuestionnaireSetting.EMAIL_TAG_ID;
            _questionnaire[(int)QuestionName.EMail].Tags[0] = tag;
            tagIDsOfOneQuestion = new Hashtable();
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.EMAIL_TAG_ID, FeedbackQuestionnaireSetting.EMAIL_TAG_ID.ToString());
            _tagIDs.Add(FeedbackQuestionnaireSetting.EMAIL_QUESTION_ID, tagIDsOfOneQuestion);

            _questionnaire[(int)QuestionName.Agreement].QuestionId = FeedbackQuestionnaireSetting.AGREEMENT_QUESTION_ID;
            _questionnaire[(int)QuestionName.Agreement].TypeId = FeedbackQuestionnaireSetting.AGREEMENT_QUESTION_TYPE;
            tagIDsOfOneQuestion = new Hashtable();
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.AGREEMENT_YES_TAG_ID, FeedbackQuestionnaireSetting.AGREEMENT_YES_TAG_ID.ToString());
            tagIDsOfOneQuestion.Add(FeedbackQuestionnaireSetting.AGREEMENT_NO_TAG_ID, FeedbackQuestionnaireSetting.AGREEMENT_NO_TAG_ID.ToString());
            _tagIDs.Add(FeedbackQuestionnaireSetting.AGREEMENT_QUESTION_ID, tagIDsOfOneQuestion);
            
            // HiddenData is rebuilt only for a non-null hideInfo; with null, it keeps whatever it
            // already held.
            if(null != hideInfo)
            {
                BuildHiddenData(hideInfo);
            }
            // Only the first rectangle in the list sets the screen size, because the loop breaks
            // after one pass. A null or empty list leaves ScreenHeight and ScreenWidth as they
            // were.
            List<Rectangle> SRlist = TorritixSupportFactoryUtils.ScreenResolution;
            if (SRlist != null)
            {
                foreach (Rectangle SR in SRlist)
                {
                    _ScreenHeight = SR.Height.ToString();
                    _ScreenWidth = SR.Width.ToString();
                    break;
                }
            }

            // Set last, so an exception anywhere above leaves the flag false. Every path that
            // completes returns true.
            Initialized = true;

            return true;
        }
    }
}
