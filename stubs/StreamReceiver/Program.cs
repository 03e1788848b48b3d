// Stand-in for the local service that WinScreenStream streams to. It listens on 127.0.0.1, port
// 6666 unless an argument names another, takes one sender, reads each frame as WinScreenStream
// writes it (a 4-byte length of payload + 8 in machine byte order, two 4-byte zeros, the
// payload), prints one line per packet with its payload length, and ends when the sender closes.
using System;
using System.Net;
using System.Net.Sockets;

namespace StreamReceiver
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 6666;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"listening on 127.0.0.1:{port}");

            using var client = listener.AcceptTcpClient();
            listener.Stop();
            var stream = client.GetStream();
            var header = new byte[12];
            var count = 0;
            while (stream.ReadAtLeast(header, header.Length, false) == header.Length)
            {
                var payload = new byte[BitConverter.ToInt32(header, 0) - 8];
                if (stream.ReadAtLeast(payload, payload.Length, false) < payload.Length)
                {
                    break;
                }
                Console.WriteLine($"packet {++count}: {payload.Length} bytes");
            }
            Console.WriteLine($"sender closed after {count} packets");
        }
    }
}
