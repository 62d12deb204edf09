/*
 * Versioned client message base that also carries a request id, which is left for subclasses to
 * assign.
 */
namespace IBProxyServer
{
    public abstract class CRMReqIdBase : CRMBase
    {
        protected CRMReqIdBase(IBSession parent, CRMessageType messageType, int supportVersion)
            : base(parent, messageType, supportVersion)
        { }

        public int ReqId { get; protected set; }
    }
}
