/*
 * Tests check that saving questionnaire answers through the feedback request updates the
 * questionnaire array held by the config manager, and that the posted survey JSON carries the
 * survey id and one entry per question. A reflection helper fills telemetry events with dummy data
 * and maps each property marked as event data to its value; those maps are then compared with the
 * expected values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;
using Xunit;

namespace OSFeedback.Tests
{
    public class QuestionnaireTests
    {
        [Fact]
        public void ScoresAreSavedWithTheirTagsAndPostedWithTheSurvey()
        {
            // Init must succeed before Questionnaire is read; the later assertions expect
            // SaveQuestion's changes to show through this array.
            Assert.True(FeedbackConfigManage.Instance.Init(Host.Hidden));
            ScoreQuestion[] questionnaire = FeedbackConfigManage.Instance.Questionnaire;

            Assert.True(FeedbackRequest.Instance.SaveQuestion(QuestionName.Satisfaction, null, "7"));
            Assert.Equal(7, questionnaire[(int)QuestionName.Satisfaction].Rating);
            // A rating of 7 is expected to store its matching tag id, as a string, in Text.
            Assert.Equal(FeedbackQuestionnaireSetting.SATISFACTION_7_TAG_ID.ToString(), questionnaire[(int)QuestionName.Satisfaction].Text);

            Assert.True(FeedbackRequest.Instance.SaveQuestion(QuestionName.Likelihood, null, "11"));
            Assert.Equal(11, questionnaire[(int)QuestionName.Likelihood].Rating);
            // A rating of 11 is expected to leave Text null.
            Assert.Null(questionnaire[(int)QuestionName.Likelihood].Text);

            string data = FeedbackRequest.Instance.GetPostQuestionnaireData();
            // No question may be serialized with a null rating.
            Assert.DoesNotContain("\"Rating\":null", data);
            JObject parsed = JObject.Parse(data);
            Assert.Equal(FeedbackQuestionnaireSetting.SURVEY_ID, (long)parsed["MetaData"]["SurveyId"]);
            Assert.Equal(questionnaire.Length, ((JArray)parsed["Questionnaire"]).Count);
        }

        private static Dictionary<string, object> EventData(SOSBaseEvent telemetryEvent)
        {
            // The event is filled with dummy data before its properties are read. Properties with
            // no attribute, or with IsEventData false, are left out.
            telemetryEvent.GenerateDummyData();
            return telemetryEvent.GetType().GetProperties()
                .Where(p => p.GetCustomAttribute<TelemetryEventAttribute>()?.IsEventData == true)
                .ToDictionary(p => p.GetCustomAttribute<TelemetryEventAttribute>().Name, p => p.GetValue(telemetryEvent));
        }

        [Fact]
        public void AppSummaryEventsFillTheirEventDataUnderTheirNames()
        {
            AppSummaryFeedback feedback = new AppSummaryFeedback();
            // The maps are compared entry by entry, so value types matter: the scores are strings
            // here, while the five-star rating is an int and the flag a bool.
            Assert.Equal(new Dictionary<string, object>
            {
                { "FeedbackSource", "Diags" },
                { "CustomerSatisfactionScore", "10" },
                { "CustomerRepeatUsageScore", "6" },
                { "CanPublish", "True" },
                { "AdditionalFeedback", "Positive" },
                { "CommentText", "aaa" }
            }, EventData(feedback));
            Assert.Equal("APP_SUMMARY_FEEDBACK", feedback.EventName);
            Assert.Equal(EventTypeEnum.AuditLog, feedback.EventType);

            AppSummaryFiveStarFeedback fiveStar = new AppSummaryFiveStarFeedback();
            Assert.Equal(new Dictionary<string, object>
            {
                { "FeedbackSource", "Diags" },
                { "UserFiveStarRating", 5 },
                { "UserLaunchMoreFeedback", false }
            }, EventData(fiveStar));
            Assert.Equal("APP_SUMMARY_FIVESTAR_FEEDBACK", fiveStar.EventName);
        }
    }
}
