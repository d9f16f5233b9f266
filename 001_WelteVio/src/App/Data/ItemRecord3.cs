/*
 * Turns every row of a query into an ItemRecord3 keyed by Id, carrying identifiers, ordering
 * numbers, a weight, three text fields and two binary blobs. LoadItems asks database for a command
 * bound to the caller's connection and optional transaction and executes it as a reader. It looks
 * up all twenty column ordinals once, then copies each row into a new record. The fields are
 * private with getter-only properties, so outside the class a record is read-only. One built with
 * the public constructor keeps null references, null nullables and an Id of zero.
 */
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
    /// <summary>
    /// All nullable numeric fields default to null, which is also what a row yields for DBNull or
    /// for a skipped column.
    /// </summary>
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

    /// <summary>
    /// The getter hands out the stored array itself, so a caller that changes its elements changes
    /// this record's thumbnail.
    /// </summary>
    internal byte[] Thumbnail
    {
      get
      {
        return this.thumbnail;
      }
    }

    /// <summary>
    /// Like Thumbnail, this returns the same array instance the reader produced, not a copy.
    /// </summary>
    internal byte[] Content
    {
      get
      {
        return this.content;
      }
    }

    /// <summary>
    /// A null transaction, the default, creates the command without one. The caller keeps ownership
    /// of connection, which must already be open for ExecuteReader. The command and reader are
    /// disposed before returning.
    /// </summary>
    internal static Dictionary<long, ItemRecord3> LoadItems(Database2 database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<long, ItemRecord3> dictionary = new Dictionary<long, ItemRecord3>();
      using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(17487), connection, transaction))
      {
        using DbDataReader dbDataReader = dbCommand.ExecuteReader();
        // Ordinals are resolved once before the loop, so each row reads its values by index rather
        // than by name. Each later assignment runs only when its ordinal is non-negative.
        int idOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17568));
        int parentIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17577));
        int ownerIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17588));
        int groupIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17599));
        int createdByIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17648));
        int updatedByIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17697));
        // This reviewer column uses key 17746, while ItemLinkRecord and ItemSummaryRecord use
        // 18241 for their reviewer column.
        int reviewerIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17746));
        int approverIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17793));
        int archivedByIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17836));
        int rankOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17871));
        int positionOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17902));
        int versionOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17943));
        int revisionOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17972));
        int sequenceOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17985));
        int weightOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18004));
        int nameOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18023));
        int descriptionOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18056));
        int codeOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18091));
        int thumbnailOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18118));
        int contentOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18151));
        while (dbDataReader.Read())
        {
          ItemRecord3 item = new ItemRecord3();
          // The direct cast throws on DBNull or on a value boxed as anything but long, such as an
          // int.
          if (idOrdinal >= 0)
            item.id = (long) dbDataReader.GetValue(idOrdinal);
          // Worked cases: DBNull gives null, a boxed 42L gives 42, and a boxed int 42 gives null,
          // because as does not convert between numeric types.
          if (parentIdOrdinal >= 0)
            item.parentId = dbDataReader.IsDBNull(parentIdOrdinal) ? new long?() : dbDataReader.GetValue(parentIdOrdinal) as long?;
          if (ownerIdOrdinal >= 0)
            item.ownerId = dbDataReader.IsDBNull(ownerIdOrdinal) ? new long?() : dbDataReader.GetValue(ownerIdOrdinal) as long?;
          if (groupIdOrdinal >= 0)
            item.groupId = dbDataReader.IsDBNull(groupIdOrdinal) ? new long?() : dbDataReader.GetValue(groupIdOrdinal) as long?;
          if (createdByIdOrdinal >= 0)
            item.createdById = dbDataReader.IsDBNull(createdByIdOrdinal) ? new long?() : dbDataReader.GetValue(createdByIdOrdinal) as long?;
          if (updatedByIdOrdinal >= 0)
            item.updatedById = dbDataReader.IsDBNull(updatedByIdOrdinal) ? new long?() : dbDataReader.GetValue(updatedByIdOrdinal) as long?;
          if (reviewerIdOrdinal >= 0)
            item.reviewerId = dbDataReader.IsDBNull(reviewerIdOrdinal) ? new long?() : dbDataReader.GetValue(reviewerIdOrdinal) as long?;
          if (approverIdOrdinal >= 0)
            item.approverId = dbDataReader.IsDBNull(approverIdOrdinal) ? new long?() : dbDataReader.GetValue(approverIdOrdinal) as long?;
          if (archivedByIdOrdinal >= 0)
            item.archivedById = dbDataReader.IsDBNull(archivedByIdOrdinal) ? new long?() : dbDataReader.GetValue(archivedByIdOrdinal) as long?;
          // Rank through sequence follow the same rule, so any of them may be null independently
          // of the others.
          if (rankOrdinal >= 0)
            item.rank = dbDataReader.IsDBNull(rankOrdinal) ? new long?() : dbDataReader.GetValue(rankOrdinal) as long?;
          if (positionOrdinal >= 0)
            item.position = dbDataReader.IsDBNull(positionOrdinal) ? new long?() : dbDataReader.GetValue(positionOrdinal) as long?;
          if (versionOrdinal >= 0)
            item.version = dbDataReader.IsDBNull(versionOrdinal) ? new long?() : dbDataReader.GetValue(versionOrdinal) as long?;
          if (revisionOrdinal >= 0)
            item.revision = dbDataReader.IsDBNull(revisionOrdinal) ? new long?() : dbDataReader.GetValue(revisionOrdinal) as long?;
          if (sequenceOrdinal >= 0)
            item.sequence = dbDataReader.IsDBNull(sequenceOrdinal) ? new long?() : dbDataReader.GetValue(sequenceOrdinal) as long?;
          // Weight applies the same rule for double, so a value boxed as float or decimal becomes
          // null.
          if (weightOrdinal >= 0)
            item.weight = dbDataReader.IsDBNull(weightOrdinal) ? new double?() : dbDataReader.GetValue(weightOrdinal) as double?;
          // Text columns map DBNull to null, and a value that is not a string also yields null
          // through as.
          if (nameOrdinal >= 0)
            item.name = dbDataReader.IsDBNull(nameOrdinal) ? (string) null : dbDataReader.GetValue(nameOrdinal) as string;
          if (descriptionOrdinal >= 0)
            item.description = dbDataReader.IsDBNull(descriptionOrdinal) ? (string) null : dbDataReader.GetValue(descriptionOrdinal) as string;
          if (codeOrdinal >= 0)
            item.code = dbDataReader.IsDBNull(codeOrdinal) ? (string) null : dbDataReader.GetValue(codeOrdinal) as string;
          // Binary columns keep whatever byte array the reader returns. DBNull, or a value that is
          // not a byte array, gives null.
          if (thumbnailOrdinal >= 0)
            item.thumbnail = dbDataReader.IsDBNull(thumbnailOrdinal) ? (byte[]) null : dbDataReader.GetValue(thumbnailOrdinal) as byte[];
          if (contentOrdinal >= 0)
            item.content = dbDataReader.IsDBNull(contentOrdinal) ? (byte[]) null : dbDataReader.GetValue(contentOrdinal) as byte[];
          // A repeated Id replaces the earlier record. If the id ordinal check ever skipped the
          // assignment, every record would keep Id 0 and only the last row would remain.
          dictionary[item.id] = item;
        }
      }
      // A query that returns no rows yields an empty dictionary rather than null.
      return dictionary;
    }
  }
}
