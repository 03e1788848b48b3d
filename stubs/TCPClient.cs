// Stand-in for Peldeza.Net.TCP.TCPClient, a TCP client library that can't be had here: a small
// working replacement over System.Net.Sockets with only what WinScreenStream calls. It connects
// in the background; Update, pumped on the caller's thread, raises onConnectSuccessedEvent there
// and writes, in order, what Send queued.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Peldeza.Net.TCP
{
    public class TCPClient
    {
        public event Action onConnectSuccessedEvent;

        private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private readonly List<byte> pending = new List<byte>();
        private Task connecting;

        public TCPClient(bool noDelay)
        {
            socket.NoDelay = noDelay;
        }

        /// <summary>
        /// Starts connecting without blocking; the attempt is dropped after timeout milliseconds.
        /// </summary>
        public void AsyncConnect(IPAddress address, int port, int timeout)
        {
            connecting = socket.ConnectAsync(address, port).WaitAsync(TimeSpan.FromMilliseconds(timeout));
        }

        public void Send(byte[] buffer, int offset, int count)
        {
            pending.AddRange(new ArraySegment<byte>(buffer, offset, count));
        }

        public void Update()
        {
            if (connecting != null && connecting.IsCompleted)
            {
                if (connecting.IsCompletedSuccessfully)
                {
                    // Writes from here on take what the socket accepts and leave the rest queued.
                    socket.Blocking = false;
                    onConnectSuccessedEvent?.Invoke();
                }
                else
                {
                    socket.Close();
                }
                connecting = null;
            }

            if (socket.Connected && pending.Count > 0)
            {
                var sent = socket.Send(CollectionsMarshal.AsSpan(pending), SocketFlags.None, out _);
                pending.RemoveRange(0, sent);
            }
        }
    }
}
