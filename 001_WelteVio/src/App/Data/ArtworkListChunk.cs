/*
 * Parses and rewrites a chunk that holds a list of data objects and a maximum artwork id. Reading
 * checks the four-character tag, lets the base class record the header offset and lengths, reads
 * the item count and the id, then reads that many child chunks. Writing recomputes the count from
 * the items held.
 */
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
    internal sealed class ArtworkListChunk : Chunk
    {
        protected int itemCount;
        private uint maxArtworkId;

        public uint MaxArtworkId
        {
            get { return maxArtworkId; }
            internal set { maxArtworkId = value; }
        }

        public override string Tag
        {
            get { return StringTable.ReadString(9446); }
        }

        public List<DataObject> Items
        {
            get { return mlchildren; }
        }
        private List<DataObject> mlchildren = new List<DataObject>();

        public static ArtworkListChunk ReadArtworkList(BinaryReader reader, bool ignore)
        {
            ArtworkListChunk res;
            char[] tag = reader.ReadChars(4);
            if (!CharArrayHelper.CharsEqual(tag, StringTable.ReadString(9446)))
            {
                res = null;
            }
            else
            {
                // When ignore is true, the tag is still consumed, but nothing further is read and
                // null is returned.
                res = ignore ? null : new ArtworkListChunk();
                if (res != null)
                    res.ReadFrom(reader);
            }
            return res;
        }

        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);

            for (int i = 0; i < itemCount; i++)
            {
                // Child chunks of any type other than DataObject are read and then dropped, so
                // Items can hold fewer than itemCount entries.
                DataObject item = Chunk.ReadChunk(reader) as DataObject;
                if (item != null)
                    mlchildren.Add(item);
            }
        }

        protected override void ReadHeaderFields(BinaryReader reader)
        {
            base.ReadHeaderFields(reader);
            itemCount = reader.ReadInt32();
            // Seeks to absolute offset 28 of the stream, not relative to headerOffset;
            // UpdateMaxArtworkId writes the id at the same place.
            long nextPosition = reader.BaseStream.Seek(28, SeekOrigin.Begin);
            MaxArtworkId = reader.ReadUInt32();
        }

        internal void UpdateMaxArtworkId(BinaryWriter writer)
        {
            if (writer == null)
            {
                return;
            }
            writer.Seek(28, SeekOrigin.Begin);
            writer.Write(MaxArtworkId);
        }

        protected override void WriteHeaderFields(BinaryWriter writer)
        {
            base.WriteHeaderFields(writer);
            itemCount = mlchildren.Count;

            writer.Write(itemCount);
        }
    }
}
