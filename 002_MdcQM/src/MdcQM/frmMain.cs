/*
 * Hosts one list view item per configured quote plugin (MDC in the remote group, DDE and IB in the
 * local group), with each item's Tag holding the proxy object, which is also given this form and
 * its own item. OnLoad builds a layered icon set, creates the proxies from the profile,
 * auto-starts those flagged AutoRun, and only then subscribes to the log. The timTime timer
 * redraws the clock, the status text and every item's icon from the proxy's state and its last
 * work, send and receive times. Requests arriving through IRemoteQuotationRequest are offered to
 * each remote proxy in turn, using the Remotes_ snapshot rebuilt after every plugin is created and
 * read under lock(this).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MdcQM.Plugin.DDE;
using MdcQM.Plugin.IB;
using MdcQM.Plugin.MDC;
using static MdcQM.ProfileCenter;

namespace MdcQM
{
    public partial class frmMain : Form, IRemoteQuotationRequest
    {
        /// <summary>
        /// Matches UpdatePlugin's signature so a call from a non-UI thread can be re-posted to the
        /// UI thread through Invoke.
        /// </summary>
        private delegate void PluginUpdateEventHandler(ListViewItem LVI);

        /// <summary>
        /// Main settings section; MinHide is read at load and on every resize, and written back by
        /// the System menu check item.
        /// </summary>
        private ProfileCenter.MainSet Profile;
        private frmLogViewer logForm;
        private ListViewGroup lvgRemote;
        private ListViewGroup lvgLocal;

        /// <summary>
        /// Serves as both the timer interval and the activity window: a send logged 80 ms before a
        /// tick lights the send overlay, one logged 150 ms before does not.
        /// </summary>
        private int FlashIcon_ms = 100;
        /// <summary>
        /// Both arrays start empty so Remotes and Locals never return null before any plugin
        /// exists; they are replaced as whole arrays, never changed in place.
        /// </summary>
        private object[] Remotes_ = new object[0];
        private object[] Locals_ = new object[0];

        public frmMain()
        {
            // Profile is read before InitializeComponent, so it is already set whenever a
            // designer-wired handler runs.
            Profile = ProfileCenter.Profile.Main;
            InitializeComponent();
            this.Icon = Properties.Resources.RenleTro;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.Text = "永豐報價精靈" +"  \nVer: " + Application.ProductVersion;
            
            // The log viewer must exist before the plugin loop below, because CreatePlugin calls
            // RemakeIProxyArray, which calls logForm.Update_cbSvc.
            logForm = new frmLogViewer();
            // Replaces the designer's 50 ms interval so the refresh rate and the activity window
            // in UpdatePlugin stay the same length.
            timTime.Interval = this.FlashIcon_ms;
            notify.Icon = this.Icon;
            notify.Text = this.Text;
            notify.Visible = true;
            mnuSystemMinHide.Checked = Profile.MinHide;

            // Builds the composite images first, so the image keys given to items and computed by
            // UpdatePlugin already exist in imglstPlugins.
            InitImageList();

            // The groups must be added before CreatePlugin runs, since each new item is placed in
            // lvgRemote or lvgLocal.
            lvgRemote = new ListViewGroup();
            lvgRemote.Header = "遠端服務";
            this.lvPlugins.Groups.Add(lvgRemote);
            lvgLocal = new ListViewGroup();
            lvgLocal.Header = "本地服務";
            this.lvPlugins.Groups.Add(lvgLocal);

            // One item per profile entry; an entry whose creation throws is logged by CreatePlugin
            // and leaves no item behind.
            foreach (var item in ProfileCenter.Profile.Main.Plugins)
                CreatePlugin(item.Value);

            // A Start that throws is logged and the loop goes on, so one failing plugin does not
            // stop the others from auto-starting.
            foreach (var item in Plugins)
            {
                if (item.PluginSet.AutoRun)
                {
                    try
                    {
                        item.Start();
                    }
                    catch (Exception ex)
                    {
                        WriteLog(LogCenter.LogState.Error, string.Format("自動啟動 {0} 服務失敗! 原因:{1}", item.UKey, ex.Message));
                    }
                    continue;
                }
            }
           
            // With nothing selected yet, this leaves every plugin menu entry disabled.
            PluginsMenuImplement_();

            // Subscribed only after startup, so errors logged while plugins are created and
            // auto-started raise no balloon tips.
            LogCenter.Log.Add += new LogCenter.LogEventHandler(UILogAdd);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close the user starts is confirmed; other close reasons go through without
            // asking. The default button is No, so pressing Enter keeps the program open.
            if (e.CloseReason == CloseReason.UserClosing)
                e.Cancel = MessageBox.Show(this, "是否要結束程式?", "關閉", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes;
            
            base.OnFormClosing(e);
        }
        protected override void OnClosed(EventArgs e)
        {
            WriteLog(LogCenter.LogState.Information, "MdcQM stop running");
            // Stops every plugin, logging each failure without interrupting the loop, so one bad
            // Stop cannot keep the rest running.
            foreach (var item in Plugins)
            {
                try
                {
                    item.Stop();
                }
                catch (Exception ex)
                {
                    WriteLog(LogCenter.LogState.Error, string.Format("中止 {0} 服務失敗! 原因:{1}", item.UKey, ex.Message));
                }
            }
            
            // Removing a freshly built delegate works because delegates compare equal by target
            // and method.
            LogCenter.Log.Add -= new LogCenter.LogEventHandler(UILogAdd);
            base.OnClosed(e);
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Refreshes the clock, the status text and the icons at once instead of waiting for
            // the next tick.
            timTime_Tick(this, e);
        }


        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // With MinHide on, minimizing hides the window and leaves only the tray icon;
            // raiseShowMainForm_ makes it visible again and restores the normal state.
            if (Profile.MinHide && WindowState == FormWindowState.Minimized)
            {
                Visible = false;
                notify.ShowBalloonTip(1000, this.Text, "最小化在此服務為您服務", ToolTipIcon.None);
            }
        }


        #region 程式圖示
        
        /// <summary>
        /// Pre-composes every icon UpdatePlugin can ask for by stacking overlays on each service
        /// image. Keys are service, then state, then communication flag, then traffic flag: for MDC
        /// it adds "MDC", "MDC_ERR", and for _RUN and _WRONG each of "~T" and "~F" alone and with
        /// "'S", "'R" or "'SR", e.g. "MDC_RUN~T'SR". Each service yields 1 + 1 + 2×2×4 = 18 images,
        /// 54 in all.
        /// </summary>
        private void InitImageList()
        {
            var ServiceDict = new Dictionary<string, Image>();
            var PluginState = new Dictionary<string, Image>();
            var PluginComunicateState = new Dictionary<string, Image>();
            var PluginTrafficState=new Dictionary<string, Image>();
            
            
            ServiceDict.Add("MDC", Properties.Resources.PluginImgMDC);
            ServiceDict.Add("DDE", Properties.Resources.PluginImgDDE);
            ServiceDict.Add("IB",  Properties.Resources.PluginImgIB);


            //執行狀態
            PluginState.Add("_RUN", Properties.Resources.PluginOly_RUN);
            PluginState.Add("_WRONG", Properties.Resources.PluginOly_WRONG);
            PluginState.Add("_ERR", Properties.Resources.PluginOly_ERR);

            PluginComunicateState.Add("~F", Properties.Resources.PluginOly_F);
            PluginComunicateState.Add("~T", Properties.Resources.PluginOly_T);

            PluginTrafficState.Add("'S", Properties.Resources.PluginOly_S);
            PluginTrafficState.Add("'R", Properties.Resources.PluginOly_R);
            PluginTrafficState.Add("'SR", Properties.Resources.PluginOly_SR);

            foreach (var m in ServiceDict)
            {
                imglstPlugins.Images.Add(m.Key, m.Value);
                foreach (var n in PluginState)
                {
                    // The error state gets a single image with no communication or traffic
                    // overlays, matching UpdatePlugin, which appends nothing to "_ERR".
                    if (n.Key == "_ERR")
                    {
                        // Canvas matches the list's 64×64 size and keeps alpha; clearing with ARGB
                        // 0 makes it fully transparent before layers are drawn.
                        Bitmap errBmp = new Bitmap(imglstPlugins.ImageSize.Width, imglstPlugins.ImageSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        using (Graphics g = Graphics.FromImage(errBmp))
                        {
                            g.Clear(Color.FromArgb(0));
                            // Layers are drawn unscaled at the origin in order, so later overlays
                            // sit on top of the service image.
                            g.DrawImageUnscaled(m.Value, 0, 0);
                            g.DrawImageUnscaled(n.Value, 0, 0);
                        }
                        imglstPlugins.Images.Add(m.Key + n.Key, errBmp);
                    }
                    else
                    {
                        foreach (var o in PluginComunicateState)
                        {
                            Bitmap stateBmp = new Bitmap(imglstPlugins.ImageSize.Width, imglstPlugins.ImageSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                            using (Graphics g = Graphics.FromImage(stateBmp))
                            {
                                g.Clear(Color.FromArgb(0));
                                g.DrawImageUnscaled(m.Value, 0, 0);
                                g.DrawImageUnscaled(n.Value, 0, 0);
                                g.DrawImageUnscaled(o.Value, 0, 0);
                            }
                            imglstPlugins.Images.Add(m.Key + n.Key + o.Key, stateBmp);
                            
                            // Traffic overlays are only combined with a communication flag, so
                            // every traffic key has the form service + state + "~T" or "~F" +
                            // "'S", "'R" or "'SR".
                            foreach (var p in PluginTrafficState)
                            {
                                Bitmap bmp = new Bitmap(imglstPlugins.ImageSize.Width, imglstPlugins.ImageSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                                using (Graphics g = Graphics.FromImage(bmp))
                                {
                                    g.Clear(Color.FromArgb(0));
                                    g.DrawImageUnscaled(m.Value, 0, 0);
                                    g.DrawImageUnscaled(n.Value, 0, 0);
                                    g.DrawImageUnscaled(o.Value, 0, 0);
                                    g.DrawImageUnscaled(p.Value, 0, 0);
                                }
                                imglstPlugins.Images.Add(m.Key+n.Key+o.Key+p.Key,bmp);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true after adding the item, or false when anything throws, including a profile
        /// whose runtime type does not match the cast for its ServiceName. An unrecognized
        /// ServiceName adds no item and still returns true.
        /// </summary>
        private bool CreatePlugin(ProfileCenter.PluginBaseSet plugin)
        {
            try
            {
                WriteLog(LogCenter.LogState.Information, string.Format("初始化外掛 '{0}'", plugin.Key));

                switch (plugin.ServiceName)
                {
                    case "MDC":
                        var mdcLVI = new ListViewItem();
                        mdcLVI.Text = plugin.Alias;
                        // The item is created first and handed to the proxy, so the proxy holds
                        // its own list entry; if the proxy constructor throws, the item is never
                        // added.
                        mdcLVI.Tag = new MDCProxy(this, (MDCProfile)plugin, mdcLVI);
                        mdcLVI.ImageKey = "MDC";
                        mdcLVI.Group = this.lvgRemote;
                        lvPlugins.Items.Add(mdcLVI);
                        break;
                    case "DDE":
                        var ddeLVI = new ListViewItem();
                        ddeLVI.Text = plugin.Alias;
                        ddeLVI.Tag = new DDEProxy(this, (DDEProfile)plugin, ddeLVI);
                        ddeLVI.ImageKey = "DDE";
                        ddeLVI.Group = this.lvgLocal;
                        lvPlugins.Items.Add(ddeLVI);
                        break;
                    case "IB":
                        var ibLVI = new ListViewItem();
                        ibLVI.Text = plugin.Alias;
                        ibLVI.Tag = new IBProxy(this, (IBProfile)plugin, ibLVI);
                        ibLVI.ImageKey = "IB";
                        ibLVI.Group = this.lvgLocal;
                        lvPlugins.Items.Add(ibLVI);
                        break;
                    default:
                        break;
                }
                // Runs after every single plugin creation, so Remotes, Locals and the log viewer's
                // service list always match the current items.
                RemakeIProxyArray();

                return true;
            }
            catch (Exception ex)
            {
                WriteLog(LogCenter.LogState.Error, string.Format("Plugin '{0}' inital fail! 原因:{1}", plugin.Key, ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Splits the proxies by PluginType into remote and local; types other than RemoteQuote and
        /// Local appear in neither. The lists are built outside the lock and only the reference
        /// swap is locked, so readers always see a complete array.
        /// </summary>
        private void RemakeIProxyArray()
        {
            List<object> remote = new List<object>();
            List<object> local = new List<object>();
            for (int i = 0; i < lvPlugins.Items.Count; i++)
            {
                object tag = lvPlugins.Items[i].Tag;
                IProxy proxy = tag as IProxy;
                switch (proxy.PluginType)
                {
                    case PluginType.RemoteQuote:
                        remote.Add(tag);
                        break;
                    case PluginType.Local:
                        local.Add(tag);
                        break;
                    default:
                        continue;
                }
            }
            lock (this)
            {
                Remotes_ = remote.ToArray();
                Locals_ = local.ToArray();
            }

            logForm.Update_cbSvc(this.Plugins);
        }

        /// <summary>
        /// Returns the current array reference; a rebuild swaps in a new array rather than changing
        /// this one, so a caller's loop runs over a fixed snapshot.
        /// </summary>
        public object[] Remotes
        {
            get
            {
                lock (this)
                {
                    return Remotes_;
                }
            }
        }
        public object[] Locals
        {
            get
            {
                lock (this)
                {
                    return Locals_;
                }
            }
        }

        /// <summary>
        /// Builds a new array on each call in list order; an item whose Tag is not an IProxy gives
        /// a null entry.
        /// </summary>
        public IProxy[] Plugins
        {
            get
            {
                IProxy[] objs = new IProxy[this.lvPlugins.Items.Count];
                for (int i = 0; i < this.lvPlugins.Items.Count; i++)
                    objs[i] = lvPlugins.Items[i].Tag as IProxy;
                return objs;
            }
        }

        /// <summary>
        /// Picks an image key from the proxy state. Running states give service + "_RUN" and
        /// warning gives "_WRONG", then "~T" if LastWork falls within FlashIcon_ms, else "~F", then
        /// "'" plus "S" and/or "R" for a recent send or receive. Example: MDC started, work 30 ms
        /// ago, send 40 ms ago, receive 500 ms ago gives "MDC_RUN~T'S". Stopped gives "MDC";
        /// TroubleStop and StartFail give "MDC_ERR".
        /// </summary>
        public void UpdatePlugin(ListViewItem LVI)
        {
            try
            {
                // Can be called off the UI thread; the call is re-posted through Invoke and the
                // same method then runs on the UI thread.
                if (this.InvokeRequired)
                    this.Invoke(new PluginUpdateEventHandler(UpdatePlugin), LVI);
                else
                {
                    IProxy obj = LVI.Tag as IProxy;
                    string imageKey = null;
                    switch (obj.ProxyState)
                    {
                        case ProxyState.Starting:
                        case ProxyState.Started:
                        case ProxyState.Stoping:
                            {
                                string keyString = obj.ServiceName + "_RUN";

                                if ((DateTime.Now - obj.LastWork).TotalMilliseconds <= this.FlashIcon_ms)
                                    keyString += "~T";
                                else
                                    keyString += "~F";
                                
                                string trafficSuffix = string.Empty;
                                if ((DateTime.Now - obj.LastSend).TotalMilliseconds <= this.FlashIcon_ms)
                                    trafficSuffix += "S";
                                if ((DateTime.Now - obj.LastRecv).TotalMilliseconds <= this.FlashIcon_ms)
                                    trafficSuffix += "R";
                                if (!string.IsNullOrEmpty(trafficSuffix))
                                    trafficSuffix = "'" + trafficSuffix;
                                imageKey = keyString + trafficSuffix;
                            }
                            break;
                        case ProxyState.StartedWarning:
                            {
                                string keyString = obj.ServiceName + "_WRONG";

                                if ((DateTime.Now - obj.LastWork).TotalMilliseconds <= this.FlashIcon_ms)
                                    keyString += "~T";
                                else
                                    keyString += "~F";

                                string trafficSuffix = string.Empty;
                                if ((DateTime.Now - obj.LastSend).TotalMilliseconds <= this.FlashIcon_ms)
                                    trafficSuffix += "S";
                                if ((DateTime.Now - obj.LastRecv).TotalMilliseconds <= this.FlashIcon_ms)
                                    trafficSuffix += "R";
                                if (!string.IsNullOrEmpty(trafficSuffix))
                                    trafficSuffix = "'" + trafficSuffix;
                                imageKey = keyString + trafficSuffix;
                            }
                            break;
                        case ProxyState.Stoped:
                            imageKey = obj.ServiceName;
                            break;
                        case ProxyState.TroubleStop:
                        case ProxyState.StartFail:
                            imageKey = obj.ServiceName + "_ERR";
                            break;

                    }

                    // A state not handled above leaves imageKey null, so the icon stays as it was;
                    // the key is only assigned when it changes.
                    if (!string.IsNullOrEmpty(imageKey))
                    {
                        if (LVI.ImageKey != imageKey)
                            LVI.ImageKey = imageKey;
                    }
                    LVI.ToolTipText = obj.UKey;
                }
            }
            catch { }
        }
        #endregion

        #region 動作區
        private void raiseShowMainForm_()
        {
            try
            {
                // An already visible window is only brought to the front; a hidden one is shown
                // and taken out of the minimized state.
                if (this.Visible)
                    this.Activate();    //原不是焦點，會到焦點。
                else
                {
                    this.Visible = true;
                    if (WindowState == FormWindowState.Minimized)
                        WindowState = FormWindowState.Normal;
                }
            }
            catch { }
        }
        private void raiseShowLogViewer_()
        {
            try
            {
                // Shows or activates the viewer, then restores it if it had been minimized.
                if (logForm.Visible)
                    logForm.Activate();
                else
                    logForm.Show();

                if (logForm.WindowState == FormWindowState.Minimized)
                    logForm.WindowState = FormWindowState.Normal;
            }
            catch { }
        }
        #endregion

        #region 通知區

        private void notify_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            raiseShowMainForm_();
        }

        private void cmenuNotify_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Dispatches on the Tag strings set in the designer; the separator has no Tag, so
            // clicking it matches no case.
            switch (e.ClickedItem.Tag as string)
            {
                case "Open"://開啟視窗
                    raiseShowMainForm_();
                    break;
                case "LogViewer"://開啟日誌檢視器
                    raiseShowLogViewer_();
                    break;
                case "Exit"://關閉程式
                    this.Close();
                    break;
            }
        } 

        #endregion
        
        #region Log
        private void WriteLog(LogCenter.LogState logState, string logString)
        {
            // Every entry written by the form is tagged with Program.ServiceName as its source.
            LogCenter.Log.Append(logState, Program.ServiceName, logString);
        }
        private void UILogAdd(LogCenter.LogItem Item)
        {
            // Only errors raise a tray balloon; entries may arrive on other threads, so the
            // handler re-invokes itself on the UI thread before touching the notify icon.
            if (Item.State == LogCenter.LogState.Error)
            {
                if (this.InvokeRequired)
                    this.Invoke(new LogCenter.LogEventHandler(UILogAdd), Item);
                else
                {
                    notify.ShowBalloonTip(1000, Item.Service, Item.Description, ToolTipIcon.Error);
                }
            }
        }
        #endregion

        #region 定時更新
        private void timTime_Tick(object sender, EventArgs e)
        {
            //時間
            var nowTime = DateTime.Now.ToString("HH:mm:ss");
            // The label is only written when the second changes, though the timer ticks about ten
            // times a second.
            if (sslblTime.Text != nowTime)
                sslblTime.Text = nowTime;

            #region 狀態 show
            // The status text follows the first selected item (MultiSelect is off) and is cleared
            // when nothing is selected.
            if (lvPlugins.SelectedItems.Count > 0)
            {
                IProxy obj = lvPlugins.SelectedItems[0].Tag as IProxy;
                lblState.Text = string.Format("[{0}] {1}", obj.UKey, obj.StateString);
            }
            else
                lblState.Text = string.Empty;
            #endregion

            // Every item's icon is recomputed on each tick, which is what makes the traffic
            // overlays blink.
            foreach (ListViewItem lvi in lvPlugins.Items)
                UpdatePlugin(lvi);
        }

        #endregion

        #region sslblTime.DoubleClick
        private void ss_DoubleClick(object sender, EventArgs e)
        {
            // Unlike raiseShowLogViewer_, this only calls Show, with no activate or restore from
            // minimized.
            logForm.Show();
        }
        #endregion

        private void mnuLogFolder_Click(object sender, EventArgs e)
        {
            // Opens the log folder through the shell; any failure to start it is ignored.
            try { System.Diagnostics.Process.Start(LogCenter.Log.LogPath); }
            catch { }
        }

        private void mnuLogViewer_Click(object sender, EventArgs e)
        {
            raiseShowLogViewer_();
        }

        //系統
        private void mnuSystemExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void mnuSystemMinHide_Click(object sender, EventArgs e)
        {
            // CheckOnClick flips Checked before Click fires, so this stores the new value.
            this.Profile.MinHide = mnuSystemMinHide.Checked;
        }

        /// <summary>
        /// Offers the request to each remote proxy in order until one answers something other than
        /// Next. With remotes [A, B], A returning Next and B returning any other result, B's result
        /// is returned; if all return Next, or there are no remotes, the answer is RetryLater.
        /// Entries that do not implement the interface are skipped.
        /// </summary>
        WorkResult IRemoteQuotationRequest.RequestFindSymbol(WorkFindSymbolLocal work)
        {
            foreach (var item in this.Remotes)
            {
                IRemoteQuotationRequest IReq = item as IRemoteQuotationRequest;
                if (IReq != null)
                {
                    var result = IReq.RequestFindSymbol(work);
                    if (result != WorkResult.Next)
                        return result;
                }
            }
            return WorkResult.RetryLater;
        }
        /// <summary>
        /// Same first-answer-wins walk over the remote snapshot, falling back to RetryLater.
        /// </summary>
        WorkResult IRemoteQuotationRequest.SubscribeSymbolL1(WorkSubscribeL1Local work)
        {
            foreach (var item in this.Remotes)
            {
                IRemoteQuotationRequest IReq = item as IRemoteQuotationRequest;
                if (IReq != null)
                {
                    var result = IReq.SubscribeSymbolL1(work);
                    if (result != WorkResult.Next)
                        return result;
                }
            }
            return WorkResult.RetryLater;
        }
        /// <summary>
        /// Same order and fallback as the level 1 subscription.
        /// </summary>
        WorkResult IRemoteQuotationRequest.SubscribeSymbolL2(WorkSubscribeL2Local work)
        {
            foreach (var item in this.Remotes)
            {
                IRemoteQuotationRequest IReq = item as IRemoteQuotationRequest;
                if (IReq != null)
                {
                    var result = IReq.SubscribeSymbolL2(work);
                    if (result != WorkResult.Next)
                        return result;
                }
            }
            return WorkResult.RetryLater;
        }
        /// <summary>
        /// Same order and fallback as the symbol lookup.
        /// </summary>
        WorkResult IRemoteQuotationRequest.RequestHistory(WorkRequestHistoryLocal work)
        {
            foreach (var item in this.Remotes)
            {
                IRemoteQuotationRequest IReq = item as IRemoteQuotationRequest;
                if (IReq != null)
                {
                    var result = IReq.RequestHistory(work);
                    if (result != WorkResult.Next)
                        return result;
                }
            }
            return WorkResult.RetryLater;
        }
        /// <summary>
        /// Same order and fallback as the other remote requests.
        /// </summary>
        WorkResult IRemoteQuotationRequest.RequestTickHistory(WorkRequestTickHistoryLocal work)
        {
            foreach (var item in this.Remotes)
            {
                IRemoteQuotationRequest IReq = item as IRemoteQuotationRequest;
                if (IReq != null)
                {
                    var result = IReq.RequestTickHistory(work);
                    if (result != WorkResult.Next)
                        return result;
                }
            }
            return WorkResult.RetryLater;
        }


        private void lvPlugins_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Opens the state window only when exactly one item is selected.
            if (lvPlugins.SelectedItems.Count == 1)
            {
                IProxy obj = lvPlugins.SelectedItems[0].Tag as IProxy;
                obj.ShowFormState();
            }
        }

        private void mnuPlugins_Click(object sender, EventArgs e)
        {
            PluginsMenuImplement_();
        }

        /// <summary>
        /// Disables every plugin action in both the main menu and the context menu, then enables
        /// them by the selected proxy's state. Any proxy enables State. Started and StartedWarning
        /// enable Stop. Stopped, TroubleStop and StartFail enable Setup and Start. Starting,
        /// Stoping or no single selection leave only what was enabled before the switch.
        /// </summary>
        private void PluginsMenuImplement_()
        {
            cmnProxyState.Enabled = mnuPluginsState.Enabled = false;
            cmnProxySetup.Enabled = mnuPluginsSetup.Enabled = false;
            cmnProxyStart.Enabled = mnuPluginsStart.Enabled = false;
            cmnProxyStop.Enabled = mnuPluginsStop.Enabled = false;

            IProxy proxy;
            if (lvPlugins.SelectedItems.Count == 1)
            {
                proxy = lvPlugins.SelectedItems[0].Tag as IProxy;
                if (proxy != null)
                {
                    cmnProxyState.Enabled = mnuPluginsState.Enabled = true;
                    switch (proxy.ProxyState)
                    {
                        case ProxyState.Starting:
                            break;
                        case ProxyState.Started:
                        case ProxyState.StartedWarning:
                            cmnProxyStop.Enabled = mnuPluginsStop.Enabled = true;
                            break;
                        case ProxyState.Stoped:
                        case ProxyState.TroubleStop:
                        case ProxyState.StartFail:
                            cmnProxySetup.Enabled = mnuPluginsSetup.Enabled = true;
                            cmnProxyStart.Enabled = mnuPluginsStart.Enabled = true;
                            break;
                    }
                }
            }
        }

        private void lvPlugins_MouseUp(object sender, MouseEventArgs e)
        {
            // On a right click the menu states are refreshed first, then the context menu opens at
            // the cursor, converted to screen coordinates, only when one item is selected.
            if(e.Button==System.Windows.Forms.MouseButtons.Right)
            {
                PluginsMenuImplement_();
                if (lvPlugins.SelectedItems.Count == 1)
                {
                    cmenuProxy.Show(lvPlugins.PointToScreen(e.Location));
                }
            }
        }

        private void menuPluginState_Click(object sender, EventArgs e)
        {
            if (lvPlugins.SelectedItems.Count == 1)
            {
                IProxy proxy = lvPlugins.SelectedItems[0].Tag as IProxy;
                if (proxy != null)
                {
                    proxy.ShowFormState();
                }
            }
        }
        private void menuPluginSetup_Click(object sender, EventArgs e)
        {
            if (lvPlugins.SelectedItems.Count == 1)
            {
                IProxy proxy = lvPlugins.SelectedItems[0].Tag as IProxy;
                if (proxy != null)
                {
                    // Setup is shown modally with this form as owner; the menus only enable it
                    // while the proxy is stopped or failed.
                    proxy.ShowDialogSetup(this);
                }
            }
        }

        private void menuPluginStart_Click(object sender, EventArgs e)
        {
            if (lvPlugins.SelectedItems.Count == 1)
            {
                IProxy proxy = lvPlugins.SelectedItems[0].Tag as IProxy;
                if (proxy != null)
                {
                    // Sets AutoRun before starting, the same flag OnLoad checks, so it is set even
                    // if Start then throws.
                    proxy.PluginSet.AutoRun = true;
                    WriteLog(LogCenter.LogState.Information, string.Format("使用者手動啟動 {0} 服務", proxy.UKey));
                    try
                    {
                        proxy.Start();
                    }
                    catch (Exception ex)
                    {
                        WriteLog(LogCenter.LogState.Error, string.Format("手動啟動 {0} 服務失敗! 原因:{1}", proxy.UKey, ex.Message));
                    }
                }
            }
        }
        private void menuPluginStop_Click(object sender, EventArgs e)
        {
            if (lvPlugins.SelectedItems.Count == 1)
            {
                IProxy proxy = lvPlugins.SelectedItems[0].Tag as IProxy;
                if (proxy != null)
                {
                    // With no pending work items the stop goes ahead without asking. Otherwise the
                    // user sees a warning worded by plugin type, with Cancel as the default; for a
                    // type other than RemoteQuote or Local, yesImStop stays false and nothing
                    // stops.
                    bool yesImStop = false;
                    WorkItemBase[] wis = proxy.SnapWorks();
                    if (wis.Count() == 0)
                        yesImStop = true;
                    else
                    {
                        switch (proxy.PluginType)
                        {
                            case PluginType.RemoteQuote:
                                yesImStop = MessageBox.Show(this, string.Format("請注意！！\n因為這個服務還有 {0} 項任務在處理\n若中止服務,有可能會導致本地端服務異常\n請問您還是確定要中止嗎?", wis.Count()), "警告！！！",
                                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.OK;
                                break;
                            case PluginType.Local:
                                yesImStop = MessageBox.Show(this, string.Format("請注意！！\n因為這個服務還有 {0} 項任務在處理\n若中止服務,將會導致使用此服務的程式發生異常\n請問您還是確定要中止嗎?", wis.Count()), "警告！！！",
                                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.OK;
                                break;
                        }

                    }
                    if (yesImStop)
                    {
                        // AutoRun is cleared before Stop, so it stays cleared even if Stop throws.
                        proxy.PluginSet.AutoRun = false;
                        WriteLog(LogCenter.LogState.Information, string.Format("使用者手動中止 {0} 服務", proxy.UKey));

                        try
                        {
                            proxy.Stop();
                        }
                        catch (Exception ex)
                        {
                            WriteLog(LogCenter.LogState.Error, string.Format("手動中止 {0} 服務失敗! 原因:{1}", proxy.UKey, ex.Message));
                        }
                    }
                }
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            WriteLog(LogCenter.LogState.Information, "Test log information");
            WriteLog(LogCenter.LogState.Warning, "Test log warning");
            WriteLog(LogCenter.LogState.Error, "Test log error");
        }


    }
}
