/*
 * Drives the DDE plugin through a line protocol over TCP. Each test starts the app without the IB
 * plugin and opens one or more Client sessions bound to a topic. It then sends ADVISE and UNADVISE
 * commands and reads the DATA lines pushed back, while lines appended to the MDC data file make
 * the MDC plugin deliver new quotes. Outcomes the socket can't show, such as refusals and MDC
 * subscribes or unsubscribes, are read from the shared log list. Tests read replies in order, so
 * each Expect or Send must match what the server pushes next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace MdcQM.Tests
{
    /// <summary>
    /// A DDE client on the DDE stand-in's port, served by the DDE plugin with quotes from the MDC
    /// plugin on the MDC stand-in's sample data.
    /// </summary>
    public class DDEPluginTests
    {
        /// <summary>
        /// One line-based session. The constructor ends with a successful CONNECT, so any Client in
        /// hand is already bound to its topic.
        /// </summary>
        private sealed class Client : IDisposable
        {
            private readonly TcpClient tcp;
            private readonly StreamReader reader;
            private readonly StreamWriter writer;

            public Client(AppHost app, string topic)
            {
                // The DDE server registers on its own thread, so connecting before Started could
                // be refused.
                AppHost.WaitUntil(() => app.Plugin("DDE").ProxyState == ProxyState.Started, "the DDE plugin started");
                tcp = new TcpClient("127.0.0.1", app.DDEPort);
                // A reply that never comes then fails the read after 15 seconds instead of hanging
                // the run.
                tcp.ReceiveTimeout = 15000;
                reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\n" };
                Send("CONNECT MDC " + topic, "OK");
            }

            /// <summary>
            /// Sends a command and expects its reply (DATA lines of other items may come first).
            /// </summary>
            public void Send(string line, string reply)
            {
                writer.WriteLine(line);
                // Lines read before the reply may only be DATA pushes for items already advised.
                // Any other line, such as an ERROR, fails the assertion.
                Assert.DoesNotContain(Expect(reply), l => !l.StartsWith("DATA "));
            }

            /// <summary>
            /// Reads lines until the expected one comes; returns those read before it.
            /// </summary>
            public string[] Expect(string line)
            {
                var before = new List<string>();
                string got;
                while ((got = reader.ReadLine()) != line)
                {
                    // ReadLine gives null once the server closes the stream. Without this check,
                    // the loop would keep adding nulls forever.
                    Assert.NotNull(got);
                    before.Add(got);
                }
                return before.ToArray();
            }

            public void Dispose()
            {
                tcp.Close();
            }
        }

        private static string[] Logged(string service, LogCenter.LogState state)
        {
            // Copies the matching descriptions out under the list's own lock, so the assertions
            // work on a fixed array.
            lock (LogCenter.Log.LogItems)
            {
                return LogCenter.Log.LogItems.Where(i => i.Service == service && i.State == state).Select(i => i.Description).ToArray();
            }
        }

        /// <summary>
        /// Each row holds the item advised first, its text in the sample, the field change
        /// appended, the text it turns to, a second item advised later, and that item's text.
        /// OpenInterest has no value in the sample, so its text is empty.
        /// </summary>
        [Theory]
        [InlineData("Deal.LastPrice", "788", "LastPrice=790", "790", "Deal.OpenInterest", "")]
        [InlineData("Depth.BidPrice1", "787", "BidPrice1=788", "788", "Depth.AskVolume2", "150")]
        public void ItemGetsItsTextAtOnceThenEachChange(string item, string first, string change, string changed, string joined, string text)
        {
            using (var app = new AppHost(ib: false))
            using (var dde = new Client(app, "TWSE.2330"))
            {
                dde.Send("ADVISE " + item, "OK");
                dde.Expect("DATA TWSE.2330 " + item + " " + first);
                // The appended Q line updates only the named field of the TWSE 2330 quote.
                app.Append("Q,TWSE,2330," + change);
                dde.Expect("DATA TWSE.2330 " + item + " " + changed);
                // joins the subscription, which holds a quotation already (the sample has no OpenInterest)
                dde.Send("ADVISE " + joined, "OK");
                dde.Expect("DATA TWSE.2330 " + joined + " " + text);
            }
        }

        [Theory]
        [InlineData("TWSE2330", "Deal.LastPrice", "Topic 解析格式失敗")]
        [InlineData("TWSE.2330", "Deal.lastprice", "Item 解析格式失敗")]
        public void TopicWithoutDotOrUnknownItemIsRefusedAndLogged(string topic, string item, string reason)
        {
            using (var app = new AppHost(ib: false))
            using (var dde = new Client(app, topic))
            {
                // Both rows fail at ADVISE, not at CONNECT, because the Client constructor still
                // got OK for the dotless topic. The reason appears only in the DDE error log.
                dde.Send("ADVISE " + item, "ERROR advise refused: " + item);
                Assert.Contains(Logged("DDE", LogCenter.LogState.Error), d => d.StartsWith("OnStartAdvise") && d.Contains(reason));
            }
        }

        [Fact]
        public void StopAdviseKeepsTheOtherItemAndTheLastUnsubscribesFromMDC()
        {
            using (var app = new AppHost(ib: false))
            using (var dde = new Client(app, "TWSE.2330"))
            {
                dde.Send("ADVISE Deal.LastPrice", "OK");
                dde.Expect("DATA TWSE.2330 Deal.LastPrice 788");
                dde.Send("ADVISE Basic.PreClosePrice", "OK");
                dde.Expect("DATA TWSE.2330 Basic.PreClosePrice 786");
                dde.Send("UNADVISE Deal.LastPrice", "OK");
                // Both fields change, yet only PreClosePrice may be pushed. Any LastPrice line
                // read before it fails the next assertion.
                app.Append("Q,TWSE,2330,LastPrice=791,PreClosePrice=780");
                Assert.DoesNotContain(dde.Expect("DATA TWSE.2330 Basic.PreClosePrice 780"), l => l.Contains("Deal.LastPrice"));
                dde.Send("UNADVISE Basic.PreClosePrice", "OK");
                // Unsubscribing happens only after the last advised item goes.
                AppHost.WaitUntil(() => Logged("MDC", LogCenter.LogState.Information).Any(d => d.StartsWith("同意DDE的L1解訂閱")), "MDC unsubscribed");
                // Exactly one MDC L1 subscribe for two items shows that the second ADVISE joined
                // the existing subscription.
                Assert.Single(Logged("MDC", LogCenter.LogState.Information), d => d.StartsWith("同意DDE的L1訂閱"));
            }
        }

        [Fact]
        public void TwoClientsShareAnItemUntilTheLastOneLeaves()
        {
            using (var app = new AppHost(ib: false))
            using (var first = new Client(app, "TWSE.2330"))
            using (var second = new Client(app, "TWSE.2330"))
            {
                first.Send("ADVISE Deal.LastPrice", "OK");
                first.Expect("DATA TWSE.2330 Deal.LastPrice 788");
                second.Send("ADVISE Deal.LastPrice", "OK");
                second.Expect("DATA TWSE.2330 Deal.LastPrice 788");
                // The first client leaving keeps the item alive for the second, which still
                // receives 790. Only the second UNADVISE ends the MDC subscription.
                first.Send("UNADVISE Deal.LastPrice", "OK");
                app.Append("Q,TWSE,2330,LastPrice=790");
                second.Expect("DATA TWSE.2330 Deal.LastPrice 790");
                second.Send("UNADVISE Deal.LastPrice", "OK");
                AppHost.WaitUntil(() => Logged("MDC", LogCenter.LogState.Information).Any(d => d.StartsWith("同意DDE的L1解訂閱")), "MDC unsubscribed");
            }
        }

        [Fact]
        public void ServiceNameAlreadyInUseEndsInStartFail()
        {
            // Both plugins ask for service MDC. The second is keyed DDE2 so the two can be looked
            // up apart.
            using (var app = new AppHost(mdc: false, ib: false, extra: "<DDE><Key>DDE2</Key><AutoRun>True</AutoRun><Service>MDC</Service></DDE>"))
            {
                var states = new Func<ProxyState[]>(() => new[] { app.Plugin("DDE").ProxyState, app.Plugin("DDE2").ProxyState });
                AppHost.WaitUntil(() => !states().Contains(ProxyState.Starting), "both DDE plugins done starting");
                // Half a second more lets a late state change show up before the check.
                Thread.Sleep(500);
                // Sorting makes the check independent of which plugin claimed the service name
                // first.
                Assert.Equal(new[] { ProxyState.StartFail, ProxyState.Started }, states().OrderBy(s => s).ToArray());
            }
        }
    }
}
