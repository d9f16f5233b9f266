/*
 * Loads each row of a query into a DocumentRecord holding an id, a nullable title, nullable byte
 * content, a size and a version, and indexes the records by id in a dictionary. LoadById resolves
 * the five ordinals once, copies each row into a new record, then stores it under its id. The
 * caller owns the connection and any transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace App.Data
{
    internal sealed class DocumentRecord
    {
        static internal System.Collections.Generic.Dictionary<long, DocumentRecord> LoadById(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, DocumentRecord> dict = new System.Collections.Generic.Dictionary<long, DocumentRecord>();
            using (System.Data.Common.DbCommand command = connector.CreateCommand(StringTable.ReadString(12393), connection, transaction))
            {
                using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                {
                    int idOrdinal = reader.GetOrdinal(StringTable.ReadString(11368));
                    int titleOrdinal = reader.GetOrdinal(StringTable.ReadString(12432));
                    int contentOrdinal = reader.GetOrdinal(StringTable.ReadString(9876));
                    int sizeOrdinal = reader.GetOrdinal(StringTable.ReadString(9901));
                    int versionOrdinal = reader.GetOrdinal(StringTable.ReadString(9926));
                    while (reader.Read())
                    {
                        DocumentRecord obj = new DocumentRecord();
                        if (idOrdinal >= 0)
                        {
                            // Id, size and version are unboxed straight to long, so a NULL in any
                            // of them throws InvalidCastException and no dictionary is returned.
                            obj.id = (long)reader.GetValue(idOrdinal);
                        }
                        if (titleOrdinal >= 0)
                        {
                            obj.title = reader.IsDBNull(titleOrdinal) ? (string)null : reader.GetValue(titleOrdinal) as string;
                        }
                        if (contentOrdinal >= 0)
                        {
                            // A blob cell must arrive as byte[] to be kept; NULL or any other type
                            // leaves content null.
                            obj.content = reader.IsDBNull(contentOrdinal) ? (byte[])null : reader.GetValue(contentOrdinal) as byte[];
                        }
                        if (sizeOrdinal >= 0)
                        {
                            obj.size = (long)reader.GetValue(sizeOrdinal);
                        }
                        if (versionOrdinal >= 0)
                        {
                            obj.version = (long)reader.GetValue(versionOrdinal);
                        }
                        // Indexer assignment overwrites: if two rows share id 7, the later row
                        // replaces the earlier and the dictionary holds one entry for 7. If
                        // idOrdinal were negative, every record would key to 0 and only the last
                        // row would remain.
                        dict[obj.id] = obj;
                    }
                }
            }
            return dict;
        }

        long id;
        string title;
        byte[] content;
        long size;
        long version;

        internal long Id => id;
        internal string Title => title;
        internal byte[] Content => content;
        internal long Size => size;
        internal long Version => version;
    }
}
