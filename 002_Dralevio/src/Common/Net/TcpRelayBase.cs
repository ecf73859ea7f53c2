/*
 * Accepts TCP clients, and for each client that OnConnected pairs with a second socket, relays
 * bytes in both directions on four thread-pool work items. Each direction uses a receive record
 * and a send record that point to each other through UserToken. The receive loop waits for the
 * send record's event, fills its buffer, swaps buffers with the send record and signals its own
 * event. The forward loop waits on that event, sends the swapped buffer and signals back. A shared
 * stopping event ends every loop, and SimpleTcpForwarder does the pairing by connecting each
 * client to one fixed endpoint.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Dralevio.Common.Net
{
    /// <summary>
    /// Provides couple-redirect for TCP sessions
    /// </summary>
    public class TcpRelayBase : TcpListener
    {
        /// <summary>
        /// Used for both socket buffer sizes and the byte buffer in every record.
        /// </summary>
        public readonly int BufferSize;
        /// <summary>
        /// Shared by every relay loop. A manual-reset event stays signaled once set, so each loop
        /// exits at its next wait.
        /// </summary>
        protected readonly ManualResetEvent stoppingEvent;

        public TcpRelayBase(IPEndPoint localEndPoint, int bufferSize, ManualResetEvent stoppingEvent)
            : base(localEndPoint)
        {
            this.stoppingEvent = stoppingEvent ?? new ManualResetEvent(false);
            BufferSize = bufferSize;
        }

        public TcpRelayBase(int localPort, int bufferSize, ManualResetEvent stoppingEvent) : this(
                new IPEndPoint(IPAddress.Any, localPort), bufferSize, stoppingEvent)
        {
        }

        /// <summary>
        /// Hides TcpListener.Start rather than overriding it, so accepting only begins when Start
        /// is called through this type.
        /// </summary>
        public void Start()
        {
            base.Start();

            BeginAcceptSocket(AcceptCompleted, null);
        }

        /// <summary>
        /// Sets the stopping event first, then closes the listener. The pending accept then ends
        /// with ObjectDisposedException, which AcceptCompleted treats as the stop.
        /// </summary>
        public void Stop()
        {
            stoppingEvent.Set();
            base.Stop();
        }

        /// <summary>
        /// The send records are created already signaled, so each receive loop's first wait passes
        /// at once. The receive records start unsignaled, so a forward loop sends nothing until
        /// data has arrived. Each UserToken is set before its work item is queued, because both
        /// loops read their partner from it on entry.
        /// </summary>
        void StartForward(SocketBufferAsyncOpInfo receiveInfo, // client
                          SocketBufferAsyncOpInfo reverseReceiveInfo) // forward
        {
            Socket socket1 = receiveInfo.Socket,
                   socket2 = reverseReceiveInfo.Socket;

            SocketBufferAsyncOpInfo sendInfo = CreateOpInfo(socket2, true, receiveInfo); // user token is reverse receive
            receiveInfo.UserToken = sendInfo;
            ThreadPool.QueueUserWorkItem(ReceiveThreadProc, receiveInfo);
            ThreadPool.QueueUserWorkItem(ForwardThreadProc, sendInfo);

            // Reverse direction: data received on the second socket is sent to the client socket.
            SocketBufferAsyncOpInfo reverseSendInfo = CreateOpInfo(socket1, true, reverseReceiveInfo);
            // user token is receive
            reverseReceiveInfo.UserToken = reverseSendInfo;
            ThreadPool.QueueUserWorkItem(ReceiveThreadProc, reverseReceiveInfo);
            ThreadPool.QueueUserWorkItem(ForwardThreadProc, reverseSendInfo);
        }

        /// <summary>
        /// Virtual so a subclass can supply a derived record type.
        /// </summary>
        protected virtual SocketBufferAsyncOpInfo CreateOpInfo(Socket socket, bool initialComplete, object userToken)
        {
            return new SocketBufferAsyncOpInfo(socket, initialComplete, BufferSize, userToken);
        }

        /// <summary>
        /// Return a record for the second socket, created unsignaled, to start relaying; return
        /// null to start nothing for this client. The base returns null, so it never relays on its
        /// own.
        /// </summary>
        protected virtual SocketBufferAsyncOpInfo OnConnected(SocketBufferAsyncOpInfo info)
        {
            // To be optionally overridden
            return null; // no forwarding
        }

        protected virtual void OnDisconnected(SocketBufferAsyncOpInfo info, int totalByteCount)
        {
            // To be optionally overridden
        }

        protected virtual void OnDataReceived(SocketBufferAsyncOpInfo info)
        {
            // To be optionally overridden
        }

        protected virtual void OnDataSent(SocketBufferAsyncOpInfo info)
        {
            // To be optionally overridden
        }

        /// <summary>
        /// Runs on the accept callback. OnConnected finishes before the next BeginAcceptSocket, so
        /// a slow OnConnected, such as a blocking connect, delays accepting the next client.
        /// </summary>
        void AcceptCompleted(IAsyncResult ar)
        {
            Socket clientSocket;
            try
            {
                clientSocket = EndAcceptSocket(ar);
            }
            catch (ObjectDisposedException)
            {
                // the listener was stopped
                return;
            }
            // Configure new socket
            clientSocket.ReceiveBufferSize = BufferSize;
            clientSocket.SendBufferSize = BufferSize;
            clientSocket.NoDelay = true;

            SocketBufferAsyncOpInfo clientReceiveInfo = CreateOpInfo(clientSocket, false, /*userToken*/ null);

            SocketBufferAsyncOpInfo clientForwardInfo = OnConnected(clientReceiveInfo);

            if (clientForwardInfo != null)
            {
                StartForward(clientReceiveInfo, clientForwardInfo);
            }

            // Accept the next connection request...
            BeginAcceptSocket(AcceptCompleted, null);
        }

        /// <summary>
        /// WaitAny returns 0 for the stopping event and 1 when the send record has finished with
        /// the previous buffer. If both are signaled, the lower index wins, so a stop is seen
        /// first.
        /// </summary>
        void ReceiveThreadProc(object param)
        {
            SocketBufferAsyncOpInfo receiveInfo = (SocketBufferAsyncOpInfo) param;
            receiveInfo.LastOpError = SocketError.Success;
            receiveInfo.LastOpByteCount = 0;
            int totalReceived = 0;
            SocketBufferAsyncOpInfo sendInfo = (SocketBufferAsyncOpInfo) receiveInfo.UserToken;
            WaitHandle[] whs = {stoppingEvent, sendInfo.Completed};

            try
            {
                while (WaitHandle.WaitAny(whs) == 1)
                {
                    receiveInfo.LastOpByteCount = receiveInfo.Socket.Receive(receiveInfo.Buffer,
                                                                             receiveInfo.NextOffset,
                        // remaining byte count ('free' in buffer)
                                                                             receiveInfo.FreeCount, SocketFlags.None);

                    totalReceived += receiveInfo.LastOpByteCount;

                    Trace.WriteLine(string.Format("TcpForwarder: Received {0} bytes from {1}", (object) receiveInfo.LastOpByteCount, (object) receiveInfo.Socket.RemoteEndPoint));

                    // A zero-byte receive means the peer closed the connection; the exception
                    // routes it into the error and cleanup path.
                    if (receiveInfo.LastOpByteCount == 0)
                    {
                        throw new SocketException((int) SocketError.Disconnecting);
                    }

                    OnDataReceived(receiveInfo); // last chance to alter received buffer

                    // swap buffers for send
                    byte[] lv_SendBuf = receiveInfo.Buffer;
                    receiveInfo.Buffer = sendInfo.Buffer;
                    sendInfo.Buffer = lv_SendBuf;

                    receiveInfo.Completed.Set(); // allow for forwarding
                }
            }
            catch (Exception ex)
            {
                receiveInfo.LastOpError = ex is SocketException
                                              ? ((SocketException) ex).SocketErrorCode
                                              : SocketError.SocketError;
            }
            finally
            {
                // Disposing both records closes both sockets of this direction. Any blocking call
                // in the other loops then fails, which ends them too. OnDisconnected runs
                // afterwards, when Socket and Buffer are already null but LastOpError is still
                // set. Example: receiving 100 and then 50 bytes before a close reports 150.
                sendInfo.Dispose();
                receiveInfo.Dispose();

                OnDisconnected(receiveInfo, totalReceived);
            }
        }

        /// <summary>
        /// Sends the partner's LastOpByteCount bytes from its own buffer, which holds the swapped
        /// data. The partner cannot overwrite that count until this loop signals its own event.
        /// </summary>
        void ForwardThreadProc(object param)
        {
            SocketBufferAsyncOpInfo sendInfo = (SocketBufferAsyncOpInfo) param;
            sendInfo.LastOpError = SocketError.Success;
            sendInfo.LastOpByteCount = 0;
            int totalSent = 0;
            SocketBufferAsyncOpInfo receiveInfo = (SocketBufferAsyncOpInfo) sendInfo.UserToken;
            WaitHandle[] whs = {stoppingEvent, receiveInfo.Completed};

            try
            {
                while (WaitHandle.WaitAny(whs) == 1)
                {
                    sendInfo.LastOpByteCount = sendInfo.Socket.Send(sendInfo.Buffer, sendInfo.NextOffset,
                                                                    receiveInfo.LastOpByteCount, SocketFlags.None);

                    totalSent += sendInfo.LastOpByteCount;

                    Trace.WriteLine(string.Format("TcpForwarder: Sent {0} bytes to {1}", (object) sendInfo.LastOpByteCount, (object) sendInfo.Socket.RemoteEndPoint));

                    // A send shorter than the received count is treated as an error and ends the
                    // loop.
                    if (sendInfo.LastOpByteCount < receiveInfo.LastOpByteCount)
                    {
                        throw new SocketException((int) SocketError.NoBufferSpaceAvailable);
                    }

                    // OnDataSent receives the partner receive record, not this send record.
                    OnDataSent(receiveInfo);
                    sendInfo.Completed.Set(); // clear for next receive...
                }

                return;
            }
            catch (Exception ex)
            {
                // The error is stored on the partner receive record. This loop does not dispose
                // anything and only reports to OnDisconnected, so each pair produces four
                // OnDisconnected calls.
                receiveInfo.LastOpError = ex is SocketException
                                              ? ((SocketException) ex).SocketErrorCode
                                              : SocketError.SocketError;
            }
            finally
            {
                OnDisconnected(sendInfo, totalSent);
            }
        }
    }

    public class SimpleTcpForwarder : TcpRelayBase
    {
        readonly IPEndPoint forwardEndPoint;

        public SimpleTcpForwarder(IPEndPoint localEndPoint, IPEndPoint forwardEndPoint, int bufferSize,
                                  ManualResetEvent stoppingEvent) : base(localEndPoint, bufferSize, stoppingEvent)
        {
            this.forwardEndPoint = forwardEndPoint;
        }

        public SimpleTcpForwarder(int localPort, IPAddress forwardAddress, int forwardPort, int bufferSize,
                                  ManualResetEvent stoppingEvent)
            : this(new IPEndPoint(IPAddress.Any, localPort), new IPEndPoint(forwardAddress, forwardPort), bufferSize,
                   stoppingEvent)
        {
        }

        /// <summary>
        /// Passes a null stopping event, so the base creates its own.
        /// </summary>
        public SimpleTcpForwarder(int localPort, IPAddress forwardAddress, int forwardPort, int bufferSize)
            : this(new IPEndPoint(IPAddress.Any, localPort), new IPEndPoint(forwardAddress, forwardPort), bufferSize,
                   null)
        {
        }

        /// <summary>
        /// Makes a blocking IPv4 connection to the fixed endpoint, so forwardEndPoint must be an
        /// IPv4 address. If it fails, both the client socket and the new socket are closed and null
        /// is returned, which starts no relay.
        /// </summary>
        protected override SocketBufferAsyncOpInfo OnConnected(SocketBufferAsyncOpInfo info)
        {
            Socket clientSocket = info.Socket;
            var forwardSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            forwardSocket.ReceiveBufferSize = BufferSize;
            forwardSocket.SendBufferSize = BufferSize;
            forwardSocket.NoDelay = true;

            try
            {
                forwardSocket.Connect(forwardEndPoint);
            }
            catch
            {
                try
                {
                    clientSocket.Close();
                }
                catch
                {
                }
                try
                {
                    forwardSocket.Close();
                }
                catch
                {
                }
                return null;
            }

            // The record starts unsignaled, like the client's receive record, because it becomes
            // the receive side of the reverse direction.
            return new SocketBufferAsyncOpInfo(forwardSocket, false, BufferSize, null);
        }
    }
}
