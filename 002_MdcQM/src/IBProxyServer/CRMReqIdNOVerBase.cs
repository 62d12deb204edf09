/*
 * Request-id message base whose version field is read only when the session's server version is
 * below 124; otherwise nothing is consumed and Version stays 0.
 */
using System;

namespace IBProxyServer
{
    public abstract class CRMReqIdNOVerBase : CRMBase
    {
        protected CRMReqIdNOVerBase(IBSession parent, CRMessageType messageType, int supportVersion)
            : base(parent, messageType)
        {
            // Example: server version 123 reads and checks the version, while 124 skips it.
            if (parent.ServerVersion < 124)
            {
                this.Version = parent.ReadInt();
                if (this.Version > supportVersion)
                {
                    throw new IBPSException(IBPSErrorCode.MessageVersionNotSupport,
                        String.Format("{0} support less v{1} only, unknow v{2}", messageType, supportVersion, this.Version));
                }
            }
        }

        public int ReqId { get; protected set; }
    }
}
