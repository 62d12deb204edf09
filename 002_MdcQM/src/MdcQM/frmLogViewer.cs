/*
 * Log viewer window that mirrors entries from LogCenter.Log in a list view. The constructor
 * subscribes UILogAdd to the log's Add event, and OnClosed removes that handler. Each new entry is
 * moved to the UI thread, filtered by the service combo, appended, and trimmed to the row limit
 * stored in the profile. Changing the service filter rebuilds the list from the stored log items
 * and keeps the newest matches up to the same limit. When the user closes the window it is only
 * hidden, so the instance and its subscription stay alive until some other close reason ends it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MdcQM {
    public partial class frmLogViewer : Form {
        /// <summary>
        /// Row-limit choices, kept in step with cbLimit's items by index. A -1 entry would be
        /// listed as (無限), and the limit checks treat any value of 0 or less as no limit.
        /// </summary>
        private int[] limitArr = new int[] { 200, 500, 1000, 5000, 10000 };

        public frmLogViewer() {
            InitializeComponent();
            Icon = MdcQM.Properties.Resources.LogIcon;
            for (int i = 0; i < limitArr.Length; i++) {
                if (limitArr[i] == -1) {
                    cbLimit.Items.Add("(無限)");
                } else {
                    cbLimit.Items.Add(limitArr[i].ToString());
                }
            }
            // Setting Text on the drop-down list selects the item whose text equals the stored
            // limit, if there is one. Its SelectedIndexChanged handler then writes the matching
            // limitArr value back to the profile.
            cbLimit.Text = ProfileCenter.Profile.LogViewer.LimitRow.ToString();
            // Index 0 is the (全部) all-services entry. Selecting it fires
            // cbSvc_SelectedIndexChanged, which loads the log items already stored.
            cbSvc.SelectedIndex = 0;
            LogCenter.Log.Add += new LogCenter.LogEventHandler(UILogAdd);
            this.Text = this.Text + " - " + LogCenter.Log.FileName;
            UpdateAuotscrollUI();
        }

        protected override void OnClosed(EventArgs e) {
            LogCenter.Log.Add -= new LogCenter.LogEventHandler(UILogAdd);
            base.OnClosed(e);
        }

        protected override void OnActivated(EventArgs e) {
            if (ProfileCenter.Profile.LogViewer.AutoScroll && lvLog.Items.Count > 0) {
                lvLog.EnsureVisible(lvLog.Items.Count - 1);
            }
            base.OnActivated(e);
        }

        private void UILogAdd(LogCenter.LogItem Item) {
            try {
                // Log events can arrive on other threads. Invoke re-enters this method on the UI
                // thread and blocks the caller until it finishes.
                if (this.InvokeRequired) {
                    this.Invoke(new LogCenter.LogEventHandler(UILogAdd), new object[] { Item });
                } else {
                    Boolean match = false;
                    if (cbSvc.SelectedIndex == 0) {
                        match = true;
                    } else if (Item.Service == cbSvc.Text) {
                        match = true;
                    }
                    if (match) {
                        ListViewItem lvi = MakeLVI(Item);
                        lvLog.BeginUpdate();
                        lvLog.Items.Add(lvi);
                        // Removes the oldest rows from the top. For example, with a limit of 200
                        // and 201 rows, RemoveAt(0) runs once; a limit of 0 or less keeps every
                        // row.
                        if (ProfileCenter.Profile.LogViewer.LimitRow > 0) {
                            while (lvLog.Items.Count > ProfileCenter.Profile.LogViewer.LimitRow) {
                                lvLog.Items.RemoveAt(0);
                            }
                        }
                        if (ProfileCenter.Profile.LogViewer.AutoScroll) {
                            lvi.Selected = true;
                            lvLog.EnsureVisible(lvi.Index);
                        }
                        lvLog.EndUpdate();
                    }
                }
            } catch (Exception) {
            }
        }

        private ListViewItem MakeLVI(LogCenter.LogItem Item) {
            ListViewItem lvi = new ListViewItem();
            // Maps the log state to the designer's image order: 0 normal, 1 warning, 2 error. Any
            // other state leaves ImageIndex unset.
            switch (Item.State) {
                case LogCenter.LogState.Information:
                    lvi.ImageIndex = 0;
                    break;
                case LogCenter.LogState.Warning:
                    lvi.ImageIndex = 1;
                    break;
                case LogCenter.LogState.Error:
                    lvi.ImageIndex = 2;
                    break;
            }
            // The item's own text stays empty for the icon column, so these subitems fill the
            // time, service and description columns in that order.
            lvi.SubItems.Add(Item.TimeString);
            lvi.SubItems.Add(Item.Service);
            lvi.SubItems.Add(Item.Description);
            return lvi;
        }

        /// <summary>
        /// Rebuilds the filter list with the all-services entry first and one entry per proxy UKey,
        /// then resets to index 0, which reloads the rows.
        /// </summary>
        public void Update_cbSvc(IProxy[] Proxys) {
            cbSvc.Items.Clear();
            cbSvc.Items.Add("(全部)");
            foreach (IProxy proxy in Proxys) {
                cbSvc.Items.Add(proxy.UKey);
            }
            cbSvc.SelectedIndex = 0;
        }

        public ImageList LogImageList {
            get { return imglstState; }
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            // Only user closes are cancelled and turned into Hide. Other close reasons proceed and
            // reach OnClosed, which unsubscribes from the log.
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                this.Hide();
                return;
            }
            base.OnFormClosing(e);
        }

        private void btnAutoscroll_Click(object sender, EventArgs e) {
            ProfileCenter.Profile.LogViewer.AutoScroll = !ProfileCenter.Profile.LogViewer.AutoScroll;
            UpdateAuotscrollUI();
        }

        private void UpdateAuotscrollUI() {
            if (ProfileCenter.Profile.LogViewer.AutoScroll) {
                btnAutoscroll.Image = MdcQM.Properties.Resources.logviewer_autoscroll;
                return;
            }
            btnAutoscroll.Image = MdcQM.Properties.Resources.logviewer_nonautoscroll;
        }

        private void cbLimit_SelectedIndexChanged(object sender, EventArgs e) {
            // The selected index maps straight into limitArr because the constructor added the
            // items in the same order. Rows already shown are not trimmed here; the new limit
            // applies when the next entry arrives.
            ProfileCenter.Profile.LogViewer.LimitRow = limitArr[cbLimit.SelectedIndex];
        }

        private void cbSvc_SelectedIndexChanged(object sender, EventArgs e) {
            if (LogCenter.Log == null) return;
            LinkedList<LogCenter.LogItem> items = new LinkedList<LogCenter.LogItem>();
            // Holds the LogItems lock while scanning. The scan walks newest-first and uses
            // AddFirst, so the collected items end up ordered oldest to newest.
            lock (LogCenter.Log.LogItems) {
                foreach (LogCenter.LogItem item in LogCenter.Log.LogItems.Reverse()) {
                    Boolean match = false;
                    if (cbSvc.SelectedIndex == 0) {
                        match = true;
                    } else if (item.Service == cbSvc.Text) {
                        match = true;
                    }
                    if (match) {
                        items.AddFirst(item);
                        // Stops once the limit is reached. With a limit of 200, only the 200
                        // newest matching entries are kept.
                        if (ProfileCenter.Profile.LogViewer.LimitRow > 0 && items.Count >= ProfileCenter.Profile.LogViewer.LimitRow) {
                            break;
                        }
                    }
                }
            }
            lvLog.BeginUpdate();
            lvLog.Items.Clear();
            if (items.Count > 0) {
                foreach (LogCenter.LogItem item in items) {
                    lvLog.Items.Add(MakeLVI(item));
                }
                // Scrolls to the newest row; unlike UILogAdd, this step ignores the AutoScroll
                // setting.
                lvLog.EnsureVisible(items.Count - 1);
            }
            lvLog.EndUpdate();
        }
    }
}
