/*
 * Loads two kinds of record rows from a database into dictionaries keyed by record id. Each type
 * has a static loader that asks the given Database2 for a command built from query text read out
 * of StringTable. The loader runs that command on the caller's connection and optional
 * transaction, then copies each row's columns into a new instance through its private fields.
 * Other code can only read the values through getters, so these loaders are the only place that
 * fills an instance. RecordSummary holds an id, five nullable references and two byte arrays, and
 * RecordDetail2 holds an id, twelve nullable references, a label and two byte arrays.
 */
namespace App.Data
{
    /// <summary>
    /// Read-only view of one row from the summary query, filled only by LoadSummaries.
    /// </summary>
    internal sealed class RecordSummary
    {
        private long id;
        /// <summary>
        /// Stays null when the row holds DB null, when the value is not a byte array, or when the
        /// column is absent.
        /// </summary>
        private byte[] rawContent;
        private byte[] rawSignature;
        /// <summary>
        /// Each reference starts as null and stays null unless its column is present and holds an
        /// Int64 value.
        /// </summary>
        private long? firstRef = default(long?);
        private long? secondRef = default(long?);
        private long? thirdRef = default(long?);
        private long? fourthRef = default(long?);
        private long? fifthRef = default(long?);
        /// <summary>
        /// Leaves the id at 0 and every other field null, which is what a column the loader skips
        /// will show.
        /// </summary>
        public RecordSummary()
        {
        }
        internal long RecordId
        {
            get
            {
                return id;
            }
        }
        internal long? FirstRef
        {
            get
            {
                return firstRef;
            }
        }
        internal long? SecondRef
        {
            get
            {
                return secondRef;
            }
        }
        internal long? ThirdRef
        {
            get
            {
                return thirdRef;
            }
        }
        internal long? FourthRef
        {
            get
            {
                return fourthRef;
            }
        }
        internal long? FifthRef
        {
            get
            {
                return fifthRef;
            }
        }
        /// <summary>
        /// Returns the stored array itself rather than a copy, so a change a caller makes to it is
        /// seen by every holder of this summary.
        /// </summary>
        internal byte[] RawContent
        {
            get
            {
                return rawContent;
            }
        }
        internal byte[] RawSignature
        {
            get
            {
                return rawSignature;
            }
        }
        /// <summary>
        /// Reads every row of the summary query into a dictionary keyed by id. The connection must
        /// already be usable for the command to execute. The transaction, null by default, is
        /// handed on to Database2.CreateCommand unchanged.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, RecordSummary> LoadSummaries(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, RecordSummary> result = new System.Collections.Generic.Dictionary<long, RecordSummary>();
            // The reader is disposed before the command, and both are disposed before the method
            // returns, so the caller's connection is free for other commands afterwards.
            using (System.Data.Common.DbCommand command = database.CreateCommand(StringTable.ReadString(18427), connection, transaction))
            using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
            {
                // Column positions are looked up once, before the loop, so each row is read by
                // ordinal rather than by name.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int firstRefOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int secondRefOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int thirdRefOrdinal = reader.GetOrdinal(StringTable.ReadString(18241));
                int fourthRefOrdinal = reader.GetOrdinal(StringTable.ReadString(17972));
                int fifthRefOrdinal = reader.GetOrdinal(StringTable.ReadString(20238));
                int rawContentOrdinal = reader.GetOrdinal(StringTable.ReadString(18466));
                int rawSignatureOrdinal = reader.GetOrdinal(StringTable.ReadString(18487));
                while (reader.Read())
                {
                    RecordSummary summary = new RecordSummary();
                    // A field is assigned only when its ordinal is not negative, so any column
                    // that is skipped keeps the default set at construction.
                    if (idOrdinal >= 0)
                    {
                        // This is an unboxing cast, so the id column must hold an Int64. A DB null
                        // or a value of another numeric type such as Int32 throws
                        // InvalidCastException here.
                        summary.id = (long)reader.GetValue(idOrdinal);
                    }
                    if (firstRefOrdinal >= 0)
                    {
                        // The as long? conversion does not throw: a value boxed as any type other
                        // than Int64 becomes null, the same as a DB null.
                        summary.firstRef = reader.IsDBNull(firstRefOrdinal) ? (long?)null : reader.GetValue(firstRefOrdinal) as long?;
                    }
                    if (secondRefOrdinal >= 0)
                    {
                        summary.secondRef = reader.IsDBNull(secondRefOrdinal) ? (long?)null : reader.GetValue(secondRefOrdinal) as long?;
                    }
                    if (thirdRefOrdinal >= 0)
                    {
                        summary.thirdRef = reader.IsDBNull(thirdRefOrdinal) ? (long?)null : reader.GetValue(thirdRefOrdinal) as long?;
                    }
                    if (fourthRefOrdinal >= 0)
                    {
                        summary.fourthRef = reader.IsDBNull(fourthRefOrdinal) ? (long?)null : reader.GetValue(fourthRefOrdinal) as long?;
                    }
                    if (fifthRefOrdinal >= 0)
                    {
                        summary.fifthRef = reader.IsDBNull(fifthRefOrdinal) ? (long?)null : reader.GetValue(fifthRefOrdinal) as long?;
                    }
                    if (rawContentOrdinal >= 0)
                    {
                        // A non-binary value in this column becomes null rather than raising an
                        // error.
                        summary.rawContent = reader.IsDBNull(rawContentOrdinal) ? null : reader.GetValue(rawContentOrdinal) as byte[];
                    }
                    if (rawSignatureOrdinal >= 0)
                    {
                        summary.rawSignature = reader.IsDBNull(rawSignatureOrdinal) ? null : reader.GetValue(rawSignatureOrdinal) as byte[];
                    }
                    // Assigning through the indexer means that when two rows share an id, the
                    // later row replaces the earlier one without an error.
                    result[summary.id] = summary;
                }
            }
            // If the query returns no rows, the result is an empty dictionary, never null.
            return result;
        }
    }
    /// <summary>
    /// Wider read-only row built by LoadDetails: twelve nullable references, a label and two byte
    /// arrays, filled from a separate query.
    /// </summary>
    internal sealed class RecordDetail2
    {
        private long id;
        private string label;
        private byte[] blob;
        private byte[] signature;
        private long? firstRef = default(long?);
        private long? secondRef = default(long?);
        private long? thirdRef = default(long?);
        private long? fourthRef = default(long?);
        private long? fifthRef = default(long?);
        private long? sixthRef = default(long?);
        private long? seventhRef = default(long?);
        private long? eighthRef = default(long?);
        private long? ninthRef = default(long?);
        private long? tenthRef = default(long?);
        private long? eleventhRef = default(long?);
        private long? twelfthRef = default(long?);
        /// <summary>
        /// As with RecordSummary, a new instance has id 0 and every reference, the label and both
        /// arrays set to null.
        /// </summary>
        public RecordDetail2()
        {
        }
        internal long RecordId
        {
            get
            {
                return id;
            }
        }
        internal long? FirstRef
        {
            get
            {
                return firstRef;
            }
        }
        internal long? SecondRef
        {
            get
            {
                return secondRef;
            }
        }
        internal long? ThirdRef
        {
            get
            {
                return thirdRef;
            }
        }
        internal long? FourthRef
        {
            get
            {
                return fourthRef;
            }
        }
        internal long? FifthRef
        {
            get
            {
                return fifthRef;
            }
        }
        internal long? SixthRef
        {
            get
            {
                return sixthRef;
            }
        }
        internal long? SeventhRef
        {
            get
            {
                return seventhRef;
            }
        }
        internal long? EighthRef
        {
            get
            {
                return eighthRef;
            }
        }
        internal long? NinthRef
        {
            get
            {
                return ninthRef;
            }
        }
        internal long? TenthRef
        {
            get
            {
                return tenthRef;
            }
        }
        internal long? EleventhRef
        {
            get
            {
                return eleventhRef;
            }
        }
        internal long? TwelfthRef
        {
            get
            {
                return twelfthRef;
            }
        }
        internal string Label
        {
            get
            {
                return label;
            }
        }
        internal byte[] Blob
        {
            get
            {
                return blob;
            }
        }
        /// <summary>
        /// Hands out the stored array without copying it, the same as Blob.
        /// </summary>
        internal byte[] Signature
        {
            get
            {
                return signature;
            }
        }
        /// <summary>
        /// Works the same way as LoadSummaries but runs a different query and maps more columns. It
        /// returns a dictionary keyed by id in which a later row with a duplicate id wins, and an
        /// empty dictionary when there are no rows.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, RecordDetail2> LoadDetails(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, RecordDetail2> result = new System.Collections.Generic.Dictionary<long, RecordDetail2>();
            using (System.Data.Common.DbCommand command = database.CreateCommand(StringTable.ReadString(18524), connection, transaction))
            using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
            {
                // The id and the first two references are looked up with the same StringTable
                // entries that LoadSummaries uses. The remaining columns use their own entries.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int firstRefOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int secondRefOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int thirdRefOrdinal = reader.GetOrdinal(StringTable.ReadString(18579));
                int fourthRefOrdinal = reader.GetOrdinal(StringTable.ReadString(18604));
                int fifthRefOrdinal = reader.GetOrdinal(StringTable.ReadString(18641));
                int sixthRefOrdinal = reader.GetOrdinal(StringTable.ReadString(18678));
                int seventhRefOrdinal = reader.GetOrdinal(StringTable.ReadString(18390));
                int eighthRefOrdinal = reader.GetOrdinal(StringTable.ReadString(18689));
                int ninthRefOrdinal = reader.GetOrdinal(StringTable.ReadString(18724));
                int tenthRefOrdinal = reader.GetOrdinal(StringTable.ReadString(20257));
                int eleventhRefOrdinal = reader.GetOrdinal(StringTable.ReadString(18768));
                int twelfthRefOrdinal = reader.GetOrdinal(StringTable.ReadString(18815));
                int labelOrdinal = reader.GetOrdinal(StringTable.ReadString(18870));
                int blobOrdinal = reader.GetOrdinal(StringTable.ReadString(18118));
                int signatureOrdinal = reader.GetOrdinal(StringTable.ReadString(18883));
                // Each row gets a new RecordDetail2, so no values carry over from one row to the
                // next.
                while (reader.Read())
                {
                    RecordDetail2 detail = new RecordDetail2();
                    if (idOrdinal >= 0)
                    {
                        // The id must be stored as Int64. A DB null or any other type throws here
                        // and ends the load, with the partly built dictionary discarded.
                        detail.id = (long)reader.GetValue(idOrdinal);
                    }
                    if (firstRefOrdinal >= 0)
                    {
                        detail.firstRef = reader.IsDBNull(firstRefOrdinal) ? (long?)null : reader.GetValue(firstRefOrdinal) as long?;
                    }
                    if (secondRefOrdinal >= 0)
                    {
                        detail.secondRef = reader.IsDBNull(secondRefOrdinal) ? (long?)null : reader.GetValue(secondRefOrdinal) as long?;
                    }
                    if (thirdRefOrdinal >= 0)
                    {
                        detail.thirdRef = reader.IsDBNull(thirdRefOrdinal) ? (long?)null : reader.GetValue(thirdRefOrdinal) as long?;
                    }
                    if (fourthRefOrdinal >= 0)
                    {
                        detail.fourthRef = reader.IsDBNull(fourthRefOrdinal) ? (long?)null : reader.GetValue(fourthRefOrdinal) as long?;
                    }
                    if (fifthRefOrdinal >= 0)
                    {
                        detail.fifthRef = reader.IsDBNull(fifthRefOrdinal) ? (long?)null : reader.GetValue(fifthRefOrdinal) as long?;
                    }
                    if (sixthRefOrdinal >= 0)
                    {
                        detail.sixthRef = reader.IsDBNull(sixthRefOrdinal) ? (long?)null : reader.GetValue(sixthRefOrdinal) as long?;
                    }
                    if (seventhRefOrdinal >= 0)
                    {
                        detail.seventhRef = reader.IsDBNull(seventhRefOrdinal) ? (long?)null : reader.GetValue(seventhRefOrdinal) as long?;
                    }
                    if (eighthRefOrdinal >= 0)
                    {
                        detail.eighthRef = reader.IsDBNull(eighthRefOrdinal) ? (long?)null : reader.GetValue(eighthRefOrdinal) as long?;
                    }
                    if (ninthRefOrdinal >= 0)
                    {
                        detail.ninthRef = reader.IsDBNull(ninthRefOrdinal) ? (long?)null : reader.GetValue(ninthRefOrdinal) as long?;
                    }
                    if (tenthRefOrdinal >= 0)
                    {
                        detail.tenthRef = reader.IsDBNull(tenthRefOrdinal) ? (long?)null : reader.GetValue(tenthRefOrdinal) as long?;
                    }
                    if (eleventhRefOrdinal >= 0)
                    {
                        detail.eleventhRef = reader.IsDBNull(eleventhRefOrdinal) ? (long?)null : reader.GetValue(eleventhRefOrdinal) as long?;
                    }
                    if (twelfthRefOrdinal >= 0)
                    {
                        detail.twelfthRef = reader.IsDBNull(twelfthRefOrdinal) ? (long?)null : reader.GetValue(twelfthRefOrdinal) as long?;
                    }
                    if (labelOrdinal >= 0)
                    {
                        // The label becomes null for a DB null or for any value that is not a
                        // string. It is not converted from other types.
                        detail.label = reader.IsDBNull(labelOrdinal) ? null : reader.GetValue(labelOrdinal) as string;
                    }
                    if (blobOrdinal >= 0)
                    {
                        detail.blob = reader.IsDBNull(blobOrdinal) ? null : reader.GetValue(blobOrdinal) as byte[];
                    }
                    if (signatureOrdinal >= 0)
                    {
                        detail.signature = reader.IsDBNull(signatureOrdinal) ? null : reader.GetValue(signatureOrdinal) as byte[];
                    }
                    // The dictionary key is the id read above. If the id column is skipped, every
                    // row gets key 0 and only the last row remains.
                    result[detail.id] = detail;
                }
            }
            // Ownership of the dictionary and its instances passes to the caller. The reader and
            // command have already been disposed at this point.
            return result;
        }
    }
}
