/*
 * Appends timestamped lines to per-day log files under the program folder's Log directory, with
 * one file series per prefix. BackupLog rotates them by moving every file not written today into
 * Log/Backup and deleting backups older than 30 days. The writers and the move step share
 * writeLock, so a file is never moved in the middle of an append.
 */
using System;
using System.IO;

namespace BLL
{
    /// <summary>
    /// 日志：每天一个文件，写在程序目录的 Log 下
    /// </summary>
    public static class LogManage
    {
        private static readonly object writeLock = new object();

        //服务日志 Log/yyyyMMdd.log
        public static void WriteLog(string title, string msg)
        {
            Write("", title, msg);
        }

        //澎思监听日志 Log/WS_yyyyMMdd.log
        public static void WriteLogWS(string title, string msg)
        {
            Write("WS_", title, msg);
        }

        //旷视监听日志 Log/KS_yyyyMMdd.log
        public static void WriteLogKS(string title, string msg)
        {
            Write("KS_", title, msg);
        }

        private static void Write(string prefix, string title, string msg)
        {
            // Read once so the date in the file name and the line's timestamp agree, even across
            // midnight.
            DateTime now = DateTime.Now;
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            // Serialises appends from parallel threads so lines do not interleave and opening the
            // file does not collide.
            lock (writeLock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, prefix + now.ToString("yyyyMMdd") + ".log"),
                    now.ToString("yyyy-MM-dd HH:mm:ss") + " 【" + title + "】" + msg + Environment.NewLine);
            }
        }

        /// <summary>
        /// 日志备份清除：往日的日志移到 Log/Backup，删除 30 天前的备份
        /// </summary>
        public static void BackupLog(string startPath)
        {
            string dir = Path.Combine(startPath, "Log");
            if (!Directory.Exists(dir))
                return;
            string backup = Path.Combine(dir, "Backup");
            Directory.CreateDirectory(backup);
            lock (writeLock)
            {
                // GetFiles lists only files directly in Log, so the Backup folder and its contents
                // are left alone here.
                foreach (string file in Directory.GetFiles(dir))
                {
                    // Only files last written before midnight today move; a file appended to today
                    // stays for the current writers.
                    if (File.GetLastWriteTime(file) >= DateTime.Today)
                        continue;
                    File.Move(file, Path.Combine(backup, Path.GetFileName(file)));
                }
            }
            // Runs outside the lock because Write never touches Backup. A backup written 31 days
            // ago is deleted; one written 29 days ago stays.
            foreach (string file in Directory.GetFiles(backup))
            {
                if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-30))
                    File.Delete(file);
            }
        }
    }

    /// <summary>
    /// 日志备份任务的并发锁
    /// </summary>
    public class LogManageLock
    {
        public static object objLock = new object();
        public static bool Processing = false;
    }
}
