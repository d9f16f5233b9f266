/*
 * Loads the rows of two queries into read-only record objects keyed by their id. Each class holds
 * nullable numbers and byte arrays (the second also holds a string) and exposes them through
 * getters only. Its own static LoadById is the only code here that fills them. LoadById builds a
 * command from text fetched from StringTable, looks up each column's ordinal by a name also
 * fetched from StringTable, and then copies every row into a new object. The caller owns the
 * connection and the optional transaction; LoadById only creates and disposes the command and the
 * reader.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
    /// <summary>
    /// Holds one row of the first query. The fields have no setters, so only LoadById in this class
    /// assigns them after construction.
    /// </summary>
    internal sealed class CacheRecord
    {
        private long id;
		private byte[] payload;
		private byte[] checksum;
		/// <summary>
		/// A null here can mean three things: the column was skipped, the cell was DBNull, or the
		/// cell was not a boxed long. LoadById leaves or sets null in all three cases, so readers
		/// cannot tell them apart.
		/// </summary>
		private Nullable<long> startValue = null;
        private Nullable<long> endValue = null;
        private Nullable<long> minValue = null;
        private Nullable<long> maxValue = null;
        private Nullable<long> offset = null;

        /// <summary>
        /// A record built here rather than by LoadById keeps id 0, and all its nullable fields and
        /// arrays stay null.
        /// </summary>
        public CacheRecord()
        {}


		internal long Id
		{
			get { return this.id; }
		}

		internal Nullable<long> StartValue
		{
			get { return this.startValue; }
		}

		internal Nullable<long> EndValue
		{
			get { return this.endValue; }
		}

		internal Nullable<long> MinValue
		{
			get { return this.minValue; }
		}

		internal Nullable<long> MaxValue
		{
			get { return this.maxValue; }
		}

		internal Nullable<long> Offset
		{
			get { return this.offset; }
		}

		/// <summary>
		/// Returns the record's own array rather than a new one, so a caller that writes into it
		/// changes what every other holder of this record sees.
		/// </summary>
		internal byte[] Payload
		{
			get { return this.payload; }
		}

		internal byte[] Checksum
		{
			get { return this.checksum; }
		}

		/// <summary>
		/// Runs the query and returns every row keyed by id; when there are no rows the dictionary
		/// is empty. The transaction defaults to null and goes to CreateCommand unchanged. The
		/// connection is used as given and is neither opened nor closed here.
		/// </summary>
		internal static Dictionary<long, CacheRecord> LoadById(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, CacheRecord> result = new Dictionary<long, CacheRecord>();
            // The query text comes from StringTable by numeric key. The column-name keys below
            // must name columns that this query returns.
            using(DbCommand command = database.CreateCommand(StringTable.ReadString(18427), connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();

                // Ordinals are looked up once before the loop, so each row is read by index rather
                // than by name. The reader's using declaration disposes it when this command block
                // ends, before the dictionary is returned.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
				int startValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
				int endValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
				int minValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18241));
				int maxValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17972));
				int offsetOrdinal = reader.GetOrdinal(StringTable.ReadString(17985));
				int payloadOrdinal = reader.GetOrdinal(StringTable.ReadString(18466));
				int checksumOrdinal = reader.GetOrdinal(StringTable.ReadString(18487));
				while(reader.Read())
                {
                    CacheRecord record = new CacheRecord();
                    // A negative ordinal skips the field and leaves its default. For id that
                    // default is 0, so every row would then land on key 0.
                    if(idOrdinal >= 0)
                    {
                        // A direct unboxing cast needs the cell to hold exactly a long. An int or
                        // DBNull cell throws InvalidCastException here.
                        record.id = (long)reader.GetValue(idOrdinal);
                    }

                    if(startValueOrdinal >= 0)
                    {
                        // The as operator on a boxed value of another type, such as an int, gives
                        // null instead of throwing. Such a cell therefore reads the same as
                        // DBNull.
                        record.startValue = reader.IsDBNull(startValueOrdinal) ? null as Nullable<long> : reader.GetValue(startValueOrdinal) as Nullable<long>;
                    }

					if(endValueOrdinal >= 0)
					{
						record.endValue = reader.IsDBNull(endValueOrdinal) ? null as Nullable<long> : reader.GetValue(endValueOrdinal) as Nullable<long>;
					}
					if(minValueOrdinal >= 0)
					{
						record.minValue = reader.IsDBNull(minValueOrdinal) ? null as Nullable<long> : reader.GetValue(minValueOrdinal) as Nullable<long>;
					}
					if(maxValueOrdinal >= 0)
					{
						record.maxValue = reader.IsDBNull(maxValueOrdinal) ? null as Nullable<long> : reader.GetValue(maxValueOrdinal) as Nullable<long>;
					}
					if(offsetOrdinal >= 0)
					{
						record.offset = reader.IsDBNull(offsetOrdinal) ? null as Nullable<long> : reader.GetValue(offsetOrdinal) as Nullable<long>;
					}
					if(payloadOrdinal >= 0)
					{
						// A cell that is not a byte array also becomes null through as, just like
						// DBNull.
						record.payload = reader.IsDBNull(payloadOrdinal) ? null : reader.GetValue(payloadOrdinal) as byte[];
					}
					if(checksumOrdinal >= 0)
					{
						record.checksum = reader.IsDBNull(checksumOrdinal) ? null : reader.GetValue(checksumOrdinal) as byte[];
					}
					// The indexer overwrites any earlier entry, so when two rows share an id the
					// row read last wins and no duplicate-key exception is raised.
					result[record.id] = record;
                }
              }
              
              return result;
        }
    }

    /// <summary>
    /// Same shape as CacheRecord, with eight more nullable numbers and a string label, filled by
    /// its own query.
    /// </summary>
    internal sealed class DetailRecord
    {
        private long id;
		private string label;
		private byte[] payload;
		private byte[] checksum;
		private Nullable<long> startValue = null;
        private Nullable<long> endValue = null;
        private Nullable<long> minValue = null;
        private Nullable<long> maxValue = null;
        private Nullable<long> offset = null;
        private Nullable<long> limit = null;
        private Nullable<long> threshold = null;
        private Nullable<long> capacity = null;
        private Nullable<long> weight = null;
        private Nullable<long> depth = null;
        private Nullable<long> cost = null;
        private Nullable<long> rank = null;

        /// <summary>
        /// As with CacheRecord, a record created here keeps id 0, and its label, arrays and
        /// nullable fields stay null.
        /// </summary>
        public DetailRecord()
        {}


		internal long Id
		{
			get { return this.id; }
		}

		internal Nullable<long> StartValue
		{
			get { return this.startValue; }
		}

		internal Nullable<long> EndValue
		{
			get { return this.endValue; }
		}

		internal Nullable<long> MinValue
		{
			get { return this.minValue; }
		}

		internal Nullable<long> MaxValue
		{
			get { return this.maxValue; }
		}

		internal Nullable<long> Offset
		{
			get { return this.offset; }
		}

		internal Nullable<long> Limit
		{
			get { return this.limit; }
		}

		internal Nullable<long> Threshold
		{
			get { return this.threshold; }
		}

		internal Nullable<long> Capacity
		{
			get { return this.capacity; }
		}

		internal Nullable<long> Weight
		{
			get { return this.weight; }
		}

		internal Nullable<long> Depth
		{
			get { return this.depth; }
		}

		internal Nullable<long> Cost
		{
			get { return this.cost; }
		}

		internal Nullable<long> Rank
		{
			get { return this.rank; }
		}

		internal string Label
		{
			get { return this.label; }
		}

		internal byte[] Payload
		{
			get { return this.payload; }
		}

		internal byte[] Checksum
		{
			get { return this.checksum; }
		}

		/// <summary>
		/// Follows the same steps as CacheRecord.LoadById with a different query. The id, start and
		/// end column names use the same StringTable keys as there; the other columns use their own
		/// keys.
		/// </summary>
		internal static Dictionary<long, DetailRecord> LoadById(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, DetailRecord> result = new Dictionary<long, DetailRecord>();
            using(DbCommand command = database.CreateCommand(StringTable.ReadString(18524), connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();

                // Each lookup must match a column returned by the query built above. Reordering
                // these lines is harmless because every value is read by its ordinal, not by
                // position.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
				int startValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
				int endValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
				int minValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18579));
				int maxValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18604));
				int offsetOrdinal = reader.GetOrdinal(StringTable.ReadString(18641));
				int limitOrdinal = reader.GetOrdinal(StringTable.ReadString(18678));
				int thresholdOrdinal = reader.GetOrdinal(StringTable.ReadString(18390));
				int capacityOrdinal = reader.GetOrdinal(StringTable.ReadString(18689));
				int weightOrdinal = reader.GetOrdinal(StringTable.ReadString(18724));
				int depthOrdinal = reader.GetOrdinal(StringTable.ReadString(18743));
				int costOrdinal = reader.GetOrdinal(StringTable.ReadString(18768));
				int rankOrdinal = reader.GetOrdinal(StringTable.ReadString(18815));
				int labelOrdinal = reader.GetOrdinal(StringTable.ReadString(18870));
				int payloadOrdinal = reader.GetOrdinal(StringTable.ReadString(18118));
				int checksumOrdinal = reader.GetOrdinal(StringTable.ReadString(18883));
				while(reader.Read())
                {
                    DetailRecord record = new DetailRecord();
                    if(idOrdinal >= 0)
                    {
                        // The same exact-long unboxing rule holds as in CacheRecord; any other
                        // type, or a null id, throws.
                        record.id = (long)reader.GetValue(idOrdinal);
                    }

                    if(startValueOrdinal >= 0)
                    {
                        record.startValue = reader.IsDBNull(startValueOrdinal) ? null as Nullable<long> : reader.GetValue(startValueOrdinal) as Nullable<long>;
                    }

					if(endValueOrdinal >= 0)
					{
						record.endValue = reader.IsDBNull(endValueOrdinal) ? null as Nullable<long> : reader.GetValue(endValueOrdinal) as Nullable<long>;
					}
					if(minValueOrdinal >= 0)
					{
						record.minValue = reader.IsDBNull(minValueOrdinal) ? null as Nullable<long> : reader.GetValue(minValueOrdinal) as Nullable<long>;
					}
					if(maxValueOrdinal >= 0)
					{
						record.maxValue = reader.IsDBNull(maxValueOrdinal) ? null as Nullable<long> : reader.GetValue(maxValueOrdinal) as Nullable<long>;
					}
					if(offsetOrdinal >= 0)
					{
						record.offset = reader.IsDBNull(offsetOrdinal) ? null as Nullable<long> : reader.GetValue(offsetOrdinal) as Nullable<long>;
					}
					if(limitOrdinal >= 0)
					{
						record.limit = reader.IsDBNull(limitOrdinal) ? null as Nullable<long> : reader.GetValue(limitOrdinal) as Nullable<long>;
					}
					if(thresholdOrdinal >= 0)
					{
						record.threshold = reader.IsDBNull(thresholdOrdinal) ? null as Nullable<long> : reader.GetValue(thresholdOrdinal) as Nullable<long>;
					}
					if(capacityOrdinal >= 0)
					{
						record.capacity = reader.IsDBNull(capacityOrdinal) ? null as Nullable<long> : reader.GetValue(capacityOrdinal) as Nullable<long>;
					}
					if(weightOrdinal >= 0)
					{
						record.weight = reader.IsDBNull(weightOrdinal) ? null as Nullable<long> : reader.GetValue(weightOrdinal) as Nullable<long>;
					}
					if(depthOrdinal >= 0)
					{
						record.depth = reader.IsDBNull(depthOrdinal) ? null as Nullable<long> : reader.GetValue(depthOrdinal) as Nullable<long>;
					}
					if(costOrdinal >= 0)
					{
						record.cost = reader.IsDBNull(costOrdinal) ? null as Nullable<long> : reader.GetValue(costOrdinal) as Nullable<long>;
					}
					if(rankOrdinal >= 0)
					{
						record.rank = reader.IsDBNull(rankOrdinal) ? null as Nullable<long> : reader.GetValue(rankOrdinal) as Nullable<long>;
					}
					if(labelOrdinal >= 0)
					{
						// A label cell that holds something other than a string becomes null, the
						// same as DBNull.
						record.label = reader.IsDBNull(labelOrdinal) ? null : reader.GetValue(labelOrdinal) as string;
					}
					if(payloadOrdinal >= 0)
					{
						record.payload = reader.IsDBNull(payloadOrdinal) ? null : reader.GetValue(payloadOrdinal) as byte[];
					}
					if(checksumOrdinal >= 0)
					{
						record.checksum = reader.IsDBNull(checksumOrdinal) ? null : reader.GetValue(checksumOrdinal) as byte[];
					}
					// The same rule as in CacheRecord.LoadById holds: the last row read for an id
					// replaces any earlier one.
					result[record.id] = record;
                }
              }
              
              // Each call returns a new dictionary of newly built records, so records are not
              // shared between calls.
              return result;
        }
    }
}
