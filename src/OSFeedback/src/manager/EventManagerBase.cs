using System;
using System.Threading;
using System.IO;
using System.Xml;
using System.Timers;
using System.Security.Principal;
using System.Security.AccessControl;
using utilities;

namespace OSFeedback
{
    /// <summary>
    /// Event Manager Base to control all event be sent in SOS
    /// Fearture:
    ///     1. Add / Load an event
    /// Usage:
    ///     1. Load: if you call load after an event is added , the event will be lost
    ///     2. Add before or after Load, will not impact any thing
    ///     3. Must cal dump before application cash , call start to run event send timer
    /// </summary>
    public class EventManagerBase
    {
        #region data membors
        /// <summary>
        /// __mutex for all manager member access multiply thread status
        /// </summary>
        protected object _mutex = new object();

        /// <summary>
        /// mutex for sending & deleting events
        /// </summary>
        protected object _mutexSend = new object();

        private bool _initialized = false;

        /// <summary>
        /// flag for loaded
        /// true: dump all event to uploading xml
        /// false: not load yet
        /// if event Load has been called, these value will set to true , no other impact will preformed
        /// </summary>
        private bool _loaded = false;


        private int _max_event_nr;


        private int _feedback_max_event_nr;


        private int _post_interval;


        private int _max_event_post;


        private bool _running;

        /// <summary>
        /// Event Path define
        /// </summary>
        private string _event_path = String.Empty;

        /// <summary>
        /// Time for send Event evevy PostEvents
        /// </summary>
        protected System.Timers.Timer _post_timer = new System.Timers.Timer();

        protected utilities.LastStatus lastStautsCompare = new utilities.LastStatus();

        public bool SendOnce = true;

        /// <summary>
        /// The flag name to mark staging server
        /// </summary>
        protected bool _isStagingServer = true;


        /// <summary>
        /// Event nummber has sent in one PostEvents
        /// </summary>
        private int EventsentNumber = 0;    

        /// <summary>
        /// event count at current time
        /// </summary>
        protected int EventNumber = 0;

        /// <summary>
        /// Event Path backup define in configuration file for saving feedback info
        /// </summary>
        protected string EventPathBackup = String.Empty;

        protected static int OntimeEventCount = 0;

        /// <summary>
        ///  use to save scheduled task agent event xml path when logon as user in SOS
        /// </summary>
        protected string _batchFile = null;

        /// <summary>
        /// max file size is 10MB. more the file size, force to remove the file and close logging
        /// To fix the issue that ech log length more than 6000KB
        /// Date: 2011-09-27
        /// </summary>
        protected const int Max_Event_File_Size = 1024 * 1024 * 10;  
        /// <summary>
        /// The min file size is 128 byte for xml. The file size less, the size will be skipped.
        /// Date: 2012-08-15
        /// </summary>
        protected int _min_log_len = 128;

        /// <summary>
        /// queue of events to be sent
        /// </summary>
        protected EventQueue _events;

        /// <summary>
        /// queue of feedback events
        /// </summary>
        protected EventQueue _feedbackevents;
        #endregion

        #region properties
        /// <summary>
        /// the file path where to save the telemetry.xml
        /// </summary>
        protected string EventPath
        {
            get { return _event_path; }
            set
            {
                    _event_path = value;
            }
        }

        /// <summary>
        /// Flag thats's tell us whether or not manager has Initialized
        /// </summary>
        protected bool Initialized
        {
            get
            {
                return _initialized;
            }

            set
            {
                lock (_mutex)
                {
                    _initialized = value;
                }
            }
        }

        /// <summary>
        /// is this event manager loaded
        /// </summary>
        public bool Loaded
        {
            set { _loaded = value; }
            get { return _loaded; }
        }

        /// <summary>
        /// The maximum count of event allowed,
        /// if the count of event more than this . the oldest lod will be replace by 
        /// the newest one
        /// </summary>
        protected int MaxEventCount
        {
            set
            {
                lock (_mutex)
                {
                    _max_event_nr = value;
                }
            }

            get { return _max_event_nr; }
        }

        /// <summary>
        /// The maximum count of event allowed for Feedback
        /// if the count of event more than this . the oldest lod will be replace by 
        /// the newest one
        /// </summary>
        protected int FeedbackMaxEventCount
        {
            set
            {
                lock (_mutex)
                {
                    _feedback_max_event_nr = value;
                }
            }

            get { return _feedback_max_event_nr; }
        }

