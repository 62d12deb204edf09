/*
 * Checks the MDC plugin's life cycle and caches in the running app. Tests cover the start and stop
 * states, how faults in the served data end, how DDE subscriptions survive a stop and a start, and
 * how the commodity cache, exchange mapping and continuous codes show up in searches and in the
 * plugin's state form. Searches go through a TWS API client of the IB plugin and read contract
 * answers until message 52. State rows are read from the frmState ListView on the UI thread. The
 * data folder is deleted before and after each test, so each test starts without cache files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using IBProxyServer.Tests;
using System.Threading;
using System.Windows.Forms;
using MdcQM;
using Xunit;

namespace MdcQM.Tests
{
    /// <summary>
    /// The MDC plugin as frmMain creates it, on the stand-in; searches come from a charting client
    /// of the IB plugin, subscriptions from a DDE client.
    /// </summary>
    public class MDCPluginTests : IDisposable
    {
        static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        static readonly string DataDir = Path.Combine(Data, "MDC");

        /// <summary>
        /// xUnit builds a new instance per test and disposes it afterwards. Calling Dispose here
        /// too clears the folder before the test as well as after it.
        /// </summary>
        public MDCPluginTests() { Dispose(); }

        public void Dispose()
        {
            if (Directory.Exists(Data)) Directory.Delete(Data, true);
        }

        static void WaitState(IProxy p, ProxyState s, string text = "")
        {
            AppHost.WaitUntil(() => p.ProxyState == s && p.StateString.Contains(text), s + " " + text);
        }

        /// <summary>Starts every plugin by hand after the server's data has lost lines starting with drop.</summary>
        static AppHost StartWithout(string drop)
        {
            var app = new AppHost(dde: false, autoRun: false);
            // autoRun is false so that nothing starts before the data file loses the dropped
            // lines. The plugins are then started on the UI thread.
            File.WriteAllLines(app.DataFile, File.ReadAllLines(app.DataFile).Where(l => !l.StartsWith(drop)));
            app.Ui(() => { foreach (var p in app.Main.Plugins) p.Start(); });
            return app;
        }

        /// <summary>A TWS API client asks the IB plugin for contract details: "exchange code symbol" of each answer.</summary>
        static List<string> Search(AppHost app, string symbol, string secType, string exchange)
        {
            using (var c = new TwsClient(app.IBPort).Open(true))
            {
                // Contract answers wait on the MDC plugin, so reads get 20 seconds.
                c.Stream.ReadTimeout = 20000;
                // A contract details request of version 8 with id 5 and currency TWD.
                c.Send(9, 8, 5, 0, symbol, secType, "", 0, "", "", exchange, "", "TWD", "", "", 0, "", "");
                var found = new List<string>();
                for (string[] f; (f = c.Next())[0] != "52"; )
                    if (f[0] == "10") found.Add(f[8] + " " + f[10] + " " + f[3]);
                return found;
            }
        }

        static ListView StateList(AppHost app, string tab)
        {
            // Must run on the UI thread. Finds the open frmState whose Proxy is the MDC plugin,
            // then the tab page by key, then its only ListView.
            return Application.OpenForms.OfType<frmState>().Single(f => f.Proxy == app.Plugin("MDC")).tabInfo.TabPages[tab].Controls.OfType<ListView>().Single();
        }

        static string Row(ListViewItem item)
        {
            // Joins all subitems, the first being the item's own text, for example Account,demo.
            return string.Join(",", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
        }

        [Fact]
        public void StartReachesStartedWithTheAccountAndStopEndsStoped()
        {
            using (var app = new AppHost(ib: false, dde: false))
            {
                IProxy mdc = app.Plugin("MDC");
                // Started alone is not enough: the wait also needs the account detail with its
                // expiry.
                AppHost.WaitUntil(() => mdc.ProxyState == ProxyState.Started && mdc.ServiceDetail.Contains("帳號到期：2099/12/31"), "Started with the account");
                Assert.Equal("服務已啟動,工作中", mdc.StateString);
                app.Ui(mdc.ShowFormState);
                Assert.Equal(new[] { "Account,demo", "Expire,2099/12/31" }, app.Ui(() => StateList(app, "AI").Items.Cast<ListViewItem>().Select(Row).ToArray()));
                app.Ui(mdc.Stop);
                WaitState(mdc, ProxyState.Stoped, "服務已中止");
            }
        }

        [Theory]
        [InlineData("password", ProxyState.StartFail, "wrong id or password")]
        [InlineData("nodata", ProxyState.StartFail, "cannot read")]
        [InlineData("DROP,gone", ProxyState.StartedWarning, "連線中斷")]
        [InlineData("KICK,kicked", ProxyState.TroubleStop, "kicked")]
        public void ConnectionFaultsEndInTheirStateWithTheReason(string fault, ProxyState state, string reason)
        {
            using (var app = new AppHost(ib: false, dde: false, autoRun: false))
            {
                IProxy mdc = app.Plugin("MDC");
                // password changes the credentials in the data file so the login is refused.
                // nodata removes the file so it cannot be read.
                if (fault == "password")
                    File.WriteAllText(app.DataFile, File.ReadAllText(app.DataFile).Replace("demo,demo123", "demo,other"));
                if (fault == "nodata")
                    File.Delete(app.DataFile);
                app.Ui(mdc.Start);
                // Faults containing a comma are lines appended after Started, and the resulting
                // state must show their reason text.
                if (fault.Contains(","))
                {
                    WaitState(mdc, ProxyState.Started);
                    app.Append(fault);
                    File.Delete(app.DataFile); // the reconnect after a drop then fails
                }
                WaitState(mdc, state, reason);
                Thread.Sleep(500); // the session's own Disconnecting follows
                // The state must still hold after the session's disconnect and must not change
                // back.
                Assert.Equal(state, mdc.ProxyState);
            }
        }

        [Fact]
        public void StopHandsSubscriptionsBackAndAStartServesThemAgain()
        {
            using (var app = new AppHost(ib: false))
            {
                IProxy mdc = app.Plugin("MDC");
                WaitState(mdc, ProxyState.Started);
                WaitState(app.Plugin("DDE"), ProxyState.Started); // its server registers on its own thread
                var tcp = new TcpClient("127.0.0.1", app.DDEPort);
                var reader = new StreamReader(tcp.GetStream());
                var writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\n" };
                tcp.GetStream().ReadTimeout = 15000;
                writer.WriteLine("CONNECT MDC TWSE.2330");
                writer.WriteLine("ADVISE Deal.LastPrice");
                // CONNECT and ADVISE are both answered OK before the first quote is pushed.
                Assert.Equal(new[] { "OK", "OK", "DATA TWSE.2330 Deal.LastPrice 788" }, new[] { reader.ReadLine(), reader.ReadLine(), reader.ReadLine() });
                app.Ui(mdc.Stop);
                WaitState(mdc, ProxyState.Stoped);
                Thread.Sleep(300); // the closed connection's Disconnected follows its Disconnecting
                app.Ui(mdc.Start);
                WaitState(mdc, ProxyState.Started);
                app.Append("Q,TWSE,2330,LastPrice=795");
                string line;
                // After the restart, the item may be sent again at its old 788. Any other line
                // before 795 fails, which shows the subscription is served again without a new
                // ADVISE.
                while ((line = reader.ReadLine()) != "DATA TWSE.2330 Deal.LastPrice 795")
                    Assert.Equal("DATA TWSE.2330 Deal.LastPrice 788", line);
            }
        }

        [Fact]
        public void StopSavesTheCommodityCacheAndOnlyAStartWithinTheHourSearchesIt()
        {
            // Closing the app stops the plugin, which writes the cache files checked next.
            using (var app = new AppHost(dde: false))
                Assert.Equal(new[] { "TWSE 2330 2330" }, Search(app, "2330", "STK", "TWSE"));
            Assert.True(File.Exists(Path.Combine(DataDir, "ExchRootCurrencys.dat")));

            using (var app = StartWithout("COMM,TWSE")) // only the cache still has 2330
                Assert.Equal(new[] { "TWSE 2330 2330" }, Search(app, "2330", "STK", "TWSE"));

            // Backdating the cache beyond the hour makes the next start ignore it. Without the
            // dropped lines, the search then finds nothing.
            File.SetLastWriteTime(Path.Combine(DataDir, "Commoditys.dat"), DateTime.Now.AddMinutes(-61));
            using (var app = StartWithout("COMM,TWSE"))
                Assert.Empty(Search(app, "2330", "STK", "TWSE"));
        }

        [Fact]
        public void ExchangeMappingRenamesTheExchangeBothWaysInASearch()
        {
            Directory.CreateDirectory(DataDir);
            // Maps TAIFEX to TFE. The request names TFE, and the answer reports TFE too.
            File.WriteAllText(Path.Combine(DataDir, "ExchMappings.dat"), "TAIFEX,TFE\n");
            using (var app = new AppHost(dde: false))
                Assert.Equal(new[] { "TFE TXFD4 TXF" }, Search(app, "TXFD4", "FUT", "TFE"));
        }

        [Fact]
        public void ContinuousCodeIsFoundAsItsContractAndItsStateRowFollowsChanges()
        {
            using (var app = new AppHost(dde: false))
            {
                Assert.Equal(new[] { "TAIFEX TXFR1 TXF" }, Search(app, "TXFR1", "FUT", "TAIFEX"));
                IProxy mdc = app.Plugin("MDC");
                app.Ui(mdc.ShowFormState);
                // Rows are keyed by exchange and code joined with a tab.
                Func<string> row = () => app.Ui(() => Row(StateList(app, "CC").Items["TAIFEX\tTXFR1"]));
                Assert.StartsWith("TAIFEX,TXFR1,臺股期貨近月,TXFD4,", row());
                // The CONT line moves TXFR1 to TXFE4 and makes TXFF4 its last column.
                app.Append("CONT,TAIFEX,TXFR1,臺股期貨近月,TXFE4,TXFF4,20240515,05:30:00");
                AppHost.WaitUntil(() => row().StartsWith("TAIFEX,TXFR1,臺股期貨近月,TXFE4,") && row().EndsWith(",TXFF4"), "the continuous change");
            }
        }
    }
}
