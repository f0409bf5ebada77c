/*
 * Connects a test device to each listener, triggers a time push and checks that each device
 * receives the time in its own format.
 */
using System;
using System.Globalization;
using System.Threading;
using BLL;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WSFaceAPI.Tests
{
    public class MacTimeTests
    {
        [Fact]
        public void ConnectedDevicesReceiveTheTime()
        {
            Support.StartListeners();
            // Each Device connects in its constructor and closes when disposed at the end of the
            // using block.
            using (Device pensees = new Device(BLL.Pensees.WSService.port))
            using (Device megvii = new Device(BLL.MegVii.WSService.port))
            {
                //握手完成后服务端才登记会话
                Thread.Sleep(500);
                MacTime.UpdateConTime();

                // The push is the first message this device receives, since the device sends
                // nothing itself.
                JObject p = JObject.Parse(pensees.Next());
                Assert.Equal("time", (string)p["cmd"]);
                DateTime time = DateTime.ParseExact((string)p["time"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // A one-minute window on each side absorbs the delay between the push and the
                // check; the Unix check below allows 60 seconds in the same way.
                Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

                JObject m = JObject.Parse(megvii.Next());
                Assert.Equal("time", (string)m["type"]);
                long now = DateTimeOffset.Now.ToUnixTimeSeconds();
                Assert.InRange((long)m["timestamp"], now - 60, now + 60);
            }
        }
    }
}
