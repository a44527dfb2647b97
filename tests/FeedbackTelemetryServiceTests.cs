/*
 * Tests FeedbackTelemetryService end to end. The singleton is set up with Init on a folder and
 * Host.Hidden, feedback goes in with GenerateEvent, and StartTimer runs the event manager's post
 * timer until StopAfterSending stops it. Posts reach a CollectionResultService on a local
 * HttpListener, which records them so the form fields and the Response JSON can be checked. Other
 * tests cover import of a batch file, failed posts that stay cached, and a network notice after
 * another EventService is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using IPerceptions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OSFeedback.Tests
{
    public class FeedbackTelemetryServiceTests
    {
        /// <summary>
        /// The start time is fixed. commentType is the tag id to select in the comment-type
        /// question, and publish decides whether the agreement-yes tag is selected.
        /// </summary>
        private static FeedbackEvent Feedback(int satisfy, int likely, ulong commentType, string comment, bool publish)
        {
            return new FeedbackEvent("post", "2026-12-01T10:00:00", new FeedBackInfo
            {
                Satisfy = satisfy,
                Likely = likely,
                CmtType = commentType,
                Comment = comment,
                IsPublished = publish
            });
        }

        /// <summary>
        /// waits until the service's post timer runs again, when a round of sending has ended, and stops it
        /// </summary>
        private static bool StopAfterSending(FeedbackTelemetryService service, Func<bool> sent)
        {
            // The timer's Enabled flag is read through reflection on the manager's private field.
            // WaitFor gives up after 30 seconds and returns false, and StopTimer runs in either
            // case, so the timer does not outlive the test.
            bool done = Host.WaitFor(() => sent() && Host.Field<Timer>(service.Agenteventmanger, "_post_timer").Enabled);
            service.StopTimer();
            return done;
        }

        [Fact]
        public void InitOnAFolderThatDoesNotExistThrows()
        {
            // The folder is never created. Assert.Throws passes only for exactly System.Exception,
            // not for a subclass.
            Assert.Throws<Exception>(() => FeedbackTelemetryService.GetInstance().Init(Path.Combine(Host.NewFolder(), "missing"), Host.Hidden));
        }

        /// <summary>
        /// another of the host's event services, beside the feedback service
        /// </summary>
        private class OtherService : EventService
        {
            /// <summary>
            /// Reaches the protected static NetworkAddressChangedCb of EventService through a
            /// subclass, with a null sender as a notice would have.
            /// </summary>
            public static void NetworkAddressChanged()
            {
                NetworkAddressChangedCb(null, EventArgs.Empty);
            }
        }

        [Fact]
        public void NetworkChangeAfterAnotherServiceIsDisposedDoesNotThrow()
        {
            // The feedback service is made first, then a second EventService is disposed. The test
            // passes if the notice after that does not throw.
            FeedbackTelemetryService.GetInstance();
            new OtherService().Dispose();

            OtherService.NetworkAddressChanged();
        }

        [Fact]
        public void BatchFileIsImportedIntoTheCacheAndDeleted()
        {
            // The batch file is written by a plain FeedbackEventManager Dump, so it has the cache
            // file's name and format.
            string batchFolder = Host.NewFolder();
            FeedbackEventManager writer = new FeedbackEventManager();
            writer.Init(batchFolder);
            writer.EventAdd(Feedback(4, 5, FeedbackQuestionnaireSetting.COMMENT_TYPE_NEGATIVE_TAG_ID, "slow", false));
            writer.EventAdd(Feedback(9, 9, FeedbackQuestionnaireSetting.COMMENT_TYPE_POSITIVE_TAG_ID, "quick", true));
            writer.Dump();
            string batchFile = Host.CachePath(batchFolder);

            string folder = Host.NewFolder();
            FeedbackTelemetryService service = FeedbackTelemetryService.GetInstance();
            service.Init(folder, Host.Hidden);
            // After batchSend the batch file is gone, and its two events are in the service's own
            // cache, Satisfy 4 before 9.
            service.batchSend(batchFile);

            Assert.False(File.Exists(batchFile));
            Assert.Equal(new[] { "4", "9" }, Host.CachedEvents(folder).Cast<System.Xml.XmlNode>().Select(e => e["Satisfy"].InnerText));
        }

        private static JToken Question(CollectionResultPost post, ulong questionId)
        {
            // Single throws unless exactly one question has that QuestionId.
            return post.Response["Questionnaire"].Single(q => (ulong)q["QuestionId"] == questionId);
        }

        private static IEnumerable<ulong> SelectedTags(CollectionResultPost post, ulong questionId)
        {
            // Gives the TagId of each tag of the question whose Selected is true; an empty result
            // means no tag is selected.
            return Question(post, questionId)["Tags"].Where(t => (bool)t["Selected"]).Select(t => (ulong)t["TagId"]);
        }

        [Fact]
        public void FeedbackIsPostedToTheStagingCollectionResultService()
        {
            CollectionResultService collectionResult = new CollectionResultService();
            collectionResult.Start();
            // The marker ends each comment, so only posts of events made in this test are counted,
            // whatever else the service sends.
            string marker = Guid.NewGuid().ToString("N");
            Func<List<CollectionResultPost>> mine = () => collectionResult.Posts
                .Where(p => ((string)Question(p, FeedbackQuestionnaireSetting.COMMENT_QUESTION_ID)["Text"]).EndsWith(marker)).ToList();
            try
            {
                FeedbackTelemetryService service = FeedbackTelemetryService.GetInstance();
                service.Init(Host.NewFolder(), Host.Hidden);
                // The comment holds an ampersand, and the check below expects it whole although
                // the form fields are split on '&'.
                service.GenerateEvent(Feedback(8, 2, FeedbackQuestionnaireSetting.COMMENT_TYPE_SUGGESTION_TAG_ID, "fast & easy " + marker, true));
                service.GenerateEvent(Feedback(3, 10, FeedbackQuestionnaireSetting.COMMENT_TYPE_DEFECT_TAG_ID, "it froze " + marker, false));
                service.StartTimer();
                // Generated events are only queued; sending starts with StartTimer and is checked
                // once both marked posts have been recorded.
                Assert.True(StopAfterSending(service, () => mine().Count == 2));
            }
            finally
            {
                // Stop sits in finally, so the listener closes even when the wait fails.
                collectionResult.Stop();
            }

            List<CollectionResultPost> posts = mine();
            foreach (CollectionResultPost post in posts)
            {
                Assert.Equal("staging-api.iperceptions.com", post.Host);
                Assert.Equal(FeedbackQuestionnaireSetting.TOKEN, post.SecurityToken);
                // The values are those of Host.Hidden as Name~value items, in its constructor
                // order.
                Assert.Equal("['App_Name~Support','App_Version~2.1','BIOS_Revision~1.4.0','OS_Language~en-US','OS_Version~10.0.19045','Service_Tag~ABC1234','System_Model~Model 7']",
                    post.Fields["HiddenValues"]);
                // Height and width come from the single 1920 by 1080 rectangle that Host adds to
                // ScreenResolution.
                Assert.Equal("1080", post.Fields["ScreenHeight"]);
                Assert.Equal("1920", post.Fields["ScreenWidth"]);
                Assert.Equal(FeedbackQuestionnaireSetting.SURVEY_ID, (long)post.Response["MetaData"]["SurveyId"]);
            }

            // posts[0] is the first event generated, satisfaction 8 and likelihood 2. Rating holds
            // the score and Text holds the tag id of that score's box, so 8 gives
            // SATISFACTION_8_TAG_ID.
            Assert.Equal(8, (int)Question(posts[0], FeedbackQuestionnaireSetting.SATISFACTION_QUESTION_ID)["Rating"]);
            Assert.Equal(FeedbackQuestionnaireSetting.SATISFACTION_8_TAG_ID.ToString(), (string)Question(posts[0], FeedbackQuestionnaireSetting.SATISFACTION_QUESTION_ID)["Text"]);
            Assert.Equal(2, (int)Question(posts[0], FeedbackQuestionnaireSetting.LIKELIHOOD_QUESTION_ID)["Rating"]);
            Assert.Equal(FeedbackQuestionnaireSetting.LIKELIHOOD_2_TAG_ID.ToString(), (string)Question(posts[0], FeedbackQuestionnaireSetting.LIKELIHOOD_QUESTION_ID)["Text"]);
            Assert.Equal(new[] { FeedbackQuestionnaireSetting.COMMENT_TYPE_SUGGESTION_TAG_ID }, SelectedTags(posts[0], FeedbackQuestionnaireSetting.COMMENT_TYPE_QUESTION_ID));
            Assert.Equal("fast & easy " + marker, (string)Question(posts[0], FeedbackQuestionnaireSetting.COMMENT_QUESTION_ID)["Text"]);
            // publish true selects the agreement-yes tag. The second event, with publish false,
            // selects no agreement tag at all.
            Assert.Equal(new[] { FeedbackQuestionnaireSetting.AGREEMENT_YES_TAG_ID }, SelectedTags(posts[0], FeedbackQuestionnaireSetting.AGREEMENT_QUESTION_ID));

            Assert.Equal(3, (int)Question(posts[1], FeedbackQuestionnaireSetting.SATISFACTION_QUESTION_ID)["Rating"]);
            Assert.Equal(FeedbackQuestionnaireSetting.LIKELIHOOD_10_TAG_ID.ToString(), (string)Question(posts[1], FeedbackQuestionnaireSetting.LIKELIHOOD_QUESTION_ID)["Text"]);
            Assert.Equal(new[] { FeedbackQuestionnaireSetting.COMMENT_TYPE_DEFECT_TAG_ID }, SelectedTags(posts[1], FeedbackQuestionnaireSetting.COMMENT_TYPE_QUESTION_ID));
            Assert.Empty(SelectedTags(posts[1], FeedbackQuestionnaireSetting.AGREEMENT_QUESTION_ID));
        }

        [Fact]
        public void FeedbackThatFailsToPostStaysQueuedAndCached()
        {
            // Starting and then stopping right away leaves requests routed to a local port where
            // nothing listens, so every post fails.
            CollectionResultService collectionResult = new CollectionResultService();
            collectionResult.Start();
            collectionResult.Stop();

            string folder = Host.NewFolder();
            FeedbackTelemetryService service = FeedbackTelemetryService.GetInstance();
            service.Init(folder, Host.Hidden);
            service.GenerateEvent(Feedback(6, 6, FeedbackQuestionnaireSetting.COMMENT_TYPE_NEGATIVE_TAG_ID, "never arrived", true));
            service.StartTimer();
            // The cache file appears once the failed event has been dumped.
            Assert.True(StopAfterSending(service, () => File.Exists(Host.CachePath(folder))));

            // The failed event stays both queued and cached, and its comment text does not appear
            // in the file as plain text.
            Assert.Single(Host.Queue(service.Agenteventmanger));
            Assert.Equal("6", Host.CachedEvents(folder)[0]["Satisfy"].InnerText);
            Assert.DoesNotContain("never arrived", File.ReadAllText(Host.CachePath(folder)));
        }
    }
}
