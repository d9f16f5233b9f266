/*
 * Carries one track's data through a sync: a MediaItem reference, an id, the track's path in the
 * library and on the device, a Notice, artwork as a stream with its own id, TrackMetadata and a
 * string-keyed dictionary. Each property reads and writes its field directly with no checks, so
 * any value, null included, is accepted.
 */
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
    public sealed class MediaItem2
    {
        private MediaItem track;
        private long id;
        private string pathInLibrary;
        private string filePathOnDevice;
        private Notice dataClass;
        private System.IO.Stream artwork;
        private TrackMetadata metadata;
        private System.Collections.Generic.Dictionary<string, object> operation;
        private long artworkId;

        public MediaItem Track
        {
            get { return track; }
            set { track = value; }
        }

        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        public string PathInLibrary
        {
            get { return pathInLibrary; }
            set { pathInLibrary = value; }
        }

        public string FilePathOnDevice
        {
            get { return filePathOnDevice; }
            set { filePathOnDevice = value; }
        }

        public Notice DataClass
        {
            get { return dataClass; }
            set { dataClass = value; }
        }

        /// <summary>
        /// Only a reference is held; nothing here opens, reads or disposes the stream.
        /// </summary>
        public System.IO.Stream Artwork
        {
            get { return artwork; }
            set { artwork = value; }
        }

        public TrackMetadata Metadata
        {
            get { return metadata; }
            set { metadata = value; }
        }

        public System.Collections.Generic.Dictionary<string, object> Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        public long ArtworkId
        {
            get { return artworkId; }
            set { artworkId = value; }
        }
    }
}
