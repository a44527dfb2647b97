// Stand-in for the application's utilities library: singletons, the network and build checks,
// the system change notice and the support partition helper.
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace utilities
{
    /// <summary>
    /// one instance of T, made on first use, thread-safe
    /// </summary>
    public class Singleton<T> where T : new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return _instance.Value; }
        }
    }

    public static class SystemInfo
    {
        public static bool hasConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }

    public static class Utils
    {
        public static bool IsReleaseBuild()
        {
#if DEBUG
            return false;
#else
            return true;
#endif
        }
    }

    /// <summary>
    /// the registry switch for the backend stands as the environment variable DAWS_BACKEND_TYPE ("1" or "true" sets it)
    /// </summary>
    public static class ExcalDebugSwitcher
    {
        public static bool GetDawsBackendType()
        {
            string value = Environment.GetEnvironmentVariable("DAWS_BACKEND_TYPE");
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class SystemChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// the system's shutdown notice stands as the process's exit
    /// </summary>
    public static class OSUtilities
    {
        private static event Action<SystemChangedEventArgs> SystemChanged;

        static OSUtilities()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                Action<SystemChangedEventArgs> handlers = SystemChanged;
                if (handlers != null)
                {
                    handlers(new SystemChangedEventArgs());
                }
            };
        }

        public static void RegisterSystemChangedEvent(Action<SystemChangedEventArgs> handler)
        {
            SystemChanged += handler;
        }

        public static void UnRegisterSystemChangedEvent(Action<SystemChangedEventArgs> handler)
        {
            SystemChanged -= handler;
        }
    }

    /// <summary>
    /// the support partition is a device: mounting makes its mount folder, unmounting leaves it
    /// </summary>
    public static class PartitionHelper
    {
        public enum CompID
        {
            DELLSUPPORT
        }

        public static bool TryMountPartition(CompID id, string mountFolder)
        {
            Directory.CreateDirectory(mountFolder);
            return true;
        }

        public static bool TryUnmountPartition(CompID id, string mountFolder)
        {
            return true;
        }
    }
}
