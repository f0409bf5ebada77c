/*
 * Shared test helpers. StartListeners starts the service once and waits for both listeners, and
 * WaitFor polls a condition. FreePort picks an unused port, and Count runs a scalar count query.
 * Device is a WebSocket client that queues every message the server sends, so a test can take them
 * one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Npgsql;
using WebSocketSharp;
using WSFaceAPI;
using Xunit;

// 监听是静态的，测试不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WSFaceAPI.Tests
{
    static class Support
    {
        private static bool started;

        //按程序自身的方式启动一次（StartService.OnStart），等两个监听都正常
        public static void StartListeners()
        {
            if (!started)
            {
                // Set before OnStart, so later calls skip starting and only wait for the
                // handshakes.
                started = true;
                StartService.OnStart();
            }
            // Both listeners must answer a handshake within 20 seconds, or the test fails with
            // this message.
            Assert.True(WaitFor(() => BLL.Pensees.WSService.ClientListening() && BLL.MegVii.WSService.ClientListening(), 20000),
                "监听未启动");
        }

        public static bool WaitFor(Func<bool> condition, int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked first, so one that is already true returns at once.
            // Otherwise it is retried every 200 ms until ms have elapsed, about 50 tries for
            // 10000.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms)
                    return false;
                Thread.Sleep(200);
            }
            return true;
        }

        //一个当前空闲的端口（StartService 不会绑定）
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping releases the port so the caller can bind it.
            listener.Stop();
            return port;
        }

        public static long Count(string sql, params NpgsqlParameter[] ps)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(ps);
                conn.Open();
                // count(*) is bigint in PostgreSQL, hence the cast to long.
                return (long)cmd.ExecuteScalar();
            }
        }
    }

    //测试用设备：连接监听，收下服务端发来的每条消息
    class Device : IDisposable
    {
        private readonly WebSocket ws;
        /// <summary>
        /// Filled by the socket's receive thread and drained by Next; the blocking collection makes
        /// that hand-off across threads wait correctly.
        /// </summary>
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();

        public Device(int port)
        {
            ws = new WebSocket("ws://127.0.0.1:" + port + "/");
            ws.OnMessage += (s, e) => received.Add(e.Data);
            ws.Connect();
        }

        public string Send(string json)
        {
            ws.Send(json);
            // Takes the next queued message as the reply, so an earlier message left unread would
            // be returned instead.
            return Next();
        }

        public string Next()
        {
            string msg;
            // Waits up to 5 seconds; if the queue is still empty, the test fails.
            Assert.True(received.TryTake(out msg, 5000), "设备未收到消息");
            return msg;
        }

        public void Dispose()
        {
            ws.Close();
        }
    }
}
