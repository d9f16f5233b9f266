/*
 * Reads every row of the query run through connector.CreateCommand into a list of read-only
 * CounterRecord2 objects. LoadAll looks up the three column ordinals once, then copies each row's
 * id, count and nullable limit into a new instance. The caller supplies the connection and keeps
 * ownership of it and of any transaction, since neither is opened, closed or disposed here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace App.Data
{
    internal sealed class CounterRecord2
    {
        static internal System.Collections.Generic.List<CounterRecord2> LoadAll(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.List<CounterRecord2> items = new System.Collections.Generic.List<CounterRecord2>();
            using (System.Data.Common.DbCommand command = connector.CreateCommand(StringTable.ReadString(12737), connection, transaction))
            {
                using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                {
                    int idOrdinal = reader.GetOrdinal(StringTable.ReadString(12502));
                    int countOrdinal = reader.GetOrdinal(StringTable.ReadString(10014));
                    int limitOrdinal = reader.GetOrdinal(StringTable.ReadString(12794));
                    while (reader.Read())
                    {
                        CounterRecord2 obj = new CounterRecord2();
                        if (idOrdinal >= 0)
                        {
                            // Unboxing with (long) throws InvalidCastException when the cell is
                            // DBNull or any type other than a boxed long, so a NULL id or count
                            // stops the whole load.
                            obj.id = (long)reader.GetValue(idOrdinal);
                        }
                        if (countOrdinal >= 0)
                        {
                            obj.count = (long)reader.GetValue(countOrdinal);
                        }
                        if (limitOrdinal >= 0)
                        {
                            // A NULL limit becomes null, and so does a non-long value through the
                            // as cast; a stored 5 gives Limit 5.
                            obj.limit = reader.IsDBNull(limitOrdinal) ? (System.Nullable<long>)null : reader.GetValue(limitOrdinal) as System.Nullable<long>;
                        }
                        items.Add(obj);
                    }
                }
            }
            return items;
        }

        long id;
        long count;
        /// <summary>
        /// Starts at 0 rather than null, so a record whose limitOrdinal was negative reports Limit
        /// 0, while a row read with a NULL cell reports null.
        /// </summary>
        System.Nullable<long> limit = new System.Nullable<long>(0L);

        internal long Id => id;
        internal long Count => count;
        internal System.Nullable<long> Limit => limit;
    }
}
