/*
 * Drives the IB plugin with a TWS API client over its port, while the MDC plugin answers from the
 * sample data file with quotes, depth, history and contract searches. Requests are written as
 * comma-separated field lists that Send splits into one field each. Replies are read message by
 * message as string arrays whose first field is the message id. Until reads up to an end message,
 * Quiet proves nothing unexpected was pending, and Works counts live MDC work items so tests can
 * watch subscriptions start and end. Several tests run each request in both protocol forms, chosen
 * by the v100 flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IBProxyServer.Tests;
using MdcQM.Plugin.MDC;
using Xunit;

namespace MdcQM.Tests
{
    /// <summary>
    /// The IB plugin as frmMain joins it with the MDC plugin on the stand-in, driven by a TWS API client.
    /// </summary>
    public class IBPluginTests
    {
        /// <summary>
        /// Starts only MDC and IB. Returns once every plugin reports Started, reading the states on
        /// the UI thread.
        /// </summary>
        static AppHost Start()
        {
            var app = new AppHost(dde: false);
            AppHost.WaitUntil(() => app.Ui(() => app.Main.Plugins.All(p => p.ProxyState == ProxyState.Started)), "MDC and IB started");
            return app;
        }

        /// <summary>conId .. tradingClass of a request; primaryExch only where the message carries it.</summary>
        static string Contract(string symbol, string secType, string exch, string local, bool primary = true)
        {
            // For example, Contract("2330", "STK", "TWSE", "") gives 0,2330,STK,,0,,,TWSE,,,,
            // which is twelve fields. With primary false, the ninth (empty) field is left out,
            // giving eleven.
            return string.Join(",", new[] { "0", symbol, secType, "", "0", "", "", exch }
                .Concat(primary ? new[] { "" } : new string[0]).Concat(new[] { "", local, "" }));
        }

        /// <summary>
        /// Each comma-separated part becomes one field, empty parts included.
        /// </summary>
        static void Send(TwsClient c, string csv) { c.Send(csv.Split(',')); }

        static List<string[]> Until(TwsClient c, string id)
        {
            var list = new List<string[]>();
            // Blocks until a message with the given id arrives. That message is kept as the last
            // entry.
            do list.Add(c.Next()); while (list.Last()[0] != id);
            return list;
        }

        /// <summary>Tick price as type=price x size, tick size and string as type=value.</summary>
        static string[] Ticks(IEnumerable<string[]> ms)
        {
            // Keeps message ids 1, 2 and 46. Fields 3 and 4 are the tick type and value, and a
            // price tick adds its size from field 5. So a price message with tick type 1, price
            // 787 and size 120 becomes 1=787x120.
            return ms.Where(m => m[0] == "1" || m[0] == "2" || m[0] == "46")
                .Select(m => m[3] + "=" + m[4] + (m[0] == "1" ? "x" + m[5] : "")).ToArray();
        }

        /// <summary>The client's session has handled everything it sent before, and nothing else came.</summary>
        static void Quiet(TwsClient c)
        {
            // Messages arrive in order, so the 49 answer must be the very next message. Any tick
            // or other output still pending from earlier requests fails the check.
            c.Send(49, 1);
            Assert.Equal("49", c.Next()[0]);
        }

        static int Works<T>(AppHost app, string plugin)
        {
            // Counts work items of type T in the plugin's snapshot that are not marked Remove. The
            // cast through object lets T stay unconstrained.
            return app.Plugin(plugin).SnapWorks().OfType<T>().Count(w => ((WorkItemBase)(object)w).State != WorkState.Remove);
        }

        /// <summary>
        /// Each row holds v100, symbol, secType, local symbol, the expected local symbols of all
        /// answers, and selected fields of the first answer. NOPE matches nothing, so only the end
        /// message comes and first is null.
        /// </summary>
        [Theory]
        [InlineData(true, "TXO", "IOPT", "", "TXO20000D4,TXO20000P4", "TXO,20240417,20000,C,TWD,臺指選擇權04 20000買權")]
        [InlineData(false, "", "FUT", "TXFD4", "TXFD4", "TXF,20240417,0,,TWD,臺股期貨04")]
        [InlineData(true, "NOPE", "STK", "", "", null)]
        public void ContractDetailsGetOneMessagePerMatchThenEnd(bool v100, string symbol, string secType, string local, string codes, string first)
        {
            using (var app = Start())
            using (var c = new TwsClient(app.IBPort).Open(v100))
            {
                // v100 sends request version 8 with a primaryExch field; otherwise it sends
                // version 7 without it. Request id 5 is echoed back in the end message 52,1,5.
                Send(c, (v100 ? "9,8,5," : "9,7,5,") + Contract(symbol, secType, "TAIFEX", local, v100) + ",0,,");
                var ms = Until(c, "52");
                Assert.Equal(new[] { "52", "1", "5" }, ms.Last());
                var contracts = ms.Take(ms.Count - 1).ToArray();
                // Field 10 of each contract message is the local symbol, joined in arrival order.
                Assert.Equal(codes, string.Join(",", contracts.Select(m => m[10])));
                if (first != null)
                    Assert.Equal(first, string.Join(",", new[] { 3, 5, 6, 7, 9, 11 }.Select(i => contracts[0][i])));
            }
        }

        [Theory]
        [InlineData(true, "14=785x0,6=788x0,7=784x0,9=786x0,1=787x120,2=788x85,8=30,45=1710464490,48=788;3;1710464490000;30;788;true",
            "6=789x0,8=32,45=1710464520,48=789;2;1710464520000;32;789;true")]
        [InlineData(false, "45=1710464490,1=787x120,2=788x85,14=785x0,6=788x0,7=784x0,9=786x0,4=788x3,8=30",
            "45=1710464520,6=789x0,4=789x2,8=32")]
        public void MarketDataSnapshotChangesTwoClientsOneCancel(bool v100, string snapshot, string change)
        {
            // The {0} placeholder takes the request id: 3 for the first client and 9 for the
            // second.
            string req = (v100 ? "1,11,{0}," : "1,10,{0},") + Contract("2330", "STK", "TWSE", "") + (v100 ? ",0,,0,0," : ",0,,0,");
            using (var app = Start())
            using (var c1 = new TwsClient(app.IBPort).Open(v100))
            using (var c2 = new TwsClient(app.IBPort).Open(v100))
            {
                Send(c1, string.Format(req, 3));
                // The snapshot ends with message 57. The v100 form gets string tick 48, while the
                // older form gets price tick 4 in its place.
                Assert.Equal(snapshot, string.Join(",", Ticks(Until(c1, "57"))));

                app.Append("Q,TWSE,2330,Time=09:02:00,LastPrice=789,HighestPrice=789,Volume=2,TotalVolume=32");
                // The appended change yields exactly four tick messages, read without waiting for
                // an end message.
                Assert.Equal(change, string.Join(",", Ticks(Enumerable.Range(0, 4).Select(i => c1.Next()))));

                // the second client joins the one MDC subscription and gets the snapshot at once
                Send(c2, string.Format(req, 9));
                Assert.Contains("8=32", Ticks(Until(c2, "57")));
                // Still one MDC L1 work item, because the second request joined rather than
                // subscribed again.
                Assert.Equal(1, Works<MDCWorkSubscribeL1Remote>(app, "MDC"));

                // Cancels request 3 of the first client only. The Quiet calls around the next
                // change show it gets no more ticks, while the second client still does.
                Send(c1, "2,2,3");
                Quiet(c1);
                app.Append("Q,TWSE,2330,Time=09:02:10,LastPrice=790,HighestPrice=790,Volume=1,TotalVolume=33");
                Assert.Contains("8=33", Ticks(Enumerable.Range(0, 4).Select(i => c2.Next())));
                Quiet(c1);

                // the last client drops its session: MDC is unsubscribed
                c2.Dispose();
                // Dropping the connection without any cancel is enough to remove the last work
                // item.
                AppHost.WaitUntil(() => Works<MDCWorkSubscribeL1Remote>(app, "MDC") == 0, "MDC L1 unsubscribed");
            }
        }

        [Fact]
        public void MarketDepthInsertsRowsThenUpdatesThenCancel()
        {
            using (var app = Start())
            using (var c = new TwsClient(app.IBPort).Open(true))
            {
                // Request id 7 asks for 3 rows, naming only the local symbol, without a
                // primaryExch field.
                Send(c, "10,5,7," + Contract("", "FUT", "TAIFEX", "TXFD4", false) + ",3,");
                // Each row reads position, operation, side, price and size. The first six are
                // inserts (operation 0) of bid (side 1) and ask (side 0) for positions 0 to 2.
                Assert.Equal(new[] { "0,0,1,20024,12", "0,0,0,20025,9", "1,0,1,20023,20", "1,0,0,20026,15", "2,0,1,20022,31", "2,0,0,20027,26" },
                    Enumerable.Range(0, 6).Select(i => string.Join(",", c.Next().Skip(3))));

                app.Append("Q,TAIFEX,TXFD4,BidPrice1=20025,BidVolume1=5");
                // A single bid change resends all six rows as updates (operation 1), including the
                // changed bid 20025 x 5.
                Assert.Equal(new[] { "0,1,1,20025,5", "0,1,0,20025,9", "1,1,1,20023,20", "1,1,0,20026,15", "2,1,1,20022,31", "2,1,0,20027,26" },
                    Enumerable.Range(0, 6).Select(i => string.Join(",", c.Next().Skip(3))));

                Send(c, "11,1,7");
                // Cancels request 7. The L2 work item must go before Quiet proves nothing more was
                // sent.
                AppHost.WaitUntil(() => Works<MDCWorkSubscribeL2Remote>(app, "MDC") == 0, "MDC L2 unsubscribed");
                Quiet(c);
            }
        }

        /// <summary>
        /// Each row holds v100, symbol, bar size, and the expected bars as
        /// time,open,high,low,close,volume joined by "|". NOPE yields zero bars.
        /// </summary>
        [Theory]
        [InlineData(true, "2330", "1 min", "1710493200,785,786,784,784,23|1710493260,787,788,787,788,7")]
        [InlineData(false, "2330", "30 secs", "1710493205,785,785,785,785,10|1710493240,786,786,786,786,5|1710493259,784,784,784,784,8|1710493270,787,787,787,787,4|1710493290,788,788,788,788,3")]
        [InlineData(true, "NOPE", "1 min", "")]
        public void HistoricalDataGetsBarsInOneMessage(bool v100, string symbol, string barSize, string bars)
        {
            using (var app = Start())
            using (var c = new TwsClient(app.IBPort).Open(v100))
            {
                // The v100 form leaves out the version field and adds one trailing 0 field.
                Send(c, (v100 ? "20,6," : "20,6,6,") + Contract(symbol, "STK", "TWSE", "") + ",0,20240315 09:05:00," + barSize + ",1 D,1,TRADES,1," + (v100 ? "0," : ""));
                var m = c.Next();
                // The older reply carries a version field, which shifts the header by one, and
                // each bar has nine fields instead of eight. For example, with v100 the dates are
                // fields 2 and 3, the bar count is field 4, and bar i starts at field 5 + 8i.
                int head = v100 ? 5 : 6, size = v100 ? 8 : 9;
                // The start is one day before the requested end, matching the 1 D duration.
                Assert.Equal(new[] { "17", "20240314 09:05:00", "20240315 09:05:00" }, new[] { m[0], m[head - 3], m[head - 2] });
                Assert.Equal(bars, string.Join("|", Enumerable.Range(0, int.Parse(m[head - 1])).Select(i => string.Join(",", m.Skip(head + i * size).Take(6)))));
            }
        }

        [Theory]
        [InlineData("20240315 09:00:50", "", "1710493259,784,8|1710493270,787,4")]
        [InlineData("", "20240315 09:01:00", "1710493240,786,5|1710493259,784,8")]
        public void HistoricalTicksFromStartOrEndWithCount(string start, string end, string ticks)
        {
            using (var app = Start())
            using (var c = new TwsClient(app.IBPort).Open(true))
            {
                // Request id 11 with count 2, leaving either the start or the end time empty.
                Send(c, "96,11," + Contract("2330", "STK", "TWSE", "") + ",0," + start + "," + end + ",2,TRADES,1,0,");
                var m = c.Next();
                Assert.Equal(new[] { "96", "11", "1" }, new[] { m[0], m[1], m.Last() });
                // Field 2 is the tick count, and each tick takes four fields from field 3 on. The
                // first, third and fourth are kept, so tick 0 gives fields 3, 5 and 6. With a
                // start, the two ticks from it on come back; with an end, the two up to it.
                Assert.Equal(ticks, string.Join("|", Enumerable.Range(0, int.Parse(m[2])).Select(i => m[3 + 4 * i] + "," + m[5 + 4 * i] + "," + m[6 + 4 * i])));
            }
        }

        /// <summary>
        /// Both requests leave the symbol and local symbol empty.
        /// </summary>
        [Theory]
        [InlineData("1,11,3,0,,STK,,0,,,TWSE,,,,,0,,0,0,")] // reqMktData
        [InlineData("10,5,7,0,,STK,,0,,,TWSE,,,,3,")]       // reqMktDepth
        public void RequestWithoutSymbolIsIgnored(string request)
        {
            using (var app = Start())
            using (var c = new TwsClient(app.IBPort).Open(true))
            {
                Send(c, request);
                Quiet(c);
                // No IB work item exists, and the Quiet answer shows the request had already been
                // handled.
                Assert.Empty(app.Plugin("IB").SnapWorks());
            }
        }

        [Fact]
        public void StartBringsEachChartDictionaryUpToTheLocalRows()
        {
            // Dictionary rows a and b are the local rows. old is b with its fourth field changed.
            string a = "TXF;F;TAIFEX;A;0;Interactive Brokers;0;0", b = "MXF;F;TAIFEX;B;0;Interactive Brokers;0;0", old = b.Replace(";B;", ";old;");
            string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "IB");
            string root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string[] charts = { Path.Combine(root, "TS Support\\MultiCharts64"), Path.Combine(root, "TS Support\\MultiCharts") };
            Func<string, string> file = dir => Path.Combine(dir, "Databases\\Dictionary.ucs2.csv");
            try
            {
                Directory.CreateDirectory(local);
                // The plugin's local dictionary holds a and b.
                File.WriteAllLines(Path.Combine(local, "Dictionary.dat"), new[] { a, b });
                Array.ForEach(charts, dir => Directory.CreateDirectory(dir));
                // the 64-bit dictionary holds a already and an older b; the 32-bit one neither
                File.WriteAllLines(file(charts[0]), new[] { a, old }, Encoding.Unicode);
                // The 32-bit dictionary holds only a header line.
                File.WriteAllLines(file(charts[1]), new[] { "Dictionary;3;24;1;" }, Encoding.Unicode);
                // Only IB runs, and its start is what brings both dictionaries up to date.
                using (var app = new AppHost(mdc: false, dde: false))
                    AppHost.WaitUntil(() => app.Plugin("IB").ProxyState == ProxyState.Started, "IB started");
                foreach (string dir in charts)
                {
                    string[] rows = File.ReadAllLines(file(dir));
                    Assert.Contains(a, rows);
                    Assert.Contains(b, rows);
                    // The outdated row is replaced, not kept beside b.
                    Assert.DoesNotContain(old, rows);
                }
            }
            finally
            {
                // Removes the local data and both chart folders even when an assertion fails.
                Directory.Delete(local, true);
                Array.ForEach(charts, dir => Directory.Delete(dir, true));
            }
        }
    }
}
