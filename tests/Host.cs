using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using TorritixSupportCore;
using Xunit;

// the service and the settings are singletons: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OSFeedback.Tests
{
    /// <summary>
    /// the host's part in the tests: one screen and one set of hidden values a process, and new support folders
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// The seven values are in the order the posting test expects in HiddenValues.
        /// </summary>
        public static readonly HiddenInfo Hidden = new HiddenInfo("Support", "2.1", "1.4.0", "en-US", "10.0.19045", "ABC1234", "Model 7");

        static Host()
        {
            // This runs once, before Host is first used, so only one screen is added in a process.
            TorritixSupportFactoryUtils.ScreenResolution.Add(new Rectangle(0, 0, 1920, 1080));
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "osfeedback-tests", Guid.NewGuid().ToString("N"))).FullName;
        }

        public static string CachePath(string folder)
        {
            return Path.Combine(folder, FeedbackEventManager.event_sub_path_sos);
        }

        /// <summary>
        /// the events kept in the folder's cache
        /// </summary>
        public static XmlNodeList CachedEvents(string folder)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(CachePath(folder));
            // The root element is the last node, so an XML declaration before it is passed over.
            return doc.LastChild.ChildNodes;
        }

        public static T Field<T>(EventManagerBase manager, string name)
        {
            // GetField gives null for a renamed or missing field, and this line then throws
            // NullReferenceException. Only fields declared on EventManagerBase itself are found.
            return (T)typeof(EventManagerBase).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        }

        public static EventQueue Queue(EventManagerBase manager)
        {
            return Field<EventQueue>(manager, "_events");
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            Stopwatch waited = Stopwatch.StartNew();
            // The condition is checked before any sleep, so one that is already true returns at
            // once. Otherwise it is polled every 100 ms.
            while (!condition())
            {
                if (waited.Elapsed > TimeSpan.FromSeconds(seconds))
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
