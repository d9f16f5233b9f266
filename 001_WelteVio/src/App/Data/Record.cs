/*
 * Turns the rows of three database queries into in-memory objects, building one dictionary per
 * query keyed by each row's id. Each class's static LoadAll asks the Database2 instance for a
 * command whose text comes from StringTable, and runs it on the caller's connection and optional
 * transaction. It then resolves every column's ordinal once, using names also read from
 * StringTable, and walks the rows, copying each column into a new object's private fields. Only
 * LoadAll writes those fields, so outside each class the objects are read-only snapshots. The
 * connection must already be open when LoadAll runs, and nothing here opens, closes or commits it.
 */
namespace App.Data {
    /// <summary>
    /// Holds one row of the widest query: an id, eleven nullable integers, three nullable doubles,
    /// four strings and five byte arrays.
    /// </summary>
    internal sealed class Record {
        private long id;
        private string textOne;
        private string textTwo;
        private string textThree;
        private string textFour;
        private byte[] blobOne;
        private byte[] blobTwo;
        private byte[] blobThree;
        private byte[] blobFour;
        private byte[] blobFive;
        /// <summary>
        /// Nullable fields start with no value, so a column that LoadAll skips or finds NULL leaves
        /// them empty, and HasValue tells that apart from a stored zero.
        /// </summary>
        private System.Nullable<long> optionalLongOne = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongTwo = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongThree = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongFour = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongFive = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongSix = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongSeven = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongEight = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongNine = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongTen = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongEleven = default(System.Nullable<long>);
        private System.Nullable<double> optionalDoubleOne = default(System.Nullable<double>);
        private System.Nullable<double> optionalDoubleTwo = default(System.Nullable<double>);
        private System.Nullable<double> optionalDoubleThree = default(System.Nullable<double>);
        /// <summary>
        /// Leaves every field at its initial value; LoadAll fills them afterwards from the current
        /// reader row.
        /// </summary>
        public Record() {
        }
        /// <summary>
        /// This is also the key LoadAll files the row under, and it stays 0 when the id column is
        /// skipped.
        /// </summary>
        internal long Id {
            get {
                return id;
            }
        }
        internal System.Nullable<long> OptionalLongOne {
            get {
                return optionalLongOne;
            }
        }
        internal System.Nullable<long> OptionalLongTwo {
            get {
                return optionalLongTwo;
            }
        }
        internal System.Nullable<long> OptionalLongThree {
            get {
                return optionalLongThree;
            }
        }
        internal System.Nullable<long> OptionalLongFour {
            get {
                return optionalLongFour;
            }
        }
        internal System.Nullable<long> OptionalLongFive {
            get {
                return optionalLongFive;
            }
        }
        internal System.Nullable<long> OptionalLongSix {
            get {
                return optionalLongSix;
            }
        }
        internal System.Nullable<long> OptionalLongSeven {
            get {
                return optionalLongSeven;
            }
        }
        internal System.Nullable<long> OptionalLongEight {
            get {
                return optionalLongEight;
            }
        }
        internal System.Nullable<long> OptionalLongNine {
            get {
                return optionalLongNine;
            }
        }
        internal System.Nullable<long> OptionalLongTen {
            get {
                return optionalLongTen;
            }
        }
        internal System.Nullable<long> OptionalLongEleven {
            get {
                return optionalLongEleven;
            }
        }
        internal System.Nullable<double> OptionalDoubleOne {
            get {
                return optionalDoubleOne;
            }
        }
        internal System.Nullable<double> OptionalDoubleTwo {
            get {
                return optionalDoubleTwo;
            }
        }
        internal System.Nullable<double> OptionalDoubleThree {
            get {
                return optionalDoubleThree;
            }
        }
        internal string TextOne {
            get {
                return textOne;
            }
        }
        internal string TextTwo {
            get {
                return textTwo;
            }
        }
        internal string TextThree {
            get {
                return textThree;
            }
        }
        internal string TextFour {
            get {
                return textFour;
            }
        }
        /// <summary>
        /// The getter hands out the stored array itself, so a caller that changes its bytes changes
        /// what every other holder of this Record sees.
        /// </summary>
        internal byte[] BlobOne {
            get {
                return blobOne;
            }
        }
        internal byte[] BlobTwo {
            get {
                return blobTwo;
            }
        }
        internal byte[] BlobThree {
            get {
                return blobThree;
            }
        }
        internal byte[] BlobFour {
            get {
                return blobFour;
            }
        }
        internal byte[] BlobFive {
            get {
                return blobFive;
            }
        }
        /// <summary>
        /// Maps SQL NULL to an empty long? and otherwise unboxes with as, which only succeeds when
        /// the provider returns a boxed long. For example, a boxed int 7 gives an empty value
        /// rather than 7, so a column the provider returns as a narrower type reads back as having
        /// no value.
        /// </summary>
        private static System.Nullable<long> ReadOptionalLong(System.Data.Common.DbDataReader reader, int ordinal) {
            return reader.IsDBNull(ordinal) ? default(System.Nullable<long>) : reader.GetValue(ordinal) as System.Nullable<long>;
        }
        /// <summary>
        /// Returns one Record per distinct id. The optional transaction is passed straight to
        /// CreateCommand, so the read can take part in a transaction already open on the same
        /// connection. When the query returns no rows, the dictionary comes back empty.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, Record> LoadAll(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, Record> result = new System.Collections.Generic.Dictionary<long, Record>();
            // The command text is looked up by index in StringTable. The command is disposed when
            // this block ends, after the reader declared inside it has been disposed.
            using (System.Data.Common.DbCommand command = database.CreateCommand(StringTable.ReadString(18894), connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // Ordinals are resolved once before the row loop, so each row reads by position
                // instead of repeating name lookups.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int optionalLongOneOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int optionalLongTwoOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int optionalLongThreeOrdinal = reader.GetOrdinal(StringTable.ReadString(18949));
                int optionalLongFourOrdinal = reader.GetOrdinal(StringTable.ReadString(18968));
                int optionalLongFiveOrdinal = reader.GetOrdinal(StringTable.ReadString(18985));
                int optionalLongSixOrdinal = reader.GetOrdinal(StringTable.ReadString(18678));
                int optionalLongSevenOrdinal = reader.GetOrdinal(StringTable.ReadString(19000));
                int optionalLongEightOrdinal = reader.GetOrdinal(StringTable.ReadString(19025));
                int optionalLongNineOrdinal = reader.GetOrdinal(StringTable.ReadString(19056));
                int optionalLongTenOrdinal = reader.GetOrdinal(StringTable.ReadString(19087));
                int optionalLongElevenOrdinal = reader.GetOrdinal(StringTable.ReadString(19100));
                int optionalDoubleOneOrdinal = reader.GetOrdinal(StringTable.ReadString(19143));
                int optionalDoubleTwoOrdinal = reader.GetOrdinal(StringTable.ReadString(19168));
                int optionalDoubleThreeOrdinal = reader.GetOrdinal(StringTable.ReadString(19203));
                int textOneOrdinal = reader.GetOrdinal(StringTable.ReadString(19224));
                int textTwoOrdinal = reader.GetOrdinal(StringTable.ReadString(19245));
                int textThreeOrdinal = reader.GetOrdinal(StringTable.ReadString(18870));
                int textFourOrdinal = reader.GetOrdinal(StringTable.ReadString(19264));
                int blobOneOrdinal = reader.GetOrdinal(StringTable.ReadString(19309));
                int blobTwoOrdinal = reader.GetOrdinal(StringTable.ReadString(18883));
                int blobThreeOrdinal = reader.GetOrdinal(StringTable.ReadString(19340));
                int blobFourOrdinal = reader.GetOrdinal(StringTable.ReadString(19367));
                int blobFiveOrdinal = reader.GetOrdinal(StringTable.ReadString(19394));
                // Each pass builds a fresh Record, and fields whose ordinal check fails keep their
                // initial values: null, or 0 for id.
                while (reader.Read()) {
                    Record record = new Record();
                    if (idOrdinal >= 0) {
                        // This is a direct unboxing cast, so unlike the optional columns it throws
                        // InvalidCastException when the value is NULL or is boxed as any type
                        // other than long.
                        record.id = (long)reader.GetValue(idOrdinal);
                    }
                    if (optionalLongOneOrdinal >= 0) {
                        record.optionalLongOne = ReadOptionalLong(reader, optionalLongOneOrdinal);
                    }
                    if (optionalLongTwoOrdinal >= 0) {
                        record.optionalLongTwo = ReadOptionalLong(reader, optionalLongTwoOrdinal);
                    }
                    if (optionalLongThreeOrdinal >= 0) {
                        record.optionalLongThree = ReadOptionalLong(reader, optionalLongThreeOrdinal);
                    }
                    if (optionalLongFourOrdinal >= 0) {
                        record.optionalLongFour = ReadOptionalLong(reader, optionalLongFourOrdinal);
                    }
                    if (optionalLongFiveOrdinal >= 0) {
                        record.optionalLongFive = ReadOptionalLong(reader, optionalLongFiveOrdinal);
                    }
                    if (optionalLongSixOrdinal >= 0) {
                        record.optionalLongSix = ReadOptionalLong(reader, optionalLongSixOrdinal);
                    }
                    if (optionalLongSevenOrdinal >= 0) {
                        record.optionalLongSeven = ReadOptionalLong(reader, optionalLongSevenOrdinal);
                    }
                    if (optionalLongEightOrdinal >= 0) {
                        record.optionalLongEight = ReadOptionalLong(reader, optionalLongEightOrdinal);
                    }
                    if (optionalLongNineOrdinal >= 0) {
                        record.optionalLongNine = ReadOptionalLong(reader, optionalLongNineOrdinal);
                    }
                    if (optionalLongTenOrdinal >= 0) {
                        record.optionalLongTen = ReadOptionalLong(reader, optionalLongTenOrdinal);
                    }
                    if (optionalLongElevenOrdinal >= 0) {
                        record.optionalLongEleven = ReadOptionalLong(reader, optionalLongElevenOrdinal);
                    }
                    if (optionalDoubleOneOrdinal >= 0) {
                        // GetDouble asks the provider for a double directly, so how a stored value
                        // of another numeric type is handled is up to the provider rather than to
                        // an as cast.
                        record.optionalDoubleOne = reader.IsDBNull(optionalDoubleOneOrdinal) ? default(System.Nullable<double>) : new System.Nullable<double>(reader.GetDouble(optionalDoubleOneOrdinal));
                    }
                    if (optionalDoubleTwoOrdinal >= 0) {
                        record.optionalDoubleTwo = reader.IsDBNull(optionalDoubleTwoOrdinal) ? default(System.Nullable<double>) : new System.Nullable<double>(reader.GetDouble(optionalDoubleTwoOrdinal));
                    }
                    if (optionalDoubleThreeOrdinal >= 0) {
                        // Unlike the two columns above, this one unboxes with as, so a value boxed
                        // as anything but double, such as a float 1.5, becomes an empty value
                        // instead of a number.
                        record.optionalDoubleThree = reader.IsDBNull(optionalDoubleThreeOrdinal) ? default(System.Nullable<double>) : reader.GetValue(optionalDoubleThreeOrdinal) as System.Nullable<double>;
                    }
                    if (textOneOrdinal >= 0) {
                        // The as cast gives null for a value that is not a string, the same result
                        // as SQL NULL, so callers cannot tell the two cases apart.
                        record.textOne = reader.IsDBNull(textOneOrdinal) ? null : reader.GetValue(textOneOrdinal) as string;
                    }
                    if (textTwoOrdinal >= 0) {
                        record.textTwo = reader.IsDBNull(textTwoOrdinal) ? null : reader.GetValue(textTwoOrdinal) as string;
                    }
                    if (textThreeOrdinal >= 0) {
                        record.textThree = reader.IsDBNull(textThreeOrdinal) ? null : reader.GetValue(textThreeOrdinal) as string;
                    }
                    if (textFourOrdinal >= 0) {
                        record.textFour = reader.IsDBNull(textFourOrdinal) ? null : reader.GetValue(textFourOrdinal) as string;
                    }
                    if (blobOneOrdinal >= 0) {
                        // Binary columns follow the same pattern: NULL and non-byte[] values both
                        // end up null, and otherwise the array the reader returned is stored as
                        // is.
                        record.blobOne = reader.IsDBNull(blobOneOrdinal) ? null : reader.GetValue(blobOneOrdinal) as byte[];
                    }
                    if (blobTwoOrdinal >= 0) {
                        record.blobTwo = reader.IsDBNull(blobTwoOrdinal) ? null : reader.GetValue(blobTwoOrdinal) as byte[];
                    }
                    if (blobThreeOrdinal >= 0) {
                        record.blobThree = reader.IsDBNull(blobThreeOrdinal) ? null : reader.GetValue(blobThreeOrdinal) as byte[];
                    }
                    if (blobFourOrdinal >= 0) {
                        record.blobFour = reader.IsDBNull(blobFourOrdinal) ? null : reader.GetValue(blobFourOrdinal) as byte[];
                    }
                    if (blobFiveOrdinal >= 0) {
                        record.blobFive = reader.IsDBNull(blobFiveOrdinal) ? null : reader.GetValue(blobFiveOrdinal) as byte[];
                    }
                    // The indexer assignment means a later row with an id already seen replaces
                    // the earlier Record without an error. If every id stays 0, the dictionary
                    // ends up holding only the last row.
                    result[record.id] = record;
                }
            }
            // Both the reader and the command have been disposed by this point, and the dictionary
            // holds no reference to either.
            return result;
        }
    }
    /// <summary>
    /// A narrow form of a row, with an id, two nullable integers and one string, loaded by its own
    /// query.
    /// </summary>
    internal sealed class SummaryRecord2 {
        private long id;
        private string textOne;
        /// <summary>
        /// These stay empty when the column is NULL, is skipped, or holds a value not boxed as
        /// long.
        /// </summary>
        private System.Nullable<long> optionalLongOne = default(System.Nullable<long>);
        private System.Nullable<long> optionalLongTwo = default(System.Nullable<long>);
        public SummaryRecord2() {
        }
        internal long Id {
            get {
                return id;
            }
        }
        internal System.Nullable<long> OptionalLongOne {
            get {
                return optionalLongOne;
            }
        }
        internal System.Nullable<long> OptionalLongTwo {
            get {
                return optionalLongTwo;
            }
        }
        internal string TextOne {
            get {
                return textOne;
            }
        }
        /// <summary>
        /// Follows the same flow as Record.LoadAll but with a different command text. Duplicate ids
        /// again overwrite earlier rows, and an empty result gives an empty dictionary.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, SummaryRecord2> LoadAll(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, SummaryRecord2> result = new System.Collections.Generic.Dictionary<long, SummaryRecord2>();
            using (System.Data.Common.DbCommand command = database.CreateCommand(StringTable.ReadString(19429), connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // These four lookups pass the same StringTable indices that Record.LoadAll uses
                // for id, optionalLongOne, optionalLongTwo and textThree.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int optionalLongOneOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int optionalLongTwoOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int textOneOrdinal = reader.GetOrdinal(StringTable.ReadString(18870));
                while (reader.Read()) {
                    SummaryRecord2 record = new SummaryRecord2();
                    if (idOrdinal >= 0) {
                        record.id = (long)reader.GetValue(idOrdinal);
                    }
                    if (optionalLongOneOrdinal >= 0) {
                        // Inlines what ReadOptionalLong does: NULL and any value not boxed as long
                        // both give an empty long?.
                        record.optionalLongOne = reader.IsDBNull(optionalLongOneOrdinal) ? default(System.Nullable<long>) : reader.GetValue(optionalLongOneOrdinal) as System.Nullable<long>;
                    }
                    if (optionalLongTwoOrdinal >= 0) {
                        record.optionalLongTwo = reader.IsDBNull(optionalLongTwoOrdinal) ? default(System.Nullable<long>) : reader.GetValue(optionalLongTwoOrdinal) as System.Nullable<long>;
                    }
                    if (textOneOrdinal >= 0) {
                        record.textOne = reader.IsDBNull(textOneOrdinal) ? null : reader.GetValue(textOneOrdinal) as string;
                    }
                    // As in Record.LoadAll, the last row with a given id wins.
                    result[record.id] = record;
                }
            }
            return result;
        }
    }
    /// <summary>
    /// One row of a third query, made up of an id, one string and one byte array.
    /// </summary>
    internal sealed class AttachmentRecord2 {
        private long id;
        private string text;
        private byte[] blob;
        public AttachmentRecord2() {
        }
        internal long Id {
            get {
                return id;
            }
        }
        internal string Text {
            get {
                return text;
            }
        }
        internal byte[] Blob {
            get {
                return blob;
            }
        }
        /// <summary>
        /// Runs the same read loop over its own command text, yielding one AttachmentRecord2 per
        /// distinct id.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, AttachmentRecord2> LoadAll(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, AttachmentRecord2> result = new System.Collections.Generic.Dictionary<long, AttachmentRecord2>();
            using (System.Data.Common.DbCommand command = database.CreateCommand(StringTable.ReadString(19474), connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // The id column here is looked up through a different StringTable index than the
                // one used by the other two loaders.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(19523));
                int textOrdinal = reader.GetOrdinal(StringTable.ReadString(19542));
                int blobOrdinal = reader.GetOrdinal(StringTable.ReadString(19555));
                while (reader.Read()) {
                    AttachmentRecord2 record = new AttachmentRecord2();
                    if (idOrdinal >= 0) {
                        // A NULL or non-long id throws InvalidCastException, which ends the load
                        // and propagates out after the using blocks dispose the reader and
                        // command.
                        record.id = (long)reader.GetValue(idOrdinal);
                    }
                    if (textOrdinal >= 0) {
                        record.text = reader.IsDBNull(textOrdinal) ? null : reader.GetValue(textOrdinal) as string;
                    }
                    if (blobOrdinal >= 0) {
                        // The stored array is the one the reader produced, and the Blob getter
                        // hands out that same reference.
                        record.blob = reader.IsDBNull(blobOrdinal) ? null : reader.GetValue(blobOrdinal) as byte[];
                    }
                    // Overwrites any earlier entry with the same id, so the dictionary has at most
                    // one record per id.
                    result[record.id] = record;
                }
            }
            return result;
        }
    }
}
