/*
 * Declares the contracts through which the app reads a media library: a track library keyed by
 * long ids, individual tracks, and playlists, plus shared enums and static lookup tables. Each
 * track reports its section through TracksSectionType from WelteVio.Media. Only interfaces, enums
 * and fields appear here, with no behaviour.
 */
using System;
using System.Collections.Generic;
using WelteVio.Media;

namespace App.Data
{
	internal interface ITrackLibrary
	{
		/// <summary>
		/// The map's keys are the same long ids that GetTrack and ContainsTrack take.
		/// </summary>
		Dictionary<long, ITrack> GetTrackMap();
		ITrack GetTrack(long trackId);
		bool ContainsTrack(long trackId);
		long TrackCount { get; }
		long TotalSize { get; }
		long TotalDuration { get; }
		Database GetSummary();
	}

	internal interface ITrack
	{
		long GetTrackId();
		string GetTitle();
		string GetArtist();
		string GetAlbum();
		string GetGenre();
		string GetComposer();
		string GetComment();
		string GetLocation();
		string GetKind();
		string GetFormat();
		string GetDescription();
		string GetGrouping();
		int GetTrackNumber();
		bool IsVideo();
		TracksSectionType GetSection();
		string GetFilePath();
		long GetSize();
		DateTime GetDateAdded();
	}

	public enum ItemCategory
	{
		Category0,
		Category1,
		Category2,
		Category3,
		Category4,
		Category5,
		Category6,
		Category7,
		Category8,
		Category9,
		Category10,
		Category11,
		Category12,
		Category13,
		Category14,
		Category15,
		Category16,
		Category17,
		Category18,
		Category19,
		Category20,
		Category21,
		Category22,
		Category23,
		Category24,
		Category25,
		Category26,
		Category27,
		Category28,
		Category29,
	}

	internal sealed class IndexTables
	{
		/// <summary>
		/// All three tables are declared without initializers, so they stay null until assigned.
		/// </summary>
		internal static Dictionary<string, int> FieldIndex;
		internal static Dictionary<string, int> AliasIndex;
		internal static Dictionary<string, int> TagIndex;
	}

	internal interface IPlaylistProvider
	{
		Dictionary<long, IPlaylist> GetPlaylists();
	}

	internal interface IPlaylist
	{
		long GetPlaylistId();
		string GetName();
		List<string> GetTrackTitles();
		string GetFilePath();
		long GetSize();
		DateTime GetDateAdded();
	}

	public enum Visibility
	{
		Hidden,
		Visible,
		Locked,
	}

	public enum SortDirection
	{
		/// <summary>
		/// None is value 0, so a default SortDirection means no sorting.
		/// </summary>
		None,
		Ascending,
		Descending,
	}

	public enum ImportStatus
	{
		Idle,
		Queued,
		Running,
		Failed,
		Completed,
	}
}
