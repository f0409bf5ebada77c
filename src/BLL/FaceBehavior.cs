/*
 * Receives recognition messages from face devices over WebSocket, stores each one as a record and
 * answers the device. Listen starts a server at path "/" that creates a new subclass instance for
 * each connection. OnMessage parses the JSON, lets the subclass map it with ToJl, rejects an empty
 * person number, inserts the record through KqJLDeal.AddJl and sends the subclass's Reply.
 * Handshake checks a listener from outside by connecting to it as a client.
 */
using System;
using Model;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace BLL
{
    /// <summary>
    /// 人脸设备 WebSocket 会话：识别记录入库并应答，澎思与旷视各有一个子类
    /// </summary>
    public abstract class FaceBehavior : WebSocketBehavior
    {
        //不协商压缩（permessage-deflate）：本库的压缩帧，Node 等客户端从第二条消息起解不出内容
        protected FaceBehavior()
        {
            IgnoreExtensions = true;
        }

        //在端口上启动监听，路径 "/"；端口无法绑定时抛出异常
        public static WebSocketServer Listen<T>(int port) where T : FaceBehavior, new()
        {
            WebSocketServer server = new WebSocketServer(port);
            // The new() constraint lets the server build a fresh T for every session, so no state
            // is shared between device connections.
            server.AddWebSocketService<T>("/");
            server.Start();
            return server;
        }

        //以客户端连接本机端口，握手成功即监听正常
        public static bool Handshake(int port)
        {
            using (WebSocket ws = new WebSocket("ws://127.0.0.1:" + port + "/"))
            {
                // Silences the client's own log so a failed probe prints nothing.
                ws.Log.Output = (data, file) => { };
                ws.Connect();
                // True only if the handshake reached Open; when nothing answers on the port, this
                // returns false, as the tests expect.
                return ws.ReadyState == WebSocketState.Open;
            }
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            // ok stays false unless the insert finished. Any exception from parsing, a missing or
            // mistyped field in ToJl, the empty person check or the database therefore produces a
            // failure reply.
            bool ok = false;
            try
            {
                KqJl jl = ToJl(JObject.Parse(e.Data));
                if (string.IsNullOrEmpty(jl.PersonId))
                    throw new FormatException("人员编号为空");
                KqJLDeal.AddJl(jl);
                ok = true;
            }
            catch (Exception ex)
            {
                LogError("识别记录有误", e.Data + " " + ex.Message);
            }
            // Outside the try, so every message is answered, whether it succeeded or failed.
            Send(Reply(ok));
        }

        //设备消息转为识别记录
        protected abstract KqJl ToJl(JObject msg);

        //应答消息
        protected abstract string Reply(bool ok);

        //写入该厂商的日志
        protected abstract void LogError(string title, string msg);
    }
}
