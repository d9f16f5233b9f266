using System.Collections.Generic;
using System.Data.Common;

namespace App.Data {
    /// <summary>
    /// Holds one row of a query result as read-only values. The fields are private and are written
    /// only inside LoadAllById, and every property just returns its field. After loading, a record
    /// can be changed through its members only by writing into the byte arrays it hands out.
    /// </summary>
    internal sealed class DetailedRecord {
        /// <summary>
        /// Key of the dictionary LoadAllById builds. It stays 0 for every record when the key
        /// column is not found, since nothing else assigns it.
        /// </summary>
        private long recordId;
        private string title;
        private string summary;
        private string notes;
        private string owner;
        /// <summary>
        /// The blob properties return these arrays themselves, not copies, so a caller that writes
        /// into Icon or Payload changes the data this record holds.
        /// </summary>
        private byte[] icon;
        private byte[] thumbnail;
        private byte[] preview;
        private byte[] payload;
        private byte[] signature;
        /// <summary>
        /// Nullable so that a database NULL, or a column that was not located, can be told apart
        /// from a stored 0. default(long?) is null, the same as leaving the initializer off.
        /// </summary>
        private long? firstCount = default(long?);
        private long? secondCount = default(long?);
        private long? thirdCount = default(long?);
        private long? fourthCount = default(long?);
        private long? fifthCount = default(long?);
        private long? sixthCount = default(long?);
        private long? seventhCount = default(long?);
        private long? eighthCount = default(long?);
        private long? ninthCount = default(long?);
        private long? tenthCount = default(long?);
        private long? eleventhCount = default(long?);
        /// <summary>
        /// Rating and weight are loaded through GetDouble, while score is loaded through an
        /// as-cast, so the two approaches treat a non-double column value differently (see
        /// LoadAllById).
        /// </summary>
        private double? rating = default(double?);
        private double? weight = default(double?);
        private double? score = default(double?);
        internal long RecordId {
            get {
                return recordId;
            }
        }
        internal long? FirstCount {
            get {
                return firstCount;
            }
        }
        internal long? SecondCount {
            get {
                return secondCount;
            }
        }
        internal long? ThirdCount {
            get {
                return thirdCount;
            }
        }
        internal long? FourthCount {
            get {
                return fourthCount;
            }
        }
        internal long? FifthCount {
            get {
                return fifthCount;
            }
        }
        internal long? SixthCount {
            get {
                return sixthCount;
            }
        }
        internal long? SeventhCount {
            get {
                return seventhCount;
            }
        }
        internal long? EighthCount {
            get {
                return eighthCount;
            }
        }
        internal long? NinthCount {
            get {
                return ninthCount;
            }
        }
        internal long? TenthCount {
            get {
                return tenthCount;
            }
        }
        internal long? EleventhCount {
            get {
                return eleventhCount;
            }
        }
        internal double? Rating {
            get {
                return rating;
            }
        }
        internal double? Weight {
            get {
                return weight;
            }
        }
        internal double? Score {
            get {
                return score;
            }
        }
        internal string Title {
            get {
                return title;
            }
        }
        internal string Summary {
            get {
                return summary;
            }
        }
        internal string Notes {
            get {
                return notes;
            }
        }
        internal string Owner {
            get {
                return owner;
            }
        }
        internal byte[] Icon {
            get {
                return icon;
            }
        }
        internal byte[] Thumbnail {
            get {
                return thumbnail;
            }
        }
        internal byte[] Preview {
            get {
                return preview;
            }
        }
        internal byte[] Payload {
            get {
                return payload;
            }
        }
        internal byte[] Signature {
            get {
                return signature;
            }
        }
        /// <summary>
        /// Runs one query and builds a dictionary from id to record, reading the rows once in the
        /// order the reader returns them. The query text and column names come from StringTable by
        /// index. The command comes from database.CreateCommand, using the caller's connection and
        /// the optional transaction. An empty result set gives an empty dictionary.
        /// </summary>
        internal static Dictionary<long, DetailedRecord> LoadAllById(Database2 database, DbConnection connection, DbTransaction transaction = null) {
            Dictionary<long, DetailedRecord> result = new Dictionary<long, DetailedRecord>();
            // The reader's using declaration ends with this block, so the reader is disposed first
            // and the command after it, both before the dictionary is returned. The records keep
            // no link to either.
            using (DbCommand command = database.CreateCommand(StringTable.ReadString(18894), connection, transaction)) {
                using DbDataReader reader = command.ExecuteReader();
                // Ordinals are resolved once, before the first Read, and reused for every row,
                // which avoids a name lookup per column per row.
                int recordIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                // Column names are looked up by StringTable index. Several of these indices recur
                // in SummaryRecord and RangeRecord, so those loaders read columns with the same
                // names.
                int firstCountOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int secondCountOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int thirdCountOrdinal = reader.GetOrdinal(StringTable.ReadString(18949));
                int fourthCountOrdinal = reader.GetOrdinal(StringTable.ReadString(18968));
                int fifthCountOrdinal = reader.GetOrdinal(StringTable.ReadString(18985));
                int sixthCountOrdinal = reader.GetOrdinal(StringTable.ReadString(18678));
                int seventhCountOrdinal = reader.GetOrdinal(StringTable.ReadString(19000));
                int eighthCountOrdinal = reader.GetOrdinal(StringTable.ReadString(19025));
                int ninthCountOrdinal = reader.GetOrdinal(StringTable.ReadString(19056));
                int tenthCountOrdinal = reader.GetOrdinal(StringTable.ReadString(19087));
                int eleventhCountOrdinal = reader.GetOrdinal(StringTable.ReadString(19100));
                int ratingOrdinal = reader.GetOrdinal(StringTable.ReadString(19143));
                int weightOrdinal = reader.GetOrdinal(StringTable.ReadString(19168));
                int scoreOrdinal = reader.GetOrdinal(StringTable.ReadString(19203));
                int titleOrdinal = reader.GetOrdinal(StringTable.ReadString(19224));
                int summaryOrdinal = reader.GetOrdinal(StringTable.ReadString(19245));
                int notesOrdinal = reader.GetOrdinal(StringTable.ReadString(18870));
                int ownerOrdinal = reader.GetOrdinal(StringTable.ReadString(19264));
                int iconOrdinal = reader.GetOrdinal(StringTable.ReadString(19309));
                int thumbnailOrdinal = reader.GetOrdinal(StringTable.ReadString(18883));
                int previewOrdinal = reader.GetOrdinal(StringTable.ReadString(19340));
                int payloadOrdinal = reader.GetOrdinal(StringTable.ReadString(19367));
                int signatureOrdinal = reader.GetOrdinal(StringTable.ReadString(19394));
                // Each iteration builds a fresh record. Any field whose ordinal is negative is
                // skipped and keeps its initial value: 0 for the id, null for everything else.
                while (reader.Read()) {
                    DetailedRecord record = new DetailedRecord();
                    if (recordIdOrdinal >= 0) {
                        // A plain unboxing cast, so the value must be a non-null boxed long. A
                        // NULL key, or one the provider returns as another type such as a boxed
                        // int, throws InvalidCastException and stops the load.
                        record.recordId = (long)reader.GetValue(recordIdOrdinal);
                    }
                    if (firstCountOrdinal >= 0) {
                        // IsDBNull is checked first so that a NULL becomes null. Otherwise the
                        // as-cast yields the value only when it is a boxed long, so a value of any
                        // other type, such as a boxed int 7, also becomes null rather than 7.
                        record.firstCount = (long?)(reader.IsDBNull(firstCountOrdinal) ? null : reader.GetValue(firstCountOrdinal) as long?);
                    }
                    if (secondCountOrdinal >= 0) {
                        record.secondCount = (long?)(reader.IsDBNull(secondCountOrdinal) ? null : reader.GetValue(secondCountOrdinal) as long?);
                    }
                    if (thirdCountOrdinal >= 0) {
                        record.thirdCount = (long?)(reader.IsDBNull(thirdCountOrdinal) ? null : reader.GetValue(thirdCountOrdinal) as long?);
                    }
                    if (fourthCountOrdinal >= 0) {
                        record.fourthCount = (long?)(reader.IsDBNull(fourthCountOrdinal) ? null : reader.GetValue(fourthCountOrdinal) as long?);
                    }
                    if (fifthCountOrdinal >= 0) {
                        record.fifthCount = (long?)(reader.IsDBNull(fifthCountOrdinal) ? null : reader.GetValue(fifthCountOrdinal) as long?);
                    }
                    // The remaining count columns follow the same pattern, so each of them is null
                    // both for NULL and for a non-long value.
                    if (sixthCountOrdinal >= 0) {
                        record.sixthCount = (long?)(reader.IsDBNull(sixthCountOrdinal) ? null : reader.GetValue(sixthCountOrdinal) as long?);
                    }
                    if (seventhCountOrdinal >= 0) {
                        record.seventhCount = (long?)(reader.IsDBNull(seventhCountOrdinal) ? null : reader.GetValue(seventhCountOrdinal) as long?);
                    }
                    if (eighthCountOrdinal >= 0) {
                        record.eighthCount = (long?)(reader.IsDBNull(eighthCountOrdinal) ? null : reader.GetValue(eighthCountOrdinal) as long?);
                    }
                    if (ninthCountOrdinal >= 0) {
                        record.ninthCount = (long?)(reader.IsDBNull(ninthCountOrdinal) ? null : reader.GetValue(ninthCountOrdinal) as long?);
                    }
                    if (tenthCountOrdinal >= 0) {
                        record.tenthCount = (long?)(reader.IsDBNull(tenthCountOrdinal) ? null : reader.GetValue(tenthCountOrdinal) as long?);
                    }
                    if (eleventhCountOrdinal >= 0) {
                        record.eleventhCount = (long?)(reader.IsDBNull(eleventhCountOrdinal) ? null : reader.GetValue(eleventhCountOrdinal) as long?);
                    }
                    if (ratingOrdinal >= 0) {
                        // GetDouble returns a double or throws, so unlike the count columns a
                        // non-double value here is never quietly turned into null. Converting the
                        // stored value is left to the provider.
                        record.rating = (double?)(reader.IsDBNull(ratingOrdinal) ? (double?)null : reader.GetDouble(ratingOrdinal));
                    }
                    if (weightOrdinal >= 0) {
                        record.weight = (double?)(reader.IsDBNull(weightOrdinal) ? (double?)null : reader.GetDouble(weightOrdinal));
                    }
                    if (scoreOrdinal >= 0) {
                        // Score takes the as-cast route instead, so a non-null value that is not a
                        // boxed double, such as a boxed float 2.5f, is stored as null.
                        record.score = (double?)(reader.IsDBNull(scoreOrdinal) ? null : reader.GetValue(scoreOrdinal) as double?);
                    }
                    if (titleOrdinal >= 0) {
                        // Strings use the same NULL-then-as pattern, so a non-string value also
                        // ends up null.
                        record.title = reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string;
                    }
                    if (summaryOrdinal >= 0) {
                        record.summary = reader.IsDBNull(summaryOrdinal) ? null : reader.GetValue(summaryOrdinal) as string;
                    }
                    if (notesOrdinal >= 0) {
                        record.notes = reader.IsDBNull(notesOrdinal) ? null : reader.GetValue(notesOrdinal) as string;
                    }
                    if (ownerOrdinal >= 0) {
                        record.owner = reader.IsDBNull(ownerOrdinal) ? null : reader.GetValue(ownerOrdinal) as string;
                    }
                    if (iconOrdinal >= 0) {
                        // Each blob is read as one whole array per row. A value of another type
                        // gives null and so does a NULL column, so a null Icon does not say which
                        // case occurred.
                        record.icon = reader.IsDBNull(iconOrdinal) ? null : reader.GetValue(iconOrdinal) as byte[];
                    }
                    if (thumbnailOrdinal >= 0) {
                        record.thumbnail = reader.IsDBNull(thumbnailOrdinal) ? null : reader.GetValue(thumbnailOrdinal) as byte[];
                    }
                    if (previewOrdinal >= 0) {
                        record.preview = reader.IsDBNull(previewOrdinal) ? null : reader.GetValue(previewOrdinal) as byte[];
                    }
                    if (payloadOrdinal >= 0) {
                        record.payload = reader.IsDBNull(payloadOrdinal) ? null : reader.GetValue(payloadOrdinal) as byte[];
                    }
                    if (signatureOrdinal >= 0) {
                        record.signature = reader.IsDBNull(signatureOrdinal) ? null : reader.GetValue(signatureOrdinal) as byte[];
                    }
                    // Indexer assignment rather than Add, so a repeated id replaces the earlier
                    // record and the last row with that id wins. If the id column was not found,
                    // every record shares key 0 and only the last row remains.
                    result[record.recordId] = record;
                }
            }
            return result;
        }
    }
    /// <summary>
    /// A narrower read-only record with an id, two nullable counts and a notes string. It is loaded
    /// by its own query but uses the same column-name indices and the same NULL handling as
    /// DetailedRecord.
    /// </summary>
    internal sealed class SummaryRecord {
        private long recordId;
        private string notes;
        private long? firstCount = default(long?);
        private long? secondCount = default(long?);
        internal long RecordId {
            get {
                return recordId;
            }
        }
        internal long? FirstCount {
            get {
                return firstCount;
            }
        }
        internal long? SecondCount {
            get {
                return secondCount;
            }
        }
        internal string Notes {
            get {
                return notes;
            }
        }
        /// <summary>
        /// Same steps as DetailedRecord.LoadAllById with a different query: resolve four ordinals,
        /// read each row into a new record, and key the dictionary by id. No rows gives an empty
        /// dictionary.
        /// </summary>
        internal static Dictionary<long, SummaryRecord> LoadAllById(Database2 database, DbConnection connection, DbTransaction transaction = null) {
            Dictionary<long, SummaryRecord> result = new Dictionary<long, SummaryRecord>();
            using (DbCommand command = database.CreateCommand(StringTable.ReadString(19429), connection, transaction)) {
                using DbDataReader reader = command.ExecuteReader();
                int recordIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int firstCountOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int secondCountOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int notesOrdinal = reader.GetOrdinal(StringTable.ReadString(18870));
                while (reader.Read()) {
                    SummaryRecord record = new SummaryRecord();
                    if (recordIdOrdinal >= 0) {
                        // As in DetailedRecord, the id must be a non-null boxed long, and a
                        // missing id column leaves every key at 0.
                        record.recordId = (long)reader.GetValue(recordIdOrdinal);
                    }
                    if (firstCountOrdinal >= 0) {
                        // NULL and non-long values both become null, so a null FirstCount cannot
                        // distinguish the two.
                        record.firstCount = (long?)(reader.IsDBNull(firstCountOrdinal) ? null : reader.GetValue(firstCountOrdinal) as long?);
                    }
                    if (secondCountOrdinal >= 0) {
                        record.secondCount = (long?)(reader.IsDBNull(secondCountOrdinal) ? null : reader.GetValue(secondCountOrdinal) as long?);
                    }
                    if (notesOrdinal >= 0) {
                        record.notes = reader.IsDBNull(notesOrdinal) ? null : reader.GetValue(notesOrdinal) as string;
                    }
                    // A later row with the same id overwrites the earlier one.
                    result[record.recordId] = record;
                }
            }
            return result;
        }
    }
    /// <summary>
    /// A read-only pairing of an id, a name and a byte array. It is loaded by its own query, with
    /// column-name indices not shared with the other loaders.
    /// </summary>
    internal sealed class AttachmentRecord3 {
        private long attachmentId;
        private string attachmentName;
        private byte[] attachmentData;
        internal long AttachmentId {
            get {
                return attachmentId;
            }
        }
        internal string AttachmentName {
            get {
                return attachmentName;
            }
        }
        internal byte[] AttachmentData {
            get {
                return attachmentData;
            }
        }
        /// <summary>
        /// Reads every row of its query into a dictionary keyed by attachment id, following the
        /// same ordinal, NULL and as-cast rules as the other loaders.
        /// </summary>
        internal static Dictionary<long, AttachmentRecord3> LoadAllById(Database2 database, DbConnection connection, DbTransaction transaction = null) {
            Dictionary<long, AttachmentRecord3> result = new Dictionary<long, AttachmentRecord3>();
            using (DbCommand command = database.CreateCommand(StringTable.ReadString(19474), connection, transaction)) {
                using DbDataReader reader = command.ExecuteReader();
                int attachmentIdOrdinal = reader.GetOrdinal(StringTable.ReadString(19523));
                int attachmentNameOrdinal = reader.GetOrdinal(StringTable.ReadString(19542));
                int attachmentDataOrdinal = reader.GetOrdinal(StringTable.ReadString(19555));
                while (reader.Read()) {
                    AttachmentRecord3 record = new AttachmentRecord3();
                    if (attachmentIdOrdinal >= 0) {
                        // The id must be a non-null boxed long, or the cast throws and no
                        // dictionary is returned.
                        record.attachmentId = (long)reader.GetValue(attachmentIdOrdinal);
                    }
                    if (attachmentNameOrdinal >= 0) {
                        record.attachmentName = reader.IsDBNull(attachmentNameOrdinal) ? null : reader.GetValue(attachmentNameOrdinal) as string;
                    }
                    if (attachmentDataOrdinal >= 0) {
                        // AttachmentData is the array taken directly from the reader's value and
                        // exposed as is, so callers share it with this record.
                        record.attachmentData = reader.IsDBNull(attachmentDataOrdinal) ? null : reader.GetValue(attachmentDataOrdinal) as byte[];
                    }
                    // Duplicate ids keep only the last row read.
                    result[record.attachmentId] = record;
                }
            }
            return result;
        }
    }
    /// <summary>
    /// A read-only record keyed by a sequence value, with a label and two nullable bounds. The
    /// bounds are stored exactly as read, with no ordering check between them, and either may be
    /// null.
    /// </summary>
    internal sealed class RangeRecord {
        private long sequence;
        private string label;
        private long? minimum = default(long?);
        private long? maximum = default(long?);
        internal long Sequence {
            get {
                return sequence;
            }
        }
        internal string Label {
            get {
                return label;
            }
        }
        internal long? Minimum {
            get {
                return minimum;
            }
        }
        internal long? Maximum {
            get {
                return maximum;
            }
        }
        /// <summary>
        /// Loads every row of its query into a dictionary keyed by sequence, not by a record id.
        /// </summary>
        internal static Dictionary<long, RangeRecord> LoadAllById(Database2 database, DbConnection connection, DbTransaction transaction = null) {
            Dictionary<long, RangeRecord> result = new Dictionary<long, RangeRecord>();
            using (DbCommand command = database.CreateCommand(StringTable.ReadString(19570), connection, transaction)) {
                using DbDataReader reader = command.ExecuteReader();
                // The sequence key is read from the column at the same StringTable index that
                // DetailedRecord and SummaryRecord use for their first count. Unlike those counts,
                // it is unboxed here as a required long.
                int sequenceOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int labelOrdinal = reader.GetOrdinal(StringTable.ReadString(19623));
                int minimumOrdinal = reader.GetOrdinal(StringTable.ReadString(19636));
                int maximumOrdinal = reader.GetOrdinal(StringTable.ReadString(19651));
                while (reader.Read()) {
                    RangeRecord record = new RangeRecord();
                    if (sequenceOrdinal >= 0) {
                        // A NULL or non-long sequence throws InvalidCastException, because there
                        // is no IsDBNull check on this cast.
                        record.sequence = (long)reader.GetValue(sequenceOrdinal);
                    }
                    if (labelOrdinal >= 0) {
                        record.label = reader.IsDBNull(labelOrdinal) ? null : reader.GetValue(labelOrdinal) as string;
                    }
                    if (minimumOrdinal >= 0) {
                        // For a row with no minimum value, Minimum is null. A boxed int minimum
                        // such as 3 is also stored as null, because of the as-cast.
                        record.minimum = (long?)(reader.IsDBNull(minimumOrdinal) ? null : reader.GetValue(minimumOrdinal) as long?);
                    }
                    if (maximumOrdinal >= 0) {
                        record.maximum = (long?)(reader.IsDBNull(maximumOrdinal) ? null : reader.GetValue(maximumOrdinal) as long?);
                    }
                    // Two rows with the same sequence leave only the later one in the dictionary.
                    result[record.sequence] = record;
                }
            }
            // The caller receives a dictionary that is not tied to the disposed reader or command.
            return result;
        }
    }
}
