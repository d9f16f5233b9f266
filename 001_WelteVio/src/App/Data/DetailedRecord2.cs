/*
 * Turns each row of the query run through connector.CreateCommand into a DetailedRecord2 and
 * returns them in reader order in a list. LoadAll resolves nine column ordinals once before
 * reading. For each row it then fills a nullable label, a required owner id, a nullable
 * optionalStart and optionalEnd pair and five required long values. Instances expose only getters,
 * so the list is a read-only snapshot, and the connection stays with the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace App.Data
{
    internal sealed class DetailedRecord2
    {
        static internal System.Collections.Generic.List<DetailedRecord2> LoadAll(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.List<DetailedRecord2> items = new System.Collections.Generic.List<DetailedRecord2>();
            // The nested using blocks dispose the command and reader even if a cast throws
            // mid-loop, so a failed load leaves no reader open on the caller's connection and
            // returns no partial list.
            using (System.Data.Common.DbCommand command = connector.CreateCommand(StringTable.ReadString(12815), connection, transaction))
            {
                using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                {
                    // Ordinals are resolved once here and reused for every row instead of looking
                    // names up per row.
                    int labelOrdinal = reader.GetOrdinal(StringTable.ReadString(12868));
                    int ownerIdOrdinal = reader.GetOrdinal(StringTable.ReadString(12885));
                    int optionalStartOrdinal = reader.GetOrdinal(StringTable.ReadString(10581));
                    int optionalEndOrdinal = reader.GetOrdinal(StringTable.ReadString(10568));
                    int firstValueOrdinal = reader.GetOrdinal(StringTable.ReadString(12904));
                    int secondValueOrdinal = reader.GetOrdinal(StringTable.ReadString(12929));
                    int thirdValueOrdinal = reader.GetOrdinal(StringTable.ReadString(12958));
                    int fourthValueOrdinal = reader.GetOrdinal(StringTable.ReadString(12989));
                    int fifthValueOrdinal = reader.GetOrdinal(StringTable.ReadString(13024));
                    while (reader.Read())
                    {
                        DetailedRecord2 obj = new DetailedRecord2();
                        // Each field is guarded by its ordinal; when one is negative the field
                        // keeps its initializer value, which is null for label, optionalStart and
                        // optionalEnd and 0 for the long fields.
                        if (labelOrdinal >= 0)
                        {
                            // The as cast maps a non-string cell to null as well as a NULL one, so
                            // Label cannot tell the two apart.
                            obj.label = reader.IsDBNull(labelOrdinal) ? (string)null : reader.GetValue(labelOrdinal) as string;
                        }
                        if (ownerIdOrdinal >= 0)
                        {
                            // A direct unbox: DBNull or a boxed Int32 in this column throws
                            // InvalidCastException and aborts the load.
                            obj.ownerId = (long)reader.GetValue(ownerIdOrdinal);
                        }
                        if (optionalStartOrdinal >= 0)
                        {
                            // A boxed long 42 yields 42; a NULL or a non-long value such as a
                            // double yields null.
                            obj.optionalStart = reader.IsDBNull(optionalStartOrdinal) ? (System.Nullable<long>)null : reader.GetValue(optionalStartOrdinal) as System.Nullable<long>;
                        }
                        if (optionalEndOrdinal >= 0)
                        {
                            obj.optionalEnd = reader.IsDBNull(optionalEndOrdinal) ? (System.Nullable<long>)null : reader.GetValue(optionalEndOrdinal) as System.Nullable<long>;
                        }
                        if (firstValueOrdinal >= 0)
                        {
                            // The five value columns follow the same rule as ownerId: each cell
                            // must hold a boxed long, so one NULL in any of them throws for the
                            // whole call.
                            obj.firstValue = (long)reader.GetValue(firstValueOrdinal);
                        }
                        if (secondValueOrdinal >= 0)
                        {
                            obj.secondValue = (long)reader.GetValue(secondValueOrdinal);
                        }
                        if (thirdValueOrdinal >= 0)
                        {
                            obj.thirdValue = (long)reader.GetValue(thirdValueOrdinal);
                        }
                        if (fourthValueOrdinal >= 0)
                        {
                            obj.fourthValue = (long)reader.GetValue(fourthValueOrdinal);
                        }
                        if (fifthValueOrdinal >= 0)
                        {
                            obj.fifthValue = (long)reader.GetValue(fifthValueOrdinal);
                        }
                        // Rows are appended in reader order and duplicates are kept; an empty
                        // result gives an empty list, never null.
                        items.Add(obj);
                    }
                }
            }
            return items;
        }

        string label;
        long ownerId;
        /// <summary>
        /// Null by default, which matches the NULL-cell case when the column ordinal is skipped.
        /// </summary>
        System.Nullable<long> optionalStart = default(System.Nullable<long>);
        System.Nullable<long> optionalEnd = default(System.Nullable<long>);
        long firstValue;
        long secondValue;
        long thirdValue;
        long fourthValue;
        long fifthValue;

        internal string Label => label;
        internal long OwnerId => ownerId;
        internal System.Nullable<long> OptionalStart => optionalStart;
        internal System.Nullable<long> OptionalEnd => optionalEnd;
        internal long FirstValue => firstValue;
        internal long SecondValue => secondValue;
        internal long ThirdValue => thirdValue;
        internal long FourthValue => fourthValue;
        internal long FifthValue => fifthValue;
    }
}
