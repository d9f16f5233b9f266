/*
 * Reads category rows through a command from the database helper and turns each row into a
 * Category, keyed by its id. Fields are set only inside LoadCategories and are exposed through
 * read-only properties.
 */
namespace App.Data
{
    using System.Collections.Generic;
    using System.Data.Common;

    internal sealed class Category
    {
        private long id;

        private string name;

        private long? parentId = default(long?);

        private long? groupId = default(long?);

        internal long Id
        {
            get
            {
                return this.id;
            }
        }

        internal string Name
        {
            get
            {
                return this.name;
            }
        }

        internal long? ParentId
        {
            get
            {
                return this.parentId;
            }
        }

        internal long? GroupId
        {
            get
            {
                return this.groupId;
            }
        }

        /// <summary>
        /// The connection and optional transaction go to the command, so the read can run inside a
        /// caller's transaction; this method never opens or closes the connection.
        /// </summary>
        internal static Dictionary<long, Category> LoadCategories(Database2 database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, Category> categories = new Dictionary<long, Category>();
            using (var command = database.CreateCommand(StringTable.ReadString(19570), connection, transaction))
            {
                using var reader = command.ExecuteReader();
                var idOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                var nameOrdinal = reader.GetOrdinal(StringTable.ReadString(19623));
                var parentIdOrdinal = reader.GetOrdinal(StringTable.ReadString(19636));
                var groupIdOrdinal = reader.GetOrdinal(StringTable.ReadString(19651));
                while (reader.Read())
                {
                    var category = new Category();
                    // A negative ordinal skips the column, leaving the field at its default: id 0,
                    // name and ids null.
                    if (idOrdinal >= 0)
                    {
                        // The direct cast needs a boxed long; any other stored type throws
                        // InvalidCastException.
                        category.id = (long)reader.GetValue(idOrdinal);
                    }

                    if (nameOrdinal >= 0)
                    {
                        category.name = reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as string;
                    }

                    if (parentIdOrdinal >= 0)
                    {
                        // With as, a non-null value that is not a boxed long becomes null instead
                        // of throwing.
                        category.parentId = reader.IsDBNull(parentIdOrdinal) ? null : reader.GetValue(parentIdOrdinal) as long?;
                    }

                    if (groupIdOrdinal >= 0)
                    {
                        category.groupId = reader.IsDBNull(groupIdOrdinal) ? null : reader.GetValue(groupIdOrdinal) as long?;
                    }

                    // The indexer overwrites, so a repeated id keeps the last row read; with the
                    // id column skipped, every row shares key 0 and only the last remains.
                    categories[category.id] = category;
                }
            }

            return categories;
        }
    }
}
