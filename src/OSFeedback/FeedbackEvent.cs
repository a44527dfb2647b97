/*
 * Represents one feedback submission as a log event, with all fields held as strings in a
 * NameValueCollection. The constructor fills that collection from FeedbackConfigManage and an
 * optional FeedBackInfo. BuildXmlFromEvent writes the cached fields as child elements of an Event
 * node, encrypting and Base64-encoding the comment, and BuildReqFromXmlNode reverses that when
 * events are read back from disk. Send passes each answer to FeedbackRequest, stores the
 * questionnaire data it returns in RspData and reports whether sending succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Xml;
using log;
using utilities;
using Mailbox;
using CryptoUtilities;

namespace OSFeedback
{
    public class FeedbackEvent : LogEvent
    {
        #region const
        /// <summary>
        /// Each constant serves both as the collection key and as the XML element name. Changing
        /// one changes the file format, and files written earlier would no longer match the switch
        /// in BuildReqFromXmlNode.
        /// </summary>
        public const string N_EVENTTYPENAME = "eventTypeName";
        public const string N_SCREENHEIGHT = "ScreenHeight";
        public const string N_SCREENWIDTH = "ScreenWidth";
        public const string N_LOCATION = "Location";
        public const string N_STARTTIME = "StartTime";
        public const string N_HIDDENVALUE = "HiddenValue";
        public const string N_CONTENTTYPE = "ContentType";
        public const string N_METHOD = "Method";
        public const string N_RSPDATA = "RspData";
        public const string N_SATISFY = "Satisfy";
        public const string N_LIKELY = "Likely";
        public const string N_CMTTYPE = "CommentType";
        public const string N_COMMENT = "Comment";
        public const string N_ISPUBLISHED = "IsPublished";
        #endregion

        protected NameValueCollection _UriParams = new NameValueCollection();
        /// <summary>
        /// Only these keys are written to the disk cache. N_COMMENT is absent because the comment
        /// is written separately in encrypted form, and N_RSPDATA is absent, so response data is
        /// not written at all.
        /// </summary>
        protected List<string> needCachedNodes = new List<string>(){N_EVENTTYPENAME,N_SCREENHEIGHT,N_SCREENWIDTH,N_LOCATION,
            N_STARTTIME,N_HIDDENVALUE,N_CONTENTTYPE,N_METHOD,N_SATISFY,N_LIKELY,N_ISPUBLISHED, N_CMTTYPE};

        /// <summary>
        /// Returns the live collection rather than a copy; changes made through it appear in the
        /// properties and in what BuildXmlFromEvent writes.
        /// </summary>
        public NameValueCollection UriParams
        {
            get { return _UriParams; }
        }

        #region Property
        public string eventTypeName
        {
            get { return _UriParams.Get(N_EVENTTYPENAME); }
            // Set replaces any earlier value for the key, and Get returns null for a key never
            // set; BuildXmlFromEvent skips keys whose value is null.
            set { _UriParams.Set(N_EVENTTYPENAME, value); }
        }
        public string screenHeight
        {
            get { return _UriParams.Get(N_SCREENHEIGHT); }
            set { _UriParams.Set(N_SCREENHEIGHT, value); }
        }
        public string screenWidth
        {
            get { return _UriParams.Get(N_SCREENWIDTH); }
            set { _UriParams.Set(N_SCREENWIDTH, value); }
        }
        public string location
        {
            get { return _UriParams.Get(N_LOCATION); }
            set { _UriParams.Set(N_LOCATION, value); }
        }
        public string startTime
        {
            get { return _UriParams.Get(N_STARTTIME); }
            set { _UriParams.Set(N_STARTTIME, value); }
        }
        public string hiddenValue
        {
            get { return _UriParams.Get(N_HIDDENVALUE); }
            set { _UriParams.Set(N_HIDDENVALUE, value); }
        }
        public string ContentType
        {
            get { return _UriParams.Get(N_CONTENTTYPE); }
            set { _UriParams.Set(N_CONTENTTYPE, value); }
        }
        public string Method
        {
            get { return _UriParams.Get(N_METHOD); }
            set { _UriParams.Set(N_METHOD, value); }
        }
        public string RspData
        {
            get { return _UriParams.Get(N_RSPDATA); }
            set { _UriParams.Set(N_RSPDATA, value); }
        }
        public string Satisfy
        {
            get { return _UriParams.Get(N_SATISFY); }
            set { _UriParams.Set(N_SATISFY, value); }
        }
        public string Likely
        {
            get { return _UriParams.Get(N_LIKELY); }
            set { _UriParams.Set(N_LIKELY, value); }
        }
        public string CmtType
        {
            get { return _UriParams.Get(N_CMTTYPE); }
            set { _UriParams.Set(N_CMTTYPE, value); }
        }
        public string Comment
        {
            get { return _UriParams.Get(N_COMMENT); }
            set { _UriParams.Set(N_COMMENT, value); }
        }
        public string IsPublished
        {
            get { return _UriParams.Get(N_ISPUBLISHED); }
            set { _UriParams.Set(N_ISPUBLISHED, value); }
        }
        #endregion
              
        /// <summary>
        /// Every event starts from the current FeedbackConfigManage values, so later changes to
        /// those settings do not affect events already built. BuildReqFromXmlNode relies on this
        /// and then overwrites each field found in the XML.
        /// </summary>
        public FeedbackEvent(string strMethod = "post",
            string strStartTime = "",
            FeedBackInfo info = null)
        {
            Event_Category = EventCategory.Action;
            Event_Name = EventName.ActionCommonName;

            screenHeight = FeedbackConfigManage.Instance.ScreenHeight;
            screenWidth = FeedbackConfigManage.Instance.ScreenWidth;
            location = FeedbackConfigManage.Instance.Location;
            hiddenValue = FeedbackConfigManage.Instance.HiddenData;
            ContentType = FeedbackConfigManage.Instance.ContentType;
            Method = strMethod;
            // The default "" is not null, so an event built without a start time still writes an
            // empty StartTime element.
            startTime = strStartTime;
            // Without info, a new FeedBackInfo supplies the default answers.
            if (null == info)
            {
                info = new FeedBackInfo();
            }
            // Each answer is stored as its ToString text. Send later parses CmtType with
            // ulong.TryParse and compares IsPublished with "True", so these texts must stay in
            // those forms.
            Satisfy = info.Satisfy.ToString();
            Likely = info.Likely.ToString();
            IsPublished = info.IsPublished.ToString();
            CmtType = info.CmtType.ToString();
            Comment = info.Comment;
        }

        /// <summary>
        /// 具有磁盘缓存功能的数据节点
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override void BuildXmlFromEvent(ref XmlDocument doc)
        {
            // The Event node is appended to doc.LastChild, so the document must already hold a
            // root element; FeedbackEventManager.Dump creates a Telemetry root or loads an
            // existing file before calling this.
            if (doc == null)
            {
                doc = new XmlDocument();
            }

            XmlElement ele = doc.CreateElement("Event");
            //根据_UrlParas中缓存哪些节点，form<ele>.........</ele>
            foreach (String k in UriParams.Keys)
            {
                // Only listed keys with non-null values become child elements, written in the
                // collection's insertion order.
                if ((needCachedNodes.Contains(k)) && (UriParams.Get(k) != null))
                {
                    XmlElement e = doc.CreateElement(k);
                    e.InnerText = UriParams.Get(k);
                    ele.AppendChild(e);
                }
            }

            //comment很有可能包含隐私信息要加密处理
            if (!String.IsNullOrEmpty(this.Comment))
            {
                // The mailbox singleton is fetched before the cipher is used, in the same order as
                // when the node is read back.
                MainMailBox.GetInstance();

                //byte 转换为 string后加密转换字符时出现乱码，这个最直接的问题表现为解密时会出现异常。
                byte[] bytes = Encoding.Default.GetBytes(this.Comment);
                MBoxCipher cipher = MBoxCipher.GetInstance();
                // Reading back decodes with the same Encoding.Default, so both sides must use the
                // same encoding for the comment text to round-trip.
                byte[] encryptBytes = cipher.Encrypt(bytes);

                XmlElement commentEle = doc.CreateElement(N_COMMENT);
                // Base64 keeps the encrypted bytes valid as XML text. This Comment element follows
                // the plain field elements inside Event.
                commentEle.InnerText = Convert.ToBase64String(encryptBytes);
                ele.AppendChild(commentEle);
            }
            // Each call adds one Event element under the root, so calling it for every queued
            // event builds the whole file.
            doc.LastChild.AppendChild(ele);
        }

        /// <summary>
        /// from xml data to  FeedbackEvent
        /// </summary>
        public static FeedbackEvent BuildReqFromXmlNode(XmlNode parent_node)
        {
            LogWrapper.Logger.Debug("ExcalEvent.BuildFromXmlNode");
            //反序列化需要
            MainMailBox.GetInstance();

            // Starts from a constructor-built event, so any field missing from the node keeps the
            // current configuration value; e.g. a node without ScreenWidth gets the present screen
            // width, while eventTypeName stays unset.
            FeedbackEvent request = new FeedbackEvent("post");
            foreach (XmlNode ele in parent_node.ChildNodes)
            {
                string keyName = ele.Name;
                switch (keyName)
                {
                    case FeedbackEvent.N_EVENTTYPENAME:
                        request.eventTypeName = ele.InnerText;
                        break;
                    case FeedbackEvent.N_SCREENHEIGHT:
                        request.screenHeight = ele.InnerText;
                        break;
                    case FeedbackEvent.N_SCREENWIDTH:
                        request.screenWidth = ele.InnerText;
                        break;
                    case FeedbackEvent.N_LOCATION:
                        request.location = ele.InnerText;
                        break;
                    case FeedbackEvent.N_STARTTIME:
                        request.startTime = ele.InnerText;
                        break;
                    case FeedbackEvent.N_HIDDENVALUE:
                        request.hiddenValue = ele.InnerText;
                        break;
                    case FeedbackEvent.N_CONTENTTYPE:
                        request.ContentType = ele.InnerText;
                        break;
                    case FeedbackEvent.N_METHOD:
                        request.Method = ele.InnerText;
                        break;
                    case FeedbackEvent.N_SATISFY:
                        request.Satisfy = ele.InnerText;
                        break;
                    case FeedbackEvent.N_LIKELY:
                        request.Likely = ele.InnerText;
                        break;
                    case FeedbackEvent.N_ISPUBLISHED:
                        request.IsPublished = ele.InnerText;
                        break;
                    case FeedbackEvent.N_CMTTYPE:
                        request.CmtType = ele.InnerText;
                        break;
                    case FeedbackEvent.N_COMMENT:
                        // Reverses BuildXmlFromEvent: Base64 decode, decrypt, then decode the
                        // bytes with Encoding.Default. Text that is not valid Base64 makes
                        // Convert.FromBase64String throw FormatException, and that exception
                        // leaves this method.
                        byte[] encryptedBytes = Convert.FromBase64String(ele.InnerText);

                        MBoxCipher cipher = MBoxCipher.GetInstance();
                        byte[] bytes = cipher.Decrypt(encryptedBytes);
                        request.Comment = Encoding.Default.GetString(bytes);
                        break;
                    default:
                        // An element this switch does not recognise is logged and skipped, and the
                        // remaining elements are still read.
                        LogWrapper.Logger.Debug(string.Format("Unknown node:{0}", ele.Name));
                        break;
                }
            }

            return request;
        }

        /// <summary>
        /// Answers go to FeedbackRequest in a fixed order, and GetPostQuestionnaireData is called
        /// only after all of them, so every SaveQuestion call must come before RspData is read.
        /// </summary>
        public override Result Send()
        {
            //逐一设置每一个问题，通过问题类型的差异处理发送的格式
            //satisfy.
            FeedbackRequest.Instance.SaveQuestion(QuestionName.Satisfaction, null, Satisfy);
            // Likliely
            FeedbackRequest.Instance.SaveQuestion(QuestionName.Likelihood, null, Likely);
            //Comment Type,这个类型存储是异步的
            ulong cmtType;
            // The comment type and the comment are saved only when CmtType parses as an unsigned
            // number. For example, "3" saves both, while empty or non-numeric text skips both
            // SaveQuestion calls.
            if (ulong.TryParse(CmtType, out cmtType))
            {
                FeedbackRequest.Instance.SaveQuestion(QuestionName.CommentType, cmtType, true);    //false表示没有还选择
                //Comment, 怪异的地方在于需要value内包含对应的tag ID.
                FeedbackRequest.Instance.SaveQuestion(QuestionName.Comment, null, Comment);
            }
            //Email .没有真正的数值拿来设置
            FeedbackRequest.Instance.SaveQuestion(QuestionName.EMail, null, null);
            //Agreement.
            bool isPublish = string.Equals("True", IsPublished, StringComparison.CurrentCultureIgnoreCase);
            // IsPublished is compared with "True" ignoring case, so "true" and "TRUE" count as yes
            // and anything else, including null, counts as no. The result is passed together with
            // the yes tag ID.
            FeedbackRequest.Instance.SaveQuestion(QuestionName.Agreement, FeedbackQuestionnaireSetting.AGREEMENT_YES_TAG_ID, isPublish);
            // Stored on this event before send(this) is called with it.
            RspData = FeedbackRequest.Instance.GetPostQuestionnaireData();

            //只有存留调查表后成功返回，则可以"寄送"表格数据。反之为--------这个地方需要向服务器发送申请，以获得广播ID.
            if (FeedbackRequest.Instance.send(this))
            {
                // The boolean from FeedbackRequest.send maps to one of these two results; this
                // method returns no other Result.
                return Result.RESPONSE_RECEIVED;
            }
            else
            {
                return Result.RESPONSE_NOT_RECEIVED;
            }
        }
    }

}
