using System;
using System.Collections.Generic;
using App.Data;
namespace App.Data {
    internal sealed class BlobEntry {
        private Int64 id;
        private byte[] payload;
        private Int64? startOffset = null;
        private Int64? endOffset = 0;
        private Int64? revision = 0;
        public BlobEntry() { }
        internal Int64 Id { get { return this.id; } }
        internal Int64? StartOffset { get { return this.startOffset; } }
        internal Int64? EndOffset { get { return this.endOffset; } }
        internal Int64? Revision { get { return this.revision; } }
        internal byte[] Payload { get { return this.payload; } }
        internal static Dictionary<Int64, BlobEntry> LoadBlobEntries(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            Dictionary<Int64, BlobEntry> result = new Dictionary<Int64, BlobEntry>();
            using (var command = connector.CreateCommand(StringTable.ReadString(9528), connection, transaction)) {
                using var reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(9583)); int startOffsetOrdinal = reader.GetOrdinal(StringTable.ReadString(9588)); int endOffsetOrdinal = reader.GetOrdinal(StringTable.ReadString(9603)); int revisionOrdinal = reader.GetOrdinal(StringTable.ReadString(9642)); int payloadOrdinal = reader.GetOrdinal(StringTable.ReadString(9673));
                while (reader.Read()) {
                    var entry = new BlobEntry();
                    if (idOrdinal >= 0) { entry.id = ((Int64)(reader.GetValue(idOrdinal))); }
                    if (startOffsetOrdinal >= 0) { entry.startOffset = (reader.IsDBNull(startOffsetOrdinal) ? (Int64?)null : reader.GetValue(startOffsetOrdinal) as Int64?); }
                    if (endOffsetOrdinal >= 0) { entry.endOffset = (reader.IsDBNull(endOffsetOrdinal) ? (Int64?)null : reader.GetValue(endOffsetOrdinal) as Int64?); }
                    if (revisionOrdinal >= 0) { entry.revision = (reader.IsDBNull(revisionOrdinal) ? (Int64?)null : reader.GetValue(revisionOrdinal) as Int64?); }
                    if (payloadOrdinal >= 0) { entry.payload = (reader.IsDBNull(payloadOrdinal) ? ((byte[])null) : reader.GetValue(payloadOrdinal) as byte[]); }
                    result[entry.id] = entry;
                }
            }
            return result;
        }
    }
}
