using System;
using System.Collections.Generic;
using App.Data;
namespace App.Data {
    internal sealed class ItemRecord2 {
        private Int64 id;
        private string description;
        private byte[] content;
        private Int64 createdTicks;
        private Int64 modifiedTicks;
        private string title = "";
        public ItemRecord2() { }
        internal Int64 Id { get { return this.id; } }
        internal string Title { get { return this.title; } }
        internal string Description { get { return this.description; } }
        internal byte[] Content { get { return this.content; } }
        internal Int64 CreatedTicks { get { return this.createdTicks; } }
        internal Int64 ModifiedTicks { get { return this.modifiedTicks; } }
        internal static Dictionary<Int64, ItemRecord2> LoadItems(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            Dictionary<Int64, ItemRecord2> result = new Dictionary<Int64, ItemRecord2>();
            using (var command = connector.CreateCommand(StringTable.ReadString(10158), connection, transaction)) {
                using var reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(10203)); int titleOrdinal = reader.GetOrdinal(StringTable.ReadString(10228)); int descriptionOrdinal = reader.GetOrdinal(StringTable.ReadString(10245)); int contentOrdinal = reader.GetOrdinal(StringTable.ReadString(9876)); int createdOrdinal = reader.GetOrdinal(StringTable.ReadString(9901)); int modifiedOrdinal = reader.GetOrdinal(StringTable.ReadString(9926));
                while (reader.Read()) {
                    var item = new ItemRecord2();
                    if (idOrdinal >= 0) { item.id = ((Int64)(reader.GetValue(idOrdinal))); }
                    if (titleOrdinal >= 0) { item.title = (reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string); }
                    if (descriptionOrdinal >= 0) { item.description = (reader.IsDBNull(descriptionOrdinal) ? null : reader.GetValue(descriptionOrdinal) as string); }
                    if (contentOrdinal >= 0) { item.content = (reader.IsDBNull(contentOrdinal) ? ((byte[])null) : reader.GetValue(contentOrdinal) as byte[]); }
                    if (createdOrdinal >= 0) { item.createdTicks = ((Int64)(reader.GetValue(createdOrdinal))); }
                    if (modifiedOrdinal >= 0) { item.modifiedTicks = ((Int64)(reader.GetValue(modifiedOrdinal))); }
                    result[item.id] = item;
                }
            }
            return result;
        }
    }
}
