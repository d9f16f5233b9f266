/*
 * Runs one query on a caller-supplied connection and turns each result row into a read-only
 * RecordDetail, collected in a dictionary keyed by the row's id. LoadDictionary takes the command
 * text and column names from StringTable entries and resolves every column ordinal once before
 * reading. It then fills the private fields of a fresh instance for each row. The instances have
 * getters only, so the values set while reading are the only ones they ever carry. The command and
 * reader are disposed before the dictionary is returned, so callers receive fully loaded objects
 * and can reuse the connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Data
{
	/// <summary>
	/// Database command response.
	/// </summary>
	internal sealed class RecordDetail
	{
		/// <summary>
		/// Key of the row and also its dictionary key in LoadDictionary; it stays 0 when its column
		/// ordinal is negative.
		/// </summary>
		private long id;
		/// <summary>
		/// Thirteen nullable integers, one per column. Null means the column was SQL NULL, was
		/// skipped because its ordinal was negative, or held a value that is not a boxed long.
		/// </summary>
		private long? optionalNumber01;
		private long? optionalNumber02;
		private long? optionalNumber03;
		private long? optionalNumber04;
		private long? optionalNumber05;
		private long? optionalNumber06;
		private long? optionalNumber07;
		private long? optionalNumber08;
		private long? optionalNumber09;
		private long? optionalNumber10;
		private long? optionalNumber11;
		private long? optionalNumber12;
		private long? optionalNumber13;
		/// <summary>
		/// Nullable floating value; like the numbers, it is null for NULL, for a skipped column or
		/// for a value that is not a double, such as a boxed float or decimal.
		/// </summary>
		private double? optionalRatio;
		/// <summary>
		/// Text and binary columns; null stands for NULL, a skipped column or a value of another
		/// type.
		/// </summary>
		private string firstText;
		private string secondText;
		private string thirdText;
		private byte[] firstBlob;
		private byte[] secondBlob;

		#region Properties

		/// <summary>
		/// Every property below is a getter only, and the fields are assigned only inside
		/// LoadDictionary, so callers cannot change a loaded record.
		/// </summary>
		internal long Id
		{
			get { return this.id; }
		}

		internal long? OptionalNumber01
		{
			get { return this.optionalNumber01; }
		}

		internal long? OptionalNumber02
		{
			get { return this.optionalNumber02; }
		}

		internal long? OptionalNumber03
		{
			get { return this.optionalNumber03; }
		}

		internal long? OptionalNumber04
		{
			get { return this.optionalNumber04; }
		}

		internal long? OptionalNumber05
		{
			get { return this.optionalNumber05; }
		}

		internal long? OptionalNumber06
		{
			get { return this.optionalNumber06; }
		}

		internal long? OptionalNumber07
		{
			get { return this.optionalNumber07; }
		}

		internal long? OptionalNumber08
		{
			get { return this.optionalNumber08; }
		}

		internal long? OptionalNumber09
		{
			get { return this.optionalNumber09; }
		}

		internal long? OptionalNumber10
		{
			get { return this.optionalNumber10; }
		}

		internal long? OptionalNumber11
		{
			get { return this.optionalNumber11; }
		}

		internal long? OptionalNumber12
		{
			get { return this.optionalNumber12; }
		}

		internal long? OptionalNumber13
		{
			get { return this.optionalNumber13; }
		}

		internal double? OptionalRatio
		{
			get { return this.optionalRatio; }
		}

		internal string FirstText
		{
			get { return this.firstText; }
		}

		internal string SecondText
		{
			get { return this.secondText; }
		}

		internal string ThirdText
		{
			get { return this.thirdText; }
		}

		internal byte[] FirstBlob
		{
			get { return this.firstBlob; }
		}

		internal byte[] SecondBlob
		{
			get { return this.secondBlob; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Load the command response from the specified database connection.
		/// </summary>
		/// <param name="command">The <code>Database2</code> instance.</param>
		/// <param name="connection">The database connection instance.</param>
		/// <param name="transaction">The optional database transaction to enlist or null.</param>
		/// <returns>Dictionary with command response instances keyed to their Id.</returns>
		internal static Dictionary<long, RecordDetail> LoadDictionary(Database2 command, DbConnection connection, DbTransaction transaction = null)
		{
			// Stays empty until rows are read; a query that returns no rows yields this empty
			// dictionary, not null.
			var result = new Dictionary<long, RecordDetail>();

			// The command text comes from the string table, and the optional transaction is passed
			// through so the query runs inside it when one is given. Both using blocks dispose the
			// reader and then the command, even if reading throws.
			using (var dbCommand = command.CreateCommand(StringTable.ReadString(17487), connection, transaction))
			using (var reader = dbCommand.ExecuteReader())
			{
				// Ordinals are looked up by column name once, before the loop, so each row is read
				// by position instead of repeating twenty name searches.
				var idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
				var optionalNumber01Ordinal = reader.GetOrdinal(StringTable.ReadString(17577));
				var optionalNumber02Ordinal = reader.GetOrdinal(StringTable.ReadString(17588));
				var optionalNumber03Ordinal = reader.GetOrdinal(StringTable.ReadString(17599));
				var optionalNumber04Ordinal = reader.GetOrdinal(StringTable.ReadString(17648));
				var optionalNumber05Ordinal = reader.GetOrdinal(StringTable.ReadString(17697));
				var optionalNumber06Ordinal = reader.GetOrdinal(StringTable.ReadString(17746));
				var optionalNumber07Ordinal = reader.GetOrdinal(StringTable.ReadString(17793));
				var optionalNumber08Ordinal = reader.GetOrdinal(StringTable.ReadString(17836));
				var optionalNumber09Ordinal = reader.GetOrdinal(StringTable.ReadString(17871));
				var optionalNumber10Ordinal = reader.GetOrdinal(StringTable.ReadString(17902));
				var optionalNumber11Ordinal = reader.GetOrdinal(StringTable.ReadString(17943));
				var optionalNumber12Ordinal = reader.GetOrdinal(StringTable.ReadString(17972));
				var optionalNumber13Ordinal = reader.GetOrdinal(StringTable.ReadString(17985));
				var optionalRatioOrdinal = reader.GetOrdinal(StringTable.ReadString(18004));
				var firstTextOrdinal = reader.GetOrdinal(StringTable.ReadString(18023));
				var secondTextOrdinal = reader.GetOrdinal(StringTable.ReadString(18056));
				var thirdTextOrdinal = reader.GetOrdinal(StringTable.ReadString(18091));
				var firstBlobOrdinal = reader.GetOrdinal(StringTable.ReadString(18118));
				var secondBlobOrdinal = reader.GetOrdinal(StringTable.ReadString(18151));

				// Each Read advances one row; a new instance per row keeps the items already
				// stored in the dictionary untouched.
				while (reader.Read())
				{
					var item = new RecordDetail();

					// Each column is copied only when its ordinal is non-negative; otherwise the
					// field keeps its default, which is 0 for id and null for the rest.
					if (idOrdinal >= 0)
					{
						// Unboxing cast: the column must hold a non-null boxed long, and a NULL or
						// a boxed int throws InvalidCastException and ends the load.
						item.id = (long)reader.GetValue(idOrdinal);
					}

					if (optionalNumber01Ordinal >= 0)
					{
						// IsDBNull is checked first because GetValue returns DBNull.Value for
						// NULL. The as long? conversion then yields null instead of throwing for
						// any other type, so a boxed int 5 becomes null, not 5. The same pattern
						// repeats for every column below.
						item.optionalNumber01 = reader.IsDBNull(optionalNumber01Ordinal) ? null : reader.GetValue(optionalNumber01Ordinal) as long?;
					}

					if (optionalNumber02Ordinal >= 0)
					{
						item.optionalNumber02 = reader.IsDBNull(optionalNumber02Ordinal) ? null : reader.GetValue(optionalNumber02Ordinal) as long?;
					}

					if (optionalNumber03Ordinal >= 0)
					{
						item.optionalNumber03 = reader.IsDBNull(optionalNumber03Ordinal) ? null : reader.GetValue(optionalNumber03Ordinal) as long?;
					}

					if (optionalNumber04Ordinal >= 0)
					{
						item.optionalNumber04 = reader.IsDBNull(optionalNumber04Ordinal) ? null : reader.GetValue(optionalNumber04Ordinal) as long?;
					}

					if (optionalNumber05Ordinal >= 0)
					{
						item.optionalNumber05 = reader.IsDBNull(optionalNumber05Ordinal) ? null : reader.GetValue(optionalNumber05Ordinal) as long?;
					}

					if (optionalNumber06Ordinal >= 0)
					{
						item.optionalNumber06 = reader.IsDBNull(optionalNumber06Ordinal) ? null : reader.GetValue(optionalNumber06Ordinal) as long?;
					}

					if (optionalNumber07Ordinal >= 0)
					{
						item.optionalNumber07 = reader.IsDBNull(optionalNumber07Ordinal) ? null : reader.GetValue(optionalNumber07Ordinal) as long?;
					}

					if (optionalNumber08Ordinal >= 0)
					{
						item.optionalNumber08 = reader.IsDBNull(optionalNumber08Ordinal) ? null : reader.GetValue(optionalNumber08Ordinal) as long?;
					}

					if (optionalNumber09Ordinal >= 0)
					{
						item.optionalNumber09 = reader.IsDBNull(optionalNumber09Ordinal) ? null : reader.GetValue(optionalNumber09Ordinal) as long?;
					}

					if (optionalNumber10Ordinal >= 0)
					{
						item.optionalNumber10 = reader.IsDBNull(optionalNumber10Ordinal) ? null : reader.GetValue(optionalNumber10Ordinal) as long?;
					}

					if (optionalNumber11Ordinal >= 0)
					{
						item.optionalNumber11 = reader.IsDBNull(optionalNumber11Ordinal) ? null : reader.GetValue(optionalNumber11Ordinal) as long?;
					}

					if (optionalNumber12Ordinal >= 0)
					{
						item.optionalNumber12 = reader.IsDBNull(optionalNumber12Ordinal) ? null : reader.GetValue(optionalNumber12Ordinal) as long?;
					}

					if (optionalNumber13Ordinal >= 0)
					{
						item.optionalNumber13 = reader.IsDBNull(optionalNumber13Ordinal) ? null : reader.GetValue(optionalNumber13Ordinal) as long?;
					}

					if (optionalRatioOrdinal >= 0)
					{
						// as double? accepts only a boxed double; a single-precision or decimal
						// value comes out as null.
						item.optionalRatio = reader.IsDBNull(optionalRatioOrdinal) ? null : reader.GetValue(optionalRatioOrdinal) as double?;
					}

					if (firstTextOrdinal >= 0)
					{
						item.firstText = reader.IsDBNull(firstTextOrdinal) ? null : reader.GetValue(firstTextOrdinal) as string;
					}

					if (secondTextOrdinal >= 0)
					{
						item.secondText = reader.IsDBNull(secondTextOrdinal) ? null : reader.GetValue(secondTextOrdinal) as string;
					}

					if (thirdTextOrdinal >= 0)
					{
						item.thirdText = reader.IsDBNull(thirdTextOrdinal) ? null : reader.GetValue(thirdTextOrdinal) as string;
					}

					if (firstBlobOrdinal >= 0)
					{
						// Binary columns must come back as byte[] for the as cast to keep them;
						// any other type becomes null.
						item.firstBlob = reader.IsDBNull(firstBlobOrdinal) ? null : reader.GetValue(firstBlobOrdinal) as byte[];
					}

					if (secondBlobOrdinal >= 0)
					{
						item.secondBlob = reader.IsDBNull(secondBlobOrdinal) ? null : reader.GetValue(secondBlobOrdinal) as byte[];
					}

					// Indexer assignment is used rather than Add, so a later row with the same id
					// replaces the earlier one instead of throwing. For ids 7, 9, 7 the dictionary
					// ends with two entries, and key 7 holds the third row.
					result[item.id] = item;
				}
			}

			// Returned after both using blocks have closed, so the reader is already disposed.
			return result;
		}

		#endregion
	}
}
