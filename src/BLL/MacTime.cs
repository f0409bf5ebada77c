/*
 * Broadcasts the current time to every device connected to either listener, each in its own
 * message format.
 */
using System;
using Newtonsoft.Json;
using WebSocketSharp.Server;

namespace BLL
{
    /// <summary>
    /// 设备时间更新：向已连接的设备推送当前时间
    /// </summary>
    public static class MacTime
    {
        public static void UpdateConTime()
        {
            // One reading serves both pushes. The cmd-style listener gets a local yyyy-MM-dd
            // HH:mm:ss string, and the type-style listener gets Unix seconds, which DateTimeOffset
            // derives from the local offset.
            DateTime now = DateTime.Now;
            Push(Pensees.WSService.server, JsonConvert.SerializeObject(new { cmd = "time", time = now.ToString("yyyy-MM-dd HH:mm:ss") }));
            Push(MegVii.WSService.server, JsonConvert.SerializeObject(new { type = "time", timestamp = new DateTimeOffset(now).ToUnixTimeSeconds() }));
        }

        //未运行的监听跳过
        private static void Push(WebSocketServer server, string msg)
        {
            if (server != null && server.IsListening)
                server.WebSocketServices["/"].Sessions.Broadcast(msg);
        }
    }
}
