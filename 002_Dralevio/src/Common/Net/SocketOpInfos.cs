/*
 * State records for socket operations, built in layers: a socket plus a caller token, then a byte
 * buffer with the last result, then an auto-reset event for signaling between threads. A separate
 * branch holds a list of buffer segments instead of one buffer. Each Dispose first runs the base
 * Dispose, which closes the socket, and then clears its own fields. Dispose is declared with new
 * rather than override, so calling it through a base-typed reference runs only the base cleanup.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Dralevio.Common.Net
{
    public class SocketOpInfo : IDisposable
    {
        public Socket Socket;
        public object UserToken;

        public SocketOpInfo(Socket socket, object userToken)
        {
            Socket = socket;
            UserToken = userToken;
        }

        /// <summary>
        /// Works on a local copy and returns early once Socket is null, so a second call does
        /// nothing. If Close throws, the error is swallowed and Socket and UserToken stay set.
        /// </summary>
        public void Dispose()
        {
            Socket lk_Socket = Socket;

            if (lk_Socket == null)
            {
                return;
            }

            try
            {
                lk_Socket.Close();
                Socket = null;
                UserToken = null;
            }
            catch
            {
                // ignore disposing exceptions
            }
        }
    }

    public class SocketBufferOpInfo : SocketOpInfo, IDisposable
    {
        public byte[] Buffer;
        public int LastOpByteCount;
        public SocketError LastOpError;
        /// <summary>
        /// Offset where the next receive writes and the next send reads; FreeCount is measured from
        /// it.
        /// </summary>
        public int NextOffset;

        public SocketBufferOpInfo(Socket socket, int BufferSize, object userToken) : base(socket, userToken)
        {
            Buffer = new byte[BufferSize];
        }

        /// <summary>
        /// Clears only the byte count; NextOffset and the buffer contents stay as they were.
        /// </summary>
        public void ResetBuffer()
        {
            LastOpByteCount = 0;
        }

        /// <summary>
        /// Example: a 4096-byte buffer with NextOffset 1000 leaves 3096 free bytes.
        /// </summary>
        public int FreeCount
        {
            get { return Buffer.Length - NextOffset; }
        }

        public new void Dispose()
        {
            base.Dispose();
            Buffer = null;
            LastOpByteCount = 0;
        }
    }

    public class SocketBufferAsyncOpInfo : SocketBufferOpInfo, IDisposable
    {
        public AutoResetEvent Completed;

        public SocketBufferAsyncOpInfo(Socket socket, bool initialCompleted, int bufferSize, object userToken) : base(socket, bufferSize, userToken)
        {
            Completed = new AutoResetEvent(initialCompleted);
        }

        /// <summary>
        /// Sets the event before closing it, so a thread blocked waiting on it wakes up instead of
        /// waiting forever. Errors from both steps are ignored.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            if (Completed == null)
            {
                return;
            }

            try
            {
                Completed.Set();
            }
            catch
            {
                // ignore setting event exceptions
            }

            try
            {
                Completed.Close();
            }
            catch
            {
                // ignore disposing exceptions
            }

            Completed = null;
        }
    }

    public class SocketBufferListOpInfo : SocketOpInfo, IDisposable
    {
        public System.Collections.Generic.IList<ArraySegment<byte>> BufferList;
        public int CountSent;

        /// <summary>
        /// Adds up the segment counts, e.g. segments of 10 and 20 bytes give 30. It throws once
        /// Dispose has set BufferList to null.
        /// </summary>
        public int TotalCountInBuffer
        {
            get { return BufferList.Sum(seg => seg.Count); }
        }

        /// <summary>
        /// Starts with an empty list of capacity 1.
        /// </summary>
        public SocketBufferListOpInfo(Socket socket, object userToken) : base(socket, userToken)
        {
            BufferList = new System.Collections.Generic.List<ArraySegment<byte>>(1);
            CountSent = 0;
        }

        public SocketBufferListOpInfo(Socket socket, System.Collections.Generic.IList<ArraySegment<byte>> bufferList, object userToken) : base(socket, userToken)
        {
            BufferList = bufferList;
            CountSent = 0;
        }

        public new void Dispose()
        {
            base.Dispose();
            BufferList = null;
            CountSent = 0;
        }
    }
}
