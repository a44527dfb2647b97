/*
 * Describes one audit-log telemetry event that records a user's answers from the app summary
 * feedback form, and it keeps every answer as a string. Each property marked as event data is
 * reported under the name in its attribute. The constructor fixes the event name and type, and
 * GenerateDummyData fills every field with sample values.
 */
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;

namespace OSFeedback
{
    public class AppSummaryFeedback : SOSBaseEvent
    {
        private const string EVENT_NAME = "APP_SUMMARY_FEEDBACK";

        [TelemetryEvent(Name = "FeedbackSource", IsEventData = true)]
        public string FeedbackSource { get; set; }

        [TelemetryEvent(Name = "CustomerSatisfactionScore", IsEventData = true)]
        public string CustomerSatisfactionScore { get; set; }          

        [TelemetryEvent(Name = "CustomerRepeatUsageScore", IsEventData = true)]
        public string CustomerRepeatUsageScore { get; set; }

        [TelemetryEvent(Name = "CanPublish", IsEventData = true)]
        public string CanPublish { get; set; }

        [TelemetryEvent(Name = "AdditionalFeedback", IsEventData = true)]
        public string AdditionalFeedback { get; set; }

        [TelemetryEvent(Name = "CommentText", IsEventData = true)]
        public string CommentText { get; set; }

        public AppSummaryFeedback()
        {
            this.EventName = EVENT_NAME;
            this.EventType = EventTypeEnum.AuditLog;
        }

        /// <summary>
        /// Scores are strings here, so the sample values "10" and "6" are written as text, unlike
        /// the int rating of the five-star event.
        /// </summary>
        public override void GenerateDummyData()
        {
            FeedbackSource = "Diags";
            CustomerSatisfactionScore = "10";
            CustomerRepeatUsageScore = "6";
            CanPublish = "True";
            AdditionalFeedback = "Positive";
            CommentText = "aaa";
        }
    }
}
