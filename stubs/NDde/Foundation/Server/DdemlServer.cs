// Stand-in for NDde's DDEML server, written from its caller (MdcQM's DDEProxy.cs), not from NDde's
// source. Windows DDE does not exist here, so conversations are carried over TCP on 127.0.0.1.
//
// Port: the environment variable NDDE_PORT, default 47100. One listener serves the whole process;
// it opens with the first Register and closes with the last Unregister, so several DdemlServer
// instances (services) share the port. A second process on the same port fails in Register.
//
// Line protocol (UTF-8, one command per line, replies end in "\n"; try it with nc 127.0.0.1 47100):
//   CONNECT <service> <topic>  -> OK | ERROR <reason>   (service not registered, already connected)
//   ADVISE <item>              -> OK | ERROR <reason>   (OnStartAdvise(conversation, item, 1) refused
//                                                        or threw, not connected, already advised)
//   UNADVISE <item>            -> OK | ERROR <reason>   (calls OnStopAdvise; not advised)
// Each Advise(topic, item) on the server calls OnAdvise(topic, item, 1) once when any connection
// of that service advises that topic and item, and sends each of them
//   DATA <topic> <item> <text>
// where text is the returned bytes decoded with Encoding.Default (as DDEProxy encodes them), with
// trailing NULs removed. Service, topic and item match exactly (ordinal, case-sensitive), because
// DDEProxy keys its subscriptions by the exact strings. A connection that closes, or every
// connection of a service that unregisters, has OnStopAdvise called for each item it advised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NDde.Foundation.Server
{
    /// <summary>
    /// A DDE service that clients reach over TCP (see the top of this file). Subclasses decide
    /// which advises they accept and what data an advised item carries.
    /// </summary>
    public class DdemlServer : IDisposable
    {
        public const string PortVariable = "NDDE_PORT";
        public const int DefaultPort = 47100;

        // Clipboard format CF_TEXT: the only format this stand-in carries.
        private const int TextFormat = 1;

        // Guards Services_, Conversations_, Listener_ and each conversation's Server.
        private static readonly object Sync_ = new object();
        private static readonly Dictionary<string, DdemlServer> Services_ = new Dictionary<string, DdemlServer>(StringComparer.Ordinal);
        private static readonly List<DdemlConversation> Conversations_ = new List<DdemlConversation>();
        private static TcpListener Listener_;

        private string _Service;

        public DdemlServer()
        {
        }

        /// <summary>
        /// Registers the service name; opens the shared listener if it is the first. Throws if the
        /// name is taken in this process, if NDDE_PORT is not a number, or if the port is in use.
        /// </summary>
        public void Register(string service)
        {
            lock (Sync_)
            {
                if (_Service != null || Services_.ContainsKey(service))
                {
                    throw new InvalidOperationException("The service " + service + " is already registered.");
                }

                if (Listener_ == null)
                {
                    string text = Environment.GetEnvironmentVariable(PortVariable);
                    int port = string.IsNullOrEmpty(text) ? DefaultPort : int.Parse(text);
                    TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    Listener_ = listener;

                    Thread thread = new Thread(() => AcceptLoop(listener));
                    thread.IsBackground = true;
                    thread.Start();
                }

                Services_.Add(service, this);
                _Service = service;
            }
        }

        /// <summary>
        /// Removes the service and ends its conversations; the last one closes the listener and
        /// any connection that has not connected yet.
        /// </summary>
        public void Unregister()
        {
            List<DdemlConversation> closing = new List<DdemlConversation>();
            lock (Sync_)
            {
                if (_Service == null)
                {
                    return;
                }

                Services_.Remove(_Service);
                _Service = null;
                bool last = Services_.Count == 0;
                foreach (DdemlConversation conversation in Conversations_)
                {
                    if (conversation.Server == this || last)
                    {
                        closing.Add(conversation);
                    }
                }

                if (last)
                {
                    Listener_.Stop();
                    Listener_ = null;
                }
            }

            foreach (DdemlConversation conversation in closing)
            {
                Close(conversation);
            }
        }

        public void Dispose()
        {
            Unregister();
        }

        /// <summary>
        /// Sends the current data of topic/item to every conversation of this service advising it.
        /// Any thread may call this.
        /// </summary>
        public void Advise(string topic, string item)
        {
            List<DdemlConversation> targets = new List<DdemlConversation>();
            lock (Sync_)
            {
                foreach (DdemlConversation conversation in Conversations_)
                {
                    if (conversation.Server == this && string.Equals(conversation.Topic, topic, StringComparison.Ordinal))
                    {
                        lock (conversation.Sync)
                        {
                            if (conversation.Items.Contains(item))
                            {
                                targets.Add(conversation);
                            }
                        }
                    }
                }
            }

            if (targets.Count == 0)
            {
                return;
            }

            byte[] data = OnAdvise(topic, item, TextFormat);
            if (data == null)
            {
                return;
            }

            string line = "DATA " + topic + " " + item + " " + Encoding.Default.GetString(data).TrimEnd('\0');
            foreach (DdemlConversation conversation in targets)
            {
                lock (conversation.Sync)
                {
                    if (conversation.Items.Contains(item))
                    {
                        conversation.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Called on the connection's thread when a client advises an item; true accepts it.
        /// </summary>
        protected virtual bool OnStartAdvise(DdemlConversation conversation, string item, int format)
        {
            return false;
        }

        /// <summary>
        /// Called when an advise ends: UNADVISE, a closed connection or Unregister.
        /// </summary>
        protected virtual void OnStopAdvise(DdemlConversation conversation, string item)
        {
        }

        /// <summary>
        /// Returns the data to send for an advised item, or null to send nothing.
        /// </summary>
        protected virtual byte[] OnAdvise(string topic, string item, int format)
        {
            return null;
        }

        private static void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // The listener was stopped by the last Unregister.
                    return;
                }

                DdemlConversation conversation = new DdemlConversation(client);
                lock (Sync_)
                {
                    if (Listener_ != listener)
                    {
                        client.Close();
                        return;
                    }
                    Conversations_.Add(conversation);
                }

                Thread thread = new Thread(() => ReadLoop(conversation));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private static void ReadLoop(DdemlConversation conversation)
        {
            try
            {
                StreamReader reader = new StreamReader(conversation.Client.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Execute(conversation, line.Trim());
                }
            }
            catch (Exception)
            {
                // The socket was closed or broke; either way the conversation ends below.
            }
            finally
            {
                Close(conversation);
            }
        }

        private static void Execute(DdemlConversation conversation, string line)
        {
            if (line.Length == 0)
            {
                return;
            }

            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();

            if (verb == "CONNECT")
            {
                int split = rest.IndexOf(' ');
                if (split < 0)
                {
                    Reply(conversation, "ERROR usage: CONNECT <service> <topic>");
                    return;
                }
                if (conversation.Server != null)
                {
                    Reply(conversation, "ERROR already connected");
                    return;
                }

                string service = rest.Substring(0, split);
                DdemlServer server;
                lock (Sync_)
                {
                    if (Services_.TryGetValue(service, out server))
                    {
                        conversation.Topic = rest.Substring(split + 1).Trim();
                        conversation.Server = server;
                    }
                }
                Reply(conversation, server != null ? "OK" : "ERROR service not registered: " + service);
            }
            else if (verb == "ADVISE" || verb == "UNADVISE")
            {
                DdemlServer server = conversation.Server;
                if (rest.Length == 0)
                {
                    Reply(conversation, "ERROR usage: " + verb + " <item>");
                }
                else if (server == null)
                {
                    Reply(conversation, "ERROR not connected");
                }
                else if (verb == "ADVISE")
                {
                    StartAdvise(server, conversation, rest);
                }
                else
                {
                    StopAdvise(server, conversation, rest);
                }
            }
            else
            {
                Reply(conversation, "ERROR unknown command: " + verb);
            }
        }

        private static void StartAdvise(DdemlServer server, DdemlConversation conversation, string item)
        {
            // Held from the check through OnStartAdvise to the OK, as under DDEML, where the callback
            // and Advise both run on the server's one thread: an Advise made meanwhile (the current
            // data) waits here, then finds the item, and no DATA line for the item precedes its OK.
            lock (conversation.Sync)
            {
                if (conversation.Items.Contains(item))
                {
                    conversation.WriteLine("ERROR already advised: " + item);
                    return;
                }

                try
                {
                    if (!server.OnStartAdvise(conversation, item, TextFormat))
                    {
                        Reply(conversation, "ERROR advise refused: " + item);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Reply(conversation, "ERROR " + ex.Message);
                    return;
                }

                if (!conversation.Closed)
                {
                    conversation.Items.Add(item);
                    conversation.WriteLine("OK");
                    return;
                }
            }

            // The conversation closed while the server accepted: undo the advise.
            StopQuietly(server, conversation, item);
        }

        private static void StopAdvise(DdemlServer server, DdemlConversation conversation, string item)
        {
            bool removed;
            lock (conversation.Sync)
            {
                removed = conversation.Items.Remove(item);
            }
            if (!removed)
            {
                Reply(conversation, "ERROR not advised: " + item);
                return;
            }

            try
            {
                server.OnStopAdvise(conversation, item);
                Reply(conversation, "OK");
            }
            catch (Exception ex)
            {
                Reply(conversation, "ERROR " + ex.Message);
            }
        }

        /// <summary>
        /// Ends a conversation once: stops its advises and closes its socket.
        /// </summary>
        private static void Close(DdemlConversation conversation)
        {
            string[] items;
            lock (conversation.Sync)
            {
                if (conversation.Closed)
                {
                    return;
                }
                conversation.Closed = true;
                items = conversation.Items.ToArray();
                conversation.Items.Clear();
            }

            lock (Sync_)
            {
                Conversations_.Remove(conversation);
            }
            conversation.Client.Close();

            foreach (string item in items)
            {
                StopQuietly(conversation.Server, conversation, item);
            }
        }

        // An exception here would end the process when it is thrown on a connection's thread.
        private static void StopQuietly(DdemlServer server, DdemlConversation conversation, string item)
        {
            try
            {
                server.OnStopAdvise(conversation, item);
            }
            catch (Exception)
            {
            }
        }

        private static void Reply(DdemlConversation conversation, string line)
        {
            lock (conversation.Sync)
            {
                conversation.WriteLine(line);
            }
        }
    }
}
