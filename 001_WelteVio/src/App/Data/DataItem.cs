using System.IO;

namespace App.Data
{
    /// <summary>
    /// DataItem is the base class for the items held by data objects.
    /// </summary>
    unsafe internal abstract class DataItem
    {
        /// <summary>
        /// Read the item from stream.
        /// </summary>
        /// <param name="reader">The input stream.</param>
        protected abstract void ReadFrom(BinaryReader reader);
        /// <summary>
        /// Write the item to stream.
        /// </summary>
        /// <param name="writer">The output stream.</param>
        protected abstract void WriteTo(BinaryWriter writer);

        /// <summary>
        /// Create the item that matches the data object type, and also read the stream content
        /// of that item.
        /// </summary>
        /// <param name="type">The type of the data object.</param>
        /// <param name="reader">A BinaryReader object.</param>
        /// <returns>DataItem object, or null if the type has no item.</returns>
        public static DataItem ReadItem(DataObject.DataObjectType type, BinaryReader reader)
        {
            DataItem res;
            switch (type)
            {
                case DataObject.DataObjectType.AlbumInAlbumList:
                case DataObject.DataObjectType.ArtistInAlbumList:
                case DataObject.DataObjectType.ArtistSortInAlbumList:
                case DataObject.DataObjectType.TVShowInAlbumList:
                case DataObject.DataObjectType.Title:
                case DataObject.DataObjectType.Location:
                case DataObject.DataObjectType.Album:
                case DataObject.DataObjectType.Artist:
                case DataObject.DataObjectType.Genre:
                case DataObject.DataObjectType.Filetype:
                case DataObject.DataObjectType.EQSetting:
                case DataObject.DataObjectType.Comment:
                case DataObject.DataObjectType.Category:
                case DataObject.DataObjectType.Composer:
                case DataObject.DataObjectType.Grouping:
                case DataObject.DataObjectType.Description:
                case DataObject.DataObjectType.TVShow:
                case DataObject.DataObjectType.AlbumArtist:
                case DataObject.DataObjectType.ArtistSort:
                case DataObject.DataObjectType.TitleSort:
                case DataObject.DataObjectType.AlbumSort:
                case DataObject.DataObjectType.AlbumArtistSort:
                case DataObject.DataObjectType.ComposerSort:
                case DataObject.DataObjectType.TVShowSort:
                        res = new StringBlock();
                        res.ReadFrom(reader);
                        break;

                case DataObject.DataObjectType.PlaylistItemPosition:
                        res = new PlaylistPosition();
                        res.ReadFrom(reader);
                        break;

                default:
                        res = null;
                        break;
            }

            return res;
        }

        /// <summary>
        /// Write the current item to a stream.
        /// </summary>
        /// <param name="datastructureobj">The input data object.</param>
        /// <returns>Return the written data.</returns>
        internal static byte[] ToBytes(DataItem datastructureobj)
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
