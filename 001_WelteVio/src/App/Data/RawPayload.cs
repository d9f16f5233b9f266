/*
 * Leaf chunk whose header adds an item count and a revision. Its body is kept as raw bytes, and
 * the number of bytes is totalLength minus headerLength.
 */
using App.Data;
using System.IO;

namespace App.Data
{
    internal sealed class RawPayload : Chunk
    {
        protected int ItemCount;
        private int revision;
        private byte[] data;
        public RawPayload()
        {
        }
        public override string Tag
        {
            get
            {
                return StringTable.ReadString(9410);
            }
        }
        public int Revision
        {
            get
            {
                return this.revision;
            }
        }
        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);
            int count = (int) (this.totalLength - this.headerLength);
            // On a seekable stream the length is clamped to the bytes left. For example,
            // totalLength 100 and headerLength 88 ask for 12 bytes, but if only 5 remain, 5 are
            // read.
            if (count > 0 && reader.BaseStream.CanSeek)
            {
                long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
                if (remaining < count)
                {
                    count = remaining > 0 ? (int) remaining : 0;
                }
            }
            this.data = reader.ReadBytes(count);
        }
        protected override void ReadHeaderFields(BinaryReader reader)
        {
            // The base fields come first, then the item count, then the revision.
            base.ReadHeaderFields(reader);
            this.ItemCount = reader.ReadInt32();
            this.revision = reader.ReadInt32();
        }
    }
}
