using System.Data.Common;
using System.Collections.Generic;
namespace App.Data
{
	internal sealed class FullRecord
	{
		public FullRecord()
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

		internal long? NumberThree
		{
			get
			{
				return this.numberThree;
			}
		}

		internal long? NumberFour
		{
			get
			{
				return this.numberFour;
			}
		}

		internal long? NumberFive
		{
			get
			{
				return this.numberFive;
			}
		}

		internal long? NumberSix
		{
			get
			{
				return this.numberSix;
			}
		}

		internal long? NumberSeven
		{
			get
			{
				return this.numberSeven;
			}
		}

		internal long? NumberEight
		{
			get
			{
				return this.numberEight;
			}
		}

		internal long? NumberNine
		{
			get
			{
				return this.numberNine;
			}
		}

		internal long? NumberTen
		{
			get
			{
				return this.numberTen;
			}
		}

		internal long? NumberEleven
		{
			get
			{
				return this.numberEleven;
			}
		}

		internal double? Ratio
		{
			get
			{
				return this.ratio;
			}
		}

		internal double? Weight
		{
			get
			{
				return this.weight;
			}
		}

		internal double? Score
		{
			get
			{
				return this.score;
			}
		}

		internal string Title
		{
			get
			{
				return this.title;
			}
		}

		internal string Subtitle
		{
			get
			{
				return this.subtitle;
			}
		}

		internal string Author
		{
			get
			{
				return this.author;
			}
		}

		internal string Remarks
		{
			get
			{
				return this.remarks;
			}
		}

		internal byte[] Thumbnail
		{
			get
			{
				return this.thumbnail;
			}
		}

		internal byte[] Preview
		{
			get
			{
				return this.preview;
			}
		}

		internal byte[] Content
		{
			get
			{
				return this.content;
			}
		}

		internal byte[] Attachment
		{
			get
			{
				return this.attachment;
			}
		}

		internal byte[] Signature
		{
			get
			{
				return this.signature;
			}
		}

