/*
 * Reads the rows of a query into ItemLinkRecord objects keyed by Id, each holding an Id and four
 * nullable identifiers behind getter-only properties. LoadItemLinks gets a command from database
 * on the caller's connection and optional transaction, resolves the five column ordinals once,
 * then fills one new record per row; only this loader writes the private fields.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
  internal sealed class ItemLinkRecord
  {
    private long id;
    /// <summary>
    /// Each nullable field starts as null and stays null when its column holds DBNull or its
    /// ordinal check skips the assignment.
    /// </summary>
    private long? parentId = new long?();
    private long? ownerId = new long?();
    private long? reviewerId = new long?();
    private long? linkedId = new long?();

    public ItemLinkRecord()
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

    internal long? LinkedId
    {
      get
      {
        return this.linkedId;
      }
    }

    internal static Dictionary<long, ItemLinkRecord> LoadItemLinks(Database2 database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<long, ItemLinkRecord> dictionary = new Dictionary<long, ItemLinkRecord>();
      using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(18341), connection, transaction))
      {
        using DbDataReader dbDataReader = dbCommand.ExecuteReader();
        // The id, parent and owner columns are looked up with the same string-table keys as in
        // ItemRecord3 and ItemSummaryRecord.
        int idOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17568));
        int parentIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17577));
        int ownerIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17588));
        int reviewerIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18241));
        int linkedIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18390));
        while (dbDataReader.Read())
        {
          ItemLinkRecord link = new ItemLinkRecord();
          // Id uses a direct cast, so DBNull or a value not boxed as long throws
          // InvalidCastException. The nullable columns below use as instead, so a value of another
          // boxed type becomes null.
          if (idOrdinal >= 0)
            link.id = (long) dbDataReader.GetValue(idOrdinal);
          if (parentIdOrdinal >= 0)
            link.parentId = dbDataReader.IsDBNull(parentIdOrdinal) ? new long?() : dbDataReader.GetValue(parentIdOrdinal) as long?;
          if (ownerIdOrdinal >= 0)
            link.ownerId = dbDataReader.IsDBNull(ownerIdOrdinal) ? new long?() : dbDataReader.GetValue(ownerIdOrdinal) as long?;
          if (reviewerIdOrdinal >= 0)
            link.reviewerId = dbDataReader.IsDBNull(reviewerIdOrdinal) ? new long?() : dbDataReader.GetValue(reviewerIdOrdinal) as long?;
          if (linkedIdOrdinal >= 0)
            link.linkedId = dbDataReader.IsDBNull(linkedIdOrdinal) ? new long?() : dbDataReader.GetValue(linkedIdOrdinal) as long?;
          // The indexer overwrites, so rows with Ids 5, 7, 5 produce two entries and the later row
          // for 5 wins.
          dictionary[link.id] = link;
        }
      }
      return dictionary;
    }
  }
}
