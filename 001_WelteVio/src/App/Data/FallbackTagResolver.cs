/*
 * Merges several ITrack sources into one track view. Each metadata getter returns the first value,
 * in constructor order, that passes a check for that field, and returns a fixed default when no
 * source has one. Each public getter passes a selector delegate to the generic FirstMatch, which
 * walks the tracks array; non-string getters also pass a default and an acceptance test. String
 * getters go through a second FirstMatch overload that fixes the default at null and accepts only
 * non-empty text. The selector and check delegates are kept in static fields, built on first use
 * and then shared by every instance.
 */
namespace App.Data
{
    using Common.Core;

    using WelteVio.Media;

    internal sealed class FallbackTagResolver : ITrack
    {
        /// <summary>
        /// Returned as is by GetTrackId; the sources' own ids are never read.
        /// </summary>
        private long trackId;

        /// <summary>
        /// Starts as an empty array, so a null argument still leaves a usable list; with no sources
        /// every getter returns its default.
        /// </summary>
        private ITrack[] tracks = new ITrack[0];

        public FallbackTagResolver(long trackId, params ITrack[] tracks)
        {
            this.trackId = trackId;
            // An explicit null for the params argument lands here. Otherwise the array reference
            // is stored as given, so later writes by the caller into that array are seen. Each
            // element must be non-null, because the selectors call straight into it.
            if (tracks != null)
            {
                this.tracks = tracks;
            }
        }

        public long GetTrackId()
        {
            return trackId;
        }

        /// <summary>
        /// Scans tracks from index 0 and returns the first selected value that accept approves, so
        /// earlier sources take priority: with titles "" and "Song", the second source's "Song"
        /// wins. If no value passes, or the array is empty, fallback comes back unchanged.
        /// </summary>
        private T FirstMatch<T>(
            Func<T, ITrack> selector,
            T fallback,
            Func<bool, T> accept)
        {
            var result = fallback;
            for (var i = 0; i < tracks.Length; i++)
            {
                var value = selector(tracks[i]);
                if (accept(value))
                {
                    result = value;
                    // Ends the scan at the first accepted value, so sources after the match are
                    // never queried.
                    break;
                }
            }
            return result;
        }

        private string FirstMatch(Func<string, ITrack> selector)
        {
            var textSelector = selector;
            // Null is the default here, so a field that is empty in every source comes back as
            // null rather than "".
            return this.FirstMatch(textSelector, null, nonEmptyCheck ?? (nonEmptyCheck = new Func<bool, string>(IsNotEmpty)));
        }

        public string GetTitle()
        {
            // The ?? assignment builds the delegate on the first call and keeps it in the static
            // field for all later calls and instances.
            return FirstMatch(titleSelector ?? (titleSelector = new Func<string, ITrack>(SelectTitle)));
        }

        public string GetArtist()
        {
            return FirstMatch(artistSelector ?? (artistSelector = new Func<string, ITrack>(SelectArtist)));
        }

        public string GetAlbum()
        {
            return FirstMatch(albumSelector ?? (albumSelector = new Func<string, ITrack>(SelectAlbum)));
        }

        public string GetGenre()
        {
            return FirstMatch(genreSelector ?? (genreSelector = new Func<string, ITrack>(SelectGenre)));
        }

        public string GetComposer()
        {
            return FirstMatch(composerSelector ?? (composerSelector = new Func<string, ITrack>(SelectComposer)));
        }

        public string GetComment()
        {
            return FirstMatch(commentSelector ?? (commentSelector = new Func<string, ITrack>(SelectComment)));
        }

        public string GetLocation()
        {
            return FirstMatch(locationSelector ?? (locationSelector = new Func<string, ITrack>(SelectLocation)));
        }

        public string GetKind()
        {
            return FirstMatch(kindSelector ?? (kindSelector = new Func<string, ITrack>(SelectKind)));
        }

        public string GetFormat()
        {
            return FirstMatch(formatSelector ?? (formatSelector = new Func<string, ITrack>(SelectFormat)));
        }

        public string GetDescription()
        {
            return FirstMatch(descriptionSelector ?? (descriptionSelector = new Func<string, ITrack>(SelectDescription)));
        }

        public string GetGrouping()
        {
            return FirstMatch(groupingSelector ?? (groupingSelector = new Func<string, ITrack>(SelectGrouping)));
        }

        public int GetTrackNumber()
        {
            // A zero or negative number from one source is skipped in favour of a positive one
            // further on; 0 is returned if no source has a positive number.
            return FirstMatch(trackNumberSelector ?? (trackNumberSelector = new Func<int, ITrack>(SelectTrackNumber)), 0, trackNumberCheck ?? (trackNumberCheck = new Func<bool, int>(IsPositive)));
        }

        public bool IsVideo()
        {
            // Only true is accepted and false is the default, so the result is true exactly when
            // some source reports video.
            return FirstMatch(isVideoSelector ?? (isVideoSelector = new Func<bool, ITrack>(SelectIsVideo)), false, isVideoCheck ?? (isVideoCheck = new Func<bool, bool>(IsTrue)));
        }

        public TracksSectionType GetSection()
        {
            // The default is the enum's zero value; a source reporting Unknown is skipped and the
            // next one is tried.
            return FirstMatch(sectionSelector ?? (sectionSelector = new Func<TracksSectionType, ITrack>(SelectSection)), 0, sectionCheck ?? (sectionCheck = new Func<bool, TracksSectionType>(IsKnownSection)));
        }

