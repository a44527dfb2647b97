/*
 * Provides one shared service that passes feedback telemetry to a FeedbackEventManager, which the
 * service creates and owns. One of the two Init overloads must run first, because every other
 * member calls that manager. Each overload sets up configuration, then the manager, then loads
 * events. Adding events, sending, timers and batch imports are passed straight through, and
 * batchSend also removes the imported file and dumps state once the target partition is available.
 */
using System;
using System.IO;
using utilities;
using TorritixSupportCore;
using TorritixExcaliburShare;
using Excal;
namespace OSFeedback
{
    public class FeedbackTelemetryService:EventService,IDisposable
    {
        private static FeedbackTelemetryService instance = null;
        private static object syncLock = new Object();
        /// <summary>
        /// Fixed folder used by the parameterless Init, built once from the shared data folder.
        /// </summary>
        public static string _dellsupport_mp = Path.Combine(MainOSContents.ExcaliburDataFolder, "dellsos");
        public FeedbackEventManager Agenteventmanger;


        private FeedbackTelemetryService()
        {
        
        }

        /// <summary>
        /// Sets up configuration without hidden info, has the manager mount its support partition,
        /// and loads events from the fixed folder.
        /// </summary>
        public void Init()
        {
            LogWrapper.Logger.Debug("init feedback serivce");
            Singleton<FeedbackConfigManage>.Instance.Init(null);

            Agenteventmanger = new FeedbackEventManager();
            Agenteventmanger.MountTorritixSupport = true;
            Agenteventmanger.Init(_dellsupport_mp, null);

            Agenteventmanger.Load();
        }
        /// <summary>
        /// Unmounts the partition before the base cleanup runs.
        /// </summary>
        public override void Dispose()
        {          
            Agenteventmanger.UnMountTorritixSupportPartition();
            base.Dispose();
        }

        /// <summary>
        /// For a caller-supplied folder. A null hideInfo is only logged, while a missing or
        /// non-existent folder throws before any state changes. No mounting is requested, and
        /// SendOnce is set to false.
        /// </summary>
        public void Init(string strTorritixSupport,HiddenInfo hideInfo)
        {
            if (null == hideInfo)
            {
                LogWrapper.Logger.Warn("Hide info is null");
            }

            if (string.IsNullOrEmpty(strTorritixSupport) ||
                !Directory.Exists(strTorritixSupport))
            {
                throw new Exception("Argument of FeedbackTelemetryService is not right!");
            }

            Singleton<FeedbackConfigManage>.Instance.Init(hideInfo);

            Agenteventmanger = new FeedbackEventManager();
            Agenteventmanger.SendOnce = false;
            Agenteventmanger.Init(strTorritixSupport, null);

            Agenteventmanger.Load();
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static FeedbackTelemetryService GetInstance()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                        instance = new FeedbackTelemetryService();
                }
            }
            return instance;
        }
        public override void GenerateEvent(LogEvent logevents)
        {
            LogWrapper.Logger.Debug("FeedbackTelemetryService GenerateEvent");
            Agenteventmanger.EventAdd(logevents);
        }
        /// <summary>
        /// The batch file is deleted only when the partition is available. A failed delete is
        /// logged rather than thrown, and Dump still runs afterwards.
        /// </summary>
        public override void batchSend(string file)
        {

            Agenteventmanger.batchSend(file);

            //remove batch file after import to DSP.
            if (Agenteventmanger.IsDSPPartAvailable)
            {
                try
                {
                    LogWrapper.Logger.Debug("Del batch file: " + file);
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    LogWrapper.Logger.Error("Failed to delete file: " + e);
                }

                Agenteventmanger.Dump();
            }
        }
        public override void StartTimer()
        {
            Agenteventmanger.StartTimer();
        }
        public override void StopTimer()
        {
            Agenteventmanger.StopTimer();
        }

        public override void Send()
        {
            Agenteventmanger.SendAll();
        }


    }
}
