/*
 * Client request for the server's current time; it adds no fields of its own beyond what CRMBase
 * sets up.
 */
namespace IBProxyServer {
    /// <summary>
    /// 客戶端送出的要求本機時間
    /// </summary>
    public class CRMRequestCurrentTime : CRMBase {
        internal CRMRequestCurrentTime(IBSession parent)
            : base(parent, CRMessageType.RequestCurrentTime, 1) 
        {
        }
    }
}
