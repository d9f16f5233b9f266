/*
 * Tracks a read/write position and a logical length for a file held in memory, without storing the
 * file's bytes. SeekPosition checks every target against zero. ReadBlock and WriteBlock each seek
 * to their offset first, then move the position past the bytes handled. Writes past the end grow
 * the length, and SetSize clamps the position to the new length.
 */
using System;
using IO = System.IO;
namespace App.Data {
    /// <summary>Virtual File refers to a memory stream</summary>
    public sealed class BufferedMemoryStream : AfcFileStream {
        long _position = 0;//underlying pointer
        long _length;// logical end
        public BufferedMemoryStream(AfcClient client, string path, IO::FileShare share, bool canRead=true, bool canWrite=true) 
            : base(client, path, System.IntPtr.Zero, canRead, canWrite, share) {
        }
        public override bool IsClosed => IsDisposed;
        public override IO::Stream GetStream() {
            // The MemoryStream capacity comes from the logical length, through GetFileInfoSize.
            var stream = new System.IO.MemoryStream((int)GetFileInfoSize());
            // A new MemoryStream has Length 0, so this makes its Length equal the requested size.
            stream.SetLength(stream.Capacity);
            return stream;
        }
        public override long GetLength() {
            return _length;
        }
        /// <summary>
        /// A negative target fails without moving the position, but targets beyond _length are
        /// accepted. Example: with length 10, End and -4 gives position 6.
        /// </summary>
        public override bool SeekPosition(long offset, IO::SeekOrigin origin) {
            bool result;
            switch(origin) {
                case IO::SeekOrigin.Begin:
                    if(offset<0) {
                        result=false;
                    }else {
                        _position=offset;
                        result=true;
                    }
                    break;
                case IO::SeekOrigin.Current:
                    long fromCurrent=_position+offset;
                    if(fromCurrent<0) {
                        result=false;
                    }else {
                        _position=fromCurrent;
                        result=true;
                    }
                    break;
                case IO::SeekOrigin.End:
                    long fromEnd=_length+offset;
                    if(fromEnd<0) {
                        result=false;
                    }else {
                        _position=fromEnd;
                        result=true;
                    }
                    break;
                default:
                    result=false;
                    break;
            }
            return result;
        }
        public override bool SetSize(ulong size) {
            // Shrinking pulls the position back. Example: position 8 and size 5 leave position 5.
            _length=(long)size;
            if(_position>_length) {
                _position=_length;
            }
            return true;
        }
        public override long GetFileInfoSize() => _length;

        public override bool ReadBlock(long offset, uint count, out byte[] buffer) {
            try {
                if(!SeekPosition(offset,IO::SeekOrigin.Begin)) {
                    buffer=null;
                    return false;
                }
                // Example: offset 6, length 10, count 8 gives 4 available, a 4-byte zero-filled
                // buffer, and position 10. At offset 12, available is -2, so an empty buffer is
                // returned and the position drops back to 10.
                long available=this._length-_position;
                if(available>count) {
                    available=count;
                };
                if(available<=0) {
                    buffer=new byte[0];
                }else {
                    buffer=new byte[available];
                }
                _position+=available;
                return true;
            }catch {
                buffer = null;
                return false;
            }
        }

        public override bool WriteBlock(byte[] buffer, long offset, uint count) {
            bool result;
            try {
                // Fails if the buffer is shorter than count or the offset is negative; the
                // buffer's bytes are not copied anywhere.
                if(buffer.Length < count || !SeekPosition(offset,IO::SeekOrigin.Begin)) {                
                    result=false;
                }else {
                    long end=_position+count;
                    // A negative end means the long addition overflowed.
                    if(end<0) {
                        result=false;
                    }else {
                        if(end>_length) {
                            _length=end;
                        }
                        _position=end;
                        result=true;
                    }
                }
            }catch {
                return false;
            }
            return result;
        }
        public override bool CanFlush() => true;
        /// <summary>
        /// Locking is never granted for this stream.
        /// </summary>
        public override bool Lock(bool exclusive=true) => false;
        public override bool Unlock() => false;
        internal override void Close() => IsDisposed=true;

    }
}
