/*
 * Parses and rebuilds a list header chunk whose body is either one nested group chunk or an opaque
 * byte run, depending on the type code in its header. ReadHeaderFields stores the raw code and
 * maps it to ListBlockType, and ReadFrom then uses that type to choose how to read the body. On
 * writing, WriteTo serializes the body first so the total length is known before the base header
 * is written, and WriteHeaderFields puts the type code back.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace App.Data
{
    /// <summary>
    /// Header for a List of Blocks
    /// </summary>
    internal sealed class ListBlock : Chunk
    {
        #region Enums

        /// <summary>
        /// ListBlock type
        /// </summary>
        public enum ListBlockType : int
        {
            Unknown = 0,
            Tracks = 1,
            Playlists = 2,
            Playlists2 = 3,
            Albums = 4,
            SmartPlaylists = 5,
            Artists = 7,
            Artists2 = 8,
        }

        #endregion

        #region Fields

        /// <summary>
        /// Raw type code as read, kept even when it is not a defined ListBlockType so it can be
        /// written back unchanged.
        /// </summary>
        private int _int0;
        protected ListBlockType listType;
        protected GroupBase items;
        protected byte[] rawData;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public ListBlock()
        {
        }
        #endregion

        #region Properties

        public override string Tag
        {
            get { return StringTable.ReadString(9347); }
        }

        public ListBlockType ObjectType
        {
            get { return listType; }
        }

        public GroupBase Items
        {
            get { return items; }
        }

        #endregion

        #region Overrides of Chunk

        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);

            // For these four types the body is one nested chunk, which must be a GroupBase or the
            // cast throws.
            if (listType == ListBlockType.Tracks || listType == ListBlockType.Albums ||
                listType == ListBlockType.Playlists || listType == ListBlockType.Playlists2)
            {
                items = (GroupBase)Chunk.ReadChunk(reader);
                return;
            }

            // Any other type keeps the body as raw bytes: for example, totalLength 200 with
            // headerLength 96 keeps 104 bytes.
            rawData = reader.ReadBytes(totalLength - headerLength);
        }

        protected override void ReadHeaderFields(BinaryReader reader)
        {
            base.ReadHeaderFields(reader);

            _int0 = reader.ReadInt32();
            // A code such as 6, which is not in the enum, gives Unknown while _int0 still holds 6.
            if (Enum.IsDefined(typeof(ListBlockType), _int0))
                listType = (ListBlockType)_int0;
            else
                listType = ListBlockType.Unknown;
        }

        protected override void WriteTo(BinaryWriter writer)
        {
            byte[] data;

            if (listType == ListBlockType.Tracks || listType == ListBlockType.Albums ||
                listType == ListBlockType.Playlists || listType == ListBlockType.Playlists2)
                data = Chunk.ToBytes(items);
            else
                data = rawData;

            // A block that was not read from a stream has no header length yet, so 96 is used.
            if (headerLength <= 0)
                headerLength = 96;

            totalLength = data.Length + headerLength;

            base.WriteTo(writer);

            writer.Write(data);
        }

        protected override void WriteHeaderFields(BinaryWriter writer)
        {
            base.WriteHeaderFields(writer);

            // Unknown leaves _int0 untouched, so an unrecognized code read earlier is written back
            // as it was.
            if (listType != ListBlockType.Unknown)
                _int0 = (int)listType;

            writer.Write(_int0);
        }

        #endregion
    }
}
