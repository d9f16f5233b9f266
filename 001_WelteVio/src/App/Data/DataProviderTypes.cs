/*
 * Loads two kinds of keyed records from a database and merges several track libraries into one
 * view. Each loader runs one command through the connector, maps every row into a dictionary and
 * returns it; with duplicate keys, the later row replaces the earlier one. CompositeSource asks
 * its sources in constructor order: tracks found in more than one source are wrapped in a
 * FallbackTagResolver, and each scalar or summary answer comes from the first source that has one.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Collections.Generic;

namespace App.Data
{
	internal sealed class IdRecord
	{
		private long id;
		private string text;
		
		public IdRecord() {}

		internal long Id { get { return id; } }
		internal string Text { get { return text; } }

		internal static Dictionary<long, IdRecord> LoadAll(DatabaseConnector connector, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, IdRecord> records = new Dictionary<long, IdRecord>();
			using (DbCommand command = connector.CreateCommand(StringTable.ReadString(17037), connection, transaction))
			{
				using DbDataReader reader = command.ExecuteReader();
				int idOrdinal = reader.GetOrdinal(StringTable.ReadString(11526));
				int textOrdinal = reader.GetOrdinal(StringTable.ReadString(17086));
				while (reader.Read())
				{
					IdRecord record = new IdRecord();
					// A negative ordinal leaves the field at its default, so id stays 0 and such
					// rows all land under key 0.
					if (idOrdinal >= 0)
						record.id = (long)reader.GetValue(idOrdinal);
					if (textOrdinal >= 0)
						record.text = reader.IsDBNull(textOrdinal) ? null : reader.GetValue(textOrdinal) as string;
					records[record.id] = record;
				}
			}
			return records;
		}
	}

	internal sealed class LookupRecord2
	{
		private string key;
		private string value;
		
		public LookupRecord2() {}

		internal string Key { get { return key; } }
		internal string Value { get { return value; } }

		internal static Dictionary<string, LookupRecord2> LoadAll(DatabaseConnector connector, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<string, LookupRecord2> records = new Dictionary<string, LookupRecord2>();
			using (DbCommand command = connector.CreateCommand(StringTable.ReadString(16948), connection, transaction))
			{
				using DbDataReader reader = command.ExecuteReader();
				int keyOrdinal = reader.GetOrdinal(StringTable.ReadString(17019));
				int valueOrdinal = reader.GetOrdinal(StringTable.ReadString(17026));
				while (reader.Read())
				{
					LookupRecord2 record = new LookupRecord2();
					if (keyOrdinal >= 0)
						record.key = reader.IsDBNull(keyOrdinal) ? null : reader.GetValue(keyOrdinal) as string;
					if (valueOrdinal >= 0)
						record.value = reader.IsDBNull(valueOrdinal) ? null : reader.GetValue(valueOrdinal) as string;
					// A repeated key keeps only the last row read.
					records[record.key] = record;
				}
			}
			return records;
		}
	}

	internal sealed class CompositeSource : ITrackLibrary
	{
		/// <summary>
		/// Starts empty, so a null params array gives a library that reports nothing and finds no
		/// tracks.
		/// </summary>
		private ITrackLibrary[] sources = new ITrackLibrary[0];
		
		public CompositeSource(params ITrackLibrary[] sources)
		{
			if (sources != null)
				this.sources = sources;
		}

		public Dictionary<long, ITrack> GetTrackMap()
		{
			Dictionary<long, ITrack> result = new Dictionary<long, ITrack>();
			List<Dictionary<long, ITrack>> maps = new List<Dictionary<long, ITrack>>();
			int sourceIndex;
			for (sourceIndex = 0 ; sourceIndex < sources.Length ; sourceIndex++)
				maps.Add(sources[sourceIndex].GetTrackMap());
			int mapIndex = 0;
			while (mapIndex < maps.Count)
			{
				// Keys are copied to a list before this map's entries are walked.
				List<long> keys = new List<long>(maps[mapIndex].Keys);
				int keyIndex = 0;
				while (keyIndex < keys.Count)
				{
					long trackId = keys[keyIndex];
					// An id already in result came from an earlier map, and all its matches were
					// gathered then.
					if (!result.ContainsKey(trackId))
					{
						List<ITrack> matches = new List<ITrack>();
						// The search starts at the current map, because earlier maps cannot hold
						// an id not yet merged, and this map always supplies one match. For
						// example, A{1,2} and B{2,3} give 1 from A, 2 as a resolver over A then B,
						// and 3 from B.
						int otherIndex = mapIndex;
						while (otherIndex < maps.Count)
						{
							ITrack track;
							if (maps[otherIndex].TryGetValue(trackId, out track))
								matches.Add(track);
							otherIndex++;
						}
						if (matches.Count > 1)
							result.Add(trackId, new FallbackTagResolver(trackId, matches.ToArray()));
						else if (matches.Count == 1)
							result.Add(trackId, matches[0]);
					}
					keyIndex++;
				}
				mapIndex++;
			}
			return result;
		}

		public ITrack GetTrack(long trackId)
		{
			ITrack result;
			List<ITrack> matches = new List<ITrack>();
			for (int i = 0 ; i < sources.Length ; i++)
			{
				ITrack track = sources[i].GetTrack(trackId);
				if (track != null)
					matches.Add(track);
			}
			// Several matches are wrapped in source order, one is returned as it is, and none
			// gives null.
			if (matches.Count > 1)
				result = new FallbackTagResolver(trackId, matches.ToArray());
			else if (matches.Count == 1)
				result = matches[0];
			else
				result = null;
			return result;
		}

		public long TrackCount
		{
			get
			{
				// The result is not summed across sources. It is the first value other than -1,
				// and -1 when every source gives -1 or there are no sources.
				long result = -1L;
				for (int i = 0 ; i < sources.Length ; i++)
				{
					long value = sources[i].TrackCount;
					if (value != -1L)
					{
						result = value;
						break;
					}
				}
				return result;
			}
		}
		public long TotalSize
		{
			get
			{
				long result = -1L;
				for (int i = 0 ; i < sources.Length ; i++)
				{
					long value = sources[i].TotalSize;
					if (value != -1L)
					{
						result = value;
						break;
					}
				}
				return result;
			}
		}
		public long TotalDuration
		{
			get
			{
				long result = -1L;
				for (int i = 0 ; i < sources.Length ; i++)
				{
					long value = sources[i].TotalDuration;
					if (value != -1L)
					{
						result = value;
						break;
					}
				}
				return result;
			}
		}

		public Database GetSummary()
		{
			// Returns the first non-null summary, or null if there is none.
			Database result = null;
			for (int i = 0 ; i < sources.Length ; i++)
			{
				Database summary = sources[i].GetSummary();
				if (summary != null)
				{
					result = summary;
					break;
				}
			}
			return result;
		}

		public bool ContainsTrack(long trackId)
		{
			bool found = false;
			// The loop stops at the first source that has the track.
			for (int i = 0 ; i < sources.Length && !found ; i++)
			{
				bool contains = sources[i].ContainsTrack(trackId);
				found = contains;
			}
			return found;
		}
	}
}
