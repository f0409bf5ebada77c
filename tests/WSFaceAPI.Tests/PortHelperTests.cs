/*
 * Checks PortHelper with real sockets. A listener shows as in use, a child process holding a port
 * is killed and the port freed, and a free port yields an error message.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using BLL;
using Xunit;

namespace WSFaceAPI.Tests
{
    public class PortHelperTests
    {
        [Fact]
        public void PortInUseWhileListenerHoldsPort()
        {
            // Port 0 lets the OS pick a free port; LocalEndpoint gives the one it chose.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Assert.True(new PortHelper().portInUse(((IPEndPoint)listener.LocalEndpoint).Port));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void KillApplicationEndsTheProcessThatHoldsThePort()
        {
            int port = Support.FreePort();
            // A separate python3 process binds the port and sleeps 60 seconds, so netstat reports
            // a process other than the test as the owner.
            Process child = Process.Start(new ProcessStartInfo("python3",
                "-c \"import socket,time; s=socket.socket(); s.bind(('127.0.0.1'," + port + ")); s.listen(); time.sleep(60)\"")
            { UseShellExecute = false });
            try
            {
                PortHelper portHelper = new PortHelper();
                // Waits up to 10 seconds for the child to start listening.
                Assert.True(Support.WaitFor(() => portHelper.portInUse(port), 10000));
                string msg = "";
                portHelper.KillApplication(port, ref msg);
                Assert.Equal("", msg);
                Assert.True(child.WaitForExit(5000));
                // Binding the same port again proves it was released.
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
            }
            finally
            {
                // Ends the child if the kill did not.
                if (!child.HasExited)
                    child.Kill();
            }
        }

        [Fact]
        public void KillApplicationOnFreePortFillsMsg()
        {
            string msg = "";
            new PortHelper().KillApplication(Support.FreePort(), ref msg);
            Assert.NotEqual("", msg);
        }
    }
}
