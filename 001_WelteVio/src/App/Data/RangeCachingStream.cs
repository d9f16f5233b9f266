/*
 * Caches the bytes of a device file as they pass through block reads and writes, so later reads of
 * the same byte ranges come from a local stream instead of the device. Each chunk is written at
 * its file offset into a cache stream and its range is recorded. Reads copy the recorded ranges
 * first and fetch the gaps through the base class. The cache starts in a MemoryStream. Once a
 * chunk or a resize reaches past SpillThreshold, it moves to a temporary file, and a background
 * thread copies the memory contents into that file. The overridden operations run their work on
 * the device dispatcher, and each seek-and-read or seek-and-write on a cache stream is done under
 * a Monitor lock on that stream.
 */
using Common.Core;
using Common.Core.Logging;
using Common.Core.Synchronization;
using Common.Core.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
namespace App.Data
{
    public sealed class RangeCachingStream : AfcFileStream
    {
        /// <summary>
        /// When false, Close discards the cache, deleting the spill file if there is one; when
        /// true, Close first fills the cache with the whole file.
        /// </summary>
        private bool keepCache;
        /// <summary>
        /// Ranges present in cacheStream. Before spilling this is the same list object as
        /// memoryRanges; after spilling it is a fresh list for file-backed ranges only.
        /// </summary>
        private List<Int64Range> cachedRanges;
        /// <summary>
        /// Starts as memoryCache and is replaced by the spill file; IsSpilled is derived from which
        /// of the two it refers to.
        /// </summary>
        private Stream cacheStream;
        /// <summary>
        /// Length of the memory cache when spilling began. A write below this offset must wait for
        /// the background copy, or the copy could later overwrite it with older memory bytes.
        /// </summary>
        private long spillLength;
        /// <summary>
        /// Set once the copy thread has moved memoryRanges into cachedRanges and disposed
        /// memoryCache; after that ReadBlock no longer consults memory.
        /// </summary>
        private bool memoryReleased;
        /// <summary>
        /// Byte offset that a chunk end or a new size must exceed to trigger SpillToFile.
        /// </summary>
        private int spillThreshold = 7340032;
        private List<Int64Range> memoryRanges = new List<Int64Range>();
        private MemoryStream memoryCache = new MemoryStream();
        /// <summary>
        /// Shared with the copy thread: the thread signals finished when its copy ends, writers
        /// wait on that, and Close may request cancelation.
        /// </summary>
        private CancelationObject copyCancelation = new CancelationObject();

