/*
 * Reads and writes a 20-byte playlist record: a 32-bit position followed by 16 bytes that are
 * carried through unchanged.
 */
using System.IO;

namespace App.Data
{
    internal sealed class PlaylistPosition : DataItem
    {
        private int position;
        /// <summary>
        /// The position of the item in the playlist.
        /// </summary>
        public int Position
        {
            get { return position; }
            set { position = value; }
        }

        private byte[] unknown;

        protected override void ReadFrom(BinaryReader reader)
        {
            position = reader.ReadInt32();
            unknown = reader.ReadBytes(16);
        }

        protected override void WriteTo(BinaryWriter writer)
        {
            // An item that was never read writes 16 zero bytes, keeping the record at 20 bytes.
            if (unknown == null)
                unknown = new byte[16];

            writer.Write(position);
            writer.Write(unknown);
        }
    }
}
