/*
 * Turns query results into three read-only row types, each filled by its own static LoadAll. Every
 * loader gets a command from Database2, using text read from StringTable, and runs it on the
 * caller's connection and optional transaction. It looks up each column's ordinal once, then walks
 * the rows, copying columns into a new instance that it stores in a dictionary keyed by id.
 * ItemRecord reads the widest column set, ItemSummary a narrower one with score and count, and
 * ItemLink only ids, score and count. All three convert values by the same rules, so a change to
 * one loader's handling likely belongs in all three.
 */
namespace App.Data {
    
    
    /// <summary>
    /// Holds one fully loaded row, including three strings and two byte arrays. Its fields are
    /// private and its properties have only getters, so within this file only LoadAll ever writes
    /// them.
    /// </summary>
    internal sealed class ItemRecord {
        
        /// <summary>
        /// Key under which LoadAll stores the record. It is a plain long, so a record that was
        /// never loaded reports 0 rather than null.
        /// </summary>
        private long id;
        private string title = default(string);
        /// <summary>
        /// Every nullable field stays null both when the column holds DBNull and when its boxed
        /// value is not exactly the expected type. Code that reads these values cannot tell those
        /// two cases apart.
        /// </summary>
        private System.Nullable<long> parentId = default(System.Nullable<long>);
        private System.Nullable<long> prevId = default(System.Nullable<long>);
        private System.Nullable<long> nextId = default(System.Nullable<long>);
        private System.Nullable<long> groupId = default(System.Nullable<long>);
        private System.Nullable<long> ownerId = default(System.Nullable<long>);
        private System.Nullable<long> version = default(System.Nullable<long>);
        private System.Nullable<long> size = default(System.Nullable<long>);
        private System.Nullable<long> rank = default(System.Nullable<long>);
        private System.Nullable<long> position = default(System.Nullable<long>);
        private System.Nullable<long> width = default(System.Nullable<long>);
        private System.Nullable<long> height = default(System.Nullable<long>);
        private System.Nullable<long> depth = default(System.Nullable<long>);
        private System.Nullable<long> weight = default(System.Nullable<long>);
        /// <summary>
        /// The only floating-point column. LoadAll converts it with a double? cast, so a column
        /// whose provider boxes a float or decimal leaves Ratio null.
        /// </summary>
        private System.Nullable<double> ratio = default(System.Nullable<double>);
        private string description = default(string);
        private string notes = default(string);
        /// <summary>
        /// LoadAll stores the array object it reads from the reader, and the property returns that
        /// same object. No length or content check is made.
        /// </summary>
        private byte[] thumbnail;
        private byte[] content;
        
        /// <summary>
        /// Leaves every field at its default: id is 0 and all other fields are null. Because no
        /// setters exist, an instance built here rather than by LoadAll keeps those values.
        /// </summary>
        public ItemRecord() {
        }
        
        /// <summary>
        /// Returns the dictionary key that LoadAll used for this record.
        /// </summary>
        internal long Id {
            get {
                return this.id;
            }
        }
        
        internal string Title {
            get {
                return this.title;
            }
        }
        
        /// <summary>
        /// Holds only an id value. Finding the related record means using this value as a key into
        /// a dictionary that LoadAll returned, and nothing here checks that such a key exists.
        /// </summary>
        internal System.Nullable<long> ParentId {
            get {
                return this.parentId;
            }
        }
        
        /// <summary>
        /// Like ParentId and NextId, this is a raw id. The class never checks that the prev and
        /// next links between records agree with each other.
        /// </summary>
        internal System.Nullable<long> PrevId {
            get {
                return this.prevId;
            }
        }
        
        internal System.Nullable<long> NextId {
            get {
                return this.nextId;
            }
        }
        
        internal System.Nullable<long> GroupId {
            get {
                return this.groupId;
            }
        }
        
        internal System.Nullable<long> OwnerId {
            get {
                return this.ownerId;
            }
        }
        
        internal System.Nullable<long> Version {
            get {
                return this.version;
            }
        }
        
        internal System.Nullable<long> Size {
            get {
                return this.size;
            }
        }
        
        internal System.Nullable<long> Rank {
            get {
                return this.rank;
            }
        }
        
        internal System.Nullable<long> Position {
            get {
                return this.position;
            }
        }
        
        internal System.Nullable<long> Width {
            get {
                return this.width;
            }
        }
        
        internal System.Nullable<long> Height {
            get {
                return this.height;
            }
        }
        
