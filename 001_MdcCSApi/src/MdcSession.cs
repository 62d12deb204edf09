using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MdcCSApi
{
    /// <summary>
    /// One connection to the MDC quote server through the native library. Derive from it and
    /// override the On* callbacks; they run on the native library's own thread, never inside a
    /// call made here.
    /// </summary>
    public class MdcSession
    {
        /// <summary>
        /// Sessions by native handle, so the static callbacks find their session. An entry stays
        /// until its connection reports Disconnected after Close.
        /// </summary>
        private static readonly Dictionary<Int32, MdcSession> Sessions = new Dictionary<Int32, MdcSession>();

        /// <summary>
        /// The callback delegates live in this static field, so the collector never reclaims one
        /// the native library still calls.
        /// </summary>
        private static readonly ApiEntry.mdca_listener Listener = MakeListener();

        private static Boolean Initialized = false;

        private readonly Boolean autoReconnect_;
        private readonly Boolean keepSubscribe_;

        public MdcSession(Boolean autoReconnect, Boolean keepSubscribe)
        {
            autoReconnect_ = autoReconnect;
            keepSubscribe_ = keepSubscribe;
        }

        /// <summary>
        /// The native connection handle: above 0 from Start until Close.
        /// </summary>
        public Int32 Handle
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates the native connection when there is none and starts logging in; the progress
        /// comes through OnConnectionState.
        /// </summary>
        public void Start(string domain, string id, string password, string subsys)
        {
            lock (Sessions)
            {
                if (!Initialized)
                {
                    ApiEntry.mdca_initial();
                    Initialized = true;
                }
                if (Handle <= 0)
                {
                    Int32 handle = ApiEntry.mdca_connection_create(Listener, autoReconnect_, keepSubscribe_);
                    if (handle <= 0)
                        throw new RuntimeErrorException(Result.Fail, ApiEntry.mdca_get_last_errmsg(0));
                    Sessions[handle] = this;
                    Handle = handle;
                }
            }
            Check(ApiEntry.mdca_connection_start2(Handle, domain, id, password, subsys));
        }

        /// <summary>
        /// Closes the connection without waiting: Disconnecting and Disconnected follow through
        /// OnConnectionState, with Handle already 0. Does nothing when there is no connection.
        /// </summary>
        public void Close()
        {
            Int32 handle = Handle;
            if (handle <= 0)
                return;
            Handle = 0;
            Check(handle, ApiEntry.mdca_connection_close(handle));
        }

        /// <summary>
        /// Asks for the codes' quotations: a Snapshot at once, then Realtime changes.
        /// </summary>
        public void QuotationSubscribe(string exchange, string[] codes, QuotationType type)
        {
            Check(ApiEntry.mdca_quotation_subscribe(Handle, exchange, String.Join(",", codes), type));
        }

        public void QuotationUnsubscribe(string exchange, string[] codes, QuotationType type)
        {
            Check(ApiEntry.mdca_quotation_unsubscribe(Handle, exchange, String.Join(",", codes), type));
        }

        /// <summary>
        /// Asks for commodity roots and commodities; a null exchange, root or code matches all.
        /// The answer comes through OnCommodityResponse with the same requestId.
        /// </summary>
        public void CommodityRequest(UInt32 requestId, string exchange, string root, string code)
        {
            Check(ApiEntry.mdca_commodity_request(Handle, requestId, exchange, root, code));
        }

        /// <summary>
        /// The answer comes through OnHistoryResponse with this argument's RequestId.
        /// </summary>
        public void HistoryRequest(RequestArgument argument)
        {
            Check(ApiEntry.mdca_history_request(Handle, argument.ToNative()));
        }

        /// <summary>
        /// The logged-in account's details as "key: value" lines, for example "Expire: 2099/12/31".
        /// </summary>
        public string GetAccountInfo()
        {
            IntPtr info = IntPtr.Zero;
            UInt32 length = 0;
            Check(ApiEntry.mdca_get_account_info(Handle, ref info, ref length));
            try
            {
                byte[] bytes = new byte[length];
                Marshal.Copy(info, bytes, 0, (int)length);
                return System.Text.Encoding.UTF8.GetString(ApiEntry.FixNull(bytes));
            }
            finally
            {
                ApiEntry.mdca_free(info);
            }
        }

        public ContinuousCode[] GetContinuous()
        {
            IntPtr array = IntPtr.Zero;
            UInt32 length = 0;
            Check(ApiEntry.mdca_get_continuous(Handle, ref array, ref length));
            try
            {
                ContinuousCode[] codes = new ContinuousCode[length];
                for (int i = 0; i < codes.Length; ++i)
                    codes[i] = new ContinuousCode(array + i * Marshal.SizeOf(typeof(Mdcm_ContinuousCode)));
                return codes;
            }
            finally
            {
                ApiEntry.mdca_free(array);
            }
        }

        #region Callback

        protected virtual void OnConnectionState(ConnectionState state, string description)
        {
        }

        protected virtual void OnQuotationChange(Mdcs_Quotation quotation, QuotationState state)
        {
        }

        protected virtual void OnHistoryResponse(RequestArgument argument, HistoryResponse response)
        {
        }

        protected virtual void OnCommodityResponse(UInt32 requestId, CommodityResponse response)
        {
        }

        protected virtual void OnCommodityChange(Commodity commodity, CommodityMethod method)
        {
        }

        protected virtual void OnContinuousChange(ContinuousCode continuous)
        {
        }

        #endregion

        #region Native

        private void Check(Result res)
        {
            Check(Handle, res);
        }

        /// <summary>
        /// A negative Result is a failure and throws with the library's last error text.
        /// </summary>
        private static void Check(Int32 handle, Result res)
        {
            if (res < Result.Success)
                throw new RuntimeErrorException(res, ApiEntry.mdca_get_last_errmsg(handle));
        }

        private static ApiEntry.mdca_listener MakeListener()
        {
            ApiEntry.mdca_listener listener = new ApiEntry.mdca_listener();
            listener.connection_state = NativeConnectionState;
            listener.quotation_change = NativeQuotationChange;
            listener.history_response = NativeHistoryResponse;
            listener.commodity_response = NativeCommodityResponse;
            listener.commodity_change = NativeCommodityChange;
            listener.continuous_change = NativeContinuousChange;
            return listener;
        }

        private static MdcSession Find(Int32 handle)
        {
            MdcSession session;
            lock (Sessions)
            {
                Sessions.TryGetValue(handle, out session);
            }
            return session;
        }

        // The handlers below run on the native thread: the data is copied out of native memory
        // before the callback returns, and an exception must not cross back into native code.

        private static void NativeConnectionState(int handle, ConnectionState state, string description)
        {
            MdcSession session = Find(handle);
            if (session == null)
                return;
            if (state == ConnectionState.Disconnected && session.Handle != handle)
            {
                lock (Sessions)
                {
                    Sessions.Remove(handle);
                }
            }
            try
            {
                session.OnConnectionState(state, description);
            }
            catch { }
        }

        private static void NativeQuotationChange(int handle, IntPtr cpQuotation, QuotationState state)
        {
            MdcSession session = Find(handle);
            try
            {
                if (session != null)
                    session.OnQuotationChange((Mdcs_Quotation)Marshal.PtrToStructure(cpQuotation, typeof(Mdcs_Quotation)), state);
            }
            catch { }
        }

        private static void NativeHistoryResponse(int handle, IntPtr argument, IntPtr response)
        {
            MdcSession session = Find(handle);
            try
            {
                if (session != null)
                    session.OnHistoryResponse(new RequestArgument((Mdcs_RequestArgument)Marshal.PtrToStructure(argument, typeof(Mdcs_RequestArgument))),
                        new HistoryResponse(response));
            }
            catch { }
        }

        private static void NativeCommodityResponse(int handle, UInt32 rid, IntPtr response)
        {
            MdcSession session = Find(handle);
            try
            {
                if (session != null)
                    session.OnCommodityResponse(rid, new CommodityResponse(session, response));
            }
            catch { }
        }

        private static void NativeCommodityChange(int handle, IntPtr commodity, CommodityMethod method)
        {
            MdcSession session = Find(handle);
            try
            {
                if (session != null)
                    session.OnCommodityChange(new Commodity(commodity), method);
            }
            catch { }
        }

        private static void NativeContinuousChange(int handle, IntPtr continuous)
        {
            MdcSession session = Find(handle);
            try
            {
                if (session != null)
                    session.OnContinuousChange(new ContinuousCode(continuous));
            }
            catch { }
        }

        #endregion
    }
}
