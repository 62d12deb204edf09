/*
 * Runs an IBServer on loopback and drives it with TwsClient, checking the reply to each kind of
 * TWS API request. It covers both the length-framed API\0 handshake and the older handshake, which
 * sends a bare client version and gets unframed fields back. Each test instance starts its own
 * server on a free port, and Dispose closes the client before stopping the server. TestServer
 * records the client id that reaches onSessionValid and sets an event, so a test can wait for a
 * callback that sends nothing back over the socket.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IBProxyServer;
using Xunit;

namespace IBProxyServer.Tests
{
    public class IBSessionTests : IDisposable
    {
        class TestServer : IBServer
        {
            public readonly ManualResetEventSlim Valid = new ManualResetEventSlim();
            public int ClientId = -1;
            protected override void onSessionValid(IBSession Session) { ClientId = Session.ClientId; Valid.Set(); }
        }

        readonly TestServer server_ = new TestServer();
        readonly int port_;
        TwsClient client_;

        public IBSessionTests()
        {
            // Binding port 0 lets the OS pick a free port. The probe is stopped so the server can
            // bind that same port next.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port_ = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server_.Start(new IPEndPoint(IPAddress.Loopback, port_));
        }

        public void Dispose()
        {
            client_?.Dispose();
            server_.Stop();
        }

        /// <summary>
        /// Stored in client_ so Dispose closes the connection even when an assertion fails.
        /// </summary>
        TwsClient Connect() => client_ = new TwsClient(port_);

        /// <summary>An API\0 session past its handshake replies.</summary>
        TwsClient V100()
        {
            TwsClient c = Connect();
            c.OpenV100();
            // These two reads consume the replies that follow the server version, managed accounts
            // (15) and next valid id (9), as the first test asserts, so callers start at their own
            // replies.
            c.Read();
            c.Read();
            return c;
        }

        /// <summary>
        /// Fields conId through tradingClass, spliced between the other fields of the request
        /// messages below.
        /// </summary>
        const string Contract = "0,TXF,FUT,,0,,,TAIFEX,,TWD,,"; // conId .. tradingClass

        /// <summary>
        /// Each comma-separated piece becomes one NUL-terminated field, so a trailing comma sends
        /// an empty last field; "5,1" sends "5" and "1".
        /// </summary>
        static object[] Msg(string s) => s.Split(',');

        [Fact]
        public void Api_handshake_gets_139_then_accounts_and_next_valid_id()
        {
            TwsClient c = Connect();
            Assert.Equal("139", c.OpenV100()[0]);
            Assert.Equal(new[] { "15", "1", "DU123456" }, c.Read());
            Assert.Equal(new[] { "9", "1", "1" }, c.Read());
        }

        [Fact]
        public void StartApi_records_client_id()
        {
            // Message 71 with version 2, client id 7 and an empty last field. Nothing is sent
            // back, so the test waits on the server's event for up to 5 s.
            V100().Send(71, 2, 7, "");
            Assert.True(server_.Valid.Wait(5000));
            Assert.Equal(7, server_.ClientId);
        }

        [Fact]
        public void ReqCurrentTime_gets_current_time()
        {
            TwsClient c = V100();
            c.Send(49, 1);
            string[] m = c.Read();
            // Unix seconds taken locally; the 60-second tolerance allows for the round trip and
            // clock granularity.
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            Assert.Equal("49", m[0]);
            Assert.InRange(long.Parse(m[2]), now - 60, now + 60);
        }

        [Fact]
        public void ReqContractDetails_gets_contract_data_end()
        {
            TwsClient c = V100();
            c.Send(Msg("9,8,5," + Contract + ",0,,"));
            // The only reply is id 52 (version 1, request 5), so no contract details come before
            // the end marker.
            Assert.Equal(new[] { "52", "1", "5" }, c.Read());
        }

        [Fact]
        public void ReqHistoricalData_gets_empty_historical_data()
        {
            TwsClient c = V100();
            c.Send(Msg("20,6," + Contract + ",0,20240105 09:30:00,1 min,1 D,1,TRADES,1,0,"));
            // Id 17 for request 6 with empty start and end fields and a bar count of 0.
            Assert.Equal(new[] { "17", "6", "", "", "0" }, c.Read());
        }

        [Fact]
        public void ReqMktData_gets_market_data_type()
        {
            TwsClient c = V100();
            c.Send(Msg("1,11,3," + Contract + ",0,,0,0,"));
            // Id 58, version 1, for request 3, with market data type 1.
            Assert.Equal(new[] { "58", "1", "3", "1" }, c.Read());
        }

        [Theory]
        [InlineData(true, "5,1")]               // reqOpenOrders
        [InlineData(false, "5,1")]
        [InlineData(false, "6,2,1,DU123456")]   // reqAccountUpdates
        [InlineData(false, "7,3,1,0,,,,,,BUY")] // reqExecutions
        [InlineData(false, "8,1,1")]            // reqIds
        public void Skipped_message_leaves_next_readable(bool v100, string skipped)
        {
            TwsClient c;
            if (v100)
                c = V100();
            else
            {
                // Old handshake: client version 63 in, then two unframed fields out (76 and a
                // non-empty field, per Old_client_63_gets_76).
                c = Connect();
                c.Send(63);
                c.ReadField();
                c.ReadField();
            }
            // These requests get no reply. Sending reqCurrentTime right after shows the server
            // consumed exactly their fields, because the next thing read must be 49.
            c.Send(Msg(skipped));
            c.Send(49, 1);
            // In an old session the 49 is the first unframed field; in a framed one it is field 0
            // of the message.
            Assert.Equal("49", v100 ? c.Read()[0] : c.ReadField());
        }

        [Fact]
        public void Old_client_63_gets_76()
        {
            TwsClient c = Connect();
            c.Send(63);
            Assert.Equal("76", c.ReadField());
            Assert.NotEmpty(c.ReadField());
        }

        [Theory]
        [InlineData(64)]
        [InlineData(37)]
        public void Client_version_out_of_range_is_refused(int version)
        {
            TwsClient c = Connect();
            // 64 is just above the 63 that works, and 37 is well below it. The server must close
            // the connection.
            c.Send(version);
            int n;
            // Read returns 0 on an orderly close, and an IOException other than a timeout (such as
            // a reset) counts as closed too. A 5-second read timeout propagates, so the test fails
            // instead of passing.
            try { n = c.Stream.Read(new byte[1], 0, 1); }
            catch (IOException e) when (!(e.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)) { n = 0; }
            Assert.Equal(0, n);
        }
    }
}
