/*
 * Builds the reply to a connection handshake, sent as two bare fields: the server version, then
 * the connection time. It implements ISRMBase directly instead of deriving from SRMBase, so
 * SendByteArray writes the fields itself.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IBProxyServer
{
    /// <summary>
    /// 連線握手回應: 伺服器版本與連線時間, 沒有訊息編號與版本欄位
    /// </summary>
    public class SRMRawAck : ISRMBase
    {
        public SRMRawAck(int serverVersion, string connectionTime)
        {
            ServerVersion = serverVersion;
            ConnectionTime = connectionTime;
        }

        public int ServerVersion { get; private set; }
        public string ConnectionTime { get; private set; }

        public List<byte> SendByteArray(IBSession sess)
        {
            // Each call builds a fresh list holding just these two fields, in this order.
            List<byte> ret = new List<byte>();
            ret.AddParameter(ServerVersion);
            ret.AddParameter(ConnectionTime);
            return ret;
        }

        public bool GoNext()
        {
            // Always false for this message.
            return false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ServerVersion:");
            sb.Append(ServerVersion);
            sb.Append(", ConnectionTime:");
            sb.Append(ConnectionTime);
            return sb.ToString();
        }
    }
}
