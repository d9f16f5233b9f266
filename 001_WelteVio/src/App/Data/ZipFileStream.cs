/*
 * Builds a ZIP archive whose file contents are copied unchanged and exposes it as a read-only,
 * seekable stream, without holding the whole archive in memory. The constructor takes a map from
 * paths to sizes and lays out every local entry, central directory entry and end record up front,
 * so Length is known before any content is read. Read maps the stream position onto that layout
 * through ZipDirectory, which hands each sub-range to the segment that owns it. File bytes are
 * fetched only when their range is read, through the ContentReader callback. Each entry's CRC is
 * computed as its content passes through, so ContentReader must be set first and the stream should
 * be read from start to end.
 */
namespace App.Data
{
    public sealed class ZipFileStream : System.IO.Stream
    {
        /// <summary>
        /// Current read position in bytes; Seek may move it past Length, and Read then returns 0.
        /// </summary>
        private long position;
        /// <summary>
        /// Holds the layout of the whole archive; it is built once in the constructor and never
        /// rebuilt.
        /// </summary>
        private ZipDirectory directory;
        /// <summary>
        /// Callback that receives a file path, an offset within that file and a byte count, and
        /// returns that file's bytes; it may be null or replaced at any time.
        /// </summary>
        private Common.Core.Func<byte[], string, uint, uint> contentReader;

        /// <summary>
        /// Each key is both the path given to ContentReader and, after its first prefixLength
        /// characters are cut off, the entry name in the archive; each value is that file's size in
        /// bytes. ReadContent is passed rather than the current reader, so a ContentReader assigned
        /// later is still used.
        /// </summary>
        public ZipFileStream(System.Collections.Generic.Dictionary<string, uint> files, int prefixLength) => directory = new ZipDirectory(files, prefixLength, ReadContent);

        public Common.Core.Func<byte[], string, uint, uint> ContentReader { get => contentReader; set => contentReader = value; }

        /// <summary>
        /// Reads the field at call time, so assigning ContentReader after construction takes
        /// effect; with no reader set, an empty array is returned.
        /// </summary>
        private byte[] ReadContent(string path, uint offset, uint count) => contentReader?.Invoke(path, offset, count) ?? new byte[0];

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => false;

        public override void Flush()
        {
        }

        /// <summary>
        /// Total archive size: all local entries, then the central directory, then the end record.
        /// </summary>
        public override long Length => directory.Size;

        /// <summary>
        /// Setting the position goes through Seek, so a negative value raises the same IOException.
        /// </summary>
        public override long Position { get => position; set => Seek(value, System.IO.SeekOrigin.Begin); }

