/*
 * Status window for one IProxy, showing its key, alias, detail text and image, plus a list of its
 * background work items. A 500 ms timer calls UpdateUI, which rebuilds the whole list from a fresh
 * snapshot each time. Closing the window calls Proxy.CancelFormState.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MdcCSApi;
using System.Drawing;
using System.Threading;


namespace MdcQM
{
  public class frmState : Form
  {
    private System.ComponentModel.IContainer components;
    private Label label1;
    private TextBox txtKey;
    private TextBox txtServiceDetail;
    private Label label4;
    private TextBox txtAlias;
    private PictureBox pbService;
    private System.Windows.Forms.Timer timUpdate;
    private GroupBox gbInfo;
    private Label label5;
    private ListViewDoubleBuffered lvBGW;
    private ColumnHeader chWork;
    private ColumnHeader chState;
    private ColumnHeader chParner;
    private ColumnHeader chMemo;
    public TabControl tabInfo;
    private TabPage tpBGW;
    public IProxy Proxy;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out the controls. It also enables timUpdate at 500 ms, so refreshes start as soon as
    /// the form exists.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.label1 = new System.Windows.Forms.Label();
      this.txtKey = new System.Windows.Forms.TextBox();
      this.txtServiceDetail = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.txtAlias = new System.Windows.Forms.TextBox();
      this.pbService = new System.Windows.Forms.PictureBox();
      this.timUpdate = new System.Windows.Forms.Timer(this.components);
      this.gbInfo = new System.Windows.Forms.GroupBox();
      this.label5 = new System.Windows.Forms.Label();
      this.lvBGW = new MdcQM.ListViewDoubleBuffered();
      this.chWork = new System.Windows.Forms.ColumnHeader();
      this.chState = new System.Windows.Forms.ColumnHeader();
      this.chParner = new System.Windows.Forms.ColumnHeader();
      this.chMemo = new System.Windows.Forms.ColumnHeader();
      this.tabInfo = new System.Windows.Forms.TabControl();
      this.tpBGW = new System.Windows.Forms.TabPage();
      ((System.ComponentModel.ISupportInitialize)(this.pbService)).BeginInit();
      this.gbInfo.SuspendLayout();
      this.tabInfo.SuspendLayout();
      this.tpBGW.SuspendLayout();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(82, 25);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(29, 12);
      this.label1.TabIndex = 0;
      this.label1.Text = "鍵值";
      // 
      // txtKey
      // 
      this.txtKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtKey.BackColor = System.Drawing.Color.White;
      this.txtKey.Location = new System.Drawing.Point(117, 22);
      this.txtKey.Name = "txtKey";
      this.txtKey.ReadOnly = true;
      this.txtKey.Size = new System.Drawing.Size(192, 22);
      this.txtKey.TabIndex = 2;
      // 
      // txtServiceDetail
      // 
      this.txtServiceDetail.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtServiceDetail.BackColor = System.Drawing.Color.White;
      this.txtServiceDetail.Location = new System.Drawing.Point(117, 78);
      this.txtServiceDetail.Multiline = true;
      this.txtServiceDetail.Name = "txtServiceDetail";
      this.txtServiceDetail.ReadOnly = true;
      this.txtServiceDetail.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.txtServiceDetail.Size = new System.Drawing.Size(192, 85);
      this.txtServiceDetail.TabIndex = 5;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(82, 54);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(29, 12);
      this.label4.TabIndex = 8;
      this.label4.Text = "別名";
      // 
      // txtAlias
      // 
      this.txtAlias.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtAlias.BackColor = System.Drawing.Color.White;
      this.txtAlias.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this.txtAlias.Location = new System.Drawing.Point(117, 50);
      this.txtAlias.Name = "txtAlias";
      this.txtAlias.ReadOnly = true;
      this.txtAlias.Size = new System.Drawing.Size(192, 22);
      this.txtAlias.TabIndex = 3;
      // 
      // pbService
      // 
      this.pbService.Location = new System.Drawing.Point(10, 21);
      this.pbService.Name = "pbService";
      this.pbService.Size = new System.Drawing.Size(64, 64);
      this.pbService.TabIndex = 10;
      this.pbService.TabStop = false;
      // 
      // timUpdate
      // 
      this.timUpdate.Enabled = true;
      this.timUpdate.Interval = 500;
      this.timUpdate.Tick += new System.EventHandler(this.timUpdate_Tick);
      // 
      // gbInfo
      // 
      this.gbInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.gbInfo.Controls.Add(this.label5);
      this.gbInfo.Controls.Add(this.pbService);
      this.gbInfo.Controls.Add(this.txtServiceDetail);
      this.gbInfo.Controls.Add(this.label1);
      this.gbInfo.Controls.Add(this.txtAlias);
      this.gbInfo.Controls.Add(this.txtKey);
      this.gbInfo.Controls.Add(this.label4);
      this.gbInfo.Location = new System.Drawing.Point(12, 12);
      this.gbInfo.Name = "gbInfo";
      this.gbInfo.Size = new System.Drawing.Size(320, 175);
      this.gbInfo.TabIndex = 11;
      this.gbInfo.TabStop = false;
      this.gbInfo.Text = "服務資訊";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(82, 81);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(29, 12);
      this.label5.TabIndex = 11;
      this.label5.Text = "現況";
      // 
      // lvBGW
      // 
      this.lvBGW.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chWork,
            this.chState,
            this.chParner,
            this.chMemo});
      this.lvBGW.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvBGW.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.lvBGW.Location = new System.Drawing.Point(3, 3);
      this.lvBGW.Margin = new System.Windows.Forms.Padding(5);
      this.lvBGW.Name = "lvBGW";
      this.lvBGW.ShowGroups = false;
      this.lvBGW.Size = new System.Drawing.Size(306, 224);
      this.lvBGW.TabIndex = 0;
      this.lvBGW.UseCompatibleStateImageBehavior = false;
      this.lvBGW.View = System.Windows.Forms.View.Details;
      // 
      // chWork
      // 
      this.chWork.Text = "工作";
      this.chWork.Width = 65;
      // 
      // chState
      // 
      this.chState.Text = "狀態";
      this.chState.Width = 65;
      // 
      // chParner
      // 
      this.chParner.Text = "夥伴";
      this.chParner.Width = 65;
      // 
      // chMemo
      // 
      this.chMemo.Text = "任務說明";
      this.chMemo.Width = 950;
      // 
      // tabInfo
      // 
      this.tabInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tabInfo.Controls.Add(this.tpBGW);
      this.tabInfo.Location = new System.Drawing.Point(12, 193);
      this.tabInfo.Name = "tabInfo";
      this.tabInfo.SelectedIndex = 0;
      this.tabInfo.Size = new System.Drawing.Size(320, 256);
      this.tabInfo.TabIndex = 13;
      // 
      // tpBGW
      // 
      this.tpBGW.Controls.Add(this.lvBGW);
      this.tpBGW.Location = new System.Drawing.Point(4, 22);
      this.tpBGW.Name = "tpBGW";
      this.tpBGW.Padding = new System.Windows.Forms.Padding(3);
      this.tpBGW.Size = new System.Drawing.Size(312, 230);
      this.tpBGW.TabIndex = 0;
      this.tpBGW.Text = "背景工作任務";
      this.tpBGW.UseVisualStyleBackColor = true;
      // 
      // frmState
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(344, 461);
      this.Controls.Add(this.tabInfo);
      this.Controls.Add(this.gbInfo);
      this.MaximizeBox = false;
      this.MinimumSize = new System.Drawing.Size(360, 500);
      this.Name = "frmState";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "frmState";
      ((System.ComponentModel.ISupportInitialize)(this.pbService)).EndInit();
      this.gbInfo.ResumeLayout(false);
      this.gbInfo.PerformLayout();
      this.tabInfo.ResumeLayout(false);
      this.tpBGW.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    public frmState()
    {
      InitializeComponent();
      this.Icon = MdcQM.Properties.Resources.StateIcon;
    }

    protected override void OnLoad(EventArgs e)
    {
      UpdateUI();

      base.OnLoad(e);
    }

    protected override void OnClosed(EventArgs e)
    {
      this.Proxy.CancelFormState();

      base.OnClosed(e);
    }

    private void UpdateUI()
    {
      // Skips the refresh while the window is minimized or before Proxy is assigned.
      if ((WindowState == FormWindowState.Minimized) || (Proxy == null))
        return;

      this.Text = this.Proxy.ServiceName + " 服務狀態";
      this.txtKey.Text = Proxy.UKey;
      this.txtAlias.Text = Proxy.Alias;
      this.txtServiceDetail.Text = this.Proxy.ServiceDetail;
      this.pbService.Image = this.Proxy.ServiceImage;

      // The snapshot array is taken first, then the list is cleared and refilled between
      // BeginUpdate and EndUpdate so it redraws once.
      WorkItemBase[] wis = this.Proxy.SnapWorks();
      this.lvBGW.BeginUpdate();
      this.lvBGW.Items.Clear();

      ListViewItem li;
      IProxy wp;
      foreach (WorkItemBase wi in wis)
      {
        li = new ListViewItem();
        li.Text = wi.WorkName;

        li.SubItems.Add(wi.StateName);

        // The partner column shows the partner's UKey, or "{無}" when there is no partner.
        wp = wi.Partner;
        if (wp == null)
          li.SubItems.Add("{無}");
        else
          li.SubItems.Add(wp.UKey);

        li.SubItems.Add(wi.ToString());

        this.lvBGW.Items.Add(li);
      }

      this.lvBGW.EndUpdate();
    }

    private void timUpdate_Tick(object sender, EventArgs e)
    {
      UpdateUI();
    }
  }
}
