namespace MdcQM {
    partial class frmMain {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該     disposed 受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ss = new System.Windows.Forms.StatusStrip();
            this.lblState = new System.Windows.Forms.ToolStripStatusLabel();
            this.sslblTime = new System.Windows.Forms.ToolStripStatusLabel();
            this.timTime = new System.Windows.Forms.Timer(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.imglstPlugins = new System.Windows.Forms.ImageList(this.components);
            this.menuMainFrom = new System.Windows.Forms.MenuStrip();
            this.mnuSystem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSystemMinHide = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSystemSP1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuSystemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPlugins = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPluginsAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPluginsAddMDC = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPluginsAddIB = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPluginsSp1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPluginsState = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPluginsSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPluginsStart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPluginsStop = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuLog = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuLogViewer = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuLogFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.notify = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmenuNotify = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmnNotifyOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnNotifyLogViewer = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmnNotifyExit = new System.Windows.Forms.ToolStripMenuItem();
            this.cmenuProxy = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmnProxyState = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnProxySetup = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.cmnProxyStart = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnProxyStop = new System.Windows.Forms.ToolStripMenuItem();
            this.lvPlugins = new MdcQM.ListViewDoubleBuffered();
            this.ss.SuspendLayout();
            this.menuMainFrom.SuspendLayout();
            this.cmenuNotify.SuspendLayout();
            this.cmenuProxy.SuspendLayout();
            this.SuspendLayout();
            // 
            // ss
            // 
            this.ss.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblState,
            this.sslblTime});
            this.ss.Location = new System.Drawing.Point(0, 301);
            this.ss.Name = "ss";
            this.ss.ShowItemToolTips = true;
            this.ss.Size = new System.Drawing.Size(304, 24);
            this.ss.TabIndex = 2;
            this.ss.DoubleClick += new System.EventHandler(this.ss_DoubleClick);
            // 
            // lblState
            // 
            this.lblState.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(226, 19);
            this.lblState.Spring = true;
            this.lblState.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblState.ToolTipText = "掛件資訊";
            // 
            // sslblTime
            // 
            this.sslblTime.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.sslblTime.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.sslblTime.Name = "sslblTime";
            this.sslblTime.Size = new System.Drawing.Size(63, 19);
            this.sslblTime.Text = "hh:mm:ss";
            this.sslblTime.ToolTipText = "本地主機時間";
            // 
            // timTime
            // 
            this.timTime.Enabled = true;
            this.timTime.Interval = 50;
            this.timTime.Tick += new System.EventHandler(this.timTime_Tick);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // imglstPlugins
            // 
            this.imglstPlugins.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imglstPlugins.ImageSize = new System.Drawing.Size(64, 64);
            this.imglstPlugins.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // menuMainFrom
            // 
            this.menuMainFrom.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSystem,
            this.mnuPlugins,
            this.mnuLog});
            this.menuMainFrom.Location = new System.Drawing.Point(0, 0);
            this.menuMainFrom.Name = "menuMainFrom";
            this.menuMainFrom.Size = new System.Drawing.Size(304, 24);
            this.menuMainFrom.TabIndex = 4;
            this.menuMainFrom.Text = "menuStrip1";
            // 
            // mnuSystem
            // 
            this.mnuSystem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSystemMinHide,
            this.mnuSystemSP1,
            this.mnuSystemExit});
            this.mnuSystem.Name = "mnuSystem";
            this.mnuSystem.Size = new System.Drawing.Size(43, 20);
            this.mnuSystem.Text = "系統";
            // 
            // mnuSystemMinHide
            // 
            this.mnuSystemMinHide.CheckOnClick = true;
            this.mnuSystemMinHide.Name = "mnuSystemMinHide";
            this.mnuSystemMinHide.Size = new System.Drawing.Size(134, 22);
            this.mnuSystemMinHide.Text = "最小化隱藏";
            this.mnuSystemMinHide.Click += new System.EventHandler(this.mnuSystemMinHide_Click);
            // 
            // mnuSystemSP1
            // 
            this.mnuSystemSP1.Name = "mnuSystemSP1";
            this.mnuSystemSP1.Size = new System.Drawing.Size(131, 6);
            // 
            // mnuSystemExit
            // 
            this.mnuSystemExit.Image = global::MdcQM.Properties.Resources.Exit;
            this.mnuSystemExit.Name = "mnuSystemExit";
            this.mnuSystemExit.Size = new System.Drawing.Size(134, 22);
            this.mnuSystemExit.Text = "結束";
            this.mnuSystemExit.Click += new System.EventHandler(this.mnuSystemExit_Click);
            // 
            // mnuPlugins
            // 
            this.mnuPlugins.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuPluginsAdd,
            this.mnuPluginsSp1,
            this.mnuPluginsState,
            this.mnuPluginsSetup,
            this.toolStripSeparator4,
            this.mnuPluginsStart,
            this.mnuPluginsStop});
            this.mnuPlugins.Name = "mnuPlugins";
            this.mnuPlugins.Size = new System.Drawing.Size(43, 20);
            this.mnuPlugins.Text = "服務";
            this.mnuPlugins.Click += new System.EventHandler(this.mnuPlugins_Click);
            // 
            // mnuPluginsAdd
            // 
            this.mnuPluginsAdd.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuPluginsAddMDC,
            this.mnuPluginsAddIB});
            this.mnuPluginsAdd.Image = global::MdcQM.Properties.Resources.Add;
            this.mnuPluginsAdd.Name = "mnuPluginsAdd";
            this.mnuPluginsAdd.Size = new System.Drawing.Size(122, 22);
            this.mnuPluginsAdd.Text = "新增服務";
            this.mnuPluginsAdd.Visible = false;
            // 
            // mnuPluginsAddMDC
            // 
            this.mnuPluginsAddMDC.Image = global::MdcQM.Properties.Resources.MenuImgMDC;
            this.mnuPluginsAddMDC.Name = "mnuPluginsAddMDC";
            this.mnuPluginsAddMDC.Size = new System.Drawing.Size(103, 22);
            this.mnuPluginsAddMDC.Text = "MDC";
            // 
            // mnuPluginsAddIB
            // 
            this.mnuPluginsAddIB.Image = global::MdcQM.Properties.Resources.MenuImgIB;
            this.mnuPluginsAddIB.Name = "mnuPluginsAddIB";
            this.mnuPluginsAddIB.Size = new System.Drawing.Size(103, 22);
            this.mnuPluginsAddIB.Text = "IB";
            // 
            // mnuPluginsSp1
            // 
            this.mnuPluginsSp1.Name = "mnuPluginsSp1";
            this.mnuPluginsSp1.Size = new System.Drawing.Size(119, 6);
            this.mnuPluginsSp1.Visible = false;
            // 
            // mnuPluginsState
            // 
            this.mnuPluginsState.Enabled = false;
            this.mnuPluginsState.Image = global::MdcQM.Properties.Resources.service_state;
            this.mnuPluginsState.Name = "mnuPluginsState";
            this.mnuPluginsState.Size = new System.Drawing.Size(122, 22);
            this.mnuPluginsState.Text = "顯示狀態";
            this.mnuPluginsState.Click += new System.EventHandler(this.menuPluginState_Click);
            // 
            // mnuPluginsSetup
            // 
            this.mnuPluginsSetup.Enabled = false;
            this.mnuPluginsSetup.Image = global::MdcQM.Properties.Resources.service_setup;
            this.mnuPluginsSetup.Name = "mnuPluginsSetup";
            this.mnuPluginsSetup.Size = new System.Drawing.Size(122, 22);
            this.mnuPluginsSetup.Text = "參數設定";
            this.mnuPluginsSetup.Click += new System.EventHandler(this.menuPluginSetup_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(119, 6);
            // 
            // mnuPluginsStart
            // 
            this.mnuPluginsStart.Enabled = false;
            this.mnuPluginsStart.Image = global::MdcQM.Properties.Resources.service_start;
            this.mnuPluginsStart.Name = "mnuPluginsStart";
            this.mnuPluginsStart.Size = new System.Drawing.Size(122, 22);
            this.mnuPluginsStart.Text = "啟動服務";
            this.mnuPluginsStart.Click += new System.EventHandler(this.menuPluginStart_Click);
            // 
            // mnuPluginsStop
            // 
            this.mnuPluginsStop.Enabled = false;
            this.mnuPluginsStop.Image = global::MdcQM.Properties.Resources.service_stop;
            this.mnuPluginsStop.Name = "mnuPluginsStop";
            this.mnuPluginsStop.Size = new System.Drawing.Size(122, 22);
            this.mnuPluginsStop.Text = "中止服務";
            this.mnuPluginsStop.Click += new System.EventHandler(this.menuPluginStop_Click);
            // 
            // mnuLog
            // 
            this.mnuLog.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuLogViewer,
            this.toolStripSeparator2,
            this.mnuLogFolder});
            this.mnuLog.Name = "mnuLog";
            this.mnuLog.Size = new System.Drawing.Size(43, 20);
            this.mnuLog.Text = "日誌";
            // 
            // mnuLogViewer
            // 
            this.mnuLogViewer.Image = global::MdcQM.Properties.Resources.Log;
            this.mnuLogViewer.Name = "mnuLogViewer";
            this.mnuLogViewer.Size = new System.Drawing.Size(146, 22);
            this.mnuLogViewer.Text = "日誌檢視器";
            this.mnuLogViewer.Click += new System.EventHandler(this.mnuLogViewer_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(143, 6);
            // 
            // mnuLogFolder
            // 
            this.mnuLogFolder.Image = global::MdcQM.Properties.Resources.Folder;
            this.mnuLogFolder.Name = "mnuLogFolder";
            this.mnuLogFolder.Size = new System.Drawing.Size(146, 22);
            this.mnuLogFolder.Text = "開啟日誌目錄";
            this.mnuLogFolder.Click += new System.EventHandler(this.mnuLogFolder_Click);
            // 
            // notify
            // 
            this.notify.ContextMenuStrip = this.cmenuNotify;
            this.notify.Text = "notify";
            this.notify.Visible = true;
            this.notify.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notify_MouseDoubleClick);
            // 
            // cmenuNotify
            // 
            this.cmenuNotify.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmnNotifyOpen,
            this.cmnNotifyLogViewer,
            this.toolStripSeparator1,
            this.cmnNotifyExit});
            this.cmenuNotify.Name = "cmenuNotify";
            this.cmenuNotify.Size = new System.Drawing.Size(135, 76);
            this.cmenuNotify.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmenuNotify_ItemClicked);
            // 
            // cmnNotifyOpen
            // 
            this.cmnNotifyOpen.Image = global::MdcQM.Properties.Resources.Home;
            this.cmnNotifyOpen.Name = "cmnNotifyOpen";
            this.cmnNotifyOpen.Size = new System.Drawing.Size(134, 22);
            this.cmnNotifyOpen.Tag = "Open";
            this.cmnNotifyOpen.Text = "開啟程式";
            // 
            // cmnNotifyLogViewer
            // 
            this.cmnNotifyLogViewer.Image = global::MdcQM.Properties.Resources.Log;
            this.cmnNotifyLogViewer.Name = "cmnNotifyLogViewer";
            this.cmnNotifyLogViewer.Size = new System.Drawing.Size(134, 22);
            this.cmnNotifyLogViewer.Tag = "LogViewer";
            this.cmnNotifyLogViewer.Text = "日誌檢視器";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(131, 6);
            // 
            // cmnNotifyExit
            // 
            this.cmnNotifyExit.Image = global::MdcQM.Properties.Resources.Exit;
            this.cmnNotifyExit.Name = "cmnNotifyExit";
            this.cmnNotifyExit.Size = new System.Drawing.Size(134, 22);
            this.cmnNotifyExit.Tag = "Exit";
            this.cmnNotifyExit.Text = "結束程式";
            // 
            // cmenuProxy
            // 
            this.cmenuProxy.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmnProxyState,
            this.cmnProxySetup,
            this.toolStripSeparator3,
            this.cmnProxyStart,
            this.cmnProxyStop});
            this.cmenuProxy.Name = "cmenuProxy";
            this.cmenuProxy.Size = new System.Drawing.Size(123, 98);
            // 
            // cmnProxyState
            // 
            this.cmnProxyState.Enabled = false;
            this.cmnProxyState.Image = global::MdcQM.Properties.Resources.service_state;
            this.cmnProxyState.Name = "cmnProxyState";
            this.cmnProxyState.Size = new System.Drawing.Size(122, 22);
            this.cmnProxyState.Text = "顯示狀態";
            this.cmnProxyState.Click += new System.EventHandler(this.menuPluginState_Click);
            // 
            // cmnProxySetup
            // 
            this.cmnProxySetup.Enabled = false;
            this.cmnProxySetup.Image = global::MdcQM.Properties.Resources.service_setup;
            this.cmnProxySetup.Name = "cmnProxySetup";
            this.cmnProxySetup.Size = new System.Drawing.Size(122, 22);
            this.cmnProxySetup.Text = "參數設定";
            this.cmnProxySetup.Click += new System.EventHandler(this.menuPluginSetup_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(119, 6);
            // 
            // cmnProxyStart
            // 
            this.cmnProxyStart.Enabled = false;
            this.cmnProxyStart.Image = global::MdcQM.Properties.Resources.service_start;
            this.cmnProxyStart.Name = "cmnProxyStart";
            this.cmnProxyStart.Size = new System.Drawing.Size(122, 22);
            this.cmnProxyStart.Text = "啟動服務";
            this.cmnProxyStart.Click += new System.EventHandler(this.menuPluginStart_Click);
            // 
            // cmnProxyStop
            // 
            this.cmnProxyStop.Enabled = false;
            this.cmnProxyStop.Image = global::MdcQM.Properties.Resources.service_stop;
            this.cmnProxyStop.Name = "cmnProxyStop";
            this.cmnProxyStop.Size = new System.Drawing.Size(122, 22);
            this.cmnProxyStop.Text = "中止服務";
            this.cmnProxyStop.Click += new System.EventHandler(this.menuPluginStop_Click);
            // 
            // lvPlugins
            // 
            this.lvPlugins.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.lvPlugins.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lvPlugins.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.lvPlugins.LargeImageList = this.imglstPlugins;
            this.lvPlugins.Location = new System.Drawing.Point(2, 26);
            this.lvPlugins.MultiSelect = false;
            this.lvPlugins.Name = "lvPlugins";
            this.lvPlugins.ShowItemToolTips = true;
            this.lvPlugins.Size = new System.Drawing.Size(299, 272);
            this.lvPlugins.TabIndex = 3;
            this.lvPlugins.UseCompatibleStateImageBehavior = false;
            this.lvPlugins.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvPlugins_MouseDoubleClick);
            this.lvPlugins.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lvPlugins_MouseUp);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(304, 325);
            this.Controls.Add(this.lvPlugins);
            this.Controls.Add(this.ss);
            this.Controls.Add(this.menuMainFrom);
            this.MainMenuStrip = this.menuMainFrom;
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(320, 360);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ss.ResumeLayout(false);
            this.ss.PerformLayout();
            this.menuMainFrom.ResumeLayout(false);
            this.menuMainFrom.PerformLayout();
            this.cmenuNotify.ResumeLayout(false);
            this.cmenuProxy.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip ss;
        private System.Windows.Forms.ToolStripStatusLabel lblState;
        private System.Windows.Forms.ToolStripStatusLabel sslblTime;
        private System.Windows.Forms.Timer timTime;
        private System.Windows.Forms.Timer timer1;
        private ListViewDoubleBuffered lvPlugins;
        private System.Windows.Forms.MenuStrip menuMainFrom;
        private System.Windows.Forms.ToolStripMenuItem mnuSystem;
        private System.Windows.Forms.ToolStripSeparator mnuSystemSP1;
        private System.Windows.Forms.ToolStripMenuItem mnuSystemExit;
        private System.Windows.Forms.ToolStripMenuItem mnuLog;
        private System.Windows.Forms.ToolStripMenuItem mnuLogViewer;
        private System.Windows.Forms.ImageList imglstPlugins;
        private System.Windows.Forms.ToolStripMenuItem mnuPlugins;
        private System.Windows.Forms.ToolStripMenuItem mnuSystemMinHide;
        private System.Windows.Forms.ToolStripMenuItem mnuPluginsAdd;
        private System.Windows.Forms.ToolStripMenuItem mnuPluginsAddMDC;
        private System.Windows.Forms.ToolStripMenuItem mnuPluginsAddIB;
        private System.Windows.Forms.ToolStripSeparator mnuPluginsSp1;
        private System.Windows.Forms.ToolStripMenuItem mnuPluginsState;
        private System.Windows.Forms.ToolStripMenuItem mnuPluginsSetup;
        private System.Windows.Forms.NotifyIcon notify;
        private System.Windows.Forms.ContextMenuStrip cmenuNotify;
        private System.Windows.Forms.ToolStripMenuItem cmnNotifyOpen;
        private System.Windows.Forms.ToolStripMenuItem cmnNotifyLogViewer;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem cmnNotifyExit;
        private System.Windows.Forms.ToolStripMenuItem mnuLogFolder;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ContextMenuStrip cmenuProxy;
        private System.Windows.Forms.ToolStripMenuItem cmnProxyState;
        private System.Windows.Forms.ToolStripMenuItem cmnProxySetup;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem cmnProxyStart;
        private System.Windows.Forms.ToolStripMenuItem cmnProxyStop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem mnuPluginsStart;
        private System.Windows.Forms.ToolStripMenuItem mnuPluginsStop;

    }
}
