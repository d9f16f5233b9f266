using System;
using System.IO;

namespace App.Data
{
    unsafe internal abstract class Chunk  
    {
        protected long headerOffset;
        protected int headerLength;
        protected int totalLength;
        protected byte[] remainder;

        /// <summary>
        /// The tag of the chunk.
        /// </summary>
        public abstract string Tag
        {
            get;
        }

        /// <summary>
        /// Read the chunk from the stream; the tag has already been read.
        /// </summary>
        /// <param name="reader">The input stream.</param>
        protected virtual void ReadFrom(BinaryReader reader)
        {
            headerOffset = reader.BaseStream.Position - 4;

            ReadHeaderFields(reader);
            ReadRemainder(reader);
        }

        /// <summary>
        /// Read the header length and the total length of the chunk.
        /// </summary>
        /// <param name="reader">The input stream.</param>
        protected virtual void ReadHeaderFields(BinaryReader reader)
        {
            headerLength = reader.ReadInt32();
            totalLength = reader.ReadInt32();
        }

        /// <summary>
        /// Read the rest data to the end of the header.
        /// </summary>
        /// <param name="reader">The input stream.</param>
        protected void ReadRemainder(BinaryReader reader)
        {
            long currentID = reader.BaseStream.Position - headerOffset;

            remainder = reader.ReadBytes(headerLength - (int)currentID);
        }

        /// <summary>
        /// All of the chunks use this function to read stream data.
        /// </summary>
        /// <param name="reader">The input stream.</param>
        /// <returns>A object corresponding to the chunk tag.</returns>
        protected static Chunk ReadChunk(BinaryReader reader)
        {
            Chunk res;
            string tag = new string(reader.ReadChars(4));

            if (tag == StringTable.ReadString(9347))
                res = new ListBlock();
            else if (tag == StringTable.ReadString(9356))
                res = new BlockContainer();
            else if (tag == StringTable.ReadString(9365))
                res = new BlockCollection();
            else if (tag == StringTable.ReadString(9374))
                res = new PayloadList();
            else if (tag == StringTable.ReadString(9383))
                res = new RecordContainer();
            else if (tag == StringTable.ReadString(9392))
                res = new TrackRecord();
            else if (tag == StringTable.ReadString(9401))
                res = new RecordBlock();
            else if (tag == StringTable.ReadString(9410))
                res = new RawPayload();
            else if (tag == StringTable.ReadString(9419))
                res = new TrackBlock();
            else if (tag == StringTable.ReadString(9428))
                res = new ListChunk();
            else if (tag == StringTable.ReadString(9437))
                res = new DataObject();
            else if (tag == StringTable.ReadString(9446))
                res = new ArtworkListChunk();
            else if (tag.StartsWith(StringTable.ReadString(9455)))
                res = new RecordContainer2(tag);
            else
                res = new BinaryBlob(tag);

            res.ReadFrom(reader);

            return res;
        }

        /// <summary>
        /// Write the current chunk to a stream.
        /// </summary>
        /// <param name="writer">The stream to write.</param>
        protected virtual void WriteTo(BinaryWriter writer)
        {
            headerOffset = writer.BaseStream.Position;

            writer.Write(Tag.ToCharArray());
            WriteHeaderFields(writer);
            WriteRemainder(writer);
        }

        /// <summary>
        /// Write the header length and the total length of the chunk.
        /// </summary>
        /// <param name="writer">The output stream.</param>
        protected virtual void WriteHeaderFields(BinaryWriter writer)
        {
            writer.Write(headerLength);
            writer.Write(totalLength);
        }

        /// <summary>
        /// Write the rest data of the header to the stream, padded with zeros to the header length.
        /// </summary>
        /// <param name="writer">The output stream.</param>
        protected void WriteRemainder(BinaryWriter writer)
        {
            long currenpos = writer.BaseStream.Position - headerOffset;
            long restlen = headerLength - currenpos;

            if (remainder == null)
            {
                remainder = new byte[restlen];
                writer.Write(remainder);
            }
            else
            {
                if (remainder.Length >= restlen)
                {
                    writer.Write(remainder, 0, (int)restlen);
                }
                else
                {
                    writer.Write(remainder, 0, remainder.Length);
                    writer.Write(new byte[restlen - remainder.Length]);
                }
            }
        }

        /// <summary>
        /// Write a chunk to a byte array.
        /// </summary>
        /// <param name="datastructureobj">Chunk object.</param>
        /// <returns>Return the written data.</returns>
        protected static byte[] ToBytes(Chunk datastructureobj)
        {
            BinaryWriter writer = new BinaryWriter(new MemoryStream());

            try
            {
                datastructureobj.WriteTo(writer);

                return ((MemoryStream)writer.BaseStream).ToArray();
            }
            finally
            {
                if (writer != null) writer.Dispose();
            }
        }
    }
}
