/*
 * Reads all rows of one database command into a map from record id to an object holding eleven
 * nullable whole numbers, three nullable doubles, four strings and five byte arrays. LoadAll looks
 * up each column position once, before the row loop. For each row it then builds a fresh instance,
 * fills its private fields column by column and stores the instance under its id. The properties
 * only read those fields back, so LoadAll is the only place values enter an instance. The caller
 * owns the connection and any transaction, and nothing here opens, commits or closes them.
 */
using System.Data.Common;
using System.Collections.Generic;
namespace App.Data
{
	internal sealed class FullRecord
	{
		/// <summary>
		/// An instance made here keeps every field at its default: 0 for the id and null for
		/// everything else. Only LoadAll assigns values.
		/// </summary>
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

		/// <summary>
		/// This getter and the other byte-array getters return the stored array itself, so a caller
		/// who edits its bytes changes what later reads of the property return.
		/// </summary>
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
			// The optional transaction goes straight to CreateCommand, so the read runs inside it
			// when one is given. The nested using blocks dispose the reader before the command.
			using (DbCommand dbCommand = database.CreateCommand(StringTable.ReadString(18894), connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				// Column names are resolved to positions once, rather than for every row. The
				// entries used for the id, the first two numbers and the author are the same
				// StringTable entries that SummaryRecord3 uses.
				int recordIdOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17568));
				int numberOneOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17577));
				int numberTwoOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(17588));
				int numberThreeOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18949));
				int numberFourOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18968));
				int numberFiveOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18985));
				int numberSixOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18678));
				int numberSevenOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19000));
				int numberEightOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19025));
				int numberNineOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19056));
				int numberTenOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19087));
				int numberElevenOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19100));
				int ratioOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19143));
				int weightOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19168));
				int scoreOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19203));
				int titleOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19224));
				int subtitleOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19245));
				int authorOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18870));
				int remarksOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19264));
				int thumbnailOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19309));
				int previewOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(18883));
				int contentOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19340));
				int attachmentOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19367));
				int signatureOrdinal = dbDataReader.GetOrdinal(StringTable.ReadString(19394));
				while (dbDataReader.Read())
				{
					FullRecord record = new FullRecord();
					// Each field is assigned only when its ordinal is non-negative. Otherwise it
					// keeps the default it got from the constructor.
					if (recordIdOrdinal >= 0)
					{
						// This is a plain unbox, so the id column must hold a boxed long. A DBNull
						// or a boxed int here throws InvalidCastException instead of giving a
						// default.
						record.recordId = (long)dbDataReader.GetValue(recordIdOrdinal);
					}
					if (numberOneOrdinal >= 0)
					{
						// The `as long?` conversion turns any value that is not a boxed long into
						// null without throwing. For example, a boxed int 42 gives null, the same
						// as DBNull. The same rule holds for all eleven number columns below.
						record.numberOne = (dbDataReader.IsDBNull(numberOneOrdinal) ? null : (dbDataReader.GetValue(numberOneOrdinal) as long?));
					}
					if (numberTwoOrdinal >= 0)
					{
						record.numberTwo = (dbDataReader.IsDBNull(numberTwoOrdinal) ? null : (dbDataReader.GetValue(numberTwoOrdinal) as long?));
					}
					if (numberThreeOrdinal >= 0)
					{
						record.numberThree = (dbDataReader.IsDBNull(numberThreeOrdinal) ? null : (dbDataReader.GetValue(numberThreeOrdinal) as long?));
					}
					if (numberFourOrdinal >= 0)
					{
						record.numberFour = (dbDataReader.IsDBNull(numberFourOrdinal) ? null : (dbDataReader.GetValue(numberFourOrdinal) as long?));
					}
					if (numberFiveOrdinal >= 0)
					{
						record.numberFive = (dbDataReader.IsDBNull(numberFiveOrdinal) ? null : (dbDataReader.GetValue(numberFiveOrdinal) as long?));
					}
					if (numberSixOrdinal >= 0)
					{
						record.numberSix = (dbDataReader.IsDBNull(numberSixOrdinal) ? null : (dbDataReader.GetValue(numberSixOrdinal) as long?));
					}
					if (numberSevenOrdinal >= 0)
					{
						record.numberSeven = (dbDataReader.IsDBNull(numberSevenOrdinal) ? null : (dbDataReader.GetValue(numberSevenOrdinal) as long?));
					}
					if (numberEightOrdinal >= 0)
					{
						record.numberEight = (dbDataReader.IsDBNull(numberEightOrdinal) ? null : (dbDataReader.GetValue(numberEightOrdinal) as long?));
					}
					if (numberNineOrdinal >= 0)
					{
						record.numberNine = (dbDataReader.IsDBNull(numberNineOrdinal) ? null : (dbDataReader.GetValue(numberNineOrdinal) as long?));
					}
					if (numberTenOrdinal >= 0)
					{
						record.numberTen = (dbDataReader.IsDBNull(numberTenOrdinal) ? null : (dbDataReader.GetValue(numberTenOrdinal) as long?));
					}
					if (numberElevenOrdinal >= 0)
					{
						record.numberEleven = (dbDataReader.IsDBNull(numberElevenOrdinal) ? null : (dbDataReader.GetValue(numberElevenOrdinal) as long?));
					}
					if (ratioOrdinal >= 0)
					{
						// Ratio and weight are read through GetDouble, which leaves the typed read
						// to the data provider. A value it cannot return as a double raises the
						// provider's exception rather than becoming null.
						record.ratio = (dbDataReader.IsDBNull(ratioOrdinal) ? null : new double?(dbDataReader.GetDouble(ratioOrdinal)));
					}
					if (weightOrdinal >= 0)
					{
						record.weight = (dbDataReader.IsDBNull(weightOrdinal) ? null : new double?(dbDataReader.GetDouble(weightOrdinal)));
					}
					if (scoreOrdinal >= 0)
					{
						// Unlike ratio and weight, score uses `as double?`. A value that is not a
						// boxed double, such as a boxed float 1.5f, becomes null instead of being
						// converted or throwing.
						record.score = (dbDataReader.IsDBNull(scoreOrdinal) ? null : (dbDataReader.GetValue(scoreOrdinal) as double?));
					}
					if (titleOrdinal >= 0)
					{
						// For text, `as string` gives null both for DBNull and for any non-string
						// value. An empty string is kept as it is.
						record.title = (dbDataReader.IsDBNull(titleOrdinal) ? null : (dbDataReader.GetValue(titleOrdinal) as string));
					}
					if (subtitleOrdinal >= 0)
					{
						record.subtitle = (dbDataReader.IsDBNull(subtitleOrdinal) ? null : (dbDataReader.GetValue(subtitleOrdinal) as string));
					}
					if (authorOrdinal >= 0)
					{
						record.author = (dbDataReader.IsDBNull(authorOrdinal) ? null : (dbDataReader.GetValue(authorOrdinal) as string));
					}
					if (remarksOrdinal >= 0)
					{
						record.remarks = (dbDataReader.IsDBNull(remarksOrdinal) ? null : (dbDataReader.GetValue(remarksOrdinal) as string));
					}
					if (thumbnailOrdinal >= 0)
					{
						// The binary columns follow the same rule. A value that is not a byte
						// array, or DBNull, is stored as null.
						record.thumbnail = (dbDataReader.IsDBNull(thumbnailOrdinal) ? null : (dbDataReader.GetValue(thumbnailOrdinal) as byte[]));
					}
					if (previewOrdinal >= 0)
					{
						record.preview = (dbDataReader.IsDBNull(previewOrdinal) ? null : (dbDataReader.GetValue(previewOrdinal) as byte[]));
					}
					if (contentOrdinal >= 0)
					{
						record.content = (dbDataReader.IsDBNull(contentOrdinal) ? null : (dbDataReader.GetValue(contentOrdinal) as byte[]));
					}
					if (attachmentOrdinal >= 0)
					{
						record.attachment = (dbDataReader.IsDBNull(attachmentOrdinal) ? null : (dbDataReader.GetValue(attachmentOrdinal) as byte[]));
					}
					if (signatureOrdinal >= 0)
					{
						record.signature = (dbDataReader.IsDBNull(signatureOrdinal) ? null : (dbDataReader.GetValue(signatureOrdinal) as byte[]));
					}
					// Indexer assignment overwrites, so a repeated id keeps the last row read. If
					// the id ordinal were negative, every record would keep id 0 and only the
					// final row would remain.
					dictionary[record.recordId] = record;
				}
			}
			// Each call builds and returns a new dictionary, so results from separate calls share
			// no record instances.
			return dictionary;
		}

		/// <summary>
		/// This stays 0 unless LoadAll reads the id column, and it is the key under which LoadAll
		/// stores the record.
		/// </summary>
		private long recordId;

		/// <summary>
		/// The explicit null initializers match the default for nullable fields and change nothing.
		/// </summary>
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
