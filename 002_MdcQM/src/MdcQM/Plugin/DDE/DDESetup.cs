/*
 * Setup panel that edits a DDE profile's key and service. OnLoad copies both values from the
 * profile into text boxes, and IsModity reports whether either box differs from the profile.
 * IsVerify writes both values back to the profile and always returns true.
 */
using System;
using System.Windows.Forms;

namespace MdcQM.Plugin.DDE {
    public partial class DDESetup : UCSetupBase {
        private ProfileCenter.DDEProfile Profile;
        public DDESetup() {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // The key box is editable only when a Proxy is present.
            txtUKey.Enabled = ( Proxy != null );
            Profile = PluginSet as ProfileCenter.DDEProfile;
            txtUKey.Text = Profile.Key;
            txtService.Text = Profile.Service;
        }

        public override bool IsModity() {
            Boolean ret = false;
            if (txtUKey.Text != Profile.Key) ret = true;
            if (txtService.Text != Profile.Service) ret = true;
            return ret;
        }

        public override bool IsVerify() {
            Boolean ret = true;
            if (ret) {
                // Save
                Profile.Key = txtUKey.Text;
                Profile.Service = txtService.Text;
            }
            return ret;
        }
    }
}
