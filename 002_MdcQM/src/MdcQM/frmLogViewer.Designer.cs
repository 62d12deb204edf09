namespace MdcQM {
    partial class frmLogViewer {
        /// <summary> 
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary> 
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( frmLogViewer ) );
            this.tsTools = new System.Windows.Forms.ToolStrip();
            this.btnAutoscroll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.cbLimit = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.cbSvc = new System.Windows.Forms.ToolStripComboBox();
            this.imglstState = new System.Windows.Forms.ImageList( this.components );
            this.lvLog = new ListViewDoubleBuffered();
            this.chST = new System.Windows.Forms.ColumnHeader();
            this.chDT = new System.Windows.Forms.ColumnHeader();
            this.chSvc = new System.Windows.Forms.ColumnHeader();
            this.chDesc = new System.Windows.Forms.ColumnHeader();
            this.tsTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsTools
            // 
            this.tsTools.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.btnAutoscroll,
            this.toolStripSeparator1,
            this.toolStripLabel1,
            this.cbLimit,
            this.toolStripSeparator2,
            this.toolStripLabel2,
            this.cbSvc} );
            this.tsTools.Location = new System.Drawing.Point( 0, 0 );
            this.tsTools.Name = "tsTools";
            this.tsTools.Size = new System.Drawing.Size( 544, 25 );
            this.tsTools.TabIndex = 0;
            this.tsTools.Text = "toolStrip1";
            // 
            // btnAutoscroll
            // 
            this.btnAutoscroll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAutoscroll.Image = global::MdcQM.Properties.Resources.logviewer_autoscroll;
            this.btnAutoscroll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoscroll.Name = "btnAutoscroll";
            this.btnAutoscroll.Size = new System.Drawing.Size( 23, 22 );
            this.btnAutoscroll.Text = "toolStripButton1";
            this.btnAutoscroll.ToolTipText = "開/關 自動捲軸至最新一筆";
            this.btnAutoscroll.Click += new System.EventHandler( this.btnAutoscroll_Click );
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size( 6, 25 );
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size( 31, 22 );
            this.toolStripLabel1.Text = "筆數";
            this.toolStripLabel1.ToolTipText = "檢視器保留筆數上限 (佔用記憶體)";
            // 
            // cbLimit
            // 
            this.cbLimit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLimit.Name = "cbLimit";
            this.cbLimit.Size = new System.Drawing.Size( 75, 25 );
            this.cbLimit.ToolTipText = "檢視器保留筆數上限 (佔用記憶體)";
            this.cbLimit.SelectedIndexChanged += new System.EventHandler( this.cbLimit_SelectedIndexChanged );
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size( 6, 25 );
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size( 31, 22 );
            this.toolStripLabel2.Text = "服務";
            this.toolStripLabel2.ToolTipText = "過濾服務項目顯示";
            // 
            // cbSvc
            // 
            this.cbSvc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSvc.Items.AddRange( new object[] {
            "(全部)",
            "MAIN"} );
            this.cbSvc.Name = "cbSvc";
            this.cbSvc.Size = new System.Drawing.Size( 121, 25 );
            this.cbSvc.ToolTipText = "過濾服務項目顯示";
            this.cbSvc.SelectedIndexChanged += new System.EventHandler( this.cbSvc_SelectedIndexChanged );
            // 
            // imglstState
            // 
            this.imglstState.ImageStream = ( ( System.Windows.Forms.ImageListStreamer )( resources.GetObject( "imglstState.ImageStream" ) ) );
            this.imglstState.TransparentColor = System.Drawing.Color.Transparent;
            this.imglstState.Images.SetKeyName( 0, "Log_Normal.png" );
            this.imglstState.Images.SetKeyName( 1, "Log_Warning.png" );
            this.imglstState.Images.SetKeyName( 2, "Log_Error.png" );
            // 
            // lvLog
            // 
            this.lvLog.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.lvLog.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.chST,
            this.chDT,
            this.chSvc,
            this.chDesc} );
            this.lvLog.FullRowSelect = true;
            this.lvLog.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvLog.HideSelection = false;
            this.lvLog.Location = new System.Drawing.Point( 1, 26 );
            this.lvLog.MultiSelect = false;
            this.lvLog.Name = "lvLog";
            this.lvLog.ShowGroups = false;
            this.lvLog.Size = new System.Drawing.Size( 542, 298 );
            this.lvLog.SmallImageList = this.imglstState;
            this.lvLog.TabIndex = 1;
            this.lvLog.UseCompatibleStateImageBehavior = false;
            this.lvLog.View = System.Windows.Forms.View.Details;
            // 
            // chST
            // 
            this.chST.Text = "";
            this.chST.Width = 20;
            // 
            // chDT
            // 
            this.chDT.Text = "時間";
            this.chDT.Width = 138;
            // 
            // chSvc
            // 
            this.chSvc.Text = "服務";
            this.chSvc.Width = 64;
            // 
            // chDesc
            // 
            this.chDesc.Text = "說明";
            this.chDesc.Width = 1024;
            // 
            // frmLogViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 544, 325 );
            this.Controls.Add( this.lvLog );
            this.Controls.Add( this.tsTools );
            this.MinimumSize = new System.Drawing.Size( 350, 250 );
            this.Name = "frmLogViewer";
            this.Text = "日誌檢視器";
            this.tsTools.ResumeLayout( false );
            this.tsTools.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip tsTools;
        private ListViewDoubleBuffered lvLog;
        private System.Windows.Forms.ColumnHeader chST;
        private System.Windows.Forms.ColumnHeader chDT;
        private System.Windows.Forms.ColumnHeader chSvc;
        private System.Windows.Forms.ColumnHeader chDesc;
        private System.Windows.Forms.ToolStripButton btnAutoscroll;
        private System.Windows.Forms.ToolStripComboBox cbLimit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox cbSvc;
        private System.Windows.Forms.ImageList imglstState;
    }
}
