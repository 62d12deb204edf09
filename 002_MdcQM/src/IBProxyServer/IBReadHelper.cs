/*
 * Empty class with a parameterless constructor; it holds no state or behavior.
 */
using System.Windows.Forms;

namespace IBProxyServer
{
    class IBReadHelper
    {
        public IBReadHelper()
        {
        }
    }
}
