/*
 * Loads four kinds of rows from the database into small read-only record objects, one class per
 * kind, each with a static Load that runs one query and maps columns onto private fields. Every
 * Load takes a Database2, a connection and an optional transaction, builds its command from a
 * StringTable entry, resolves column positions once, then builds one record per row. Fields are
 * written only inside the owning class's Load, so callers see the values as they were read.
 * LookupRecord and DetailedRecord3 come back keyed by id, while ValueLink and ValuePair come back
 * as lists that keep every row in reader order.
 */
using System.Data;
using System.Data.Common;
using System;
using System.Collections.Generic;
using TagLib;
namespace App.Data
{
    /// <summary>
    /// Id, name and an optional start and end value read from one query; the properties have no
    /// setters, so only Load fills an instance.
    /// </summary>
    internal sealed class LookupRecord
    {
        private long id;
        private string name;
        /// <summary>
        /// Both bounds start as null, so a SQL NULL leaves a bound unset rather than turning it
        /// into zero.
        /// </summary>
        private Nullable<long> rangeStart = null;
        private Nullable<long> rangeEnd = null;
        /// <summary>
        /// constructor
        ///</summary>
        public LookupRecord()
        {
        }
        internal long Id
        {
            get
            {
                return this.id;
            }
        }
        internal string Name
        {
            get
            {
                return this.name;
            }
        }
        internal Nullable<long> RangeStart
        {
            get
            {
                return this.rangeStart;
            }
        }
        internal Nullable<long> RangeEnd
        {
            get
            {
                return this.rangeEnd;
            }
        }
        /// <summary>
        /// Runs the query at StringTable entry 19570 and returns one LookupRecord per distinct id.
        /// The connection and optional transaction are handed to CreateCommand as given, and Load
        /// never disposes them, so the caller keeps ownership of both.
        /// </summary>
        internal static Dictionary<long, LookupRecord> Load(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, LookupRecord> result = new Dictionary<long, LookupRecord>();
            
            // The command is disposed when this block ends, and the reader declared inside it is
            // disposed first, at the close of the same block.
            using (DbCommand command = database.CreateCommand(StringTable.ReadString(19570), connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                
                // Column positions are looked up once, before the loop, so each row is read by
                // index instead of matching column names again.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int nameOrdinal = reader.GetOrdinal(StringTable.ReadString(19623));
                int rangeStartOrdinal = reader.GetOrdinal(StringTable.ReadString(19636));
                int rangeEndOrdinal = reader.GetOrdinal(StringTable.ReadString(19651));
                while (reader.Read())
                {
                    LookupRecord record = new LookupRecord();
                    
                    if (idOrdinal >= 0)
                    {
                        // This is a direct unboxing, so the id value must be a non-null 64-bit
                        // integer. DBNull or a boxed Int32 throws InvalidCastException, which ends
                        // Load without returning a result.
                        record.id = (long)reader.GetValue(idOrdinal);
                    }
                    
                    if (nameOrdinal >= 0)
                    {
                        // IsDBNull is checked first because GetValue returns DBNull.Value rather
                        // than null. The as cast then also gives null for any value that is not a
                        // string.
                        record.name = reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as string;
                    }
                    
                    if (rangeStartOrdinal >= 0)
                    {
                        // The as cast succeeds only for a boxed long. A column returned as Int32
                        // 5, for example, becomes null here without error, unlike the strict id
                        // cast.
                        record.rangeStart = reader.IsDBNull(rangeStartOrdinal) ? default(Nullable<long>) : reader.GetValue(rangeStartOrdinal) as Nullable<long>;
                    }
                    
                    if (rangeEndOrdinal >= 0)
                    {
                        record.rangeEnd = reader.IsDBNull(rangeEndOrdinal) ? default(Nullable<long>) : reader.GetValue(rangeEndOrdinal) as Nullable<long>;
                    }
                    // Indexer assignment is used, not Add, so a repeated id overwrites silently.
                    // Rows with ids 7 and then 7 leave one entry holding the second row.
                    result[record.id] = record;
                }
            }
            // An empty result set gives an empty dictionary, never null.
            return result;
        }
    }

