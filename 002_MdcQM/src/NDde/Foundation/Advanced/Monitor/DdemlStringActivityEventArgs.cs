/*
 * Carries the details of one DDEML string activity to monitor event handlers: the string itself
 * and the kind of action, alongside the task handle held by the base class. Both values are set
 * once in the constructor and are only read afterwards.
 */
namespace NDde.Foundation.Advanced.Monitor
{
    using System;
    using System.Runtime.CompilerServices;

    internal sealed class DdemlStringActivityEventArgs : DdemlActivityEventArgs
    {
        private string _Value = "";
        private NDde.Foundation.Advanced.Monitor.DdemlStringActivityType _Action = NDde.Foundation.Advanced.Monitor.DdemlStringActivityType.Create;

        public DdemlStringActivityEventArgs(string value, NDde.Foundation.Advanced.Monitor.DdemlStringActivityType action, IntPtr taskHandle)
            : base(taskHandle)
        {
            this._Value = value;
            this._Action = action;
        }

        public string Value
        {
            get
            {
                return this._Value;
            }
        }

        public NDde.Foundation.Advanced.Monitor.DdemlStringActivityType Action
        {
            get
            {
                return this._Action;
            }
        }
    }
}
