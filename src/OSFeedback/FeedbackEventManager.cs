/*
 * Keeps the queue of feedback events and saves it to an XML file on a separate support partition,
 * mounting that partition around each load and dump when asked to. Init sets the file path and
 * starts the post timer, using limits read from FeedbackConfigManage at construction. Load and
 * Dump each mount, do their work and then unmount. When the partition is unavailable, batchSend
 * points EventPath at a supplied batch file so later dumps write there, and a dump with the
 * partition mounted deletes that file. SetServerType chooses between the release and test backends
 * on FeedbackRequest.
 */
using System;
using System.Xml;
using System.IO;
using log;
using utilities;
using Torritix.SARemediation.Profile;

namespace OSFeedback
{
    public class FeedbackEventManager : EventManagerBase
    {
        /// <summary>
        /// Relative to the base folder passed to Init; e.g. a base folder S:\base gives
        /// S:\base\logs\feedback.xml.
        /// </summary>
        public const string event_sub_path_sos = @"logs\feedback.xml";

        /// <summary>
        /// Set through the write-only property below. When false, the partition is treated as
        /// always available and is never actually mounted or unmounted.
        /// </summary>
        private bool needMountTorritixSupport;
        /// <summary>
        /// True while the partition counts as mounted. Mounting returns early when it is set, so
        /// unmounting must clear it before the next mount can run again.
        /// </summary>
        private bool dellsupportMountSuccess;
        public bool TorritixSupportMountStatus { get { return dellsupportMountSuccess; } }
        public bool MountTorritixSupport { set { needMountTorritixSupport = value; } }
        /// <summary>
        /// Mirrors the mount outcome; batchSend reads it to decide whether dumps switch to the
        /// batch file.
        /// </summary>
        public bool IsDSPPartAvailable = false;


        /// <summary>
        /// Kept from Init and used as the mount folder. No mount is attempted while it is null or
        /// empty.
        /// </summary>
        private string torritixSupportFolder = string.Empty;

        /// <summary>
        /// Reads the three limits once, so later configuration changes need a new manager; a null
        /// configuration value becomes 0.
        /// </summary>
        public FeedbackEventManager()
        {
            this.MaxEventCount = FeedbackConfigManage.Instance.MaxEventNr;
            this.PostInterval = FeedbackConfigManage.Instance.PostInterval;
            this.MaxEventPost = FeedbackConfigManage.Instance.MaxEventPost;
            this.Running = false;
            this.Initialized = false;
            this.Loaded = false;
        }

        /// <summary>
        /// Overrides the base hook that turns one XML node into an event; here every node becomes a
        /// FeedbackEvent.
        /// </summary>
        public override LogEvent buildEvent(XmlNode node)
        {
            return FeedbackEvent.BuildReqFromXmlNode(node);
        }

        public override void Init(string baseFolderInSOS = null, string last_event_path = null)
        {
            LogWrapper.Logger.Info(string.Format("FeedbackEventManager.Init(): Initialized={0}", Initialized));

            if (Initialized)
            {
                return;
            }
            this.torritixSupportFolder = baseFolderInSOS;
            // A null or blank base folder leaves EventPath as it was, and because the stored
            // folder is then empty, later mount attempts do nothing.
            if (!String.IsNullOrWhiteSpace(baseFolderInSOS))
            {
                EventPath = System.IO.Path.Combine(baseFolderInSOS, event_sub_path_sos);
            }

            LogWrapper.Logger.Info(string.Format("EventManager.Init(): EventPath={0} last_event_path={1}", EventPath, last_event_path));
            // Replaces any earlier queue; the Initialized check above limits this to the first
            // Init.
            _events = new EventQueue();

            InitTimer(this.PostInterval);
            OSUtilities.RegisterSystemChangedEvent(OnSysChangedEvent);

            Running = true;
            Initialized = true;
        }

        /// <summary>
        /// Returns at once when already mounted. When mounting is not requested, it only marks the
        /// partition available. Otherwise it tries to mount into the stored folder and records the
        /// outcome in both flags; with an empty folder no attempt is made and the result stays
        /// false.
        /// </summary>
        private bool MountTorritixSupportPartition()
        {
            if (this.dellsupportMountSuccess)
                return dellsupportMountSuccess;

            if (needMountTorritixSupport)
            {
                if (needMountTorritixSupport && !this.dellsupportMountSuccess && !string.IsNullOrEmpty(this.torritixSupportFolder))
                {
                    dellsupportMountSuccess = PartitionHelper.TryMountPartition(PartitionHelper.CompID.DELLSUPPORT, torritixSupportFolder);
                    if (!dellsupportMountSuccess)
                    {
                        LogWrapper.Logger.Error("cannot mount dellsupport when send feedback data in mainos");
                    }
                    IsDSPPartAvailable = dellsupportMountSuccess;
                }
            }
            else
            {
                this.dellsupportMountSuccess = true;
                IsDSPPartAvailable = true;
            }
            return dellsupportMountSuccess;
        }

