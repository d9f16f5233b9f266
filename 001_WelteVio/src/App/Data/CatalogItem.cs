/*
 * Loads catalog rows from a SQLite database into read-only objects keyed by id. LoadItems asks
 * Database2 to build a command from a query held in StringTable. It runs that command on the
 * caller's connection and optional transaction, resolves each column position once, then fills one
 * CatalogItem per row through its private fields. The objects expose only getters, so the loader
 * inside the class is the only place values are set. The caller owns the connection and
 * transaction and must have the connection open before calling.
 */
namespace App.Data
{
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// Holds one catalog row; outside code can read but never change its values, because only
    /// LoadItems writes the fields.
    /// </summary>
    internal sealed class CatalogItem
    {
        private long id;

        /// <summary>
        /// Each nullable field below is null both when its column holds DBNull and when the stored
        /// value is not a boxed long, since the loader converts with as long?.
        /// </summary>
        private long? parentId = default(long?);

        private long? categoryId = default(long?);

        private long? supplierId = default(long?);

        private long? startId = default(long?);

        private long? endId = default(long?);

        private long? minValue = default(long?);

        private long? maxValue = default(long?);

        private long? total = default(long?);

        /// <summary>
        /// The text fields likewise become null for DBNull or for any value that is not a string.
        /// </summary>
        private string title;

        private string description;

        private string code;

        internal long Id
        {
            get
            {
                return this.id;
            }
        }

        internal long? ParentId
        {
            get
            {
                return this.parentId;
            }
        }

        internal long? CategoryId
        {
            get
            {
                return this.categoryId;
            }
        }

        internal long? SupplierId
        {
            get
            {
                return this.supplierId;
            }
        }

        internal long? StartId
        {
            get
            {
                return this.startId;
            }
        }

        internal long? EndId
        {
            get
            {
                return this.endId;
            }
        }

        internal long? MinValue
        {
            get
            {
                return this.minValue;
            }
        }

        internal long? MaxValue
        {
            get
            {
                return this.maxValue;
            }
        }

        internal long? Total
        {
            get
            {
                return this.total;
            }
        }

        internal string Title
        {
            get
            {
                return this.title;
            }
        }

        internal string Description
        {
            get
            {
                return this.description;
            }
        }

        internal string Code
        {
            get
            {
                return this.code;
            }
        }

        /// <summary>
        /// Returns a new dictionary, empty when the query yields no rows; the command and reader
        /// are disposed before returning, while the connection and transaction stay with the
        /// caller.
        /// </summary>
        internal static Dictionary<long, CatalogItem> LoadItems(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, CatalogItem> items = new Dictionary<long, CatalogItem>();
            using (var command = database.CreateCommand(StringTable.ReadString(19662), connection, transaction))
            {
                using var reader = command.ExecuteReader();
                // Column positions are looked up once, before the loop, so each row is read by
                // ordinal instead of by name.
                var idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                var parentIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                var categoryIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                var supplierIdOrdinal = reader.GetOrdinal(StringTable.ReadString(19715));
                var startIdOrdinal = reader.GetOrdinal(StringTable.ReadString(19746));
                var endIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17972));
                var minValueOrdinal = reader.GetOrdinal(StringTable.ReadString(20238));
                var maxValueOrdinal = reader.GetOrdinal(StringTable.ReadString(19759));
                var totalOrdinal = reader.GetOrdinal(StringTable.ReadString(19168));
                var titleOrdinal = reader.GetOrdinal(StringTable.ReadString(19245));
                var descriptionOrdinal = reader.GetOrdinal(StringTable.ReadString(18056));
                var codeOrdinal = reader.GetOrdinal(StringTable.ReadString(19264));
                // Each row gets a fresh item, so any field not assigned in the checks below keeps
                // its default: 0 for id and null for the rest.
                while (reader.Read())
                {
                    var item = new CatalogItem();
                    if (idOrdinal >= 0)
                    {
                        // The id is unboxed with a direct cast, so DBNull or a non-long value here
                        // throws InvalidCastException instead of becoming null as the other
                        // columns do.
                        item.id = (long)reader.GetValue(idOrdinal);
                    }

                    if (parentIdOrdinal >= 0)
                    {
                        // IsDBNull is tested first so a NULL column maps to null explicitly; for
                        // example a NULL parent gives null and a stored 42L gives 42.
                        item.parentId = reader.IsDBNull(parentIdOrdinal) ? null : reader.GetValue(parentIdOrdinal) as long?;
                    }

                    if (categoryIdOrdinal >= 0)
                    {
                        item.categoryId = reader.IsDBNull(categoryIdOrdinal) ? null : reader.GetValue(categoryIdOrdinal) as long?;
                    }

                    if (supplierIdOrdinal >= 0)
                    {
                        item.supplierId = reader.IsDBNull(supplierIdOrdinal) ? null : reader.GetValue(supplierIdOrdinal) as long?;
                    }

                    if (startIdOrdinal >= 0)
                    {
                        item.startId = reader.IsDBNull(startIdOrdinal) ? null : reader.GetValue(startIdOrdinal) as long?;
                    }

                    if (endIdOrdinal >= 0)
                    {
                        item.endId = reader.IsDBNull(endIdOrdinal) ? null : reader.GetValue(endIdOrdinal) as long?;
                    }

                    if (minValueOrdinal >= 0)
                    {
                        item.minValue = reader.IsDBNull(minValueOrdinal) ? null : reader.GetValue(minValueOrdinal) as long?;
                    }

                    if (maxValueOrdinal >= 0)
                    {
                        item.maxValue = reader.IsDBNull(maxValueOrdinal) ? null : reader.GetValue(maxValueOrdinal) as long?;
                    }

                    if (totalOrdinal >= 0)
                    {
                        item.total = reader.IsDBNull(totalOrdinal) ? null : reader.GetValue(totalOrdinal) as long?;
                    }

                    if (titleOrdinal >= 0)
                    {
                        item.title = reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string;
                    }

                    if (descriptionOrdinal >= 0)
                    {
                        item.description = reader.IsDBNull(descriptionOrdinal) ? null : reader.GetValue(descriptionOrdinal) as string;
                    }

                    if (codeOrdinal >= 0)
                    {
                        item.code = reader.IsDBNull(codeOrdinal) ? null : reader.GetValue(codeOrdinal) as string;
                    }

                    // The indexer overwrites on a duplicate id, so if two rows share id 7 the
                    // later row wins and the dictionary holds one entry fewer than the rows read.
                    items[item.id] = item;
                }
            }

            return items;
        }
    }
}
