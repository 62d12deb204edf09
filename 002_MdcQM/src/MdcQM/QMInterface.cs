/*
 * Declares the contracts and enums shared across the quote manager, with no logic of its own.
 * IRemoteQuotationRequest is the entry point for quotation work items, and each of its calls
 * answers with a WorkResult. IProxy describes a service that can be started and stopped and that
 * reports its ProxyState, its last activity times and its UI hooks. The enums carry the values
 * these members exchange, and IBackgroundListener has a single Heartbeat call.
 */
using System;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;
using static MdcQM.ProfileCenter;

namespace MdcQM
{
    public enum WorkMode
    {
        Disposable,
        Daemon
    }

    public enum ProxyState
    {
        Stoped,
        TroubleStop,
        StartFail,
        Starting,
        Started,
        StartedWarning,
        Stoping
    }
    
    #region Interface _ IRemoteQuotationRequest

    /// <summary>
    /// IRemoteQuotationRequest介面
    /// </summary>
    public interface IRemoteQuotationRequest
    {
        /// <summary>
        /// All five calls share one shape, a typed local work item in and a WorkResult out, so a
        /// caller can dispatch any of them and handle the result the same way.
        /// </summary>
        WorkResult RequestFindSymbol(WorkFindSymbolLocal work);
        WorkResult SubscribeSymbolL1(WorkSubscribeL1Local work);
        WorkResult SubscribeSymbolL2(WorkSubscribeL2Local work);
        WorkResult RequestHistory(WorkRequestHistoryLocal work);
        WorkResult RequestTickHistory(WorkRequestTickHistoryLocal work);
    }

    #endregion
    
    #region Interface _ IProxy
    
    /// <summary>
    /// IProxy介面
    /// </summary>
    public interface IProxy
    {
        /// <summary>
        /// Start and Stop return nothing, so their outcome is read back through ProxyState and
        /// StateString.
        /// </summary>
        void Start();
        void Stop();

        string ServiceName { get; }
        ProxyState ProxyState { get; }
        PluginType PluginType { get; }
        string StateString { get; }
        string UKey { get; }
        string Alias { get; }
        DateTime LastWork { get; }
        DateTime LastSend { get; }
        DateTime LastRecv { get; }
        Image ServiceImage { get; }
        string ServiceDescription { get; }
        string ServiceDetail { get; }
        void ShowFormState();
        void CancelFormState();
        void ShowDialogSetup(IWin32Window owner);
        PluginBaseSet PluginSet { get; }
        WorkItemBase[] SnapWorks();
        object GetProxyObject { get; }
    }

    #endregion
    
    #region Enums

    /// <summary>
    /// K棒類別
    /// </summary>
    public enum BarType
    {
        Tick,
        Minute,
        Day
    }

    /// <summary>
    /// Plugin類型
    /// </summary>
    public enum PluginType
    {
        RemoteQuote,
        Local
    }
    
    /// <summary>
    /// Working result
    /// </summary>
    /// <remarks>
    /// 工作完成時回報的結果
    /// </remarks>
    public enum WorkResult
    {
        Done,
        AcceptAsyncWait,
        Reject,
        RetryLater,
        Next
    }

    /// <summary>
    /// 背景工作狀態
    /// </summary>
    public enum WorkState
    {
        NotStart,
        Resume,
        Retry,
        Remove,
        Suspend
    }

    /// <summary>
    /// 標的物種類
    /// </summary>
    public enum CommodityCategory
    {
        /// <summary>
        /// Values are explicit and start at 1, so an unset CommodityCategory field, which defaults
        /// to 0, matches none of the named members.
        /// </summary>
        Stock = 1,
        StockWarrant = 2,
        Index = 3,
        StockOption = 4,
        IndexOption = 5,
        FutureOption = 6,
        Future = 7
    }
    
    #endregion
    
    public interface IBackgroundListener
    {
        void Heartbeat();
    }
}