        /// <summary>
        /// Acts only when the mounted flag is set. A failed real unmount is logged and leaves the
        /// flag true, so the next mount call returns early and treats the partition as still
        /// mounted. When mounting was never requested, only the flag is cleared.
        /// </summary>
        public void UnMountTorritixSupportPartition()
        {
            if (dellsupportMountSuccess)
            {
                if (needMountTorritixSupport)
                {
                    if (!PartitionHelper.TryUnmountPartition(PartitionHelper.CompID.DELLSUPPORT, this.torritixSupportFolder))
                    {
                        LogWrapper.Logger.Error("unmount dellsupport fail in feedback manage module");
                        return;
                    }
                    else
                    {
                        LogWrapper.Logger.Debug("unmount dellsupport success in feedback manage module");
                        this.dellsupportMountSuccess = false;
                    }
                }
                else
                {
                    this.dellsupportMountSuccess = false;
                }
            }
        }

        /// <summary>
        /// Mounts, loads through the base class only if the mount succeeded, then unmounts even
        /// when nothing was loaded.
        /// </summary>
        public override void Load()
        {
            bool mounted = MountTorritixSupportPartition();
            LogWrapper.Logger.Info(string.Format("FeedbackEventManager.Load mount:{0}", mounted));
            if (mounted)
            {
                base.Load();
            }
            UnMountTorritixSupportPartition();
        }

        /// <summary>
        /// After the base handling, when the partition is unavailable the batch file becomes the
        /// event path and the events count as loaded, so Dump writes a new document there instead
        /// of appending to an existing one.
        /// </summary>
        public override void batchSend(string file)
        {
            base.batchSend(file);
            if (!IsDSPPartAvailable)
            {
                LogWrapper.Logger.Info("Use cloud feedback path");
                _batchFile = file;
                EventPath = file;
                Loaded = true;
            }
        }

        public override void Dump()
        {
            // The Default type skips the wait-for-load check that applies to Added and Posted
            // dumps.
            Dump(DumpTypeEnum.Default);
        }

