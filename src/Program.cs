using System;
using System.Windows.Forms;
using WebSocketServer.Properties;

namespace WebSocketServer
{
    static class Program
    {
        /// <summary>
        /// Starts the server with its window and runs until the window is closed.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (new WebSocketServer(Settings.Default.Host, Settings.Default.Port))
            {
                Application.Run();
            }
        }
    }
}
