using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
  internal sealed class ItemRecord3
  {
    private long id;
    private string code;
    private string name;
    private string description;
    private byte[] thumbnail;
    private byte[] content;
    private long? parentId = new long?();
    private long? ownerId = new long?();
    private long? groupId = new long?();
    private long? createdById = new long?();
    private long? updatedById = new long?();
    private long? reviewerId = new long?();
    private long? approverId = new long?();
    private long? archivedById = new long?();
    private long? rank = new long?();
    private long? position = new long?();
    private long? version = new long?();
    private long? revision = new long?();
    private long? sequence = new long?();
    private double? weight = new double?();

    public ItemRecord3()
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

    internal long? GroupId
    {
      get
      {
        return this.groupId;
      }
    }

    internal long? CreatedById
    {
      get
      {
        return this.createdById;
      }
    }

    internal long? UpdatedById
    {
      get
      {
        return this.updatedById;
      }
    }

    internal long? ReviewerId
    {
      get
      {
        return this.reviewerId;
      }
    }

    internal long? ApproverId
    {
      get
      {
        return this.approverId;
      }
    }

    internal long? ArchivedById
    {
      get
      {
        return this.archivedById;
      }
    }

    internal long? Rank
    {
      get
      {
        return this.rank;
      }
    }

    internal long? Position
    {
      get
      {
        return this.position;
      }
    }

    internal long? Version
    {
      get
      {
        return this.version;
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

    internal double? Weight
    {
      get
      {
        return this.weight;
      }
    }

    internal string Name
    {
      get
      {
        return this.name;
      }
    }

    internal string Description
    {
      get
      {
        return this.description;
      }
    }

    internal string Code
    {
      get
      {
        return this.code;
      }
    }

    internal byte[] Thumbnail
    {
      get
      {
        return this.thumbnail;
      }
    }

    internal byte[] Content
    {
      get
      {
        return this.content;
      }
    }

    internal static Dictionary<long, ItemRecord3> LoadItems(Database2 database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<long, ItemRecord3> dictionary = new Dictionary<long, ItemRecord3>();
      using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(17487), connection, transaction))
      {
        using DbDataReader dbDataReader = dbCommand.ExecuteReader();
        int ordinal1 = dbDataReader.GetOrdinal(StringTable.ReadString(17568));
        int ordinal2 = dbDataReader.GetOrdinal(StringTable.ReadString(17577));
        int ordinal3 = dbDataReader.GetOrdinal(StringTable.ReadString(17588));
        int ordinal4 = dbDataReader.GetOrdinal(StringTable.ReadString(17599));
        int ordinal5 = dbDataReader.GetOrdinal(StringTable.ReadString(17648));
        int ordinal6 = dbDataReader.GetOrdinal(StringTable.ReadString(17697));
        int ordinal7 = dbDataReader.GetOrdinal(StringTable.ReadString(17746));
        int ordinal8 = dbDataReader.GetOrdinal(StringTable.ReadString(17793));
        int ordinal9 = dbDataReader.GetOrdinal(StringTable.ReadString(17836));
        int ordinal10 = dbDataReader.GetOrdinal(StringTable.ReadString(17871));
        int ordinal11 = dbDataReader.GetOrdinal(StringTable.ReadString(17902));
        int ordinal12 = dbDataReader.GetOrdinal(StringTable.ReadString(17943));
        int ordinal13 = dbDataReader.GetOrdinal(StringTable.ReadString(17972));
        int ordinal14 = dbDataReader.GetOrdinal(StringTable.ReadString(17985));
        int ordinal15 = dbDataReader.GetOrdinal(StringTable.ReadString(18004));
        int ordinal16 = dbDataReader.GetOrdinal(StringTable.ReadString(18023));
        int ordinal17 = dbDataReader.GetOrdinal(StringTable.ReadString(18056));
        int ordinal18 = dbDataReader.GetOrdinal(StringTable.ReadString(18091));
        int ordinal19 = dbDataReader.GetOrdinal(StringTable.ReadString(18118));
        int ordinal20 = dbDataReader.GetOrdinal(StringTable.ReadString(18151));
        while (dbDataReader.Read())
        {
          ItemRecord3 item = new ItemRecord3();
          if (ordinal1 >= 0)
            item.id = (long) dbDataReader.GetValue(ordinal1);
          if (ordinal2 >= 0)
            item.parentId = dbDataReader.IsDBNull(ordinal2) ? new long?() : dbDataReader.GetValue(ordinal2) as long?;
          if (ordinal3 >= 0)
            item.ownerId = dbDataReader.IsDBNull(ordinal3) ? new long?() : dbDataReader.GetValue(ordinal3) as long?;
          if (ordinal4 >= 0)
            item.groupId = dbDataReader.IsDBNull(ordinal4) ? new long?() : dbDataReader.GetValue(ordinal4) as long?;
          if (ordinal5 >= 0)
            item.createdById = dbDataReader.IsDBNull(ordinal5) ? new long?() : dbDataReader.GetValue(ordinal5) as long?;
          if (ordinal6 >= 0)
            item.updatedById = dbDataReader.IsDBNull(ordinal6) ? new long?() : dbDataReader.GetValue(ordinal6) as long?;
          if (ordinal7 >= 0)
            item.reviewerId = dbDataReader.IsDBNull(ordinal7) ? new long?() : dbDataReader.GetValue(ordinal7) as long?;
          if (ordinal8 >= 0)
            item.approverId = dbDataReader.IsDBNull(ordinal8) ? new long?() : dbDataReader.GetValue(ordinal8) as long?;
          if (ordinal9 >= 0)
            item.archivedById = dbDataReader.IsDBNull(ordinal9) ? new long?() : dbDataReader.GetValue(ordinal9) as long?;
          if (ordinal10 >= 0)
            item.rank = dbDataReader.IsDBNull(ordinal10) ? new long?() : dbDataReader.GetValue(ordinal10) as long?;
          if (ordinal11 >= 0)
            item.position = dbDataReader.IsDBNull(ordinal11) ? new long?() : dbDataReader.GetValue(ordinal11) as long?;
          if (ordinal12 >= 0)
            item.version = dbDataReader.IsDBNull(ordinal12) ? new long?() : dbDataReader.GetValue(ordinal12) as long?;
          if (ordinal13 >= 0)
            item.revision = dbDataReader.IsDBNull(ordinal13) ? new long?() : dbDataReader.GetValue(ordinal13) as long?;
          if (ordinal14 >= 0)
            item.sequence = dbDataReader.IsDBNull(ordinal14) ? new long?() : dbDataReader.GetValue(ordinal14) as long?;
          if (ordinal15 >= 0)
            item.weight = dbDataReader.IsDBNull(ordinal15) ? new double?() : dbDataReader.GetValue(ordinal15) as double?;
          if (ordinal16 >= 0)
            item.name = dbDataReader.IsDBNull(ordinal16) ? (string) null : dbDataReader.GetValue(ordinal16) as string;
          if (ordinal17 >= 0)
            item.description = dbDataReader.IsDBNull(ordinal17) ? (string) null : dbDataReader.GetValue(ordinal17) as string;
          if (ordinal18 >= 0)
            item.code = dbDataReader.IsDBNull(ordinal18) ? (string) null : dbDataReader.GetValue(ordinal18) as string;
          if (ordinal19 >= 0)
            item.thumbnail = dbDataReader.IsDBNull(ordinal19) ? (byte[]) null : dbDataReader.GetValue(ordinal19) as byte[];
          if (ordinal20 >= 0)
            item.content = dbDataReader.IsDBNull(ordinal20) ? (byte[]) null : dbDataReader.GetValue(ordinal20) as byte[];
          dictionary[item.id] = item;
        }
      }
      return dictionary;
    }
  }
}
