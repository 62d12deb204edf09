using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.IO;

namespace IBProxyServer
{
    public class IBSession
    {
        //! [Construct store by IBServer]
        internal IBSession(IBServer parent, TcpClient client, int sessionid)
        {
            parent_ = parent;
            client_ = client;
            stream_ = client.GetStream();
            ClientIP = client.Client.RemoteEndPoint;
            SessionId = sessionid;
            IsV100 = false;
            ClientId = 0;
            //
            RequestMarketDataMaps = new Dictionary<int,CRMRequestMarketData>();
            RequestMarketDepthMaps = new Dictionary<int,CRMRequestMarketDepth>();
        }

        public int ClientVersion { get; private set; }
        public int ClientId { get; internal set; }
        public int SessionId { get; private set; }
        public bool IsV100 { get; private set; }
        public int ServerVersion { get { if (IsV100) { return 139; } else { return 76; } } }
        public EndPoint ClientIP { get; private set; }

        internal void Start()
        {
            //! [Prepare a Background Thread]
            tcpWriter_ = new BinaryWriter(this.stream_);
            tcpReader_ = new BinaryReader(this.stream_);
            //
            runner_ = new Thread(new ThreadStart(ReadAndProcessMessages));
            runner_.Start();
        }

        internal void Stop()
        {
            try
            {
                runner_.Abort();
                client_.Close();
            }
            catch 
            { 
            }
        }

        public bool IsAlive()
        {
            return runner_.IsAlive;
        }

        protected bool CheckConnection()
        {
            if (!client_.Connected)
            {
                ReportError(CRMessageType.NotValid, EServerErrors.NOT_CONNECTED.Code, EServerErrors.NOT_CONNECTED.Message);
                return false;
            }
            return true;
        }

        internal void ReportError(CRMessageType reqId, SCodeMsgPair error, string tail)
        {
            ReportError(reqId, error.Code, error.Message + tail);
        }

        internal void ReportError(CRMessageType reqId, int code, string message)
        {
            string errmsg = string.Format("ReqID:{0} EC:{1} EM:{2}", reqId, code, message);
            Console.Error.WriteLine(errmsg);
            parent_.onErrorLog(errmsg);
        }

        internal static void DumpBinary(byte[] buffer, int size)
        {
            Console.WriteLine("Size={0}", size);
            for (int i = 0; i < size; i += 0x10)
            {
                Console.Write(string.Format("{0:X05} ", i));
                for (int j = 0; j < 0x10; j++)
                {
                    int index = i + j;
                    if (index < size)
                    {
                        Console.Write(string.Format("{0:X02} ", buffer[index]));
                    }
                    else
                    {
                        Console.Write("   ");
                    }
                    if (j == 7)
                    {
                        Console.Write(" - ");
                    }
                }
                for (int j = 0; j < 0x10; j++)
                {
                    int index = i + j;
                    if (index < size)
                    {
                        if (buffer[index] < 32)
                        {
                            Console.Write(".");
                        }
                        else
                        {
                            Console.Write(string.Format("{0}", Convert.ToChar(buffer[index])));
                        }
                    }
                }
                Console.WriteLine("");
            }
        }

        public void Send(byte[] array)
        {
            try
            {
                if (IsV100)
                {
                    int outValue = System.Net.IPAddress.HostToNetworkOrder(array.Length);
                    tcpWriter_.Write(outValue);
                }
                tcpWriter_.Write(array);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.ToString());
                IBServer parent = parent_;
                parent_ = null;
                if (parent != null)
                {
                    parent.sessionLeave(this);
                }
                //
                try
                {
                    tcpWriter_.Close();
                }
                catch { }
            }
        }

        public void Send(List<byte> request)
        {
            Send(request.ToArray());
        }

        public void Send(ISRMBase obj)
        {
            do
            {
                Send(obj.SendByteArray(this));
            }
            while (obj.GoNext());
        }

