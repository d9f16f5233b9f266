using System;
using System.IO;

namespace App.Navigation
{
    public static class AppDirectories
    {
        /// <summary>
        /// The program's work folder under the user's local application data
        /// </summary>
        public static string WorkDirectoryPath => Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData), "DriversInstaller");
    }
}
