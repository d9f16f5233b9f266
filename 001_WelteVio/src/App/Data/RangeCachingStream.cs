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
        private bool keepCache;
        private List<Int64Range> cachedRanges;
        private Stream cacheStream;
        private long spillLength;
        private bool memoryReleased;
        private int spillThreshold = 7340032;
        private List<Int64Range> memoryRanges = new List<Int64Range>();
        private MemoryStream memoryCache = new MemoryStream();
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
        private bool IsSpilled
        {
            get
            {
                return this.cacheStream != this.memoryCache;
            }
        }
        internal RangeCachingStream(AfcClient client, string path, IntPtr handle, bool canRead, bool canWrite, FileShare share, bool keepCache = true) : base(client, path, handle, canRead, canWrite, share)
        {
            this.keepCache = keepCache;
            this.cacheStream = this.memoryCache;
            this.cachedRanges = this.memoryRanges;
        }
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
        public override bool ReadBlock(long offset, uint length, out byte[] data)
        {
            byte[] _data = Client.Device.InvokeOnDispatcher<byte[], long, uint>(delegate(long position, uint count)
            {
                byte[] array = new byte[(long)count];
                Int64Range requested = new Int64Range(position, position + count);
                long num = position;
                List<RangeCachingStream.CachedChunk> list = new List<RangeCachingStream.CachedChunk>();
                if (this.IsSpilled)
                {
                    if (!this.memoryReleased)
                    {
                        this.MergeRanges(this.memoryRanges);
                        num = this.CopyFromRanges(array, num, requested, this.memoryRanges, this.memoryCache, list);
                    }
                }
                if (num < requested.To)
                {
                    this.MergeRanges(this.cachedRanges);
                    num = this.CopyFromRanges(array, num, requested, this.cachedRanges, this.cacheStream, list);
                }
                if (num < requested.To)
                {
                    byte[] array2;
                    if (base.ReadBlock(num, (uint)(requested.To - num), out array2))
                    {
                        list.Add(new RangeCachingStream.CachedChunk(num, array2, array2.LongLength));
                    }
                    else
                    {
                        return null;
                    }
                    Array.Copy(array2, 0L, array, num - position, (long)array2.Length);
                    num = requested.To;
                }
                for (int i = 0; i < list.Count; i++)
                {
                    this.AddChunk(list[i]);
                }
                return array;
            }, offset, length);
            data = _data;
            return data != null;
        }
        private long CopyFromRanges(byte[] buffer, long position, Int64Range requested, List<Int64Range> ranges, Stream source, List<RangeCachingStream.CachedChunk> chunks)
        {
            for (int i = 0; i < ranges.Count; i++)
            {
                Int64Range int64Range = ranges[i];
                if (int64Range.Overlaps(requested))
                {
                    object obj;
                    Monitor.Enter(obj = source);
                    try
                    {
                        long num = Math.Max(int64Range.From, requested.From);
                        if (num > position)
                        {
                            byte[] array;
                            if (base.ReadBlock(position, (uint)(num - position), out array))
                            {
                                chunks.Add(new RangeCachingStream.CachedChunk(position, array, array.LongLength));
                            }
                            else
                            {
                                // the caller reads the rest from the device, or fails
                                return position;
                            }
                            Array.Copy(array, 0L, buffer, position - requested.From, array.LongLength);
                            position = num;
                        }
                        long num2 = num - requested.From;
                        long num3 = Math.Min(int64Range.To - requested.From - num2, requested.Length - num2);
                        if (source.Position != num)
                        {
                            source.Position = num;
                        }
                        int num4 = source.Read(buffer, (int)num2, (int)num3);
                        position = Math.Max(position, num + num3);
                    }
                    finally
                    {
                        Monitor.Exit(obj);
                    }
                }
            }
            return position;
        }
        private void MergeRanges(List<Int64Range> ranges)
        {
            for (int i = 0; i < ranges.Count - 1; i++)
            {
                bool flag = true;
                while (flag)
                {
                    flag = false;
                    for (int j = i + 1; j < ranges.Count; )
                    {
                        if (ranges[i].OverlapsOrIsTangential(ranges[j]))
                        {
                            ranges[i] = Int64Range.FromRange(ranges[i].Union(ranges[j]));
                            ranges.RemoveAt(j);
                            flag = true;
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
                if (this.cacheStream.Length < from)
                {
                    this.cacheStream.SetLength(from);
                }
            }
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
        public override bool SetSize(ulong size)
        {
            return Client.Device.InvokeOnDispatcher<bool, ulong>(delegate(ulong requestedSize)
            {
                long num = this.GetFileInfoSize();
                long num2 = (long)requestedSize;
                bool resized = base.SetSize(requestedSize);
                bool result;
                if (!(result = resized))
                {
                    return result;
                }
                if (num2 != num)
                {
                    if (num2 > this.spillThreshold)
                    {
                        this.SpillToFile();
                    }
                    if (this.IsSpilled)
                    {
                        this.copyCancelation.WaitForFinished();
                    }
                    this.cacheStream.SetLength(num2);
                    if (num2 > num)
                    {
                        this.cachedRanges.Add(new Int64Range(num, num2));
                    }
                    else
                    {
                        for (int i = 0; i < this.memoryRanges.Count; )
                        {
                            if (this.memoryRanges[i].From >= num2)
                            {
                                this.memoryRanges.RemoveAt(i);
                            }
                            else if (this.memoryRanges[i].Contains(num2))
                            {
                                this.memoryRanges[i] = Int64Range.FromRange(this.memoryRanges[i].Split(num2)[0]);
                                i++;
                            }
                            else
                            {
                                i++;
                            }
                        }
                        if (this.IsSpilled)
                        {
                            for (int i = 0; i < this.cachedRanges.Count; )
                            {
                                if (this.cachedRanges[i].From >= num2)
                                {
                                    this.cachedRanges.RemoveAt(i);
                                }
                                else if (this.cachedRanges[i].Contains(num2))
                                {
                                    this.cachedRanges[i] = Int64Range.FromRange(this.cachedRanges[i].Split(num2)[0]);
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
            long num = this.GetFileInfoSize();
            Int64Range int64Range = new Int64Range(0L, num);
            long num2 = 0L;
            for (int i = 0; i < list.Count; i++)
            {
                Int64Range int64Range2 = list[i];
                if (int64Range2.Overlaps(int64Range))
                {
                    object obj;
                    Monitor.Enter(obj = this.cacheStream);
                    try
                    {
                        long num3 = Math.Max(int64Range2.From, int64Range.From);
                        if (num3 > num2)
                        {
                            byte[] array;
                            if (base.ReadBlock(num2, (uint)(num3 - num2), out array))
                            {
                                this.AddChunk(new RangeCachingStream.CachedChunk(num2, array, array.LongLength));
                            }
                            else
                            {
                                array = new byte[num3 - num2];
                            }
                            num2 = num3;
                        }
                        long num4 = num3 - int64Range.From;
                        long num5 = Math.Min(int64Range2.To - int64Range.From - num4, int64Range.Length - num4);
                        num2 += num5;
                    }
                    finally
                    {
                        Monitor.Exit(obj);
                    }
                }
            }
            if (num2 < int64Range.To)
            {
                byte[] array2;
                if (base.ReadBlock(num2, (uint)(int64Range.To - num2), out array2))
                {
                    this.AddChunk(new RangeCachingStream.CachedChunk(num2, array2, array2.LongLength));
                }
                else
                {
                    array2 = new byte[int64Range.To - num2];
                }
                num2 = int64Range.To;
            }
            if (this.cacheStream.Length > num)
            {
                this.cacheStream.SetLength(num);
            }
        }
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
        private void StartCopyThread()
        {
            Thread thread;
            (thread = new Thread(delegate()
            {
                this.CopyMemoryToFile();
            })).IsBackground = true;
            thread.Start();
        }
        private void CopyMemoryToFile()
        {
            int num = 65536;
            byte[] array = new byte[num];
            int num2 = 0;
            int num3 = 0;
            if (!this.copyCancelation.IsCancelationRequested)
            {
                bool isCancelationRequested;
                do
                {
                    object obj;
                    Monitor.Enter(obj = this.memoryCache);
                    try
                    {
                        if (this.memoryCache.Position != (long)num3)
                        {
                            this.memoryCache.Position = (long)num3;
                        }
                        num2 = this.memoryCache.Read(array, 0, num);
                        if (num2 > 0)
                        {
                            object obj2;
                            Monitor.Enter(obj2 = this.cacheStream);
                            try
                            {
                                if (this.cacheStream.Position != (long)num3)
                                {
                                    this.cacheStream.Position = (long)num3;
                                }
                                this.cacheStream.Write(array, 0, num2);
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
                    num3 += num2;
                    if (num2 <= 0)
                    {
                        break;
                    }
                    isCancelationRequested = this.copyCancelation.IsCancelationRequested;
                }
                while (!isCancelationRequested);
            }
            this.copyCancelation.SetFinished();
            try
            {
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
