/*
 * Declares enumerations for stream kind, level, combinable options, lifecycle phase, connection
 * state and log severity, each with explicit integer values.
 */
using System;

namespace App
{
    public enum StreamType
    {
        Audio = 0,
        Video = 1
    }

    public enum Level
    {
        Low = 0,
        Medium = 1,
        High = 2
    }

    /// <summary>
    /// Values are distinct powers of two, so they combine with bitwise OR; for example, Verbose |
    /// Cached is 5.
    /// </summary>
    [Flags]
    public enum Options
    {
        /// <summary>
        /// Zero means no bits are set.
        /// </summary>
        None = 0,
        Verbose = 1,
        Quiet = 2,
        Cached = 4
    }

    public enum Phase
    {
        Idle = 0,
        Starting = 1,
        Active = 2,
        Stopping = 3
    }

    public enum ConnectionState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2
    }

    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
