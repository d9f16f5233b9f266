/*
 * Loads the rows of one query into read-only RecordSummary2 objects keyed by id, each holding six
 * nullable integers, one text and one binary value. LoadDictionary resolves all nine column
 * ordinals before reading, creates one instance per row, and disposes the command and reader
 * before returning the filled dictionary. Column names come from shared string-table entries: the
 * id and first three numbers match RecordIndex, and the fourth and fifth use the entries
 * RecordDetail reads into its twelfth and thirteenth numbers.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Data
{
	/// <summary>
	/// Database command response.
	/// </summary>
	internal sealed class RecordSummary2
	{
		/// <summary>
		/// Key in the returned dictionary. It is 0 when its column is skipped, and then all rows
		/// share key 0, so only the last one remains.
		/// </summary>
		private long id;
		private long? optionalNumber01;
		private long? optionalNumber02;
		private long? optionalNumber03;
		private long? optionalNumber04;
		private long? optionalNumber05;
		private long? optionalNumber06;
		/// <summary>
		/// Text and binary values are null for NULL, for a skipped column or for a value of another
		/// type.
		/// </summary>
		private string firstText;
		private byte[] firstBlob;

		#region Properties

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

		internal string FirstText
		{
			get { return this.firstText; }
		}

		internal byte[] FirstBlob
		{
			get { return this.firstBlob; }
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
		internal static Dictionary<long, RecordSummary2> LoadDictionary(Database2 command, DbConnection connection, DbTransaction transaction = null)
		{
			// An empty result set returns this empty dictionary.
			var result = new Dictionary<long, RecordSummary2>();

			// Runs inside the given transaction when one is passed; with null it runs without one.
			using (var dbCommand = command.CreateCommand(StringTable.ReadString(18190), connection, transaction))
			using (var reader = dbCommand.ExecuteReader())
			{
				// Ordinals are resolved once, and rows are then read by position.
				var idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
				var optionalNumber01Ordinal = reader.GetOrdinal(StringTable.ReadString(17577));
				var optionalNumber02Ordinal = reader.GetOrdinal(StringTable.ReadString(17588));
				var optionalNumber03Ordinal = reader.GetOrdinal(StringTable.ReadString(18241));
				var optionalNumber04Ordinal = reader.GetOrdinal(StringTable.ReadString(17972));
				var optionalNumber05Ordinal = reader.GetOrdinal(StringTable.ReadString(17985));
				var optionalNumber06Ordinal = reader.GetOrdinal(StringTable.ReadString(18264));
				var firstTextOrdinal = reader.GetOrdinal(StringTable.ReadString(18287));
				var firstBlobOrdinal = reader.GetOrdinal(StringTable.ReadString(18310));

				while (reader.Read())
				{
					var item = new RecordSummary2();

					if (idOrdinal >= 0)
					{
						// Unboxes the id, so the column must hold a non-null long; otherwise
						// InvalidCastException aborts the load and the using blocks dispose the
						// reader.
						item.id = (long)reader.GetValue(idOrdinal);
					}

					if (optionalNumber01Ordinal >= 0)
					{
						// IsDBNull guards against NULL, and the as long? conversion turns a value
						// of another type, such as a boxed int, into null rather than an
						// exception.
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

					if (firstTextOrdinal >= 0)
					{
						item.firstText = reader.IsDBNull(firstTextOrdinal) ? null : reader.GetValue(firstTextOrdinal) as string;
					}

					if (firstBlobOrdinal >= 0)
					{
						// Only a byte[] value survives the as cast.
						item.firstBlob = reader.IsDBNull(firstBlobOrdinal) ? null : reader.GetValue(firstBlobOrdinal) as byte[];
					}

					// A later row with an existing id overwrites the earlier entry.
					result[item.id] = item;
				}
			}

			return result;
		}

		#endregion
	}
}
