/*
 * Tests that drive the main window through its private menu items, list views and forms, reading
 * those controls by reflection. They check plugin state, AutoRun and what ends up in the profile.
 * Each test builds an AppHost, runs control work on its UI thread through app.Ui, and polls for
 * results with AppHost.WaitUntil. Once the host is disposed, a test reloads the profile file with
 * ProfileCenter to see what was saved. The helpers Select, Open and Advise select a plugin and
 * read its menu flags, find a newly shown window, and set up a DDE advise so that MDC holds one
 * work.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using MdcQM;
using Xunit;

namespace MdcQM.Tests
{
    /// <summary>
    /// The program's windows and menus, driven through frmMain's own menu items and forms.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null, so
        /// GetValue fails with a NullReferenceException.
        /// </summary>
        static T F<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static ToolStripItem Menu(AppHost app, string name)
        {
            return F<ToolStripItem>(app.Main, name);
        }

        /// <summary>Selects the plugin in the list and opens the 服務 menu, which sets what is enabled.</summary>
        static bool[] Select(AppHost app, string key)
        {
            return app.Ui(() =>
            {
                foreach (ListViewItem i in F<ListView>(app.Main, "lvPlugins").Items)
                    i.Selected = ((IProxy)i.Tag).UKey == key;
                Menu(app, "mnuPlugins").PerformClick();
                // Callers index this order: [1] is Setup and [3] is Stop. For a stopped IB the
                // flags come back as {true, true, true, false, true, false}.
                return new[] { "mnuPluginsState", "mnuPluginsSetup", "mnuPluginsStart", "mnuPluginsStop", "cmnProxyStart", "cmnProxyStop" }
                    .Select(n => Menu(app, n).Enabled).ToArray();
            });
        }

        static T Open<T>(AppHost app) where T : Form
        {
            T form = null;
            // Only a form of this app's UI thread: earlier tests' windows stay in OpenForms.
            AppHost.WaitUntil(() => (form = app.Ui(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && !f.InvokeRequired))) != null, typeof(T).Name);
            return form;
        }

        /// <summary>A DDE client advises a quote, so DDE and MDC each hold a background work.</summary>
        static TcpClient Advise(AppHost app)
        {
            // Connecting only after every plugin has started means the CONNECT meets a DDE plugin
            // that is already listening.
            AppHost.WaitUntil(() => app.Ui(() => app.Main.Plugins.All(p => p.ProxyState == ProxyState.Started)), "every plugin started");
            var dde = new TcpClient("127.0.0.1", app.DDEPort);
            var w = new StreamWriter(dde.GetStream()) { AutoFlush = true };
            var r = new StreamReader(dde.GetStream());
            // Each of the two commands is answered with one "OK" line, read in order below.
            w.Write("CONNECT MDC TWSE.2330\nADVISE Deal.LastPrice\n");
            Assert.Equal("OK", r.ReadLine());
            Assert.Equal("OK", r.ReadLine());
            // The OK lines can arrive before MDC's work exists, so the count is polled rather than
            // read once.
            AppHost.WaitUntil(() => app.Plugin("MDC").SnapWorks().Length == 1, "MDC's work");
            // The caller owns the client; disposing it in its using block closes the connection.
            return dde;
        }

        [Fact]
        public void LogViewerFiltersByServiceAndKeepsTheRowLimit()
        {
            string path;
            using (var app = new AppHost(mdc: false, dde: false))
            {
                path = app.ProfilePath;
                AppHost.WaitUntil(() => app.Plugin("IB").ProxyState == ProxyState.Started, "IB started");
                app.Ui(() => Menu(app, "mnuLogViewer").PerformClick());
                var log = Open<frmLogViewer>(app);
                var rows = F<ListView>(log, "lvLog");
                Func<string[]> services = () => app.Ui(() => rows.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray());
                app.Ui(() => { F<ToolStripComboBox>(log, "cbSvc").SelectedItem = "IB"; F<ToolStripComboBox>(log, "cbLimit").SelectedItem = "200"; });
                Assert.NotEmpty(services());
                Assert.All(services(), s => Assert.Equal("IB", s));

                // Even i go to IB, so 225 IB rows plus "last" make 226 IB rows in total. That
                // exceeds the 200 limit, so the view holds 200 rows, and row 199 is the newest.
                for (int i = 0; i < 450; i++)
                    LogCenter.Log.Append(LogCenter.LogState.Information, i % 2 == 0 ? "IB" : "Main", "line " + i);
                LogCenter.Log.Append(LogCenter.LogState.Warning, "IB", "last");
                Assert.Equal(200, services().Length);
                Assert.All(services(), s => Assert.Equal("IB", s));
                // Index 1 is the image for the Warning entry; the earlier rows were logged as
                // Information.
                Assert.Equal(new object[] { "last", 1 }, app.Ui(() => new object[] { rows.Items[199].SubItems[3].Text, rows.Items[199].ImageIndex }));

                // Selecting the first entry lifts the IB filter, which the Main rows then prove.
                // The row limit of 200 still holds.
                app.Ui(() => F<ToolStripComboBox>(log, "cbSvc").SelectedIndex = 0);
                Assert.Equal(200, services().Length);
                Assert.Contains("Main", services());
                app.Ui(() => log.Close());
                Assert.False(app.Ui(() => log.Visible || log.IsDisposed));
            }
            // The limit chosen in the viewer is read back from the profile written when the host
            // closed.
            Assert.Equal(200, new ProfileCenter(path).LogViewer.LimitRow);
        }

        [Theory]
        [InlineData("IB", true)]
        [InlineData("IB", false)]
        [InlineData("DDE", true)]
        [InlineData("MDC", true)]
        public void SetupWindowKeepsKeyAndIBPortOnOKOnly(string key, bool ok)
        {
            string path;
            int port;
            // Only the plugin under test is loaded, and autoRun is off, so Single below finds
            // exactly one saved plugin.
            using (var app = new AppHost(mdc: key == "MDC", ib: key == "IB", dde: key == "DDE", autoRun: false))
            {
                path = app.ProfilePath;
                port = app.IBPort;
                var plugin = app.Plugin(key);
                Assert.True(Select(app, key)[1]);
                // Posted with BeginInvoke so the test does not wait on the click while the setup
                // window it opens is up.
                app.Main.BeginInvoke(new Action(() => Menu(app, "mnuPluginsSetup").PerformClick()));
                var dlg = Open<frmSetupBase>(app);
                // Runs on the dialog's own thread, where its controls can be changed.
                dlg.Invoke(new Action(() =>
                {
                    var setup = F<UCSetupBase>(dlg, "Setup");
                    F<TextBox>(setup, "txtUKey").Text = key + "2";
                    if (key == "IB")
                        F<NumericUpDown>(setup, "numPort").Value = port + 1;
                    F<Button>(dlg, ok ? "btnOK" : "btnCancel").PerformClick();
                }));
                AppHost.WaitUntil(() => app.Ui(() => !Application.OpenForms.OfType<frmSetupBase>().Any()), "the setup window closed");
                // Cancel must leave the key as it was; only OK renames the plugin to key + "2".
                Assert.Equal(ok ? key + "2" : key, plugin.UKey);
            }
            var saved = new ProfileCenter(path).Main.Plugins.Values.Single();
            Assert.Equal(ok ? key + "2" : key, saved.Key);
            if (key == "IB")
                Assert.Equal(ok ? port + 1 : port, (int)((ProfileCenter.IBProfile)saved).Port);
        }

        [Fact]
        public void StateWindowListsBackgroundWorksAndClosingLetsTheNextOneOpen()
        {
            using (var app = new AppHost())
            using (Advise(app))
            {
                Select(app, "MDC");
                app.Ui(() => Menu(app, "mnuPluginsState").PerformClick());
                var state = Open<frmState>(app);
                var works = F<ListView>(state, "lvBGW");
                // The third column names the partner holding the work, here DDE from Advise.
                AppHost.WaitUntil(() => app.Ui(() => works.Items.Count == 1 && works.Items[0].SubItems[2].Text == "DDE"), "MDC's work with its partner");
                Assert.Equal("MDC", app.Ui(() => F<TextBox>(state, "txtKey").Text));

                app.Ui(() => state.Close());
                app.Ui(() => Menu(app, "mnuPluginsState").PerformClick());
                // Reopening after Close must build a new window rather than show the closed one.
                Assert.NotSame(state, Open<frmState>(app));
            }
        }

        [Fact]
        public void StopFromTheMenuAsksFirstWhileWorksRemain()
        {
            using (var app = new AppHost())
            using (Advise(app))
            {
                var mdc = app.Plugin("MDC");
                // Cancel comes first: MDC stays started with AutoRun on. OK then stops it and
                // clears AutoRun.
                foreach (var answer in new[] { DialogResult.Cancel, DialogResult.OK })
                {
                    Assert.True(Select(app, "MDC")[3]);
                    // Posted because the click waits on a confirmation message box, which
                    // AppHost.Answer then closes.
                    app.Main.BeginInvoke(new Action(() => Menu(app, "mnuPluginsStop").PerformClick()));
                    AppHost.Answer(answer);
                    AppHost.WaitUntil(() => !Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name.Contains("MessageBox")), "the message box closed");
                    bool stop = answer == DialogResult.OK;
                    // A longer wait is used because MDC reaches Stoped only after its Stop has
                    // finished.
                    AppHost.WaitUntil(() => (mdc.ProxyState == ProxyState.Stoped) == stop && mdc.PluginSet.AutoRun != stop, "the answer carried out", 5000);
                }
            }
        }

        [Fact]
        public void StartAndStopFromTheMenusSetStateIconAndAutoRun()
        {
            string path;
            using (var app = new AppHost(mdc: false, dde: false, autoRun: false))
            {
                path = app.ProfilePath;
                var ib = app.Plugin("IB");
                // IB is the only plugin loaded, so it is the first list row.
                var item = app.Ui(() => F<ListView>(app.Main, "lvPlugins").Items[0]);
                Assert.Equal(new[] { true, true, true, false, true, false }, Select(app, "IB"));
                // The state is asserted right after the click, so starting from the context menu
                // completes within the click.
                app.Ui(() => Menu(app, "cmnProxyStart").PerformClick());
                Assert.Equal(ProxyState.Started, ib.ProxyState);
                Assert.True(ib.PluginSet.AutoRun);
                // While running, the row's image key starts with "IB_RUN~"; after a stop it
                // returns to the bare key.
                Assert.StartsWith("IB_RUN~", app.Ui(() => item.ImageKey));

                Assert.Equal(new[] { true, false, false, true, false, true }, Select(app, "IB"));
                app.Ui(() => Menu(app, "mnuPluginsStop").PerformClick());
                Assert.Equal(ProxyState.Stoped, ib.ProxyState);
                Assert.False(ib.PluginSet.AutoRun);
                Assert.Equal("IB", app.Ui(() => item.ImageKey));
            }
            // Stopping from the menu clears AutoRun, and that setting is saved to the profile.
            Assert.False(new ProfileCenter(path).Main.Plugins["IB"].AutoRun);
        }
    }
}
