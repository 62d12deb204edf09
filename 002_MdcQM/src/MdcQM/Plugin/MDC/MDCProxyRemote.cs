/*
 * These are the entry points through which the host hands local works to this proxy. Each returns
 * Next while the background worker is not running. Find-symbol and history requests also return
 * RetryLater unless the state is Started, and otherwise queue a matching remote work and return
 * AcceptAsyncWait. Subscriptions skip the state check and return Done when the unique key is
 * already in SubscribeRemotes.
 */
using static MdcQM.LogCenter;
using MdcCSApi;
using System.Windows.Forms;
using MdcQM.Plugin;

namespace MdcQM.Plugin.MDC
{
    public partial class MDCProxy : MdcSession, IProxy, IRemoteQuotationRequest, IBackgroundListener
    {
        #region IRemoteQuotationRequest 介面實作

        WorkResult IRemoteQuotationRequest.RequestFindSymbol(WorkFindSymbolLocal work)
        {
            if (!BGWorker.IsRunning)
                return WorkResult.Next;

            if (State_ != ProxyState.Started)
                return WorkResult.RetryLater;

            // The first search with an empty or missing cache starts the one-time commodity
            // download. The search itself is still queued, so a search run before the download
            // lands finds no table.
            if (Financial.IsEmptyCommoditys())
            {
                CommodityReload();
            }

            BGWorker.Add(new MDCWorkFindSymbolRemote(this, work));
            return WorkResult.AcceptAsyncWait;
        }

        WorkResult IRemoteQuotationRequest.SubscribeSymbolL1(WorkSubscribeL1Local work)
        {
            if (!BGWorker.IsRunning)
                return WorkResult.Next;

            // Only an existing key is checked here; the key is added to the table later, in
            // SubscribeQuote_.
            lock (SubscribeRemotes)
            {
                if (SubscribeRemotes.ContainsKey(work.UniqueKey))
                    return WorkResult.Done;
            }
            
            BGWorker.Add(new MDCWorkSubscribeL1Remote(this, work));
            return WorkResult.AcceptAsyncWait;
        }

        WorkResult IRemoteQuotationRequest.SubscribeSymbolL2(WorkSubscribeL2Local work)
        {
            if (!BGWorker.IsRunning)
                return WorkResult.Next;

            lock (SubscribeRemotes)
            {
                if (SubscribeRemotes.ContainsKey(work.UniqueKey))
                    return WorkResult.Done;
            }

            BGWorker.Add(new MDCWorkSubscribeL2Remote(this, work));
            return WorkResult.AcceptAsyncWait;
        }

        WorkResult IRemoteQuotationRequest.RequestHistory(WorkRequestHistoryLocal work)
        {
            if (!BGWorker.IsRunning)
                return WorkResult.Next;

            if (State_ != ProxyState.Started)
                return WorkResult.RetryLater;

            BGWorker.Add(new MDCWorkRequestHistoryRemote(this, work));
            return WorkResult.AcceptAsyncWait;
        }

        WorkResult IRemoteQuotationRequest.RequestTickHistory(WorkRequestTickHistoryLocal work)
        {
            if (!BGWorker.IsRunning)
                return WorkResult.Next;

            if (State_ != ProxyState.Started)
                return WorkResult.RetryLater;

            BGWorker.Add(new MDCWorkRequestTickHistoryRemote(this, work));
            return WorkResult.AcceptAsyncWait;
        }

        #endregion
    }
}
