using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
  internal sealed class ItemLinkRecord
  {
    private long id;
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
        int ordinal1 = dbDataReader.GetOrdinal(StringTable.ReadString(17568));
        int ordinal2 = dbDataReader.GetOrdinal(StringTable.ReadString(17577));
        int ordinal3 = dbDataReader.GetOrdinal(StringTable.ReadString(17588));
        int ordinal4 = dbDataReader.GetOrdinal(StringTable.ReadString(18241));
        int ordinal5 = dbDataReader.GetOrdinal(StringTable.ReadString(18390));
        while (dbDataReader.Read())
        {
          ItemLinkRecord link = new ItemLinkRecord();
          if (ordinal1 >= 0)
            link.id = (long) dbDataReader.GetValue(ordinal1);
          if (ordinal2 >= 0)
            link.parentId = dbDataReader.IsDBNull(ordinal2) ? new long?() : dbDataReader.GetValue(ordinal2) as long?;
          if (ordinal3 >= 0)
            link.ownerId = dbDataReader.IsDBNull(ordinal3) ? new long?() : dbDataReader.GetValue(ordinal3) as long?;
          if (ordinal4 >= 0)
            link.reviewerId = dbDataReader.IsDBNull(ordinal4) ? new long?() : dbDataReader.GetValue(ordinal4) as long?;
          if (ordinal5 >= 0)
            link.linkedId = dbDataReader.IsDBNull(ordinal5) ? new long?() : dbDataReader.GetValue(ordinal5) as long?;
          dictionary[link.id] = link;
        }
      }
      return dictionary;
    }
  }
}
