/*
 * Edits an MDCProfile in a setup panel. OnLoad copies the profile into the text boxes, IsModity
 * compares the boxes with the profile, and IsVerify writes them back. OnLoad must run first,
 * because it assigns Profile.
 */
using System;
using System.Windows.Forms;

namespace MdcQM.Plugin.MDC
{
    public partial class MDCSetup : UCSetupBase
    {
        public MDCSetup()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            txtUKey.Enabled = (Proxy != null);
            // PluginSet must be an MDCProfile. With as, any other type leaves Profile null, and
            // the next line throws.
            Profile = PluginSet as ProfileCenter.MDCProfile;
            txtUKey.Text = Profile.Key;
            txtIPPort.Text = Profile.IPPort;
            txtID.Text = Profile.ID;
            txtPassword.Text = Profile.Password;
        }

        ProfileCenter.MDCProfile Profile;

        public override bool IsModity()
        {
            return txtUKey.Text != Profile.Key || txtIPPort.Text != Profile.IPPort ||
                txtID.Text != Profile.ID || txtPassword.Text != Profile.Password;
        }

        public override bool IsVerify()
        {
            Profile.Key = txtUKey.Text;
            Profile.IPPort = txtIPPort.Text;
            Profile.ID = txtID.Text;
            Profile.Password = txtPassword.Text;
            // Returns true whatever the boxes contain.
            return true;
        }
    }
}
