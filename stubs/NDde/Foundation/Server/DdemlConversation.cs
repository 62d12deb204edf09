// Stand-in for NDde's DDEML server conversation, written from its caller (MdcQM's DDEProxy.cs), not
// from NDde's source. Windows DDE does not exist here, so one conversation is one TCP connection on
// 127.0.0.1 (see DdemlServer.cs for the port and the line protocol).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace NDde.Foundation.Server
{
    /// <summary>
    /// One client connection. Its Topic is set by the client's CONNECT line; the items it advises
    /// are kept here so that Advise knows where to send data and a disconnect can stop them.
    /// </summary>
    public sealed class DdemlConversation
    {
        private readonly TcpClient _Client;
        private readonly StreamWriter _Writer;

        // Guards Items, Closed and every write, so an OK and a DATA line never interleave.
        internal readonly object Sync = new object();
        internal readonly HashSet<string> Items = new HashSet<string>(StringComparer.Ordinal);
        internal DdemlServer Server;
        internal bool Closed;

        internal DdemlConversation(TcpClient client)
        {
            _Client = client;
            _Writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
            _Writer.NewLine = "\n";
            _Writer.AutoFlush = true;
        }

        /// <summary>
        /// The topic named by the client's CONNECT line, or null before it.
        /// </summary>
        public string Topic { get; internal set; }

        internal TcpClient Client
        {
            get { return _Client; }
        }

        /// <summary>
        /// Writes one line; the caller holds Sync. A write that fails closes the socket, so the
        /// connection's reader thread ends the conversation.
        /// </summary>
        internal void WriteLine(string line)
        {
            try
            {
                _Writer.WriteLine(line);
            }
            catch (Exception)
            {
                _Client.Close();
            }
        }
    }
}