        /// <summary>
        /// Copies at most count bytes from the current position into buffer at offset, and advances
        /// the position by the number actually copied.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new System.ArgumentNullException("buffer");
            }
            else if (offset < 0)
            {
                throw new System.ArgumentOutOfRangeException("offset");
            }
            else if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException("count");
            }
            else if (buffer.Length - offset < count)
            {
                throw new System.ArgumentException();
            }
            // Clamps the request to the bytes left in the archive; for example, with Length 100,
            // position 90 and count 50, at most 10 bytes are read.
            long length = Length - position;
            if (length > count)
            {
                length = count;
            }
            // Position at or beyond the end, or a count of zero, returns 0 without reaching the
            // directory.
            if (length <= 0)
            {
                return 0;
            }
            // The position is narrowed to uint, so the layout is addressed with 32-bit offsets,
            // which matches the 32-bit offsets written into the ZIP records.
            long bytesRead = directory.ReadSegment((uint)position, length, buffer, offset);
            position += bytesRead;
            return (int)bytesRead;
        }
        /// <summary>
        /// Returns the new position. Each origin checks only for a negative result, so seeking past
        /// Length is allowed.
        /// </summary>
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            switch (origin)
            {
                case System.IO.SeekOrigin.Begin:
                    if (offset < 0)
                    {
                        throw new System.IO.IOException("Seek before beginning of stream");
                    }
                    position = offset;
                    break;
                case System.IO.SeekOrigin.Current:
                    if (position + offset < 0)
                    {
                        throw new System.IO.IOException("Seek before beginning of stream");
                    }
                    position += offset;
                    break;
                case System.IO.SeekOrigin.End:
                    if (Length + offset < 0)
                    {
                        throw new System.IO.IOException("Seek before beginning of stream");
                    }
                    position = Length + offset;
                    break;
                default:
                    throw new System.ArgumentException("Invalid seek origin");
            }
            return position;
        }
        public override void SetLength(long value) => throw new System.NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new System.NotSupportedException();

        /// <summary>
        /// Fixed bytes written before each file's content: the packed header struct, a 2-byte name
        /// length, a 2-byte extra-field length, then the UTF-8 name. All of them are built once in
        /// the constructor.
        /// </summary>
        private sealed class LocalHeader : IZipSegment
        {
            private LocalFileHeader header;
            private ushort nameLength;
            private ushort extraLength;
            /// <summary>
            /// Taken when the object is created, so every entry is stamped with the time the stream
            /// was built.
            /// </summary>
            private System.DateTime lastModified = System.DateTime.Now;
            private string name = "";
            private byte[] headerBytes;
            private byte[] bytes;

            public LocalHeader(string name)
            {
                this.header = new LocalFileHeader(lastModified);
                this.headerBytes = Common.WinInterop.Helpers.MarshalingHelper.StructureToByteArray(this.header);
                this.name = name;
                byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(this.name);
                this.nameLength = (ushort)nameBytes.Length;
                // Allocates the header, 4 bytes for the two length fields, and the encoded name;
                // the name length is the UTF-8 byte count, not the character count.
                bytes = new byte[headerBytes.Length + 4 + nameBytes.Length];
                int position = 0;
                // Arguments are evaluated left to right, so the destination index is still 0 when
                // the copy length is assigned to position; after the call, position points just
                // past the header.
                System.Array.Copy(headerBytes, 0, bytes, position, position = headerBytes.Length);
                System.Array.Copy(System.BitConverter.GetBytes(nameLength), 0, bytes, position, 2);
                position += 2;
                // extraLength is never assigned, so this always writes zero.
                System.Array.Copy(System.BitConverter.GetBytes(this.extraLength), 0, bytes, position, 2);
                position += 2;
                System.Array.Copy(nameBytes, 0, bytes, position, this.nameLength);
            }

            public string Name => name;

            public ushort NameLength => nameLength;

            public System.DateTime LastModified => lastModified;

            public uint Size => (uint)this.bytes.Length;

            /// <summary>
            /// Copies from the prebuilt bytes starting at offset, capped by both count and the
            /// bytes remaining; an offset at or past Size copies nothing and returns 0.
            /// </summary>
            public long ReadSegment(uint offset, long count, byte[] buffer, int bufferOffset)
            {
                if (offset >= 0 && offset < Size)
                {
                    int length = (int)System.Math.Min((long)(Size - offset), count);
                    System.Array.Copy(bytes, (long)offset, buffer, (long)bufferOffset, length);
                    return length;
                }
                return 0;
            }

            /// <summary>
            /// Pack = 1 keeps the fields back to back with no padding, so the marshaled bytes
            /// follow the on-disk header layout field by field.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
            private struct LocalFileHeader
            {
                private uint signature;
                private short versionNeeded;
                private ushort flags;
                private short compression;
                private ushort lastModTime;
                private ushort lastModDate;
                private uint crc;
                private uint compressedSize;
                private uint uncompressedSize;

                /// <summary>
                /// The signature and flag values are written as given. The DOS time and date are
                /// filled in by the helper.
                /// </summary>
                public LocalFileHeader(System.DateTime lastModified)
                {
                    signature = 67324752;
                    versionNeeded = 10;
                    flags = 2056;
                    compression = 0;
                    lastModTime = Common.WinInterop.Helpers.DateTimeHelper.ToMSDOSTime(lastModified);
                    lastModDate = Common.WinInterop.Helpers.DateTimeHelper.ToMSDOSDate(lastModified);
                    // CRC and sizes are left zero here. The real values follow the content in the
                    // DataDescriptor and are also written into the central directory.
                    crc = 0;
                    compressedSize = 0;
                    uncompressedSize = 0;
                }
            }
        }

        /// <summary>
        /// The 16-byte record that follows each file's content: signature, CRC, compressed size and
        /// uncompressed size, held as a byte array that Read copies from.
        /// </summary>
        private sealed class DataDescriptor : IZipSegment
        {
            private uint signature = 134695760;
            private uint crc;
            private uint compressedSize;
            private uint uncompressedSize;
            private byte[] bytes;
            /// <summary>
            /// Both size fields get the same value because the content is copied unchanged; the CRC
            /// starts at zero and is patched later through Crc.
            /// </summary>
            public DataDescriptor(uint size)
            {
                this.compressedSize = uncompressedSize = size;
                this.bytes = new byte[(long)Size];
                int position = 0;
                // As in LocalHeader, the destination index is evaluated as 0 before position is
                // set to 4.
                System.Array.Copy(System.BitConverter.GetBytes(signature), 0, bytes, position, position = 4);
                System.Array.Copy(System.BitConverter.GetBytes(crc), 0, bytes, position, 4);
                position += 4;
                System.Array.Copy(System.BitConverter.GetBytes(compressedSize), 0, bytes, position, 4);
                position += 4;
                System.Array.Copy(System.BitConverter.GetBytes(this.uncompressedSize), 0, bytes, position, 4);
            }

            public uint UncompressedSize => uncompressedSize;

            /// <summary>
            /// Setting a different value rewrites only bytes 4 to 7 of the cached array, so later
            /// reads of the descriptor show the updated CRC.
            /// </summary>
            public uint Crc
            {
                get => crc;
                set
                {
                    if (crc != value)
                    {
                        crc = value;
                        UpdateCrcBytes();
                    }
                }
            }

            private void UpdateCrcBytes() => System.Array.Copy(System.BitConverter.GetBytes(crc), 0, bytes, 4, 4);

            public uint Size => 16;

            public long ReadSegment(uint offset, long count, byte[] buffer, int bufferOffset)
            {
                if (offset >= 0 && offset < Size)
                {
                    int length = (int)System.Math.Min((long)(Size - offset), count);
                    System.Array.Copy(bytes, (long)offset, buffer, (long)bufferOffset, length);
                    return length;
                }
                return 0;
            }
        }

        /// <summary>
        /// One complete local entry: the LocalHeader, then the file's raw content fetched through
        /// contentReader, then the DataDescriptor. Offsets passed to ReadSegment are relative to
        /// the start of this entry.
        /// </summary>
        private sealed class ZipEntry2 : IZipSegment
        {
            private LocalHeader localHeader;
            private DataDescriptor descriptor;
            /// <summary>
            /// Number of content bytes already folded into the CRC. The CRC grows only when a read
            /// reaches this point, so it becomes final only after every content byte has been read
            /// in order.
            /// </summary>
            private uint crcPosition;
            /// <summary>
            /// Shared by all entries and filled once by the static constructor.
            /// </summary>
            private static uint[] crcTable;
            private string path;
            private Common.Core.Func<byte[], string, uint, uint> contentReader;

            /// <summary>
            /// Builds the usual byte-wise lookup table for a reflected CRC: each byte value is
            /// shifted eight times, and the constant is XORed in whenever the low bit shifted out
            /// is set.
            /// </summary>
            static ZipEntry2()
            {
                crcTable = new uint[256];
                for (int i = 0; i < crcTable.Length; i++)
                {
                    uint value = (uint)i;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        if ((value & 1) != 0)
                        {
                            value = 3988292384 ^ (value >> 1);
                        }
                        else
                        {
                            value >>= 1;
                        }
                    }
                    crcTable[i] = value;
                }
            }

            /// <summary>
            /// name is written into the archive, path is what contentReader receives, and size is
            /// trusted as the content length when the layout is computed.
            /// </summary>
            public ZipEntry2(string name, string path, uint size, Common.Core.Func<byte[], string, uint, uint> contentReader)
            {
                this.localHeader = new LocalHeader(name);
                this.descriptor = new DataDescriptor(size);
                this.path = path;
                this.contentReader = contentReader;
            }

            public string Name => localHeader.Name;

            public ushort NameLength => localHeader.NameLength;

            public System.DateTime LastModified => localHeader.LastModified;

            public uint UncompressedSize => descriptor.UncompressedSize;

            public uint Crc => descriptor.Crc;

            /// <summary>
            /// For example, a 40-byte header, 100 bytes of content and the 16-byte descriptor give
            /// 156 bytes.
            /// </summary>
            public uint Size => localHeader.Size + descriptor.UncompressedSize + descriptor.Size;

            /// <summary>
            /// Walks the three parts in order. After a part supplies bytes, offset is reset to 0 so
            /// the next part starts at its beginning; when a part is skipped, its size is
            /// subtracted so the offset becomes relative to the next part. Example: with a 40-byte
            /// header, offset 30 and count 20 take header bytes 30 to 39, then content bytes 0 to
            /// 9.
            /// </summary>
            public long ReadSegment(uint offset, long count, byte[] buffer, int bufferOffset)
            {
                if (offset < 0)
                {
                    return 0;
                }
                long total = 0;
                if (count > 0L && offset < localHeader.Size)
                {
                    long headerRead = localHeader.ReadSegment(offset, count, buffer, bufferOffset);
                    total += headerRead;
                    count -= headerRead;
                    bufferOffset += (int)headerRead;
                    offset = 0;
                }
                else
                {
                    // This branch also runs when count is already 0; offset then goes stale, but
                    // later branches are skipped because they check count too.
                    offset -= localHeader.Size;
                }
                // Content range: requests only the bytes that fit both the request and the file,
                // so contentReader never receives a range past the declared size.
                if (count > 0L && offset < descriptor.UncompressedSize)
                {
                    uint length = (uint)System.Math.Min((long)(descriptor.UncompressedSize - offset), count);
                    byte[] data = contentReader(path, offset, length);
                    // Updates the CRC only when the fetched range reaches crcPosition. Example:
                    // crcPosition 50, offset 40, 30 bytes fetched gives skip 10, so bytes 50 to 69
                    // are hashed and crcPosition becomes 70. Re-reading earlier bytes adds
                    // nothing; a read that starts after crcPosition leaves the CRC unchanged.
                    if (offset <= crcPosition && crcPosition - offset <= data.Length)
                    {
                        uint skip = crcPosition - offset;
                        // The running value is kept inverted between reads: the stored CRC is
                        // inverted here to resume, and inverted again when it is stored below.
                        uint crc = descriptor.Crc ^ uint.MaxValue;
                        for (uint i = skip; i < data.Length; i++)
                        {
                            crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
                        }
                        descriptor.Crc = crc ^ uint.MaxValue;
                        crcPosition += (uint)(data.Length - skip);
                    }
                    // Copies as many bytes as the reader returned, while the counters advance by
                    // the requested length.
                    System.Array.Copy(data, 0, buffer, bufferOffset, data.Length);
                    total += length;
                    count -= length;
                    bufferOffset += (int)length;
                    offset = 0;
                }
                else
                {
                    offset -= descriptor.UncompressedSize;
                }
                // Descriptor range: by now its CRC includes any content read in this same call.
                if (count > 0L && offset < descriptor.Size)
                {
                    long descriptorRead = descriptor.ReadSegment(offset, count, buffer, bufferOffset);
                    total += descriptorRead;
                    count -= descriptorRead;
                    bufferOffset += (int)descriptorRead;
                    offset = 0;
                }
                else
                {
                    offset -= descriptor.Size;
                }
                return total;
            }
        }

        /// <summary>
        /// Central directory record for one entry: the packed header, a 4-byte CRC, the packed
        /// details and the UTF-8 name. The CRC is kept out of both structs so it is read from the
        /// entry each time, and it therefore reflects however much content has been hashed by then.
        /// </summary>
        private sealed class CentralDirectoryEntry : IZipSegment
        {
            private CentralDirectoryHeader header;
            private CentralDirectoryDetails details;
            private byte[] headerBytes;
            private byte[] detailsBytes;
            private byte[] nameBytes;
            private ZipEntry2 entry;

            /// <summary>
            /// localHeaderOffset is where this entry's local header starts in the stream, as
            /// accumulated by ZipDirectory.
            /// </summary>
            public CentralDirectoryEntry(ZipEntry2 entry, uint localHeaderOffset)
            {
                this.entry = entry;
                this.header = new CentralDirectoryHeader(entry.LastModified);
                this.headerBytes = Common.WinInterop.Helpers.MarshalingHelper.StructureToByteArray(this.header);
                this.details = new CentralDirectoryDetails(entry.UncompressedSize, entry.NameLength, localHeaderOffset);
                this.detailsBytes = Common.WinInterop.Helpers.MarshalingHelper.StructureToByteArray(this.details);
                this.nameBytes = System.Text.Encoding.UTF8.GetBytes(entry.Name);
            }

            public uint LocalHeaderOffset => details.localHeaderOffset;

            public ZipEntry2 Entry => entry;

            /// <summary>
            /// Must match the four parts ReadSegment emits, or ZipDirectory would compute wrong
            /// offsets for everything after this record.
            /// </summary>
            public uint Size => (uint)(this.headerBytes.Length + 4 + this.detailsBytes.Length + this.nameBytes.Length);

            /// <summary>
            /// Same walk as ZipEntry2.ReadSegment over four parts, with the CRC produced on the fly
            /// and the other parts copied from cached arrays.
            /// </summary>
            public long ReadSegment(uint offset, long count, byte[] buffer, int bufferOffset)
            {
                if (offset < 0)
                {
                    return 0;
                }
                long total = 0;
                if (count > 0L && offset < headerBytes.Length)
                {
                    long headerRead = System.Math.Min(this.headerBytes.Length - offset, count);
                    System.Array.Copy(this.headerBytes, (long)offset, buffer, (long)bufferOffset, headerRead);
                    total += headerRead;
                    count -= headerRead;
                    bufferOffset += (int)headerRead;
                    offset = 0;
                }
                else
                {
                    offset -= (uint)this.headerBytes.Length;
                }
                if (count > 0L && offset < 4)
                {
                    long crcRead = System.Math.Min(4 - offset, count);
                    // Fetched from the entry at read time, so reading the directory only after all
                    // content gives the finished CRC.
                    System.Array.Copy(System.BitConverter.GetBytes(entry.Crc), (long)offset, buffer, (long)bufferOffset, crcRead);
                    total += crcRead;
                    count -= crcRead;
                    bufferOffset += (int)crcRead;
                    offset = 0;
                }
                else
                {
                    offset -= 4;
                }
                if (count > 0L && offset < detailsBytes.Length)
                {
                    long detailsRead = System.Math.Min(this.detailsBytes.Length - offset, count);
                    System.Array.Copy(this.detailsBytes, (long)offset, buffer, (long)bufferOffset, detailsRead);
                    total += detailsRead;
                    count -= detailsRead;
                    bufferOffset += (int)detailsRead;
                    offset = 0;
                }
                else
                {
                    offset -= (uint)detailsBytes.Length;
                }
                if (count > 0L && offset < nameBytes.Length)
                {
                    long nameRead = System.Math.Min(nameBytes.Length - offset, count);
                    System.Array.Copy(nameBytes, (long)offset, buffer, (long)bufferOffset, nameRead);
                    total += nameRead;
                    count -= nameRead;
                    bufferOffset += (int)nameRead;
                    offset = 0;
                }
                else
                {
                    offset -= (uint)nameBytes.Length;
                }
                return total;
            }

            /// <summary>
            /// Leading part of the central record, up to the modification date; the CRC that
            /// follows is emitted separately by ReadSegment.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
            private struct CentralDirectoryHeader
            {
                private uint signature;

                private short versionMadeBy;

                private short versionNeeded;

                private ushort flags;

                private short compression;

                private ushort lastModTime;

                private ushort lastModDate;

                public CentralDirectoryHeader(System.DateTime lastModified)
                {
                    signature = 33639248;
                    versionMadeBy = 10;
                    versionNeeded = 10;
                    flags = 2056;
                    compression = 0;
                    lastModTime = Common.WinInterop.Helpers.DateTimeHelper.ToMSDOSTime(lastModified);
                    lastModDate = Common.WinInterop.Helpers.DateTimeHelper.ToMSDOSDate(lastModified);
                }
            }

            /// <summary>
            /// Trailing fixed part of the central record after the CRC; the name bytes follow it.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
            private struct CentralDirectoryDetails
            {
                private uint compressedSize;

                private uint uncompressedSize;

                private ushort nameLength;

                private ushort extraLength;

                private ushort commentLength;

                private ushort diskNumber;

                private ushort internalAttributes;

                private uint externalAttributes;

                /// <summary>
                /// Public so CentralDirectoryEntry can report where this entry's local header
                /// starts.
                /// </summary>
                public uint localHeaderOffset;

                public CentralDirectoryDetails(uint size, ushort nameLength, uint localHeaderOffset)
                {
                    this.compressedSize = (this.uncompressedSize = size);
                    this.nameLength = nameLength;
                    this.extraLength = 0;
                    this.commentLength = 0;
                    this.diskNumber = 0;
                    this.internalAttributes = 0;
                    this.externalAttributes = 32;
                    this.localHeaderOffset = localHeaderOffset;
                }
            }
        }

        /// <summary>
        /// Final record of the archive, carrying the entry count, the central directory's size and
        /// its starting offset.
        /// </summary>
        private sealed class EndOfCentralDirectory : IZipSegment
        {
            private EndOfCentralDirectoryRecord record;
            private byte[] bytes;
            public EndOfCentralDirectory(ushort entryCount, uint directorySize, uint directoryOffset)
            {
                this.record = new EndOfCentralDirectoryRecord(entryCount, directorySize, directoryOffset);
                this.bytes = Common.WinInterop.Helpers.MarshalingHelper.StructureToByteArray(this.record);
            }

            public uint DirectoryOffset => record.directoryOffset;

            public uint DirectorySize => record.directorySize;

            public uint Size => (uint)this.bytes.Length;

            public long ReadSegment(uint offset, long count, byte[] buffer, int bufferOffset)
            {
                if (offset >= 0 && offset < Size)
                {
                    int length = (int)System.Math.Min((long)(Size - offset), count);
                    System.Array.Copy(bytes, (long)offset, buffer, (long)bufferOffset, length);
                    return length;
                }
                return 0;
            }

            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
            private struct EndOfCentralDirectoryRecord
            {
                private uint signature;

                private ushort diskNumber;

                private ushort directoryDisk;

                private ushort diskEntries;

                private ushort totalEntries;

                public uint directorySize;

                public uint directoryOffset;

                private ushort commentLength;

                public EndOfCentralDirectoryRecord(ushort entryCount, uint directorySize, uint directoryOffset)
                {
                    signature = 101010256;
                    diskNumber = 0;
                    directoryDisk = 0;
                    // The count was narrowed to ushort by the caller and is written into both
                    // entry-count fields.
                    diskEntries = (totalEntries = entryCount);
                    this.directorySize = directorySize;
                    this.directoryOffset = directoryOffset;
                    commentLength = 0;
                }
            }
        }

        /// <summary>
        /// Root segment: all ZipEntry2 entries back to back, then the CentralDirectoryEntry records
        /// in the same order, then the end record. It converts a stream offset into reads on those
        /// segments.
        /// </summary>
        private sealed class ZipDirectory : IZipSegment
        {
            private System.Collections.Generic.List<CentralDirectoryEntry> entries;
            private EndOfCentralDirectory end;

            /// <summary>
            /// Dictionary enumeration order sets the order of entries in both the local section and
            /// the central directory.
            /// </summary>
            public ZipDirectory(System.Collections.Generic.Dictionary<string, uint> files, int prefixLength, Common.Core.Func<byte[], string, uint, uint> contentReader)
            {
                this.entries = new System.Collections.Generic.List<CentralDirectoryEntry>(files.Count);
                uint directorySize = 0;
                uint localHeaderOffset = 0;
                foreach (System.Collections.Generic.KeyValuePair<string, uint> file in files)
                {
                    // Every entry shares the one contentReader, which is
                    // ZipFileStream.ReadContent.
                    CentralDirectoryEntry entry = new CentralDirectoryEntry(new ZipEntry2(file.Key.Remove(0, prefixLength), file.Key, file.Value, contentReader), localHeaderOffset);
                    directorySize += entry.Size;
                    // Running offset: each entry starts where the previous one ended. For example,
                    // entries of 156 and 200 bytes start at 0 and 156, and after the loop the
                    // value 356 is where the central directory begins.
                    localHeaderOffset = entry.LocalHeaderOffset + entry.Entry.Size;
                    this.entries.Add(entry);
                }
                // The accumulated offset becomes the central directory's start, and directorySize
                // is the sum of every central record.
                this.end = new EndOfCentralDirectory((ushort)this.entries.Count, directorySize, localHeaderOffset);
            }

            /// <summary>
            /// Equals the stream Length: the start of the directory plus the directory's size plus
            /// the end record.
            /// </summary>
            public uint Size => this.end.DirectoryOffset + this.end.DirectorySize + this.end.Size;

            /// <summary>
            /// Reads over three regions in order (local entries, central records, end record) and
            /// returns how many buffer bytes were filled, found from how far bufferOffset moved.
            /// </summary>
            public long ReadSegment(uint offset, long count, byte[] buffer, int bufferOffset)
            {
                int start = bufferOffset;
                // Local region: first skips whole entries that lie before offset, leaving offset
                // relative to the entry that contains it.
                if (offset < this.end.DirectoryOffset)
                {
                    int i = 0;
                    while (i < this.entries.Count)
                    {
                        if (offset < entries[i].Entry.Size)
                        {
                            break;
                        }
                        offset -= entries[i].Entry.Size;
                        i++;
                    }
                    // Reads that entry from its inner offset, then the following entries from
                    // their start, until count runs out. If every entry has been read and count
                    // remains, offset is 0 and reading continues at the central directory.
                    while (i < this.entries.Count && count > 0L)
                    {
                        long read = this.entries[i].Entry.ReadSegment(offset, count, buffer, bufferOffset);
                        count -= read;
                        bufferOffset += (int)read;
                        offset = 0;
                        i++;
                    }
                }
                else
                {
                    // The read starts past the local entries, so offset is rebased to the start of
                    // the central directory.
                    offset -= this.end.DirectoryOffset;
                }
                // Skips whole central records before offset, in the same way as the local entries
                // above.
                int index = 0;
                while (index < this.entries.Count && count > 0L)
                {
                    if (offset < entries[index].Size)
                    {
                        break;
                    }
                    offset -= entries[index].Size;
                    index++;
                }
                while (index < this.entries.Count && count > 0L)
                {
                    long read = this.entries[index].ReadSegment(offset, count, buffer, bufferOffset);
                    count -= read;
                    bufferOffset += (int)read;
                    offset = 0;
                    index++;
                }
                // Whatever count remains comes from the end record; its ReadSegment returns 0 if
                // offset lies past it.
                if (count > 0L)
                {
                    long endRead = this.end.ReadSegment(offset, count, buffer, bufferOffset);
                    count -= endRead;
                    bufferOffset += (int)endRead;
                    offset = 0;
                }
                return bufferOffset - (long)start;
            }
        }
        /// <summary>
        /// Common contract for every part of the archive: Size is its length in bytes, and
        /// ReadSegment copies up to count bytes from a segment-relative offset into buffer and
        /// returns how many it copied.
        /// </summary>
        private interface IZipSegment
        {
            uint Size { get; }
            long ReadSegment(uint offset, long count, byte[] buffer, int bufferOffset);
        }
    }
}
