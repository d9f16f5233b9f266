/*
 * Section kinds returned by ITrack.GetSection, with explicit int values 0 through 12 fixing each
 * number.
 */
namespace WelteVio.Media
{
    public enum TracksSectionType : int
    {
        Unknown = 0,
        Audio = 1,
        Video = 2,
        HomeVideos = 3,
        AudioAndVideo = 4,
        Podcast = 5,
        VideoPodcast = 6,
        TVShow = 7,
        Book = 8,
        Audiobook = 9,
        Ringtone = 10,
        ItunesU = 11,
        VoiceMemo = 12,
    }
}
