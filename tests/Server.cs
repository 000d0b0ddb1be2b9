using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The real WebSocketServer, started once on 127.0.0.1 and a free port with its window on a
    // thread of its own, and a client that sends it one text message a connection.
    public static class Server
    {
        public static readonly int Port;
        public static readonly WebSocketServer.frmWebSocket Window;

        static Server()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            ManualResetEvent started = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                new WebSocketServer.WebSocketServer("127.0.0.1", port);
                started.Set();
                Application.Run();
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            started.WaitOne();
            Window = Application.OpenForms.OfType<WebSocketServer.frmWebSocket>().Single();
        }

        // The reply, or null when the server closes the connection instead.
        public static string Send(string message)
        {
            using (ClientWebSocket client = new ClientWebSocket())
            {
                client.ConnectAsync(new Uri("ws://127.0.0.1:" + Port), CancellationToken.None).Wait();
                client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                MemoryStream reply = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    byte[] buffer = new byte[65536];
                    result = client.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    reply.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }
                client.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
                return Encoding.UTF8.GetString(reply.ToArray());
            }
        }

        // The values of the reply's XML elements of that name.
        public static string[] Values(string reply, string element)
        {
            return XDocument.Parse(reply).Descendants(element).Select(e => e.Value).ToArray();
        }

        // Waits until the window's log holds the text.
        public static bool Logged(string text)
        {
            for (int i = 0; i < 50; i++)
            {
                if (((string)Window.Invoke(new Func<string>(() => Window.txtWebsocketMsgLog.Text))).Contains(text))
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