        public string GetFilePath()
        {
            return FirstMatch(filePathSelector ?? (filePathSelector = new Func<string, ITrack>(SelectFilePath)));
        }

        public long GetSize()
        {
            // A size of 0 or below counts as missing; for example, sizes 0 and 4096 resolve to
            // 4096, and 0L is returned when no size is positive.
            return FirstMatch(sizeSelector ?? (sizeSelector = new Func<long, ITrack>(SelectSize)), 0L, sizeCheck ?? (sizeCheck = new Func<bool, long>(IsPositiveSize)));
        }

        public System.DateTime GetDateAdded()
        {
            // The default is 1 January 2001, and IsSetDate accepts only years after 2001. A source
            // date anywhere in 2001, such as 5 March 2001, is therefore passed over just like the
            // default.
            return FirstMatch(dateAddedSelector ?? (dateAddedSelector = new Func<System.DateTime, ITrack>(SelectDateAdded)), new System.DateTime(2001, 1, 1), dateAddedCheck ?? (dateAddedCheck = new Func<bool, System.DateTime>(IsSetDate)));
        }
        
        /// <summary>
        /// The acceptance test shared by every string getter; null and "" both count as missing.
        /// </summary>
        private static bool IsNotEmpty(string value)
        
        {
            return !string.IsNullOrEmpty(value);
        }
        
        private static string SelectTitle(ITrack track)
        
        {
            return track.GetTitle();
        }
        
        private static string SelectArtist(ITrack track)
        
        {
            return track.GetArtist();
        }
        
        private static string SelectAlbum(ITrack track)
        
        {
            return track.GetAlbum();
        }
        
        private static string SelectGenre(ITrack track)
        
        {
            return track.GetGenre();
        }
        
        private static string SelectComposer(ITrack track)
        
        {
            return track.GetComposer();
        }
        
        private static string SelectComment(ITrack track)
        
        {
            return track.GetComment();
        }
        
        private static string SelectLocation(ITrack track)
        
        {
            return track.GetLocation();
        }
        
        private static string SelectKind(ITrack track)
        
        {
            return track.GetKind();
        }
        
        private static string SelectFormat(ITrack track)
        
        {
            return track.GetFormat();
        }
        
        private static string SelectDescription(ITrack track)
        
        {
            return track.GetDescription();
        }
        
        private static string SelectGrouping(ITrack track)
        
        {
            return track.GetGrouping();
        }
        
        private static int SelectTrackNumber(ITrack track)
        
        {
            return track.GetTrackNumber();
        }
        
        private static bool IsPositive(int value)
        
        {
            return value > 0;
        }
        
        private static bool SelectIsVideo(ITrack track)
        
        {
            return track.IsVideo();
        }
        
        private static bool IsTrue(bool value)
        
        {
            return value;
        }
        
        private static TracksSectionType SelectSection(ITrack track)
        
        {
            return track.GetSection();
        }
        
        /// <summary>
        /// Any value other than Unknown is accepted, including the enum's zero value if that
        /// differs from Unknown.
        /// </summary>
        private static bool IsKnownSection(TracksSectionType value)
        
        {
            return value != TracksSectionType.Unknown;
        }
        
        private static string SelectFilePath(ITrack track)
        
        {
            return track.GetFilePath();
        }
        
        private static long SelectSize(ITrack track)
        
        {
            return track.GetSize();
        }
        
        private static bool IsPositiveSize(long value)
        
        {
            return value > 0L;
        }
        
        private static System.DateTime SelectDateAdded(ITrack track)
        
        {
            return track.GetDateAdded();
        }
        
        /// <summary>
        /// Compares only the year, so the month and day play no part in deciding whether a date
        /// counts as set.
        /// </summary>
        private static bool IsSetDate(System.DateTime value)
        
        {
            return value.Year > 2001;
        }
        
		
        /// <summary>
        /// Lazily filled delegate caches for the getters above. Because they are static, one set is
        /// shared by all instances, and a null field only means that getter has not run yet.
        /// </summary>
        private static Func<bool, string> nonEmptyCheck;
        
        
        private static Func<string, ITrack> titleSelector;
        
        
        private static Func<string, ITrack> artistSelector;
        
        
        private static Func<string, ITrack> albumSelector;
        
        
        private static Func<string, ITrack> genreSelector;
        
        
        private static Func<string, ITrack> composerSelector;
        
        
        private static Func<string, ITrack> commentSelector;
        
        
        private static Func<string, ITrack> locationSelector;
        
        
        private static Func<string, ITrack> kindSelector;
        
        
        private static Func<string, ITrack> formatSelector;
        
        
        private static Func<string, ITrack> descriptionSelector;
        
        
        private static Func<string, ITrack> groupingSelector;
        
        
        private static Func<int, ITrack> trackNumberSelector;
        
        
        private static Func<bool, int> trackNumberCheck;
        
        
        private static Func<bool, ITrack> isVideoSelector;
        
        
        private static Func<bool, bool> isVideoCheck;
        
        
        private static Func<TracksSectionType, ITrack> sectionSelector;
        
        
        private static Func<bool, TracksSectionType> sectionCheck;
        
        
        private static Func<string, ITrack> filePathSelector;
        
        
        private static Func<long, ITrack> sizeSelector;
        
        
        private static Func<bool, long> sizeCheck;
        
        
        private static Func<System.DateTime, ITrack> dateAddedSelector;
        
        
        private static Func<bool, System.DateTime> dateAddedCheck;
    }
}
