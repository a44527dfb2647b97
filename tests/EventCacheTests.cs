/*
 * Tests FeedbackEventManager's event cache. Each test gives a new manager its own empty folder
 * from Host.NewFolder. EventAdd queues feedback, Dump writes the cache file at Host.CachePath, and
 * a second manager on the same folder reads it back with Load, standing for a later run. Add is
 * tested before any Load, and status events are tested against the last kept status. The private
 * queue is read through Host.Queue.
 */
using System.IO;
using System.Linq;
using System.Xml;
using utilities;
using Xunit;

namespace OSFeedback.Tests
{
    public class EventCacheTests
    {
        /// <summary>
        /// Scores 7 and 9 and IsPublished are fixed, so the events differ only by start time and
        /// comment, and the tests tell them apart by StartTime.
        /// </summary>
        private static FeedbackEvent Feedback(string startTime, string comment)
        {
            return new FeedbackEvent("post", startTime, new FeedBackInfo { Satisfy = 7, Likely = 9, Comment = comment, IsPublished = true });
        }

        private static FeedbackEventManager Manager(string folder)
        {
            // Init comes before any other call on the manager and ties the manager to the folder
            // that its cache file lives in.
            FeedbackEventManager manager = new FeedbackEventManager();
            manager.Init(folder);
            return manager;
        }

        [Fact]
        public void UnsentFeedbackIsKeptWithItsCommentEncryptedAndLoadedAgain()
        {
            string folder = Host.NewFolder();
            FeedbackEventManager manager = Manager(folder);
            manager.EventAdd(Feedback("t1", "my first comment"));
            manager.EventAdd(Feedback("t2", "my second comment"));
            manager.Dump();

            // CachedEvents counts the children of the document's last node, so two dumped events
            // give two Event nodes.
            Assert.Equal(2, Host.CachedEvents(folder).Count);
            // Both comments contain "comment", so finding that word nowhere in the file shows that
            // no comment is written as plain text.
            Assert.DoesNotContain("comment", File.ReadAllText(Host.CachePath(folder)));

            // Load on the same folder brings the events back in the order they were dumped, with
            // their comments readable again.
            FeedbackEventManager next = Manager(folder);
            next.Load();
            FeedbackEvent[] loaded = Host.Queue(next).Cast<FeedbackEvent>().ToArray();
            Assert.Equal(new[] { "t1", "t2" }, loaded.Select(e => e.startTime));
            Assert.Equal(new[] { "my first comment", "my second comment" }, loaded.Select(e => e.Comment));
            // Satisfy was given as the int 7 and comes back as the string "7".
            Assert.All(loaded, e => Assert.Equal("7", e.Satisfy));
        }

        [Fact]
        public void DumpKeepsTheNewestFifteenAndLoadPassesOverASmallFile()
        {
            string folder = Host.NewFolder();
            FeedbackEventManager manager = Manager(folder);
            // Seventeen events go in, t0 to t16, and only fifteen are kept: the two oldest, t0 and
            // t1, are dropped, so the file runs from t2 to t16.
            for (int i = 0; i < 17; i++)
            {
                manager.EventAdd(Feedback("t" + i, null));
            }
            manager.Dump();

            XmlNodeList cached = Host.CachedEvents(folder);
            Assert.Equal(15, cached.Count);
            Assert.Equal("t2", cached[0]["StartTime"].InnerText);
            Assert.Equal("t16", cached[14]["StartTime"].InnerText);

            string small = Host.NewFolder();
            // The file holds one Event with only a StartTime. Load still sets Loaded but queues
            // nothing from it.
            File.WriteAllText(Host.CachePath(small), "<Telemetry><Event><StartTime>t1</StartTime></Event></Telemetry>");
            FeedbackEventManager loader = Manager(small);
            loader.Load();
            Assert.True(loader.Loaded);
            Assert.Empty(Host.Queue(loader));
        }

        [Fact]
        public void FeedbackAddedBeforeTheCacheIsLoadedIsNotWrittenAndThePartitionIsReleased()
        {
            string folder = Host.NewFolder();
            FeedbackEventManager manager = Manager(folder);
            // Add is used here, with no Load before it. The event is queued, but no cache file
            // appears, and the support partition is not left mounted.
            manager.Add(Feedback("t1", null));

            Assert.Single(Host.Queue(manager));
            Assert.False(File.Exists(Host.CachePath(folder)));
            Assert.False(manager.TorritixSupportMountStatus);
        }

        private static LogEvent Status(string value)
        {
            // A SosStatus event with a single key parameter, network, so two calls compare equal
            // exactly when their values match.
            return new LogEvent
            {
                Event_Category = LogEvent.EventCategory.Status,
                Event_Name = LogEvent.EventName.SosStatus,
                KeyParameters = { new KeyPair { Key = "network", Value = value } }
            };
        }

        [Fact]
        public void StatusEventIsQueuedOnlyWhenItsKeysDifferFromTheLastStatus()
        {
            string folder = Host.NewFolder();
            FeedbackEventManager manager = Manager(folder);
            // The second identical "up" is dropped and "down" differs, so the queue goes from one
            // event to two.
            manager.Add(Status("up"));
            manager.Add(Status("up"));
            Assert.Single(Host.Queue(manager));
            manager.Add(Status("down"));
            Assert.Equal(2, Host.Queue(manager).Count);

            string lastStatus = Path.Combine(folder, "last-status.txt");
            // Each line is a name, then tab-separated key=value pairs. appendLastStatus seeds the
            // last statuses of a manager on another folder, so its first "up" already matches and
            // is not queued.
            File.WriteAllText(lastStatus, "SosStatus\tnetwork=up\n");
            FeedbackEventManager next = Manager(Host.NewFolder());
            next.appendLastStatus(lastStatus);
            next.Add(Status("up"));
            Assert.Empty(Host.Queue(next));
        }
    }
}
