/*
 * Parses a StartApi client message from the session: a client id integer, then a capabilities
 * string only when the message version is 2 or higher.
 */
using System;

using System.Net.Sockets;


namespace IBProxyServer {
    /** <summary>訊息範例 - StartApi</summary> */
    public class CRMStartApi : CRMBase {
         internal CRMStartApi(IBSession parent)
			:base(parent, CRMessageType.StartApi, 2) {
        
				ClientId = parent.ReadInt();
            if (Version >= 2) {
				    Capabilities = parent.ReadString();
            }
        }

        public Int32 ClientId { get; private set; }
        public String Capabilities { get; private set; }         
	}

}
