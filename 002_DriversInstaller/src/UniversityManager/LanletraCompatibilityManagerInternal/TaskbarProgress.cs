using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace App.Navigation
{
    public static class TaskbarNativeTypes
    {
        /// <summary>
        /// Progress state of a taskbar button, as the taskbar list takes it
        /// </summary>
        public enum TaskbarProgressState
        {
            NoProgress = (int)AccessFlags.None,
            Indeterminate = (int)AccessFlags.Read,
            Normal = (int)AccessFlags.Write,
            Error = (int)AccessFlags.Execute,
            Paused = (int)AccessFlags.Delete
        }
    }

    /// <summary>
    /// The shell's taskbar list, reached through <see cref="IPropertyRegistryNative"/>
    /// </summary>
    [ComImport]
    [Guid ("56FDF344-FD6D-11d0-958A-006097C9A090")]
    [ClassInterface (ClassInterfaceType.None)]
    class TaskbarListInstance {
    }

    /// <summary>
    /// Shows progress on a window's taskbar button
    /// </summary>
    public static class TaskbarProgress
    {
        private static IPropertyRegistryNative taskbarList;

        private static IPropertyRegistryNative TaskbarList
        {
            get
            {
                if (taskbarList == null)
                {
                    taskbarList = (IPropertyRegistryNative)new TaskbarListInstance ();
                    taskbarList.Reset ();
                }
                return taskbarList;
            }
        }

        public static void SetTaskbarProgressState (Window window, TaskbarNativeTypes.TaskbarProgressState state)
        {
            TaskbarList.SetAccess (new WindowInteropHelper (window).Handle, (AccessFlags)state);
        }

        /// <summary>
        /// Sets the progress, in percent
        /// </summary>
        public static void SetTaskbarProgress (Window window, double value)
        {
            TaskbarList.SetRange (new WindowInteropHelper (window).Handle, (ulong)value, 100);
        }
    }
}
