/*
 * Loads rows from four SQLite query results into in-memory record objects, one class per result
 * shape. Each class has a static loader that builds a command through the given database object,
 * connection and optional transaction, runs it, and copies each row into a new record.
 * MetricRecord and ExtendedMetricRecord are collected into dictionaries keyed by their id, so a
 * repeated id keeps only the last row read. LinkRecord and SpanRecord are collected into lists in
 * reader order, with duplicates kept. Records expose read-only properties, and their fields are
 * written only by the loader inside the same class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
namespace App.Data
{

/// <summary>
/// Row with a long id, five nullable long measures and two optional byte arrays; an instance is
/// filled only by LoadByKey.
/// </summary>
internal sealed class MetricRecord
{
	#region Columns
	/// <summary>
	/// Stays 0 when the id column's ordinal is negative, so every such row lands under key 0 in the
	/// loader's dictionary.
	/// </summary>
	private long id;
	private System.Nullable<long> minValue = default(System.Nullable<long>);
	private System.Nullable<long> maxValue = default(System.Nullable<long>);
	private System.Nullable<long> averageValue = default(System.Nullable<long>);
	private System.Nullable<long> totalValue = default(System.Nullable<long>);
	private System.Nullable<long> latestValue = default(System.Nullable<long>);
	/// <summary>
	/// Null both for a SQL NULL and for a non-null value that is not a byte array, because the
	/// loader converts with the as operator.
	/// </summary>
	private byte[] primaryBlob;
	private byte[] secondaryBlob;
	#endregion

	#region Properties
	internal long Id { get { return id; } }
	internal System.Nullable<long> MinValue { get { return minValue; } }
	internal System.Nullable<long> MaxValue { get { return maxValue; } }
	internal System.Nullable<long> AverageValue { get { return averageValue; } }
	internal System.Nullable<long> TotalValue { get { return totalValue; } }
	internal System.Nullable<long> LatestValue { get { return latestValue; } }
	/// <summary>
	/// Returns the stored array itself, so a caller who changes its bytes changes the record's data
	/// too.
	/// </summary>
	internal byte[] PrimaryBlob { get { return primaryBlob; } }
	internal byte[] SecondaryBlob { get { return secondaryBlob; } }
	#endregion

	#region Methods
	/// <summary>
	/// Runs the query, resolves every column ordinal once before the row loop, then builds one
	/// record per row. An empty result gives an empty dictionary. If two rows share an id, the
	/// later row replaces the earlier one. For example, rows with ids 5, 7 and 5 give two entries,
	/// and key 5 holds the third row.
	/// </summary>
	internal static Dictionary<long,MetricRecord> LoadByKey(Database2 database, DbConnection connection, DbTransaction transaction = null)
	{
		var tableCollection = new Dictionary<long,MetricRecord>();

		// The connection and transaction are handed straight to CreateCommand; a null transaction
		// is the default.
		using (var command = database.CreateCommand(
		StringTable.ReadString(18427),
		connection, transaction))
		{
			// Declared inside the command's block, so the reader is disposed when the block ends,
			// before the command is disposed.
			using var reader = command.ExecuteReader();
			// The column names are looked up by string-table index, here rather than per row, so
			// the loop only reads values by position.
			var idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
			var minValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
			var maxValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
			var averageValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18241));
			var totalValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17972));
			var latestValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17985));
			var primaryBlobOrdinal = reader.GetOrdinal(StringTable.ReadString(18466));
			var secondaryBlobOrdinal = reader.GetOrdinal(StringTable.ReadString(18487));
			// Each field is assigned only when its ordinal is non-negative; otherwise it keeps its
			// initializer value: 0 for ids and null for nullable and reference fields.
			while (reader.Read())
			{
				var record = new MetricRecord();
				// The unboxing cast needs the value boxed as exactly a long; a NULL id or another
				// numeric type, such as a boxed int, throws InvalidCastException and ends the
				// load.
				if (idOrdinal >= 0)
					record.id = (long)reader.GetValue(idOrdinal);
				// The as conversion gives null both for SQL NULL and for any value not boxed as a
				// long. A boxed long 42 becomes 42, while a boxed double 42.0 becomes null with no
				// error.
				if (minValueOrdinal >= 0)
					record.minValue = reader.IsDBNull(minValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(minValueOrdinal) as System.Nullable<long>;
				if (maxValueOrdinal >= 0)
					record.maxValue = reader.IsDBNull(maxValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(maxValueOrdinal) as System.Nullable<long>;
				if (averageValueOrdinal >= 0)
					record.averageValue = reader.IsDBNull(averageValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(averageValueOrdinal) as System.Nullable<long>;
				if (totalValueOrdinal >= 0)
					record.totalValue = reader.IsDBNull(totalValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(totalValueOrdinal) as System.Nullable<long>;
				if (latestValueOrdinal >= 0)
					record.latestValue = reader.IsDBNull(latestValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(latestValueOrdinal) as System.Nullable<long>;
				if (primaryBlobOrdinal >= 0)
					record.primaryBlob = reader.IsDBNull(primaryBlobOrdinal) ? null :  reader.GetValue(primaryBlobOrdinal) as byte[];
				if (secondaryBlobOrdinal >= 0)
					record.secondaryBlob = reader.IsDBNull(secondaryBlobOrdinal) ? null :  reader.GetValue(secondaryBlobOrdinal) as byte[];
				// The indexer assignment overwrites rather than throwing on a duplicate key, which
				// is why the last row with a given id wins.
				tableCollection[record.id] = record;
			}
		}
		return tableCollection;
	}
	#endregion
}
/// <summary>
/// Wider variant of MetricRecord: the same id-keyed loading with twelve nullable long measures, a
/// string label and two byte arrays.
/// </summary>
internal sealed class ExtendedMetricRecord
{
	#region Columns
	private long id;
	private System.Nullable<long> minValue = default(System.Nullable<long>);
	private System.Nullable<long> maxValue = default(System.Nullable<long>);
	private System.Nullable<long> averageValue = default(System.Nullable<long>);
	private System.Nullable<long> totalValue = default(System.Nullable<long>);
	private System.Nullable<long> latestValue = default(System.Nullable<long>);
	private System.Nullable<long> peakValue = default(System.Nullable<long>);
	private System.Nullable<long> lowValue = default(System.Nullable<long>);
	private System.Nullable<long> openValue = default(System.Nullable<long>);
	private System.Nullable<long> closeValue = default(System.Nullable<long>);
	private System.Nullable<long> firstValue = default(System.Nullable<long>);
	private System.Nullable<long> secondValue = default(System.Nullable<long>);
	private System.Nullable<long> thirdValue = default(System.Nullable<long>);
	/// <summary>
	/// Null for SQL NULL and for any non-string value, since the loader converts with the as
	/// operator.
	/// </summary>
	private string label;
	private byte[] primaryBlob;
	private byte[] secondaryBlob;
	#endregion

	#region Properties
	internal long Id { get { return id; } }
	internal System.Nullable<long> MinValue { get { return minValue; } }
	internal System.Nullable<long> MaxValue { get { return maxValue; } }
	internal System.Nullable<long> AverageValue { get { return averageValue; } }
	internal System.Nullable<long> TotalValue { get { return totalValue; } }
	internal System.Nullable<long> LatestValue { get { return latestValue; } }
	internal System.Nullable<long> PeakValue { get { return peakValue; } }
	internal System.Nullable<long> LowValue { get { return lowValue; } }
	internal System.Nullable<long> OpenValue { get { return openValue; } }
	internal System.Nullable<long> CloseValue { get { return closeValue; } }
	internal System.Nullable<long> FirstValue { get { return firstValue; } }
	internal System.Nullable<long> SecondValue { get { return secondValue; } }
	internal System.Nullable<long> ThirdValue { get { return thirdValue; } }
	internal string Label { get { return label; } }
	internal byte[] PrimaryBlob { get { return primaryBlob; } }
	internal byte[] SecondaryBlob { get { return secondaryBlob; } }
	#endregion

	#region Methods
	/// <summary>
	/// Works the same way as MetricRecord.LoadByKey, with more columns: one record per row, last
	/// row per id wins, empty result gives an empty dictionary.
	/// </summary>
	internal static Dictionary<long,ExtendedMetricRecord> LoadByKey(Database2 database, DbConnection connection, DbTransaction transaction = null)
	{
		var tableCollection = new Dictionary<long,ExtendedMetricRecord>();

		using (var command = database.CreateCommand(
		StringTable.ReadString(18524),
		connection, transaction))
		{
			using var reader = command.ExecuteReader();
			// The first three lookups use the same string-table entries as MetricRecord's loader.
			// The later ones use different entries, so the two classes do not read identical
			// column sets.
			var idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
			var minValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
			var maxValueOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
			var averageValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18579));
			var totalValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18604));
			var latestValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18641));
			var peakValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18678));
			var lowValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18390));
			var openValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18689));
			var closeValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18724));
			var firstValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18743));
			var secondValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18768));
			var thirdValueOrdinal = reader.GetOrdinal(StringTable.ReadString(18815));
			var labelOrdinal = reader.GetOrdinal(StringTable.ReadString(18870));
			var primaryBlobOrdinal = reader.GetOrdinal(StringTable.ReadString(18118));
			var secondaryBlobOrdinal = reader.GetOrdinal(StringTable.ReadString(18883));
			while (reader.Read())
			{
				var record = new ExtendedMetricRecord();
				if (idOrdinal >= 0)
					record.id = (long)reader.GetValue(idOrdinal);
				if (minValueOrdinal >= 0)
					record.minValue = reader.IsDBNull(minValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(minValueOrdinal) as System.Nullable<long>;
				if (maxValueOrdinal >= 0)
					record.maxValue = reader.IsDBNull(maxValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(maxValueOrdinal) as System.Nullable<long>;
				if (averageValueOrdinal >= 0)
					record.averageValue = reader.IsDBNull(averageValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(averageValueOrdinal) as System.Nullable<long>;
				if (totalValueOrdinal >= 0)
					record.totalValue = reader.IsDBNull(totalValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(totalValueOrdinal) as System.Nullable<long>;
				if (latestValueOrdinal >= 0)
					record.latestValue = reader.IsDBNull(latestValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(latestValueOrdinal) as System.Nullable<long>;
				if (peakValueOrdinal >= 0)
					record.peakValue = reader.IsDBNull(peakValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(peakValueOrdinal) as System.Nullable<long>;
				if (lowValueOrdinal >= 0)
					record.lowValue = reader.IsDBNull(lowValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(lowValueOrdinal) as System.Nullable<long>;
				if (openValueOrdinal >= 0)
					record.openValue = reader.IsDBNull(openValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(openValueOrdinal) as System.Nullable<long>;
				if (closeValueOrdinal >= 0)
					record.closeValue = reader.IsDBNull(closeValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(closeValueOrdinal) as System.Nullable<long>;
				if (firstValueOrdinal >= 0)
					record.firstValue = reader.IsDBNull(firstValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(firstValueOrdinal) as System.Nullable<long>;
				if (secondValueOrdinal >= 0)
					record.secondValue = reader.IsDBNull(secondValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(secondValueOrdinal) as System.Nullable<long>;
				if (thirdValueOrdinal >= 0)
					record.thirdValue = reader.IsDBNull(thirdValueOrdinal) ? default(System.Nullable<long>) : reader.GetValue(thirdValueOrdinal) as System.Nullable<long>;
				// A text value comes through as the same string; a blob or number here would
				// silently become null.
				if (labelOrdinal >= 0)
					record.label = reader.IsDBNull(labelOrdinal) ? null :  reader.GetValue(labelOrdinal) as string;
				if (primaryBlobOrdinal >= 0)
					record.primaryBlob = reader.IsDBNull(primaryBlobOrdinal) ? null :  reader.GetValue(primaryBlobOrdinal) as byte[];
				if (secondaryBlobOrdinal >= 0)
					record.secondaryBlob = reader.IsDBNull(secondaryBlobOrdinal) ? null :  reader.GetValue(secondaryBlobOrdinal) as byte[];
				// A repeated id overwrites the earlier record, and rows with no id column all
				// share key 0.
				tableCollection[record.id] = record;
			}
		}
		return tableCollection;
	}
	#endregion
}
/// <summary>
/// Pairs two long ids with an optional weight; it has no key of its own, so rows are kept as a
/// list.
/// </summary>
internal sealed class LinkRecord
{
	#region Columns
	private long leftId;
	private long rightId;
	private System.Nullable<long> weight = default(System.Nullable<long>);
	#endregion

	#region Properties
	internal long LeftId { get { return leftId; } }
	internal long RightId { get { return rightId; } }
	internal System.Nullable<long> Weight { get { return weight; } }
	#endregion

	#region Methods
	/// <summary>
	/// Returns every row in the order the reader yields them, including repeated pairs; an empty
	/// result gives an empty list.
	/// </summary>
	internal static List<LinkRecord> LoadAll(Database2 database, DbConnection connection, DbTransaction transaction = null)
	{
		var tableCollection = new List<LinkRecord>();

		using (var command = database.CreateCommand(
		StringTable.ReadString(20282),
		connection, transaction))
		{
			using var reader = command.ExecuteReader();
			var leftIdOrdinal = reader.GetOrdinal(StringTable.ReadString(20337));
			var rightIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17317));
			var weightOrdinal = reader.GetOrdinal(StringTable.ReadString(20356));
			while (reader.Read())
			{
				var record = new LinkRecord();
				// Both ids use an unboxing cast, so each must be a non-null boxed long or the load
				// throws.
				if (leftIdOrdinal >= 0)
					record.leftId = (long)reader.GetValue(leftIdOrdinal);
				if (rightIdOrdinal >= 0)
					record.rightId = (long)reader.GetValue(rightIdOrdinal);
				if (weightOrdinal >= 0)
					record.weight = reader.IsDBNull(weightOrdinal) ? default(System.Nullable<long>) : reader.GetValue(weightOrdinal) as System.Nullable<long>;
				// Appending keeps duplicates, unlike the dictionary loaders above.
				tableCollection.Add(record);
			}
		}
		return tableCollection;
	}
	#endregion
}
/// <summary>
/// Like LinkRecord but with source and target ids and an optional span, loaded the same way into a
/// list.
/// </summary>
internal sealed class SpanRecord
{
	#region Columns
	private long sourceId;
	private long targetId;
	private System.Nullable<long> span = default(System.Nullable<long>);
	#endregion

	#region Properties
	internal long SourceId { get { return sourceId; } }
	internal long TargetId { get { return targetId; } }
	internal System.Nullable<long> Span { get { return span; } }
	#endregion

	#region Methods
	/// <summary>
	/// Reads all rows in reader order. Each id requires a non-null boxed long, and the span becomes
	/// null for SQL NULL or a non-long value.
	/// </summary>
	internal static List<SpanRecord> LoadAll(Database2 database, DbConnection connection, DbTransaction transaction = null)
	{
		var tableCollection = new List<SpanRecord>();

		using (var command = database.CreateCommand(
		StringTable.ReadString(20383),
		connection, transaction))
		{
			using var reader = command.ExecuteReader();
			var sourceIdOrdinal = reader.GetOrdinal(StringTable.ReadString(20430));
			var targetIdOrdinal = reader.GetOrdinal(StringTable.ReadString(20449));
			var spanOrdinal = reader.GetOrdinal(StringTable.ReadString(20470));
			while (reader.Read())
			{
				var record = new SpanRecord();
				if (sourceIdOrdinal >= 0)
					record.sourceId = (long)reader.GetValue(sourceIdOrdinal);
				if (targetIdOrdinal >= 0)
					record.targetId = (long)reader.GetValue(targetIdOrdinal);
				// The same as conversion as above: a boxed long 3 becomes 3, while any other type
				// yields null with no exception.
				if (spanOrdinal >= 0)
					record.span = reader.IsDBNull(spanOrdinal) ? default(System.Nullable<long>) : reader.GetValue(spanOrdinal) as System.Nullable<long>;
				tableCollection.Add(record);
			}
		}
		// The reader and command have both been disposed by here; the returned list owns no
		// database resources.
		return tableCollection;
	}
	#endregion
}
}
