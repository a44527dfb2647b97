// Stand-ins for the host application's shared parts: the screen list (TorritixSupportCore),
// the data folder (TorritixExcaliburShare) and the main OS profile (Torritix.SARemediation.Profile).
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace TorritixSupportCore
{
    public static class TorritixSupportFactoryUtils
    {
        /// <summary>
        /// the screens are devices: the host may fill this list, which is empty until it does
        /// </summary>
        public static List<Rectangle> ScreenResolution { get; } = new List<Rectangle>();
    }
}

namespace TorritixExcaliburShare
{
    public static class MainOSContents
    {
        public static string ExcaliburDataFolder { get; } = Path.Combine(Path.GetTempPath(), "Excalibur");
    }
}

namespace Torritix.SARemediation.Profile
{
    public class MainOSProfile
    {
        private static readonly MainOSProfile _instance = new MainOSProfile();

        public bool IsInAppStage { get; set; }

        public static MainOSProfile GetInstance(bool reload)
        {
            return _instance;
        }
    }
}
