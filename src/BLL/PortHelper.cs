/*
 * Reports whether a TCP port has a listener and ends the processes that hold one. KillApplication
 * runs netstat, parses its text for listening lines on the port, collects their PIDs and kills
 * each, reporting problems through msg. A port with no parsable owner leaves msg set to a
 * not-found message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;

namespace BLL
{
    /// <summary>
    /// 端口占用检查，结束占用端口的进程
    /// </summary>
    public class PortHelper
    {
        /// <summary>
        /// 端口是否有TCP监听
        /// </summary>
        public bool portInUse(int port)
        {
            // Matches the port on any local address, IPv4 or IPv6.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(ep => ep.Port == port);
        }

        /// <summary>
        /// 用 netstat 找到监听该端口的进程并结束；成功时 msg 为空，否则为错误说明
        /// </summary>
        public void KillApplication(int port, ref string msg)
        {
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            // Both -ano on Windows and -anp elsewhere put the owning process in the last column.
            ProcessStartInfo psi = new ProcessStartInfo("netstat", windows ? "-ano" : "-anp")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            string output;
            using (Process netstat = Process.Start(psi))
            {
                // Output is read to the end before waiting, because waiting first can block while
                // the output pipe is full.
                output = netstat.StandardOutput.ReadToEnd();
                netstat.WaitForExit();
            }
            //本地地址以 :端口 结尾且处于监听状态的行，PID 为最后一列（Linux 下为 PID/程序名）
            HashSet<int> pids = new HashSet<int>();
            foreach (string line in output.Split('\n'))
            {
                string[] cols = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                int pid;
                if (line.Contains("LISTEN") && cols.Any(c => c.EndsWith(":" + port))
                    && int.TryParse(cols[cols.Length - 1].Split('/')[0], out pid))
                    pids.Add(pid);
            }
            if (pids.Count == 0)
            {
                msg = string.Format("端口{0}未找到占用的进程", port);
                return;
            }
            foreach (int pid in pids)
            {
                try
                {
                    Process.GetProcessById(pid).Kill();
                }
                catch (Exception ex)
                {
                    // Failures are appended and the loop moves on to the other PIDs. When every
                    // kill succeeds msg is untouched, so an empty msg passed in stays empty.
                    msg += string.Format("结束占用端口{0}的进程{1}失败：{2}", port, pid, ex.Message);
                }
            }
        }
    }
}
