/*
 * Runs one parameterised SQL command against PostgreSQL on a new connection per call and returns
 * the number of affected rows.
 */
using System.Configuration;
using Npgsql;

namespace DBUtility
{
    /// <summary>
    /// 数据库访问（PostgreSQL），连接串取自配置 ConnectionString
    /// </summary>
    public static class DbHelperSQL
    {
        /// <summary>
        /// Read on first use of the class; a missing ConnectionString entry fails at that point as
        /// a type initialisation error.
        /// </summary>
        private static readonly string connectionString = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;

        /// <summary>
        /// 执行带参数的SQL语句，返回影响的行数
        /// </summary>
        public static int ExecuteSql(string sql, params NpgsqlParameter[] ps)
        {
            // The connection and command are disposed on return or on an exception, so nothing
            // stays open between calls; reuse is left to Npgsql's pooling.
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(ps);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
