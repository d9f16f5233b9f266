/*
 * Loads all rows of one query into a dictionary of NamedRecord objects keyed by id. It follows the
 * same steps as the other loaders: resolve the ordinals once, then build one record per row, with
 * DBNull names becoming null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;

namespace App.Data
{
  internal sealed class NamedRecord
  {
    private Int64 id;
    internal Int64 Id
    {
       get { return id; }
    }

    private string name;
    internal string Name
    {
       get { return name; }
    }

    internal static Dictionary<Int64, NamedRecord> LoadAll(Database2 database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<Int64, NamedRecord> result = new Dictionary<Int64, NamedRecord>();
      using (DbCommand command = database.CreateCommand(StringTable.ReadString(21154), connection, transaction))
      {
        using DbDataReader reader = command.ExecuteReader();
        Int32 idOrdinal = reader.GetOrdinal(StringTable.ReadString(20548));
        Int32 nameOrdinal = reader.GetOrdinal(StringTable.ReadString(14291));
        while (reader.Read())
        {
          NamedRecord record = new NamedRecord();
          if (idOrdinal >= 0)
          {
#pragma warning disable 219
            System.Diagnostics.Debug.Assert(record.id.GetType() == reader.GetValue(idOrdinal).GetType());
            record.id = (Int64)reader.GetValue(idOrdinal);
          }
          if (nameOrdinal >= 0)
          {
            record.name = reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as String;
          }
          {
            // The indexer overwrites on a repeated id, so the last row with that id wins. If the
            // id column is skipped, all rows share key 0.
            result[record.id] = record;
          }
        }
      }
      return result;
    }
  }
}
