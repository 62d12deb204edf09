/*
 * Shows a plugin's settings control in a fixed-size dialog and, when OK is pressed, lets that
 * control decide whether the dialog may close. Call SetupPluginSet before showing the dialog: it
 * creates and places the control and lays out the buttons around it. Until then Setup is null, so
 * btnOK_Click would throw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MdcQM
{
    /// <summary>
    /// 參數設定視窗: 放入 Plugin 設定檔建立的設定控制項, 確定時交由控制項檢查並寫回設定, 取消則不變更
    /// </summary>
    public class frmSetupBase : Form
    {
        private UCSetupBase Setup;
        private Button btnOK;
        private Button btnCancel;

        public frmSetupBase()
        {
            Text = "參數設定";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            btnOK = new Button { Text = "確定", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            // Only Cancel carries a DialogResult, so it closes the dialog on its own; OK has none,
            // which leaves the decision to btnOK_Click.
            btnCancel = new Button { Text = "取消", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            // Pressing Enter clicks btnOK, so the same check in btnOK_Click runs for the keyboard
            // too.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// 建立設定控制項並放入視窗
        /// </summary>
        public void SetupPluginSet(ProfileCenter.PluginBaseSet pluginSet, IProxy proxy)
        {
            Setup = pluginSet.CreateControl(proxy);
            Setup.Proxy = proxy;
            Setup.Location = new Point(8, 8);
            // Keeps an 8-pixel margin around the control and 48 pixels below it for the buttons.
            // For a 300x200 control with default 75x23 buttons, the client area is 316x248, Cancel
            // sits at (233, 217) and OK at (150, 217).
            ClientSize = new Size(Setup.Width + 16, Setup.Height + 48);
            btnCancel.Location = new Point(ClientSize.Width - btnCancel.Width - 8, ClientSize.Height - btnCancel.Height - 8);
            btnOK.Location = new Point(btnCancel.Left - btnOK.Width - 8, btnCancel.Top);
            Controls.Add(Setup);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // 沒有變更直接關閉; 有變更時須通過檢查才寫回
            if (Setup.IsModity() && !Setup.IsVerify())
            {
                // An unchanged control closes with OK without IsVerify being called. When a change
                // fails IsVerify, returning here leaves DialogResult unset, so the dialog stays
                // open for correction.
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
