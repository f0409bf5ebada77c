/*
 * Writes many lines from parallel threads and checks that each line lands in today's file of its
 * own series.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BLL;
using Xunit;

namespace WSFaceAPI.Tests
{
    public class LogManageTests
    {
        private static string Today(string prefix)
        {
            // Reads the file named for today's date with the given prefix, the same way
            // LogManage.Write builds the name.
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", prefix + DateTime.Now.ToString("yyyyMMdd") + ".log"));
        }

        [Fact]
        public void EachLogLandsInTodaysOwnFileFromManyThreads()
        {
            string mark = Guid.NewGuid().ToString("N");
            // 20 iterations times three writers give 60 concurrent appends. mark separates this
            // run's lines from older lines in the same files.
            Parallel.For(0, 20, i =>
            {
                LogManage.WriteLog("测试", mark + "服务" + i);
                LogManage.WriteLogWS("测试", mark + "澎思" + i);
                LogManage.WriteLogKS("测试", mark + "旷视" + i);
            });
            for (int i = 0; i < 20; i++)
            {
                Assert.Contains(mark + "服务" + i, Today(""));
                Assert.Contains(mark + "澎思" + i, Today("WS_"));
                Assert.Contains(mark + "旷视" + i, Today("KS_"));
            }
            // Lines of the WS_ series must not appear in the plain service log.
            Assert.DoesNotContain(mark + "澎思", Today(""));
        }
    }
}
