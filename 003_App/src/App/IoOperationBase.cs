/*
 * Defines request objects for file I/O that share the IoOperationBase type: open options, close,
 * read and write requests, and a default operation with no data.
 */
using System;
using System.IO;
using System.Windows;

namespace App
{
    public abstract class IoOperationBase
    {
        protected IoOperationBase()
        {

        }

    }

    public class DefaultOperation : IoOperationBase
    {
        public DefaultOperation()
        {
        }

    }

    public class FileOpenOptions : IoOperationBase
    {
        /// <summary>
        /// These properties use the System.IO enums, with a VideoInfo item attached to the open
        /// request.
        /// </summary>
        public FileAccess Access { set; get; }
        public FileShare Share { set; get; }
        public FileMode Mode { set; get; }
        public FileOptions Options { set; get; }
        public VideoInfo VideoItemData { set; get; }
    }

    public class CloseOperation : IoOperationBase
    {
        public CloseOperation()
        {

        }

    }

    public class ReadRequest : IoOperationBase
    {
        public byte[] Buffer { set; get; }
        /// <summary>
        /// ReadBytes is an unsigned 32-bit count, while Offset is a signed 64-bit position.
        /// </summary>
        public UInt32 ReadBytes { set; get; }
        public Int64 Offset { set; get; }

    }

    public class WriteRequest : IoOperationBase
    {
        public byte[] Buffer { set; get; }
        public UInt32 WrittenBytes { set; get; }
        public Int64 Offset { set; get; }

    }
}
