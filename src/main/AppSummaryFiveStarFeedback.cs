/*
 * Describes the audit-log telemetry event for a five-star rating: where the feedback came from,
 * the rating as an int and whether the user opened further feedback, each reported as event data
 * under its attribute name.
 */
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;

namespace OSFeedback
{
    public class AppSummaryFiveStarFeedback : SOSBaseEvent
    {
        private const string EVENT_NAME = "APP_SUMMARY_FIVESTAR_FEEDBACK";

        [TelemetryEvent(Name = "FeedbackSource", IsEventData = true)]
        public string FeedbackSource { get; set; }

        [TelemetryEvent(Name = "UserFiveStarRating", IsEventData = true)]
        public int UserFiveStarRating { get; set; }          

        [TelemetryEvent(Name = "UserLaunchMoreFeedback", IsEventData = true)]
        public bool UserLaunchMoreFeedback { get; set; }

        public AppSummaryFiveStarFeedback()
        {
            this.EventName = EVENT_NAME;
            this.EventType = EventTypeEnum.AuditLog;
        }

        /// <summary>
        /// Sample values are a top rating of 5 with no follow-up feedback.
        /// </summary>
        public override void GenerateDummyData()
        {
            FeedbackSource = "Diags";
            UserFiveStarRating = 5;
            UserLaunchMoreFeedback = false;
        }
    }
}
