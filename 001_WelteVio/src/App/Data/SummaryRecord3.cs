using System.Data.Common;
using System.Collections.Generic;
namespace App.Data
{
	internal sealed class SummaryRecord3
	{
		public SummaryRecord3()
		{
		}

		internal long RecordId
		{
			get
			{
				return this.recordId;
			}
		}

		internal long? NumberOne
		{
			get
			{
				return this.numberOne;
			}
		}

		internal long? NumberTwo
		{
			get
			{
				return this.numberTwo;
			}
		}

		internal string Author
		{
			get
			{
				return this.author;
			}
		}

		internal static Dictionary<long, SummaryRecord3> LoadAll(Database2 database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, SummaryRecord3> dictionary = new Dictionary<long, SummaryRecord3>();
			using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(19429), connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int ordinal = dbDataReader.GetOrdinal(StringTable.ReadString(17568));
				int ordinal2 = dbDataReader.GetOrdinal(StringTable.ReadString(17577));
				int ordinal3 = dbDataReader.GetOrdinal(StringTable.ReadString(17588));
				int ordinal4 = dbDataReader.GetOrdinal(StringTable.ReadString(18870));
				while (dbDataReader.Read())
				{
					SummaryRecord3 record = new SummaryRecord3();
					if (ordinal >= 0)
					{
						record.recordId = (long)dbDataReader.GetValue(ordinal);
					}
					if (ordinal2 >= 0)
					{
						record.numberOne = (dbDataReader.IsDBNull(ordinal2) ? null : (dbDataReader.GetValue(ordinal2) as long?));
					}
					if (ordinal3 >= 0)
					{
						record.numberTwo = (dbDataReader.IsDBNull(ordinal3) ? null : (dbDataReader.GetValue(ordinal3) as long?));
					}
					if (ordinal4 >= 0)
					{
						record.author = (dbDataReader.IsDBNull(ordinal4) ? null : (dbDataReader.GetValue(ordinal4) as string));
					}
					dictionary[record.recordId] = record;
				}
			}
			return dictionary;
		}

		private long recordId;

		private long? numberOne = null;

		private long? numberTwo = null;

		private string author;
	}
}
