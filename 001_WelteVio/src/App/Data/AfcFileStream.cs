/*
 * Wraps one file on a device, opened through an AFC client, as a handle-based object whose native
 * file-descriptor calls all run on the device's dispatcher through InvokeOnDispatcher. Open turns
 * a .NET FileMode and FileAccess pair into an AfcOpenMode, creates a native open-file operation
 * and passes the resulting handle to a factory that builds the stream object. ReadBlock and
 * WriteBlock are positioned: each compares the native position with the requested offset, seeks
 * only when they differ, then runs a single read or write operation. The handle and the IsDisposed
 * flag are the state shared by every method. Close marks the object disposed and issues the native
 * close, and the finalizer calls Close when that has not yet happened.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Common.Core.Synchronization;

namespace App.Data
{
    /// <summary>
    /// Holds one native descriptor handle together with the path, access flags and share mode it
    /// was opened with; because the constructor is protected, callers get instances through Open or
    /// through a subclass.
    /// </summary>
    public class AfcFileStream
    {
        public System.IO.FileShare Share
        {
            get
            {
                return this.share;
            }
        }
        public bool CanWrite
        {
            get
            {
                return this.canWrite;
            }
        }
        public bool CanRead
        {
            get
            {
                return this.canRead;
            }
        }
        public string FilePath
        {
            get
            {
                return this.filePath;
            }
        }
        public AfcClient Client
        {
            get
            {
                return this.client;
            }
        }
        /// <summary>
        /// Reads IsDisposed on the dispatcher, the same place Close sets it, so the answer is
        /// ordered after any Close already queued there.
        /// </summary>
        public virtual bool IsClosed
        {
            get
            {
                return this.client.Device.InvokeOnDispatcher<bool>(() =>
                {
                    return this.IsDisposed;
                });
            }
        }
        /// <summary>
        /// Stores the arguments without checking them; the handle becomes this object's to close
        /// through Close.
        /// </summary>
        protected AfcFileStream(AfcClient client, string filePath, IntPtr handle, bool canRead, bool canWrite, System.IO.FileShare share)
        {
            this.client = client;
            this.filePath = filePath;
            this.handle = handle;
            this.canRead = canRead;
            this.canWrite = canWrite;
            this.share = share;
        }
        /// <summary>
        /// Returns null when the mode and access pair has no mapping, when the path reference
        /// cannot be created, or when the open operation fails or yields a zero handle. The
        /// optional factory lets a caller build a subclass around the new handle; when it is null,
        /// a plain AfcFileStream is built.
        /// </summary>
        internal static AfcFileStream Open(AfcClient client, string path, System.IO.FileAccess access, System.IO.FileShare share, System.IO.FileMode mode, Common.Core.Func<AfcFileStream, AfcClient, string, IntPtr, bool, bool, System.IO.FileShare> factory = null)
        {
            var device = client.Device;
            // Runs on the dispatcher; its six parameters receive the arguments array built below,
            // so the two must stay in the same order.
            Common.Core.Func<AfcFileStream, AfcClient, string, System.IO.FileAccess, System.IO.FileShare, System.IO.FileMode, Common.Core.Func<AfcFileStream, AfcClient, string, IntPtr, bool, bool, System.IO.FileShare>> openOnDispatcher = (afcClient, openPath, fileAccess, fileShare, fileMode, streamFactory) =>
            {
                var result = (AfcFileStream)null;
                var openMode = (AfcOpenMode?)null;
                // Worked cases: Open with Read gives ReadOnly, Create with Write gives
                // CreateWriteOnly, Append with Read leaves openMode null, and OpenOrCreate reaches
                // default and also leaves it null, so Open returns null for the last two.
                switch (fileMode)
                {
                    case System.IO.FileMode.CreateNew:
                    case System.IO.FileMode.Create:
                    case System.IO.FileMode.Truncate:
                        // Read alone falls to the final else and still maps to CreateReadWrite, so
                        // every creating mode opens a descriptor that can be written.
                        if (fileAccess == System.IO.FileAccess.Write)
                        {
                            openMode = AfcOpenMode.CreateWriteOnly;
                        }
                        else if (fileAccess == System.IO.FileAccess.ReadWrite)
                        {
                            openMode = AfcOpenMode.CreateReadWrite;
                        }
                        else
                        {
                            openMode = AfcOpenMode.CreateReadWrite;
                        }
                        break;
                    case System.IO.FileMode.Open:
                        if (fileAccess == System.IO.FileAccess.Read)
                        {
                            openMode = AfcOpenMode.ReadOnly;
                        }
                        else if (fileAccess == System.IO.FileAccess.Write)
                        {
                            openMode = AfcOpenMode.WriteOnly;
                        }
                        else if (fileAccess == System.IO.FileAccess.ReadWrite)
                        {
                            openMode = AfcOpenMode.ReadWrite;
                        }
                        break;
                    case System.IO.FileMode.Append:
                        if (fileAccess == System.IO.FileAccess.Write)
                        {
                            openMode = AfcOpenMode.WriteOnly;
                        }
                        break;
                    default:
                        break;
                }
                // With no mapped mode no native call is made and the method returns null.
                if ((openMode != null))
                {
                    var pathRef = NativeBridge.CreateStringRef(openPath);
                    if ((pathRef != System.IntPtr.Zero))
                    {
                        var operation = AfcFileStream.AFCOperationCreateOpenFile(System.IntPtr.Zero, pathRef, openMode.Value, System.IntPtr.Zero);
                        if ((operation != System.IntPtr.Zero))
                        {
                            if (afcClient.IsOperationSuccessful(operation))
                            {
                                var fileHandle = afcClient.GetOperationResultObject(operation);
                                if ((fileHandle != System.IntPtr.Zero))
                                {
                                    // The flags come from the access bits: ReadWrite sets both,
                                    // Write gives readable false and writable true, Read gives the
                                    // opposite.
                                    result = streamFactory(afcClient, openPath, fileHandle, ((fileAccess & System.IO.FileAccess.Read) != 0), ((fileAccess & System.IO.FileAccess.Write) != 0), fileShare);
                                }
                            }
                        }
                        // The path reference is released here whether the open succeeded or not,
                        // once the operation no longer needs it.
                        NativeBridge.ReleaseCFObject(pathRef);
                    }
                }
                return result;
            };
            // The order here must match the parameters of openOnDispatcher, because the dispatcher
            // passes the array positionally to the delegate.
            object[] arguments = new object[] {
                    client,
                    path,
                    access,
                    share,
                    mode,
                    (factory ?? (factory = (owner, ownerPath, fileHandle, readable, writable, fileShare) =>
                    {
                        return new AfcFileStream(owner, ownerPath, fileHandle, readable, writable, fileShare);
                    }))
                };
            // The dispatcher returns an object, so the result is cast back; it is null in every
            // failure case listed above.
            return (AfcFileStream)device.InvokeOnDispatcher((Delegate)openOnDispatcher, arguments);
        }
        /// <summary>
        /// Hands the copy to the client with no cancelation object; the default buffer is 0x1000
        /// (4096) bytes, and by default the source stream stays open, whereas CopyTo closes its
        /// destination by default.
        /// </summary>
        public bool CopyFrom(System.IO.Stream source, int bufferSize = 0x1000, bool closeAfter = false)
        {
            return this.client.CopyStreamToFile(this, source, bufferSize, closeAfter, (CancelationObject)null);
        }
        public bool CopyTo(System.IO.Stream destination, int bufferSize = 0x1000, bool closeAfter = true)
        {
            return this.client.CopyFileToStream(this, destination, bufferSize, closeAfter, (CancelationObject)null);
        }
        /// <summary>
        /// Measures the length by seeking to the end and reading the position there, so the native
        /// position is moved to the end of the file; a later ReadBlock or WriteBlock at another
        /// offset then seeks back. Returns -1 on failure.
        /// </summary>
        public virtual long GetLength()
        {
            return this.client.Device.InvokeOnDispatcher<long>(this.GetLengthFromEnd);
        }
        /// <summary>
        /// Must run on the dispatcher; in this class it is reached only from code already running
        /// there. Returns -1 when the operation cannot be created or does not succeed.
        /// </summary>
        private long GetPosition()
        {
            var position = (long)-1;
            var operation = AfcFileStream.AFCFileDescriptorCreateGetPositionOperation(this.handle, System.IntPtr.Zero);
            if ((operation != System.IntPtr.Zero))
            {
                if (this.client.IsOperationSuccessful(operation))
                {
                    position = System.Convert.ToInt64(NativeBridge.NumberFromCF(this.client.GetOperationResultObject(operation), true));
                }
            }
            return position;
        }
        /// <summary>
        /// Returns -1 both when the seek fails and when the position cannot be read afterwards.
        /// </summary>
        private long GetLengthFromEnd()
        {
            if (this.Seek(0L, System.IO.SeekOrigin.End))
            {
                return this.GetPosition();
            }
            return -1;
        }
        /// <summary>
        /// Public entry point for Seek that moves the call onto the dispatcher.
        /// </summary>
        public virtual bool SeekPosition(long offset, System.IO.SeekOrigin origin)
        {
            return this.client.Device.InvokeOnDispatcher<bool, long, System.IO.SeekOrigin>(this.Seek, offset, origin);
        }
        /// <summary>
        /// The SeekOrigin value goes straight to the native call, so Begin, Current and End keep
        /// their .NET numbering (0, 1, 2).
        /// </summary>
        private bool Seek(long offset, System.IO.SeekOrigin origin)
        {
            var succeeded = false;
            var operation = AfcFileStream.AFCFileDescriptorCreateSetPositionOperation(this.handle, origin, offset, System.IntPtr.Zero);
            if ((operation != System.IntPtr.Zero))
            {
                succeeded = this.client.IsOperationSuccessful(operation);
                NativeBridge.ReleaseCFObject(operation);
            }
            return succeeded;
        }
        /// <summary>
        /// Changes the file size through the open handle on the dispatcher and reports only whether
        /// the native operation succeeded.
        /// </summary>
        public virtual bool SetSize(ulong size)
        {
            return this.client.Device.InvokeOnDispatcher<bool, ulong>((newSize) => 
            {
                var succeeded = false;
                var operation = AfcFileStream.AFCFileDescriptorCreateSetSizeOperation(this.handle, newSize, System.IntPtr.Zero);
                if ((operation != System.IntPtr.Zero))
                {
                    succeeded = this.client.IsOperationSuccessful(operation);
                    NativeBridge.ReleaseCFObject(operation);
                }
                return succeeded;
            }, size);
        }
        /// <summary>
        /// Asks the client for the size recorded for the path, not for the open handle, and does so
        /// without going through the dispatcher here.
        /// </summary>
        public virtual long GetFileInfoSize()
        {
            var info = this.client.GetFileInfo(this.filePath);
            var size = AfcClient.GetFileSize(info);
            return (long)size;
        }
        /// <summary>
        /// On failure data is null and the result is false. The position check means a read at an
        /// offset the descriptor already sits on needs no seek.
        /// </summary>
        public virtual bool ReadBlock(long offset, uint count, out byte[] data)
        {
            data = this.client.Device.InvokeOnDispatcher<byte[], long, uint>((readOffset, readCount) => 
            {
                var bytes = (byte[])null;
                // The count is later cast to int for the unmanaged buffer, so it must stay below
                // Int32.MaxValue; for example, a count of 4096 allocates 4096 bytes.
                if ((readCount < (uint)(Int32.MaxValue)))
                {
                    if (((this.GetPosition() == readOffset) || this.Seek(readOffset, System.IO.SeekOrigin.Begin)))
                    {
                        var length = (int)readCount;
                        var buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(length);
                        if ((buffer != System.IntPtr.Zero))
                        {
                            // The native read fills the unmanaged buffer, and the operation's
                            // result object is converted into the managed byte array that is
                            // returned.
                            var operation = AfcFileStream.AFCFileDescriptorCreateReadOperation(this.handle, buffer, NativeBridge.GetExportedConstantPointer(), readCount, System.IntPtr.Zero);
                            if ((operation != System.IntPtr.Zero))
                            {
                                if (this.client.IsOperationSuccessful(operation))
                                {
                                    bytes = NativeBridge.DataToBytes(this.client.GetOperationResultObject(operation), true);
                                }
                            }
                            // The unmanaged buffer is freed whether the read succeeded or not,
                            // since the bytes have already been copied into a managed array.
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                        }
                    }
                }
                return bytes;
            }, offset, count);
            return (data != null);
        }
        /// <summary>
        /// Writes the first count bytes of data at the given offset and returns whether the native
        /// write operation succeeded. As with ReadBlock, it seeks only when the current position
        /// differs from the offset.
        /// </summary>
        public virtual bool WriteBlock(byte[] data, long offset, uint count)
        {
            return this.client.Device.InvokeOnDispatcher<bool, byte[], long, uint>((buffer, writeOffset, writeCount) => 
            {
                var succeeded = false;
                if (((this.GetPosition() == writeOffset) || this.Seek(writeOffset, System.IO.SeekOrigin.Begin)))
                {
                    // The count is cast to int and decides how many bytes of the array go into the
                    // data reference.
                    var dataRef = NativeBridge.CreateDataRef(buffer, (int)(writeCount));
                    if ((dataRef != System.IntPtr.Zero))
                    {
                        var operation = AfcFileStream.AFCFileDescriptorCreateWriteOperation(this.handle, dataRef, System.IntPtr.Zero);
                        if ((operation != System.IntPtr.Zero))
                        {
                            succeeded = this.client.IsOperationSuccessful(operation);
                            NativeBridge.ReleaseCFObject(operation);
                        }
                        // The data reference is released after the write attempt whether or not it
                        // succeeded.
                        NativeBridge.ReleaseCFObject(dataRef);
                    }
                }
                return succeeded;
            }, data, offset, count);
        }
        /// <summary>
        /// Reports true without making any native call.
        /// </summary>
        public virtual bool CanFlush()
        {
            return true;
        }
        /// <summary>
        /// Requests a lock on the open descriptor; the flag is marshalled to the native call as a
        /// one-byte boolean, and the result says only whether the operation succeeded.
        /// </summary>
        public virtual bool Lock(bool exclusive = true)
        {
            return this.client.Device.InvokeOnDispatcher<bool, bool>((exclusiveLock) => 
            {
                var succeeded = false;
                var operation = AfcFileStream.AFCFileDescriptorCreateLockOperation(this.handle, exclusiveLock, System.IntPtr.Zero);
                if ((operation != System.IntPtr.Zero))
                {
                    succeeded = this.client.IsOperationSuccessful(operation);
                    NativeBridge.ReleaseCFObject(operation);
                }
                return succeeded;
            }, exclusive);
        }
        /// <summary>
        /// Releases the descriptor lock on the dispatcher and reports whether the native unlock
        /// succeeded.
        /// </summary>
        public virtual bool Unlock()
        {
            return this.client.Device.InvokeOnDispatcher<bool>(() => 
            {
                var succeeded = false;
                var operation = AfcFileStream.AFCFileDescriptorCreateUnlockOperation(this.handle, System.IntPtr.Zero);
                if ((operation != System.IntPtr.Zero))
                {
                    succeeded = this.client.IsOperationSuccessful(operation);
                    NativeBridge.ReleaseCFObject(operation);
                }
                return succeeded;
            });
        }
        /// <summary>
        /// Does nothing once IsDisposed is set. The flag is set before the native close, so a
        /// failed close still leaves the object closed and is never retried. The close result is
        /// ignored and any exception from the dispatcher is swallowed.
        /// </summary>
        internal virtual void Close()
        {
            if ((!this.IsDisposed))
            {
                try
                {
                    this.client.Device.InvokeOnDispatcher(() => 
                    {
                        this.IsDisposed = true;
                        var operation = AfcFileStream.AFCFileDescriptorCreateCloseOperation(this.handle, System.IntPtr.Zero);
                        if ((operation != System.IntPtr.Zero))
                        {
                            this.client.IsOperationSuccessful(operation);
                            NativeBridge.ReleaseCFObject(operation);
                        }
                    });
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Falls back to Close when the object was never closed, swallowing any exception so none
        /// escapes the finalizer.
        /// </summary>
        ~AfcFileStream()
        {
            if ((!this.IsDisposed))
            {
                try
                {
                    {
                        this.Close();
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Set only by Close, on the dispatcher, and read by IsClosed and by the guards in Close
        /// and the finalizer; it is protected so subclasses can check it too.
        /// </summary>
        protected bool IsDisposed = false;
        private AfcClient client = null;
        private string filePath = null;
        private bool canRead = false;
        private bool canWrite = false;
        private System.IO.FileShare share = System.IO.FileShare.None;
        /// <summary>
        /// Two families of native entry points are declared: AFCFileRef functions that take a
        /// connection and a 64-bit handle and return a status code, and AFCFileDescriptorCreate
        /// operation functions that take the descriptor and return an operation pointer, which the
        /// methods above check against zero before asking the client whether it succeeded.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefOpen(IntPtr connection, byte[] path, AfcFileStream.AfcOpenMode mode, out long fileHandle);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateOpenFile", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateOpenFile(IntPtr allocator, IntPtr path, AfcFileStream.AfcOpenMode mode, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefRead", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefRead(IntPtr connection, long fileHandle, byte[] buffer, ref uint length);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateReadOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateReadOperation(IntPtr descriptor, IntPtr buffer, IntPtr deallocator, uint length, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefWrite", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefWrite(IntPtr connection, long fileHandle, byte[] buffer, uint length);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateWriteOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateWriteOperation(IntPtr descriptor, IntPtr data, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefTell", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefTell(IntPtr connection, long fileHandle, out ulong position);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateGetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateGetPositionOperation(IntPtr descriptor, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefSeek", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefSeek(IntPtr connection, long fileHandle, long offset, System.IO.SeekOrigin origin);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateSetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateSetPositionOperation(IntPtr descriptor, System.IO.SeekOrigin origin, long offset, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefSetFileSize", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefSetFileSize(IntPtr connection, long fileHandle, ulong size);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateSetSizeOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateSetSizeOperation(IntPtr descriptor, ulong size, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefClose(IntPtr connection, long fileHandle);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateCloseOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateCloseOperation(IntPtr descriptor, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFlushData", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFlushData(IntPtr connection, long fileHandle);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefLock", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefLock(IntPtr connection, long fileHandle);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateLockOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateLockOperation(IntPtr descriptor, [MarshalAs(UnmanagedType.I1)]bool exclusive, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefUnlock", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefUnlock(IntPtr connection, long fileHandle);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateUnlockOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateUnlockOperation(IntPtr descriptor, IntPtr context);
        /// <summary>
        /// Native descriptor taken from the open operation's result; every descriptor operation in
        /// this class passes it as its first argument.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// The values are passed unchanged to the native open call as 64-bit integers; Open
        /// produces only ReadOnly, ReadWrite, CreateWriteOnly, CreateReadWrite and WriteOnly.
        /// </summary>
        private enum AfcOpenMode : ulong
        {
            None = 0UL,
            ReadOnly = 1UL,
            ReadWrite = 2UL,
            CreateWriteOnly = 3UL,
            CreateReadWrite = 4UL,
            WriteOnly = 5UL,
            Reserved6 = 6UL,
            Reserved7 = 7UL
        }
    }
}
