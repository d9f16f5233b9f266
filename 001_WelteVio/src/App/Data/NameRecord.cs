/*
 * Builds an id-to-NameRecord dictionary from a query's rows, each record carrying a long id and a
 * nullable name. LoadById resolves the two ordinals up front and stores each row under its id; the
 * connection is neither opened nor closed here.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace App.Data
{
    internal sealed class NameRecord
    {
        static internal System.Collections.Generic.Dictionary<long, NameRecord> LoadById(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, NameRecord> dict = new System.Collections.Generic.Dictionary<long, NameRecord>();
            using (System.Data.Common.DbCommand command = connector.CreateCommand(StringTable.ReadString(12556), connection, transaction))
            {
                using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                {
                    int idOrdinal = reader.GetOrdinal(StringTable.ReadString(11576));
                    int nameOrdinal = reader.GetOrdinal(StringTable.ReadString(12611));
                    while (reader.Read())
                    {
                        NameRecord obj = new NameRecord();
                        if (idOrdinal >= 0)
                        {
                            // A NULL id throws InvalidCastException on unboxing, ending the load.
                            obj.id = (long)reader.GetValue(idOrdinal);
                        }
                        if (nameOrdinal >= 0)
                        {
                            // A non-string cell gives null just as a NULL cell does.
                            obj.name = reader.IsDBNull(nameOrdinal) ? (string)null : reader.GetValue(nameOrdinal) as string;
                        }
                        // Later rows win on duplicate ids, so the entry count equals the number of
                        // distinct ids read.
                        dict[obj.id] = obj;
                    }
                }
            }
            return dict;
        }

        long id;
        string name;

        internal long Id => id;
        internal string Name => name;
    }
}
