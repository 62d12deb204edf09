/*
 * MDCProxy connects to an MDC market data server through its MdcSession base and acts as a remote
 * quote plugin. IProxy.Start and IProxy.Stop move a ProxyState machine, and OnConnectionState
 * moves it on as the connection advances; every change goes through SetState, which logs it and
 * asks the parent form to refresh the plugin's row. Quote subscriptions are tracked twice.
 * SubscribeRemotes is keyed by the local work's unique key. QuoteCaches is keyed by the tab-joined
 * MDC exchange and code, and each entry fans an incoming quotation out to all its works.
 * FinancialCache is loaded on start and saved on a full stop, and the state form is built on first
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Text;
using static MdcQM.LogCenter;
using MdcCSApi;
using MdcQM.Plugin;
using System.IO;

namespace MdcQM.Plugin.MDC
{
    public partial class MDCProxy : MdcSession, IProxy, IRemoteQuotationRequest, IBackgroundListener
    {
        //! UI表單物件
        private frmState frmState_ = null;

        //! 期貨快取相關
        public FinancialCache Financial;

        //! 商品資料請求類別常數
        private static uint CommodityRequestId = 1000;

        //! 商品資料請求是否已經送出過了
        private bool CommodityRequest_do = false;

        //! 最後一次執行工作的時間
        private DateTime LastWork_ = DateTime.MinValue;

        //! 最後一次傳送資料的時間
        private DateTime LastSend_ = DateTime.MinValue;

        //! 最後一次接收資料的時間
        private DateTime LastRecv_ = DateTime.MinValue;

        //! 帳號資訊
        private List<KeyValuePair<string, string>> AccountInfos = new List<KeyValuePair<string, string>>();

        //! 報價快取
        private Dictionary<string, MDCQuoteCache> QuoteCaches = new Dictionary<string, MDCQuoteCache>();

        //! 訂閱中的遠端工作
        private Dictionary<string, WorkSubscribeRemoteBase> SubscribeRemotes = new Dictionary<string, WorkSubscribeRemoteBase>();

        //! 背景工作物件
        private BackgroundWork BGWorker;

        //! 是否是第一次啟動(用於處理啟動與中止時的狀態顯示改變)
        private bool firstStart_;

        //! 目前元件的服務狀態
        private ProxyState State_;

        //! 目前元件的服務狀態文字內容
        private string StateString_;

        public MDCProxy(frmMain parent, ProfileCenter.MDCProfile profile, ListViewItem ui)
            : base(true, true)
        {
            Parent = parent;
            Profile = profile;
            UI = ui;
            // The background worker calls back into this proxy through IBackgroundListener, so
            // Heartbeat refreshes LastWork on each heartbeat, every 1000 ms.
            BGWorker = new BackgroundWork(this, 1000);
            // MyDataFolder reads Profile.Key, so Profile has to be assigned before this line; the
            // cache files live in the "data" folder under the application base directory, in a
            // subfolder named after the profile key.
            Financial = new FinancialCache(profile.Key, MyDataFolder);
        }

        public frmMain Parent { get; private set; }

        public ProfileCenter.MDCProfile Profile { get; private set; }

        public ListViewItem UI { get; private set; }

        /// <summary>
        /// Per-symbol subscription record. Quotation holds the latest quote so that a work joining
        /// later can be answered at once, and Works holds every remote work subscribed to that
        /// symbol, keyed by the local unique key.
        /// </summary>
        public class MDCQuoteCache
        {
            public MDCQuoteCache(string symbolKey)
            {
                SymbolKey = symbolKey;
            }
            public string SymbolKey { get; private set; }
            public Mdcs_Quotation Quotation = null;
            public Dictionary<string, WorkSubscribeRemoteBase> Works = new Dictionary<string, WorkSubscribeRemoteBase>();
        }

        #region 事件處理

        //// 接收用戶端事件 ////

        override protected void OnCommodityResponse(UInt32 RequestId, MdcCSApi.CommodityResponse Response)
        {
            RaiseLastRecv();

            // Answers to any other request id are ignored. The current continuous-contract list is
            // passed along so the cache can add an entry for each continuous code.
            if (RequestId == MDCProxy.CommodityRequestId)
            {
                Financial.onCommodityResponse(RequestId, Response, GetContinuous());
            }
        }

        override protected void OnCommodityChange(MdcCSApi.Commodity Commodity, MdcCSApi.CommodityMethod Method)
        {
            RaiseLastRecv();

            Financial.onCommodityChange(Commodity, Method);
        }

        private delegate void ContinuousChangeHandler(ContinuousCode Continuous);
        /// <summary>
        /// Called from the session's thread, so the call is sent again onto the form's UI thread
        /// through Invoke. The row key "exchange\tcode" is the same one ShowFormState uses, so an
        /// existing row is updated in place and an unknown code gets a new row. All exceptions are
        /// swallowed.
        /// </summary>
        override protected void OnContinuousChange(ContinuousCode Continuous)
        {
            try
            {
                frmState frm = frmState_;
                if (frm != null)
                {
                    if (frm.InvokeRequired)
                    {
                        frm.Invoke(new ContinuousChangeHandler(OnContinuousChange), new object[] { Continuous });
                    }
                    else
                    {
                        // The tab is looked up by its name "CC", which ShowFormState gave it; the
                        // first double-buffered list on that page is taken as the table.
                        TabPage page = frmState_.tabInfo.TabPages["CC"];

                        ListViewDoubleBuffered list = null;
                        foreach (Control c in page.Controls)
                        {
                            list = c as ListViewDoubleBuffered;
                            if (list != null) break;
                        }
                        if (list != null)
                        {
                            string exch = Financial.ExchMDC2MC(Continuous.ExchangeAbbr);
                            string code = Continuous.CommodityCode;
                            string key = string.Format("{0}\t{1}", exch, code);
                            ListViewItem item = list.Items[key];
                            if (item == null)
                            {
                                item = list.Items.Add(key, exch, 0);
                                item.SubItems.Add(code);
                                item.SubItems.Add(Continuous.CommodityName);
                                item.SubItems.Add(Continuous.NowRefCode);
                                item.SubItems.Add(Continuous.NextUtcDateTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm"));
                                item.SubItems.Add(Continuous.NextRefCode);
                            }
                            else
                            {
                                item.SubItems[2].Text = Continuous.CommodityName;
                                item.SubItems[3].Text = Continuous.NowRefCode;
                                item.SubItems[4].Text = Continuous.NextUtcDateTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm");
                                item.SubItems[5].Text = Continuous.NextRefCode;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        #endregion 事件處理

        #region IProxy 介面實作

        /// <summary>
        /// Only a stopped or failed proxy can be started; other states just log why the request was
        /// refused. Success here leaves the state at Starting, and Started is only reached later,
        /// when OnConnectionState sees Running.
        /// </summary>
        void IProxy.Start()
        {
            switch (State_)
            {
                case ProxyState.Stoped:
                case ProxyState.StartFail:
                case ProxyState.TroubleStop:
                    try
                    {
                        SetState(ProxyState.Starting, LogState.Information, string.Format("啟動服務中, 參數:{0}", Profile.ToString()));
                        // The cache is loaded before connecting, so commodity and exchange
                        // mappings are ready when the first callbacks arrive.
                        Financial.Load();
                        // Set before Start so that an early Disconnected is reported as StartFail.
                        firstStart_ = true;
                        Start(Profile.IPPort, Profile.ID, Profile.Password, "QM");
                        BGWorker.Start();
                    }
                    catch (Exception ex)
                    {
                        // Any exception from loading, connecting or starting the worker leaves the
                        // proxy in StartFail, from which Start may be called again.
                        SetState(ProxyState.StartFail, LogState.Error, string.Format("啟動服務失敗! 原因:{0}", ex.Message));
                    }
                    break;
                case ProxyState.Starting:
                    WriteLog(LogState.Error, "嘗試啟動服務失敗! 原因:服務處於啟動中");
                    break;
                case ProxyState.Started:
                case ProxyState.StartedWarning:
                    WriteLog(LogState.Error, "嘗試啟動服務失敗! 原因:服務已經啟動");
                    break;
                case ProxyState.Stoping:
                    WriteLog(LogState.Error, "嘗試啟動服務失敗! 原因:服務處於結束工作中");
                    break;
            }
        }

        /// <summary>
        /// From Started or StartedWarning this does a full shutdown: it closes the session, stops
        /// the worker, clears both subscription tables, hands queued remote works back to their
        /// local works and saves the cache. From the stopped or failed states it only closes the
        /// session and stops the worker, with no change of state; OnConnectionState uses this after
        /// it has already set StartFail.
        /// </summary>
        void IProxy.Stop()
        {
            switch (State_)
            {
                case ProxyState.Started:
                case ProxyState.StartedWarning:
                    try
                    {
                        SetState(ProxyState.Stoping, LogState.Information, "中止服務中...");
                        try
                        {
                            // Errors from closing the session are ignored so that the rest of the
                            // cleanup still runs.
                            Close();
                        }
                        catch
                        { }
                        WorkItemBase[] works = null;
                        if (BGWorker.IsRunning)
                        {
                            works = BGWorker.Stop();
                        }
                        QuoteCaches.Clear();
                        SubscribeRemotes.Clear();
                        // Each local work behind a pending find or subscribe work loses its remote
                        // link and is set to Retry, so it can be handed out again.
                        foreach (WorkItemBase work in works)
                        {
                            if (work is WorkFindSymbolRemote)
                            {
                                var remote = work as WorkFindSymbolRemote;
                                remote.LocalWork.RemoteWork = null;
                                remote.LocalWork.State = WorkState.Retry;
                            }
                            else if (work is WorkSubscribeRemoteBase)
                            {
                                var remote = work as WorkSubscribeRemoteBase;
                                remote.LocalWork.RemoteWork = null;
                                remote.LocalWork.State = WorkState.Retry;
                            }
                        }
                        Financial.Save();
                        SetState(ProxyState.Stoped, LogState.Information, "服務已中止");
                    }
                    catch (Exception ex)
                    {
                        // If cleanup throws, the state goes back to Started and the error is
                        // logged.
                        SetState(ProxyState.Started, LogState.Error, string.Format("中止服務失敗! 原因:{0}", ex.Message));
                    }
                    break;

                case ProxyState.Starting:
                    WriteLog(LogState.Error, "中止服務失敗! 原因:服務正處於啟動工作中");
                    break;

                case ProxyState.Stoping:
                    WriteLog(LogState.Error, "中止服務失敗! 原因:服務已處於結束工作中");
                    break;

                case ProxyState.Stoped:
                case ProxyState.TroubleStop:
                case ProxyState.StartFail:
                    try
                    {
                        Close();
                    }
                    catch
                    { }
                    if (BGWorker.IsRunning)
                    {
                        BGWorker.Stop();
                    }
                    break;
            }
        }

        String IProxy.ServiceName { get { return "MDC"; } }

        ProxyState IProxy.ProxyState { get { return State_; } }

        PluginType IProxy.PluginType { get { return PluginType.RemoteQuote; } }

        string IProxy.StateString { get { return StateString_; } }

        string IProxy.UKey { get { return Profile.Key; } }

        string IProxy.Alias { get { return Profile.Alias; } }

        DateTime IProxy.LastWork { get { return LastWork_; } }

        DateTime IProxy.LastSend { get { return LastSend_; } }

        DateTime IProxy.LastRecv { get { return LastRecv_; } }

        Image IProxy.ServiceImage { get { return MdcQM.Properties.Resources.PluginImgMDC; } }

        string IProxy.ServiceDescription
        {
            get
            {
                return "MDC(Market Data Center) Remote Plugin\r\n"
                    + "支援 MDC API 0.9.13 版本的用戶端，可以讓您連到 MDC 行情伺服器，取得商品資訊以及訂閱即時行情功能。";
            }
        }

        /// <summary>
        /// Builds the multi-line text from the state string, host, login ID, the account's "Expire"
        /// entry when present (only the first one) and the number of background works.
        /// </summary>
        string IProxy.ServiceDetail
        {
            get
            {
                var text = new StringBuilder();
                {
                    text.AppendFormat("服務狀態：{0}\r\n", StateString_);
                    text.AppendFormat("行情主機：{0}\r\n", Profile.IPPort);
                    text.AppendFormat("登入帳號：{0}\r\n", Profile.ID);
                    foreach (KeyValuePair<string, string> info in AccountInfos)
                    {
                        if (info.Key == "Expire")
                        {
                            text.AppendFormat("帳號到期：{0}\r\n", info.Value);
                            break;
                        }
                    }
                    text.AppendFormat("背景工作：{0}\r\n", BGWorker.WorksCount);
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// The form and its two tabs are built only on the first call; later calls just bring the
        /// existing form to the front. All exceptions are swallowed.
        /// </summary>
        void IProxy.ShowFormState()
        {
            try
            {
                if (frmState_ == null)
                {
                    frmState_ = new frmState();
                    frmState_.Proxy = this;

                    // 帳號資訊
                    {
                        frmState_.tabInfo.TabPages.Add("AI", "帳號資訊");
                        var page = frmState_.tabInfo.TabPages["AI"];
                        var list = new ListViewDoubleBuffered();
                        list.View = View.Details;
                        list.Dock = DockStyle.Fill;
                        list.MultiSelect = false;
                        list.FullRowSelect = true;
                        list.HeaderStyle = ColumnHeaderStyle.Nonclickable;
                        list.ShowGroups = false;
                        page.Padding = new Padding(3, 3, 3, 3);
                        list.Columns.AddRange(new ColumnHeader[] { new ColumnHeader(), new ColumnHeader() });
                        list.Columns[0].Text = "欄位";
                        list.Columns[0].Width = 60;
                        list.Columns[1].Text = "值";
                        list.Columns[1].Width = 500;
                        foreach (KeyValuePair<string, string> info in AccountInfos)
                        {
                            ListViewItem item = new ListViewItem();
                            item.Text = info.Key;
                            item.SubItems.Add(info.Value);
                            list.Items.Add(item);
                        }
                        page.Controls.Add(list);
                    }

                    // 連續月資訊
                    {
                        // The name "CC" and the row keys built below must match what
                        // OnContinuousChange looks up, or its updates will add duplicate rows.
                        frmState_.tabInfo.TabPages.Add("CC", "連續月資訊");
                        TabPage page = frmState_.tabInfo.TabPages["CC"];
                        ListViewDoubleBuffered list = new ListViewDoubleBuffered();
                        list.View = View.Details;
                        list.Dock = DockStyle.Fill;
                        list.MultiSelect = false;
                        list.FullRowSelect = true;
                        list.HeaderStyle = ColumnHeaderStyle.Nonclickable;
                        list.ShowGroups = false;
                        page.Padding = new Padding(3, 3, 3, 3);
                        list.Columns.AddRange(new ColumnHeader[] {
                            new ColumnHeader(), 
                            new ColumnHeader(), 
                            new ColumnHeader(), 
                            new ColumnHeader(), 
                            new ColumnHeader(), 
                            new ColumnHeader()
                        });
                        list.Columns[0].Text = "交易所";
                        list.Columns[0].Width = 60;
                        list.Columns[1].Text = "連續月";
                        list.Columns[1].Width = 80;
                        list.Columns[2].Text = "商品名稱";
                        list.Columns[2].Width = 120;
                        list.Columns[3].Text = "對應商品";
                        list.Columns[3].Width = 80;
                        list.Columns[4].Text = "切換時間";
                        list.Columns[4].Width = 110;
                        list.Columns[5].Text = "切換商品";
                        list.Columns[5].Width = 80;
                        page.Controls.Add(list);

                        try
                        {
                            var conts = GetContinuous();
                            // Sorts by exchange abbreviation, then by commodity code.
                            Array.Sort<ContinuousCode>(conts, (a, b) =>
                                {
                                    int ret = string.Compare(a.ExchangeAbbr, b.ExchangeAbbr);
                                    if (ret > 0) return 1;
                                    if (ret < 0) return -1;
                                    return string.Compare(a.CommodityCode, b.CommodityCode);
                                });
                            foreach (ContinuousCode cc in conts)
                            {
                                string exch = Financial.ExchMDC2MC(cc.ExchangeAbbr);
                                string code = cc.CommodityCode;
                                string key = string.Format("{0}\t{1}", exch, code);
                                ListViewItem item = list.Items.Add(key, exch, 0);
                                item.SubItems.Add(code);
                                item.SubItems.Add(cc.CommodityName);
                                item.SubItems.Add(cc.NowRefCode);
                                item.SubItems.Add(cc.NextUtcDateTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm"));
                                item.SubItems.Add(cc.NextRefCode);
                            }
                        }
                        catch
                        {
                        }
                    }
                    frmState_.Show();
                }
                else
                {
                    frmState_.Activate(); 
                }
            }
            catch
            {
            }
        }

        void IProxy.CancelFormState()
        {
            frmState_ = null;
        }

        /// <summary>
        /// Shown modally and disposed once the dialog closes.
        /// </summary>
        void IProxy.ShowDialogSetup(IWin32Window owner)
        {
            // 顯示設定對話窗
            var frm = new frmSetupBase();
            frm.SetupPluginSet(Profile, this);
            frm.ShowDialog(owner);
            frm.Dispose();
        }

        ProfileCenter.PluginBaseSet IProxy.PluginSet
        {
            get { return Profile; }
        }

        WorkItemBase[] IProxy.SnapWorks()
        {
            return BGWorker.SnapWorks();
        }

        object IProxy.GetProxyObject
        {
            get { return this; }
        }

        #endregion IProxy 介面實作

        #region IRemoteQuotationRequest 介面實作

        public bool SubscribeQuoteL1(MDCWorkSubscribeL1Remote work)
        {
            return SubscribeQuote_(work, QuotationType.Deal);
        }

        public bool SubscribeQuoteL2(MDCWorkSubscribeL2Remote work)
        {
            return SubscribeQuote_(work, QuotationType.Depth);
        }

        /// <summary>
        /// Maps the local exchange to its MDC name, sends the subscribe, and then registers the
        /// work in QuoteCaches. If a quote for the symbol is already cached, the new work gets it
        /// at once; otherwise the entry is created empty and the first OnQuotationChange fills it.
        /// A second work with the same unique key on one symbol makes Works.Add throw, and the
        /// method then returns false even though the subscribe has already been sent.
        /// </summary>
        private bool SubscribeQuote_(WorkSubscribeRemoteBase work, QuotationType type)
        {
            try
            {
                string exch = Financial.ExchMC2MDC(work.LocalWork.Exchange);
                string code = work.LocalWork.Symbol;
                string key = string.Format("{0}\t{1}", exch, code);
                string qkey = work.LocalWork.UniqueKey;

                // For example, a local work on exchange E and symbol S becomes key "M\tS", where M
                // is ExchMC2MDC(E), or E itself when no mapping exists.
                QuotationSubscribe(exch, new string[] { code }, type);
                RaiseLastSend();

                lock (QuoteCaches)
                {
                    MDCQuoteCache qc;
                    if (QuoteCaches.TryGetValue(key, out qc))
                    {
                        lock (qc.Works)
                            qc.Works.Add(qkey, work);
                        if (qc.Quotation != null) work.Response(qc.Quotation);
                    }
                    else
                    {
                        qc = new MDCQuoteCache(key);
                        QuoteCaches.Add(key, qc);
                        lock (qc.Works)
                            qc.Works.Add(qkey, work);
                    }
                }

                lock (SubscribeRemotes)
                {
                    try
                    {
                        // A duplicate unique key in SubscribeRemotes is silently ignored.
                        SubscribeRemotes.Add(qkey, work);
                    }
                    catch
                    { }
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        public bool UnSubscribeQuoteL1(string UniqueKey)
        {
            return UnSubscribeQuote_(UniqueKey, QuotationType.Deal, 1);
        }

        public bool UnSubscribeQuoteL2(string UniqueKey)
        {
            return UnSubscribeQuote_(UniqueKey, QuotationType.Depth, 2);
        }

        /// <summary>
        /// Returns true even when the unique key is unknown, and in that case sends nothing.
        /// Otherwise it sends the unsubscribe, marks both the remote and the local work for
        /// removal, and removes the work from its symbol's cache. The cache entry itself is dropped
        /// once no works are left.
        /// </summary>
        private bool UnSubscribeQuote_(string UniqueKey, QuotationType type, int level)
        {
            try
            {
                WorkSubscribeRemoteBase work = null;
                lock (SubscribeRemotes)
                {
                    if (SubscribeRemotes.TryGetValue(UniqueKey, out work))
                    {
                        SubscribeRemotes.Remove(UniqueKey);
                    }
                }
                if (work != null)
                {
                    string exch = Financial.ExchMC2MDC(work.LocalWork.Exchange);
                    string code = work.LocalWork.Symbol;
                    string key = string.Format("{0}\t{1}", exch, code);

                    QuotationUnsubscribe(exch, new string[] { code }, type);
                    RaiseLastSend();

                    work.State = WorkState.Remove;
                    work.LocalWork.State = WorkState.Remove;

                    lock (QuoteCaches)
                    {
                        MDCQuoteCache qc;
                        if (QuoteCaches.TryGetValue(key, out qc))
                        {
                            lock (qc.Works)
                            {
                                WorkSubscribeRemoteBase swork;
                                if (qc.Works.TryGetValue(UniqueKey, out swork))
                                {
                                    qc.Works.Remove(UniqueKey);
                                }
                                if (qc.Works.Count == 0)
                                {
                                    QuoteCaches.Remove(key);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The key is built from the quotation's own exchange and commodity fields. Quotes for
        /// symbols with no cache entry are dropped, and exceptions thrown by a work's Response are
        /// swallowed.
        /// </summary>
        override protected void OnQuotationChange(Mdcs_Quotation Quotation, QuotationState State)
        {
            RaiseLastRecv();

            try
            {
                lock (QuoteCaches)
                {
                    MDCQuoteCache qc;
                    if (QuoteCaches.TryGetValue(string.Format("{0}\t{1}", Quotation.Exchange, Quotation.Commodity), out qc))
                    {
                        lock (qc.Works)
                        {
                            // Kept for a work that joins later, which gets it at once.
                            qc.Quotation = Quotation;
                            foreach (var work in qc.Works.Values)
                            {
                                work.Response(Quotation);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #endregion IRemoteQuotationRequest 介面實作

        #region IBackgroundListener 介面實作

        void IBackgroundListener.Heartbeat()
        {
            RaiseLastWork();
        }

        #endregion IBackgroundListener 介面實作

        #region 輔助

        /// <summary>
        /// 設定服務狀態(內部使用)
        /// </summary>
        private void SetState(ProxyState state, LogState logState, string stateString)
        {
            // The only place that changes State_; each call also logs the text and asks the parent
            // to redraw this plugin's list row.
            State_ = state;
            StateString_ = stateString;
            WriteLog(logState, stateString);
            Parent.UpdatePlugin(UI);
        }

        /// <summary>
        /// 寫入Log事件到Log系統
        /// </summary>
        public void WriteLog(LogState logState, string logString)
        {
            // Logs under the profile key and also counts as activity for LastWork.
            Log.Append(logState, Profile.Key, logString);
            RaiseLastWork();
        }

        private void RaiseLastWork()
        {
            LastWork_ = DateTime.Now;
        }

        private void RaiseLastSend()
        {
            LastSend_ = DateTime.Now;
        }

        private void RaiseLastRecv()
        {
            LastRecv_ = DateTime.Now;
        }

        private string MyDataFolder
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", Profile.Key);
            }
        }

        /// <summary>
        /// 要求商品清單
        /// </summary>
        private bool CommodityReload()
        {
            // Asks for the full commodity list with null filters; the answer arrives in
            // OnCommodityResponse under CommodityRequestId. On failure the flag stays false, so a
            // later call tries again.
            if (CommodityRequest_do)
            {
                return true;
            }
            try
            {
                CommodityRequest(CommodityRequestId, null, null, null);
                RaiseLastSend();
                CommodityRequest_do = true;
                WriteLog(LogState.Information, "發動商品資料下載工作");
                return true;
            }
            catch (Exception ex)
            {
                WriteLog(LogState.Error, string.Format("商品資料下載工作呼叫失敗, 原因:{0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// 連線狀態改變事件
        /// </summary>
        override protected void OnConnectionState(ConnectionState state, string description)
        {
            RaiseLastRecv();

            switch (state)
            {
                case MdcCSApi.ConnectionState.InitializationComplete:
                    {
                        firstStart_ = false;
                        SetState(ProxyState.Starting, LogState.Information, string.Format("連線狀態, {0}", description));
                    }
                    break;

                case MdcCSApi.ConnectionState.Connecting:
                case MdcCSApi.ConnectionState.Connected:
                case MdcCSApi.ConnectionState.Initializing:
                case MdcCSApi.ConnectionState.Downloading:
                    {
                        SetState(ProxyState.Starting, LogState.Information, string.Format("連線狀態, {0}", description));
                    }
                    break;

                case MdcCSApi.ConnectionState.Disconnected:
                    {
                        AccountInfos.Clear();
                        // A disconnect is only acted on while the base session's Handle is
                        // positive; after an earlier successful initialization it becomes a
                        // warning, not a stop.
                        if (base.Handle > 0)
                        {
                            if (firstStart_)
                            {
                                SetState(ProxyState.StartFail, LogState.Error, string.Format("啟動服務失敗! 原因:{0}", description));
                                (this as IProxy).Stop();
                            }
                            else
                            {
                                SetState(ProxyState.StartedWarning, LogState.Error, string.Format("連線中斷, 原因:{0}", description));
                            }
                        }
                    }
                    break;

                case ConnectionState.ErrorAccount:
                    {
                        AccountInfos.Clear();
                        SetState(ProxyState.StartFail, LogState.Error, string.Format("啟動服務失敗! 因登入發生錯誤, 伺服端原因:{0}", description));
                        (this as IProxy).Stop();
                    }
                    break;

                case ConnectionState.ErrorCommodity:
                    {
                        AccountInfos.Clear();
                        SetState(ProxyState.StartFail, LogState.Error, string.Format("啟動服務失敗! 因資源下載錯誤, 伺服端原因:{0}", description));
                        (this as IProxy).Stop();
                    }
                    break;

                case MdcCSApi.ConnectionState.Running:
                    {
                        SetState(ProxyState.Started, LogState.Information, "服務已啟動,工作中");

                        AccountInfos.Clear();
                        string ss = GetAccountInfo();
                        string[] lines = ss.Split('\n');
                        foreach (var line in lines)
                        {
                            // For example, the line "Expire: X" gives pos 6, key "Expire" and
                            // value "X". Lines with no ": ", or that start with it, are skipped.
                            int pos = line.IndexOf(": ");
                            if (pos > 0)
                            {
                                AccountInfos.Add(new KeyValuePair<string, string>(line.Substring(0, pos), line.Substring(pos + 2)));
                            }
                        }
                    }
                    break;

                case ConnectionState.KickedOut:
                    {
                        AccountInfos.Clear();
                        (this as IProxy).Stop();
                        SetState(ProxyState.TroubleStop, LogState.Error, string.Format("服務已中止, 因登入帳號遭踢退! 伺服端原因:{0}", description));
                    }
                    break;

                case ConnectionState.Disconnecting:
                    {
                        AccountInfos.Clear();
                    }
                    break;
            }
        }

        #endregion 輔助
    }
}
