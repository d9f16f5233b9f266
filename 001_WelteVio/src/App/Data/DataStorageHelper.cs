/*
 * Loads a card table and a link table into dictionaries keyed by a card id, following the same
 * pattern as the other record readers: a Database2 command built from StringTable text, column
 * ordinals resolved once, and one record per row with database nulls mapped to null. Both readers
 * look up their id column with the same key, 20548. Each fills its dictionary by indexer
 * assignment, so a repeated card id keeps only the last row, and LinkRecord3 therefore holds at
 * most one record per card id.
 */
namespace App.Data
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;


	/// <summary>
	/// Represents a card table record
	/// </summary>
	internal sealed class CardRecord
	{
		/// <summary>
		/// Filled by an unboxing cast, so the id column must hold a non-null boxed long or the read
		/// throws InvalidCastException.
		/// </summary>
		private long _cardId;
		private Nullable<long> _number1 = null;
		private Nullable<long> _number2 = null;
		private Nullable<long> _number3 = null;
		private string _text1 = null;
		private string _text2 = null;
		/// <summary>
		/// Data returns this array reference unchanged, so changes made through it alter the stored
		/// record.
		/// </summary>
		private byte[] _data = null;
		private string _text3 = null;

		internal long CardId
		{
			get { return this._cardId; }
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

		internal string Text1
		{
			get { return this._text1; }
		}

		internal string Text2
		{
			get { return this._text2; }
		}

		internal byte[] Data
		{
			get { return this._data; }
		}

		internal string Text3
		{
			get { return this._text3; }
		}

		/// <summary>
		/// Returns a generic dictionary of the card records keyed by their id
		/// </summary>
		/// <param name="database">Database driver</param>
		/// <param name="connection">Database connection object</param>
		/// <param name="transaction">Optional database transaction object</param>
		internal static Dictionary<long, CardRecord> ReadCardsById(
			Database2 database,
			DbConnection connection,
			DbTransaction transaction = null)
		{
			Dictionary<long, CardRecord> _dictionary = new Dictionary<long, CardRecord>();

			// The using blocks dispose the command and reader; the connection and optional
			// transaction stay open for the caller.
			using (DbCommand cmd = database.CreateCommand(StringTable.ReadString(20499), connection, transaction))
			{
				using (DbDataReader reader = cmd.ExecuteReader())
				{
					int iCardId = reader.GetOrdinal(StringTable.ReadString(20548));
					int iNumber1 = reader.GetOrdinal(StringTable.ReadString(10149));
					int iNumber2 = reader.GetOrdinal(StringTable.ReadString(20569));
					int iNumber3 = reader.GetOrdinal(StringTable.ReadString(20592));
					int iText1 = reader.GetOrdinal(StringTable.ReadString(14291));
					int iText2 = reader.GetOrdinal(StringTable.ReadString(20623));
					int iData = reader.GetOrdinal(StringTable.ReadString(20630));
					int iText3 = reader.GetOrdinal(StringTable.ReadString(20665));

					while (reader.Read())
					{
						CardRecord _classInstance = new CardRecord();

						// The value is cast straight to long with no IsDBNull check, unlike the
						// other columns.
						if (iCardId >= 0)
							_classInstance._cardId = (long)reader.GetValue(iCardId);
						if (iNumber1 >= 0)
							_classInstance._number1 = (false == reader.IsDBNull(iNumber1)) ? (reader.GetValue(iNumber1) as Nullable<long>) : default(Nullable<long>);
						if (iNumber2 >= 0)
							_classInstance._number2 = (false == reader.IsDBNull(iNumber2)) ? (reader.GetValue(iNumber2) as Nullable<long>) : default(Nullable<long>);
						if (iNumber3 >= 0)
							_classInstance._number3 = (false == reader.IsDBNull(iNumber3)) ? (reader.GetValue(iNumber3) as Nullable<long>) : default(Nullable<long>);
						if (iText1 >= 0)
							_classInstance._text1 = reader.IsDBNull(iText1) ? null : (reader.GetValue(iText1) as string);
						if (iText2 >= 0)
							_classInstance._text2 = reader.IsDBNull(iText2) ? null : (reader.GetValue(iText2) as string);
						if (iData >= 0)
							_classInstance._data = reader.IsDBNull(iData) ? null : (reader.GetValue(iData) as byte[]);
						if (iText3 >= 0)
							_classInstance._text3 = reader.IsDBNull(iText3) ? null : (reader.GetValue(iText3) as string);

						// The indexer is used instead of Add, so duplicate card ids overwrite
						// rather than throw; for example, ids 3, 3 give one entry holding the
						// second row.
						_dictionary[_classInstance._cardId] = _classInstance;
					}
				}
			}

			return _dictionary;
		}
	}


	/// <summary>
	/// Represents a link table record
	/// </summary>
	internal sealed class LinkRecord3
	{
		private long _cardId;
		private Nullable<long> _number1 = null;
		private Nullable<long> _number2 = null;
		/// <summary>
		/// Unlike every other nullable field, this one starts at 0. That value remains only when
		/// the guarded assignment below is skipped; a database null in its column replaces it with
		/// null.
		/// </summary>
		private Nullable<long> _number3 = 0;

		internal long CardId
		{
			get { return this._cardId; }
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

		/// <summary>
		/// Returns a generic dictionary of the link records keyed by their id
		/// </summary>
		/// <param name="database">Database driver</param>
		/// <param name="connection">Database connection object</param>
		/// <param name="transaction">Optional database transaction object</param>
		internal static Dictionary<long, LinkRecord3> ReadLinksById(
			Database2 database,
			DbConnection connection,
			DbTransaction transaction = null)
		{
			Dictionary<long, LinkRecord3> _dictionary = new Dictionary<long, LinkRecord3>();

			using (DbCommand cmd = database.CreateCommand(StringTable.ReadString(20686), connection, transaction))
			{
				using (DbDataReader reader = cmd.ExecuteReader())
				{
					// Uses the same key as the card reader's id column, so both dictionaries are
					// keyed by the same column name.
					int iCardId = reader.GetOrdinal(StringTable.ReadString(20548));
					int iNumber1 = reader.GetOrdinal(StringTable.ReadString(20757));
					int iNumber2 = reader.GetOrdinal(StringTable.ReadString(20766));
					int iNumber3 = reader.GetOrdinal(StringTable.ReadString(20777));

					while (reader.Read())
					{
						LinkRecord3 _classInstance = new LinkRecord3();

						if (iCardId >= 0)
							_classInstance._cardId = (long)reader.GetValue(iCardId);
						if (iNumber1 >= 0)
							_classInstance._number1 = (false == reader.IsDBNull(iNumber1)) ? (reader.GetValue(iNumber1) as Nullable<long>) : default(Nullable<long>);
						if (iNumber2 >= 0)
							_classInstance._number2 = (false == reader.IsDBNull(iNumber2)) ? (reader.GetValue(iNumber2) as Nullable<long>) : default(Nullable<long>);
						// IsDBNull is tested first, so a database null gives an empty value, and a
						// value that is not a boxed long also gives null through the as operator.
						if (iNumber3 >= 0)
							_classInstance._number3 = (false == reader.IsDBNull(iNumber3)) ? (reader.GetValue(iNumber3) as Nullable<long>) : default(Nullable<long>);

						// Keyed by card id, so when several rows share a card id only the last one
						// read survives.
						_dictionary[_classInstance._cardId] = _classInstance;
					}
				}
			}

			return _dictionary;
		}
	}
}
