/*
 * Reads id and binary data pairs from a query into ImageRecord objects keyed by id. LoadById finds
 * both ordinals once, fills one record per row and returns the dictionary, which is empty when no
 * rows come back.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace App.Data
{
    internal sealed class ImageRecord
    {
        static internal System.Collections.Generic.Dictionary<long, ImageRecord> LoadById(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, ImageRecord> dict = new System.Collections.Generic.Dictionary<long, ImageRecord>();
            using (System.Data.Common.DbCommand command = connector.CreateCommand(StringTable.ReadString(12443), connection, transaction))
            {
                using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                {
                    int idOrdinal = reader.GetOrdinal(StringTable.ReadString(12502));
                    int dataOrdinal = reader.GetOrdinal(StringTable.ReadString(12529));
                    while (reader.Read())
                    {
                        ImageRecord obj = new ImageRecord();
                        if (idOrdinal >= 0)
                        {
                            // A NULL or non-long id throws InvalidCastException here, ending the
                            // load.
                            obj.id = (long)reader.GetValue(idOrdinal);
                        }
                        if (dataOrdinal >= 0)
                        {
                            // NULL data, or a cell that is not byte[], leaves Data null rather
                            // than throwing.
                            obj.data = reader.IsDBNull(dataOrdinal) ? (byte[])null : reader.GetValue(dataOrdinal) as byte[];
                        }
                        // A repeated id keeps only the last row read with that id.
                        dict[obj.id] = obj;
                    }
                }
            }
            return dict;
        }

        long id;
        byte[] data;

        internal long Id => id;
        internal byte[] Data => data;
    }
}
