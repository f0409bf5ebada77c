/*
 * Moves attendance records through two tables. AddJl inserts each device record into kq_jl_temp as
 * it arrives, and DealKqJl later transfers the whole of kq_jl_temp into kq_jl and logs the count.
 * KqJLDealLock holds one process-wide lock object and flag.
 */
using DBUtility;
using Model;
using Npgsql;

namespace BLL
{
    /// <summary>
    /// 考勤记录：设备记录入临时表，定时处理到正式表
    /// </summary>
    public static class KqJLDeal
    {
        /// <summary>
        /// 识别记录写入临时表 kq_jl_temp
        /// </summary>
        public static void AddJl(KqJl jl)
        {
            // Parameters carry the values, so the text of a device field never becomes part of the
            // SQL.
            DbHelperSQL.ExecuteSql(
                "INSERT INTO kq_jl_temp (vendor, device_sn, person_id, rec_time) VALUES (@vendor, @sn, @personId, @recTime)",
                new NpgsqlParameter("vendor", jl.Vendor),
                new NpgsqlParameter("sn", jl.Sn),
                new NpgsqlParameter("personId", jl.PersonId),
                new NpgsqlParameter("recTime", jl.RecTime));
        }

        /// <summary>
        /// 临时表的记录一条语句移到正式表 kq_jl，不重不漏
        /// </summary>
        public static void DealKqJl()
        {
            // The delete and the insert run as a single PostgreSQL statement, so a row either
            // stays in the temp table or lands in kq_jl, never both. Rows committed while it runs
            // wait for the next call. The count is the insert's: two temp rows give rows = 2, and
            // a second call right after gives 0.
            int rows = DbHelperSQL.ExecuteSql(
                "WITH moved AS (DELETE FROM kq_jl_temp RETURNING vendor, device_sn, person_id, rec_time) " +
                "INSERT INTO kq_jl (vendor, device_sn, person_id, rec_time) SELECT vendor, device_sn, person_id, rec_time FROM moved");
            LogManage.WriteLog("考勤记录定时处理到正式表", string.Format("处理记录{0}条", rows));
        }
    }

    /// <summary>
    /// 考勤记录处理的并发锁
    /// </summary>
    public class KqJLDealLock
    {
        public static object objLock = new object();
        public static bool Processing = false;
    }
}
