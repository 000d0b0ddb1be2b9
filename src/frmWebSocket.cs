using System;
using System.Windows.Forms;

namespace WebSocketServer
{
    public partial class frmWebSocket : Form
    {
        public frmWebSocket(string host, string port)
        {
            InitializeComponent();
            this.Text = "WebSocket Server - " + host + ":" + port;
        }

        private void frmWebSocket_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.ExitThread();
        }
    }

    /// <summary>
    /// The message log. The server's socket threads write to it as well, so their calls are run
    /// on the window's own thread.
    /// </summary>
    public class LogTextBox : TextBox
    {
        public new void AppendText(string text)
        {
            RunOnOwnThread(() => base.AppendText(text));
        }

        public new void ScrollToCaret()
        {
            RunOnOwnThread(() => base.ScrollToCaret());
        }

        private void RunOnOwnThread(Action action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
