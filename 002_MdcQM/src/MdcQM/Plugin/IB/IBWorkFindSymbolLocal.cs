/*
 * Carries one contract-data request from an IB session through a symbol lookup and writes the
 * results back to the same session. The constructor copies exchange, category and symbol out of
 * the request into the base properties. Each HaWorking call acts on the current State. From
 * NotStart or Retry it hands this item to the proxy's parent through RequestFindSymbol. After
 * AsyncResponse has set Resume, it sends one contract-data reply per commodity and then an end
 * marker. RaiseLastSend and RaiseLastRecv are called on the proxy around these exchanges.
 */
using MdcCSApi;

namespace MdcQM.Plugin.IB
{
    public class IBWorkFindSymbolLocal : WorkFindSymbolLocal
    {
        /// <summary>
        /// Supplies logging and the parent that performs the lookup; it is also returned as Mine.
        /// </summary>
        IBProxy Proxy_;
        /// <summary>
        /// Every reply, including the end marker, is sent on this session.
        /// </summary>
        IBProxyServer.IBSession Session_;
        /// <summary>
        /// Every reply is built from this request.
        /// </summary>
        IBProxyServer.CRMRequestContractData Message_;

        public IBWorkFindSymbolLocal(IBProxy proxy, IBProxyServer.IBSession session,
            IBProxyServer.CRMRequestContractData message)
        {
            // Proxy_ must be assigned before the WriteLog call below; WriteLog silently drops the
            // message while Proxy_ is null.
            Proxy_ = proxy;
            Session_ = session;
            Message_ = message;

            Exchange = Message_.Exchange;
            Category = IBToolkit.IBCategory2CommodityCategory(Message_.SecType);
            // Prefers LocalSymbol over Symbol, and gives an empty string when both are empty.
            Symbol = IBToolkit.GetSymbol(message.LocalSymbol, message.Symbol);

            WriteLog(LogCenter.LogState.Information, string.Format("發出商品查詢 UKey:{0}-{1}-{2} Ext:[{3}]",
                Proxy_.Profile.Key, Session_.SessionId, Message_.ReqId, Message_.ToString()));
        }

        public override void WriteLog(LogCenter.LogState logState, string logString)
        {
            // A null proxy means the log line is discarded, not an error.
            if (Proxy_ != null)
            {
                Proxy_.WriteLog(logState, logString);
            }
        }

        public override void HaWorking()
        {
            switch (State)
            {
                case WorkState.NotStart:
                case WorkState.Retry:
                    Proxy_.RaiseLastSend();
                    // The cast throws InvalidCastException if the proxy's Parent does not
                    // implement IRemoteQuotationRequest.
                    switch (((IRemoteQuotationRequest)Proxy_.Parent).RequestFindSymbol(this))
                    {
                        // Next and RetryLater both leave the item in Retry, so the lookup is
                        // issued again on a later pass.
                        case WorkResult.Next: State = WorkState.Retry; break;
                        case WorkResult.Done:
                        case WorkResult.Reject:
                            State = WorkState.Remove; break;
                        case WorkResult.RetryLater: State = WorkState.Retry; break;
                        // Suspend makes NeedWork false, so the item stays idle until AsyncResponse
                        // moves it to Resume.
                        case WorkResult.AcceptAsyncWait: State = WorkState.Suspend; break;
                    }
                    break;

                case WorkState.Resume:

                    // Remove is set before anything is sent, so this item finishes after this one
                    // delivery pass.
                    State = WorkState.Remove;
                    // A null or empty result sends no contract rows, but the end marker below
                    // still goes out.
                    if (ResponseCommoditys != null && ResponseCommoditys.Length > 0)
                    {
                        foreach (Commodity commodity in ResponseCommoditys)
                        {
                            IBProxyServer.SRMContractData srm = new IBProxyServer.SRMContractData(Message_);
                            srm.Symbol = commodity.Root;
                            srm.SecType = IBToolkit.CommodityCategory2IBCategory(commodity.Category);
                            // An Expiry of 0 is replaced by a fixed literal; any other value is
                            // sent as its decimal digits.
                            srm.Expiry = (commodity.Expiry == 0) ? "20491231" : commodity.Expiry.ToString();
                            srm.Strike = commodity.Strike;
                            srm.Right = commodity.Side;
                            srm.Exchange = commodity.Exchange;
                            srm.Currency = commodity.Currency;
                            srm.LocalSymbol = commodity.Code;
                            srm.MarketName = commodity.Name;
                            // The commodity Code fills both LocalSymbol and TradingClass, and the
                            // single Exchange also fills ValidExchanges.
                            srm.TradingClass = commodity.Code;
                            srm.ValidExchanges = commodity.Exchange;
                            Session_.Send(srm);
                            Proxy_.RaiseLastRecv();
                        }
                    }
                    // Exactly one end marker is sent per delivery pass, whatever the number of
                    // rows.
                    Session_.Send(new IBProxyServer.SRMContractDataEnd(Message_));
                    Proxy_.RaiseLastRecv();
                    break;
                default:
                    break;
            }
        }

        public override IProxy Mine { get { return Proxy_; } }
    }
}
