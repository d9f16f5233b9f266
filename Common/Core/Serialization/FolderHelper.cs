using System;

namespace Common.Core.Serialization
{
    public enum KnownFolder
    {
        MyVideos = Environment.SpecialFolder.MyVideos
    }

    public static class FolderHelper
    {
        /// <summary>
        /// Path of one of the user's known folders
        /// </summary>
        public static string GetFolderPath (KnownFolder folder)
        {
            return Environment.GetFolderPath ((Environment.SpecialFolder)folder);
        }
    }
}
