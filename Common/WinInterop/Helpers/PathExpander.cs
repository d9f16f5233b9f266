using System;
using System.IO;

namespace Common.WinInterop.Helpers
{
    public static class PathExpander
    {
        /// <summary>
        /// Makes a path relative to the program's folder whole
        /// </summary>
        public static string InvertPath (string relativePath)
        {
            return Path.GetFullPath (Path.Combine (AppContext.BaseDirectory, relativePath));
        }
    }
}
