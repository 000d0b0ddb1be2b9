using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using SystemClass;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The real WebSocketServer, started once on 127.0.0.1 and a free port with its window on a
    // thread of its own, and clients that send it text messages.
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

        public static string LoginMessage(string user, string password, string salesPerson, string mac)
        {
            return "USER:<NewDataSet><USER>" + user + "</USER><PWD>" + password + "</PWD><SALESPERSON>" + salesPerson
                + "</SALESPERSON><APPNAME>SalesApp</APPNAME><MAC>" + mac + "</MAC></NewDataSet>";
        }

        // Logs the client in on mobile AA:01, the licence allowing one mobile for this call alone.
        public static string LogIn(Client client, string user, string password, string salesPerson)
        {
            General.objSystemDef.NoOfRegMobileUsers = 1;
            try
            {
                return client.Send(LoginMessage(user, password, salesPerson, "AA:01"));
            }
            finally
            {
                General.objSystemDef.NoOfRegMobileUsers = 0;
            }
        }

        // The reply to the message on a connection that the admin has logged in on.
        public static string Send(string message)
        {
            using (Client client = new Client())
            {
                LogIn(client, "admin", "admin", "");
                return client.Send(message);
            }
        }

        // The replies to the messages, sent in turn on one connection that has not logged in.
        public static string[] Exchange(params string[] messages)
        {
            using (Client client = new Client())
            {
                return messages.Select(client.Send).ToArray();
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

    // One connection to the server.
    public sealed class Client : IDisposable
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();

        public Client()
        {
            socket.ConnectAsync(new Uri("ws://127.0.0.1:" + Server.Port), CancellationToken.None).Wait();
        }

        // The reply, or null when the server closes the connection instead or has closed it already.
        public string Send(string message)
        {
            if (socket.State != WebSocketState.Open)
            {
                return null;
            }
            socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            MemoryStream reply = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                byte[] buffer = new byte[65536];
                Task<WebSocketReceiveResult> receive = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (!receive.Wait(TimeSpan.FromSeconds(30)))
                {
                    throw new TimeoutException("No reply to " + message);
                }
                result = receive.Result;
                reply.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage);
            return result.MessageType == WebSocketMessageType.Close ? null : Encoding.UTF8.GetString(reply.ToArray());
        }

        public void Dispose()
        {
            if (socket.State == WebSocketState.Open)
            {
                socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(TimeSpan.FromSeconds(30));
            }
            socket.Dispose();
        }
    }
}