        public override void Dump(DumpTypeEnum dumpTypeEnum)
        {
            LogWrapper.Logger.Debug(string.Format("FeedbackEventManager.Dump():Loaded={0}", Loaded));

            if (!Initialized)
            {
                LogWrapper.Logger.Debug("FeedbackEventManager not initialized");
                return;
            }
            if (_events == null)
            {
                LogWrapper.Logger.Info("FeedbackEventManager Event null");
            }
            bool mounted = MountTorritixSupportPartition();
            // Saves the path before it may switch to the batch file; the write section below
            // restores it.
            string eventPath = this.EventPath ;
            // Without the partition, a dump can proceed only when a batch file is set; otherwise
            // the method logs and returns before the unmount step.
            if (!mounted)
            {
                if (string.IsNullOrEmpty(_batchFile))
                {
                    LogWrapper.Logger.Error("FeedbackEventManager mount dellsupport partition fail when dump feedback data");
                    return;
                }
                else
                {
                    EventPath = _batchFile;
                }
            }
            else  //mount成功后删除workpart下的batch文件
            {

                // Once the partition is mounted again, the batch file written while it was
                // unavailable is deleted; a failed delete is only logged.
                if (!string.IsNullOrEmpty(_batchFile))
                {
                    if (File.Exists(_batchFile))
                    {
                        try
                        {
                            LogWrapper.Logger.Debug("delete batach file");
                            File.Delete(_batchFile);
                        }
                        catch (Exception ex)
                        {
                            LogWrapper.Logger.Error("Feedback.Dump Failed to delete batch file: " + ex);
                        }

                    }
                }
            }
            // An empty queue after loading means the file holds nothing still needed, so it is
            // deleted. Before loading, the file is kept because it may hold events not yet read.
            if (_events.Count == 0 && this.Loaded && File.Exists(EventPath))//如果没有内存的log事件，同时本地存在应该删除这个文件
            {
                LogWrapper.Logger.Debug("Delete eventpath:" + EventPath);
                File.Delete(EventPath);
            }
            //如果没有内存的log事件，则跳过写过程
            if (_events.Count > 0)
            {
                try
                {
                    //修复Bug:194953:[SupInpC_430][Digital Feedback][MYV][QPS][ALL TREND]“Feedback_event.xml”存在未处理的内存暴涨，证据点无法生成
                    if (DumpTypeEnum.Added == dumpTypeEnum || DumpTypeEnum.Posted == dumpTypeEnum)
                    {
                        // Added and Posted dumps are dropped until Load has run; the saved path is
                        // restored and the partition released before this early return.
                        if (!this.Loaded)
                        {
                            LogWrapper.Logger.Warn(string.Format("FeedbackEventManager.Dump():Local data is still wait to load and exit dump for{0}", dumpTypeEnum.ToString()));
                            this.EventPath = eventPath;
                            UnMountTorritixSupportPartition();
                            return;
                        }
                    }

                    LogWrapper.Logger.Info(string.Format("FeedbackEventManager.Dump():Save Path={0}", EventPath));
                    int existing_size = 0;
                    // A new Telemetry root is built when the file is already in memory, missing,
                    // or fails isValid. Otherwise the existing file is loaded and the queued
                    // events are appended after its events.
                    XmlDocument doc = new XmlDocument();
                
                    //如果文件已经被加载进来，则内存中的log一定包含了文件中的log内容 
                    //如果文件还没有被加载进来，同时文件已经存在，则读取文件已决定追回还是新建
                    if (this.Loaded || !File.Exists(EventPath) || (File.Exists(EventPath) && !isValid()))
                    {
                        LogWrapper.Logger.Info(string.Format("EventManager.Dump():create new event, loaded {0}", Loaded));
                        doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
                        doc.AppendChild(doc.CreateElement("Telemetry"));
                    }
                    else
                    {
                        doc.Load(EventPath);
                        // Counts only the Event elements already in the file and feeds only the
                        // log lines; e.g. 5 in the file plus 3 queued logs 8.
                        existing_size = doc.LastChild.ChildNodes.Count;

                        LogWrapper.Logger.Info(string.Format("EventManager.Dump(): add to event, existing count {0}", existing_size));
                    }
                    LogWrapper.Logger.Info(string.Format("EventManager.Dump(): event count {0}", _events.Count));

                    // Drops the oldest events from the front until the queue fits MaxEventCount;
                    // e.g. 12 queued with a limit of 10 removes the first 2, and a limit of 0
                    // empties the queue. Events loaded from the file in the append branch are not
                    // counted against this limit.
                    while (_events.Count > this.MaxEventCount)
                    {
                        _events.RemoveAt(0);
                    }
                    foreach (LogEvent logevent in _events)
                    {
                        // Each event appends its own Event element under the root.
                        logevent.BuildXmlFromEvent(ref doc);
                        existing_size++;
                    }
                    LogWrapper.Logger.Info(string.Format("EventManager.Dump(): event all count {0}", existing_size));

                    // Saving holds the shared EventCacheMutex singleton, so the save does not
                    // overlap other code that locks the same object.
                    lock (Singleton<EventCacheMutex>.Instance)
                    {
                        //otherwise, save total events to file
                        doc.Save(EventPath);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building or saving is logged and swallowed; the path
                    // restore and the unmount below still run.
                    LogWrapper.Logger.Error(string.Format("EventManager.Dump(): EXCEPTION: {0}", ex));
                }
                this.EventPath = eventPath;
            }

            UnMountTorritixSupportPartition();
        }

        /// <summary>
        /// Release builds outside the app stage use the release backend, and every other case uses
        /// the test backend. A profile read error counts as not in the app stage. _isStagingServer
        /// records the last choice, and the info line is logged only when switching from test to
        /// release.
        /// </summary>
        public override void SetServerType()
        {
            bool isInAppStage = false;
            try
            {
                isInAppStage = MainOSProfile.GetInstance(false).IsInAppStage;
            }
            catch (Exception ex)
            {
                isInAppStage = false;
                LogWrapper.Logger.Error("Read Profile Error:" + ex);
            }
            if (Utils.IsReleaseBuild() && !isInAppStage)
            {
                FeedbackRequest.Instance.UseTestBackend = false;
                if (_isStagingServer)
                {
                    _isStagingServer = false;
                    LogWrapper.Logger.Info("feedback send to release server");
                }
            }
            else
            {
                _isStagingServer = true;
                FeedbackRequest.Instance.UseTestBackend = true;

            }
        }

        /// <summary>
        /// Overrides the base hook with no action.
        /// </summary>
        protected override void SetOverFlowEvent()
        {
        }
    }


}