        /// <summary>
        /// The Interval time to post events in xml to backend
        /// per second
        /// </summary>
        public int PostInterval
        {
            set
            {
                lock (_mutex)
                {
                    _post_interval = value * 1000;
                }
            }
            get
            {
                return _post_interval;
            }
        }

        /// <summary>
        /// The maximum count of event allowed to be sent for every PostEvents
        /// </summary>
        public int MaxEventPost
        {
            set
            {
                lock (_mutex)
                {
                    _max_event_post = value;
                }
            }
            get { return _max_event_post; }
        }

        /// <summary>
        /// Flag that manager is sending Event
        /// true : the _post_timer is stilling sending event task, 
        /// false: the _post_timer has not start or end due to the event queue is empty
        /// </summary>
        public bool Running
        {
            set
            {
                lock (_mutex)
                {
                    _running = value;
                }
            }

            get { return _running; }
        }
       
        #endregion

        #region methods

        protected EventManagerBase()
        {
            Loaded = false;
            Running = false;
            Initialized = false;
        }

        /// <summary>
        ///  initialize the singleton
        ///  one time effect
        /// </summary>
        public virtual void Init(string baseFolderInSOS = null, string last_event_path = null)
        { }

        protected void InitTimer(Int32 TimeInterval)
        {

            _post_timer.Interval = TimeInterval;         
            LogWrapper.Logger.Info(String.Format("Manager.InitTimer() : interval={0} seconds",_post_timer.Interval));
            _post_timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            _post_timer.AutoReset = true;
            _post_timer.Enabled = false;       
        }

        /// <summary>
        /// stop the _post_timer thread
        /// </summary>
        public virtual void StopTimer()
        {
            if (_post_timer.Enabled == false)
            {
                LogWrapper.Logger.Debug(String.Format("_post_timer status is stop"));
                return;
            }
            LogWrapper.Logger.Debug(String.Format("_post_timer set to stop"));
            _post_timer.Stop();
        }

        /// <summary>
        /// start the _post_timer thread
        /// </summary>
        public virtual void StartTimer()
        {
            if (_post_timer.Enabled == true)
            {
                LogWrapper.Logger.Debug(String.Format("_post_timer status is start"));
                return;
            }
            LogWrapper.Logger.Debug(String.Format("_post_timer start"));
            _post_timer.Start();
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs ea)
        {
            SendAll(); 
        }

        /// <summary>
        /// check if the event is validate
        /// </summary>
        /// <returns>true / false</returns>
        protected bool isValid()
        {
            try
            {
                if (_min_log_len >= new System.IO.FileInfo(EventPath).Length)
                {
                    return false;
                }

                using (var lineStream = new StreamReader(EventPath))
                {
                    var line = lineStream.ReadLine();
                    if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
                    {
                        return false;
                    }
                }
            }
                //if file reading issue always return true
            catch (Exception e)
            {
                LogWrapper.Logger.Error(String.Format("Exception on checking validity:{0}", e.Message));
            }
            
            return true;
        }

        /// <summary>
        /// Added to read all the user level data in telemetry xml into event queue and
        /// upload xml data to MBI as a user context
        /// </summary>
        /// <param name="file"> input file to be sent to MBI</param>
        public virtual void batchSend(string file)
        {
            if (string.IsNullOrEmpty(file) || !System.IO.File.Exists(file))
            {
                return;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                XmlNodeList pList = doc.LastChild.ChildNodes;
                if (null == pList)
                {
                    return;
                }

                foreach (XmlNode item in pList)
                {
                    EventAdd(buildEvent(item));
                }
                _batchFile = file;
                lock (_mutex)
                {
                    EventNumber = _events.Count;
                }

            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error(string.Format("Exception raises up: {0}", e));
            }
        }

        /// <summary>
        /// When no event file exist forece create it
        /// </summary>
        public virtual void Dump()
        {
            
        }


        /// <summary>
        /// When no event file exist forece create it
        /// </summary>
        public virtual void Dump(DumpTypeEnum dumpType = DumpTypeEnum.Default)
        {

        }

