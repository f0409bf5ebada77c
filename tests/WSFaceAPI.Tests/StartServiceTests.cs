/*
 * Exercises the service's lifecycle hooks. OnStart must bring both listeners up, and
 * ClientListening must report a port nobody answers on. OnStop must stop the current servers
 * without killing a process that shares the service's name. The log timer handler must rotate the
 * program folder's Log directory whatever the current directory is.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using WebSocketSharp.Server;
using Xunit;

namespace WSFaceAPI.Tests
{
    public class StartServiceTests
    {
        [Fact]
        public void OnStartBringsBothListenersUp()
        {
            // StartListeners itself asserts that both handshakes succeed within 20 seconds.
            Support.StartListeners();
        }

        [Fact]
        public void ClientListeningIsFalseWhenNothingAnswers()
        {
            int saved = BLL.Pensees.WSService.port;
            // Points the static port at a port nobody listens on. It is restored afterwards
            // because other tests connect through it.
            BLL.Pensees.WSService.port = Support.FreePort();
            try
            {
                Assert.False(BLL.Pensees.WSService.ClientListening());
            }
            finally
            {
                BLL.Pensees.WSService.port = saved;
            }
        }

        [Fact]
        public void OnStopStopsListenersAndKillsNoProcess()
        {
            //另一个名为 WSFaceAPI 的进程（如调试窗口）
            string exe = Path.Combine(Path.GetTempPath(), "WSFaceAPI");
            // Copying the sleep binary gives a process named WSFaceAPI that lives for 60 seconds;
            // this step needs a Unix system.
            File.Copy("/bin/sleep", exe, true);
            Process other = Process.Start(exe, "60");
            // The shared servers are saved and swapped for fresh ones on free ports, so OnStop
            // stops only these. The originals are put back in finally.
            WebSocketServer pensees = BLL.Pensees.WSService.server, megVii = BLL.MegVii.WSService.server;
            BLL.Pensees.WSService.server = BLL.FaceBehavior.Listen<BLL.Pensees.PenseesBehavior>(Support.FreePort());
            BLL.MegVii.WSService.server = BLL.FaceBehavior.Listen<BLL.MegVii.MegViiBehavior>(Support.FreePort());
            WebSocketServer[] stopping = { BLL.Pensees.WSService.server, BLL.MegVii.WSService.server };
            try
            {
                // OnStop is non-public, so reflection calls it on a new Service1.
                typeof(Service1).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new Service1(), null);
                // WaitForExit(1000) returning false means the same-named process is still running
                // after one second.
                Assert.False(other.WaitForExit(1000));
                Assert.All(stopping, server => Assert.False(server.IsListening));
            }
            finally
            {
                BLL.Pensees.WSService.server = pensees;
                BLL.MegVii.WSService.server = megVii;
                if (!other.HasExited)
                    other.Kill();
            }
        }

        [Fact]
        public void MinuteTaskBacksUpEarlierLogsInProgramFolder()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            string backup = Path.Combine(log, "Backup");
            Directory.CreateDirectory(backup);
            // A GUID in each name keeps these files apart from real logs and from other runs.
            string name = Guid.NewGuid().ToString("N");
            string today = Path.Combine(log, name + "_today.log");
            string earlier = Path.Combine(log, name + "_earlier.log");
            string old = Path.Combine(backup, name + "_old.log");
            string recent = Path.Combine(backup, name + "_recent.log");
            foreach (string file in new[] { today, earlier, old, recent })
                File.WriteAllText(file, "");
            // earlier is dated yesterday, before today, so it must move. old, at 31 days, is past
            // the 30-day cut and must be deleted. recent, at 29 days, must stay.
            File.SetLastWriteTime(earlier, DateTime.Now.AddDays(-1));
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-31));
            File.SetLastWriteTime(recent, DateTime.Now.AddDays(-29));

            //服务的当前目录不是程序目录（Windows 下为 System32）
            string current = Directory.GetCurrentDirectory();
            // A current directory other than the program folder shows that the handler finds Log
            // from the program folder.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                // The handler is static and non-public, and is invoked with a null sender and null
                // arguments.
                typeof(StartService).GetMethod("OnSysLogEvent", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { null, null });
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }

            // today was written just now, so it is not before midnight today and must stay in Log.
            Assert.True(File.Exists(today));
            Assert.False(File.Exists(earlier));
            Assert.True(File.Exists(Path.Combine(backup, name + "_earlier.log")));
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
        }
    }
}