    /// <summary>
    /// Record with an id, eight optional integers and three optional strings, filled only through
    /// Load.
    /// </summary>
    internal sealed class DetailedRecord3
    {
        private long id;
        /// <summary>
        /// All eight numeric fields start as null, so a SQL NULL maps to no value rather than to 0.
        /// </summary>
        private Nullable<long> firstValue = null;
        private Nullable<long> secondValue = null;
        private Nullable<long> thirdValue = null;
        private Nullable<long> fourthValue = null;
        private Nullable<long> fifthValue = null;
        private Nullable<long> sixthValue = null;
        private Nullable<long> seventhValue = null;
        private Nullable<long> eighthValue = null;
        /// <summary>
        /// The three text fields default to null and stay null for a SQL NULL or a value that is
        /// not a string.
        /// </summary>
        private string title;
        private string description;
        private string code;
        /// <summary>
        /// constructor
        ///</summary>
        public DetailedRecord3()
        {
        }
        internal long Id
        {
            get
            {
                return this.id;
            }
        }
        internal Nullable<long> FirstValue
        {
            get
            {
                return this.firstValue;
            }
        }
        internal Nullable<long> SecondValue
        {
            get
            {
                return this.secondValue;
            }
        }
        internal Nullable<long> ThirdValue
        {
            get
            {
                return this.thirdValue;
            }
        }
        internal Nullable<long> FourthValue
        {
            get
            {
                return this.fourthValue;
            }
        }
        internal Nullable<long> FifthValue
        {
            get
            {
                return this.fifthValue;
            }
        }
        internal Nullable<long> SixthValue
        {
            get
            {
                return this.sixthValue;
            }
        }
        internal Nullable<long> SeventhValue
        {
            get
            {
                return this.seventhValue;
            }
        }
        internal Nullable<long> EighthValue
        {
            get
            {
                return this.eighthValue;
            }
        }
        internal string Title
        {
            get
            {
                return this.title;
            }
        }
        internal string Description
        {
            get
            {
                return this.description;
            }
        }
        internal string Code
        {
            get
            {
                return this.code;
            }
        }
        /// <summary>
        /// Follows the same pattern as LookupRecord.Load over the query at StringTable entry 19662,
        /// with twelve column lookups, and keys the result by id.
        /// </summary>
        internal static Dictionary<long, DetailedRecord3> Load(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, DetailedRecord3> result = new Dictionary<long, DetailedRecord3>();
            
            using (DbCommand command = database.CreateCommand(StringTable.ReadString(19662), connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                
                // Each StringTable entry here decides which result column feeds which property, so
                // changing an entry number moves a different column into that property.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int firstOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int secondOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int thirdOrdinal = reader.GetOrdinal(StringTable.ReadString(19715));
                int fourthOrdinal = reader.GetOrdinal(StringTable.ReadString(19746));
                int fifthOrdinal = reader.GetOrdinal(StringTable.ReadString(17972));
                int sixthOrdinal = reader.GetOrdinal(StringTable.ReadString(17985));
                int seventhOrdinal = reader.GetOrdinal(StringTable.ReadString(19759));
                int eighthOrdinal = reader.GetOrdinal(StringTable.ReadString(19168));
                int titleOrdinal = reader.GetOrdinal(StringTable.ReadString(19245));
                int descriptionOrdinal = reader.GetOrdinal(StringTable.ReadString(18056));
                int codeOrdinal = reader.GetOrdinal(StringTable.ReadString(19264));
                while (reader.Read())
                {
                    DetailedRecord3 record = new DetailedRecord3();
                    
                    if (idOrdinal >= 0)
                    {
                        // Uses the same strict unboxing as LookupRecord: a NULL or non-long id
                        // throws and stops the load.
                        record.id = (long)reader.GetValue(idOrdinal);
                    }
                    
                    if (firstOrdinal >= 0)
                    {
                        // Every nullable numeric field uses the same two-step read: DBNull gives
                        // null, and a value that is not a long also gives null through the as
                        // cast.
                        record.firstValue = reader.IsDBNull(firstOrdinal) ? default(Nullable<long>) : reader.GetValue(firstOrdinal) as Nullable<long>;
                    }
                    
                    if (secondOrdinal >= 0)
                    {
                        record.secondValue = reader.IsDBNull(secondOrdinal) ? default(Nullable<long>) : reader.GetValue(secondOrdinal) as Nullable<long>;
                    }
                    
                    if (thirdOrdinal >= 0)
                    {
                        record.thirdValue = reader.IsDBNull(thirdOrdinal) ? default(Nullable<long>) : reader.GetValue(thirdOrdinal) as Nullable<long>;
                    }
                    
                    if (fourthOrdinal >= 0)
                    {
                        record.fourthValue = reader.IsDBNull(fourthOrdinal) ? default(Nullable<long>) : reader.GetValue(fourthOrdinal) as Nullable<long>;
                    }
                    
                    if (fifthOrdinal >= 0)
                    {
                        record.fifthValue = reader.IsDBNull(fifthOrdinal) ? default(Nullable<long>) : reader.GetValue(fifthOrdinal) as Nullable<long>;
                    }
                    
                    if (sixthOrdinal >= 0)
                    {
                        record.sixthValue = reader.IsDBNull(sixthOrdinal) ? default(Nullable<long>) : reader.GetValue(sixthOrdinal) as Nullable<long>;
                    }
                    
                    if (seventhOrdinal >= 0)
                    {
                        record.seventhValue = reader.IsDBNull(seventhOrdinal) ? default(Nullable<long>) : reader.GetValue(seventhOrdinal) as Nullable<long>;
                    }
                    
                    if (eighthOrdinal >= 0)
                    {
                        record.eighthValue = reader.IsDBNull(eighthOrdinal) ? default(Nullable<long>) : reader.GetValue(eighthOrdinal) as Nullable<long>;
                    }
                    
                    if (titleOrdinal >= 0)
                    {
                        // The text columns follow the same rule, with null for a SQL NULL or a
                        // value that is not a string.
                        record.title = reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string;
                    }
                    
                    if (descriptionOrdinal >= 0)
                    {
                        record.description = reader.IsDBNull(descriptionOrdinal) ? null : reader.GetValue(descriptionOrdinal) as string;
                    }
                    
                    if (codeOrdinal >= 0)
                    {
                        record.code = reader.IsDBNull(codeOrdinal) ? null : reader.GetValue(codeOrdinal) as string;
                    }
                    // A later row with an id already in the dictionary replaces the earlier
                    // record.
                    result[record.id] = record;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Pair of ids with an optional weight. Unlike the keyed records, Load returns every row,
    /// duplicates included, in the order the reader delivers them.
    /// </summary>
    internal sealed class ValueLink
    {
        private long leftId;
        private long rightId;
        private Nullable<long> weight = null;
        /// <summary>
        /// constructor
        ///</summary>
        public ValueLink()
        {
        }
        internal long LeftId
        {
            get
            {
                return this.leftId;
            }
        }
        internal long RightId
        {
            get
            {
                return this.rightId;
            }
        }
        internal Nullable<long> Weight
        {
            get
            {
                return this.weight;
            }
        }
        /// <summary>
        /// Reads the query at StringTable entry 19784. Both id columns are unboxed strictly, while
        /// the weight is read with the lenient as cast.
        /// </summary>
        internal static List<ValueLink> Load(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            List<ValueLink> result = new List<ValueLink>();
            
            using (DbCommand command = database.CreateCommand(StringTable.ReadString(19784), connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                
                int leftOrdinal = reader.GetOrdinal(StringTable.ReadString(19841));
                int rightOrdinal = reader.GetOrdinal(StringTable.ReadString(17317));
                int weightOrdinal = reader.GetOrdinal(StringTable.ReadString(19862));
                while (reader.Read())
                {
                    ValueLink link = new ValueLink();
                    
                    if (leftOrdinal >= 0)
                    {
                        // The left and right ids must be non-null 64-bit integers, or the cast
                        // throws and the list built so far is discarded.
                        link.leftId = (long)reader.GetValue(leftOrdinal);
                    }
                    
                    if (rightOrdinal >= 0)
                    {
                        link.rightId = (long)reader.GetValue(rightOrdinal);
                    }
                    
                    if (weightOrdinal >= 0)
                    {
                        // A NULL weight and a weight of 0 stay distinguishable: the first gives
                        // null and the second gives 0.
                        link.weight = reader.IsDBNull(weightOrdinal) ? default(Nullable<long>) : reader.GetValue(weightOrdinal) as Nullable<long>;
                    }
                    // Add keeps duplicates, so two rows with the same left and right ids give two
                    // links.
                    result.Add(link);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Has the same shape as ValueLink but is filled from its own query and its own column entries.
    /// The two types are distinct even though their members match.
    /// </summary>
    internal sealed class ValuePair
    {
        private long leftId;
        private long rightId;
        private Nullable<long> weight = null;
        /// <summary>
        /// constructor
        ///</summary>
        public ValuePair()
        {
        }
        internal long LeftId
        {
            get
            {
                return this.leftId;
            }
        }
        internal long RightId
        {
            get
            {
                return this.rightId;
            }
        }
        internal Nullable<long> Weight
        {
            get
            {
                return this.weight;
            }
        }
        /// <summary>
        /// Reads the query at StringTable entry 19891, with the same mapping rules as
        /// ValueLink.Load.
        /// </summary>
        internal static List<ValuePair> Load(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            List<ValuePair> result = new List<ValuePair>();
            
            using (DbCommand command = database.CreateCommand(StringTable.ReadString(19891), connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                
                int leftOrdinal = reader.GetOrdinal(StringTable.ReadString(19940));
                int rightOrdinal = reader.GetOrdinal(StringTable.ReadString(19961));
                int weightOrdinal = reader.GetOrdinal(StringTable.ReadString(19982));
                while (reader.Read())
                {
                    ValuePair pair = new ValuePair();
                    
                    if (leftOrdinal >= 0)
                    {
                        // Uses the same strict unboxing as ValueLink: a NULL or non-long id
                        // throws.
                        pair.leftId = (long)reader.GetValue(leftOrdinal);
                    }
                    
                    if (rightOrdinal >= 0)
                    {
                        pair.rightId = (long)reader.GetValue(rightOrdinal);
                    }
                    
                    if (weightOrdinal >= 0)
                    {
                        // The weight is null for a SQL NULL or for a value that is not a long.
                        pair.weight = reader.IsDBNull(weightOrdinal) ? default(Nullable<long>) : reader.GetValue(weightOrdinal) as Nullable<long>;
                    }
                    result.Add(pair);
                }
            }
            // A new list is built on each call, so a caller can modify it without affecting later
            // loads.
            return result;
        }
    }
}
