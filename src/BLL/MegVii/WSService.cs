/*
 * Sets up the WebSocket listener for devices that send type/deviceId/userId/timestamp JSON.
 * WSService holds the port and the running server, which MacTime broadcasts through. The behavior
 * subclass supplies FaceBehavior with the field mapping, the reply format and the KS_ log series.
 */
using System;
using System.Configuration;
using Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace BLL.MegVii
{
    /// <summary>
    /// 旷视设备 WebSocket 监听
    /// </summary>
    public class WSService
    {
        /// <summary>
        /// Read when the class is first used. An absent setting gives 9002; a non-numeric one makes
        /// int.Parse throw during type initialisation. Tests overwrite this value.
        /// </summary>
        public static int port = ConfigurationManager.AppSettings["MegViiPort"] == null ?
           9002 : int.Parse(ConfigurationManager.AppSettings["MegViiPort"].ToString());
        public static WebSocketServer server;

        public static void StartListening()
        {
            // If Listen throws because the port cannot be bound, server keeps its previous value.
            server = FaceBehavior.Listen<MegViiBehavior>(port);
        }

        public static bool ClientListening()
        {
            return FaceBehavior.Handshake(port);
        }
    }

    //{"type":"recognize","deviceId":"M001","userId":"1001","timestamp":1765612800}
    public class MegViiBehavior : FaceBehavior
    {
        protected override KqJl ToJl(JObject msg)
        {
            // A missing userId casts to null and is refused in OnMessage. A missing or non-numeric
            // timestamp throws, which also leads to a failure reply. The Unix seconds become the
            // server's local wall time.
            return new KqJl
            {
                Vendor = "MegVii",
                Sn = (string)msg["deviceId"],
                PersonId = (string)msg["userId"],
                RecTime = DateTimeOffset.FromUnixTimeSeconds((long)msg["timestamp"]).LocalDateTime
            };
        }

        protected override string Reply(bool ok)
        {
            // Sent for every message: ok after a stored record, fail otherwise. Properties
            // serialise in the order declared, which the tests compare exactly.
            return JsonConvert.SerializeObject(new { type = "recognize", result = ok ? "ok" : "fail" });
        }

        protected override void LogError(string title, string msg)
        {
            LogManage.WriteLogKS("旷视" + title, msg);
        }
    }

    /// <summary>
    /// 旷视监听启动的并发锁
    /// </summary>
    public class MegViiLock
    {
        public static object objLock = new object();
        public static bool Processing = false;
    }
}
