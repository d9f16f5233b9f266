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

    internal byte[] Image
    {
      get
      {
        return this.image;
      }
    }

    internal static Dictionary<long, ItemSummaryRecord> LoadItemSummaries(Database2 database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<long, ItemSummaryRecord> dictionary = new Dictionary<long, ItemSummaryRecord>();
      using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(18190), connection, transaction))
      {
        using DbDataReader dbDataReader = dbCommand.ExecuteReader();
        int ordinal1 = dbDataReader.GetOrdinal(StringTable.ReadString(17568));
        int ordinal2 = dbDataReader.GetOrdinal(StringTable.ReadString(17577));
        int ordinal3 = dbDataReader.GetOrdinal(StringTable.ReadString(17588));
        int ordinal4 = dbDataReader.GetOrdinal(StringTable.ReadString(18241));
        int ordinal5 = dbDataReader.GetOrdinal(StringTable.ReadString(17972));
        int ordinal6 = dbDataReader.GetOrdinal(StringTable.ReadString(17985));
        int ordinal7 = dbDataReader.GetOrdinal(StringTable.ReadString(18264));
        int ordinal8 = dbDataReader.GetOrdinal(StringTable.ReadString(18287));
        int ordinal9 = dbDataReader.GetOrdinal(StringTable.ReadString(18310));
        while (dbDataReader.Read())
        {
          ItemSummaryRecord summary = new ItemSummaryRecord();
          if (ordinal1 >= 0)
            summary.id = (long) dbDataReader.GetValue(ordinal1);
          if (ordinal2 >= 0)
            summary.parentId = dbDataReader.IsDBNull(ordinal2) ? new long?() : dbDataReader.GetValue(ordinal2) as long?;
          if (ordinal3 >= 0)
            summary.ownerId = dbDataReader.IsDBNull(ordinal3) ? new long?() : dbDataReader.GetValue(ordinal3) as long?;
          if (ordinal4 >= 0)
            summary.reviewerId = dbDataReader.IsDBNull(ordinal4) ? new long?() : dbDataReader.GetValue(ordinal4) as long?;
          if (ordinal5 >= 0)
            summary.revision = dbDataReader.IsDBNull(ordinal5) ? new long?() : dbDataReader.GetValue(ordinal5) as long?;
          if (ordinal6 >= 0)
            summary.sequence = dbDataReader.IsDBNull(ordinal6) ? new long?() : dbDataReader.GetValue(ordinal6) as long?;
          if (ordinal7 >= 0)
            summary.priority = dbDataReader.IsDBNull(ordinal7) ? new long?() : dbDataReader.GetValue(ordinal7) as long?;
          if (ordinal8 >= 0)
            summary.title = dbDataReader.IsDBNull(ordinal8) ? (string) null : dbDataReader.GetValue(ordinal8) as string;
          if (ordinal9 >= 0)
            summary.image = dbDataReader.IsDBNull(ordinal9) ? (byte[]) null : dbDataReader.GetValue(ordinal9) as byte[];
          dictionary[summary.id] = summary;
        }
      }
      return dictionary;
    }
  }
}
