/*
 * Groups chunks of any kind under a caller-given tag, and uses totalLength to store the number of
 * child chunks rather than bytes. Reading parses that many chunks into Records in order. Writing
 * serializes each record to a memory buffer, then sets the header length and count. It then writes
 * the group header through the base class and appends the buffered children.
 */
namespace App.Data
{
    using System.Collections.Generic;
    using System.IO;

    internal sealed class RecordContainer2 : GroupBase
    {
        private readonly string tag;
        private List<Chunk> records = new List<Chunk>();

        public RecordContainer2(string tag)
        {
            this.tag = tag;
        }

        protected override void WriteTo(BinaryWriter writer)
        {
            using (BinaryWriter memoryWriter = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < this.records.Count; i = checked(i + 1))
                {
                    memoryWriter.Write(Chunk.ToBytes(this.records[i]));
                }
                if (this.headerLength <= 0)
                {
                    // Without a stored header length, this uses 12 plus the remainder's length, so
                    // 8 remainder bytes give 20.
                    this.headerLength = (this.remainder == null) ? 12 : checked(this.remainder.Length + 12);
                }
                this.totalLength = this.records.Count;
                base.WriteTo(writer);
                writer.Write(((MemoryStream) memoryWriter.BaseStream).ToArray());
            }
        }

        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);
            for (int i = 0; i < this.totalLength; i = checked(i + 1))
            {
                // Every chunk is kept whatever its type, unlike BlockContainer's TrackRecord
                // filter.
                this.records.Add(Chunk.ReadChunk(reader));
            }
        }

        public override string Tag
        {
            get
            {
                return this.tag;
            }
        }

        public List<Chunk> Records
        {
            get
            {
                return this.records;
            }
        }
    }
}
