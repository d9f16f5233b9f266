/*
 * Loads a query's rows into ItemSummaryRecord objects keyed by Id, each holding a title, an image
 * blob and six nullable numbers. LoadItemSummaries creates the command through database on the
 * supplied connection and optional transaction, resolves the nine column ordinals once, and then
 * fills one new record per row. Only that loader assigns the private fields, which the getter-only
 * properties expose unchanged. Its id, parent, owner and reviewer columns use the same
 * string-table keys as ItemLinkRecord.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
  internal sealed class ItemSummaryRecord
  {
    private long id;
    private string title;
    private byte[] image;
    private long? parentId = new long?();
    private long? ownerId = new long?();
    private long? reviewerId = new long?();
    private long? revision = new long?();
    private long? sequence = new long?();
    /// <summary>
    /// Nullable fields start as null and remain null for DBNull values or assignments skipped by
    /// the ordinal checks.
    /// </summary>
    private long? priority = new long?();

    public ItemSummaryRecord()
    {
    }

    internal long Id
    {
      get
      {
        return this.id;
      }
    }

    internal long? ParentId
    {
      get
      {
        return this.parentId;
      }
    }

    internal long? OwnerId
    {
      get
      {
        return this.ownerId;
      }
    }

    internal long? ReviewerId
    {
      get
      {
        return this.reviewerId;
      }
    }

    internal long? Revision
    {
      get
      {
        return this.revision;
      }
    }

    internal long? Sequence
    {
      get
      {
        return this.sequence;
      }
    }

    internal long? Priority
    {
      get
      {
        return this.priority;
      }
    }

    internal string Title
    {
      get
      {
        return this.title;
      }
    }

    /// <summary>
    /// The getter returns the stored array reference, so edits to its elements are visible through
    /// this record.
    /// </summary>
    internal byte[] Image
    {
      get
      {
        return this.image;
      }
    }

    /// <summary>
    /// The caller supplies an open connection and keeps ownership of it. The command and reader are
    /// disposed here, and transaction may be left null.
    /// </summary>
    internal static Dictionary<long, ItemSummaryRecord> LoadItemSummaries(Database2 database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<long, ItemSummaryRecord> dictionary = new Dictionary<long, ItemSummaryRecord>();
      using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(18190), connection, transaction))
      {
        using DbDataReader dbDataReader = dbCommand.ExecuteReader();
        int idOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17568));
        int parentIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17577));
        int ownerIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17588));
        int reviewerIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18241));
        int revisionOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17972));
        int sequenceOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17985));
        int priorityOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18264));
        int titleOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18287));
        int imageOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18310));
        while (dbDataReader.Read())
        {
          ItemSummaryRecord summary = new ItemSummaryRecord();
          // The direct cast requires a long. DBNull or any other boxed type throws
          // InvalidCastException and abandons the whole load.
          if (idOrdinal >= 0)
            summary.id = (long) dbDataReader.GetValue(idOrdinal);
          // DBNull maps to null. A boxed long such as 3L gives 3, while a boxed int 3 gives null
          // because as does not widen.
          if (parentIdOrdinal >= 0)
            summary.parentId = dbDataReader.IsDBNull(parentIdOrdinal) ? new long?() : dbDataReader.GetValue(parentIdOrdinal) as long?;
          if (ownerIdOrdinal >= 0)
            summary.ownerId = dbDataReader.IsDBNull(ownerIdOrdinal) ? new long?() : dbDataReader.GetValue(ownerIdOrdinal) as long?;
          if (reviewerIdOrdinal >= 0)
            summary.reviewerId = dbDataReader.IsDBNull(reviewerIdOrdinal) ? new long?() : dbDataReader.GetValue(reviewerIdOrdinal) as long?;
          if (revisionOrdinal >= 0)
            summary.revision = dbDataReader.IsDBNull(revisionOrdinal) ? new long?() : dbDataReader.GetValue(revisionOrdinal) as long?;
          if (sequenceOrdinal >= 0)
            summary.sequence = dbDataReader.IsDBNull(sequenceOrdinal) ? new long?() : dbDataReader.GetValue(sequenceOrdinal) as long?;
          if (priorityOrdinal >= 0)
            summary.priority = dbDataReader.IsDBNull(priorityOrdinal) ? new long?() : dbDataReader.GetValue(priorityOrdinal) as long?;
          // Title and image follow the same pattern: DBNull or a value of an unexpected type
          // becomes null.
          if (titleOrdinal >= 0)
            summary.title = dbDataReader.IsDBNull(titleOrdinal) ? (string) null : dbDataReader.GetValue(titleOrdinal) as string;
          if (imageOrdinal >= 0)
            summary.image = dbDataReader.IsDBNull(imageOrdinal) ? (byte[]) null : dbDataReader.GetValue(imageOrdinal) as byte[];
          // Later rows overwrite earlier ones with the same Id, so rows 1, 2, 1 leave two
          // summaries holding the second row for Id 1.
          dictionary[summary.id] = summary;
        }
      }
      // An empty result set returns an empty dictionary.
      return dictionary;
    }
  }
}
