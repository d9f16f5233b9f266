using System;
using System.Collections.Generic;
using App.Data;
namespace App.Data {
    internal sealed class DocumentRecord3 {
        private Int64 id;
        private string title;
        private string author;
        private byte[] content;
        private Int64 createdTicks;
        private Int64 modifiedTicks;
        private string summary = "";
        private string keywords = "";
        public DocumentRecord3() { }
        internal Int64 Id { get { return this.id; } }
        internal string Summary { get { return this.summary; } }
        internal string Title { get { return this.title; } }
        internal string Keywords { get { return this.keywords; } }
        internal string Author { get { return this.author; } }
        internal byte[] Content { get { return this.content; } }
        internal Int64 CreatedTicks { get { return this.createdTicks; } }
        internal Int64 ModifiedTicks { get { return this.modifiedTicks; } }
        internal static Dictionary<Int64, DocumentRecord3> LoadDocuments(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            Dictionary<Int64, DocumentRecord3> result = new Dictionary<Int64, DocumentRecord3>();
            using (var command = connector.CreateCommand(StringTable.ReadString(9682), connection, transaction)) {
                using var reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(9733)); int summaryOrdinal = reader.GetOrdinal(StringTable.ReadString(9764)); int titleOrdinal = reader.GetOrdinal(StringTable.ReadString(9787)); int keywordsOrdinal = reader.GetOrdinal(StringTable.ReadString(9820)); int authorOrdinal = reader.GetOrdinal(StringTable.ReadString(9843)); int contentOrdinal = reader.GetOrdinal(StringTable.ReadString(9876)); int createdOrdinal = reader.GetOrdinal(StringTable.ReadString(9901)); int modifiedOrdinal = reader.GetOrdinal(StringTable.ReadString(9926));
                while (reader.Read()) {
                    var document = new DocumentRecord3();
                    if (idOrdinal >= 0) { document.id = ((Int64)(reader.GetValue(idOrdinal))); }
                    if (summaryOrdinal >= 0) { document.summary = (reader.IsDBNull(summaryOrdinal) ? null : reader.GetValue(summaryOrdinal) as string); }
                    if (titleOrdinal >= 0) { document.title = (reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string); }
                    if (keywordsOrdinal >= 0) { document.keywords = (reader.IsDBNull(keywordsOrdinal) ? null : reader.GetValue(keywordsOrdinal) as string); }
                    if (authorOrdinal >= 0) { document.author = (reader.IsDBNull(authorOrdinal) ? null : reader.GetValue(authorOrdinal) as string); }
                    if (contentOrdinal >= 0) { document.content = (reader.IsDBNull(contentOrdinal) ? ((byte[])null) : reader.GetValue(contentOrdinal) as byte[]); }
                    if (createdOrdinal >= 0) { document.createdTicks = ((Int64)(reader.GetValue(createdOrdinal))); }
                    if (modifiedOrdinal >= 0) { document.modifiedTicks = ((Int64)(reader.GetValue(modifiedOrdinal))); }
                    result[document.id] = document;
                }
            }
            return result;
        }
    }
}