        internal System.Nullable<long> Depth {
            get {
                return this.depth;
            }
        }
        
        internal System.Nullable<long> Weight {
            get {
                return this.weight;
            }
        }
        
        /// <summary>
        /// Null whenever the ratio column was DBNull or its boxed value was not a double.
        /// </summary>
        internal System.Nullable<double> Ratio {
            get {
                return this.ratio;
            }
        }
        
        internal string Description {
            get {
                return this.description;
            }
        }
        
        internal string Notes {
            get {
                return this.notes;
            }
        }
        
        /// <summary>
        /// Returns the stored array itself. A caller that changes its elements therefore changes
        /// what every later reader of Thumbnail sees.
        /// </summary>
        internal byte[] Thumbnail {
            get {
                return this.thumbnail;
            }
        }
        
        /// <summary>
        /// Same sharing as Thumbnail: the array read from the reader is handed out unchanged.
        /// </summary>
        internal byte[] Content {
            get {
                return this.content;
            }
        }
        
        /// <summary>
        /// Reads every row of one query into a new dictionary keyed by id. The connection must
        /// already be open, because this method never opens it. The transaction defaults to null
        /// and is passed through to CreateCommand along with the connection. An empty result set
        /// yields an empty dictionary, never null.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, ItemRecord> LoadAll(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            // A new dictionary is built on each call, so callers never share state between loads.
            System.Collections.Generic.Dictionary<long, ItemRecord> result = new System.Collections.Generic.Dictionary<long, ItemRecord>();
            // The command is disposed when this block ends, whether the loop finishes or throws
            // partway through.
            using (System.Data.Common.DbCommand command = database.CreateCommand(StringTable.ReadString(17487), connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // Ordinals are resolved once, before any row is read, so the loop indexes columns
                // by position instead of looking up names on every row.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int parentIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int prevIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int nextIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17599));
                int groupIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17648));
                int ownerIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17697));
                int versionOrdinal = reader.GetOrdinal(StringTable.ReadString(17746));
                int sizeOrdinal = reader.GetOrdinal(StringTable.ReadString(17793));
                int rankOrdinal = reader.GetOrdinal(StringTable.ReadString(17836));
                int positionOrdinal = reader.GetOrdinal(StringTable.ReadString(17871));
                int widthOrdinal = reader.GetOrdinal(StringTable.ReadString(17902));
                int heightOrdinal = reader.GetOrdinal(StringTable.ReadString(17943));
                int depthOrdinal = reader.GetOrdinal(StringTable.ReadString(17972));
                int weightOrdinal = reader.GetOrdinal(StringTable.ReadString(20238));
                int ratioOrdinal = reader.GetOrdinal(StringTable.ReadString(18004));
                int titleOrdinal = reader.GetOrdinal(StringTable.ReadString(18023));
                int descriptionOrdinal = reader.GetOrdinal(StringTable.ReadString(18056));
                int notesOrdinal = reader.GetOrdinal(StringTable.ReadString(18091));
                int thumbnailOrdinal = reader.GetOrdinal(StringTable.ReadString(18118));
                int contentOrdinal = reader.GetOrdinal(StringTable.ReadString(18151));
                // Reads forward only. Each pass builds one fresh ItemRecord from the current row.
                while (reader.Read()) {
                    ItemRecord item = new ItemRecord();
                    // The direct long cast throws if the id column is DBNull or boxes any other
                    // numeric type. Unlike the columns after it, id has no null fallback.
                    if ((idOrdinal >= 0)) {
                        item.id = ((long)(reader.GetValue(idOrdinal)));
                    }
                    // Each nullable column follows this pattern: DBNull gives null, and otherwise
                    // the boxed value goes through an as-cast to long?.
                    if ((parentIdOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(parentIdOrdinal) != true)) {
                            // The as-cast returns a value only for a boxed long. For example, a
                            // boxed Int32 of 5 gives null here, not 5.
                            value = (reader.GetValue(parentIdOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.parentId = value;
                    }
                    // Filled the same way as parentId. A DBNull or a non-long value both leave
                    // prevId null.
                    if ((prevIdOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(prevIdOrdinal) != true)) {
                            value = (reader.GetValue(prevIdOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.prevId = value;
                    }
                    // Same conversion as prevId, read from the next-id column's ordinal.
                    if ((nextIdOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(nextIdOrdinal) != true)) {
                            value = (reader.GetValue(nextIdOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.nextId = value;
                    }
                    // Group, owner and version are filled the same way, one column each.
                    if ((groupIdOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(groupIdOrdinal) != true)) {
                            value = (reader.GetValue(groupIdOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.groupId = value;
                    }
                    if ((ownerIdOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(ownerIdOrdinal) != true)) {
                            value = (reader.GetValue(ownerIdOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.ownerId = value;
                    }
                    if ((versionOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(versionOrdinal) != true)) {
                            value = (reader.GetValue(versionOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.version = value;
                    }
                    // Size, rank and position follow the same null-or-long rule as the id columns
                    // above.
                    if ((sizeOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(sizeOrdinal) != true)) {
                            value = (reader.GetValue(sizeOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.size = value;
                    }
                    if ((rankOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(rankOrdinal) != true)) {
                            value = (reader.GetValue(rankOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.rank = value;
                    }
                    if ((positionOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(positionOrdinal) != true)) {
                            value = (reader.GetValue(positionOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.position = value;
                    }
                    // Width, height, depth and weight are read with the same long? conversion.
                    if ((widthOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(widthOrdinal) != true)) {
                            value = (reader.GetValue(widthOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.width = value;
                    }
                    if ((heightOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(heightOrdinal) != true)) {
                            value = (reader.GetValue(heightOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.height = value;
                    }
                    if ((depthOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(depthOrdinal) != true)) {
                            value = (reader.GetValue(depthOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.depth = value;
                    }
                    if ((weightOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(weightOrdinal) != true)) {
                            value = (reader.GetValue(weightOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.weight = value;
                    }
                    // Uses double? instead of long?, so only a boxed double survives. Any other
                    // numeric type becomes null.
                    if ((ratioOrdinal >= 0)) {
                        ItemRecord target = item;
                        System.Nullable<double> value;
                        if ((reader.IsDBNull(ratioOrdinal) != true)) {
                            value = (reader.GetValue(ratioOrdinal) as System.Nullable<double>);
                        }
                        else {
                            value = default(System.Nullable<double>);
                        }
                        target.ratio = value;
                    }
                    if ((titleOrdinal >= 0)) {
                        // GetValue is read twice when the value is a string: once to test its type
                        // and once to take it. A non-string value, such as a number in this
                        // column, leaves title null.
                        item.title = (((reader.IsDBNull(titleOrdinal) != true)
                                    && (reader.GetValue(titleOrdinal) is string)) 
                                    ? (reader.GetValue(titleOrdinal) as string) : default(string));
                    }
                    if ((descriptionOrdinal >= 0)) {
                        // Same rule as title: only a string value is kept, and anything else,
                        // DBNull included, becomes null.
                        item.description = (((reader.IsDBNull(descriptionOrdinal) != true)
                                    && (reader.GetValue(descriptionOrdinal) is string)) 
                                    ? (reader.GetValue(descriptionOrdinal) as string) : default(string));
                    }
                    if ((notesOrdinal >= 0)) {
                        item.notes = (((reader.IsDBNull(notesOrdinal) != true)
                                    && (reader.GetValue(notesOrdinal) is string)) 
                                    ? (reader.GetValue(notesOrdinal) as string) : default(string));
                    }
                    // Only a value that is already a byte[] is kept. Any other type, or DBNull,
                    // becomes null.
                    if ((thumbnailOrdinal >= 0)) {
                        item.thumbnail = (((reader.IsDBNull(thumbnailOrdinal) != true)
                                    && (reader.GetValue(thumbnailOrdinal) is byte[])) 
                                    ? (reader.GetValue(thumbnailOrdinal) as byte[]) : ((byte[])(null)));
                    }
                    // Same byte-array rule as thumbnail. The whole value is read into memory at
                    // once.
                    if ((contentOrdinal >= 0)) {
                        item.content = (((reader.IsDBNull(contentOrdinal) != true)
                                    && (reader.GetValue(contentOrdinal) is byte[])) 
                                    ? (reader.GetValue(contentOrdinal) as byte[]) : ((byte[])(null)));
                    }
                    // Indexer assignment instead of Add: if two rows carry id 42, the later row
                    // replaces the earlier one, and the dictionary ends with one entry for 42.
                    result[item.id] = item;
                }
            }
            // Returned after both the reader and the command have been disposed.
            return result;
        }
    }
    
    /// <summary>
    /// A smaller row shape than ItemRecord. It adds score and count columns and keeps only title
    /// and thumbnail for display.
    /// </summary>
    internal sealed class ItemSummary {
        
        private long id;
        private System.Nullable<long> parentId = default(System.Nullable<long>);
        private System.Nullable<long> prevId = default(System.Nullable<long>);
        /// <summary>
        /// Score and count exist here and in ItemLink but not in ItemRecord.
        /// </summary>
        private System.Nullable<long> score = default(System.Nullable<long>);
        private System.Nullable<long> position = default(System.Nullable<long>);
        private System.Nullable<long> weight = default(System.Nullable<long>);
        private System.Nullable<long> count = default(System.Nullable<long>);
        private string title = default(string);
        private byte[] thumbnail;
        
        /// <summary>
        /// As with ItemRecord, a directly built instance has id 0 and null everywhere else, and
        /// nothing can change that later.
        /// </summary>
        public ItemSummary() {
        }
        
        internal long Id {
            get {
                return this.id;
            }
        }
        
        internal System.Nullable<long> ParentId {
            get {
                return this.parentId;
            }
        }
        
        internal System.Nullable<long> PrevId {
            get {
                return this.prevId;
            }
        }
        
        /// <summary>
        /// Null when the score column was DBNull or did not hold a boxed long.
        /// </summary>
        internal System.Nullable<long> Score {
            get {
                return this.score;
            }
        }
        
        internal System.Nullable<long> Position {
            get {
                return this.position;
            }
        }
        
        internal System.Nullable<long> Weight {
            get {
                return this.weight;
            }
        }
        
        internal System.Nullable<long> Count {
            get {
                return this.count;
            }
        }
        
        internal string Title {
            get {
                return this.title;
            }
        }
        
        /// <summary>
        /// Returns the array object stored by LoadAll, not a copy of it.
        /// </summary>
        internal byte[] Thumbnail {
            get {
                return this.thumbnail;
            }
        }
        
        /// <summary>
        /// Same loading flow as ItemRecord.LoadAll, run with a different command text and a smaller
        /// column set. The caller's connection must be open, and a duplicate id keeps only the last
        /// row read.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, ItemSummary> LoadAll(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, ItemSummary> result = new System.Collections.Generic.Dictionary<long, ItemSummary>();
            // Command and reader are disposed in reverse order: the reader when the enclosing
            // block ends, then the command.
            using (System.Data.Common.DbCommand command = database.CreateCommand(StringTable.ReadString(18190), connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // The id, parent, previous, position and weight ordinals use the same StringTable
                // entries as ItemRecord's loader. Title and thumbnail use different entries.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int parentIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int prevIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int scoreOrdinal = reader.GetOrdinal(StringTable.ReadString(18241));
                int positionOrdinal = reader.GetOrdinal(StringTable.ReadString(17871));
                int weightOrdinal = reader.GetOrdinal(StringTable.ReadString(20238));
                int countOrdinal = reader.GetOrdinal(StringTable.ReadString(18264));
                int titleOrdinal = reader.GetOrdinal(StringTable.ReadString(18287));
                int thumbnailOrdinal = reader.GetOrdinal(StringTable.ReadString(18310));
                // One new ItemSummary per row, filled column by column.
                while (reader.Read()) {
                    ItemSummary item = new ItemSummary();
                    if ((idOrdinal >= 0)) {
                        // Throws on a DBNull id or a non-long id, so a single bad row aborts the
                        // whole load, and no dictionary is returned.
                        item.id = ((long)(reader.GetValue(idOrdinal)));
                    }
                    if ((parentIdOrdinal >= 0)) {
                        ItemSummary target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(parentIdOrdinal) != true)) {
                            value = (reader.GetValue(parentIdOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.parentId = value;
                    }
                    if ((prevIdOrdinal >= 0)) {
                        ItemSummary target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(prevIdOrdinal) != true)) {
                            value = (reader.GetValue(prevIdOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.prevId = value;
                    }
                    // Score follows the same null-or-long rule as the other nullable columns.
                    if ((scoreOrdinal >= 0)) {
                        ItemSummary target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(scoreOrdinal) != true)) {
                            value = (reader.GetValue(scoreOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.score = value;
                    }
                    if ((positionOrdinal >= 0)) {
                        ItemSummary target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(positionOrdinal) != true)) {
                            value = (reader.GetValue(positionOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.position = value;
                    }
                    if ((weightOrdinal >= 0)) {
                        ItemSummary target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(weightOrdinal) != true)) {
                            value = (reader.GetValue(weightOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.weight = value;
                    }
                    // Count is converted like score. A value boxed as another integer type becomes
                    // null.
                    if ((countOrdinal >= 0)) {
                        ItemSummary target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(countOrdinal) != true)) {
                            value = (reader.GetValue(countOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.count = value;
                    }
                    if ((titleOrdinal >= 0)) {
                        // A string is kept as is. Any other value, DBNull included, becomes a null
                        // title.
                        item.title = (((reader.IsDBNull(titleOrdinal) != true)
                                    && (reader.GetValue(titleOrdinal) is string)) 
                                    ? (reader.GetValue(titleOrdinal) as string) : default(string));
                    }
                    if ((thumbnailOrdinal >= 0)) {
                        // Only a byte[] value is kept. Everything else leaves thumbnail null.
                        item.thumbnail = (((reader.IsDBNull(thumbnailOrdinal) != true)
                                    && (reader.GetValue(thumbnailOrdinal) is byte[])) 
                                    ? (reader.GetValue(thumbnailOrdinal) as byte[]) : ((byte[])(null)));
                    }
                    // Later rows overwrite earlier ones that have the same id.
                    result[item.id] = item;
                }
            }
            return result;
        }
    }
    
    /// <summary>
    /// The narrowest row shape: an id plus parent, previous, score and count values, with no text
    /// or binary columns.
    /// </summary>
    internal sealed class ItemLink {
        
        private long id;
        private System.Nullable<long> parentId = default(System.Nullable<long>);
        private System.Nullable<long> prevId = default(System.Nullable<long>);
        private System.Nullable<long> score = default(System.Nullable<long>);
        private System.Nullable<long> count = default(System.Nullable<long>);
        
        /// <summary>
        /// Leaves id at 0 and the four nullable fields null.
        /// </summary>
        public ItemLink() {
        }
        
        internal long Id {
            get {
                return this.id;
            }
        }
        
        internal System.Nullable<long> ParentId {
            get {
                return this.parentId;
            }
        }
        
        internal System.Nullable<long> PrevId {
            get {
                return this.prevId;
            }
        }
        
        internal System.Nullable<long> Score {
            get {
                return this.score;
            }
        }
        
        internal System.Nullable<long> Count {
            get {
                return this.count;
            }
        }
        
        /// <summary>
        /// Same loading flow as the other two loaders, reading five columns. It returns an empty
        /// dictionary when the query yields no rows.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, ItemLink> LoadAll(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, ItemLink> result = new System.Collections.Generic.Dictionary<long, ItemLink>();
            // Disposed along with its reader when this block ends, even if a row conversion
            // throws.
            using (System.Data.Common.DbCommand command = database.CreateCommand(StringTable.ReadString(18341), connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int parentIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int prevIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int scoreOrdinal = reader.GetOrdinal(StringTable.ReadString(18241));
                // The count column's name comes from a different StringTable entry than the one
                // ItemSummary uses.
                int countOrdinal = reader.GetOrdinal(StringTable.ReadString(18390));
                // Each row becomes its own ItemLink, and instances are never reused across rows.
                while (reader.Read()) {
                    ItemLink item = new ItemLink();
                    if ((idOrdinal >= 0)) {
                        // Same strict cast as the other loaders: a DBNull id throws instead of
                        // producing a default key.
                        item.id = ((long)(reader.GetValue(idOrdinal)));
                    }
                    if ((parentIdOrdinal >= 0)) {
                        ItemLink target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(parentIdOrdinal) != true)) {
                            value = (reader.GetValue(parentIdOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.parentId = value;
                    }
                    if ((prevIdOrdinal >= 0)) {
                        ItemLink target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(prevIdOrdinal) != true)) {
                            value = (reader.GetValue(prevIdOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.prevId = value;
                    }
                    // Score is null for DBNull or any value not boxed as a long.
                    if ((scoreOrdinal >= 0)) {
                        ItemLink target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(scoreOrdinal) != true)) {
                            value = (reader.GetValue(scoreOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.score = value;
                    }
                    // Count uses the same conversion as score.
                    if ((countOrdinal >= 0)) {
                        ItemLink target = item;
                        System.Nullable<long> value;
                        if ((reader.IsDBNull(countOrdinal) != true)) {
                            value = (reader.GetValue(countOrdinal) as System.Nullable<long>);
                        }
                        else {
                            value = default(System.Nullable<long>);
                        }
                        target.count = value;
                    }
                    // With duplicate ids, the row read last is the one that remains.
                    result[item.id] = item;
                }
            }
            // The dictionary holds at most one ItemLink per distinct id value read.
            return result;
        }
    }
}
