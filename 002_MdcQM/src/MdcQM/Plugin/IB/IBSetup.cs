/*
 * Settings control for the IB plugin. On load it copies the profile's key and port into the
 * controls. IsModity reports whether either value differs, and IsVerify writes both back to the
 * profile.
 */
using System;
using System.Windows.Forms;

namespace MdcQM.Plugin.IB
{
    public partial class IBSetup : UCSetupBase
    {
        public IBSetup()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The key box can be edited only when a proxy was assigned before loading.
            txtUKey.Enabled = (Proxy != null);
            Profile = PluginSet as ProfileCenter.IBProfile;
            txtUKey.Text = Profile.Key;
            numPort.Value = Profile.Port;
        }

        ProfileCenter.IBProfile Profile;

        public override bool IsModity()
        {
            bool IsModity = false;
            if (txtUKey.Text != Profile.Key)
            {
                IsModity = true;
            }
            if (numPort.Value != Profile.Port)
            {
                IsModity = true;
            }
            return IsModity;
        }

        public override bool IsVerify()
        {
            bool ok = true;

            if (ok)
            {
                Profile.Key = txtUKey.Text;
                // The spinner's 1 to 65535 range keeps this cast to ushort within range.
                Profile.Port = (ushort)numPort.Value;
            }

            return ok;
        }
    }
}