		internal static Dictionary<long, FullRecord> LoadAll(Database2 database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, FullRecord> dictionary = new Dictionary<long, FullRecord>();
			using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(18894), connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int ordinal = dbDataReader.GetOrdinal(StringTable.ReadString(17568));
				int ordinal2 = dbDataReader.GetOrdinal(StringTable.ReadString(17577));
				int ordinal3 = dbDataReader.GetOrdinal(StringTable.ReadString(17588));
				int ordinal4 = dbDataReader.GetOrdinal(StringTable.ReadString(18949));
				int ordinal5 = dbDataReader.GetOrdinal(StringTable.ReadString(18968));
				int ordinal6 = dbDataReader.GetOrdinal(StringTable.ReadString(18985));
				int ordinal7 = dbDataReader.GetOrdinal(StringTable.ReadString(18678));
				int ordinal8 = dbDataReader.GetOrdinal(StringTable.ReadString(19000));
				int ordinal9 = dbDataReader.GetOrdinal(StringTable.ReadString(19025));
				int ordinal10 = dbDataReader.GetOrdinal(StringTable.ReadString(19056));
				int ordinal11 = dbDataReader.GetOrdinal(StringTable.ReadString(19087));
				int ordinal12 = dbDataReader.GetOrdinal(StringTable.ReadString(19100));
				int ordinal13 = dbDataReader.GetOrdinal(StringTable.ReadString(19143));
				int ordinal14 = dbDataReader.GetOrdinal(StringTable.ReadString(19168));
				int ordinal15 = dbDataReader.GetOrdinal(StringTable.ReadString(19203));
				int ordinal16 = dbDataReader.GetOrdinal(StringTable.ReadString(19224));
				int ordinal17 = dbDataReader.GetOrdinal(StringTable.ReadString(19245));
				int ordinal18 = dbDataReader.GetOrdinal(StringTable.ReadString(18870));
				int ordinal19 = dbDataReader.GetOrdinal(StringTable.ReadString(19264));
				int ordinal20 = dbDataReader.GetOrdinal(StringTable.ReadString(19309));
				int ordinal21 = dbDataReader.GetOrdinal(StringTable.ReadString(18883));
				int ordinal22 = dbDataReader.GetOrdinal(StringTable.ReadString(19340));
				int ordinal23 = dbDataReader.GetOrdinal(StringTable.ReadString(19367));
				int ordinal24 = dbDataReader.GetOrdinal(StringTable.ReadString(19394));
				while (dbDataReader.Read())
				{
					FullRecord record = new FullRecord();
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
						record.numberThree = (dbDataReader.IsDBNull(ordinal4) ? null : (dbDataReader.GetValue(ordinal4) as long?));
					}
					if (ordinal5 >= 0)
					{
						record.numberFour = (dbDataReader.IsDBNull(ordinal5) ? null : (dbDataReader.GetValue(ordinal5) as long?));
					}
					if (ordinal6 >= 0)
					{
						record.numberFive = (dbDataReader.IsDBNull(ordinal6) ? null : (dbDataReader.GetValue(ordinal6) as long?));
					}
					if (ordinal7 >= 0)
					{
						record.numberSix = (dbDataReader.IsDBNull(ordinal7) ? null : (dbDataReader.GetValue(ordinal7) as long?));
					}
					if (ordinal8 >= 0)
					{
						record.numberSeven = (dbDataReader.IsDBNull(ordinal8) ? null : (dbDataReader.GetValue(ordinal8) as long?));
					}
					if (ordinal9 >= 0)
					{
						record.numberEight = (dbDataReader.IsDBNull(ordinal9) ? null : (dbDataReader.GetValue(ordinal9) as long?));
					}
					if (ordinal10 >= 0)
					{
						record.numberNine = (dbDataReader.IsDBNull(ordinal10) ? null : (dbDataReader.GetValue(ordinal10) as long?));
					}
					if (ordinal11 >= 0)
					{
						record.numberTen = (dbDataReader.IsDBNull(ordinal11) ? null : (dbDataReader.GetValue(ordinal11) as long?));
					}
					if (ordinal12 >= 0)
					{
						record.numberEleven = (dbDataReader.IsDBNull(ordinal12) ? null : (dbDataReader.GetValue(ordinal12) as long?));
					}
					if (ordinal13 >= 0)
					{
						record.ratio = (dbDataReader.IsDBNull(ordinal13) ? null : new double?(dbDataReader.GetDouble(ordinal13)));
					}
					if (ordinal14 >= 0)
					{
						record.weight = (dbDataReader.IsDBNull(ordinal14) ? null : new double?(dbDataReader.GetDouble(ordinal14)));
					}
					if (ordinal15 >= 0)
					{
						record.score = (dbDataReader.IsDBNull(ordinal15) ? null : (dbDataReader.GetValue(ordinal15) as double?));
					}
					if (ordinal16 >= 0)
					{
						record.title = (dbDataReader.IsDBNull(ordinal16) ? null : (dbDataReader.GetValue(ordinal16) as string));
					}
					if (ordinal17 >= 0)
					{
						record.subtitle = (dbDataReader.IsDBNull(ordinal17) ? null : (dbDataReader.GetValue(ordinal17) as string));
					}
					if (ordinal18 >= 0)
					{
						record.author = (dbDataReader.IsDBNull(ordinal18) ? null : (dbDataReader.GetValue(ordinal18) as string));
					}
					if (ordinal19 >= 0)
					{
						record.remarks = (dbDataReader.IsDBNull(ordinal19) ? null : (dbDataReader.GetValue(ordinal19) as string));
					}
					if (ordinal20 >= 0)
					{
						record.thumbnail = (dbDataReader.IsDBNull(ordinal20) ? null : (dbDataReader.GetValue(ordinal20) as byte[]));
					}
					if (ordinal21 >= 0)
					{
						record.preview = (dbDataReader.IsDBNull(ordinal21) ? null : (dbDataReader.GetValue(ordinal21) as byte[]));
					}
					if (ordinal22 >= 0)
					{
						record.content = (dbDataReader.IsDBNull(ordinal22) ? null : (dbDataReader.GetValue(ordinal22) as byte[]));
					}
					if (ordinal23 >= 0)
					{
						record.attachment = (dbDataReader.IsDBNull(ordinal23) ? null : (dbDataReader.GetValue(ordinal23) as byte[]));
					}
					if (ordinal24 >= 0)
					{
						record.signature = (dbDataReader.IsDBNull(ordinal24) ? null : (dbDataReader.GetValue(ordinal24) as byte[]));
					}
					dictionary[record.recordId] = record;
				}
			}
			return dictionary;
		}

		private long recordId;

		private long? numberOne = null;

		private long? numberTwo = null;

		private long? numberThree = null;

		private long? numberFour = null;

		private long? numberFive = null;

		private long? numberSix = null;

		private long? numberSeven = null;

		private long? numberEight = null;

		private long? numberNine = null;

		private long? numberTen = null;

		private long? numberEleven = null;

		private double? ratio = null;

		private double? weight = null;

		private double? score = null;

		private string title;

		private string subtitle;

		private string author;

		private string remarks;

		private byte[] thumbnail;

		private byte[] preview;

		private byte[] content;

		private byte[] attachment;

		private byte[] signature;
	}
}