        /// <summary>
        /// to preform Load, once this call , all event will be lost
        /// </summary>
        public virtual void Load()
        {
            LogWrapper.Logger.Info(String.Format("EventManager.Load():Loaded={0}", Loaded));

            // when Load already called or event queue has been disposed , return
            if (null == _events || this.Loaded == true)
            {
                LogWrapper.Logger.Info(String.Format("EventManager.Load() event ==null"));
                return;
            }

            if (!File.Exists(EventPath))
            {
                Loaded = true;
                LogWrapper.Logger.Error(String.Format("EventManager.Load() event not exist load={0}", Loaded));
                return;
            }
            System.IO.FileInfo eventfile = new System.IO.FileInfo(EventPath);
            long fileSize = eventfile.Length;
            if (_min_log_len >= fileSize)
            {
                Loaded = true;
                LogWrapper.Logger.Error(String.Format("EventManager.Load() file size is small than min log length,filesize={0},load={1}", fileSize, Loaded));
                return;
            }

            if (Max_Event_File_Size < fileSize)
            {
                eventfile.Delete();
                Loaded = true;
                LogWrapper.Logger.Error(String.Format("EventManager.Load() file size is larger than max log length,filesize={0},load={1}", fileSize, Loaded));
                return;
            }

            try
            {
                XmlDocument eventdoc = new XmlDocument();
                eventdoc.Load(EventPath);
                XmlNodeList pList = eventdoc.LastChild.ChildNodes;
                if (null == pList)
                {
                    Loaded = true;
                    LogWrapper.Logger.Info(String.Format("EventManager.Load() event error content load={0}", Loaded));
                    return;
                }

                int idx = 0;
                foreach (XmlNode item in pList)
                {
                    // virtual function
                    EventAdd(buildEvent(item));
                    idx ++;
                    // two node in event queue head will be delete after every upload, add double time nodes into events
                    if (idx > (2 * MaxEventCount))
                    {
                        LogWrapper.Logger.Info(String.Format("EventManager.Load(): Local file event count over flow, preload count {0}, loaded count", pList.Count, idx));
                        break;
                    }
                }
                eventdoc.RemoveAll();
                eventdoc = null;
                pList = null;
            
                System.GC.Collect();  // add any way

                MergeFeedback();     // add any way

                lock (_mutex)
                {
                    EventNumber = _events.Count;
                }
                Loaded = true;
                LogWrapper.Logger.Info(String.Format("EventManager.Load()  Success:Loaded={0}", Loaded));
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(String.Format("EventManager.Dump(): EXCEPTION: {0}", ex));

                Loaded = true;
            }
            
        }

        /// <summary>
        /// Virtual function to build a specific event from XmlNode
        /// </summary> 
        public virtual LogEvent buildEvent(XmlNode node)
        {
            return null;
        }

        /// <summary>
        /// Append event to events queue
        /// </summary>
        /// <param name="ev">event</param>
        public virtual void EventAdd(LogEvent ev)
        {
            if (null == _events || null == ev)
            {
                return;
            }
           
            lock (_mutex)
            {
                _events.Add(ev);
            }
        }

        /// <summary>
        /// append file as last status
        /// </summary>
        /// <param name="file"></param>
        public virtual void appendLastStatus(string file)
        {
            if (string.IsNullOrEmpty(file) || !System.IO.File.Exists(file))
            {
                return;
            }

            lock (_mutex)
            {
                lastStautsCompare.load(file);
            }
        }

        public virtual void SetServerType()
        {
        }
        /// <summary>
        /// Append log event to events queue
        /// </summary>
        /// <param name="ev">event</param>
        public virtual void Add(LogEvent ev)
        {
            LogWrapper.Logger.Debug(" virtual Add");
            if (null == _events || null == ev)
            {
                LogWrapper.Logger.Debug("events or ev  is null");
                return;
            }

            lock (_mutex)
            {
                bool needAdd = false;

                if (ev.Event_Category == LogEvent.EventCategory.Invalid ||
                    ev.Event_Name == LogEvent.EventName.Invalid)
                {
                    LogWrapper.Logger.Fatal("Event Name or Category can not be invalid");
                }
                else if (ev.Event_Category == LogEvent.EventCategory.Status)
                {
                    if (ev.KeyParameters == null || ev.KeyParameters.Count < 1)
                    {
                         LogWrapper.Logger.Fatal("Event KeyParameters is invalid skip compare, not add");
                    }
                    //this is used to make sure the whole key are identical
                    else if (lastStautsCompare.IsSameAsLastStatus(ev.Event_Name.ToString(), ev.KeyParameters))
                    {
                        LogWrapper.Logger.Debug(String.Format("Event status {0} duplicated not add", ev.Event_Name.ToString()));
                        needAdd = false;
                    }

                    else
                        needAdd = true;
                }
                else
                    needAdd = true;



                if (needAdd)
                {
                    LogWrapper.Logger.Debug(String.Format("Event Action {0} add", ev.Event_Name.ToString()));
                    _events.Add(ev);
                    EventNumber = _events.Count;
                    Dump(DumpTypeEnum.Added);
                }
            }
        }
        #region  send event to backend

