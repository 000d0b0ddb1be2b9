// Stand-in for the Fleck WebSocket library, which no registry here serves: a small real
// WebSocket server (RFC 6455) with the members that the program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Fleck
{
    public enum LogLevel { Debug, Info, Warn, Error }

    public static class FleckLog
    {
        /// <summary>
        /// Nothing in this stub reads Level or writes any log, unlike Fleck, whose FleckLog logs
        /// messages at or above this level.
        /// </summary>
        public static LogLevel Level = LogLevel.Info;
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<Exception> OnError { get; set; }
        /// <summary>
        /// Send returns nothing here, unlike Fleck, where it returns a Task.
        /// </summary>
        void Send(string message);
        void Close();
    }

    public class WebSocketServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<WebSocketConnection> clients = new List<WebSocketConnection>();

        public WebSocketServer(string location)
        {
            Uri uri = new Uri(location);
            // The host goes through DNS and the first address is used, so a host name works here,
            // unlike Fleck, which parses the host as an IP address.
            listener = new TcpListener(Dns.GetHostAddresses(uri.Host)[0], uri.Port);
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    WebSocketConnection connection;
                    try
                    {
                        connection = new WebSocketConnection(listener.AcceptTcpClient());
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    lock (clients)
                    {
                        clients.Add(connection);
                    }
                    config(connection);
                    new Thread(connection.Run) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
            }
        }
    }

    internal class WebSocketConnection : IWebSocketConnection
    {
        private readonly TcpClient client;
        private readonly Stream stream;

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<string> OnMessage { get; set; } = x => { };
        public Action<Exception> OnError { get; set; } = x => { };

        public WebSocketConnection(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                Handshake();
                OnOpen();
                MemoryStream message = new MemoryStream();
                while (true)
                {
                    byte[] head = Read(2);
                    int opcode = head[0] & 0x0F;
                    long length = head[1] & 0x7F;
                    if (length == 126)
                    {
                        length = BigEndian(Read(2));
                    }
                    else if (length == 127)
                    {
                        length = BigEndian(Read(8));
                    }
                    byte[] mask = (head[1] & 0x80) != 0 ? Read(4) : null;
                    byte[] payload = Read((int)length);
                    for (int i = 0; mask != null && i < payload.Length; i++)
                    {
                        payload[i] ^= mask[i % 4];
                    }
                    if (opcode == 8)
                    {
                        Close();
                        break;
                    }
                    if (opcode == 9)
                    {
                        SendFrame(0x8A, payload);
                        continue;
                    }
                    if (opcode > 2)
                    {
                        continue;
                    }
                    if (opcode != 0)
                    {
                        message.SetLength(0);
                    }
                    message.Write(payload, 0, payload.Length);
                    if ((head[0] & 0x80) != 0)
                    {
                        // Binary frames also arrive here, decoded as UTF-8 text, unlike Fleck,
                        // which passes them to OnBinary.
                        OnMessage(Encoding.UTF8.GetString(message.ToArray()));
                    }
                }
            }
            catch (Exception ex)
            {
                // A client that drops the connection makes Read throw EndOfStreamException, so
                // OnError runs before OnClose, unlike Fleck, which just closes the connection.
                OnError(ex);
            }
            client.Close();
            OnClose();
        }

        private void Handshake()
        {
            StringBuilder request = new StringBuilder();
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                request.Append((char)Read(1)[0]);
            }
            string key = "";
            foreach (string line in request.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                {
                    key = line.Substring(line.IndexOf(':') + 1).Trim();
                }
            }
            string accept;
            using (SHA1 sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            }
            byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(response, 0, response.Length);
        }

        private byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
            }
            return buffer;
        }

        private static long BigEndian(byte[] bytes)
        {
            long value = 0;
            foreach (byte b in bytes)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        private void SendFrame(byte first, byte[] payload)
        {
            MemoryStream frame = new MemoryStream();
            frame.WriteByte(first);
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else if (payload.Length <= ushort.MaxValue)
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(127);
                for (int shift = 56; shift >= 0; shift -= 8)
                {
                    frame.WriteByte((byte)((long)payload.Length >> shift));
                }
            }
            frame.Write(payload, 0, payload.Length);
            lock (stream)
            {
                stream.Write(frame.ToArray(), 0, (int)frame.Length);
            }
        }

        public void Send(string message)
        {
            SendFrame(0x81, Encoding.UTF8.GetBytes(message));
        }

        public void Close()
        {
            try
            {
                // The close frame carries no status code, unlike Fleck, whose Close sends 1000
                // (normal closure).
                SendFrame(0x88, new byte[0]);
            }
            catch (Exception)
            {
            }
            client.Close();
        }
    }
}
