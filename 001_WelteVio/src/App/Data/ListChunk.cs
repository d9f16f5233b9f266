/*
 * Reads and writes a list chunk: a header of counts, flags, a timestamp and two 64-bit values,
 * followed by that many child chunks. Reading parses the header fields, then reads child chunks
 * and keeps those that are DataObject instances in Items. Writing serializes every item into a
 * memory buffer first, so the total length is known before the header goes out. The header's item
 * count is always taken from Items.Count when writing, not from the value read.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
    internal sealed class ListChunk : Chunk
    {
        private int playlistLength;
        private int numIndies;
        private int flag1;
        private int flag2;
        private DateTime timestamp;
        private int podcastsflag;
        private long unknownValue;
        private long size;
        /// <summary>
        /// Holds only the children that turned out to be DataObject instances; callers add or
        /// remove entries here to change what gets written.
        /// </summary>
        private List<DataObject> items = new List<DataObject>();
        /// <summary>
        /// The tag of the chunk.
        /// </summary>
        public override string Tag
        {
            get { return StringTable.ReadString(9428); }
        }

        public int SortOrder
        {
            get { return flag2; }
            set { flag2 = value; }
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        public long Size
        {
            get { return size; }
            set { size = value; }
        }

        internal List<DataObject> Items
        {
            get { return items; }
        }

        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);

            // playlistLength comes from the header, so this loop reads exactly that many child
            // chunks from the stream.
            for (int i = 0; i < playlistLength; i++)
            {
                // The as cast yields null for chunks of any other type; those are read past but
                // skipped, so Items.Count can be smaller than playlistLength.
                DataObject item = Chunk.ReadChunk(reader) as DataObject;
                if (item != null)
                    items.Add(item);
            }
        }

        protected override void ReadHeaderFields(BinaryReader reader)
        {
            base.ReadHeaderFields(reader);

            playlistLength = reader.ReadInt32();
            numIndies = reader.ReadInt32();
            flag1 = reader.ReadInt32();
            flag2 = reader.ReadInt32();

            uint tmp = reader.ReadUInt32();
            // The stored value is unsigned seconds counted from 1 Jan 1904; for example 86400
            // gives 2 Jan 1904 00:00.
            timestamp = new DateTime(1904, 1, 1).AddSeconds(tmp);
            podcastsflag = reader.ReadInt32();
            unknownValue = reader.ReadInt64();
            size = reader.ReadInt64();
        }

        protected override void WriteTo(BinaryWriter writer)
        {
            // Items are buffered here first because totalLength must be set before base.WriteTo
            // emits the header.
            using (BinaryWriter itemWriter = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < items.Count; i++)
                {
                    itemWriter.Write(Chunk.ToBytes(items[i]));
                }

                if (headerLength <= 0)
                    headerLength = 76;

                // For example, two items of 40 bytes each give 80 + 76 = 156.
                totalLength = (int)itemWriter.BaseStream.Length + headerLength;
                base.WriteTo(writer);
                writer.Write(((MemoryStream)itemWriter.BaseStream).ToArray());
            }
        }

        protected override void WriteHeaderFields(BinaryWriter writer)
        {
            base.WriteHeaderFields(writer);

            // Keeps the written count in step with the items actually serialized.
            playlistLength = items.Count;

            // The cast drops fractional seconds, so a timestamp round-trips only to whole-second
            // precision.
            uint tmp = (uint)(timestamp - new DateTime(1904, 1, 1)).TotalSeconds;

            writer.Write(playlistLength);
            writer.Write(numIndies);
            writer.Write(flag1);
            writer.Write(flag2);
            writer.Write(tmp);
            writer.Write(podcastsflag);
            writer.Write(unknownValue);
            writer.Write(size);
        }
    }
}
