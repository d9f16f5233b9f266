/*
 * Loads all rows of one query into a dictionary of TaggedRecord objects keyed by id. Each record
 * holds an id, a string tag and an untyped payload. Column ordinals are resolved once before
 * reading the rows, and DBNull becomes null for both the tag and the payload.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;

namespace App.Data
{
  internal sealed class TaggedRecord
  {
    private Int64 id;
    internal Int64 Id
    {
       get { return id; }
    }

    private string tag;
    internal string Tag
    {
       get { return tag; }
    }

    private object payload;
    internal object Payload
    {
       get { return payload; }
    }

    internal static Dictionary<Int64, TaggedRecord> LoadAll(Database2 database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<Int64, TaggedRecord> result = new Dictionary<Int64, TaggedRecord>();
      using (DbCommand command = database.CreateCommand(StringTable.ReadString(21197), connection, transaction))
      {
        using DbDataReader reader = command.ExecuteReader();
        Int32 idOrdinal = reader.GetOrdinal(StringTable.ReadString(20548));
        Int32 tagOrdinal = reader.GetOrdinal(StringTable.ReadString(21116));
        Int32 payloadOrdinal = reader.GetOrdinal(StringTable.ReadString(17026));
        while (reader.Read())
        {
          TaggedRecord record = new TaggedRecord();
          if (idOrdinal >= 0)
          {
#pragma warning disable 219
            // In debug builds only, this checks that the id is boxed as Int64 before the unboxing
            // cast, which throws for any other type.
            System.Diagnostics.Debug.Assert(record.id.GetType() == reader.GetValue(idOrdinal).GetType());
            record.id = (Int64)reader.GetValue(idOrdinal);
          }
          if (tagOrdinal >= 0)
          {
            record.tag = reader.IsDBNull(tagOrdinal) ? null : reader.GetValue(tagOrdinal) as String;
          }
          if (payloadOrdinal >= 0)
          {
            // The payload is kept as whatever object the provider returns, with no conversion.
            // Callers must check its runtime type themselves.
            record.payload = reader.IsDBNull(payloadOrdinal) ? null : reader.GetValue(payloadOrdinal);
          }
          {
            // A repeated id replaces the earlier record. For example, ids 3, 3 leave one entry
            // holding the second row.
            result[record.id] = record;
          }
        }
      }
      return result;
    }
  }
}
