/*
 * Adds nothing to the request-id base; it passes session, type and supported version through
 * unchanged.
 */
namespace IBProxyServer
{
    public abstract class CRMRealtimeReqIdBase : CRMReqIdBase
    {
        protected CRMRealtimeReqIdBase(IBSession parent, CRMessageType messageType, int supportVersion)
            : base(parent, messageType, supportVersion)
        { }
    }
}
