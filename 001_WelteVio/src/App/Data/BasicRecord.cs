using System;

namespace App.Data
{
        internal sealed class BasicRecord
        {
            #region Variables 
            private Int64 recordId;
            private Nullable<Int64> firstMeasure = default(Nullable<Int64>);
            private Nullable<Int64> secondMeasure = default(Nullable<Int64>);
            private Nullable<Int64> thirdMeasure = default(Nullable<Int64>);
            private Nullable<Int64> fourthMeasure = default(Nullable<Int64>);

            #endregion

            #region Properties

            /// <summary>
            /// RecordId stores the value of the key database column.
            /// </summary>
            internal Int64 RecordId
            {
                    get
                    {
                            return recordId;
                    }
            }
            internal Nullable<Int64> FirstMeasure
            {
                    get
                    {
                            return firstMeasure;
                    }
            }
            internal Nullable<Int64> SecondMeasure
            {
                    get
                    {
                            return secondMeasure;
                    }
            }
            internal Nullable<Int64> ThirdMeasure
            {
                    get
                    {
                            return thirdMeasure;
                    }
            }
            internal Nullable<Int64> FourthMeasure
            {
                    get
                    {
                            return fourthMeasure;
                    }
            }

            #endregion

            #region Public static methods

            internal static System.Collections.Generic.Dictionary<Int64, BasicRecord> LoadAll(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
            {
                    System.Collections.Generic.Dictionary<Int64, BasicRecord> result = new System.Collections.Generic.Dictionary<Int64, BasicRecord>();
                    using (System.Data.Common.DbCommand command  = database.CreateCommand(StringTable.ReadString(18341), connection, transaction))
                    {
                            using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                            int recordIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                            int firstOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                            int secondOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                            int thirdOrdinal = reader.GetOrdinal(StringTable.ReadString(18241));
                            int fourthOrdinal = reader.GetOrdinal(StringTable.ReadString(18390));
                            while (reader.Read())
                            {
                                    BasicRecord record = new BasicRecord();
                                    if (recordIdOrdinal >= 0)
                                    {
                                            record.recordId = (Int64)reader.GetValue(recordIdOrdinal);
                                    }
                                    if (firstOrdinal >= 0)
                                    {
                                            record.firstMeasure = reader.IsDBNull(firstOrdinal) ? null : reader.GetValue(firstOrdinal) as Nullable<Int64>;
                                    }
                                    if (secondOrdinal >= 0)
                                    {
                                            record.secondMeasure = reader.IsDBNull(secondOrdinal) ? null : reader.GetValue(secondOrdinal) as Nullable<Int64>;
                                    }
                                    if (thirdOrdinal >= 0)
                                    {
                                            record.thirdMeasure = reader.IsDBNull(thirdOrdinal) ? null : reader.GetValue(thirdOrdinal) as Nullable<Int64>;
                                    }
                                    if (fourthOrdinal >= 0)
                                    {
                                            record.fourthMeasure = reader.IsDBNull(fourthOrdinal) ? null : reader.GetValue(fourthOrdinal) as Nullable<Int64>;
                                    }
                                    result[record.recordId] = record;
                            }
                    }
                    return result;
            }

            #endregion
        }
}
