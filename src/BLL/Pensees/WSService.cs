/*
 * Sets up the WebSocket listener for devices that send cmd/sn/personId/time JSON. WSService holds
 * the port and the running server, which MacTime broadcasts through. The behavior subclass
 * supplies FaceBehavior with the field mapping, the reply format and the WS_ log series.
 */
using System;
using System.Configuration;
using System.Globalization;
using Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace BLL.Pensees
{
    /// <summary>
    /// 澎思设备 WebSocket 监听
    /// </summary>
    public class WSService
    {
        /// <summary>
        /// Read when the class is first used. An absent setting gives 9001; a non-numeric one makes
        /// int.Parse throw during type initialisation. Tests overwrite this value.
        /// </summary>
        public static int port = ConfigurationManager.AppSettings["PenseesPort"] == null ?
           9001 : int.Parse(ConfigurationManager.AppSettings["PenseesPort"].ToString());
        public static WebSocketServer server;

        public static void StartListening()
        {
            // If Listen throws because the port cannot be bound, server keeps its previous value.
            server = FaceBehavior.Listen<PenseesBehavior>(port);
        }

        public static bool ClientListening()
        {
            return FaceBehavior.Handshake(port);
        }
    }

    //{"cmd":"face","sn":"P001","personId":"1001","time":"2026-12-13 08:00:00"}
    public class PenseesBehavior : FaceBehavior
    {
        protected override KqJl ToJl(JObject msg)
        {
            // time must match yyyy-MM-dd HH:mm:ss exactly, or ParseExact throws. The result
            // carries no time zone and is stored as the device's wall time. An empty or missing
            // personId is rejected later in OnMessage.
            return new KqJl
            {
                Vendor = "Pensees",
                Sn = (string)msg["sn"],
                PersonId = (string)msg["personId"],
                RecTime = DateTime.ParseExact((string)msg["time"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            };
        }

        protected override string Reply(bool ok)
        {
            // code 0 means stored and 1 means refused; for example, a record with an empty
            // personId gets {"cmd":"face","code":1}.
            return JsonConvert.SerializeObject(new { cmd = "face", code = ok ? 0 : 1 });
        }

        protected override void LogError(string title, string msg)
        {
            LogManage.WriteLogWS("澎思" + title, msg);
        }
    }

    /// <summary>
    /// 澎思监听启动的并发锁
    /// </summary>
    public class PenseesLock
    {
        public static object objLock = new object();
        public static bool Processing = false;
    }
}
