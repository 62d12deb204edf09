/*
 * Base for plugin settings controls. The host sets Proxy and PluginSet, and both checks return
 * false until a subclass overrides them.
 */
using System.Windows.Forms;

namespace MdcQM
{
    public class UCSetupBase : UserControl
    {
        public IProxy Proxy;
        public ProfileCenter.PluginBaseSet PluginSet;

        public UCSetupBase()
        { }

        public virtual bool IsModity()
        {
            return false;
        }

        public virtual bool IsVerify()
        {
            return false;
        }
    }
}
