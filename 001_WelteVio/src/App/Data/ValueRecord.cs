/*
 * Loads all rows of one query into a dictionary of ValueRecord objects keyed by id. Each record
 * holds three nullable Int64 values and an untyped payload. Like the other loaders, it resolves
 * the column ordinals once, builds one record per row, maps DBNull to null, and lets a later row
 * with a repeated id replace an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;

namespace App.Data
{
  internal sealed class ValueRecord
  {
    private Int64 id;
    internal Int64 Id
    {
       get { return id; }
    }

    private Nullable<Int64> start = null;
    internal Nullable<Int64> Start
    {
       get { return start; }
    }

    private Nullable<Int64> end = null;
    internal Nullable<Int64> End
    {
       get { return end; }
    }

    private Nullable<Int64> step = null;
    internal Nullable<Int64> Step
    {
       get { return step; }
    }

    private object payload;
    internal object Payload
    {
       get { return payload; }
    }

    /// <summary>
    /// The connection must already be open. Passing a transaction makes the read see that
    /// transaction's uncommitted changes.
    /// </summary>
    internal static Dictionary<Int64, ValueRecord> LoadAll(Database2 database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<Int64, ValueRecord> result = new Dictionary<Int64, ValueRecord>();
      using (DbCommand command = database.CreateCommand(StringTable.ReadString(21044), connection, transaction))
      {
        using DbDataReader reader = command.ExecuteReader();
        Int32 idOrdinal = reader.GetOrdinal(StringTable.ReadString(20548));
        Int32 startOrdinal = reader.GetOrdinal(StringTable.ReadString(21095));
        Int32 endOrdinal = reader.GetOrdinal(StringTable.ReadString(21116));
        Int32 stepOrdinal = reader.GetOrdinal(StringTable.ReadString(21137));
        Int32 payloadOrdinal = reader.GetOrdinal(StringTable.ReadString(17026));
        while (reader.Read())
        {
          ValueRecord record = new ValueRecord();
          if (idOrdinal >= 0)
          {
#pragma warning disable 219
            // In debug builds only, this checks that the id is boxed as Int64. In release builds a
            // different type goes straight to the cast, which throws.
            System.Diagnostics.Debug.Assert(record.id.GetType() == reader.GetValue(idOrdinal).GetType());
            record.id = (Int64)reader.GetValue(idOrdinal);
          }
          if (startOrdinal >= 0)
          {
            // The as-cast gives null when the value is boxed as something other than Int64, so an
            // Int32 column would leave Start null.
            record.start = reader.IsDBNull(startOrdinal) ? new Nullable<Int64>() : reader.GetValue(startOrdinal) as Nullable<Int64>;
          }
          if (endOrdinal >= 0)
          {
            record.end = reader.IsDBNull(endOrdinal) ? new Nullable<Int64>() : reader.GetValue(endOrdinal) as Nullable<Int64>;
          }
          if (stepOrdinal >= 0)
          {
            // Values are stored exactly as read. Nothing here checks how Start, End and Step
            // relate to one another, such as their order or a zero step.
            record.step = reader.IsDBNull(stepOrdinal) ? new Nullable<Int64>() : reader.GetValue(stepOrdinal) as Nullable<Int64>;
          }
          if (payloadOrdinal >= 0)
          {
            // The payload is stored as the provider's raw object, and DBNull becomes null.
            record.payload = reader.IsDBNull(payloadOrdinal) ? null : reader.GetValue(payloadOrdinal);
          }
          {
            // The indexer overwrites on a repeated id. If the id column is skipped, every row
            // lands on key 0 and only the last one remains.
            result[record.id] = record;
          }
        }
      }
      return result;
    }
  }
}
