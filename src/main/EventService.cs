/*
 * Waits for a network address change to settle and then, if a connection exists, calls the
 * overridable Send so a subclass can transmit its events. Every instance subscribes a static
 * callback to Excal.Network.AddressChanged, and all instances share one static one-shot timer.
 * Each address change starts that timer, and its Elapsed handler runs two minutes later. Disposal
 * removes the subscription and clears the shared timer for all instances.
 */
using System;
using Excal;
using System.Timers;
using System.Net.NetworkInformation;
using utilities;


namespace OSFeedback
{
    public class EventService:IDisposable
    {
        /// <summary>
        /// 2 * 60 * 1000 = 120000 ms, the delay between an address change and the connectivity
        /// check.
        /// </summary>
        private const Int32 WAIT_NETWORKCHANGE_EVENT_TIMEOUT_MS = 2 * 60 * 1000; //normal network change event delay time is about 1 minutes.

        /// <summary>
        /// Static, so one timer serves every instance; it is created only while null, so its
        /// Elapsed handler is bound to the instance that created it, and that instance's Send is
        /// the one called.
        /// </summary>
        private static Timer NetworkChangeTimer;
        private bool disposed = false;

        protected EventService()
        {
            if (NetworkChangeTimer == null)
            {
                NetworkChangeTimer = new Timer(WAIT_NETWORKCHANGE_EVENT_TIMEOUT_MS);
                NetworkChangeTimer.Elapsed += new ElapsedEventHandler(NetworkChangeTimerHandler);
                // One-shot: the timer fires once after Start and then stays stopped until the next
                // address change starts it again.
                NetworkChangeTimer.AutoReset = false;
            }

            Excal.Network.AddressChanged.Subscribe(NetworkAddressChangedCb);
        }

        protected static void NetworkAddressChangedCb(object sender, EventArgs ev)
        {
            LogWrapper.Logger.Debug(String.Format("Telemetry.NetworkAddressChangedCb"));
            // The null-conditional covers the state after Dispose has cleared the shared timer,
            // when address changes no longer start anything.
            NetworkChangeTimer?.Start();
        }

        private void NetworkChangeTimerHandler(Object source, ElapsedEventArgs e)
        {
            LogWrapper.Logger.Info(String.Format("Entering NetworkChangeTimerHandler"));

            try
            {
                // With no connection only a log line is written; Send waits until a later address
                // change finds the network up.
                if (!utilities.SystemInfo.hasConnection())
                {
                    LogWrapper.Logger.Info(String.Format("NetworkChangeTimerHandler Stop EventManager Timer"));
                }
                else
                {
                    LogWrapper.Logger.Info(String.Format("NetworkChangeTimerHandler start EventManager Timer"));
                    Send();
                }
            }
            catch (Exception except)
            {
                // Exceptions from the connectivity check or from a subclass Send are logged and
                // dropped here.
                LogWrapper.Logger.Error(String.Format("Telemetry.NetworkAddressChangedCb(): Got Exception:{0}",
                                           except));
            }

            LogWrapper.Logger.Info(String.Format("Leaving NetworkChangeTimerHandler"));
        }

        /// <summary>
        /// Empty hooks for subclasses; the base class itself only ever triggers Send.
        /// </summary>
        public virtual void StartTimer()
        {

        }

        public virtual void StopTimer()
        {

        }

        public virtual void Send()
        {
           
        }

        /// <summary>
        /// Runs only if Dispose was not called, since Dispose suppresses finalization; it removes
        /// the address-change subscription.
        /// </summary>
        ~EventService()
        {
            Excal.Network.AddressChanged.Unsubscribe(NetworkAddressChangedCb);
        }
        public virtual void GenerateEvent(LogEvent eventType)
        {

        }
        public virtual void batchSend(String file)
        {

        }
        public virtual void appendLastStatus(String file)
        {

        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls no-ops. The subscription is removed only when
        /// called with true, but the shared timer reference is cleared either way, which affects
        /// every instance; the next constructed instance then creates a fresh timer.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                Excal.Network.AddressChanged.Unsubscribe(NetworkAddressChangedCb);
            }
            NetworkChangeTimer = null;

            disposed = true;
        }
    }
}
