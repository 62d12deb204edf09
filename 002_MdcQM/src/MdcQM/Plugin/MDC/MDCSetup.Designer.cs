namespace MdcQM.Plugin.MDC
{
    partial class MDCSetup
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.TextBox AddRow(string label, int row)
        {
            System.Windows.Forms.Label lbl = new System.Windows.Forms.Label();
            lbl.AutoSize = true;
            lbl.Location = new System.Drawing.Point(3, 8 + row * 29);
            lbl.Text = label;
            System.Windows.Forms.TextBox txt = new System.Windows.Forms.TextBox();
            txt.Location = new System.Drawing.Point(74, 5 + row * 29);
            txt.Size = new System.Drawing.Size(181, 22);
            txt.TabIndex = row + 1;
            this.Controls.Add(lbl);
            this.Controls.Add(txt);
            return txt;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.txtUKey = AddRow("唯一識別：", 0);
            this.txtIPPort = AddRow("伺服器：", 1);
            this.txtID = AddRow("帳號：", 2);
            this.txtPassword = AddRow("密碼：", 3);
            this.txtPassword.PasswordChar = '*';
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MDCSetup";
            this.Size = new System.Drawing.Size(300, 200);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtUKey;
        private System.Windows.Forms.TextBox txtIPPort;
        private System.Windows.Forms.TextBox txtID;
        private System.Windows.Forms.TextBox txtPassword;
    }
}