        /// <summary>
        ///  Send all  events in queue
        /// </summary>
        public virtual void SendAll()
        {
            if (null == _events)
            {
                return;
            }
            //add all
            if (_post_timer.Enabled == false)
            {
                LogWrapper.Logger.Info("EventManager.SendAll() _post_timer is Stop end this send ");
                return;
            }
            _post_timer.Stop();

            try
            {
                SetServerType();
                OntimeEventCount++;
                while (SystemInfo.hasConnection() && Running
                    && (_events.Count > 0) && (EventsentNumber < MaxEventPost))
                {
                    EventsentNumber++;
                    LogWrapper.Logger.Debug("telemetry send number:" + EventsentNumber);

                    LogEvent.Result result = _events.Head().Send();
                    if (LogEvent.Result.RESPONSE_NOT_RECEIVED == result ||
                            LogEvent.Result.EXCEPTION_ON_BACKEND == result)
                    {
                        LogWrapper.Logger.Info(String.Format("Event sent Error:{0}", result));
                        break;
                    }

                    if (LogEvent.Result.RESPONSE_RECEIVED == result ||
                            LogEvent.Result.REQ_OR_ENV_ISSUE == result)
                    {
                        LogWrapper.Logger.Info(String.Format("Event sent ok:{0}", result));

                        lock (_mutex) // critical code: removeevnt & removehead Atom-izated 
                        {
                            RemoveEvent(_events.Head());
                            _events.RemoveHead();
                        }
                    }

                    // sleep 1 second ,every time excute
                    if (Running)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                bool change = false;

                lock (_mutex)
                {
                    if (EventNumber != _events.Count)
                    {
                        change = true;
                        LogWrapper.Logger.Info(String.Format("Event number change from: {0} to {1}", EventNumber, _events.Count));
                        EventNumber = _events.Count;
                    }
                }

                if (change)
                    Dump(DumpTypeEnum.Posted); // sent & no potision mess

                if (Running)
                {
                    if (0 == _events.Count && SendOnce)
                    {
                        LogWrapper.Logger.Info(String.Format("Event Count is 0"));
                        LogWrapper.Logger.Debug("no event running set to false ");
                        Running = false;
                    }
                    else if (EventsentNumber >= MaxEventPost)
                    {
                        LogWrapper.Logger.Info(String.Format("Event number sent: {0}  Max: {1}, stop ", EventsentNumber, MaxEventPost));
                        Running = false;
                        SetOverFlowEvent();
                    }
                    else
                    {
                        _post_timer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Dump(DumpTypeEnum.SendException);
                LogWrapper.Logger.Error(string.Format("EventManager.SendAll(): {0}", ex));
            }
        }


        protected virtual void SetOverFlowEvent()
        { 
        }

        /// <summary>
        /// send one event 
        /// </summary>
        /// <returns></returns>
        protected virtual void RemoveEvent(LogEvent le)
        {
        }

        #region Merge Feedback

        protected virtual void MergeFeedback()
        {
        }

        #endregion

        #endregion

        /// <summary>
        /// Manually move the event path
        /// </summary>
        /// <param name="path"></param>
        public void EventPathMove(String path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            try
            {
                LogWrapper.Logger.Debug("EventPathChange to " + path);
                lock (_mutex) // the eventpath is protectted 
                {
                    String OldPath = EventPath;
                    EventPath = path;
                    String destpath = Path.GetDirectoryName(path);
                    if (!Directory.Exists(destpath))
                    {
                        Directory.CreateDirectory(destpath);
                    }

                    File.Copy(OldPath, path, true);
                    File.Delete(OldPath);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("EventPathChange() error: " + ex);
            }
        }

        protected void OnSysChangedEvent(SystemChangedEventArgs e)
        {
            Running = false;
            Dump(DumpTypeEnum.ShutDown);
            OSUtilities.UnRegisterSystemChangedEvent(OnSysChangedEvent);
        }

        public enum DumpTypeEnum
        {
            Default,
            Added,
            Posted,
            Dispose,
            ShutDown,
            SendException
        }
        #endregion
    }
}
