/*
 * Loads three kinds of rows from a database into read-only record objects. Each class has a static
 * loader that builds a command through Database2.CreateCommand, using query text from StringTable,
 * on the caller's connection and optional transaction. The loader looks up the column ordinals
 * once, then creates one record per row and writes its private fields directly, since the
 * properties have no setters. ItemRecord4 returns its records in a dictionary keyed by ItemId.
 * LinkRecord2 and PairRecord return lists in the order the reader yields the rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Data
{
    /// <summary>
    /// One item row: a required id, eight nullable numbers and three strings. Only LoadDictionary
    /// gives these fields values, because nothing else in the class writes them.
    /// </summary>
    internal sealed class ItemRecord4
    {
        private long itemId;
        private string textOne;
        private string textTwo;
        private string textThree;
        /// <summary>
        /// Null here means either a database NULL or a stored value that was not boxed as a long,
        /// because the loader converts with "as long?".
        /// </summary>
        private long? optionalNumberOne = default(long?);
        private long? optionalNumberTwo = default(long?);
        private long? optionalNumberThree = default(long?);
        private long? optionalNumberFour = default(long?);
        private long? optionalNumberFive = default(long?);
        private long? optionalNumberSix = default(long?);
        private long? optionalNumberSeven = default(long?);
        private long? optionalNumberEight = default(long?);

        /// <summary>
        /// Leaves every field at its default (0, null strings, null numbers). LoadDictionary fills
        /// the fields after construction, which it can do because it belongs to the same class.
        /// </summary>
        public ItemRecord4()
        {
        }

        internal long ItemId
        {
            get
            {
                return this.itemId;
            }
        }

        internal long? OptionalNumberOne
        {
            get
            {
                return this.optionalNumberOne;
            }
        }

        internal long? OptionalNumberTwo
        {
            get
            {
                return this.optionalNumberTwo;
            }
        }

        internal long? OptionalNumberThree
        {
            get
            {
                return this.optionalNumberThree;
            }
        }

        internal long? OptionalNumberFour
        {
            get
            {
                return this.optionalNumberFour;
            }
        }

        internal long? OptionalNumberFive
        {
            get
            {
                return this.optionalNumberFive;
            }
        }

        internal long? OptionalNumberSix
        {
            get
            {
                return this.optionalNumberSix;
            }
        }

        internal long? OptionalNumberSeven
        {
            get
            {
                return this.optionalNumberSeven;
            }
        }

        internal long? OptionalNumberEight
        {
            get
            {
                return this.optionalNumberEight;
            }
        }

        internal string TextOne
        {
            get
            {
                return this.textOne;
            }
        }

        internal string TextTwo
        {
            get
            {
                return this.textTwo;
            }
        }

        internal string TextThree
        {
            get
            {
                return this.textThree;
            }
        }

        /// <summary>
        /// Builds a new dictionary on every call. The transaction is only passed through to
        /// CreateCommand; when it is omitted, null is passed. A query that returns no rows gives an
        /// empty dictionary, not null.
        /// </summary>
        internal static Dictionary<long, ItemRecord4> LoadDictionary(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, ItemRecord4> result = new Dictionary<long, ItemRecord4>();

            // The nested usings dispose the reader first and then the command, even when reading
            // throws.
            using(DbCommand command = database.CreateCommand(StringTable.ReadString(19662), connection, transaction))
            using (DbDataReader reader = command.ExecuteReader())
            {
                // Looking up each ordinal once, before the loop, lets every row read its columns
                // by index instead of searching by name each time.
                int itemIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int optionalNumberOneOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int optionalNumberTwoOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int optionalNumberThreeOrdinal = reader.GetOrdinal(StringTable.ReadString(19715));
                int optionalNumberFourOrdinal = reader.GetOrdinal(StringTable.ReadString(19746));
                int optionalNumberFiveOrdinal = reader.GetOrdinal(StringTable.ReadString(17972));
                int optionalNumberSixOrdinal = reader.GetOrdinal(StringTable.ReadString(17985));
                int optionalNumberSevenOrdinal = reader.GetOrdinal(StringTable.ReadString(19759));
                int optionalNumberEightOrdinal = reader.GetOrdinal(StringTable.ReadString(19168));
                int textOneOrdinal = reader.GetOrdinal(StringTable.ReadString(19245));
                int textTwoOrdinal = reader.GetOrdinal(StringTable.ReadString(18056));
                int textThreeOrdinal = reader.GetOrdinal(StringTable.ReadString(19264));

                while (reader.Read())
                {
                    ItemRecord4 record = new ItemRecord4();

                    // The direct unbox throws InvalidCastException if the id column holds DBNull,
                    // or a value boxed as another type such as int. One bad row therefore aborts
                    // the whole load.
                    if (itemIdOrdinal >= 0)
                    {
                        record.itemId = (long)reader.GetValue(itemIdOrdinal);
                    }

                    if (optionalNumberOneOrdinal >= 0)
                    {
                        // The IsDBNull check maps a database NULL to an empty long?. The "as"
                        // conversion also gives null, without throwing, when the value is boxed as
                        // a type other than long; for example, an int 7 becomes null, not 7.
                        record.optionalNumberOne = reader.IsDBNull(optionalNumberOneOrdinal) ? new long?() : reader.GetValue(optionalNumberOneOrdinal) as long?;
                    }

                    if (optionalNumberTwoOrdinal >= 0)
                    {
                        record.optionalNumberTwo = reader.IsDBNull(optionalNumberTwoOrdinal) ? new long?() : reader.GetValue(optionalNumberTwoOrdinal) as long?;
                    }

                    if (optionalNumberThreeOrdinal >= 0)
                    {
                        record.optionalNumberThree = reader.IsDBNull(optionalNumberThreeOrdinal) ? new long?() : reader.GetValue(optionalNumberThreeOrdinal) as long?;
                    }

                    if (optionalNumberFourOrdinal >= 0)
                    {
                        record.optionalNumberFour = reader.IsDBNull(optionalNumberFourOrdinal) ? new long?() : reader.GetValue(optionalNumberFourOrdinal) as long?;
                    }

                    if (optionalNumberFiveOrdinal >= 0)
                    {
                        record.optionalNumberFive = reader.IsDBNull(optionalNumberFiveOrdinal) ? new long?() : reader.GetValue(optionalNumberFiveOrdinal) as long?;
                    }

                    if (optionalNumberSixOrdinal >= 0)
                    {
                        record.optionalNumberSix = reader.IsDBNull(optionalNumberSixOrdinal) ? new long?() : reader.GetValue(optionalNumberSixOrdinal) as long?;
                    }

                    if (optionalNumberSevenOrdinal >= 0)
                    {
                        record.optionalNumberSeven = reader.IsDBNull(optionalNumberSevenOrdinal) ? new long?() : reader.GetValue(optionalNumberSevenOrdinal) as long?;
                    }

                    if (optionalNumberEightOrdinal >= 0)
                    {
                        record.optionalNumberEight = reader.IsDBNull(optionalNumberEightOrdinal) ? new long?() : reader.GetValue(optionalNumberEightOrdinal) as long?;
                    }

                    if (textOneOrdinal >= 0)
                    {
                        // A NULL or a non-string value both end up as a null string.
                        record.textOne = reader.IsDBNull(textOneOrdinal) ? null : reader.GetValue(textOneOrdinal) as string;
                    }

                    if (textTwoOrdinal >= 0)
                    {
                        record.textTwo = reader.IsDBNull(textTwoOrdinal) ? null : reader.GetValue(textTwoOrdinal) as string;
                    }

                    if (textThreeOrdinal >= 0)
                    {
                        record.textThree = reader.IsDBNull(textThreeOrdinal) ? null : reader.GetValue(textThreeOrdinal) as string;
                    }

                    // The indexer assignment replaces any earlier entry with the same key. If two
                    // rows both have id 5, the later row wins, and the dictionary holds one entry
                    // for that id.
                    result[record.ItemId] = record;
                }
            }

            return result;
        }
    }
}

namespace App.Data
{
    /// <summary>
    /// One link row: two required ids and one nullable number. Only LoadList sets these fields.
    /// </summary>
    internal sealed class LinkRecord2
    {
        private long sourceId;
        private long targetId;
        private long? optionalNumber = default(long?);

        /// <summary>
        /// Fields keep their defaults until LoadList writes them.
        /// </summary>
        public LinkRecord2()
        {
        }

        internal long SourceId
        {
            get
            {
                return this.sourceId;
            }
        }

        internal long TargetId
        {
            get
            {
                return this.targetId;
            }
        }

        internal long? OptionalNumber
        {
            get
            {
                return this.optionalNumber;
            }
        }

        /// <summary>
        /// Unlike LoadDictionary, this keeps every row, including duplicate id pairs, in the order
        /// the reader returns them. An empty result set gives an empty list.
        /// </summary>
        internal static List<LinkRecord2> LoadList(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            List<LinkRecord2> result = new List<LinkRecord2>();

            // The reader is disposed before the command, and both are disposed if a cast in the
            // loop throws.
            using(DbCommand command = database.CreateCommand(StringTable.ReadString(20011), connection, transaction))
            using (DbDataReader reader = command.ExecuteReader())
            {
                int sourceIdOrdinal = reader.GetOrdinal(StringTable.ReadString(20068));
                int targetIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17317));
                int optionalNumberOrdinal = reader.GetOrdinal(StringTable.ReadString(20089));

                while (reader.Read())
                {
                    LinkRecord2 record = new LinkRecord2();

                    if (sourceIdOrdinal >= 0)
                    {
                        // Both ids are unboxed directly, so a NULL or a value not boxed as long
                        // throws InvalidCastException and abandons the rows read so far.
                        record.sourceId = (long)reader.GetValue(sourceIdOrdinal);
                    }

                    if (targetIdOrdinal >= 0)
                    {
                        record.targetId = (long)reader.GetValue(targetIdOrdinal);
                    }

                    if (optionalNumberOrdinal >= 0)
                    {
                        // A NULL or a value of another boxed type both give null here, so a caller
                        // cannot tell the two cases apart.
                        record.optionalNumber = reader.IsDBNull(optionalNumberOrdinal) ? new long?() : reader.GetValue(optionalNumberOrdinal) as long?;
                    }

                    // Each row gets its own new instance, so no two list entries share an object.
                    result.Add(record);
                }
            }

            return result;
        }
    }
}

namespace App.Data
{
    /// <summary>
    /// Same shape and loading steps as LinkRecord2, but it reads a different command and different
    /// column names, so the two classes can change independently.
    /// </summary>
    internal sealed class PairRecord
    {
        private long sourceKey;
        private long targetKey;
        private long? optionalNumber = default(long?);

        /// <summary>
        /// Fields keep their defaults until LoadList writes them.
        /// </summary>
        public PairRecord()
        {
        }

        internal long SourceKey
        {
            get
            {
                return this.sourceKey;
            }
        }

        internal long TargetKey
        {
            get
            {
                return this.targetKey;
            }
        }

        internal long? OptionalNumber
        {
            get
            {
                return this.optionalNumber;
            }
        }

        /// <summary>
        /// Returns a fresh list on every call, in reader order and with no de-duplication. The
        /// transaction argument is only handed on to CreateCommand.
        /// </summary>
        internal static List<PairRecord> LoadList(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            List<PairRecord> result = new List<PairRecord>();

            using(DbCommand command = database.CreateCommand(StringTable.ReadString(20118), connection, transaction))
            using (DbDataReader reader = command.ExecuteReader())
            {
                // Ordinals are resolved once here and reused for every row in the loop.
                int sourceKeyOrdinal = reader.GetOrdinal(StringTable.ReadString(20167));
                int targetKeyOrdinal = reader.GetOrdinal(StringTable.ReadString(20188));
                int optionalNumberOrdinal = reader.GetOrdinal(StringTable.ReadString(20209));

                while (reader.Read())
                {
                    PairRecord record = new PairRecord();

                    if (sourceKeyOrdinal >= 0)
                    {
                        // Like the id casts in the other loaders, these unboxings throw on NULL or
                        // on a non-long value instead of leaving 0.
                        record.sourceKey = (long)reader.GetValue(sourceKeyOrdinal);
                    }

                    if (targetKeyOrdinal >= 0)
                    {
                        record.targetKey = (long)reader.GetValue(targetKeyOrdinal);
                    }

                    if (optionalNumberOrdinal >= 0)
                    {
                        // The IsDBNull check comes first because "as long?" applied to DBNull
                        // would also give null. The check keeps the NULL case explicit, and "as"
                        // still turns a mistyped value into null instead of throwing.
                        record.optionalNumber = reader.IsDBNull(optionalNumberOrdinal) ? new long?() : reader.GetValue(optionalNumberOrdinal) as long?;
                    }

                    // Rows are appended in read order, so list position matches the order of the
                    // result set.
                    result.Add(record);
                }
            }

            return result;
        }
    }
}
