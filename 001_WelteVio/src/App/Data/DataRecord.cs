/*
 * Reads the rows of one query into read-only in-memory records, keyed by id, with a later row
 * replacing an earlier one that has the same id. LoadAll builds the command through the given
 * DatabaseConnector and looks up each column's ordinal once by a name read from StringTable. For
 * each row it then creates a DataRecord and copies in every column whose ordinal is non-negative.
 * Integer and double columns are unboxed directly, so a NULL or a different boxed type throws.
 * String, byte-array and nullable integer columns turn a database NULL into null. Callers see the
 * values only through get-only properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Data
{
	/// <summary>
	/// Holds one row in private fields that only LoadAll assigns. The class is not partial and has
	/// no setters, so a record never changes after LoadAll returns it. Field initializers matter: a
	/// field keeps its initial value only when its column's ordinal is negative and LoadAll skips
	/// it.
	/// </summary>
	internal sealed class DataRecord
	{
		/// <summary>
		/// Key of the dictionary that LoadAll returns. It is read with a direct unboxing cast, so
		/// the id column must hold a non-NULL 64-bit integer. If its ordinal is negative, the field
		/// stays 0 and every record lands on key 0.
		/// </summary>
		long id;
		/// <summary>
		/// Starts as an empty string, but LoadAll stores null when the column is NULL. Callers can
		/// therefore see either "" (column skipped) or null (NULL in the row).
		/// </summary>
		string title = "";
		/// <summary>
		/// Has no initializer, so unlike title it is null both when the column is skipped and when
		/// it is NULL.
		/// </summary>
		string sortTitle;
		/// <summary>
		/// Nullable with a default of 0. A skipped column reads back as 0 and a NULL column as
		/// null, so the two cases can be told apart; column05 works the same way.
		/// </summary>
		long? column04 = 0;
		long? column05 = 0;
		/// <summary>
		/// Plain long fields like this one have no NULL handling. Their value comes from an
		/// unboxing cast in LoadAll, and they stay 0 only when the column is skipped.
		/// </summary>
		long column06;
		long column07;
		long column09;
		long column10;
		long size2;
		long column12;
		long column13;
		long column14;
		long column15;
		/// <summary>
		/// Holds the array reference taken from the reader. The Column16 property returns this same
		/// array, so a caller that writes into it changes what every other holder of this record
		/// sees.
		/// </summary>
		byte[] column16;
		long column17;
		long addedSeconds;
		string subtitle = "";
		/// <summary>
		/// Same pattern as column04: 0 when skipped, null for a NULL column, and null for a value
		/// not boxed as long.
		/// </summary>
		long? discNumber = 0;
		long column20;
		long column21;
		long column22;
		long column23;
		long column24;
		/// <summary>
		/// The double fields are filled by an unboxing cast, so the column must hold a boxed
		/// double. A float, a decimal, an integer or NULL makes the cast throw
		/// InvalidCastException.
		/// </summary>
		double column25;
		double column26;
		double column27;
		double column28;
		long? column29 = 0;
		/// <summary>
		/// Unlike column29, this nullable field has no initializer. A skipped column reads as null
		/// here but as 0 there, so a skipped column30 looks the same as a NULL one.
		/// </summary>
		long? column30;
		/// <summary>
		/// String fields without an initializer, like this one and those through column64, default
		/// to null. The default and a NULL column therefore give the same result.
		/// </summary>
		string column31;
		long column32;
		string column33;
		string column34;
		string column35;
		string column36;
		string column37;
		long column38;
		long flags;
		long column40;
		long column41;
		string column42;
		long column43;
		long column44;
		long column45;
		string column46;
		string column47;
		long column48;
		long column49;
		long column50;
		long column51;
		long column52;
		long column53;
		long column54;
		long column55;
		long column56;
		long column57;
		long column58;
		long column59;
		long column60;
		string column61;
		string column62;
		string column63;
		string column64;
		long column65;
		long column66;
		long column67;
		long column68;
		double column69;
		long column70;
		long column71;
		long column72;
		long column73;
		long column74;
		long column75;
		long column76;
		long column77;
		long column78;
		long column79;
		long column80;
		long column81;
		long column82;
		long column83;
		long column84;
		long column85;
		long column86;
		long column87;
		long column88;
		long column89;
		long column90;
		long column91;
		long column92;
		long column93;
		/// <summary>
		/// These four strings start as "", so only a skipped column leaves them empty. A NULL
		/// column still overwrites them with null.
		/// </summary>
		string column94 = "";
		string column95 = "";
		string column96 = "";
		string column97 = "";
		long column98;
		long column99;

		/// <summary>
		/// Get-only accessors over the fields. Their order follows the ordinal lookups in LoadAll,
		/// which put Subtitle right after Column07 even though the subtitle field is declared
		/// later. The order has no effect on the values.
		/// </summary>
		internal long Id { get { return id; } }
		internal string Title { get { return title; } }
		internal string SortTitle { get { return sortTitle; } }
		internal long? Column04 { get { return column04; } }
		internal long? Column05 { get { return column05; } }
		internal long Column06 { get { return column06; } }
		internal long Column07 { get { return column07; } }
		internal string Subtitle { get { return subtitle; } }
		internal long Column09 { get { return column09; } }
		internal long Column10 { get { return column10; } }
		internal long Size2 { get { return size2; } }
		internal long Column12 { get { return column12; } }
		internal long Column13 { get { return column13; } }
		internal long Column14 { get { return column14; } }
		internal long Column15 { get { return column15; } }
		/// <summary>
		/// Returns the stored array itself, not a copy, so changes made through it are shared.
		/// </summary>
		internal byte[] Column16 { get { return column16; } }
		internal long Column17 { get { return column17; } }
		internal long AddedSeconds { get { return addedSeconds; } }
		internal long? DiscNumber { get { return discNumber; } }
		internal long Column20 { get { return column20; } }
		internal long Column21 { get { return column21; } }
		internal long Column22 { get { return column22; } }
		internal long Column23 { get { return column23; } }
		internal long Column24 { get { return column24; } }
		internal double Column25 { get { return column25; } }
		internal double Column26 { get { return column26; } }
		internal double Column27 { get { return column27; } }
		internal double Column28 { get { return column28; } }
		internal long? Column29 { get { return column29; } }
		internal long? Column30 { get { return column30; } }
		internal string Column31 { get { return column31; } }
		internal long Column32 { get { return column32; } }
		internal string Column33 { get { return column33; } }
		internal string Column34 { get { return column34; } }
		internal string Column35 { get { return column35; } }
		internal string Column36 { get { return column36; } }
		internal string Column37 { get { return column37; } }
		internal long Column38 { get { return column38; } }
		internal long Flags { get { return flags; } }
		internal long Column40 { get { return column40; } }
		internal long Column41 { get { return column41; } }
		internal string Column42 { get { return column42; } }
		internal long Column43 { get { return column43; } }
		internal long Column44 { get { return column44; } }
		internal long Column45 { get { return column45; } }
		internal string Column46 { get { return column46; } }
		internal string Column47 { get { return column47; } }
		internal long Column48 { get { return column48; } }
		internal long Column49 { get { return column49; } }
		internal long Column50 { get { return column50; } }
		internal long Column51 { get { return column51; } }
		internal long Column52 { get { return column52; } }
		internal long Column53 { get { return column53; } }
		internal long Column54 { get { return column54; } }
		internal long Column55 { get { return column55; } }
		internal long Column56 { get { return column56; } }
		internal long Column57 { get { return column57; } }
		internal long Column58 { get { return column58; } }
		internal long Column59 { get { return column59; } }
		internal long Column60 { get { return column60; } }
		internal string Column61 { get { return column61; } }
		internal string Column62 { get { return column62; } }
		internal string Column63 { get { return column63; } }
		internal string Column64 { get { return column64; } }
		internal long Column65 { get { return column65; } }
		internal long Column66 { get { return column66; } }
		internal long Column67 { get { return column67; } }
		internal long Column68 { get { return column68; } }
		internal double Column69 { get { return column69; } }
		internal long Column70 { get { return column70; } }
		internal long Column71 { get { return column71; } }
		internal long Column72 { get { return column72; } }
		internal long Column73 { get { return column73; } }
		internal long Column74 { get { return column74; } }
		internal long Column75 { get { return column75; } }
		internal long Column76 { get { return column76; } }
		internal long Column77 { get { return column77; } }
		internal long Column78 { get { return column78; } }
		internal long Column79 { get { return column79; } }
		internal long Column80 { get { return column80; } }
		internal long Column81 { get { return column81; } }
		internal long Column82 { get { return column82; } }
		internal long Column83 { get { return column83; } }
		internal long Column84 { get { return column84; } }
		internal long Column85 { get { return column85; } }
		internal long Column86 { get { return column86; } }
		internal long Column87 { get { return column87; } }
		internal long Column88 { get { return column88; } }
		internal long Column89 { get { return column89; } }
		internal long Column90 { get { return column90; } }
		internal long Column91 { get { return column91; } }
		internal long Column92 { get { return column92; } }
		internal long Column93 { get { return column93; } }
		internal string Column94 { get { return column94; } }
		internal string Column95 { get { return column95; } }
		internal string Column96 { get { return column96; } }
		internal string Column97 { get { return column97; } }
		internal long Column98 { get { return column98; } }
		internal long Column99 { get { return column99; } }

		/// <summary>
		/// Runs one query and returns its rows as records keyed by id. The connection is not opened
		/// here, so it must already be open for ExecuteReader. The optional transaction, null by
		/// default, is passed to CreateCommand along with the connection. An exception from command
		/// creation, an ordinal lookup or a cast leaves this method after the using blocks have
		/// disposed the reader and command, so no partial dictionary is returned.
		/// </summary>
		internal static Dictionary < long, DataRecord > LoadAll ( DatabaseConnector connector, DbConnection connection , DbTransaction transaction = null )
		{
			// The indexer assignment at the end of the loop replaces a record with a repeated id
			// instead of throwing. The count is therefore the number of distinct ids, not rows.
			// For example, rows with ids 5, 7, 5 give two entries, and key 5 holds the third row.
			Dictionary < long, DataRecord > list = new Dictionary < long, DataRecord >();

			// The command text is read from StringTable by key. The reader's using declaration
			// ends with this block, so the reader is disposed before the command.
			using ( var command = connector.CreateCommand(
				StringTable.ReadString(14242), connection , transaction ) )
			{
				using DbDataReader r = command.ExecuteReader();
				// Column names come from StringTable and are turned into ordinals once, before the
				// first Read. Each row then uses index lookups instead of name searches, and the
				// ordinals stay valid for every row of this reader. Each later assignment is
				// guarded by ordinal >= 0, so only a negative ordinal causes a field to be
				// skipped.
				int idOrdinal = r.GetOrdinal(StringTable.ReadString(10014));
				int titleOrdinal = r.GetOrdinal(StringTable.ReadString(14291));
				int sortTitleOrdinal = r.GetOrdinal(StringTable.ReadString(14302));
				int column04Ordinal = r.GetOrdinal(StringTable.ReadString(14323));
				int column05Ordinal = r.GetOrdinal(StringTable.ReadString(14344));
				int column06Ordinal = r.GetOrdinal(StringTable.ReadString(10717));
				int column07Ordinal = r.GetOrdinal(StringTable.ReadString(14367));
				int subtitleOrdinal = r.GetOrdinal(StringTable.ReadString(14394));
				int column09Ordinal = r.GetOrdinal(StringTable.ReadString(14411));
				int column10Ordinal = r.GetOrdinal(StringTable.ReadString(13143));
				int size2Ordinal = r.GetOrdinal(StringTable.ReadString(14430));
				int column12Ordinal = r.GetOrdinal(StringTable.ReadString(14449));
				int column13Ordinal = r.GetOrdinal(StringTable.ReadString(14474));
				int column14Ordinal = r.GetOrdinal(StringTable.ReadString(14493));
				int column15Ordinal = r.GetOrdinal(StringTable.ReadString(14532));
				int column16Ordinal = r.GetOrdinal(StringTable.ReadString(14569));
				int column17Ordinal = r.GetOrdinal(StringTable.ReadString(14588));
				int addedSecondsOrdinal = r.GetOrdinal(StringTable.ReadString(13168));
				int discNumberOrdinal = r.GetOrdinal(StringTable.ReadString(14609));
				int column20Ordinal = r.GetOrdinal(StringTable.ReadString(14618));
				int column21Ordinal = r.GetOrdinal(StringTable.ReadString(14647));
				int column22Ordinal = r.GetOrdinal(StringTable.ReadString(14688));
				int column23Ordinal = r.GetOrdinal(StringTable.ReadString(14721));
				int column24Ordinal = r.GetOrdinal(StringTable.ReadString(14756));
				int column25Ordinal = r.GetOrdinal(StringTable.ReadString(14797));
				int column26Ordinal = r.GetOrdinal(StringTable.ReadString(14824));
				int column27Ordinal = r.GetOrdinal(StringTable.ReadString(14849));
				int column28Ordinal = r.GetOrdinal(StringTable.ReadString(14876));
				int column29Ordinal = r.GetOrdinal(StringTable.ReadString(14913));
				int column30Ordinal = r.GetOrdinal(StringTable.ReadString(14920));
				int column31Ordinal = r.GetOrdinal(StringTable.ReadString(14951));
				int column32Ordinal = r.GetOrdinal(StringTable.ReadString(12278));
				int column33Ordinal = r.GetOrdinal(StringTable.ReadString(14970));
				int column34Ordinal = r.GetOrdinal(StringTable.ReadString(14985));
				int column35Ordinal = r.GetOrdinal(StringTable.ReadString(13297));
				int column36Ordinal = r.GetOrdinal(StringTable.ReadString(15002));
				int column37Ordinal = r.GetOrdinal(StringTable.ReadString(15035));
				int column38Ordinal = r.GetOrdinal(StringTable.ReadString(15080));
				int flagsOrdinal = r.GetOrdinal(StringTable.ReadString(15113));
				int column40Ordinal = r.GetOrdinal(StringTable.ReadString(15142));
				int column41Ordinal = r.GetOrdinal(StringTable.ReadString(15165));
				int column42Ordinal = r.GetOrdinal(StringTable.ReadString(15208));
				int column43Ordinal = r.GetOrdinal(StringTable.ReadString(15227));
				int column44Ordinal = r.GetOrdinal(StringTable.ReadString(15266));
				int column45Ordinal = r.GetOrdinal(StringTable.ReadString(15321));
				int column46Ordinal = r.GetOrdinal(StringTable.ReadString(15342));
				int column47Ordinal = r.GetOrdinal(StringTable.ReadString(10806));
				int column48Ordinal = r.GetOrdinal(StringTable.ReadString(15369));
				int column49Ordinal = r.GetOrdinal(StringTable.ReadString(15390));
				int column50Ordinal = r.GetOrdinal(StringTable.ReadString(15419));
				int column51Ordinal = r.GetOrdinal(StringTable.ReadString(15446));
				int column52Ordinal = r.GetOrdinal(StringTable.ReadString(15467));
				int column53Ordinal = r.GetOrdinal(StringTable.ReadString(15492));
				int column54Ordinal = r.GetOrdinal(StringTable.ReadString(15523));
				int column55Ordinal = r.GetOrdinal(StringTable.ReadString(15536));
				int column56Ordinal = r.GetOrdinal(StringTable.ReadString(15563));
				int column57Ordinal = r.GetOrdinal(StringTable.ReadString(15594));
				int column58Ordinal = r.GetOrdinal(StringTable.ReadString(15629));
				int column59Ordinal = r.GetOrdinal(StringTable.ReadString(15658));
				int column60Ordinal = r.GetOrdinal(StringTable.ReadString(15693));
				int column61Ordinal = r.GetOrdinal(StringTable.ReadString(15720));
				int column62Ordinal = r.GetOrdinal(StringTable.ReadString(15769));
				int column63Ordinal = r.GetOrdinal(StringTable.ReadString(15792));
				int column64Ordinal = r.GetOrdinal(StringTable.ReadString(15811));
				int column65Ordinal = r.GetOrdinal(StringTable.ReadString(15836));
				int column66Ordinal = r.GetOrdinal(StringTable.ReadString(15863));
				int column67Ordinal = r.GetOrdinal(StringTable.ReadString(15904));
				int column68Ordinal = r.GetOrdinal(StringTable.ReadString(15955));
				int column69Ordinal = r.GetOrdinal(StringTable.ReadString(15980));
				int column70Ordinal = r.GetOrdinal(StringTable.ReadString(16003));
				int column71Ordinal = r.GetOrdinal(StringTable.ReadString(16020));
				int column72Ordinal = r.GetOrdinal(StringTable.ReadString(16065));
				int column73Ordinal = r.GetOrdinal(StringTable.ReadString(16110));
				int column74Ordinal = r.GetOrdinal(StringTable.ReadString(16155));
				int column75Ordinal = r.GetOrdinal(StringTable.ReadString(16208));
				int column76Ordinal = r.GetOrdinal(StringTable.ReadString(16253));
				int column77Ordinal = r.GetOrdinal(StringTable.ReadString(16288));
				int column78Ordinal = r.GetOrdinal(StringTable.ReadString(16343));
				int column79Ordinal = r.GetOrdinal(StringTable.ReadString(16362));
				int column80Ordinal = r.GetOrdinal(StringTable.ReadString(16377));
				int column81Ordinal = r.GetOrdinal(StringTable.ReadString(16408));
				int column82Ordinal = r.GetOrdinal(StringTable.ReadString(16457));
				int column83Ordinal = r.GetOrdinal(StringTable.ReadString(16514));
				int column84Ordinal = r.GetOrdinal(StringTable.ReadString(16553));
				int column85Ordinal = r.GetOrdinal(StringTable.ReadString(16592));
				int column86Ordinal = r.GetOrdinal(StringTable.ReadString(16619));
				int column87Ordinal = r.GetOrdinal(StringTable.ReadString(10823));
				int column88Ordinal = r.GetOrdinal(StringTable.ReadString(10404));
				int column89Ordinal = r.GetOrdinal(StringTable.ReadString(16630));
				int column90Ordinal = r.GetOrdinal(StringTable.ReadString(16665));
				int column91Ordinal = r.GetOrdinal(StringTable.ReadString(10433));
				int column92Ordinal = r.GetOrdinal(StringTable.ReadString(16694));
				int column93Ordinal = r.GetOrdinal(StringTable.ReadString(16735));
				int column94Ordinal = r.GetOrdinal(StringTable.ReadString(16770));
				int column95Ordinal = r.GetOrdinal(StringTable.ReadString(16791));
				int column96Ordinal = r.GetOrdinal(StringTable.ReadString(16816));
				int column97Ordinal = r.GetOrdinal(StringTable.ReadString(16863));
				int column98Ordinal = r.GetOrdinal(StringTable.ReadString(16884));
				// The last lookup. The loop copies columns in this same order, which does not
				// affect correctness because each field is assigned independently and only id is
				// used afterwards.
				int column99Ordinal = r.GetOrdinal(StringTable.ReadString(16901));
				// Each Read moves to the next row. When the query returns no rows, the loop body
				// never runs and an empty dictionary is returned.
				while ( r.Read() )
				{
					// A fresh record is created for each row and starts from the field
					// initializers, so nothing carries over from the previous row.
					DataRecord record = new DataRecord();
					if ( idOrdinal >= 0 )
					{
						// Direct unboxing: a NULL id comes back as DBNull and fails the cast. A
						// value boxed as another integer type, such as int, fails with
						// InvalidCastException as well, and this ends the whole load.
						record.id = ( long ) r.GetValue( idOrdinal );
					}

					if ( titleOrdinal >= 0 )
					{
						// IsDBNull maps NULL to null. A non-NULL value that is not a string also
						// becomes null, because as does not convert: a boxed 42 gives null, not
						// "42".
						record.title = r.IsDBNull( titleOrdinal ) ? null : r.GetValue( titleOrdinal ) as string;
					}

					if ( sortTitleOrdinal >= 0 )
					{
						record.sortTitle = r.IsDBNull( sortTitleOrdinal ) ? null : r.GetValue( sortTitleOrdinal ) as string;
					}

					if ( column04Ordinal >= 0 )
					{
						// as long? yields the value only when it is boxed as long. A boxed long 3
						// gives 3, DBNull gives null through IsDBNull, and a boxed int 3 also
						// gives null here, where a plain long field would throw.
						record.column04 = r.IsDBNull( column04Ordinal ) ? null : r.GetValue( column04Ordinal ) as long?;
					}

					if ( column05Ordinal >= 0 )
					{
						record.column05 = r.IsDBNull( column05Ordinal ) ? null : r.GetValue( column05Ordinal ) as long?;
					}

					if ( column06Ordinal >= 0 )
					{
						// Non-nullable long columns follow the same rule as id: a NULL or a
						// non-long value throws instead of falling back to a default.
						record.column06 = ( long ) r.GetValue( column06Ordinal );
					}

					if ( column07Ordinal >= 0 )
					{
						record.column07 = ( long ) r.GetValue( column07Ordinal );
					}

					if ( subtitleOrdinal >= 0 )
					{
						// Same NULL mapping as title. The field's "" initializer survives only
						// when the ordinal is negative.
						record.subtitle = r.IsDBNull( subtitleOrdinal ) ? null : r.GetValue( subtitleOrdinal ) as string;
					}

					if ( column09Ordinal >= 0 )
					{
						record.column09 = ( long ) r.GetValue( column09Ordinal );
					}

					if ( column10Ordinal >= 0 )
					{
						record.column10 = ( long ) r.GetValue( column10Ordinal );
					}

					if ( size2Ordinal >= 0 )
					{
						record.size2 = ( long ) r.GetValue( size2Ordinal );
					}

					if ( column12Ordinal >= 0 )
					{
						record.column12 = ( long ) r.GetValue( column12Ordinal );
					}

					if ( column13Ordinal >= 0 )
					{
						record.column13 = ( long ) r.GetValue( column13Ordinal );
					}

					if ( column14Ordinal >= 0 )
					{
						record.column14 = ( long ) r.GetValue( column14Ordinal );
					}

					if ( column15Ordinal >= 0 )
					{
						record.column15 = ( long ) r.GetValue( column15Ordinal );
					}

					if ( column16Ordinal >= 0 )
					{
						// A NULL gives null, and a value that is not a byte array also gives null
						// through as. The array returned by GetValue is stored with no copy made
						// here.
						record.column16 = r.IsDBNull( column16Ordinal ) ? null : r.GetValue( column16Ordinal ) as byte[];
					}

					if ( column17Ordinal >= 0 )
					{
						record.column17 = ( long ) r.GetValue( column17Ordinal );
					}

					if ( addedSecondsOrdinal >= 0 )
					{
						// Copied unchanged; the number is not converted or checked here.
						record.addedSeconds = ( long ) r.GetValue( addedSecondsOrdinal );
					}

					if ( discNumberOrdinal >= 0 )
					{
						// Overwrites the 0 initializer. After this line discNumber is the stored
						// long, or null for a NULL or a value not boxed as long.
						record.discNumber = r.IsDBNull( discNumberOrdinal ) ? null : r.GetValue( discNumberOrdinal ) as long?;
					}

					if ( column20Ordinal >= 0 )
					{
						record.column20 = ( long ) r.GetValue( column20Ordinal );
					}

					if ( column21Ordinal >= 0 )
					{
						record.column21 = ( long ) r.GetValue( column21Ordinal );
					}

					if ( column22Ordinal >= 0 )
					{
						record.column22 = ( long ) r.GetValue( column22Ordinal );
					}

					if ( column23Ordinal >= 0 )
					{
						record.column23 = ( long ) r.GetValue( column23Ordinal );
					}

					if ( column24Ordinal >= 0 )
					{
						record.column24 = ( long ) r.GetValue( column24Ordinal );
					}

					if ( column25Ordinal >= 0 )
					{
						// Unboxing to double does not convert between numeric types. A boxed 2.0
						// works, but a boxed long 2 or a NULL throws InvalidCastException.
						record.column25 = ( double ) r.GetValue( column25Ordinal );
					}

					if ( column26Ordinal >= 0 )
					{
						record.column26 = ( double ) r.GetValue( column26Ordinal );
					}

					if ( column27Ordinal >= 0 )
					{
						record.column27 = ( double ) r.GetValue( column27Ordinal );
					}

					if ( column28Ordinal >= 0 )
					{
						record.column28 = ( double ) r.GetValue( column28Ordinal );
					}

					if ( column29Ordinal >= 0 )
					{
						// Replaces column29's default 0. Only a skipped column leaves the 0 in
						// place.
						record.column29 = r.IsDBNull( column29Ordinal ) ? null : r.GetValue( column29Ordinal ) as long?;
					}

					if ( column30Ordinal >= 0 )
					{
						// column30 ends up null both for a NULL and for a skipped column, because
						// its field has no initializer.
						record.column30 = r.IsDBNull( column30Ordinal ) ? null : r.GetValue( column30Ordinal ) as long?;
					}

					if ( column31Ordinal >= 0 )
					{
						record.column31 = r.IsDBNull( column31Ordinal ) ? null : r.GetValue( column31Ordinal ) as string;
					}

					if ( column32Ordinal >= 0 )
					{
						record.column32 = ( long ) r.GetValue( column32Ordinal );
					}

					if ( column33Ordinal >= 0 )
					{
						record.column33 = r.IsDBNull( column33Ordinal ) ? null : r.GetValue( column33Ordinal ) as string;
					}

					if ( column34Ordinal >= 0 )
					{
						record.column34 = r.IsDBNull( column34Ordinal ) ? null : r.GetValue( column34Ordinal ) as string;
					}

					if ( column35Ordinal >= 0 )
					{
						record.column35 = r.IsDBNull( column35Ordinal ) ? null : r.GetValue( column35Ordinal ) as string;
					}

					if ( column36Ordinal >= 0 )
					{
						record.column36 = r.IsDBNull( column36Ordinal ) ? null : r.GetValue( column36Ordinal ) as string;
					}

					if ( column37Ordinal >= 0 )
					{
						record.column37 = r.IsDBNull( column37Ordinal ) ? null : r.GetValue( column37Ordinal ) as string;
					}

					if ( column38Ordinal >= 0 )
					{
						record.column38 = ( long ) r.GetValue( column38Ordinal );
					}

					if ( flagsOrdinal >= 0 )
					{
						// Stored as the raw integer; no bits are tested or masked anywhere in this
						// class.
						record.flags = ( long ) r.GetValue( flagsOrdinal );
					}

					if ( column40Ordinal >= 0 )
					{
						record.column40 = ( long ) r.GetValue( column40Ordinal );
					}

					if ( column41Ordinal >= 0 )
					{
						record.column41 = ( long ) r.GetValue( column41Ordinal );
					}

					if ( column42Ordinal >= 0 )
					{
						record.column42 = r.IsDBNull( column42Ordinal ) ? null : r.GetValue( column42Ordinal ) as string;
					}

					if ( column43Ordinal >= 0 )
					{
						record.column43 = ( long ) r.GetValue( column43Ordinal );
					}

					if ( column44Ordinal >= 0 )
					{
						record.column44 = ( long ) r.GetValue( column44Ordinal );
					}

					if ( column45Ordinal >= 0 )
					{
						record.column45 = ( long ) r.GetValue( column45Ordinal );
					}

					if ( column46Ordinal >= 0 )
					{
						record.column46 = r.IsDBNull( column46Ordinal ) ? null : r.GetValue( column46Ordinal ) as string;
					}

					if ( column47Ordinal >= 0 )
					{
						record.column47 = r.IsDBNull( column47Ordinal ) ? null : r.GetValue( column47Ordinal ) as string;
					}

					if ( column48Ordinal >= 0 )
					{
						record.column48 = ( long ) r.GetValue( column48Ordinal );
					}

					if ( column49Ordinal >= 0 )
					{
						record.column49 = ( long ) r.GetValue( column49Ordinal );
					}

					if ( column50Ordinal >= 0 )
					{
						record.column50 = ( long ) r.GetValue( column50Ordinal );
					}

					if ( column51Ordinal >= 0 )
					{
						record.column51 = ( long ) r.GetValue( column51Ordinal );
					}

					if ( column52Ordinal >= 0 )
					{
						record.column52 = ( long ) r.GetValue( column52Ordinal );
					}

					if ( column53Ordinal >= 0 )
					{
						record.column53 = ( long ) r.GetValue( column53Ordinal );
					}

					if ( column54Ordinal >= 0 )
					{
						record.column54 = ( long ) r.GetValue( column54Ordinal );
					}

					if ( column55Ordinal >= 0 )
					{
						record.column55 = ( long ) r.GetValue( column55Ordinal );
					}

					if ( column56Ordinal >= 0 )
					{
						record.column56 = ( long ) r.GetValue( column56Ordinal );
					}

					if ( column57Ordinal >= 0 )
					{
						record.column57 = ( long ) r.GetValue( column57Ordinal );
					}

					if ( column58Ordinal >= 0 )
					{
						record.column58 = ( long ) r.GetValue( column58Ordinal );
					}

					if ( column59Ordinal >= 0 )
					{
						record.column59 = ( long ) r.GetValue( column59Ordinal );
					}

					if ( column60Ordinal >= 0 )
					{
						record.column60 = ( long ) r.GetValue( column60Ordinal );
					}

					if ( column61Ordinal >= 0 )
					{
						// Strings column61 through column64 have no initializer, so they read null
						// both when skipped and when NULL.
						record.column61 = r.IsDBNull( column61Ordinal ) ? null : r.GetValue( column61Ordinal ) as string;
					}

					if ( column62Ordinal >= 0 )
					{
						record.column62 = r.IsDBNull( column62Ordinal ) ? null : r.GetValue( column62Ordinal ) as string;
					}

					if ( column63Ordinal >= 0 )
					{
						record.column63 = r.IsDBNull( column63Ordinal ) ? null : r.GetValue( column63Ordinal ) as string;
					}

					if ( column64Ordinal >= 0 )
					{
						record.column64 = r.IsDBNull( column64Ordinal ) ? null : r.GetValue( column64Ordinal ) as string;
					}

					if ( column65Ordinal >= 0 )
					{
						record.column65 = ( long ) r.GetValue( column65Ordinal );
					}

					if ( column66Ordinal >= 0 )
					{
						record.column66 = ( long ) r.GetValue( column66Ordinal );
					}

					if ( column67Ordinal >= 0 )
					{
						record.column67 = ( long ) r.GetValue( column67Ordinal );
					}

					if ( column68Ordinal >= 0 )
					{
						record.column68 = ( long ) r.GetValue( column68Ordinal );
					}

					if ( column69Ordinal >= 0 )
					{
						// The only double column after column28; the same exact-type unboxing rule
						// applies.
						record.column69 = ( double ) r.GetValue( column69Ordinal );
					}

					if ( column70Ordinal >= 0 )
					{
						record.column70 = ( long ) r.GetValue( column70Ordinal );
					}

					if ( column71Ordinal >= 0 )
					{
						record.column71 = ( long ) r.GetValue( column71Ordinal );
					}

					if ( column72Ordinal >= 0 )
					{
						record.column72 = ( long ) r.GetValue( column72Ordinal );
					}

					if ( column73Ordinal >= 0 )
					{
						record.column73 = ( long ) r.GetValue( column73Ordinal );
					}

					if ( column74Ordinal >= 0 )
					{
						record.column74 = ( long ) r.GetValue( column74Ordinal );
					}

					if ( column75Ordinal >= 0 )
					{
						record.column75 = ( long ) r.GetValue( column75Ordinal );
					}

					if ( column76Ordinal >= 0 )
					{
						record.column76 = ( long ) r.GetValue( column76Ordinal );
					}

					if ( column77Ordinal >= 0 )
					{
						record.column77 = ( long ) r.GetValue( column77Ordinal );
					}

					if ( column78Ordinal >= 0 )
					{
						record.column78 = ( long ) r.GetValue( column78Ordinal );
					}

					if ( column79Ordinal >= 0 )
					{
						record.column79 = ( long ) r.GetValue( column79Ordinal );
					}

					if ( column80Ordinal >= 0 )
					{
						record.column80 = ( long ) r.GetValue( column80Ordinal );
					}

					if ( column81Ordinal >= 0 )
					{
						record.column81 = ( long ) r.GetValue( column81Ordinal );
					}

					if ( column82Ordinal >= 0 )
					{
						record.column82 = ( long ) r.GetValue( column82Ordinal );
					}

					if ( column83Ordinal >= 0 )
					{
						record.column83 = ( long ) r.GetValue( column83Ordinal );
					}

					if ( column84Ordinal >= 0 )
					{
						record.column84 = ( long ) r.GetValue( column84Ordinal );
					}

					if ( column85Ordinal >= 0 )
					{
						record.column85 = ( long ) r.GetValue( column85Ordinal );
					}

					if ( column86Ordinal >= 0 )
					{
						record.column86 = ( long ) r.GetValue( column86Ordinal );
					}

					if ( column87Ordinal >= 0 )
					{
						record.column87 = ( long ) r.GetValue( column87Ordinal );
					}

					if ( column88Ordinal >= 0 )
					{
						record.column88 = ( long ) r.GetValue( column88Ordinal );
					}

					if ( column89Ordinal >= 0 )
					{
						record.column89 = ( long ) r.GetValue( column89Ordinal );
					}

					if ( column90Ordinal >= 0 )
					{
						record.column90 = ( long ) r.GetValue( column90Ordinal );
					}

					if ( column91Ordinal >= 0 )
					{
						record.column91 = ( long ) r.GetValue( column91Ordinal );
					}

					if ( column92Ordinal >= 0 )
					{
						record.column92 = ( long ) r.GetValue( column92Ordinal );
					}

					if ( column93Ordinal >= 0 )
					{
						record.column93 = ( long ) r.GetValue( column93Ordinal );
					}

					if ( column94Ordinal >= 0 )
					{
						// A NULL replaces the "" initializer with null. Column94 through Column97
						// are "" only when their column was skipped.
						record.column94 = r.IsDBNull( column94Ordinal ) ? null : r.GetValue( column94Ordinal ) as string;
					}

					if ( column95Ordinal >= 0 )
					{
						record.column95 = r.IsDBNull( column95Ordinal ) ? null : r.GetValue( column95Ordinal ) as string;
					}

					if ( column96Ordinal >= 0 )
					{
						record.column96 = r.IsDBNull( column96Ordinal ) ? null : r.GetValue( column96Ordinal ) as string;
					}

					if ( column97Ordinal >= 0 )
					{
						record.column97 = r.IsDBNull( column97Ordinal ) ? null : r.GetValue( column97Ordinal ) as string;
					}

					if ( column98Ordinal >= 0 )
					{
						record.column98 = ( long ) r.GetValue( column98Ordinal );
					}

					if ( column99Ordinal >= 0 )
					{
						// Last column copied. A failed cast anywhere in this run of assignments
						// throws out of LoadAll, and both the current record and the dictionary
						// built so far are dropped.
						record.column99 = ( long ) r.GetValue( column99Ordinal );
					}

					// Uses the indexer, so a repeated id overwrites the earlier record. When the
					// id ordinal is negative, every record shares key 0 and only the last row
					// survives.
					list [ record.id ] = record;
				}
			}

			// Returned after the reader and command are disposed. Each value was already copied
			// into the record fields, so the records do not need the reader.
			return list;
		}
	}
}
