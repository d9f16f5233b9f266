using System;
using System.Diagnostics;

namespace Common.WinInterop.Helpers
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Starts the process; false when it could not be started
        /// </summary>
        public static bool SafeStartProcess (Process process)
        {
            try
            {
                return process.Start ();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
