/*
 * Loads each row of one database command into a map of small records keyed by id, each holding two
 * nullable whole numbers and an author string. LoadAll resolves the four column positions once,
 * then fills a fresh instance per row. It reads the id, first two numbers and author through the
 * same StringTable entries that FullRecord uses.
 */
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
			// The caller's connection must already be open. The optional transaction is passed
			// straight to the command.
			using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(19429), connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int recordIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17568));
				int numberOneOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17577));
				int numberTwoOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17588));
				int authorOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18870));
				while (dbDataReader.Read())
				{
					SummaryRecord3 record = new SummaryRecord3();
					if (recordIdOrdinal >= 0)
					{
						// Unboxing needs a boxed long, so a DBNull or boxed int id throws
						// InvalidCastException.
						record.recordId = (long)dbDataReader.GetValue(recordIdOrdinal);
					}
					if (numberOneOrdinal >= 0)
					{
						// The `as long?` conversion turns DBNull or any non-long value, for
						// example a boxed int 3, into null.
						record.numberOne = (dbDataReader.IsDBNull(numberOneOrdinal) ? null : (dbDataReader.GetValue(numberOneOrdinal) as long?));
					}
					if (numberTwoOrdinal >= 0)
					{
						record.numberTwo = (dbDataReader.IsDBNull(numberTwoOrdinal) ? null : (dbDataReader.GetValue(numberTwoOrdinal) as long?));
					}
					if (authorOrdinal >= 0)
					{
						record.author = (dbDataReader.IsDBNull(authorOrdinal) ? null : (dbDataReader.GetValue(authorOrdinal) as string));
					}
					// Indexer assignment overwrites, so a duplicate id keeps its last row.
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
