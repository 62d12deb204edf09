/*
 * Plays the client side of the TWS API over one loopback TCP connection. Fields go out as
 * NUL-terminated ASCII and come back decoded as Big5 (code page 950). Before OpenV100 fields
 * stream unframed. After it, Send prefixes each message with a 4-byte big-endian length and Read
 * expects the same. Next chooses between the framed Read and field-by-field parsing of old
 * replies, based on v100_. Every read gives up after 5 s.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IBProxyServer.Tests
{
    /// <summary>Plays the charting client: writes and reads the TWS API protocol bytes.</summary>
    sealed class TwsClient : IDisposable
    {
        readonly TcpClient tcp_;
        public readonly NetworkStream Stream;
        bool v100_;
        static readonly Encoding Big5 = Encoding.GetEncoding(950);

        public TwsClient(int port)
        {
            tcp_ = new TcpClient("127.0.0.1", port);
            Stream = tcp_.GetStream();
            Stream.ReadTimeout = 5000;
        }

        /// <summary>
        /// Send(49, 1) produces the bytes "49\0" "1\0".
        /// </summary>
        static byte[] Fields(object[] f) => Encoding.ASCII.GetBytes(string.Concat(f.Select(x => x + "\0")));

        /// <summary>
        /// Swapping to network order before GetBytes yields big-endian bytes on any host; 9 becomes
        /// 00 00 00 09.
        /// </summary>
        static byte[] BigEndian(int n) => BitConverter.GetBytes(IPAddress.HostToNetworkOrder(n));

        public string[] OpenV100()
        {
            // The 9-byte version range follows "API\0" and its own big-endian length; it carries
            // no NUL.
            byte[] ver = Encoding.ASCII.GetBytes("v100..139");
            byte[] head = Encoding.ASCII.GetBytes("API\0").Concat(BigEndian(ver.Length)).Concat(ver).ToArray();
            Stream.Write(head, 0, head.Length);
            // Set only after the header is written, so the header is not length-prefixed again,
            // while every later Send is. The returned first reply holds the server version in
            // field 0.
            v100_ = true;
            return Read();
        }

        public void Send(params object[] f)
        {
            byte[] b = Fields(f);
            // The prefix counts only the field bytes, not the 4 prefix bytes.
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
                // Zero bytes means the server closed the socket; throwing avoids spinning forever
                // on a short message.
                if (r == 0) throw new EndOfStreamException();
                got += r;
            }
            return b;
        }

        /// <summary>One length-prefixed message, split into its fields.</summary>
        public string[] Read()
        {
            int len = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ReadExact(4), 0));
            string[] parts = Big5.GetString(ReadExact(len)).Split('\0');
            // Every field ends in NUL, so Split leaves one empty trailing element, which is
            // dropped: "49\0" "1\0" gives {"49","1"}.
            return parts.Take(parts.Length - 1).ToArray();
        }

        /// <summary>One field of an old (unframed) session.</summary>
        public string ReadField()
        {
            List<byte> f = new List<byte>();
            // Reads one byte at a time up to the NUL, which is not kept; an empty field gives "".
            for (byte b; (b = ReadExact(1)[0]) != 0; ) f.Add(b);
            return Big5.GetString(f.ToArray());
        }

        /// <summary>Handshake of an API\0 session (server version 139) or of an old client 63 (76).</summary>
        public TwsClient Open(bool v100)
        {
            // Consumes the same handshake replies as the tests' V100 and old-client setup, leaving
            // the stream at the first real reply.
            if (v100) { OpenV100(); Read(); Read(); }
            else { Send(63); ReadField(); ReadField(); }
            return this;
        }

        /// <summary>Fields after the message id of each reply at server version 76; historical data adds 9 a bar.</summary>
        static readonly Dictionary<string, int> OldFields = new Dictionary<string, int>
            { { "1", 6 }, { "2", 4 }, { "10", 31 }, { "12", 7 }, { "17", 5 }, { "46", 4 }, { "49", 2 }, { "52", 2 }, { "57", 2 } };

        /// <summary>One message of either kind of session.</summary>
        public string[] Next()
        {
            if (v100_) return Read();
            List<string> m = new List<string> { ReadField() };
            // The field count after the id comes from OldFields; an id not in the table throws
            // KeyNotFoundException.
            for (int n = OldFields[m[0]]; n > 0; n--) m.Add(ReadField());
            // For id 17, m[5] (the fifth field after the id) is the bar count, and each bar adds 9
            // fields; 2 bars read 18 more.
            for (int n = m[0] == "17" ? 9 * int.Parse(m[5]) : 0; n > 0; n--) m.Add(ReadField());
            return m.ToArray();
        }

        public void Dispose() => tcp_.Close();
    }
}
