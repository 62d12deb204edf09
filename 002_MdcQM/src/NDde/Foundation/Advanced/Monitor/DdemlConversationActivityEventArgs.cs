/*
 * Event data for one DDEML conversation activity: the service and topic names, whether the
 * conversation was established, and the client and server handles. The task handle goes to the
 * base class. Every value is set once in the constructor and exposed through read-only properties.
 */
using System;
using NDde;

namespace NDde.Foundation.Advanced.Monitor
{
  internal sealed class DdemlConversationActivityEventArgs : DdemlActivityEventArgs
  {
    private bool _Established = false ;
    private string _Service = "" ;
    private string _Topic = "" ;
    private IntPtr _ClientHandle = IntPtr.Zero ;
    private IntPtr _ServerHandle = IntPtr.Zero ;
    public DdemlConversationActivityEventArgs(
      string service,
      string topic,
      bool established,
      IntPtr clientHandle,
      IntPtr serverHandle,
      IntPtr taskHandle
    ) : base(taskHandle)
    {
      this._Service = service ;
      this._Topic = topic ;
      this._Established = established ;
      this._ClientHandle = clientHandle ;
      this._ServerHandle = serverHandle ;
    }
    public string Service { get { return this._Service ; } }
    public string Topic { get { return this._Topic ; } }
    public bool IsEstablished { get { return this._Established ; } }
    public IntPtr ClientHandle { get { return this._ClientHandle ; } }
    public IntPtr ServerHandle { get { return this._ServerHandle ; } }
  }
}
