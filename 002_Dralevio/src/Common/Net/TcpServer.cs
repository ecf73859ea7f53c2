/*
 * Runs an asynchronous TCP server on top of TcpListener using Begin/End socket calls. Start opens
 * the listener and keeps one accept pending. Each accepted client gets a receive state with a 64
 * KiB buffer, raises ClientConnected and enters a receive loop that raises DataReceived after
 * every read. StartSend pushes a buffer list, and SendCompleted trims whatever was written and
 * resends the rest. Errors and zero-byte results all go through CloseConnection, which raises
 * ClientDisconnecting before disconnecting and disposing the state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Dralevio.Common.Net
{
    public class ForwardConnectionState : SocketOpInfo
    {
        public int ConsumedOffset;

        public ForwardConnectionState(Socket socket, object userToken) : base(socket, userToken)
        {
        }
    }

    public class TcpListenerEx : TcpListener
    {
        public const int BufferSize = 65536;
        public const int SendTimeout = 10000;
        public const int ReceiveTimeout = 10000;

        public event Action<SocketOpInfo> ClientConnected;
        public event Action<SocketOpInfo, SocketError> ClientDisconnecting;
        public event Action<SocketBufferOpInfo> DataReceived;
        public event Action<SocketBufferListOpInfo> DataSent;

        public TcpListenerEx(IPAddress localAddress, int localPort) : base(localAddress, localPort)
        {
        }

        public TcpListenerEx(IPEndPoint localEndPoint) : base(localEndPoint)
        {
        }

        /// <summary>
        /// Listens, then issues the first asynchronous accept; AcceptCompleted issues the next one,
        /// so exactly one accept is pending at a time.
        /// </summary>
        public void Start()
        {
            base.Start();

            BeginAcceptSocket(AcceptCompleted, null);
        }

        public void StartSend(Socket socket, IList<ArraySegment<byte>> bufferList, object userToken)
        {
            // Any failure while starting the send closes the connection through a fresh
            // SocketOpInfo carrying the same socket and token. Non-socket exceptions are reported
            // as the generic SocketError.
            try
            {
                // Start async send
                StartSend(new SocketBufferListOpInfo(socket, bufferList, userToken));
            }
            catch (Exception ex)
            {
                SocketError error = ex is SocketException ? ((SocketException) ex).SocketErrorCode : SocketError.SocketError;
                CloseConnection(new SocketOpInfo(socket, userToken), error);
            }
        }

        protected SocketBufferOpInfo CreateReceiveState(Socket socket, object userToken)
        {
            return new SocketBufferOpInfo(socket, BufferSize, userToken);
        }

        protected SocketBufferListOpInfo CreateSendState(Socket socket, object userToken)
        {
            return new SocketBufferListOpInfo(socket, userToken);
        }

        protected virtual void OnClientConnected(SocketOpInfo state)
        {
            if (ClientConnected != null)
            {
                ClientConnected(state);
            }
        }

        protected virtual void OnClientDisconnecting(SocketOpInfo state, SocketError error)
        {
            if (ClientDisconnecting != null)
            {
                ClientDisconnecting(state, error);
            }
        }

        protected virtual void OnDataReceived(SocketBufferOpInfo receiveState)
        {
            if (DataReceived != null)
            {
                DataReceived(receiveState);
            }
        }

        protected virtual void OnDataSent(SocketBufferListOpInfo sendState)
        {
            if (DataSent != null)
            {
                DataSent(sendState);
            }
        }

        protected IAsyncResult StartReceive(SocketBufferOpInfo state)
        {
            // Receives into the buffer at NextOffset for up to FreeCount bytes. If FreeCount is
            // zero or less, no receive is started and null is returned, so ReceiveCompleted will
            // not run again for this state until StartReceive is called again.
            int count = state.FreeCount;

            if (count <= 0)
            {
                return null;
            }

            // Resets the count so handlers do not see the previous read's byte count before this
            // receive completes.
            state.LastOpByteCount = 0;

            return state.Socket.BeginReceive(state.Buffer, state.NextOffset, count, SocketFlags.None, ReceiveCompleted, state);
        }

        protected IAsyncResult StartSend(SocketBufferListOpInfo state)
        {
            return state.Socket.BeginSend(state.BufferList, SocketFlags.None, SendCompleted, state);
        }

        void AcceptCompleted(IAsyncResult ar)
        {
            // Get client socket
            Socket clientSocket;
            // EndAcceptSocket throws ObjectDisposedException once the listener has been stopped.
            // Returning there ends the accept loop without issuing another accept.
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
            // Blocking mode affects only synchronous calls on this socket; the Begin/End calls
            // used here remain asynchronous.
            clientSocket.Blocking = true;
            clientSocket.DontFragment = true;

            // Consume TCP stream from client socket
            SocketBufferOpInfo receiveState = CreateReceiveState(clientSocket, null);
            // Raised before the first receive is issued, so handlers can prepare per-client data
            // before any DataReceived for this client.
            OnClientConnected(receiveState);

            // A failure here closes only this client. The accept loop still continues below.
            try
            {
                StartReceive(receiveState);
            }
            catch (Exception ex)
            {
                SocketError error = ex is SocketException
                                        ? ((SocketException) ex).SocketErrorCode
                                        : SocketError.SocketError;
                CloseConnection(receiveState, error);
            }

            // Accept the next connection request...
            BeginAcceptSocket(AcceptCompleted, null);
        }

        protected void ReceiveCompleted(IAsyncResult ar)
        {
            SocketBufferOpInfo lk_ReceiveInfo = (SocketBufferOpInfo) ar.AsyncState;
            Socket lk_Socket = lk_ReceiveInfo.Socket;

            try
            {
                lk_ReceiveInfo.LastOpByteCount = lk_Socket.EndReceive(ar);

                Trace.WriteLine(string.Format("Receive from {0} ({1} bytes) completed", lk_Socket.RemoteEndPoint, lk_ReceiveInfo.LastOpByteCount));

                // A zero-byte read means the peer closed its side, so the connection is closed
                // with SocketError.Disconnecting.
                if (lk_ReceiveInfo.LastOpByteCount == 0)
                {
                    CloseConnection(lk_ReceiveInfo, SocketError.Disconnecting);
                    return;
                }

                // Handlers run before the next receive is issued, so they see this read's
                // LastOpByteCount.
                OnDataReceived(lk_ReceiveInfo);

                StartReceive(lk_ReceiveInfo);
            }
            catch (Exception ex)
            {
                SocketError error = ex is SocketException
                                        ? ((SocketException) ex).SocketErrorCode
                                        : SocketError.SocketError;
                // A byte count of -1 lets ClientDisconnecting handlers tell a failed receive from
                // a normal one.
                lk_ReceiveInfo.LastOpByteCount = -1;
                CloseConnection(lk_ReceiveInfo, error);
            }
        }

        protected void SendCompleted(IAsyncResult ar)
        {
            SocketBufferListOpInfo lk_SendInfo = (SocketBufferListOpInfo) ar.AsyncState;
            Socket lk_Socket = lk_SendInfo.Socket;
            IList<ArraySegment<byte>> lk_BufferList = lk_SendInfo.BufferList;

            try
            {
                lk_SendInfo.CountSent = lk_Socket.EndSend(ar);

                Trace.WriteLine(string.Format("Send to {0} ({1} bytes) completed", lk_Socket.RemoteEndPoint, lk_SendInfo.CountSent));

                if (lk_SendInfo.CountSent == 0)
                {
                    CloseConnection(lk_SendInfo, SocketError.Disconnecting);
                    return;
                }

                // The list is trimmed under a lock on the list itself, so any code that locks the
                // same list sees either the state before or after trimming.
                lock (lk_BufferList)
                {
                    // Remove completed buffers
                    while (lk_BufferList.Count != 0 && lk_SendInfo.CountSent != 0)
                    {
                        ArraySegment<byte> lk_FirstSent = lk_BufferList[0];
                        int count = lk_SendInfo.CountSent - lk_FirstSent.Count;
                        if (count >= 0)
                        {
                            lk_BufferList.RemoveAt(0);
                            lk_SendInfo.CountSent = count;
                        }
                        else
                        {
                            lk_BufferList[0] = new ArraySegment<byte>(lk_FirstSent.Array,
                                                                     lk_FirstSent.Offset + lk_SendInfo.CountSent,
                                                                     -count);
                            lk_SendInfo.CountSent = 0;
                        }
                    }

                    // Bytes left over once the list is empty means more was reported sent than was
                    // queued. The exception is caught below and closes the connection.
                    if (lk_SendInfo.CountSent != 0)
                    {
                        throw new SocketException((int) SocketError.NoBufferSpaceAvailable);
                    }
                }

                OnDataSent(lk_SendInfo);

                // Continue sending if socket-related send buffer remains
                if (lk_BufferList.Count != 0)
                {
                    Trace.WriteLine(string.Format("Continue sending to {0}", lk_Socket.RemoteEndPoint));

                    StartSend(lk_SendInfo);
                }
            }
            catch (Exception ex)
            {
                SocketError error = ex is SocketException
                                        ? ((SocketException) ex).SocketErrorCode
                                        : SocketError.SocketError;
                // A sent count of -1 marks the failure for ClientDisconnecting handlers.
                lk_SendInfo.CountSent = -1;
                CloseConnection(lk_SendInfo, error);
            }
        }

        protected void CloseConnection(SocketOpInfo state, SocketError error)
        {
            // The event is raised first, while the socket is still open, so handlers can still
            // read it; for example, RemoteEndPoint.
            OnClientDisconnecting(state, error);

            Socket lk_Socket = state.Socket;

            // With no socket, the state is left undisposed.
            if (lk_Socket == null)
            {
                return;
            }

            // An already disconnected socket is not disconnected again; only the state is
            // released.
            if (!lk_Socket.Connected)
            {
                state.Dispose();
                return;
            }

            try
            {
                // Passing false means the socket cannot be reused after disconnecting. Any
                // exception from the disconnect is swallowed so that the state is still disposed.
                lk_Socket.Disconnect(false);
            }
            catch
            {
                // ignore close exceptions
            }

            state.Dispose();
        }
    }
}
