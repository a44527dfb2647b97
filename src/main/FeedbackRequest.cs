/*
 * Sends a feedback event over HTTP and records questionnaire answers, as a singleton working on
 * shared state in Singleton<FeedbackConfigManage>. SaveQuestion writes one answer into the
 * configured questionnaire, using the config's TagIDs table (question id to a Hashtable of tag id
 * and tag value) to turn answers into tag ids. GetPostQuestionnaireData serializes that same
 * questionnaire, with fixed metadata, into one JSON-style string. send posts a FeedbackEvent's
 * fields as a form body to the staging or production endpoint and reports whether the server
 * answered TRUE.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using utilities;
using System.Runtime.Serialization.Json;

namespace OSFeedback
{
    // Main Class
    public class FeedbackRequest : Singleton<FeedbackRequest>
    {
        /// <summary>
        /// Chooses the endpoint in send: true selects staging, false (the default) production.
        /// </summary>
        private bool _testBackend = false;
        public bool UseTestBackend
        {
            get
            {
                return _testBackend;
            }
            set
            {
                _testBackend = value;
            }
        }
        #region send event using WebRequest object
        private const string _EndpointStagingUrl = "https://staging-api.iperceptions.com/CollectionResult";
        private const string _EndpointProductionUrl = "https://api.iperceptions.com/CollectionResult";
        private const string _PostFormat = "ScreenHeight={0}&ScreenWidth={1}&Location={2}&StartTime={3}&HiddenValues={4}&Response={5}";

        /// <summary>
        /// Fills _PostFormat positionally with the event's fields in their default string form; for
        /// example height 1080 and width 1920 give a body starting
        /// ScreenHeight=1080&amp;ScreenWidth=1920.
        /// </summary>
        private string BuildEventData(FeedbackEvent evt) {
            string eventData = string.Format(
                        _PostFormat,
                        evt.screenHeight,
                        evt.screenWidth,
                        evt.location,
                        evt.startTime,
                        evt.hiddenValue,
                        evt.RspData);

            LogWrapper.Logger.Debug("postData: " + eventData);

            return eventData;
        }


        /// <summary>
        /// send event to iperseptions
        /// </summary>
        /// <param name="evt"></param>
        /// <returns></returns>
        public bool send(FeedbackEvent evt)
        {
            // Stays false unless the server confirms; a null event, a transport or HTTP error, a
            // non-200 status or any other body all return false.
            bool bret = false;
            string url = _testBackend ? _EndpointStagingUrl : _EndpointProductionUrl;
            LogWrapper.Logger.Info("FeedbackEvent send: " + url);
            
            if (null == evt)
            {
                // nothing to send
                LogWrapper.Logger.Error("SendEvent() try to send null event");
                return bret;
            }

          
            try
            {
                System.Net.WebRequest webRequest = System.Net.WebRequest.Create(url);
                webRequest.Method = evt.Method;
                // Token and cache policy are read from the shared config manager on each call, so
                // they reflect its current values.
                webRequest.Headers["SecurityToken"] = Singleton<FeedbackConfigManage>.Instance.Token;
                webRequest.Headers["Cache-Control"] = Singleton<FeedbackConfigManage>.Instance.CacheControl;
                webRequest.ContentType = evt.ContentType;

                IWebProxy proxy = WebRequest.GetSystemWebProxy();
                Uri destinationUri = new Uri(url);
                // The system proxy is applied only when it does not bypass this endpoint, and it
                // authenticates with the current user's default credentials.
                if (!proxy.IsBypassed(destinationUri))
                {
                    WebProxy destinationProxy = new WebProxy(proxy.GetProxy(destinationUri));
                    destinationProxy.Credentials = CredentialCache.DefaultCredentials;
                    webRequest.Proxy = destinationProxy;
                }
                
                // The body is UTF-8 encoded, and the request stream is closed before GetResponse
                // so the body is complete when the request is sent.
                byte[] tmpPostData = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(BuildEventData(evt));
                Stream stream = webRequest.GetRequestStream();
                stream.Write(tmpPostData, 0, tmpPostData.Length);
                stream.Close();

                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)webRequest.GetResponse();
                LogWrapper.Logger.Info("FeedbackRequest reponse: " + response.StatusCode);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        // The response text, trimmed and uppercased, must begin with TRUE, so
                        // "true" or " True\n" count and "false" does not.
                        if (sr.ReadToEnd().Trim().ToUpper().StartsWith("TRUE"))
                        {
                            bret = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including the WebException GetResponse throws for a non-success
                // status, is logged and reported as false.
                LogWrapper.Logger.Error("Send feedback error: " + e);
            }
            
            return bret;
        }
        #endregion

        #region Respond Data
        /// <summary>
        /// Returns false when the question's id has no entry in TagIDs or when anything throws,
        /// such as an out-of-range index, ToString on a null value, or a failed conversion;
        /// question names not handled by the switch change nothing and return true.
        /// </summary>
        public virtual bool SaveQuestion(QuestionName name, ulong? tagID, object value)
        {
            try
            {
                // The enum's integer value is used as the question's position in the
                // questionnaire, so the enum order has to match it.
                ScoreQuestion question = Singleton<FeedbackConfigManage>.Instance.Questionnaire[(int)name];
                if (!Singleton<FeedbackConfigManage>.Instance.TagIDs.Contains(question.QuestionId))
                {
                    return false;
                }
                System.Collections.Hashtable tmpTagIds = (System.Collections.Hashtable)Singleton<FeedbackConfigManage>.Instance.TagIDs[question.QuestionId];
                switch (name)
                {
                    case QuestionName.Satisfaction:
                    case QuestionName.Likelihood:
                        // The caller's tagID is replaced by the tag whose stored value matches the
                        // answer; for example value 4 with tags {101: "4"} gives Text "101" and
                        // Rating 4, and an unmatched value leaves Text null.
                        tagID = GetTagID(question.QuestionId, value.ToString());
                        question.Text = tagID == null ? null : tagID.ToString();
                        question.Rating = Convert.ToInt32(value);
                        question.Tags = new Tag[0];
                        break;
                    case QuestionName.CommentType:
                    case QuestionName.Agreement:
                        // One tag per configured tag id, in Hashtable enumeration order; only the
                        // tag equal to tagID takes its selection from value, so a null tagID
                        // leaves all of them unselected.
                        question.Tags = new Tag[tmpTagIds.Count];
                        int tagIndex = 0;
                        foreach (ulong id in tmpTagIds.Keys)
                        {
                            Tag tag = new Tag();
                            tag.TagId = id;
                            tag.Selected = false;

                            if (id == tagID)
                            {
                                tag.Selected = Convert.ToBoolean(value);
                                if (name == QuestionName.Agreement)
                                {
                                    tag.Comment = "";
                                }
                            }
                            question.Tags[tagIndex++] = tag;
                        }
                        break;
                    case QuestionName.Comment:
                        // A null comment is stored as an empty string rather than null.
                        if (null == value)
                        {
                            question.Text = string.Empty;
                        }
                        else
                        {
                            question.Text = value.ToString();
                        }
                        question.Tags = new Tag[0];
                        break;
                    case QuestionName.EMail:
                        // Only the first tag of the email question is used, carrying value's text;
                        // with no tags configured, Tags is left as it was.
                        System.Collections.IDictionaryEnumerator idEnum = tmpTagIds.GetEnumerator();
                        if (idEnum.MoveNext())//only one email tag in our long term setting, otherwise you need to modify logic here & rest/FUI
                        {
                            question.Tags = new Tag[] { new Tag(
                                Convert.ToUInt64(idEnum.Key),
                                false,                          /*necessary flag for email tag,doc error*/
                                value.ToString()
                            )
                            };
                        }
                        break;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Scans the question's tags, comparing each stored value's string form to tagValue, and
        /// returns the first matching id, or null when the question or the value is absent.
        /// </summary>
        private ulong? GetTagID(ulong questionID, string tagValue)
        {
            if (Singleton<FeedbackConfigManage>.Instance.TagIDs.Contains(questionID))
            {
                System.Collections.Hashtable tmpTagIds = (System.Collections.Hashtable)Singleton<FeedbackConfigManage>.Instance.TagIDs[questionID];
                foreach (ulong id in tmpTagIds.Keys)
                {
                    if ((tmpTagIds[id]).ToString() == tagValue)
                    {
                        return id;
                    }
                }
            }
            return null;
        }
        #endregion
        public string GetPostQuestionnaireData()
        {
            try
            {
                //get post data
                System.Runtime.Serialization.Json.DataContractJsonSerializer questionnaireSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(Singleton<FeedbackConfigManage>.Instance.Questionnaire.GetType());
                MemoryStream ms = new MemoryStream();
                questionnaireSerializer.WriteObject(ms, Singleton<FeedbackConfigManage>.Instance.Questionnaire);
                byte[] remotePostStream = new byte[ms.Length];
                // WriteObject leaves the stream at its end, so it is rewound before the bytes are
                // read back.
                ms.Position = 0;
                ms.Read(remotePostStream, 0, (int)ms.Length);
                string questionnaireData = Encoding.UTF8.GetString(remotePostStream);
                // Drops Rating members serialized as null so only rated questions carry Rating;
                // the pattern includes the leading comma, so a null Rating written first in an
                // object stays.
                questionnaireData = questionnaireData.Replace(",\"Rating\":null", "");

                // Fixed metadata; only SurveyId comes from the config.
                MetaData metaData = new MetaData()
                {
                    SurveyId = Singleton<FeedbackConfigManage>.Instance.SurveyId,
                    LanguageId = 1,
                    TemplateId = 0,
                    VersionId = 80,
                    DivisionId = 0,
                    OrganizationId = 0
                };

                DataContractJsonSerializer metaDataSerializer = new DataContractJsonSerializer(metaData.GetType());

                ms = new MemoryStream();
                metaDataSerializer.WriteObject(ms, metaData);
                remotePostStream = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(remotePostStream, 0, (int)ms.Length);
                string metaDataString = Encoding.UTF8.GetString(remotePostStream);
                // Wraps the metadata, an empty HiddenVariables list and the questionnaire in one
                // object with single-quoted keys.
                return "{'MetaData':" + metaDataString + ",'HiddenVariables':[],'Questionnaire':" + questionnaireData + "}";
            }
            catch (Exception ex)
            {
                // Serialization errors log only the message and return null, so callers get null
                // instead of an exception.
                LogWrapper.Logger.Error("GetPostQuestionnaireData Error: " + ex.Message);
                return null;
            }
        }
    }

}
