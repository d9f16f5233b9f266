/*
 * Chunk holding a list of DataObject entries plus a flags word. The header carries the entry count
 * and the flags, and reading uses that count to read child chunks. Writing buffers the entries
 * first so the byte total is known before the header is written.
 */
using App.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
    internal sealed class RecordBlock : Chunk
    {
        protected int ItemCount;
        private int flags;
        private List<DataObject> entries = new List<DataObject>();
        public RecordBlock()
        {
        }
        public override string Tag
        {
            get
            {
                return StringTable.ReadString(9401);
            }
        }
        public int Flags
        {
            get
            {
                return this.flags;
            }
            set
            {
                this.flags = value;
            }
        }
        public List<DataObject> Entries
        {
            get
            {
                return this.entries;
            }
        }
        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);
            // The ItemCount here comes from the header. Chunks that are not DataObjects are
            // dropped, and a seekable stream that ends early cuts the list short.
            for (int i = 0; i < this.ItemCount && (!reader.BaseStream.CanSeek || reader.BaseStream.Position < reader.BaseStream.Length); i++)
            {
                DataObject item = Chunk.ReadChunk(reader) as DataObject;
                if (item != null)
                {
                    this.entries.Add(item);
                }
            }
        }
        protected override void ReadHeaderFields(BinaryReader reader)
        {
            base.ReadHeaderFields(reader);
            // This read order, count then flags, matches the order WriteHeaderFields writes them.
            this.ItemCount = reader.ReadInt32();
            this.flags = reader.ReadInt32();
        }
        protected override void WriteTo(BinaryWriter writer)
        {
            using (BinaryWriter body = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < this.entries.Count; i++)
                {
                    body.Write(Chunk.ToBytes(this.entries[i]));
                }
                if (this.headerLength <= 0)
                {
                    this.headerLength = 88;
                }
                // totalLength is the body bytes plus the header. For example, entries of 20 and 30
                // bytes with the default 88-byte header give 138.
                this.totalLength = ((int) body.BaseStream.Length) + this.headerLength;
                base.WriteTo(writer);
                writer.Write(((MemoryStream) body.BaseStream).ToArray());
            }
        }
        protected override void WriteHeaderFields(BinaryWriter writer)
        {
            base.WriteHeaderFields(writer);
            // ItemCount is refreshed from entries, so the written count matches the entries that
            // WriteTo appends even if the list changed after reading.
            this.ItemCount = this.entries.Count;
            writer.Write(this.ItemCount);
            writer.Write(this.flags);
        }
    }
}
