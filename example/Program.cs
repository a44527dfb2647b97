/*
 * Runs one feedback submission from the command line. It parses four arguments into a feedback
 * event and hands it to the telemetry service singleton. It then waits for the local collection
 * service to record a post and prints each recorded questionnaire. The calls run in a fixed order:
 * the collector starts first, the service is initialised and given the event before its timer
 * starts, and teardown goes in reverse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IPerceptions;
using Newtonsoft.Json.Linq;
using OSFeedback;

namespace Example
{
    /// <summary>
    /// Does the host's part: hands one user's feedback to the service, which posts it to the
    /// CollectionResult stand-in. Arguments: satisfaction likelihood comment publish.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 marks bad usage, kept apart from 1 (nothing posted) and 0 (posted);
            // arguments past the fourth are ignored.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: Example <satisfaction 0-10> <likelihood 0-10> <comment> <publish true|false>");
                return 2;
            }

            CollectionResultService collectionResult = new CollectionResultService();
            collectionResult.Start();

            string supportFolder = Path.Combine(Path.GetTempPath(), "osfeedback-example");
            Directory.CreateDirectory(supportFolder);

            FeedbackTelemetryService service = FeedbackTelemetryService.GetInstance();
            service.Init(supportFolder, new HiddenInfo("Example", "1.0", "1.2.3", "en-US", "10.0", "EXAMPLE1", "Example Model"));
            // int.Parse and bool.Parse throw on input such as "ten" or "yes"; the 0-10 range in
            // the usage text is not checked here.
            service.GenerateEvent(new FeedbackEvent("post", DateTime.Now.ToString("s"), new FeedBackInfo
            {
                Satisfy = int.Parse(args[0]),
                Likely = int.Parse(args[1]),
                Comment = args[2],
                IsPublished = bool.Parse(args[3])
            }));
            service.StartTimer();

            Stopwatch waited = Stopwatch.StartNew();
            // Polls every 200 ms for at most 30 seconds, about 150 checks, and stops as soon as
            // any post is recorded.
            while (collectionResult.Posts.Count == 0 && waited.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(200);
            }

            List<CollectionResultPost> posts = collectionResult.Posts;
            foreach (CollectionResultPost post in posts)
            {
                Console.WriteLine("posted to " + post.Host);
                foreach (JToken question in post.Response["Questionnaire"])
                {
                    // Only tags whose Selected flag is true are printed, joined by spaces; with
                    // none selected the list is empty.
                    Console.WriteLine(string.Format("question {0}: rating {1}, text {2}, selected tags {3}",
                        question["QuestionId"], question["Rating"], question["Text"],
                        string.Join(" ", question["Tags"].Where(t => (bool)t["Selected"]).Select(t => t["TagId"]))));
                }
            }
            if (posts.Count == 0)
            {
                Console.Error.WriteLine("the feedback was not posted");
            }

            service.StopTimer();
            service.Dispose();
            collectionResult.Stop();
            return posts.Count > 0 ? 0 : 1;
        }
    }
}
