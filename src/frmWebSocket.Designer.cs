namespace WebSocketServer
{
    partial class frmWebSocket
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtWebsocketMsgLog = new LogTextBox();
            this.SuspendLayout();
            // 
            // txtWebsocketMsgLog
            // 
            this.txtWebsocketMsgLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtWebsocketMsgLog.Location = new System.Drawing.Point(0, 0);
            this.txtWebsocketMsgLog.Multiline = true;
            this.txtWebsocketMsgLog.Name = "txtWebsocketMsgLog";
            this.txtWebsocketMsgLog.ReadOnly = true;
            this.txtWebsocketMsgLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtWebsocketMsgLog.Size = new System.Drawing.Size(584, 361);
            this.txtWebsocketMsgLog.TabIndex = 0;
            // 
            // frmWebSocket
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.txtWebsocketMsgLog);
            this.Name = "frmWebSocket";
            this.Text = "WebSocket Server";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmWebSocket_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public LogTextBox txtWebsocketMsgLog;
    }
}
