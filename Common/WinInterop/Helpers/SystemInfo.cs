using System;

namespace Common.WinInterop.Helpers
{
    public enum Platform
    {
        Windows32,
        Windows64
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Bitness of the operating system
        /// </summary>
        public static Platform OsPlatform => Environment.Is64BitOperatingSystem ? Platform.Windows64 : Platform.Windows32;
    }
}