        public int SpillThreshold
        {
            get
            {
                return this.spillThreshold;
            }
            set
            {
                this.spillThreshold = value;
            }
        }
        /// <summary>
        /// A reference comparison. If SpillToFile found no device folder or failed to open the
        /// file, this stays false and caching continues in memory.
        /// </summary>
        private bool IsSpilled
        {
            get
            {
                return this.cacheStream != this.memoryCache;
            }
        }
        /// <summary>
        /// Pointing cachedRanges at memoryRanges means that, until a spill, every range recorded by
        /// AddChunk is a memory range.
        /// </summary>
        internal RangeCachingStream(AfcClient client, string path, IntPtr handle, bool canRead, bool canWrite, FileShare share, bool keepCache = true) : base(client, path, handle, canRead, canWrite, share)
        {
            this.keepCache = keepCache;
            this.cacheStream = this.memoryCache;
            this.cachedRanges = this.memoryRanges;
        }
        /// <summary>
        /// Once disposed, the current cache stream is returned as it is. Otherwise the whole file
        /// is pulled into the cache on the dispatcher before returning. Any exception from the
        /// dispatcher call yields null.
        /// </summary>
        public override Stream GetStream()
        {
            if (this.IsDisposed)
            {
                return this.cacheStream;
            }
            try
            {
                return Client.Device.InvokeOnDispatcher<Stream>(delegate
                {
                    if (!this.IsDisposed)
                    {
                        this.FillCache();
                    }
                    return this.cacheStream;
                });
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// The device write comes first, and only a successful write is recorded in the cache at
        /// the same offset, so the cache never holds bytes the device rejected.
        /// </summary>
        public override bool WriteBlock(byte[] data, long offset, uint length)
        {
            return Client.Device.InvokeOnDispatcher<bool, byte[], long, uint>(delegate(byte[] blockData, long blockOffset, uint blockLength)
            {
                bool written = base.WriteBlock(blockData, blockOffset, blockLength);
                bool result;
                if (!(result = written))
                {
                    return result;
                }
                this.AddChunk(new RangeCachingStream.CachedChunk(blockOffset, blockData, blockLength));
                return result;
            }, data, offset, length);
        }
        /// <summary>
        /// Fills the buffer in up to three passes: in-memory ranges, then the current cache ranges,
        /// then one device read for whatever is left. Example: a request for 100..200 with memory
        /// holding 120..150. CopyFromRanges reads 100..120 from the device, copies 120..150, and
        /// returns 150; the final pass then reads 150..200 from the device. A failed device read
        /// makes the delegate return null, so the method returns false.
        /// </summary>
        public override bool ReadBlock(long offset, uint length, out byte[] data)
        {
            byte[] _data = Client.Device.InvokeOnDispatcher<byte[], long, uint>(delegate(long position, uint count)
            {
                byte[] buffer = new byte[(long)count];
                Int64Range requested = new Int64Range(position, position + count);
                long copiedTo = position;
                List<RangeCachingStream.CachedChunk> chunks = new List<RangeCachingStream.CachedChunk>();
                // While spilled but the copy is unfinished, part of the data is only in memory, so
                // memory is tried first. Before any spill both lists are the same, and only the
                // second pass runs.
                if (this.IsSpilled)
                {
                    if (!this.memoryReleased)
                    {
                        this.MergeRanges(this.memoryRanges);
                        copiedTo = this.CopyFromRanges(buffer, copiedTo, requested, this.memoryRanges, this.memoryCache, chunks);
                    }
                }
                if (copiedTo < requested.To)
                {
                    this.MergeRanges(this.cachedRanges);
                    copiedTo = this.CopyFromRanges(buffer, copiedTo, requested, this.cachedRanges, this.cacheStream, chunks);
                }
                if (copiedTo < requested.To)
                {
                    byte[] deviceData;
                    // The rest of the request is fetched in one device read starting where the
                    // cached data ended.
                    if (base.ReadBlock(copiedTo, (uint)(requested.To - copiedTo), out deviceData))
                    {
                        chunks.Add(new RangeCachingStream.CachedChunk(copiedTo, deviceData, deviceData.LongLength));
                    }
                    else
                    {
                        return null;
                    }
                    // The buffer offset is relative to the request start, so copiedTo - position
                    // places the device bytes after the cached ones.
                    Array.Copy(deviceData, 0L, buffer, copiedTo - position, (long)deviceData.Length);
                    copiedTo = requested.To;
                }
                // Device-fetched pieces are cached only after the whole buffer is assembled. Their
                // ranges may overlap existing ones; MergeRanges coalesces them on a later read.
                for (int i = 0; i < chunks.Count; i++)
                {
                    this.AddChunk(chunks[i]);
                }
                return buffer;
            }, offset, length);
            data = _data;
            return data != null;
        }
        /// <summary>
        /// Walks the ranges in order, relying on MergeRanges having sorted them, and fills the
        /// buffer contiguously from position. A gap before an overlapping range is read from the
        /// device and also queued in chunks. Returns how far the buffer is filled, or the start of
        /// the first gap whose device read failed. Example: for requested 100..200 and range
        /// 50..130, start is 100, there is no gap, bufferOffset is 0, count is min(130-100-0,
        /// 100-0) = 30, and position becomes 130.
        /// </summary>
        private long CopyFromRanges(byte[] buffer, long position, Int64Range requested, List<Int64Range> ranges, Stream source, List<RangeCachingStream.CachedChunk> chunks)
        {
            for (int i = 0; i < ranges.Count; i++)
            {
                Int64Range range = ranges[i];
                if (range.Overlaps(requested))
                {
                    object obj;
                    // The lock keeps the seek and the read below together, because AddChunk and
                    // the copy thread move the same stream's position.
                    Monitor.Enter(obj = source);
                    try
                    {
                        long start = Math.Max(range.From, requested.From);
                        // The range begins after what is already filled, so the hole must come
                        // from the device before the cached bytes can follow.
                        if (start > position)
                        {
                            byte[] deviceData;
                            if (base.ReadBlock(position, (uint)(start - position), out deviceData))
                            {
                                chunks.Add(new RangeCachingStream.CachedChunk(position, deviceData, deviceData.LongLength));
                            }
                            else
                            {
                                // the caller reads the rest from the device, or fails
                                return position;
                            }
                            Array.Copy(deviceData, 0L, buffer, position - requested.From, deviceData.LongLength);
                            position = start;
                        }
                        long bufferOffset = start - requested.From;
                        // Clips the copy both to the end of this range and to the end of the
                        // request.
                        long count = Math.Min(range.To - requested.From - bufferOffset, requested.Length - bufferOffset);
                        if (source.Position != start)
                        {
                            source.Position = start;
                        }
                        source.Read(buffer, (int)bufferOffset, (int)count);
                        // Max keeps position from moving backwards when a range ends before bytes
                        // already filled.
                        position = Math.Max(position, start + count);
                    }
                    finally
                    {
                        Monitor.Exit(obj);
                    }
                }
            }
            return position;
        }
        /// <summary>
        /// Coalesces the list in place. For each index it repeatedly absorbs any later range that
        /// OverlapsOrIsTangential reports against it, and rescans whenever a union happened,
        /// because the grown range may now reach a range skipped earlier. The list is then sorted
        /// by From, which CopyFromRanges and FillCache depend on.
        /// </summary>
        private void MergeRanges(List<Int64Range> ranges)
        {
            for (int i = 0; i < ranges.Count - 1; i++)
            {
                bool merged = true;
                while (merged)
                {
                    merged = false;
                    for (int j = i + 1; j < ranges.Count; )
                    {
                        if (ranges[i].OverlapsOrIsTangential(ranges[j]))
                        {
                            ranges[i] = Int64Range.FromRange(ranges[i].Union(ranges[j]));
                            ranges.RemoveAt(j);
                            merged = true;
                        }
                        else
                        {
                            j++;
                        }
                    }
                }
            }
            ranges.Sort((Int64Range x, Int64Range y) => x.From.CompareTo(y.From));
        }
        /// <summary>
        /// Writes one chunk into the cache at its file offset and records its range without
        /// merging. Spilling is checked first, so a chunk ending past the threshold already goes to
        /// the file.
        /// </summary>
        private void AddChunk(RangeCachingStream.CachedChunk chunk)
        {
            long to = chunk.Range.To;
            if (to > this.spillThreshold)
            {
                this.SpillToFile();
            }
            long from = chunk.Range.From;
            lock (this.cacheStream)
            {
                // Pads the stream to the chunk's offset when the offset lies beyond the current
                // end, so the write lands at that offset.
                if (this.cacheStream.Length < from)
                {
                    this.cacheStream.SetLength(from);
                }
            }
            // A write below spillLength must wait until the copy thread has finished writing that
            // region of the file.
            if (this.IsSpilled && this.spillLength > chunk.Range.From)
            {
                this.copyCancelation.WaitForFinished();
            }
            object obj;
            Monitor.Enter(obj = this.cacheStream);
            try
            {
                if (this.cacheStream.Position != chunk.Range.From)
                {
                    this.cacheStream.Position = chunk.Range.From;
                }
                this.cacheStream.Write(chunk.Data, 0, (int)chunk.Range.Length);
            }
            finally
            {
                Monitor.Exit(obj);
            }
            this.cachedRanges.Add(chunk.Range);
        }
        /// <summary>
        /// The cache stream is flushed only after the base flush reports success.
        /// </summary>
        public override bool CanFlush()
        {
            return Client.Device.InvokeOnDispatcher<bool>(delegate
            {
                bool flushed = base.CanFlush();
                if (flushed)
                {
                    this.cacheStream.Flush();
                }
                return flushed;
            });
        }
        /// <summary>
        /// Resizes the device file first, then mirrors the change in the cache; the old size is
        /// read before the base call so the two can be compared. Growing records [old, new) as
        /// cached, so reads there use the cache's extended bytes. Shrinking drops ranges starting
        /// at or past the new size and cuts a range containing it to the first piece Split returns.
        /// </summary>
        public override bool SetSize(ulong size)
        {
            return Client.Device.InvokeOnDispatcher<bool, ulong>(delegate(ulong requestedSize)
            {
                long currentSize = this.GetFileInfoSize();
                long newSize = (long)requestedSize;
                bool resized = base.SetSize(requestedSize);
                bool result;
                if (!(result = resized))
                {
                    return result;
                }
                if (newSize != currentSize)
                {
                    if (newSize > this.spillThreshold)
                    {
                        this.SpillToFile();
                    }
                    if (this.IsSpilled)
                    {
                        // The copy thread writes into the spill file, so its length must not
                        // change under it.
                        this.copyCancelation.WaitForFinished();
                    }
                    this.cacheStream.SetLength(newSize);
                    if (newSize > currentSize)
                    {
                        this.cachedRanges.Add(new Int64Range(currentSize, newSize));
                    }
                    else
                    {
                        // Example with newSize 100 and ranges [0,50), [80,150), [200,300):
                        // [200,300) is removed, [80,150) is replaced by its first Split piece at
                        // 100, and [0,50) stays.
                        for (int i = 0; i < this.memoryRanges.Count; )
                        {
                            if (this.memoryRanges[i].From >= newSize)
                            {
                                this.memoryRanges.RemoveAt(i);
                            }
                            else if (this.memoryRanges[i].Contains(newSize))
                            {
                                this.memoryRanges[i] = Int64Range.FromRange(this.memoryRanges[i].Split(newSize)[0]);
                                i++;
                            }
                            else
                            {
                                i++;
                            }
                        }
                        // Without a spill, cachedRanges is the same list as memoryRanges and has
                        // just been trimmed.
                        if (this.IsSpilled)
                        {
                            for (int i = 0; i < this.cachedRanges.Count; )
                            {
                                if (this.cachedRanges[i].From >= newSize)
                                {
                                    this.cachedRanges.RemoveAt(i);
                                }
                                else if (this.cachedRanges[i].Contains(newSize))
                                {
                                    this.cachedRanges[i] = Int64Range.FromRange(this.cachedRanges[i].Split(newSize)[0]);
                                    i++;
                                }
                                else
                                {
                                    i++;
                                }
                            }
                        }
                    }
                }
                return result;
            }, size);
        }

        /// <summary>
        /// Does nothing once disposed. Errors while discarding or filling the cache are swallowed
        /// so that base.Close still runs on the dispatcher.
        /// </summary>
        internal override void Close()
        {
            if (!this.IsDisposed)
            {
                try
                {
                    Client.Device.InvokeOnDispatcher(delegate()
                    {
                        try
                        {
                            if (!this.keepCache)
                            {
                                // A spilled cache is the FileStream opened by SpillToFile. The
                                // copy must stop before the file is closed and deleted, and a
                                // failed delete is ignored.
                                if (this.IsSpilled)
                                {
                                    this.copyCancelation.RequestCancelation();
                                    this.copyCancelation.WaitForFinished();
                                    string name = ((FileStream)this.cacheStream).Name;
                                    this.cacheStream.Close();
                                    try
                                    {
                                        File.Delete(name);
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    this.cacheStream.Dispose();
                                }
                            }
                            else
                            {
                                this.FillCache();
                            }
                        }
                        catch
                        {
                        }
                        base.Close();
                    });
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Makes the cache cover the whole file. It merges every known range, waiting for the copy
        /// first when spilled. It then walks the ranges clipped to [0, fileSize), reading each gap
        /// from the device through AddChunk, and reads the tail after the last range. A failed gap
        /// read leaves those bytes uncached. Finally the cache is trimmed to the file size.
        /// Example: with fileSize 100 and ranges [10,30), [50,120), it reads 0..10 and position
        /// reaches 30; it reads 30..50, then count is min(120-50, 100-50) = 50, so position ends at
        /// 100 and no tail is read.
        /// </summary>
        private void FillCache()
        {
            List<Int64Range> list = new List<Int64Range>(this.memoryRanges.Count + this.cachedRanges.Count);
            if (this.IsSpilled)
            {
                this.copyCancelation.WaitForFinished();
                list.AddRange(this.memoryRanges);
                list.AddRange(this.cachedRanges);
            }
            else
            {
                list.AddRange(this.cachedRanges);
            }
            this.MergeRanges(list);
            long fileSize = this.GetFileInfoSize();
            Int64Range fileRange = new Int64Range(0L, fileSize);
            long position = 0L;
            for (int i = 0; i < list.Count; i++)
            {
                Int64Range range = list[i];
                if (range.Overlaps(fileRange))
                {
                    object obj;
                    Monitor.Enter(obj = this.cacheStream);
                    try
                    {
                        long start = Math.Max(range.From, fileRange.From);
                        if (start > position)
                        {
                            byte[] deviceData;
                            if (base.ReadBlock(position, (uint)(start - position), out deviceData))
                            {
                                this.AddChunk(new RangeCachingStream.CachedChunk(position, deviceData, deviceData.LongLength));
                            }
                            else
                            {
                                deviceData = new byte[start - position];
                            }
                            position = start;
                        }
                        long offset = start - fileRange.From;
                        long count = Math.Min(range.To - fileRange.From - offset, fileRange.Length - offset);
                        position += count;
                    }
                    finally
                    {
                        Monitor.Exit(obj);
                    }
                }
            }
            if (position < fileRange.To)
            {
                byte[] tail;
                if (base.ReadBlock(position, (uint)(fileRange.To - position), out tail))
                {
                    this.AddChunk(new RangeCachingStream.CachedChunk(position, tail, tail.LongLength));
                }
                else
                {
                    tail = new byte[fileRange.To - position];
                }
                position = fileRange.To;
            }
            if (this.cacheStream.Length > fileSize)
            {
                this.cacheStream.SetLength(fileSize);
            }
        }
        /// <summary>
        /// Spills at most once, and only when the device folder exists. It opens a new file named
        /// by a fresh GUID, sizes it to the memory length, and swaps it in with an empty range list
        /// while memoryRanges keeps the memory-backed ones. It then starts the background copy. An
        /// exception leaves caching as it was.
        /// </summary>
        private void SpillToFile()
        {
            if (!this.IsSpilled)
            {
                DirectoryInfo directoryInfo = Client.Device.GetDeviceFolder();
                if (directoryInfo != null)
                {
                    try
                    {
                        this.spillLength = this.memoryCache.Length;
                        string path = Path.Combine(directoryInfo.FullName, Guid.NewGuid().ToString());
                        FileStream fileStream = File.Open(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                        fileStream.SetLength(this.spillLength);
                        this.cacheStream = fileStream;
                        this.cachedRanges = new List<Int64Range>();
                        this.StartCopyThread();
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// A background thread does not keep the process alive if the stream is never closed.
        /// </summary>
        private void StartCopyThread()
        {
            Thread thread;
            (thread = new Thread(delegate()
            {
                this.CopyMemoryToFile();
            })).IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// Copies memoryCache into the spill file in 64 KiB blocks from offset 0 until a read
        /// returns nothing or cancelation is requested. Both streams are locked, memory first, and
        /// both are re-sought for each block, because other code moves their positions between
        /// blocks.
        /// </summary>
        private void CopyMemoryToFile()
        {
            int bufferSize = 65536;
            byte[] buffer = new byte[bufferSize];
            int read = 0;
            int position = 0;
            if (!this.copyCancelation.IsCancelationRequested)
            {
                bool isCancelationRequested;
                do
                {
                    object obj;
                    Monitor.Enter(obj = this.memoryCache);
                    try
                    {
                        if (this.memoryCache.Position != position)
                        {
                            this.memoryCache.Position = position;
                        }
                        read = this.memoryCache.Read(buffer, 0, bufferSize);
                        if (read > 0)
                        {
                            object obj2;
                            Monitor.Enter(obj2 = this.cacheStream);
                            try
                            {
                                if (this.cacheStream.Position != position)
                                {
                                    this.cacheStream.Position = position;
                                }
                                this.cacheStream.Write(buffer, 0, read);
                            }
                            finally
                            {
                                Monitor.Exit(obj2);
                            }
                        }
                    }
                    finally
                    {
                        Monitor.Exit(obj);
                    }
                    position += read;
                    if (read <= 0)
                    {
                        break;
                    }
                    isCancelationRequested = this.copyCancelation.IsCancelationRequested;
                }
                while (!isCancelationRequested);
            }
            // Finished is signaled before the ranges are handed over, releasing anyone waiting in
            // AddChunk, SetSize, FillCache or Close.
            this.copyCancelation.SetFinished();
            try
            {
                // The range lists are changed on the dispatcher, where the other operations touch
                // them. If the dispatcher is already disposed, the memory is still released.
                Client.Device.InvokeOnDispatcher(delegate()
                {
                    this.cachedRanges.AddRange(this.memoryRanges);
                    this.memoryRanges.Clear();
                    this.memoryCache.Dispose();
                    this.memoryReleased = true;
                });
            }
            catch (ObjectDisposedException)
            {
                this.memoryCache.Dispose();
                this.memoryReleased = true;
            }
        }
        /// <summary>
        /// Releases both cache streams and both range lists, forcing a collection after each step.
        /// Any exception silently skips the remaining steps.
        /// </summary>
        public void DisposeCaches()
        {
            try
            {
                this.memoryCache.Close();
                this.memoryCache.Dispose();
                this.memoryCache = null;
                GC.Collect(5);
                this.cacheStream.Close();
                this.cacheStream.Dispose();
                this.cacheStream = null;
                GC.Collect(5);
                this.memoryRanges.Clear();
                this.memoryRanges = null;
                GC.Collect(5);
                this.cachedRanges.Clear();
                this.cachedRanges = null;
                GC.Collect(5);
                Logger.DebugLog("Memory Copy");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Pairs a byte array with the file range [offset, offset + length). AddChunk writes
        /// Range.Length bytes starting at index 0 of Data.
        /// </summary>
        private sealed class CachedChunk
        {
            private Int64Range range;
            private byte[] data;
            public CachedChunk(long offset, byte[] data, long length)
            {
                this.range = new Int64Range(offset, offset + length);
                this.data = data;
            }
            public Int64Range Range
            {
                get
                {
                    return this.range;
                }
            }
            public byte[] Data
            {
                get
                {
                    return this.data;
                }
            }
        }
    }
}
