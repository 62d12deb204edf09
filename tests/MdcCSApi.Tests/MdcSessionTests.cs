/*
 * Tests MdcSession against a data source named by MDCAPI_DATA. Each test works on its own
 * temporary copy of sample.txt and appends lines to it to produce realtime, unsubscribe and
 * continuous-code events. The Session subclass pushes every callback's arguments into one
 * BlockingCollection in arrival order. Next<T> takes from it, discarding whatever does not match,
 * so assertions see callbacks in the order they fired.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using MdcCSApi;
using Xunit;

namespace MdcCSApi.Tests
{
    // MdcSession against the stand-in libMDCApi64.so, each test on its own copy of sample.txt.
    public class MdcSessionTests : IDisposable
    {
        private class Session : MdcSession
        {
            public readonly BlockingCollection<object> Events = new BlockingCollection<object>();

            public Session() : base(false, false) { }

            protected override void OnConnectionState(ConnectionState state, string description) { Events.Add(state); }
            /// <summary>
            /// The state goes in before the quotation, so a test takes the QuotationState and then
            /// the Mdcs_Quotation. History and commodity callbacks likewise add their request
            /// first, then the response.
            /// </summary>
            protected override void OnQuotationChange(Mdcs_Quotation quotation, QuotationState state) { Events.Add(state); Events.Add(quotation); }
            protected override void OnHistoryResponse(RequestArgument argument, HistoryResponse response) { Events.Add(argument); Events.Add(response); }
            protected override void OnCommodityResponse(uint requestId, CommodityResponse response) { Events.Add(requestId); Events.Add(response); }
            protected override void OnContinuousChange(ContinuousCode continuous) { Events.Add(continuous); }

            // The next event of type T that match accepts; other events are skipped.
            public T Next<T>(Func<T, bool> match = null, int ms = 5000)
            {
                object o;
                // The timeout applies to each take, not to the whole wait. A stream of
                // non-matching events can extend it, and each skipped event is gone for later
                // calls.
                while (Events.TryTake(out o, ms))
                    if (o is T && (match == null || match((T)o)))
                        return (T)o;
                throw new TimeoutException(typeof(T).Name);
            }

            public ConnectionState Login(string password)
            {
                Start("localhost", "demo", password, "QM");
                // Returns the first state at or above Running. LoginRunsOrFails gets ErrorAccount
                // and Disconnected back from here, so both must compare at or above Running in the
                // enum.
                return Next<ConnectionState>(s => s >= ConnectionState.Running);
            }
        }

        /// <summary>
        /// GetTempFileName creates an empty file, which the constructor's copy overwrites.
        /// </summary>
        private readonly string data = Path.GetTempFileName();
        private readonly Session s = new Session();

        public MdcSessionTests()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.txt"), data, true);
            // Environment variables are process-wide; xUnit runs the tests of one class one at a
            // time by default, so each test sees its own file.
            Environment.SetEnvironmentVariable("MDCAPI_DATA", data);
        }

        public void Dispose()
        {
            // The session is closed before the file is deleted, so the file is no longer being
            // read.
            s.Close();
            File.Delete(data);
        }

        [Fact]
        public void LoginRunsOrFails()
        {
            Assert.Equal(ConnectionState.Running, s.Login("demo123"));
            Assert.Contains("Expire: 2099/12/31", s.GetAccountInfo());
            s.Close();
            // Closing a running session reports Disconnecting and then Disconnected.
            Assert.Equal(ConnectionState.Disconnecting, s.Next<ConnectionState>());
            Assert.Equal(ConnectionState.Disconnected, s.Next<ConnectionState>());

            Assert.Equal(ConnectionState.ErrorAccount, s.Login("wrong"));
            s.Close();
            // Drains events up to Disconnected, so the next Login does not match a state left from
            // the failed login.
            s.Next<ConnectionState>(x => x == ConnectionState.Disconnected);
            Environment.SetEnvironmentVariable("MDCAPI_DATA", data + ".missing");
            // With the data file missing, the login ends in Disconnected rather than Running.
            Assert.Equal(ConnectionState.Disconnected, s.Login("demo123"));
        }

        [Fact]
        public void CommodityRequestFilters()
        {
            s.Login("demo123");
            // Filters by exchange only. The callback order means the request id arrives before the
            // response.
            s.CommodityRequest(5, "TAIFEX", null, null);
            Assert.Equal(5u, s.Next<uint>());
            CommodityResponse r = s.Next<CommodityResponse>();
            // The sample's exchange holds two commodity roots and three commodities, one of them a
            // call option.
            Assert.Equal(new[] { "TXF", "TXO" }, r.CommodityRoots.Select(x => x.Abbr));
            Assert.Equal(3, r.Commoditys.Length);
            Commodity call = r.Commoditys.Single(x => x.Code == "TXO20000D4");
            Assert.Equal(CommodityCondition.Call, call.CategoryCondition);
            Assert.Equal(new DateTime(2024, 4, 17), call.ExpireDate);

            // A code alone, with no exchange, still finds the single matching commodity.
            s.CommodityRequest(6, null, null, "2330");
            Assert.Equal("台積電", s.Next<CommodityResponse>().Commoditys.Single().Name);
        }

        [Fact]
        public void SubscribeSnapshotThenChanges()
        {
            s.Login("demo123");
            s.QuotationSubscribe("TWSE", new[] { "2330" }, QuotationType.Depth);
            // The first callback after subscribing is a Snapshot carrying full five-level depth.
            Assert.Equal(QuotationState.Snapshot, s.Next<QuotationState>());
            Mdcs_Quotation q = s.Next<Mdcs_Quotation>();
            Assert.Equal(788, q.Deal.LastPrice);
            Assert.Equal(180u, q.Depth.AskVolume5);
            Assert.True(q.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice5 | QuotColumnDepth.AskPrice5));

            // An appended quote line triggers a Realtime change. Only LastPrice and Volume are
            // flagged as updated; the Basic and Depth masks add up to zero, and AskPrice5 reads
            // 792.
            File.AppendAllText(data, "Q,TWSE,2330,LastPrice=789,Volume=2,AskPrice=788\n");
            Assert.Equal(QuotationState.Realtime, s.Next<QuotationState>());
            q = s.Next<Mdcs_Quotation>();
            Assert.Equal(QuotColumnDeal.LastPrice | QuotColumnDeal.Volume, q.Deal._flag.Update);
            Assert.Equal(0, (long)q.Basic._flag.Update + (long)q.Depth._flag.Update);
            Assert.Equal(789, q.Deal.LastPrice);
            Assert.Equal(792, q.Depth.AskPrice5);

            s.QuotationUnsubscribe("TWSE", new[] { "2330" }, QuotationType.Depth);
            File.AppendAllText(data, "Q,TWSE,2330,LastPrice=790\n");
            // After unsubscribing, a new quote line produces no quotation within 500 ms, so the
            // TimeoutException is the passing outcome.
            Assert.Throws<TimeoutException>(() => s.Next<Mdcs_Quotation>(null, 500));
        }

        [Fact]
        public void HistoryTicksAndMinuteCandles()
        {
            s.Login("demo123");
            DateTime from = new DateTime(2024, 3, 15, 9, 0, 0);
            s.HistoryRequest(new RequestArgument(7, "TWSE", "2330", DataType.Tick, DockMode.Auto, false, from, from.AddMinutes(5),
                0, Condition.NA, MdcCSApi.TimeZone.Local, Order.Desc, 3));
            Assert.Equal(7u, s.Next<RequestArgument>().RequestId);
            // Descending order puts the newest tick first: 788, 787, 784.
            Assert.Equal(new[] { 788.0, 787, 784 }, s.Next<HistoryResponse>().Datas.Select(d => ((Mdcs_Tick)d).Price));

            s.HistoryRequest(new RequestArgument(8, "TWSE", "2330", DataType.Candlestick, DockMode.Auto, false, from, from.AddMinutes(5),
                0, Condition.NA, MdcCSApi.TimeZone.Local, Order.Asc, 0));
            HistoryResponse r = s.Next<HistoryResponse>();
            Mdcs_Candlestick[] bars = r.Datas.Cast<Mdcs_Candlestick>().ToArray();
            // Minute candles in ascending order: the five-minute window yields bars at its start
            // and one minute later.
            Assert.Equal(new[] { from, from.AddMinutes(1) }, bars.Select(b => b.DateTime));
            Assert.Equal(new[] { 785.0, 786, 784, 784 }, new[] { bars[0].OpenPrice, bars[0].HighestPrice, bars[0].LowestPrice, bars[0].ClosePrice });
            Assert.Equal(23u, bars[0].TotalVolume);
        }

        [Fact]
        public void ContinuousCodes()
        {
            s.Login("demo123");
            ContinuousCode cc = s.GetContinuous().Single();
            Assert.Equal("TXFD4", cc.NowRefCode);
            // NextUtcDateTime comes back with DateTimeKind.Utc, which the expected value must
            // match for Assert.Equal.
            Assert.Equal(new DateTime(2024, 4, 17, 5, 30, 0, DateTimeKind.Utc), cc.NextUtcDateTime);

            // Appending a CONT line moves the near-month reference to TXFE4 and fires
            // OnContinuousChange.
            File.AppendAllText(data, "CONT,TAIFEX,TXFR1,臺股期貨近月,TXFE4,TXFF4,20240515,05:30:00\n");
            Assert.Equal("TXFE4", s.Next<ContinuousCode>().NowRefCode);
        }
    }
}
