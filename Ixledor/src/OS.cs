using System;


namespace Ixledor.Library
{
    /// <summary>
    /// Tells which Windows release the program runs on, as the version check reports it.
    /// </summary>
    public static class OS
    {
        private static bool IsWindows(int major, params int[] minors)
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major == major && Array.IndexOf(minors, os.Version.Minor) >= 0;
        }

        /// <summary>
        /// Windows XP or Server 2003 (NT 5.1, 5.2).
        /// </summary>
        public static bool IsXP()
        {
            return IsWindows(5, 1, 2);
        }

        /// <summary>
        /// Windows Vista (NT 6.0).
        /// </summary>
        public static bool IsVista()
        {
            return IsWindows(6, 0);
        }

        /// <summary>
        /// Windows 7 (NT 6.1).
        /// </summary>
        public static bool IsWin7()
        {
            return IsWindows(6, 1);
        }

        /// <summary>
        /// Windows 8 or 8.1 (NT 6.2, 6.3).
        /// </summary>
        public static bool IsWin8()
        {
            return IsWindows(6, 2, 3);
        }

        /// <summary>
        /// The service pack, empty where there is none.
        /// </summary>
        public static string ServicePackVersion()
        {
            return Environment.OSVersion.ServicePack;
        }

        /// <summary>
        /// The operating system's version number.
        /// </summary>
        public static string Version()
        {
            return Environment.OSVersion.Version.ToString();
        }
    }
}
