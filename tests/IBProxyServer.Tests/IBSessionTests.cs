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
    /// <summary>Plays the charting client: writes and reads the TWS API protocol bytes.</summary>
    sealed class TwsClient : IDisposable
    {
        readonly TcpClient tcp_;
        public readonly NetworkStream Stream;
        bool v100_;

        public TwsClient(int port)
        {
            tcp_ = new TcpClient("127.0.0.1", port);
            Stream = tcp_.GetStream();
            Stream.ReadTimeout = 5000;
        }

        static byte[] Fields(object[] f) => Encoding.ASCII.GetBytes(string.Concat(f.Select(x => x + "\0")));

        static byte[] BigEndian(int n) => BitConverter.GetBytes(IPAddress.HostToNetworkOrder(n));

        public string[] OpenV100()
        {
            byte[] ver = Encoding.ASCII.GetBytes("v100..139");
            byte[] head = Encoding.ASCII.GetBytes("API\0").Concat(BigEndian(ver.Length)).Concat(ver).ToArray();
            Stream.Write(head, 0, head.Length);
            v100_ = true;
            return Read();
        }

        public void Send(params object[] f)
        {
            byte[] b = Fields(f);
            if (v100_)
                Stream.Write(BigEndian(b.Length), 0, 4);
            Stream.Write(b, 0, b.Length);
        }

        byte[] ReadExact(int n)
        {
            byte[] b = new byte[n];
            for (int got = 0; got < n; )
            {
                int r = Stream.Read(b, got, n - got);
                if (r == 0) throw new EndOfStreamException();
                got += r;
            }
            return b;
        }

        /// <summary>One length-prefixed message, split into its fields.</summary>
        public string[] Read()
        {
            int len = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ReadExact(4), 0));
            string[] parts = Encoding.ASCII.GetString(ReadExact(len)).Split('\0');
            return parts.Take(parts.Length - 1).ToArray();
        }

        /// <summary>One field of an old (unframed) session.</summary>
        public string ReadField()
        {
            StringBuilder sb = new StringBuilder();
            for (byte b; (b = ReadExact(1)[0]) != 0; ) sb.Append((char)b);
            return sb.ToString();
        }

        public void Dispose() => tcp_.Close();
    }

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

        TwsClient Connect() => client_ = new TwsClient(port_);

        /// <summary>An API\0 session past its handshake replies.</summary>
        TwsClient V100()
        {
            TwsClient c = Connect();
            c.OpenV100();
            c.Read();
            c.Read();
            return c;
        }

        const string Contract = "0,TXF,FUT,,0,,,TAIFEX,,TWD,,"; // conId .. tradingClass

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
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            Assert.Equal("49", m[0]);
            Assert.InRange(long.Parse(m[2]), now - 60, now + 60);
        }

        [Fact]
        public void ReqContractDetails_gets_contract_data_end()
        {
            TwsClient c = V100();
            c.Send(Msg("9,8,5," + Contract + ",0,,"));
            Assert.Equal(new[] { "52", "1", "5" }, c.Read());
        }

        [Fact]
        public void ReqHistoricalData_gets_empty_historical_data()
        {
            TwsClient c = V100();
            c.Send(Msg("20,6," + Contract + ",0,20240105 09:30:00,1 min,1 D,1,TRADES,1,0,"));
            Assert.Equal(new[] { "17", "6", "", "", "0" }, c.Read());
        }

        [Fact]
        public void ReqMktData_gets_market_data_type()
        {
            TwsClient c = V100();
            c.Send(Msg("1,11,3," + Contract + ",0,,0,0,"));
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
                c = Connect();
                c.Send(63);
                c.ReadField();
                c.ReadField();
            }
            c.Send(Msg(skipped));
            c.Send(49, 1);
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
            c.Send(version);
            int n;
            try { n = c.Stream.Read(new byte[1], 0, 1); }
            catch (IOException e) when (!(e.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)) { n = 0; }
            Assert.Equal(0, n);
        }
    }
}
