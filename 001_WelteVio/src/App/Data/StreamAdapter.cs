/*
 * Adapts a .NET Stream to the AfcFileStream operations, so block reads, writes, seeks, sizing and
 * flushing go to the wrapped stream. Each override catches exceptions and reports failure as
 * false, -1 or null data instead of throwing. ReadBlock and WriteBlock seek only when the current
 * position, obtained through GetLength, differs from the requested offset. Locking is never
 * supported, and Close marks the adapter disposed, closing the stream unless leaveStreamOpen is
 * set.
 */
using System;
using System.IO;
using Common.Core;

namespace App.Data {
    public sealed partial class StreamAdapter : AfcFileStream {
        public StreamAdapter(
            Stream stream,
            bool leaveOpen,
            bool writable) {

            Initialize(
                stream,
                leaveOpen,
                writable);
        }

        private Stream baseStream;
        private bool leaveStreamOpen;

        public Stream BaseStream {
            get {
                return baseStream;
            }
        }

        public override bool IsClosed {
            get {
                return IsDisposed;
            }
        }

        public override Stream GetStream() {
            return baseStream;
        }

        /// <summary>
        /// Returns the current position, not the length, which is what ReadBlock and WriteBlock
        /// compare with the offset; -1 if Position throws.
        /// </summary>
        public override long GetLength() {
            try {
                return baseStream.Position;
            } catch {
                return -1;
            }
        }

        public override bool SeekPosition(long offset, SeekOrigin origin) {
            try {
                if (baseStream.CanSeek) {
                    baseStream.Seek(offset, origin);
                    return true;
                }
                return false;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// The ulong is cast to long, so sizes above long.MaxValue turn negative, SetLength throws,
        /// and false is returned.
        /// </summary>
        public override bool SetSize(ulong size) {
            try {
                baseStream.SetLength((long)size);
                return true;
            } catch {
                return false;
            }
        }

        public override long GetFileInfoSize() {
            try {
                return baseStream.Length;
            } catch {
                return -1;
            }
        }

        /// <summary>
        /// Makes a single Read call, so data can be shorter than count: with count 4096 and 100
        /// bytes left, data has length 100.
        /// </summary>
        public override bool ReadBlock(long offset, uint count, out byte[] data) {
            try {
                var buffer = new byte[count];

                if (GetLength() != offset) {
                    if (!SeekPosition(offset, SeekOrigin.Begin)) {
                        data = null;
                        return false;
                    }
                }

                var bytesRead = baseStream.Read(buffer, 0, buffer.Length);
                data = new byte[bytesRead];

                System.Array.Copy(buffer, data, bytesRead);
                return true;
            } catch {
            }

            data = null;
            return false;
        }

        public override bool WriteBlock(byte[] data, long offset, uint length) {
            try {
                if (GetLength() != offset) {
                    if (!SeekPosition(offset, SeekOrigin.Begin)) {
                        return false;
                    }
                }
                // length is cast to int; data must hold at least that many bytes or Write throws
                // and false is returned.
                baseStream.Write(data, 0, (int)length);
                return true;
            } catch {
            }
            return false;
        }

        public override bool CanFlush() {
            try {
                baseStream.Flush();
                return true;
            } catch {
                return false;
            }
        }

        public override bool Lock(bool exclusive = true) {
            return false;
        }

        public override bool Unlock() {
            return false;
        }

        internal override void Close() {
            if (!IsDisposed) {
                try {
                    // Set before closing, so a throw from Close still leaves the adapter disposed
                    // and later calls skip it.
                    IsDisposed = true;
                    if (!leaveStreamOpen) {
                        baseStream.Close();
                    }
                } catch {
                }
            }
        }
    }
}
