/*
 * Collects RawPayload children from a group chunk when reading. After the base header it reads up
 * to totalLength chunks and drops any that are not RawPayloads.
 */
using App.Data;
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
    internal sealed class PayloadList : GroupBase
    {
        protected List<RawPayload> PayloadItems = new List<RawPayload>();
        public PayloadList()
        {
        }
        public override string Tag
        {
            get
            {
                return StringTable.ReadString(9374);
            }
        }
        public List<RawPayload> Payloads
        {
            get
            {
                return this.PayloadItems;
            }
        }
        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);
            // The loop stops early once a seekable stream is exhausted, so a count larger than the
            // data gives fewer payloads instead of reading past the end.
            for (int i = 0; i < this.totalLength && (!reader.BaseStream.CanSeek || reader.BaseStream.Position < reader.BaseStream.Length); i++)
            {
                RawPayload item = Chunk.ReadChunk(reader) as RawPayload;
                if (item != null)
                {
                    this.PayloadItems.Add(item);
                }
            }
        }
    }
}
