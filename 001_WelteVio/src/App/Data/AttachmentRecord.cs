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
			using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(19474), connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int ordinal = dbDataReader.GetOrdinal(StringTable.ReadString(19523));
				int ordinal2 = dbDataReader.GetOrdinal(StringTable.ReadString(19542));
				int ordinal3 = dbDataReader.GetOrdinal(StringTable.ReadString(19555));
				while (dbDataReader.Read())
				{
					AttachmentRecord record = new AttachmentRecord();
					if (ordinal >= 0)
					{
						record.recordId = (long)dbDataReader.GetValue(ordinal);
					}
					if (ordinal2 >= 0)
					{
						record.name = (dbDataReader.IsDBNull(ordinal2) ? null : (dbDataReader.GetValue(ordinal2) as string));
					}
					if (ordinal3 >= 0)
					{
						record.data = (dbDataReader.IsDBNull(ordinal3) ? null : (dbDataReader.GetValue(ordinal3) as byte[]));
					}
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