        /// <summary>
        /// The background thread for read and process incoming messages
        /// </summary>
        private void ReadAndProcessMessages()
        {
            try
            {
                string clientver = ReadString();
                if (clientver == "API")
                {
                    int verlen = ReadBigEndian();
                    byte[] buffer = ReadArray(verlen);
                    string message = ASCIIEncoding.ASCII.GetString(buffer);

                    IsV100 = true;
                    Send(new SRMRawAck(ServerVersion, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")));
                    Send(new SRMManagedAccounts("DU123456"));
                    Send(new SRMNextValidId(1));

                    while (true)
                    {
                        Remainder_ = ReadBigEndian();
                        int crmt = ReadInt();
                        if (!ProcessCRMessage(crmt))
                        {
                            Console.Error.WriteLine("Process CRMessageType:{0} fail!", crmt);
                        }
                        if (Remainder_ > 0)
                        {
                            ReadArray(Remainder_);
                        }
                    }
                }

                this.ClientVersion = int.Parse(clientver);
                if (this.ClientVersion > 63)
                {
                    string errmsg = string.Format("Client Version:{0} out of support {1}", this.ClientVersion, 63);
                    Console.Error.WriteLine(errmsg);
                    throw new IBPSException(IBPSErrorCode.ClientVersionNotSupport, errmsg);
                }
                if (this.ClientVersion < 38)
                {
                    string errmsg = string.Format("Client Version:{0} less {1} can't support", this.ClientVersion, 38);
                    Console.Error.WriteLine(errmsg);
                    throw new IBPSException(IBPSErrorCode.ClientVersionNotSupport, errmsg);
                }
                List<byte> request = new List<byte>();
                IBParamsList.AddParameter(request, ServerVersion);
                IBParamsList.AddParameter(request, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                Send(request);

                while (true)
                {
                    int crmt = ReadInt();
                    if (!ProcessCRMessage(crmt))
                    {
                        Console.Error.WriteLine("Process CRMessageType:{0} fail!", crmt);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.ToString());
                IBServer parent = parent_;
                parent_ = null;
                if (parent != null)
                {
                    parent.sessionLeave(this);
                }
            }
            //
            try
            {
                tcpReader_.Close();
            }
            catch { }
        }

        private void RecvLog(CRMBase obj)
        {
#if DEBUG
            Console.Error.WriteLine(obj.ToString());
#endif
        }

        private bool ProcessCRMessage(int crmt)
        {
            CRMessageType crm = (CRMessageType)crmt;

            try
            {
                switch (crm)
                {
                case CRMessageType.NotValid:
                    break;
                case CRMessageType.RequestMarketData:
                    {
                        CRMRequestMarketData request = new CRMRequestMarketData(this);
                        RecvLog(request);
                        bool added = false;
                        lock (RequestMarketDataMaps)
                        {
                            if (!RequestMarketDataMaps.ContainsKey(request.ReqId))
                            {
                                RequestMarketDataMaps.Add(request.ReqId, request);
                                added = true;
                            }
                        }
                        if (added)
                        {
                            parent_.onRequestMarketData(this, request);
                        }
                        return true;
                    }
                case CRMessageType.CancelMarketData:
                    {
                        CRMCancelMarketData cancel = new CRMCancelMarketData(this);
                        RecvLog(cancel);
                        bool removed = false;
                        lock (RequestMarketDataMaps)
                        {
                            if (RequestMarketDataMaps.ContainsKey(cancel.ReqId))
                            {
                                RequestMarketDataMaps.Remove(cancel.ReqId);
                                removed = true;
                            }
                        }
                        if (removed)
                        {
                            parent_.onCancelMarketData(this, cancel);
                        }
                        return true;
                    }
                case CRMessageType.RequestOpenOrders:
                    {
                        CRMVariant open = new CRMVariant(this, crm, 1, 0);
                        RecvLog(open);
                        return true;
                    }
                case CRMessageType.RequestAccountData:
                    {
                        CRMVariant account = new CRMVariant(this, crm, 2, 2);
                        RecvLog(account);
                        return true;
                    }
                case CRMessageType.RequestExecutions:
                    {
                        CRMVariant executions = new CRMVariant(this, crm, 3, 8);
                        RecvLog(executions);
                        return true;
                    }
                case CRMessageType.RequestIds:
                    {
                        CRMVariant ids = new CRMVariant(this, crm, 1, 1);
                        RecvLog(ids);
                        return true;
                    }
                case CRMessageType.RequestContractData:
                    {
                        CRMRequestContractData request = new CRMRequestContractData(this);
                        RecvLog(request);
                        parent_.onRequestContractData(this, request);
                        return true;
                    }
                case CRMessageType.RequestMarketDepth:
                    {
                        CRMRequestMarketDepth request = new CRMRequestMarketDepth(this);
                        RecvLog(request);
                        bool added = false;
                        lock (RequestMarketDepthMaps)
                        {
                            if (!RequestMarketDepthMaps.ContainsKey(request.ReqId))
                            {
                                RequestMarketDepthMaps.Add(request.ReqId, request);
                                added = true;
                            }
                        }
                        if (added)
                        {
                            parent_.onRequestMarketDepth(this, request);
                        }
                        return true;
                    }
                case CRMessageType.CancelMarketDepth:
                    {
                        CRMCancelMarketDepth request = new CRMCancelMarketDepth(this);
                        RecvLog(request);
                        bool removed = false;
                        lock (RequestMarketDepthMaps)
                        {
                            if (RequestMarketDepthMaps.ContainsKey(request.ReqId))
                            {
                                RequestMarketDepthMaps.Remove(request.ReqId);
                                removed = true;
                            }
                        }
                        if (removed)
                        {
                            parent_.onCancelMarketDepth(this, request);
                        }
                        return true;
                    }
                case CRMessageType.RequestAutoOpenOrders:
                    {
                        CRMVariant request = new CRMVariant(this, crm, 1, 1);
                        RecvLog(request);
                        return true;
                    }
                case CRMessageType.RequestAllOpenOrders:
                    {
                        CRMVariant request = new CRMVariant(this, crm, 1, 0);
                        RecvLog(request);
                        return true;
                    }
                case CRMessageType.RequestManagedAccounts:
                    {
                        CRMVariant request = new CRMVariant(this, crm, 1, 0);
                        RecvLog(request);
                        return true;
                    }
                case CRMessageType.RequestHistoricalData:
                    {
                        CRMRequestHistoricalData request = new CRMRequestHistoricalData(this);
                        RecvLog(request);
                        parent_.onRequestHistoricalData(this, request);
                        return true;
                    }
                case CRMessageType.RequestCurrentTime:
                    {
                        CRMRequestCurrentTime request = new CRMRequestCurrentTime(this);
                        RecvLog(request);
                        parent_.onRequestCurrentTime(this, request);
                        return true;
                    }
                case CRMessageType.RequestMarketDataType:
                    {
                        CRMRequestMarketDataType request = new CRMRequestMarketDataType(this);
                        RecvLog(request);
                        parent_.onRequestMarketDataType(this, request);
                        return true;
                    }
                case CRMessageType.StartApi:
                    {
                        CRMStartApi request = new CRMStartApi(this);
                        RecvLog(request);
                        ClientId = request.ClientId;
                        parent_.onStartApi(this, request);
                        return true;
                    }
                case CRMessageType.ReqHistoricalTicks:
                    {
                        CRMReqHistoricalTicks request = new CRMReqHistoricalTicks(this);
                        RecvLog(request);
                        parent_.onReqHistoricalTicks(this, request);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                string errmsg = string.Format("Session:{0} ProcessCRMessage({1}) fail! {2}", SessionId, crm, e.Message);
                Console.Error.WriteLine(errmsg);
                parent_.onErrorLog(errmsg);
                // The legacy protocol has no message length, so the unread fields cannot be skipped
                // and the session ends.
                if (!IsV100)
                    throw;
            }
            return false;
        }

        internal double ReadDouble()
        {
            string str = ReadString();
            if (string.IsNullOrEmpty(str) || str == "0")
            {
                return 0;
            }
            return double.Parse(str, System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        internal double ReadDoubleMax()
        {
            string str = ReadString();
            if (string.IsNullOrEmpty(str))
            {
                return double.MaxValue;
            }
            return double.Parse(str, System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        internal long ReadLong()
        {
            string str = ReadString();
            if (string.IsNullOrEmpty(str) || str == "0")
            {
                return 0;
            }
            return long.Parse(str);
        }

        internal int ReadInt()
        {
            string str = ReadString();
            if (string.IsNullOrEmpty(str) || str == "0")
            {
                return 0;
            }
            return int.Parse(str);
        }

        internal int ReadIntMax()
        {
            string str = ReadString();
            if (string.IsNullOrEmpty(str))
            {
                return int.MaxValue;
            }
            return int.Parse(str);
        }

        internal bool ReadBool()
        {
            string str = ReadString();
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            int ival;
            if (int.TryParse(str, out ival))
            {
                return ival != 0;
            }
            if (string.Compare("true", str, true) == 0)
            {
                return true;
            }
            return false;
        }

        internal string ReadString()
        {
            byte bval = this.tcpReader_.ReadByte();
            Remainder_--;
            if (bval == 0)
            {
                return string.Empty;
            }
            StringBuilder buf = new StringBuilder();
            buf.Append((char)bval);
            while (true)
            {
                bval = this.tcpReader_.ReadByte();
                Remainder_--;
                if (bval == 0)
                {
                    break;
                }
                buf.Append((char)bval);
            }
            return buf.ToString();
        }

        internal byte[] ReadArray(int count)
        {
            Remainder_ -= count;
            const int chunkSize = 4096;
            if (count <= chunkSize)
            {
                return this.tcpReader_.ReadBytes(count);
            }
            // grow the buffer only as data actually arrives
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] chunk = new byte[chunkSize];
                int left = count;
                while (left > 0)
                {
                    int n = this.tcpReader_.Read(chunk, 0, Math.Min(chunkSize, left));
                    if (n == 0)
                    {
                        break;
                    }
                    ms.Write(chunk, 0, n);
                    left -= n;
                }
                return ms.ToArray();
            }
        }

        internal int ReadBigEndian()
        {
            byte[] buffer = new byte[4];
            buffer[0] = this.tcpReader_.ReadByte();
            Remainder_--;
            buffer[1] = this.tcpReader_.ReadByte();
            Remainder_--;
            buffer[2] = this.tcpReader_.ReadByte();
            Remainder_--;
            buffer[3] = this.tcpReader_.ReadByte();
            Remainder_--;

            int val = BitConverter.ToInt32(buffer, 0);
            return System.Net.IPAddress.HostToNetworkOrder(val);
        }

        private IBServer parent_ = null;
        private BinaryWriter tcpWriter_ = null;
        private BinaryReader tcpReader_ = null;
        private int Remainder_;
        private TcpClient client_ = null;
        private NetworkStream stream_ = null;
        public Dictionary<int, CRMRequestMarketData> RequestMarketDataMaps;
        public Dictionary<int, CRMRequestMarketDepth> RequestMarketDepthMaps;

        private Thread runner_ = null;
    }

    public class CRMReqHistoricalTicks : CRMBase
    {
        internal
        CRMReqHistoricalTicks(IBSession parent)
            : base(parent, CRMessageType.ReqHistoricalTicks)
        {
            ReqId = parent.ReadInt();
            Contract = new IBProxyServer.CRContract(parent);
            StartDateTime = parent.ReadString();
            EndDateTime = parent.ReadString();
            NumberOfTicks = parent.ReadInt();
            WhatToShow = parent.ReadString();
            UseRth = parent.ReadInt();
            IgnoreSize = parent.ReadBool();
            MiscOptions = TagValue.StringToArr(parent.ReadString());
        }

        public int ReqId { get; private set; }
        public CRContract Contract { get; private set; }
        public string StartDateTime { get; private set; }
        public string EndDateTime { get; private set; }
        public int NumberOfTicks { get; private set; }
        public string WhatToShow { get; private set; }
        public int UseRth { get; private set; }
        public bool IgnoreSize { get; private set; }
        public List<TagValue> MiscOptions {get; private set;}

        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();
            buff.Append(base.ToString());
            buff.Append(", ReqId:");
            buff.Append(ReqId);
            buff.Append(", Contract:{");
            buff.Append(Contract);
            buff.Append("}");
            buff.Append(", StartDateTime:");
            buff.Append(StartDateTime);
            buff.Append(", EndDateTime:");
            buff.Append(EndDateTime);
            buff.Append(", NumberOfTicks:");
            buff.Append(NumberOfTicks);
            buff.Append(", WhatToShow:");
            buff.Append(WhatToShow);
            buff.Append(", UseRth:");
            buff.Append(UseRth);
            buff.Append(", IgnoreSize:");
            buff.Append(IgnoreSize);
            buff.Append(", MiscOptions:");
            buff.Append(MiscOptions);
            return buff.ToString();
        }
    }

    public enum IBPSErrorCode
    {
        ClientVersionNotSupport = 100,
        MessageVersionNotSupport = 101,
    }

    public interface ISRMBase
    {
        List<byte> SendByteArray(IBSession sess);
        bool GoNext();
    }
}
