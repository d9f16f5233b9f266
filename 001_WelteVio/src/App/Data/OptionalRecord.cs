/*
 * Loads every row of a query into an OptionalRecord in which all four fields may be null: a label,
 * a start and end pair of longs, and a byte payload. LoadAll looks up the ordinals once, fills
 * records in reader order and returns them as a list, keeping duplicates. As elsewhere, the caller
 * supplies and keeps the connection and optional transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace App.Data
{
    internal sealed class OptionalRecord
    {
        static internal System.Collections.Generic.List<OptionalRecord> LoadAll(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.List<OptionalRecord> items = new System.Collections.Generic.List<OptionalRecord>();
            using (System.Data.Common.DbCommand command = connector.CreateCommand(StringTable.ReadString(12620), connection, transaction))
            {
                using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                {
                    // Unlike the other loaders, no column here is unboxed directly, so a NULL cell
                    // in any column cannot throw; it only leaves that field null.
                    int labelOrdinal = reader.GetOrdinal(StringTable.ReadString(12665));
                    int startOrdinal = reader.GetOrdinal(StringTable.ReadString(12674));
                    int endOrdinal = reader.GetOrdinal(StringTable.ReadString(12695));
                    int payloadOrdinal = reader.GetOrdinal(StringTable.ReadString(12720));
                    while (reader.Read())
                    {
                        OptionalRecord obj = new OptionalRecord();
                        if (labelOrdinal >= 0)
                        {
                            obj.label = reader.IsDBNull(labelOrdinal) ? (string)null : reader.GetValue(labelOrdinal) as string;
                        }
                        if (startOrdinal >= 0)
                        {
                            // A NULL cell and a non-long value both give null, so a null Start
                            // does not prove the database held NULL; a stored 10 gives Start 10.
                            obj.start = reader.IsDBNull(startOrdinal) ? (System.Nullable<long>)null : reader.GetValue(startOrdinal) as System.Nullable<long>;
                        }
                        if (endOrdinal >= 0)
                        {
                            obj.end = reader.IsDBNull(endOrdinal) ? (System.Nullable<long>)null : reader.GetValue(endOrdinal) as System.Nullable<long>;
                        }
                        if (payloadOrdinal >= 0)
                        {
                            // Only a byte[] cell is kept; text or numbers in this column leave
                            // payload null.
                            obj.payload = reader.IsDBNull(payloadOrdinal) ? (byte[])null : reader.GetValue(payloadOrdinal) as byte[];
                        }
                        // An empty result set returns an empty list.
                        items.Add(obj);
                    }
                }
            }
            return items;
        }

        string label;
        /// <summary>
        /// Default null matches a skipped column, so a record with a negative startOrdinal looks
        /// the same as one read from a NULL cell.
        /// </summary>
        System.Nullable<long> start = default(System.Nullable<long>);
        System.Nullable<long> end = default(System.Nullable<long>);
        byte[] payload;

        internal string Label => label;
        internal System.Nullable<long> Start => start;
        internal System.Nullable<long> End => end;
        internal byte[] Payload => payload;
    }
}
