/*
 * Reads and writes a group chunk whose children are RecordBlocks. Reading takes the base header,
 * then reads up to totalLength child chunks and keeps only those that are RecordBlocks. Writing
 * serializes the children into a memory buffer first, then writes the header, then appends the
 * buffered bytes after it.
 */
using App.Data;
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
    internal sealed class BlockCollection : GroupBase
    {
        protected List<RecordBlock> BlockItems = new List<RecordBlock>();
        public BlockCollection()
        {
        }
        public override string Tag
        {
            get
            {
                return StringTable.ReadString(9365);
            }
        }
        public List<RecordBlock> Blocks
        {
            get
            {
                return this.BlockItems;
            }
        }
        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);
            // Here totalLength is a child count, not a byte count, since WriteTo sets it to
            // BlockItems.Count. On a seekable stream the loop also stops at end of stream, and a
            // chunk of another type still uses up one iteration.
            for (int i = 0; i < this.totalLength && (!reader.BaseStream.CanSeek || reader.BaseStream.Position < reader.BaseStream.Length); i++)
            {
                RecordBlock item = Chunk.ReadChunk(reader) as RecordBlock;
                if (item != null)
                {
                    this.BlockItems.Add(item);
                }
            }
        }
        protected override void WriteTo(BinaryWriter writer)
        {
            using (BinaryWriter body = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < this.BlockItems.Count; i++)
                {
                    body.Write(Chunk.ToBytes(this.BlockItems[i]));
                }
                // A zero or negative header length falls back to 92 before the header is written.
                if (this.headerLength <= 0)
                {
                    this.headerLength = 92;
                }
                this.totalLength = this.BlockItems.Count;
                base.WriteTo(writer);
                writer.Write(((MemoryStream) body.BaseStream).ToArray());
            }
        }
    }
}
