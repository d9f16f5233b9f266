/*
 * Groups the media items of one section into five collections of entry nodes, one per item
 * attribute, and keeps each item pointing at its matching entries. AddChild resolves each entry
 * through GetOrAddEntry, which reuses an entry of the same name or adds the new candidate with
 * this section as its parent. AddChild then subscribes to the item's change events, so the
 * handlers can rebuild the affected candidate and resolve it again when a value changes.
 * RemoveChild detaches those handlers and clears the item's references. The public GetOrAdd and
 * Remove methods let callers manage entries without an item.
 */
using Common.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace App.Data
{
    public sealed class TracksSection : DirectoryNode
    {
        /// <summary>
        /// Set once by the constructor and exposed through SectionType.
        /// </summary>
        protected WelteVio.Media.TracksSectionType sectionType;

        /// <summary>
        /// Entries looked up by Name, built from the item title; AddChild and OnTitleChanged store
        /// the resolved entry in the item's Album property.
        /// </summary>
        private ItemCollection<DeviceApiException> names = new ItemCollection<DeviceApiException>();

        /// <summary>
        /// Entries built from the artist name; the resolved entry goes to the item's Artist
        /// property.
        /// </summary>
        private ItemCollection<ArtistNode> artists = new ItemCollection<ArtistNode>();

        /// <summary>
        /// Entries built from the album name; the resolved entry goes to the item's Genre property.
        /// </summary>
        private ItemCollection<FileFooter> albums = new ItemCollection<FileFooter>();

        /// <summary>
        /// Entries built from the genre name; the resolved entry goes to the item's Composer
        /// property.
        /// </summary>
        private ItemCollection<FileHeader> genres = new ItemCollection<FileHeader>();

        /// <summary>
        /// Entries built from title, album artist name and track number; the resolved entry goes to
        /// the item's TvEpisode property.
        /// </summary>
        private ItemCollection<DeviceResource> pages = new ItemCollection<DeviceResource>();

        /// <summary>
        /// The base title comes from GetSectionTitle with useDefault false, so a type not listed in
        /// its switch passes null to the base constructor.
        /// </summary>
        public TracksSection(WelteVio.Media.TracksSectionType sectionType) : base(TracksSection.GetSectionTitle(sectionType, false))
        {
            this.sectionType = sectionType;
        }

        public WelteVio.Media.TracksSectionType SectionType
        {
            get
            {
                return this.sectionType;
            }
        }

        public ItemCollection<DeviceApiException> Names
        {
            get
            {
                return this.names;
            }
        }

        public ItemCollection<ArtistNode> Artists
        {
            get
            {
                return this.artists;
            }
        }

        public ItemCollection<FileFooter> Albums
        {
            get
            {
                return this.albums;
            }
        }

        public ItemCollection<FileHeader> Genres
        {
            get
            {
                return this.genres;
            }
        }

        public ItemCollection<DeviceResource> Pages
        {
            get
            {
                return this.pages;
            }
        }

        /// <summary>
        /// Supplies the base class's default name from the same StringTable string that
        /// GetSectionTitle falls back to when useDefault is true.
        /// </summary>
        protected override string GenerateDefaultName()
        {
            return TracksSection.GetDefaultSectionTitle();
        }

        private static string GetDefaultSectionTitle()
        {
            return StringTable.ReadString(26984);
        }

        /// <summary>
        /// Registers the item with the base class first, then resolves one entry per collection
        /// from the item's current values and stores it on the item. A null value yields a null
        /// candidate, which makes GetOrAddEntry return the collection's fallback entry. The item's
        /// existing reference is passed as current, so an entry still in the collection is kept
        /// when no entry has the candidate's name.
        /// </summary>
        internal override void AddChild(MediaItem item)
        {
            base.AddChild(item);
            DeviceApiException name;
            if (item.Title != null)
            {
                name = new DeviceApiException(item.Title);
            }
            else
            {
                name = null;
            }
            item.Album = this.GetOrAddEntry<DeviceApiException>(this.names, name, item.Album);
            item.Artist = this.GetOrAddEntry<ArtistNode>(this.artists, (item.ArtistName == null) ? null : new ArtistNode(item.ArtistName), item.Artist);
            item.Genre = this.GetOrAddEntry<FileFooter>(this.albums, (item.AlbumName == null) ? null : new FileFooter(item.AlbumName), item.Genre);
            item.Composer = this.GetOrAddEntry<FileHeader>(this.genres, (item.GenreName == null) ? null : new FileHeader(item.GenreName), item.Composer);
            DeviceResource page;
            // A page candidate is built if either the title or the album artist name is present;
            // only when both are null does the item get the fallback entry.
            if (item.Title != null || item.AlbumArtistName != null)
            {
                page = new DeviceResource(item.Title, item.AlbumArtistName, item.TrackNumber);
            }
            else
            {
                page = null;
            }
            item.TvEpisode = this.GetOrAddEntry<DeviceResource>(this.pages, page, item.TvEpisode);
            // These subscriptions keep the entry references current after later edits; RemoveChild
            // detaches the same six handlers.
            item.TitleChanged += this.OnTitleChanged;
            item.ArtistNameChanged += this.OnArtistNameChanged;
            item.AlbumArtistNameChanged += this.OnAlbumArtistNameChanged;
            item.AlbumNameChanged += this.OnAlbumNameChanged;
            item.GenreNameChanged += this.OnGenreNameChanged;
            item.TrackNumberChanged += this.OnTrackNumberChanged;
        }

        /// <summary>
        /// Only when the base class actually removed the item are its handlers detached and its
        /// five entry references cleared; the entries themselves stay in their collections.
        /// </summary>
        internal override bool RemoveChild(MediaItem item)
        {
            bool removed = base.RemoveChild(item);
            if (removed)
            {
                item.TitleChanged -= this.OnTitleChanged;
                item.ArtistNameChanged -= this.OnArtistNameChanged;
                item.AlbumArtistNameChanged -= this.OnAlbumArtistNameChanged;
                item.AlbumNameChanged -= this.OnAlbumNameChanged;
                item.GenreNameChanged -= this.OnGenreNameChanged;
                item.TrackNumberChanged -= this.OnTrackNumberChanged;
                item.Album = null;
                item.Artist = null;
                item.Genre = null;
                item.Composer = null;
                item.TvEpisode = null;
            }
            return removed;
        }

        /// <summary>
        /// Resolves the entry for candidate within collection and returns it, adding it when new.
        /// The fallback is whatever FindFirstActive returns, or a new default-constructed T when
        /// that is null. A null candidate, or one whose Name equals the fallback's under the
        /// collection comparer, yields the fallback. Otherwise an existing entry with the same Name
        /// wins, then current if it is still in the collection, and only then the candidate itself.
        /// </summary>
        private T GetOrAddEntry<T>(ItemCollection<T> collection, T candidate, T current = default(T)) where T : FileSystemNode, new()
        {
            T result;
            T fallback = (T)((object)collection.FindFirstActive());
            bool isNew = (object)fallback == null;
            if (isNew)
            {
                fallback = System.Activator.CreateInstance<T>();
            }
            // Example: with an empty collection and a null candidate, a fresh T is created, given
            // this section as parent and added, and that T is returned.
            if (candidate == null || ((KeyedCollection<string, T>)collection).Comparer.Equals(candidate.Name, fallback.Name))
            {
                result = fallback;
            }
            else if (collection.TryGetValue(candidate.Name, out result))
            {
                // An entry with the candidate's name already exists, so the candidate is discarded
                // and nothing is added.
                isNew = false;
            }
            else if (current != null && ((Collection<T>)collection).Contains(current))
            {
                // current is reused only while it is still a member of this collection; an entry
                // already removed is not brought back this way.
                result = current;
                isNew = false;
            }
            else
            {
                // Example: with entries named A and B, a candidate named C and a null current, C
                // itself is returned, parented to this section and added.
                result = candidate;
                isNew = true;
            }
            // isNew is also true when the fallback was just created, so a fresh fallback is
            // parented and added the same way as a new candidate.
            if (isNew)
            {
                result.Parent = this;
                ((Collection<T>)collection).Add(result);
            }
            return result;
        }

        /// <summary>
        /// Removes entry from collection and returns whether it was there; a null entry returns
        /// false without touching the collection. On success each child of the entry gets
        /// RequestClose and then Acquire, in that order, before the entry's Parent is cleared.
        /// </summary>
        private bool RemoveEntry<T>(ItemCollection<T> collection, T entry) where T : FileSystemNode
        {
            bool removed;
            if (entry == null)
            {
                removed = false;
            }
            else
            {
                removed = ((Collection<T>)collection).Remove(entry);
                if (removed)
                {
                    int index = 0;
                    while (index < entry.Children.Count)
                    {
                        entry.Children[index].RequestClose();
                        entry.Children[index].Acquire();
                        index++;
                    }
                    entry.Parent = null;
                }
            }
            return removed;
        }

        /// <summary>
        /// A title change affects two collections, names and pages, because the page candidate also
        /// takes the title. null is passed as current, so the previous entry is not kept when the
        /// new name is not found, and it is not removed here either.
        /// </summary>
        private void OnTitleChanged(MediaItem item, string newValue, string oldValue)
        {
            DeviceApiException name;
            if (newValue != null)
            {
                name = new DeviceApiException(newValue);
            }
            else
            {
                name = null;
            }
            item.Album = this.GetOrAddEntry<DeviceApiException>(this.names, name, null);
            DeviceResource page;
            if (newValue != null || item.AlbumArtistName != null)
            {
                page = new DeviceResource(newValue, item.AlbumArtistName, item.TrackNumber);
            }
            else
            {
                page = null;
            }
            item.TvEpisode = this.GetOrAddEntry<DeviceResource>(this.pages, page, null);
        }

        /// <summary>
        /// Rebuilds only the pages entry, since the album artist name feeds no other collection
        /// here.
        /// </summary>
        private void OnAlbumArtistNameChanged(MediaItem item, string newValue, string oldValue)
        {
            DeviceResource page;
            if (item.Title != null || newValue != null)
            {
                page = new DeviceResource(item.Title, newValue, item.TrackNumber);
            }
            else
            {
                page = null;
            }
            item.TvEpisode = this.GetOrAddEntry<DeviceResource>(this.pages, page, null);
        }

        /// <summary>
        /// Re-resolves the artists entry from the new artist name; a null name yields the fallback
        /// entry.
        /// </summary>
        private void OnArtistNameChanged(MediaItem item, string newValue, string oldValue)
        {
            ArtistNode artist;
            if (newValue != null)
            {
                artist = new ArtistNode(newValue);
            }
            else
            {
                artist = null;
            }
            item.Artist = this.GetOrAddEntry<ArtistNode>(this.artists, artist, null);
        }

        /// <summary>
        /// Same pattern for the album name, stored back into the item's Genre property.
        /// </summary>
        private void OnAlbumNameChanged(MediaItem item, string newValue, string oldValue)
        {
            FileFooter album;
            if (newValue != null)
            {
                album = new FileFooter(newValue);
            }
            else
            {
                album = null;
            }
            item.Genre = this.GetOrAddEntry<FileFooter>(this.albums, album, null);
        }

        /// <summary>
        /// Same pattern for the genre name, stored back into the item's Composer property.
        /// </summary>
        private void OnGenreNameChanged(MediaItem item, string newValue, string oldValue)
        {
            FileHeader genre;
            if (newValue != null)
            {
                genre = new FileHeader(newValue);
            }
            else
            {
                genre = null;
            }
            item.Composer = this.GetOrAddEntry<FileHeader>(this.genres, genre, null);
        }

        /// <summary>
        /// The track number alone never creates a page candidate: when both title and album artist
        /// name are null, the fallback entry is used whatever newValue is.
        /// </summary>
        private void OnTrackNumberChanged(MediaItem item, uint newValue, uint oldValue)
        {
            DeviceResource page;
            if (item.Title != null || item.AlbumArtistName != null)
            {
                page = new DeviceResource(item.Title, item.AlbumArtistName, newValue);
            }
            else
            {
                page = null;
            }
            item.TvEpisode = this.GetOrAddEntry<DeviceResource>(this.pages, page, null);
        }

        /// <summary>
        /// Returns this section itself rather than looking further up.
        /// </summary>
        internal override TracksSection FindParentFolder()
        {
            return this;
        }

        /// <summary>
        /// Maps each listed section type to its StringTable string. For any other value the result
        /// is null unless useDefault is true, in which case the default title used by
        /// GenerateDefaultName is returned.
        /// </summary>
        public static string GetSectionTitle(WelteVio.Media.TracksSectionType sectionType, bool useDefault = false)
        {
            string title;
            switch (sectionType)
            {
                case WelteVio.Media.TracksSectionType.Audio:
                    title = StringTable.ReadString(26999);
                    break;
                case WelteVio.Media.TracksSectionType.Video:
                    title = StringTable.ReadString(27010);
                    break;
                case WelteVio.Media.TracksSectionType.HomeVideos:
                    title = StringTable.ReadString(27023);
                    break;
                case WelteVio.Media.TracksSectionType.AudioAndVideo:
                    title = StringTable.ReadString(27046);
                    break;
                case WelteVio.Media.TracksSectionType.Podcast:
                    title = StringTable.ReadString(27071);
                    break;
                case WelteVio.Media.TracksSectionType.VideoPodcast:
                    title = StringTable.ReadString(27088);
                    break;
                case WelteVio.Media.TracksSectionType.TVShow:
                    title = StringTable.ReadString(27117);
                    break;
                case WelteVio.Media.TracksSectionType.Book:
                    title = StringTable.ReadString(24338);
                    break;
                case WelteVio.Media.TracksSectionType.Audiobook:
                    title = StringTable.ReadString(27134);
                    break;
                case WelteVio.Media.TracksSectionType.Ringtone:
                    title = StringTable.ReadString(27155);
                    break;
                case WelteVio.Media.TracksSectionType.ItunesU:
                    title = StringTable.ReadString(27174);
                    break;
                case WelteVio.Media.TracksSectionType.VoiceMemo:
                    title = StringTable.ReadString(27191);
                    break;
                default:
                    title = useDefault ? TracksSection.GetDefaultSectionTitle() : null;
                    break;
            }
            return title;
        }

        /// <summary>
        /// These wrappers resolve or add an entry by name alone, with no current entry to fall back
        /// on; a name that matches the fallback's Name returns the fallback.
        /// </summary>
        public FileSystemNode GetOrAddName(string name)
        {
            return this.GetOrAddEntry<DeviceApiException>(this.names, new DeviceApiException(name), null);
        }

        public FileSystemNode GetOrAddArtist(string name)
        {
            return this.GetOrAddEntry<ArtistNode>(this.artists, new ArtistNode(name), null);
        }

        public FileSystemNode GetOrAddAlbum(string name)
        {
            return this.GetOrAddEntry<FileFooter>(this.albums, new FileFooter(name), null);
        }

        public FileSystemNode GetOrAddGenre(string name)
        {
            return this.GetOrAddEntry<FileHeader>(this.genres, new FileHeader(name), null);
        }

        /// <summary>
        /// Builds the page candidate from the name alone, unlike AddChild and the change handlers,
        /// which pass title, album artist name and track number.
        /// </summary>
        public FileSystemNode GetOrAddPage(string name)
        {
            return this.GetOrAddEntry<DeviceResource>(this.pages, new DeviceResource(name), null);
        }

        /// <summary>
        /// Each removal wrapper returns false for a null entry or for one that is not in the
        /// matching collection.
        /// </summary>
        public bool RemoveName(DeviceApiException entry)
        {
            return this.RemoveEntry<DeviceApiException>(this.names, entry);
        }

        public bool RemoveArtist(ArtistNode entry)
        {
            return this.RemoveEntry<ArtistNode>(this.artists, entry);
        }

        public bool RemoveAlbum(FileFooter entry)
        {
            return this.RemoveEntry<FileFooter>(this.albums, entry);
        }

        public bool RemoveGenre(FileHeader entry)
        {
            return this.RemoveEntry<FileHeader>(this.genres, entry);
        }

        public bool RemovePage(DeviceResource entry)
        {
            return this.RemoveEntry<DeviceResource>(this.pages, entry);
        }
    }
}
