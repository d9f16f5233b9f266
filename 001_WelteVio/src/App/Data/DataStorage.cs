/*
 * Loads three database tables into memory as dictionaries of read-only records keyed by a long id.
 * Each record class has a static reader method. It builds a command through Database2 from query
 * text looked up in StringTable and runs it on the caller's connection and optional transaction.
 * It then resolves every column ordinal once and walks the rows, copying each column into private
 * fields. The properties only return those fields, so a record is filled only by its own reader,
 * and the three readers share no state and can be called in any order.
 */
namespace App.Data
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;


	/// <summary>
	/// Represents an item table record
	/// </summary>
	internal sealed class ItemRecord5
	{
		/// <summary>
		/// Filled by an unboxing cast with no null check, so the id column must hold a boxed long:
		/// a database null or a value of any other type makes the cast throw InvalidCastException
		/// and aborts the whole read.
		/// </summary>
		private long _id;
		/// <summary>
		/// Each nullable field stays null when its column holds a database null.
		/// </summary>
		private Nullable<long> _markerId = null;
		private Nullable<long> _number1 = null;
		private Nullable<long> _number2 = null;
		private Nullable<long> _number3 = null;
		private Nullable<long> _number4 = null;
		private Nullable<long> _number5 = null;
		private Nullable<long> _number6 = null;
		private Nullable<long> _number7 = null;
		private string _text1 = null;
		private string _text2 = null;
		private string _text3 = null;

		internal long Id
		{
			get { return this._id; }
		}

		internal Nullable<long> MarkerId
		{
			get { return this._markerId; }
		}

		internal Nullable<long> Number1
		{
			get { return this._number1; }
		}

		internal Nullable<long> Number2
		{
			get { return this._number2; }
		}

		internal Nullable<long> Number3
		{
			get { return this._number3; }
		}

		internal Nullable<long> Number4
		{
			get { return this._number4; }
		}

		internal Nullable<long> Number5
		{
			get { return this._number5; }
		}

		internal Nullable<long> Number6
		{
			get { return this._number6; }
		}

		internal Nullable<long> Number7
		{
			get { return this._number7; }
		}

		internal string Text1
		{
			get { return this._text1; }
		}

		internal string Text2
		{
			get { return this._text2; }
		}

		internal string Text3
		{
			get { return this._text3; }
		}

		/// <summary>
		/// Returns a generic dictionary of the item records keyed by their id
		/// </summary>
		/// <param name="database">Database driver</param>
		/// <param name="connection">Database connection object</param>
		/// <param name="transaction">Optional database transaction object</param>
		internal static Dictionary<long, ItemRecord5> ReadItemsById(
			Database2 database,
			DbConnection connection,
			DbTransaction transaction = null)
		{
			// Starts empty, so a query that returns no rows gives the caller an empty dictionary,
			// never null.
			Dictionary<long, ItemRecord5> _dictionary = new Dictionary<long, ItemRecord5>();

			// The using blocks dispose the reader first and then the command. The connection and
			// transaction belong to the caller and are not closed here; the transaction defaults
			// to null and is passed to CreateCommand as it is.
			using (DbCommand cmd = database.CreateCommand(StringTable.ReadString(19662), connection, transaction))
			{
				using (DbDataReader reader = cmd.ExecuteReader())
				{
					// Ordinals are resolved once, before the loop, so every row is read by index
					// rather than by name. The marker column is looked up with the same key,
					// 17577, that MarkerRecord's reader uses, so both readers ask for the same
					// column name.
					int iID = reader.GetOrdinal(StringTable.ReadString(17568));
					int iMarkerId = reader.GetOrdinal(StringTable.ReadString(17577));
					int iNumber1 = reader.GetOrdinal(StringTable.ReadString(17588));
					int iNumber2 = reader.GetOrdinal(StringTable.ReadString(19715));
					int iNumber3 = reader.GetOrdinal(StringTable.ReadString(19746));
					int iNumber4 = reader.GetOrdinal(StringTable.ReadString(17972));
					int iNumber5 = reader.GetOrdinal(StringTable.ReadString(17985));
					int iNumber6 = reader.GetOrdinal(StringTable.ReadString(19759));
					int iNumber7 = reader.GetOrdinal(StringTable.ReadString(19168));
					int iText1 = reader.GetOrdinal(StringTable.ReadString(19245));
					int iText2 = reader.GetOrdinal(StringTable.ReadString(18056));
					int iText3 = reader.GetOrdinal(StringTable.ReadString(19264));

					while (reader.Read())
					{
						ItemRecord5 _classInstance = new ItemRecord5();

						// Every assignment is guarded by a non-negative ordinal; when a guard
						// skips, the field keeps its initializer value (null for the nullable and
						// text fields, 0 for the id).
						if (iID >= 0)
							_classInstance._id = (long)reader.GetValue(iID);
						if (iMarkerId >= 0)
							_classInstance._markerId = (false == reader.IsDBNull(iMarkerId)) ? (reader.GetValue(iMarkerId) as Nullable<long>) : default(Nullable<long>);
						if (iNumber1 >= 0)
							_classInstance._number1 = (false == reader.IsDBNull(iNumber1)) ? (reader.GetValue(iNumber1) as Nullable<long>) : default(Nullable<long>);
						if (iNumber2 >= 0)
							_classInstance._number2 = (false == reader.IsDBNull(iNumber2)) ? (reader.GetValue(iNumber2) as Nullable<long>) : default(Nullable<long>);
						if (iNumber3 >= 0)
							_classInstance._number3 = (false == reader.IsDBNull(iNumber3)) ? (reader.GetValue(iNumber3) as Nullable<long>) : default(Nullable<long>);
						if (iNumber4 >= 0)
							_classInstance._number4 = (false == reader.IsDBNull(iNumber4)) ? (reader.GetValue(iNumber4) as Nullable<long>) : default(Nullable<long>);
						if (iNumber5 >= 0)
							_classInstance._number5 = (false == reader.IsDBNull(iNumber5)) ? (reader.GetValue(iNumber5) as Nullable<long>) : default(Nullable<long>);
						if (iNumber6 >= 0)
							_classInstance._number6 = (false == reader.IsDBNull(iNumber6)) ? (reader.GetValue(iNumber6) as Nullable<long>) : default(Nullable<long>);
						if (iNumber7 >= 0)
							_classInstance._number7 = (false == reader.IsDBNull(iNumber7)) ? (reader.GetValue(iNumber7) as Nullable<long>) : default(Nullable<long>);
						if (iText1 >= 0)
							_classInstance._text1 = reader.IsDBNull(iText1) ? null : (reader.GetValue(iText1) as string);
						if (iText2 >= 0)
							_classInstance._text2 = reader.IsDBNull(iText2) ? null : (reader.GetValue(iText2) as string);
						if (iText3 >= 0)
							_classInstance._text3 = reader.IsDBNull(iText3) ? null : (reader.GetValue(iText3) as string);

						// The indexer is used instead of Add, so a repeated id does not throw; the
						// later row replaces the earlier one. For example, rows with ids 5, 7, 5
						// give two entries, and key 5 holds the third row.
						_dictionary[_classInstance._id] = _classInstance;
					}
				}
			}

			return _dictionary;
		}
	}


	/// <summary>
	/// Represents a marker table record
	/// </summary>
	internal sealed class MarkerRecord
	{
		/// <summary>
		/// Must be a non-null boxed long in the result set, because the reader fills it with an
		/// unboxing cast and uses it as the dictionary key.
		/// </summary>
		private long _markerId;
		private string _text = null;
		private Nullable<long> _number1 = null;
		private Nullable<long> _number2 = null;

		internal long MarkerId
		{
			get { return this._markerId; }
		}

		internal string Text
		{
			get { return this._text; }
		}

		internal Nullable<long> Number1
		{
			get { return this._number1; }
		}

		internal Nullable<long> Number2
		{
			get { return this._number2; }
		}

		/// <summary>
		/// Returns a generic dictionary of the marker records keyed by their id
		/// </summary>
		/// <param name="database">Database driver</param>
		/// <param name="connection">Database connection object</param>
		/// <param name="transaction">Optional database transaction object</param>
		internal static Dictionary<long, MarkerRecord> ReadMarkersById(
			Database2 database,
			DbConnection connection,
			DbTransaction transaction = null)
		{
			Dictionary<long, MarkerRecord> _dictionary = new Dictionary<long, MarkerRecord>();

			// Runs a separate query with its own StringTable key and shares nothing with the item
			// reader except the marker column name.
			using (DbCommand cmd = database.CreateCommand(StringTable.ReadString(19570), connection, transaction))
			{
				using (DbDataReader reader = cmd.ExecuteReader())
				{
					int iMarkerId = reader.GetOrdinal(StringTable.ReadString(17577));
					int iText = reader.GetOrdinal(StringTable.ReadString(19623));
					int iNumber1 = reader.GetOrdinal(StringTable.ReadString(19636));
					int iNumber2 = reader.GetOrdinal(StringTable.ReadString(19651));

					while (reader.Read())
					{
						MarkerRecord _classInstance = new MarkerRecord();

						// A database null here makes the cast throw InvalidCastException, ending
						// the read before any dictionary is returned.
						if (iMarkerId >= 0)
							_classInstance._markerId = (long)reader.GetValue(iMarkerId);
						if (iText >= 0)
							_classInstance._text = reader.IsDBNull(iText) ? null : (reader.GetValue(iText) as string);
						if (iNumber1 >= 0)
							_classInstance._number1 = (false == reader.IsDBNull(iNumber1)) ? (reader.GetValue(iNumber1) as Nullable<long>) : default(Nullable<long>);
						if (iNumber2 >= 0)
							_classInstance._number2 = (false == reader.IsDBNull(iNumber2)) ? (reader.GetValue(iNumber2) as Nullable<long>) : default(Nullable<long>);

						// Keyed by marker id; when two rows share a marker id, only the last one
						// read is kept.
						_dictionary[_classInstance._markerId] = _classInstance;
					}
				}
			}

			return _dictionary;
		}
	}


	/// <summary>
	/// Represents a binary data table record
	/// </summary>
	internal sealed class BlobRecord2
	{
		/// <summary>
		/// Filled by an unboxing cast, so a null or non-long id column throws and stops the read.
		/// </summary>
		private long _id;
		private string _text = null;
		/// <summary>
		/// Data returns this same array reference, so a change made through it is seen by every
		/// holder of the record.
		/// </summary>
		private byte[] _data = null;

		internal long Id
		{
			get { return this._id; }
		}

		internal string Text
		{
			get { return this._text; }
		}

		internal byte[] Data
		{
			get { return this._data; }
		}

		/// <summary>
		/// Returns a generic dictionary of the binary data records keyed by their id
		/// </summary>
		/// <param name="database">Database driver</param>
		/// <param name="connection">Database connection object</param>
		/// <param name="transaction">Optional database transaction object</param>
		internal static Dictionary<long, BlobRecord2> ReadBlobsById(
			Database2 database,
			DbConnection connection,
			DbTransaction transaction = null)
		{
			Dictionary<long, BlobRecord2> _dictionary = new Dictionary<long, BlobRecord2>();

			using (DbCommand cmd = database.CreateCommand(StringTable.ReadString(19474), connection, transaction))
			{
				using (DbDataReader reader = cmd.ExecuteReader())
				{
					int iID = reader.GetOrdinal(StringTable.ReadString(19523));
					int iText = reader.GetOrdinal(StringTable.ReadString(19542));
					int iData = reader.GetOrdinal(StringTable.ReadString(19555));

					while (reader.Read())
					{
						BlobRecord2 _classInstance = new BlobRecord2();

						if (iID >= 0)
							_classInstance._id = (long)reader.GetValue(iID);
						if (iText >= 0)
							_classInstance._text = reader.IsDBNull(iText) ? null : (reader.GetValue(iText) as string);
						if (iData >= 0)
							_classInstance._data = reader.IsDBNull(iData) ? null : (reader.GetValue(iData) as byte[]);

						// Keyed by id; when ids repeat, the last row read wins.
						_dictionary[_classInstance._id] = _classInstance;
					}
				}
			}

			return _dictionary;
		}
	}
}
