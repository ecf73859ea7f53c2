/*
 * Tests a TCP server and a forwarder of the common library over loopback. A shared helper starts
 * an echo server that sends back each received block and signals a wait handle when a client
 * disconnects. Exchange sends text and reads the same number of bytes back. The forwarder test
 * puts the forwarder between the client and an echo server, so the echoed reply has gone both ways
 * through it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dralevio.Common.Net;
using Xunit;

namespace Tests
{
    public class NetTests
    {
        // an echo server on a free loopback port; reports each disconnect
        private static TcpListenerEx StartEchoServer(ManualResetEvent ak_Disconnected)
        {
            // Port 0 lets the system pick a free port, which the tests read from LocalEndpoint.
            var lk_Server = new TcpListenerEx(IPAddress.Loopback, 0);
            lk_Server.DataReceived += state =>
            {
                // Copies only the bytes of the last receive before sending them back.
                var lk_Copy = new byte[state.LastOpByteCount];
                Array.Copy(state.Buffer, lk_Copy, lk_Copy.Length);
                lk_Server.StartSend(state.Socket, new List<ArraySegment<byte>> { new ArraySegment<byte>(lk_Copy) }, null);
            };
            lk_Server.ClientDisconnecting += (state, error) => ak_Disconnected.Set();
            lk_Server.Start();
            return lk_Server;
        }

        private static string Exchange(int ai_Port, string as_Text)
        {
            using (var lk_Client = new TcpClient())
            {
                lk_Client.Connect(IPAddress.Loopback, ai_Port);
                // A stalled read throws after five seconds instead of hanging the test.
                lk_Client.ReceiveTimeout = 5000;
                NetworkStream lk_Stream = lk_Client.GetStream();
                byte[] lk_Data = Encoding.ASCII.GetBytes(as_Text);
                lk_Stream.Write(lk_Data, 0, lk_Data.Length);
                var lk_Reply = new byte[lk_Data.Length];
                int li_Read = 0;
                // A stream read can return fewer bytes than asked, so it loops until the reply is
                // as long as what was sent.
                while (li_Read < lk_Reply.Length)
                    li_Read += lk_Stream.Read(lk_Reply, li_Read, lk_Reply.Length - li_Read);
                return Encoding.ASCII.GetString(lk_Reply);
            }
        }

        [Fact]
        public void TcpServer_EchoesAndStopsCleanly()
        {
            var lk_Disconnected = new ManualResetEvent(false);
            TcpListenerEx lk_Server = StartEchoServer(lk_Disconnected);
            SocketOpInfo lk_Peer = null;
            // A second disconnect handler keeps the connection state so its socket can be checked
            // afterwards.
            lk_Server.ClientDisconnecting += (state, error) => lk_Peer = state;
            Assert.Equal("hello", Exchange(((IPEndPoint)lk_Server.LocalEndpoint).Port, "hello"));
            Assert.True(lk_Disconnected.WaitOne(5000));
            // The server closes its socket of a connection that the client has ended.
            Assert.True(SpinWait.SpinUntil(() => lk_Peer != null && lk_Peer.Socket == null, 5000));

            // Stop ends the pending accept on a pool thread, where an exception would end the process.
            lk_Server.Stop();
            // Gives that pool thread time to finish before the test ends.
            Thread.Sleep(300);
        }

        [Fact]
        public void TcpForwarder_RelaysBothWaysAndStopsCleanly()
        {
            TcpListenerEx lk_Server = StartEchoServer(new ManualResetEvent(false));
            // Listens on a free loopback port and relays to the echo server's endpoint.
            var lk_Forwarder = new SimpleTcpForwarder(new IPEndPoint(IPAddress.Loopback, 0), (IPEndPoint)lk_Server.LocalEndpoint, 1024, null);
            lk_Forwarder.Start();
            Assert.Equal("through", Exchange(((IPEndPoint)lk_Forwarder.LocalEndpoint).Port, "through"));
            // Stops the forwarder before the server it relays to, then waits as the echo test
            // does.
            lk_Forwarder.Stop();
            lk_Server.Stop();
            Thread.Sleep(300);
        }
    }
}
