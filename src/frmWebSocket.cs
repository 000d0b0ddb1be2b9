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
}
