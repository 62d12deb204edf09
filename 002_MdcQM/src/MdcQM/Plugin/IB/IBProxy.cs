/*
 * Hosts the IB protocol server as a plugin: it listens on the profile's port, turns client
 * requests into background work items, and reports state, timestamps and log lines to the main
 * window. Start first patches the chart program's registry values and dictionary file, then opens
 * the listener and starts the background worker. Stop reverses this and releases every shared
 * subscription. Market-data requests for one symbol share a single work item in SubscribeTables,
 * while each client request is a sub-item in SubscribeSubItems keyed by session id and ReqId.
 * Cancels and disconnects remove sub-items and drop a symbol's work item once ItemDel returns 0.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.Win32;

namespace MdcQM.Plugin.IB
{
    /// <summary>
    /// IB Proxy 類別
    /// </summary>
    public class IBProxy : IBProxyServer.IBServer, IProxy, IBackgroundListener     {
        /// <summary>
        /// 資訊視窗
        /// </summary>
        frmState frmState = null;

        /// <summary>
        /// 背景工作物件
        /// </summary>
        BackgroundWork BGWorker;
        
        /// <summary>
        /// 狀態
        /// </summary>
        ProxyState State_;

        /// <summary>
        /// 狀態描述
        /// </summary>
        string StateString_;

        /// <summary>
        /// 最後工作時間
        /// </summary>
        DateTime LastWork_ = DateTime.MinValue;

        /// <summary>
        /// 最後傳送時間
        /// </summary>
        DateTime LastSend_ = DateTime.MinValue;

        /// <summary>
        /// 最後接收時間
        /// </summary>
        DateTime LastRecv_ = DateTime.MinValue;

        /// <summary>
        /// 訂閱表
        /// </summary>
        Dictionary<string, WorkSubscribeLocalBase> SubscribeTables = new Dictionary<string,WorkSubscribeLocalBase>();

        /// <summary>
        /// 個別訂閱表, 類似狀態註冊表
        /// </summary>
        Dictionary<string, WorkSubscribeLocalBase.SubItemBase> SubscribeSubItems = new Dictionary<string, WorkSubscribeLocalBase.SubItemBase>();

        /// <summary>
        /// 建構
        /// </summary>
        /// <param name="parent">母階層、UI介面物件</param>
        /// <param name="profile">腳色</param>
        public IBProxy(frmMain parent, ProfileCenter.IBProfile profile, ListViewItem ui) {
            // The background worker is only created here; IProxy.Start starts it once the listener
            // is open.
            Parent = parent;
            Profile = profile;
            UI = ui;
            BGWorker = new BackgroundWork(this, 1000);
        }

        /// <summary>
        /// 母階層
        /// </summary>
        public frmMain Parent { get; private set; }

        /// <summary>
        /// Proxy的設定檔
        /// </summary>
        public ProfileCenter.IBProfile Profile { get; private set; }

        /// <summary>
        /// Proxy UI介面物件
        /// </summary>
        public ListViewItem UI { get; private set; }

        /// <summary>
        /// 設定 State
        /// </summary>
        void SetState(ProxyState state, LogCenter.LogState logState, string stateString) {
            // State and text are stored before logging and before UpdatePlugin, so anything the
            // window reads back from this proxy already sees the new state.
            State_ = state;
            StateString_ = stateString;
            // Logging through WriteLog also refreshes LastWork, so every state change counts as
            // work.
            WriteLog(logState, stateString);
            Parent.UpdatePlugin(UI);
        }

        /// <summary>
        /// 把Log訊息寫到Log系統
        /// </summary>        
        public void WriteLog(LogCenter.LogState logState, string logString) {
            // Entries are tagged with Profile.Key, which keeps several proxies apart in the one
            // shared log.
            LogCenter.Log.Append(logState, Profile.Key, logString);
            RaiseLastWork();
        }

        /// <summary>
        /// 傳回本proxy的資料存取資料夾
        /// </summary>
        string MyDataFolder {
            get {
                // Per-profile folder under the program directory; for example key IB01 gives
                // <base>\data\IB01, where MultichartIBDictionaryUpdate looks for Dictionary.dat.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", Profile.Key);
            }
        }

        /// <summary>
        /// 寫入 Multicharts IB Registry 資訊
        /// </summary>
        void MultichartIBRegistry() {

            try {
                // The four values are written as strings and compared as strings.
                List<KeyValuePair<string, string>> Regs = new List<KeyValuePair<string, string>>();
                Regs.Add(new KeyValuePair<string,string>("AutoStart", "0"));
                Regs.Add(new KeyValuePair<string,string>("ShowAlerts", "1"));
                Regs.Add(new KeyValuePair<string,string>("TwsBarTimeStamp", "1"));
                Regs.Add(new KeyValuePair<string,string>("UseServerTimestamps", "1"));

                // Both the 64-bit and 32-bit MultiCharts keys are patched; a missing key opens as
                // null and is skipped. Both are closed when the try block ends.
                using RegistryKey Regkey64 = Registry.CurrentUser.OpenSubKey("Software\\TS Support\\MultiCharts64\\Datafeeds\\tsIBDataFeed", true);
                using RegistryKey Regkey32 = Registry.CurrentUser.OpenSubKey("Software\\TS Support\\MultiCharts\\Datafeeds\\tsIBDataFeed", true);
                foreach (KeyValuePair<string, string> reg in Regs) {
                    if (Regkey64 != null) {
                        // A value that is absent reads as null, and Convert.ToString turns that
                        // into an empty string, so it counts as different and is written. A value
                        // already equal is neither written nor logged, so repeated starts leave
                        // the key untouched.
                        if (Convert.ToString(Regkey64.GetValue(reg.Key)) != reg.Value) {
                            Regkey64.SetValue(reg.Key, reg.Value);
                            WriteLog(LogCenter.LogState.Information, string.Format("IB 機碼自動更新 {0}\\{1}={2}", Regkey64.ToString(), reg.Key, reg.Value));
                        }
                    }
                    if (Regkey32 != null) {
                        if (Convert.ToString(Regkey32.GetValue(reg.Key)) != reg.Value) {
                            Regkey32.SetValue(reg.Key, reg.Value);
                            WriteLog(LogCenter.LogState.Information, string.Format("IB 機碼自動更新 {0}\\{1}={2}", Regkey32.ToString(), reg.Key, reg.Value));
                        }
                    }
                }
            } catch (Exception ex) {
                // Failures are logged and swallowed, so a registry problem never makes
                // IProxy.Start fail.
                WriteLog(LogCenter.LogState.Error, string.Format("嘗試寫入機碼失敗 [{0}]", ex.Message));
            }
        }

        /// <summary>
        /// 更新 Multichart 字典檔
        /// </summary>
        void MultichartIBDictionaryUpdate() {
            try {
                // When there is no local Dictionary.dat, the method does nothing.
                string FileDict = Path.Combine(MyDataFolder, "Dictionary.dat");
                if (File.Exists(FileDict)) {
                    string[] dicts = File.ReadAllLines(FileDict);
                    Dictionary<string, string> dicts_dic = new Dictionary<string, string>();
                    foreach (string dict in dicts) {
                        // Rows are split on semicolons. Only rows with at least 8 fields get a
                        // key, built as field 2, a tab, then field 0; for example "A;B;C;..." keys
                        // as "C\tA". A later row with the same key replaces an earlier one.
                        string[] sp = dict.Split(new char[]{';'});
                        if (sp.Length >= 8) {
                            string k = string.Format("{0}\t{1}", sp[2], sp[0]);
                            dicts_dic[k] = dict;
                        }
                    }


                    // The 64-bit and 32-bit data folders under the common application data folder
                    // are both checked; a folder that does not exist is skipped.
                    string programdata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    List<string> checkdirs = new List<string>();
                    checkdirs.Add(Path.Combine(programdata, "TS Support\\MultiCharts64"));
                    checkdirs.Add(Path.Combine(programdata, "TS Support\\MultiCharts"));

                    foreach (string checkdir in checkdirs) {
                        if (Directory.Exists(checkdir)) {
                            string fileDictionary = Path.Combine(checkdir, @"Databases\Dictionary.ucs2.csv");
                            if (File.Exists(fileDictionary)) {
                                int changedRows = 0;
                                // Each chart directory is compared with its own copy of the local rows.
                                Dictionary<string, string> pending = new Dictionary<string, string>(dicts_dic);
                                // Every row of the chart dictionary is either copied to
                                // checkdictwrite unchanged or dropped as changed; nothing is
                                // edited in place.
                                string[] checkdict = File.ReadAllLines(fileDictionary);
                                List<string> checkdictwrite = new List<string>();
                                foreach (string checkrow in checkdict) {
                                    string[] sp = checkrow.Split(';');
                                    if (sp.Length >= 8) {
                                        // Only rows whose third-from-last field equals the broker
                                        // literal take part in the merge; rows from other feeds
                                        // and rows under 8 fields are kept as they are.
                                        if (sp[sp.Length - 3] == "Interactive Brokers") {
                                            string t = string.Format("{0}\t{1}", sp[2], sp[0]);
                                            string ncheck;
                                            // A row equal to the local row is kept and its key
                                            // leaves pending. An IB row whose key is not in
                                            // pending, including a second row for a key already
                                            // matched, is kept unchanged.
                                            if (pending.TryGetValue(t, out ncheck)) {
                                                // A differing IB row is dropped and counted; its
                                                // replacement stays in pending and is appended
                                                // below.
                                                if (ncheck != checkrow) {
                                                    changedRows++;
                                                } else {
                                                    checkdictwrite.Add(checkrow);
                                                    pending.Remove(t);
                                                }
                                            } else {
                                                checkdictwrite.Add(checkrow);
                                            } 
                                        } else {
                                            checkdictwrite.Add(checkrow);
                                        }
                                    } else {
                                        checkdictwrite.Add(checkrow);
                                    }
                                }
                                // Example: local rows K1 (equal to the chart row), K2 (different)
                                // and K3 (absent from the chart) give changedRows 1 and pending
                                // {K2, K3}. The file is rewritten with K1 and the non-IB rows, and
                                // then K2 and K3 are appended. The logged count reports
                                // changedRows only, not pure additions. If nothing differs and
                                // nothing is missing, the file is not touched.
                                if (changedRows + pending.Count > 0) {
                                    foreach (KeyValuePair<string, string> ds in pending) {
                                        checkdictwrite.Add(ds.Value);
                                    }
                                    // The file is written back as UTF-16 through Encoding.Unicode.
                                    File.WriteAllLines(fileDictionary, checkdictwrite.ToArray(), Encoding.Unicode);
                                    WriteLog(LogCenter.LogState.Information, string.Format("Multicharts 字典更新 {0}筆,成功 [{1}]", changedRows, fileDictionary));
                                }
                            } else {
                                // A missing chart dictionary is created from a fixed header line
                                // followed by every local line. This includes lines under 8
                                // fields, which the merge path never writes.
                                List<string> checkdictwrite = new List<string>();
                                string fmt = "\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFF\uFEFFDictionary;3;24;1;";
                                checkdictwrite.Insert(0, fmt);
                                checkdictwrite.AddRange(dicts);
                                File.WriteAllLines(fileDictionary, checkdictwrite.ToArray(), Encoding.Unicode);
                                WriteLog(LogCenter.LogState.Information, string.Format("Multicharts 字典建立成功 [{0}]", fileDictionary));
                            }

                        }
                    }                    

                }
            } catch (Exception ex) {
                // Errors are logged and swallowed, so IProxy.Start continues with the listener.
                WriteLog(LogCenter.LogState.Error, string.Format("嘗試更新 Multichart 字典檔失敗 [{0}]", ex.Message));
            }
        }

        #region IBackgroundListener implement

        /// <summary>
        /// 背景工作的 Heartbeat, 在這裡只用來重置服務是否繁忙的 RaiseLastWork 最後工作時間
        /// </summary>
        void IBackgroundListener.Heartbeat() {
            // This keeps LastWork current while the worker runs, even when nothing is being
            // logged.
            RaiseLastWork();
        }

        #endregion // IBackgroundListener implement

        #region IProxy members implement
        
        /// <summary>
        /// 啟動服務
        /// </summary>
        void IProxy.Start() {
            // Start proceeds only from Stoped, TroubleStop or StartFail; Starting, Started,
            // StartedWarning and Stoping only log an error and leave State_ unchanged.
            switch (State_) {
                case ProxyState.Stoped:
                case ProxyState.TroubleStop:
                case ProxyState.StartFail:
                    try {
                        // Switching to Starting first means a second Start call during setup falls
                        // into the Starting case and is refused.
                        SetState(ProxyState.Starting, LogCenter.LogState.Information, string.Format("啟動服務中, 參數:{0}", Profile.ToString()));

                        // Both patch steps catch their own errors, so they never lead to
                        // StartFail. They run before the listener opens, so the files are updated
                        // before this proxy accepts any client.
                        MultichartIBRegistry();
                        MultichartIBDictionaryUpdate();

                        // New tables replace any left from an earlier run, so every start begins
                        // with no subscriptions.
                        SubscribeTables = new Dictionary<string, WorkSubscribeLocalBase>();
                        SubscribeSubItems = new Dictionary<string, WorkSubscribeLocalBase.SubItemBase>();
                        
                        // The listener binds every local address on the profile's port. An
                        // exception here or in BGWorker.Start ends in StartFail with its message.
                        Start(new IPEndPoint(IPAddress.Any, Profile.Port));

                        BGWorker.Start();

                        // Started is set only after both the listener and the worker are running.
                        SetState(ProxyState.Started, LogCenter.LogState.Information, "服務已啟動,工作中");

                    } catch (Exception ex) {
                        SetState(ProxyState.StartFail, LogCenter.LogState.Error, string.Format("啟動服務失敗! 原因:{0}", ex.Message));                        
                    }
                    break;
                case ProxyState.Starting:
                    WriteLog(LogCenter.LogState.Error, "嘗試啟動服務失敗! 原因:服務處於啟動中");
                    break;
                case ProxyState.Started:
                case ProxyState.StartedWarning:
                    WriteLog(LogCenter.LogState.Error, "嘗試啟動服務失敗! 原因:服務已經啟動");
                    break;
                case ProxyState.Stoping:
                    WriteLog(LogCenter.LogState.Error, "嘗試啟動服務失敗! 原因:服務處於結束工作中");
                    break;                
            }
        }

        /// <summary>
        /// 停止服務
        /// </summary>
        void IProxy.Stop() {
            // Only Started and StartedWarning can stop. Stoped, TroubleStop and StartFail match no
            // case and are ignored without a log line.
            switch (State_) {
                case ProxyState.Started:
                case ProxyState.StartedWarning:
                    // The previous state is kept so that a failed stop restores it instead of
                    // staying in Stoping.
                    ProxyState LastState = State_;
                    try {
                        SetState(ProxyState.Stoping, LogCenter.LogState.Information, "中止服務中...");

                        // Order: the listener first, then the background worker, then the remote
                        // subscription of each shared work item, and last both tables are emptied.
                        Stop();

                        if (BGWorker.IsRunning) {
                            BGWorker.Stop();
                        }
                        
                        // 停止所有的訂閱遠端工作
                        foreach (WorkSubscribeLocalBase item in SubscribeTables.Values) {
                            // Work items that have no RemoteWork are skipped.
                            if (item.RemoteWork != null) {
                                item.RemoteWork.Unsubscribe();
                            }
                        }

                        // 清除所有的訂閱資訊
                        SubscribeTables.Clear();
                        SubscribeSubItems.Clear();

                        // Stoped is set only when every step above succeeded; any exception goes
                        // to the catch instead.
                        SetState(ProxyState.Stoped, LogCenter.LogState.Information, "服務已中止");

                    } catch (Exception ex) {
                        SetState(LastState, LogCenter.LogState.Error, string.Format("服務中止失敗! 原因:{0}", ex.Message));
                    }
                    break;
                case ProxyState.Starting:
                    WriteLog(LogCenter.LogState.Error, "服務中止失敗! 原因:服務正處於啟動工作中");
                    break;
                case ProxyState.Stoping:
                    WriteLog(LogCenter.LogState.Error, "服務中止失敗! 原因:服務已處於結束工作中");
                    break;
            }
        }

        /// <summary>
        /// 服務名稱
        /// </summary>
        string IProxy.ServiceName {
            get {
                return "IB";
            }
        }

        /// <summary>
        /// 服務狀態
        /// </summary>
        ProxyState IProxy.ProxyState {
            get {
                return State_;
            }
        }

        /// <summary>
        /// 服務型態
        /// </summary>
        PluginType IProxy.PluginType {
            get {
                return PluginType.Local;
            }
        }

        /// <summary>
        /// 服務狀態描述
        /// </summary>
        string IProxy.StateString {
            get {
                return StateString_;
            }
        }

        /// <summary>
        /// 服務的 UKey
        /// </summary>
        string IProxy.UKey {
            get {
                return Profile.Key;
            }            
        }

        /// <summary>
        /// 服務的 Alias
        /// </summary>
        string IProxy.Alias {
            get {
                return Profile.Alias;
            }
        }

        /// <summary>
        /// 紀錄本次工作時間
        /// </summary>
        public void RaiseLastWork() {
            // Called from WriteLog and from the heartbeat, so LastWork reflects both logging and
            // worker activity.
            LastWork_ = DateTime.Now;
        }

        /// <summary>
        /// 最後工作時間
        /// </summary>
        DateTime IProxy.LastWork {
            get {
                return LastWork_;
            }
        }

        /// <summary>
        /// 紀錄本次最後傳送時間
        /// </summary>
        public void RaiseLastSend() {
            // Set after each client request has been handed to the worker or to the subscription
            // tables.
            LastSend_ = DateTime.Now;
        }

        /// <summary>
        /// 最後傳送時間
        /// </summary>
        DateTime IProxy.LastSend {
            get {
                return LastSend_;
            }
        }

        /// <summary>
        /// 哨兵，紀錄本次完成的時間
        /// </summary>
        public void RaiseLastRecv() {
            LastRecv_ = DateTime.Now;
        }

        /// <summary>
        /// 最後完成時間
        /// </summary>
        DateTime IProxy.LastRecv {
            get {
                return LastRecv_;
            }
        }

        /// <summary>
        /// 服務圖示
        /// </summary>
        Image IProxy.ServiceImage {
            get {
                return Properties.Resources.PluginImgIB;
            }
        }

        /// <summary>
        /// 服務描述
        /// </summary>
        string IProxy.ServiceDescription {
            get {
                return "IB(Interactive Brokers) Local Plugin\r\n支援 TWS API 9.71 版本的通訊協議伺服端，可以讓您在 Multicharts 中, 使用 Interactive Brokers 的 Datafeed 連入, 服務商品資訊以及即時行情資訊。";
            }
        }

        /// <summary>
        /// 服務明細
        /// </summary>
        string IProxy.ServiceDetail {
            get {
                StringBuilder Detail = new StringBuilder();
                Detail.AppendFormat("服務狀態：{0}\r\n", StateString_);
                Detail.AppendFormat("聆聽通訊埠：{0}\r\n", Profile.Port);
                // The connection count is taken from the base server's m_Sessions; the work count
                // is taken from the background worker.
                Detail.AppendFormat("連線數：{0}\r\n", m_Sessions.Count);
                Detail.AppendFormat("背景工作：{0}\r\n", BGWorker.WorksCount);

                return Detail.ToString();
            }
        }

        /// <summary>
        /// 顯示報表
        /// </summary>
        void IProxy.ShowFormState() {
            // At most one state window exists at a time. A second call only activates it, and
            // CancelFormState clears the reference so that the next call builds a new one.
            if (frmState == null) {
                frmState = new frmState();
                frmState.Proxy = this;
                frmState.Show();
            } else {
                frmState.Activate();
            }
        }

        /// <summary>
        /// 取消顯示報表
        /// </summary>
        void IProxy.CancelFormState() {
            frmState = null;
        }

        /// <summary>
        /// 顯示設定
        /// </summary>
        void IProxy.ShowDialogSetup(IWin32Window owner) {
            frmSetupBase Dlg = new frmSetupBase();
            Dlg.SetupPluginSet(Profile, this);
            Dlg.ShowDialog(owner);
            // The setup dialog is modal and is disposed as soon as it closes.
            Dlg.Dispose();
        }

        /// <summary>
        /// 回傳設定物件
        /// </summary>
        ProfileCenter.PluginBaseSet IProxy.PluginSet {
            get {
                return Profile;
            }
        }

        /// <summary>
        /// 取得目前的背景工作快照
        /// </summary>
        WorkItemBase[] IProxy.SnapWorks() {
            return BGWorker.SnapWorks();
        }

        /// <summary>
        /// 取得 Proxy 物件
        /// </summary>
        object IProxy.GetProxyObject {
            get {
                return this;
            }
        }

        #endregion // IProxy members implement

        #region IBProxyServer.IBServer override implement

        /// <summary>
        /// 連線進入
        /// </summary>
        protected internal override void onSessionJoin(IBProxyServer.IBSession Session) {
            // The join is logged before the base handler runs, so it is recorded even if that
            // handler throws.
            WriteLog(LogCenter.LogState.Information, string.Format("連線連入, 來自 {0}", Session.ClientIP.ToString()));
            base.onSessionJoin(Session);
        }

        /// <summary>
        /// 連線驗証成功
        /// </summary>
        protected internal override void onSessionValid(IBProxyServer.IBSession Session) {
            // The line gets a V100 suffix when the session reports IsV100.
            WriteLog(LogCenter.LogState.Information, string.Format("連線驗証成功 SessionId:{0} ClientId:{1} ClientVersion:{2} IP:{3} {4}", Session.SessionId, Session.ClientId, Session.ClientVersion, Session.ClientIP.ToString(), (Session.IsV100) ? "V100" : ""));
            base.onSessionValid(Session);
        }

        /// <summary>
        /// 連線中斷
        /// </summary>
        protected internal override void onSessionLeave(IBProxyServer.IBSession Session) {
            WriteLog(LogCenter.LogState.Information, string.Format("連線中斷 SessionId:{0}", Session.SessionId));
            // After the base handler runs, every request still held in the session's two maps is
            // cancelled through doCancelMarketByUKey. This removes the session's sub-items from
            // shared work items so that they do not keep serving a closed connection.
            base.onSessionLeave(Session);

            /*
             * 發生斷線，卻尚有訂閱資料，送出訂閱取消，修補式解訂閱 
             */          
            // For V100表
            lock (Session.RequestMarketDataMaps) {
                // Each map is locked while it is walked and cleared. A key with no registered
                // sub-item changes nothing inside doCancelMarketByUKey.
                foreach (var item in Session.RequestMarketDataMaps) {
                    string UniqueKey = IBWorkSubscribeL1Local.MakeUniqueKey(Session.SessionId, item.Value.ReqId);
                    WriteLog(LogCenter.LogState.Information, string.Format("發出L1解訂閱, UKey:{0}, 修補式解訂閱", UniqueKey));
                    doCancelMarketByUKey(UniqueKey);
                }
                Session.RequestMarketDataMaps.Clear();
            }

            // For 五檔表
            lock (Session.RequestMarketDepthMaps) {
                foreach (var item in Session.RequestMarketDepthMaps) {
                    string UniqueKey = IBWorkSubscribeL1Local.MakeUniqueKey(Session.SessionId, item.Value.ReqId);
                    WriteLog(LogCenter.LogState.Information, string.Format("發出L2解訂閱, UKey:{0}, 修補式解訂閱", UniqueKey));
                    doCancelMarketByUKey(UniqueKey);
                }
                Session.RequestMarketDepthMaps.Clear();
            }
        }

        /// <summary>
        /// 接收送出 ContractData 需求
        /// </summary>
        protected internal override void onRequestContractData(IBProxyServer.IBSession Session, IBProxyServer.CRMRequestContractData Message) {
            // Contract lookups are not merged; each request becomes its own background work item.
            BGWorker.Add(new IBWorkFindSymbolLocal(this, Session, Message));
            RaiseLastSend();
        }

        /// <summary>
        /// 輸出錯誤訊息
        /// </summary>
        protected internal override void onErrorLog(string ErrorMessage) {
            WriteLog(LogCenter.LogState.Error, ErrorMessage);
        }

        /// <summary>
        /// 要求 Tick 資料
        /// </summary>
        protected internal override void onRequestMarketData(IBProxyServer.IBSession Session, IBProxyServer.CRMRequestMarketData Message) {
            // A request whose symbol resolves empty from LocalSymbol and Symbol is logged and
            // dropped before the base handler runs.
            string Symbol_ = IBToolkit.GetSymbol(Message.LocalSymbol, Message.Symbol);
            if (string.IsNullOrEmpty(Symbol_)) {
                WriteLog(LogCenter.LogState.Warning, string.Format("異常L1訂閱, 無商品代碼無法訂閱, Raw:[{0}]", Message.ToString()));
                return;
            }
            base.onRequestMarketData(Session, Message);
            
            // SymbolKey groups all requests for one instrument. UniqueKey names this one request
            // by session id and ReqId, so the same ReqId sent by two sessions stays distinct.
            string SymbolKey = IBWorkSubscribeL1Local.MakeSymbolKey(Message);
            string UniqueKey = IBWorkSubscribeL1Local.MakeUniqueKey(Session.SessionId, Message.ReqId);

            WriteLog(LogCenter.LogState.Information, string.Format("發出L1訂閱, 商品 {0}, UKey:{1}, Raw:[{2}]", SymbolKey, UniqueKey, Message.ToString()));


            /*
             * 訂閱合併作業
             */
            WorkSubscribeLocalBase newSyncLocal = null;            

            // Locks are taken SubscribeTables first, then SubscribeSubItems, the same order used
            // in doCancelMarketByUKey; keeping that order avoids a deadlock between subscribe and
            // cancel.
            lock (SubscribeTables) {
                // Example: session 1 with ReqId 5 for a symbol creates the work item and queues
                // it. Session 2 with ReqId 7 for the same symbol finds that item, adds a second
                // sub-item and only raises the worker.
                if (SubscribeTables.TryGetValue(SymbolKey, out newSyncLocal)) {
                    var subitem = new IBWorkSubscribeL1Local.IBSubItem(newSyncLocal, Session, Message);
                    // 訂閱註冊
                    
                    lock (SubscribeSubItems) {
                        // Dictionary.Add throws if this UniqueKey is already registered, for
                        // example when a session reuses a ReqId it has not cancelled.
                        SubscribeSubItems.Add(subitem.UniqueKey, subitem);
                    }                    

                    newSyncLocal.ItemAdd(subitem);
                    // The shared item is already in the worker, so it is raised rather than added
                    // again.
                    BGWorker.Raise();
                } else {
                    // A symbol not yet in the table gets a work item built from this first
                    // request. The item is stored under SymbolKey and added to the worker once.
                    newSyncLocal = new IBWorkSubscribeL1Local(this, Message);
                    SubscribeTables.Add(SymbolKey, newSyncLocal);

                    var subitem = new IBWorkSubscribeL1Local.IBSubItem(newSyncLocal, Session, Message);
                    // 訂閱註冊
                    lock (SubscribeSubItems) {
                        SubscribeSubItems.Add(subitem.UniqueKey, subitem);
                    }
                    
                    newSyncLocal.ItemAdd(subitem);
                    BGWorker.Add(newSyncLocal);
                }
            }
            RaiseLastSend();
        }

        /// <summary>
        /// 取消必價訂閱
        /// </summary>
        protected internal override void onCancelMarketData(IBProxyServer.IBSession Session, IBProxyServer.CRMCancelMarketData Message) {

            // The key is built the same way as in the request path, so the cancel only matches
            // when both session id and ReqId match.
            string UniqueKey = IBWorkSubscribeL1Local.MakeUniqueKey(Session.SessionId, Message.ReqId);

            WriteLog(LogCenter.LogState.Information, string.Format("發出L1解訂閱, UKey:{0}, Raw:[{1}]", UniqueKey, Message.ToString()));

            doCancelMarketByUKey(UniqueKey);
            RaiseLastSend();

        }

        /// <summary>
        /// 要求市場深度
        /// </summary>
        protected internal override void onRequestMarketDepth(IBProxyServer.IBSession Session, IBProxyServer.CRMRequestMarketDepth Message) {
            // Depth requests go through the same empty-symbol check and the same merge as
            // onRequestMarketData, using the L2 work item and sub-item types.
            string Symbol_ = IBToolkit.GetSymbol(Message.LocalSymbol, Message.Symbol);
            if (string.IsNullOrEmpty(Symbol_)) {
                WriteLog(LogCenter.LogState.Warning, string.Format("異常L2訂閱, 無商品代碼無法訂閱, Raw:[{0}]", Message.ToString()));
                return;
            }

            string SymbolKey = IBWorkSubscribeL2Local.MakeSymbolKey(Message);
            string UniqueKey = IBWorkSubscribeL2Local.MakeUniqueKey(Session.SessionId, Message.ReqId);

            WriteLog(LogCenter.LogState.Information, string.Format("發出L2訂閱, 商品 {0}, UKey:{1}, Raw:[{2}]", SymbolKey, UniqueKey, Message.ToString()));

            /*
             * 訂閱合併作業
             */
            WorkSubscribeLocalBase newSyncLocal = null;

            // Same lock order and merge rules as the L1 path; a symbol already in the table is
            // joined and raised, and a new one is created and added to the worker.
            lock (SubscribeTables) {
                if (SubscribeTables.TryGetValue(SymbolKey, out newSyncLocal)) {
                    var subitem = new IBWorkSubscribeL2Local.IBSubItem(newSyncLocal, Session, Message);
                    // 訂閱註冊

                    lock (SubscribeSubItems) {
                        SubscribeSubItems.Add(subitem.UniqueKey, subitem);
                    }

                    newSyncLocal.ItemAdd(subitem);
                    BGWorker.Raise();
                } else {
                    newSyncLocal = new IBWorkSubscribeL2Local(this, Message);
                    SubscribeTables.Add(SymbolKey, newSyncLocal);

                    var subitem = new IBWorkSubscribeL2Local.IBSubItem(newSyncLocal, Session, Message);
                    // 訂閱註冊
                    lock (SubscribeSubItems) {
                        SubscribeSubItems.Add(subitem.UniqueKey, subitem);
                    }

                    newSyncLocal.ItemAdd(subitem);
                    BGWorker.Add(newSyncLocal);
                }
            }
            RaiseLastSend();
        }

        /// <summary>
        /// 取消市場深度
        /// </summary>
        protected internal override void onCancelMarketDepth(IBProxyServer.IBSession Session, IBProxyServer.CRMCancelMarketDepth Message) {

            string UniqueKey = IBWorkSubscribeL1Local.MakeUniqueKey(Session.SessionId, Message.ReqId);

            WriteLog(LogCenter.LogState.Information, string.Format("發出L2解訂閱, UKey:{0}, Raw:[{1}]", UniqueKey, Message.ToString()));

            doCancelMarketByUKey(UniqueKey);
            RaiseLastSend();
        }

        /// <summary>
        /// 以唯一索引取消服務
        /// </summary>
        void doCancelMarketByUKey(string UniqueKey) {

            // An unknown or already cancelled key leaves subItemBase null and changes nothing, so
            // repeated cancels have no effect.
            lock (SubscribeTables) {
                WorkSubscribeLocalBase.SubItemBase subItemBase = null;

                lock (SubscribeSubItems) {
                    if (SubscribeSubItems.TryGetValue(UniqueKey, out subItemBase)) {
                        SubscribeSubItems.Remove(UniqueKey);
                    }                    
                }

                if (subItemBase != null) {
                    // When ItemDel on the owning work item returns 0, its SymbolKey entry is
                    // removed. A later request for that symbol then builds a new work item.
                    if (subItemBase.Parent.ItemDel(subItemBase) == 0) {
                        SubscribeTables.Remove(subItemBase.Parent.SymbolKey);
                    }
                }
            }
        }

        /// <summary>
        /// 要求歷史資料
        /// </summary>
        protected internal override void onRequestHistoricalData(IBProxyServer.IBSession Session, IBProxyServer.CRMRequestHistoricalData Message) {
            // History requests, like the tick-history requests below, are queued as separate work
            // items, one per request.
            BGWorker.Add(new IBWorkRequestHistoryLocal(this, Session, Message));
            RaiseLastSend();
        }

        /// <summary>
        /// 要求交易明細
        /// </summary>
        protected internal override void onReqHistoricalTicks(IBProxyServer.IBSession Session, IBProxyServer.CRMReqHistoricalTicks Message) {
            BGWorker.Add(new IBWorkRequestTickHistoryLocal(this, Session, Message));
            RaiseLastSend();
        }

        #endregion // IBProxyServer.IBServer override implement
    }
}
