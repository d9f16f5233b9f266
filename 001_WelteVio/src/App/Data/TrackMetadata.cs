using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TagLib;
using Common.WinInterop;
using Common.WinInterop.Imaging;
using WelteVio.Media;

namespace App.Data {
    /// <summary>
    /// Holds a track's tag information and metadata, filled from a tag file
    /// and/or from a previously known instance.
    /// </summary>
    public sealed class TrackMetadata
    {
        /// <summary>
        /// Property describing the track's title, like it is displayed to the end user.
        /// </summary>
        public string Title {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Property describing the track's album title, like it is displayed to the end user.
        /// </summary>
        public string Album {
            get { return album; }
            set { album = value; }
        }

        /// <summary>
        /// Property describing the track's artist, like it is displayed to the end user.
        /// </summary>
        public string Artist {
            get { return artist; }
            set { artist = value; }
        }

        /// <summary>
        /// Property describing the track's genre, like it is displayed to the end user.
        /// </summary>
        public string Genre {
            get { return genre; }
            set { genre = value; }
        }

        /// <summary>
        /// Property describing the track's composer, like it is displayed to the end user.
        /// </summary>
        public string Composer {
            get { return composer; }
            set { composer = value; }
        }

        /// <summary>
        /// Property describing the track's album artist, like it is displayed to the end user.
        /// </summary>
        public string AlbumArtist {
            get { return albumArtist; }
            set { albumArtist = value; }
        }

        public string TitleSort {
            get { return titleSort; }
            set { titleSort = value; }
        }

        public string AlbumSort {
            get { return albumSort; }
            set { albumSort = value; }
        }

        public string ArtistSort {
            get { return artistSort; }
            set { artistSort = value; }
        }

        public string ComposerSort {
            get { return composerSort; }
            set { composerSort = value; }
        }

        public string AlbumArtistSort {
            get { return albumArtistSort; }
            set { albumArtistSort = value; }
        }

        /// <summary>
        /// Property describing the track's album year, like it is displayed to the end user.
        /// </summary>
        public uint Year {
            get { return year; }
            set { year = value; }
        }

        public string Comment {
            get { return comment; }
            set { comment = value; }
        }

        public TimeSpan Duration {
            get { return duration; }
            set { duration = value; }
        }

        public uint Track {
            get { return track; }
            set { track = value; }
        }

        public uint TrackCount {
            get { return trackCount; }
            set { trackCount = value; }
        }

        public uint Disc {
            get { return disc; }
            set { disc = value; }
        }

        public uint DiscCount {
            get { return discCount; }
            set { discCount = value; }
        }

        public DateTime Timestamp {
            get { return timestamp; }
            set { timestamp = value; }
        }

        public Int32 Channels {
            get { return channels; }
            set { channels = value; }
        }

        public Int32 Bitrate {
            get { return bitrate; }
            set { bitrate = value; }
        }

        public Int32 SampleRate {
            get { return sampleRate; }
            set { sampleRate = value; }
        }

        public UInt64 SampleCount {
            get { return sampleCount; }
            set { sampleCount = value; }
        }

        /// <summary>
        /// Property describing the track's name as a TV Show video.
        /// </summary>
        public string TvShowName {
            get { return tvShowName; }
            set { tvShowName = value; }
        }

        /// <summary>
        /// Property describing the track's name as a TV Show video season number.
        /// </summary>
        public Int32? TvShowSeason {
            get { return tvShowSeason; }
            set { tvShowSeason = value; }
        }

        /// <summary>
        /// Property describing the track's name as a TV Show video episode number.
        /// </summary>
        public Int32? TvShowSeries
        {
            get { return tvShowSeries; }
            set { tvShowSeries = value; }
        }

        public Int64 Size {
            get { return size; }
            set { size = value; }
        }

        public string Extension {
            get { return extension; }
            set { extension = value; }
        }

        public TracksSectionType MediaType {
            get { return mediaType; }
            set { mediaType = value; }
        }

        public bool? IsVideo {
            get { return isVideo; }
            set { isVideo = value; }
        }

        public string MimeType {
            get { return mimeType; }
            set { mimeType = value; }
        }

        public List<Stream> Pictures {
            get { return pictures; }
            set { pictures = value; }
        }

        #region Private fields

        private TrackMetadata source;
        private TagLib.File file;

        private string title;
        private string album;
        private string artist;
        private string genre;
        private string composer;
        private string albumArtist;
        private string titleSort; // Title sort
        private string albumSort; // album sort
        private string artistSort; // artist sort
        private string composerSort; // compo sort
        private string albumArtistSort; // album artist sort
        private UInt32 year;
        private string comment;
        private UInt32 track;
        private UInt32 trackCount;
        private UInt32 disc;
        private UInt32 discCount;
        private TimeSpan duration = TimeSpan.Zero;
        private DateTime timestamp = DateTime.Now;
        private Int32 channels;
        private Int32 bitrate;
        private Int32 sampleRate;
        private UInt64 sampleCount;
        private Int64 size;
        private string extension;
        private TracksSectionType mediaType;
        private bool? isVideo;
        private string mimeType;
        private string tvShowName;
        private Int32? tvShowSeason;
        private Int32? tvShowSeries;
        private List<Stream> pictures = new List<Stream>();

        #endregion

        public TrackMetadata()
            : this(null)
        {
        }
        
        public TrackMetadata(TagLib.File file)
            : this(null, file)
        {
        }

        public TrackMetadata(TrackMetadata source, TagLib.File file)
        {
            this.source = source;
            this.file = file;

            if (file != null) {
                if (source == null) {
                    source = new TrackMetadata();
                }
                
                StringType encoding = file.Tag.StringsEncoding;
                string tagTitle = FilterTagValue(file.Tag.Title, encoding);
                string tagTitleSort = FilterTagValue(file.Tag.TitleSort, encoding);
                string tagAlbum = FilterTagValue(file.Tag.Album, encoding);
                string tagAlbumSort = FilterTagValue(file.Tag.AlbumSort, encoding);
                string tagArtist = FilterTagValue(file.Tag.FirstPerformer, encoding);
                string tagArtistSort = FilterTagValue(file.Tag.FirstPerformerSort, encoding);
                string tagAlbumArtist = FilterTagValue(file.Tag.FirstAlbumArtist,encoding);
                string tagAlbumArtistSort = FilterTagValue(file.Tag.FirstAlbumArtistSort, encoding);
                string tagComposer = FilterTagValue(file.Tag.FirstComposer, encoding);
                string tagComposerSort = FilterTagValue(file.Tag.FirstComposerSort, encoding);
                string tagGenre = FilterTagValue(file.Tag.FirstGenre, encoding);
                string tagComment = FilterTagValue(file.Tag.Comment, encoding);


                title = source.title ?? tagTitle;
                titleSort = ChooseSortValue(source.title, source.titleSort, tagTitle, tagTitleSort);
                album = source.album ?? tagAlbum;
                albumSort = ChooseSortValue(source.album, source.albumSort, tagAlbum, tagAlbumSort);
                artist = source.artist ?? tagArtist;
                artistSort = ChooseSortValue(source.artist, source.artistSort , tagArtist, tagArtistSort);
                albumArtist = source.albumArtist ?? tagAlbumArtist;
                albumArtistSort = ChooseSortValue(source.albumArtist, source.albumArtistSort, tagAlbumArtist, tagAlbumArtistSort);
                if (string.IsNullOrEmpty(artist)) {
                    artist = albumArtist;
                    artistSort = albumArtistSort;
                } else if (string.IsNullOrEmpty(AlbumArtist)) {
                    albumArtist = artist;
                    albumArtistSort = artistSort;
                }
                composer = source.composer ?? tagComposer;
                composerSort = ChooseSortValue(source.composer, source.composerSort, tagComposer, tagComposerSort);
                genre = source.genre ?? tagGenre;
                comment = source.comment ?? tagComment;
                year = source.year == 0 ? file.Tag.Year : source.year;
                duration = source.duration > TimeSpan.Zero ? source.duration : file.Properties.Duration;
                track = source.track > 0 ? source.track : file.Tag.Track;
                trackCount = source.trackCount > 0 ? source.trackCount  : file.Tag.TrackCount;
                disc = source.disc > 0 ? source.disc : file.Tag.Disc;
                discCount = source.discCount > 0? source.discCount : file.Tag.DiscCount;
                timestamp = source.timestamp;
                channels = source.channels > 0 ? source.channels: file.Properties.AudioChannels;
                bitrate = source.bitrate > 0 ? source.bitrate : file.Properties.AudioBitrate;
                sampleRate = source.sampleRate > 0 ? source.sampleRate : file.Properties.AudioSampleRate;
                sampleCount = source.sampleCount > 0 ? source.sampleCount : (ulong)(duration.TotalSeconds * SampleRate);
                size = source.size;
                extension = string.IsNullOrEmpty(source.extension) ? Path.GetExtension(file.Name) : source.extension;
                mediaType = source.mediaType != TracksSectionType.Unknown ? source.mediaType : String.IsNullOrEmpty(extension)? TracksSectionType.Unknown : MediaLibraryUtil.ParseSectionTypeWithFlags(extension, out _, out _);
                isVideo = source.isVideo ?? DetermineIsVideo(mediaType, file.Properties.MediaTypes, extension);
                mimeType = string.IsNullOrEmpty(source.mimeType) ? MediaLibraryUtil.GetSectionKeyword(extension) : source.mimeType;
                pictures.AddRange(source.pictures);

                if (file.Tag.Pictures != null) {
                    for (int i = 0; i < file.Tag.Pictures.Length; i++) {
                        MemoryStream memoryStream = PresentationImageHelper.Convert(file.Tag.Pictures[i].Data.Data, KnownPresentaionImageFormats.Jpeg);
                        if (memoryStream != null) {
                            pictures.Add(memoryStream);
                        }
                    }
                }
            } else if (source != null) {
                title = source.title;
                titleSort = source.titleSort;
                album = source.album;
                albumSort = source.albumSort;
                artist = source.artist;
                artistSort = source.artistSort;
                albumArtist = source.albumArtist;
                albumArtistSort = source.albumArtistSort;
                composer = source.composer;
                composerSort = source.composerSort;
                genre = source.genre;
                comment = source.comment;
                year = source.year;
                duration = source.duration;
                track = source.track;
                trackCount = source.trackCount;
                disc = source.disc;
                discCount = source.discCount;
                timestamp = source.timestamp;
                channels = source.channels;
                bitrate = source.bitrate;
                sampleRate = source.sampleRate;
                sampleCount = source.sampleCount;
                size = source.size;
                extension = source.extension;
                mediaType = source.mediaType;
                isVideo = source.isVideo;
                mimeType = source.mimeType;
                pictures = source.pictures;
            }
        }

        /// <summary>
        /// Returns <paramref name="value"/> if it is not empty and at least 5 percent of it
        /// is alphanumeric character data. Otherwise null is returned.
        /// </summary>
        private string FilterTagValue(string value, StringType encoding) {
            if (string.IsNullOrEmpty(value))
                return null;

            double alphaNumericPercentage =  ByteVector.GetAlphaNumericPercentage(value, false);

            if(alphaNumericPercentage < 5)
                return null;

            return value;
        }

        /// <summary>
        /// Returns false if <paramref name="sectionType"/> is an audio kind and true if it is a video kind.
        /// Otherwise, if <paramref name="mediaTypes"/> is known, returns whether it holds video;
        /// else evaluates the section type of <paramref name="extension"/>.
        /// </summary>
        /// <param name="sectionType"></param>
        /// <param name="mediaTypes"></param>
        /// <param name="extension"></param>
        private static bool DetermineIsVideo(TracksSectionType sectionType, MediaTypes mediaTypes, string extension) {
            bool firstFlag, secondFlag;
            switch (sectionType) {
                case TracksSectionType.Audio:
                case TracksSectionType.Book:
                case TracksSectionType.Audiobook:
                case TracksSectionType.Ringtone:
                case TracksSectionType.VoiceMemo:
                    return false;
                case TracksSectionType.Video:
                case TracksSectionType.HomeVideos:
                case TracksSectionType.TVShow:
                    return true;
                default:
                    if (mediaTypes != MediaTypes.None) {
                        return !((mediaTypes & MediaTypes.Video) == MediaTypes.None);
                    } else {
                        TracksSectionType extensionType = MediaLibraryUtil.ParseSectionTypeWithFlags(extension, out firstFlag, out secondFlag);
                        return extensionType == TracksSectionType.Video || extensionType == TracksSectionType.HomeVideos;
                    }
            }
        }

        /// <summary>
        /// Returns <paramref name="currentSort"/> if set. Otherwise, when <paramref name="currentValue"/> is set,
        /// returns <paramref name="tagSort"/> if <paramref name="currentValue"/> equals <paramref name="tagValue"/>
        /// and <paramref name="tagSort"/> is set, else the sort name made from <paramref name="currentValue"/>.
        /// Otherwise returns <paramref name="tagSort"/> if set, else the sort name made from
        /// <paramref name="tagValue"/>, and null if all arguments are empty.
        /// </summary>
        /// <param name="currentValue"></param>
        /// <param name="currentSort"></param>
        /// <param name="tagValue"></param>
        /// <param name="tagSort"></param>
        private string ChooseSortValue(string currentValue, string currentSort, string tagValue, string tagSort) {
            if (!string.IsNullOrEmpty(currentSort)) {
                return currentSort;
            } else if (!string.IsNullOrEmpty(currentValue)) {
                if (currentValue == tagValue) {
                    if (!string.IsNullOrEmpty(tagSort)) {
                        return tagSort;
                    }
                }
                return MakeSortName(currentValue);
            } else if (!string.IsNullOrEmpty(tagSort)) {
                return tagSort;
            } else if (!string.IsNullOrEmpty(tagValue)) {
                return MakeSortName(tagValue);
            } else {
                return null;
            }
        }

        private string MakeSortName(string value) {
            if (value.StartsWith(StringTable.ReadString(17093), StringComparison.OrdinalIgnoreCase)) {
                return string.Format(StringTable.ReadString(17102), value.Substring(4), value.Substring(0, 3));
            } else if (value.StartsWith(StringTable.ReadString(17119), StringComparison.OrdinalIgnoreCase)) {
                return string.Format(StringTable.ReadString(17102), value.Substring(2), value.Substring(0, 1));
            } else return value;
        }

        /// <summary>
        /// Ensures that the title, album, artist, album artist and composer sorting names
        /// are derived from their values where they are empty.
        /// </summary>
        public void FillSortFields() {
            EnsureSortValue(ref titleSort, title);
            EnsureSortValue(ref albumSort, album);
            EnsureSortValue(ref artistSort, artist);
            EnsureSortValue(ref albumArtistSort, albumArtist);
            EnsureSortValue(ref composerSort, composer);
        }

        private void EnsureSortValue(ref string sortValue, string value) {
            if (string.IsNullOrEmpty(sortValue)) {
                if (!string.IsNullOrEmpty(value)) {
                    sortValue = MakeSortName(value);
                }
            }
        }

        /// <summary>
        /// Ensures that the track section type, the video flag and the MIME type
        /// are all evaluated if not done so earlier.
        /// </summary>
        public void ResolveMissingInfo() {
            if(mediaType == TracksSectionType.Unknown) {
                if (!string.IsNullOrEmpty(extension)) {
                    mediaType = MediaLibraryUtil.ParseSectionTypeWithFlags(extension, out _, out _);
                }
            }

            if (isVideo == null) {
                isVideo = DetermineIsVideo(mediaType, MediaTypes.None, extension);
            }

            if (string.IsNullOrEmpty(mimeType)) {
                mimeType = MediaLibraryUtil.GetSectionKeyword(extension);
            }
        }

        /// <summary>
        /// For setting the title of this media file wrapper and determining the sorttitle.
        /// Removes metadata previously set for title.
        /// </summary>
        /// <param name="value">The new title to set to the file wrapper represents</param>
        public void SetTitle(string value) {
            title = value;
            titleSort = null;
            EnsureSortValue(ref titleSort, title);
        }

        /// <summary>
        /// For setting the album title of this media file wrapper and determining the sortalbum.
        /// Removes metadata previously set for album title.
        /// </summary>
        /// <param name="value">The new album title to set to the file wrapper represents</param>
        public void SetAlbum(string value) {
            album = value;
            albumSort = null;
            EnsureSortValue(ref albumSort, album);
        }

        /// <summary>
        /// For setting the artist of this media file wrapper and determining the sortartist.
        /// Removes metadata previously set for artist.
        /// </summary>
        /// <param name="value">The new artist to set to the file wrapper represents</param>
        public void SetArtist(string value) {
            artist = value;
            artistSort = null;
            EnsureSortValue(ref artistSort, artist);
        }

        /// <summary>
        /// For setting the album artist of this media file wrapper and determining the sortalbum artist.
        /// Removes metadata previously set for album artist.
        /// </summary>
        /// <param name="value">The new album artist to set to the file wrapper represents</param>
        public void SetAlbumArtist(string value) {
            albumArtist = value;
            albumArtistSort = null;
            EnsureSortValue(ref albumArtistSort, albumArtist);
        }

        /// <summary>
        /// For setting the composer of this media file wrapper and determining the sortcomposer.
        /// Removes metadata previously set for composer.
        /// </summary>
        /// <param name="value">The new composer to set to the file wrapper represents</param>
        public void SetComposer(string value) {
            composer = value;
            composerSort = null;
            EnsureSortValue(ref composerSort, composer);
        }
    }
}
