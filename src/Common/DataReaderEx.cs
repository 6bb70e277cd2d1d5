using System;
using System.Data.SqlClient;

namespace AccompanyPC.Common
{
    /// <summary>
    /// SqlDataReader 컬럼을 이름으로 읽는 확장 메서드. 컬럼은 해당 SQL 형식이어야 하며 NULL이면 예외가 난다.
    /// </summary>
    public static class DataReaderEx
    {
        /// <summary>
        /// An unknown column name throws from GetOrdinal. The typed getters do no conversion, so a
        /// smallint column needs GetInt16 rather than GetInt32.
        /// </summary>
        public static int GetInt32(this SqlDataReader reader, string name) => reader.GetInt32(reader.GetOrdinal(name));

        public static short GetInt16(this SqlDataReader reader, string name) => reader.GetInt16(reader.GetOrdinal(name));

        public static string GetString(this SqlDataReader reader, string name) => reader.GetString(reader.GetOrdinal(name));

        public static bool GetBoolean(this SqlDataReader reader, string name) => reader.GetBoolean(reader.GetOrdinal(name));

        /// <summary>
        /// GetFloat fits a SQL real column; a float column needs GetDouble.
        /// </summary>
        public static float GetFloat(this SqlDataReader reader, string name) => reader.GetFloat(reader.GetOrdinal(name));

        public static double GetDouble(this SqlDataReader reader, string name) => reader.GetDouble(reader.GetOrdinal(name));

        public static DateTime GetDateTime(this SqlDataReader reader, string name) => reader.GetDateTime(reader.GetOrdinal(name));
    }
}
