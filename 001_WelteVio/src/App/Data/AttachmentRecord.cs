/*
 * Loads every row returned by one database command into an in-memory map of records, each with an
 * id, a name and binary data, keyed by id. The static LoadAll runs the command on the caller's
 * connection and optional transaction and fills each new instance's private fields. The read-only
 * properties then expose those fields.
 */
using System.Data.Common;
using System.Collections.Generic;
namespace App.Data
{
	internal sealed class AttachmentRecord
	{
		public AttachmentRecord()
		{
		}

		internal long RecordId
		{
			get
			{
				return this.recordId;
			}
		}

		internal string Name
		{
			get
			{
				return this.name;
			}
		}

		internal byte[] Data
		{
			get
			{
				return this.data;
			}
		}

		internal static Dictionary<long, AttachmentRecord> LoadAll(Database2 database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, AttachmentRecord> dictionary = new Dictionary<long, AttachmentRecord>();
			// The connection must already be open, because nothing here opens it. When the command
			// returns no rows, the result is an empty dictionary, not null.
			using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(19474), connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int recordIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19523));
				int nameOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19542));
				int dataOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19555));
				while (dbDataReader.Read())
				{
					AttachmentRecord record = new AttachmentRecord();
					if (recordIdOrdinal >= 0)
					{
						// Unboxing needs a boxed long here, so a DBNull or a boxed int in this
						// column throws InvalidCastException.
						record.recordId = (long)dbDataReader.GetValue(recordIdOrdinal);
					}
					if (nameOrdinal >= 0)
					{
						record.name = (dbDataReader.IsDBNull(nameOrdinal) ? null : (dbDataReader.GetValue(nameOrdinal) as string));
					}
					if (dataOrdinal >= 0)
					{
						record.data = (dbDataReader.IsDBNull(dataOrdinal) ? null : (dbDataReader.GetValue(dataOrdinal) as byte[]));
					}
					// Indexer assignment overwrites, so with ids 7, 9, 7 the map holds two entries
					// and key 7 keeps the third row.
					dictionary[record.recordId] = record;
				}
			}
			return dictionary;
		}

		private long recordId;

		private string name;

		private byte[] data;
	}
}
