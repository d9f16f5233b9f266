/*
 * Loads all rows of one query into a dictionary of read-only DeviceRecord objects keyed by id.
 * LoadAll runs the command on the caller's connection and optional transaction, looks up each
 * column's ordinal once, and then builds one record per row. Because the properties have only
 * getters, it writes the private fields directly. Nullable columns map DBNull to null, and a later
 * row with the same id replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;

namespace App.Data
{
  /// <summary>
  /// Only LoadAll writes the private fields. If a column is skipped, its field keeps its default: 0
  /// for Id and null for the others.
  /// </summary>
  internal sealed class DeviceRecord
  {
    private Int64 id;
    internal Int64 Id
    {
       get { return id; }
    }

    private Nullable<Int64> size = null;
    internal Nullable<Int64> Size
    {
       get { return size; }
    }

    private string name;
    internal string Name
    {
       get { return name; }
    }

    private Nullable<Double> ratio = null;
    internal Nullable<Double> Ratio
    {
       get { return ratio; }
    }

    private Nullable<Int64> offset = null;
    internal Nullable<Int64> Offset
    {
       get { return offset; }
    }

    private Nullable<Int64> count = null;
    internal Nullable<Int64> Count
    {
       get { return count; }
    }

    private Nullable<Int64> limit = null;
    internal Nullable<Int64> Limit
    {
       get { return limit; }
    }

    private Nullable<Int64> ceiling = null;
    internal Nullable<Int64> Ceiling
    {
       get { return ceiling; }
    }

    private Nullable<Int64> floor = null;
    internal Nullable<Int64> Floor
    {
       get { return floor; }
    }

    private Nullable<Int64> mode = null;
    internal Nullable<Int64> Mode
    {
       get { return mode; }
    }

    private string kind;
    internal string Kind
    {
       get { return kind; }
    }

    private string comment;
    internal string Comment
    {
       get { return comment; }
    }

    private Nullable<Double> weight = null;
    internal Nullable<Double> Weight
    {
       get { return weight; }
    }

    private Nullable<Double> score = null;
    internal Nullable<Double> Score
    {
       get { return score; }
    }

    /// <summary>
    /// The connection must already be open and stays open afterwards, because only the command and
    /// reader are disposed here. When a transaction is passed, the query runs inside it.
    /// </summary>
    internal static Dictionary<Int64, DeviceRecord> LoadAll(Database2 database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<Int64, DeviceRecord> result = new Dictionary<Int64, DeviceRecord>();
      // The query text comes from the string table. The reader is disposed before the command,
      // since its using declaration ends with the command's block.
      using (DbCommand command = database.CreateCommand(StringTable.ReadString(20798), connection, transaction))
      {
        using DbDataReader reader = command.ExecuteReader();
        // Ordinals are resolved once, before the loop, so each row is read by index rather than by
        // name. The id column name comes from the same string-table entry in every loader here.
        Int32 idOrdinal = reader.GetOrdinal(StringTable.ReadString(20548));
        Int32 sizeOrdinal = reader.GetOrdinal(StringTable.ReadString(20837));
        Int32 nameOrdinal = reader.GetOrdinal(StringTable.ReadString(14291));
        Int32 ratioOrdinal = reader.GetOrdinal(StringTable.ReadString(20846));
        Int32 offsetOrdinal = reader.GetOrdinal(StringTable.ReadString(20869));
        Int32 countOrdinal = reader.GetOrdinal(StringTable.ReadString(20880));
        Int32 limitOrdinal = reader.GetOrdinal(StringTable.ReadString(20893));
        Int32 ceilingOrdinal = reader.GetOrdinal(StringTable.ReadString(20914));
        Int32 floorOrdinal = reader.GetOrdinal(StringTable.ReadString(20929));
        Int32 modeOrdinal = reader.GetOrdinal(StringTable.ReadString(20958));
        Int32 kindOrdinal = reader.GetOrdinal(StringTable.ReadString(20981));
        Int32 commentOrdinal = reader.GetOrdinal(StringTable.ReadString(21000));
        Int32 weightOrdinal = reader.GetOrdinal(StringTable.ReadString(16003));
        Int32 scoreOrdinal = reader.GetOrdinal(StringTable.ReadString(21017));
        while (reader.Read())
        {
          DeviceRecord record = new DeviceRecord();
          if (idOrdinal >= 0)
          {
#pragma warning disable 219
            // In debug builds only, this checks that the value is boxed as Int64. The unboxing
            // cast below throws InvalidCastException for any other type, such as an Int32 or
            // DBNull.
            System.Diagnostics.Debug.Assert(record.id.GetType() == reader.GetValue(idOrdinal).GetType());
            record.id = (Int64)reader.GetValue(idOrdinal);
          }
          if (sizeOrdinal >= 0)
          {
            // The as-cast returns null when the value is boxed as another type. For example, a
            // column returned as Int32 leaves Size null instead of failing. The other nullable
            // numeric columns follow the same pattern.
            record.size = reader.IsDBNull(sizeOrdinal) ? new Nullable<Int64>() : reader.GetValue(sizeOrdinal) as Nullable<Int64>;
          }
          if (nameOrdinal >= 0)
          {
            // DBNull becomes null, and a value that is not a string also becomes null through the
            // as-cast.
            record.name = reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as String;
          }
          if (ratioOrdinal >= 0)
          {
            record.ratio = reader.IsDBNull(ratioOrdinal) ? new Nullable<Double>() : reader.GetValue(ratioOrdinal) as Nullable<Double>;
          }
          if (offsetOrdinal >= 0)
          {
            record.offset = reader.IsDBNull(offsetOrdinal) ? new Nullable<Int64>() : reader.GetValue(offsetOrdinal) as Nullable<Int64>;
          }
          if (countOrdinal >= 0)
          {
            record.count = reader.IsDBNull(countOrdinal) ? new Nullable<Int64>() : reader.GetValue(countOrdinal) as Nullable<Int64>;
          }
          if (limitOrdinal >= 0)
          {
            record.limit = reader.IsDBNull(limitOrdinal) ? new Nullable<Int64>() : reader.GetValue(limitOrdinal) as Nullable<Int64>;
          }
          if (ceilingOrdinal >= 0)
          {
            record.ceiling = reader.IsDBNull(ceilingOrdinal) ? new Nullable<Int64>() : reader.GetValue(ceilingOrdinal) as Nullable<Int64>;
          }
          if (floorOrdinal >= 0)
          {
            record.floor = reader.IsDBNull(floorOrdinal) ? new Nullable<Int64>() : reader.GetValue(floorOrdinal) as Nullable<Int64>;
          }
          if (modeOrdinal >= 0)
          {
            record.mode = reader.IsDBNull(modeOrdinal) ? new Nullable<Int64>() : reader.GetValue(modeOrdinal) as Nullable<Int64>;
          }
          if (kindOrdinal >= 0)
          {
            record.kind = reader.IsDBNull(kindOrdinal) ? null : reader.GetValue(kindOrdinal) as String;
          }
          if (commentOrdinal >= 0)
          {
            record.comment = reader.IsDBNull(commentOrdinal) ? null : reader.GetValue(commentOrdinal) as String;
          }
          if (weightOrdinal >= 0)
          {
            record.weight = reader.IsDBNull(weightOrdinal) ? new Nullable<Double>() : reader.GetValue(weightOrdinal) as Nullable<Double>;
          }
          if (scoreOrdinal >= 0)
          {
            // Score is the only column read with GetDouble instead of GetValue plus an as-cast, so
            // it does not use the null-on-mismatch path the other columns use.
            record.score = reader.IsDBNull(scoreOrdinal) ? new Nullable<Double>() : reader.GetDouble(scoreOrdinal);
          }
          {
            // This uses the indexer, not Add, so a repeated id overwrites the earlier entry. Ids
            // 5, 7, 5 give two entries, and the second row with id 5 wins. If the id column is
            // skipped, every record keeps id 0 and only the last row remains.
            result[record.id] = record;
          }
        }
      }
      // An empty result set gives an empty dictionary, never null.
      return result;
    }
  }
}
