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
            NoProgress = (int)TaskbarProgressBarStatus.NoProgress,
            Indeterminate = (int)TaskbarProgressBarStatus.Indeterminate,
            Normal = (int)TaskbarProgressBarStatus.Normal,
            Error = (int)TaskbarProgressBarStatus.Error,
            Paused = (int)TaskbarProgressBarStatus.Paused
        }
    }

    /// <summary>
    /// The shell's taskbar list, reached through <see cref="ITaskbarList3"/>
    /// </summary>
    [ComImport]
    [Guid ("56FDF344-FD6D-11d0-958A-006097C9A090")]
    [ClassInterface (ClassInterfaceType.None)]
    class CTaskbarList {
    }

    /// <summary>
    /// Shows progress on a window's taskbar button
    /// </summary>
    public static class TaskbarProgress
    {
        private static ITaskbarList3 taskbarList;

        private static ITaskbarList3 TaskbarList
        {
            get
            {
                if (taskbarList == null)
                {
                    taskbarList = (ITaskbarList3)new CTaskbarList ();
                    taskbarList.HrInit ();
                }
                return taskbarList;
            }
        }

        public static void SetTaskbarProgressState (Window window, TaskbarNativeTypes.TaskbarProgressState state)
        {
            TaskbarList.SetProgressState (new WindowInteropHelper (window).Handle, (TaskbarProgressBarStatus)state);
        }

        /// <summary>
        /// Sets the progress, in percent
        /// </summary>
        public static void SetTaskbarProgress (Window window, double value)
        {
            TaskbarList.SetProgressValue (new WindowInteropHelper (window).Handle, (ulong)value, 100);
        }
    }
}
