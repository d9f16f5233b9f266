namespace Common.WinInterop.SingleInstance
{
    /// <summary>
    /// How the first instance of a program is found and reached by the next ones
    /// </summary>
    public enum SingleInstanceImplementation
    {
        /// <summary>
        /// The first instance holds a lock file and listens on the loopback interface
        /// </summary>
        FileLockLoopback
    }
}
