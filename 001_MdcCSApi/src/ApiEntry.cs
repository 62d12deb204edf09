/*
 * Wraps a native market-data library for managed callers. Each native entry point is declared
 * twice, once from the 32-bit DLL and once from the 64-bit DLL, and a public static wrapper picks
 * one at run time from the process pointer size. Callers fill an mdca_listener with callback
 * delegates and pass it to mdca_connection_create, which returns an integer handle. That handle
 * then goes to the start, subscribe, request, error-message and close wrappers. Helpers check the
 * native version, trim null-terminated byte buffers, and turn packed integer dates and times into
 * DateTime values.
 */
using System;
using System.Runtime.InteropServices;

namespace MdcCSApi
{
    /// <summary>
    /// Every member is static and the class keeps no per-connection state, so the handle returned
    /// by mdca_connection_create is the only thing linking later calls to a connection.
    /// </summary>
    internal class ApiEntry
    {
        #region Struct

        /// <summary>
        /// Sequential layout with Pack = 4 fixes the field order and alignment that the native side
        /// reads. Each delegate field is marshaled as an unmanaged function pointer, so reordering,
        /// adding or removing fields changes which callback the native code calls for each event.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct mdca_listener
        {
            /// <summary>
            /// Native code receives only function pointers. The delegate instances assigned to
            /// these fields must therefore stay referenced from managed code for as long as the
            /// connection can call back, or the garbage collector may reclaim them.
            /// </summary>
            public mdcal_connection_state connection_state;
            public mdcal_quotation_change quotation_change;
            public mdcal_history_response history_response;
            public mdcal_quotation_response quotation_response;
            public mdcal_commodity_response commodity_response;
            public mdcal_commodity_change commodity_change;
            public mdcal_continuous_change continuous_change;
        }

        #endregion


        #region Delegate

        /// <summary>
        /// Winapi means the platform default calling convention, which is stdcall on 32-bit
        /// Windows. It has to agree with how the native library invokes the callback, or arguments
        /// and the stack are misread.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void mdcal_commodity_change(int handle, IntPtr commodity, CommodityMethod method);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void mdcal_commodity_response(int handle, UInt32 rid, IntPtr response);

        /// <summary>
        /// The description arrives as a native string that the marshaler turns into a managed
        /// string before the handler runs. The IntPtr parameters of the other callbacks stay raw
        /// native pointers and have to be read through Marshal.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void mdcal_connection_state(int handle, ConnectionState state, string description);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void mdcal_continuous_change(int handle, IntPtr continuous);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void mdcal_history_response(int handle, IntPtr argument, IntPtr response);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void mdcal_quotation_change(int handle, IntPtr cpQuotation, QuotationState state);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void mdcal_quotation_response(int handle, UInt32 rid, IntPtr response);

        #endregion

        #region DllImport

        /// <summary>
        /// Win32 RtlMoveMemory copies count bytes from src to dest and allows the two ranges to
        /// overlap. Both pointers must cover at least count bytes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        internal static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);

        /// <summary>
        /// DllImport loads a library only on the first call into it. Since each wrapper calls only
        /// the import that matches the process bitness, a process loads just one of the two DLLs.
        /// The other DLL would fail to load with BadImageFormatException.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_version", CharSet = CharSet.Ansi)]
        private static extern long mdca_version_32();

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_version", CharSet = CharSet.Ansi)]
        private static extern long mdca_version_64();

        /// <summary>
        /// A C# bool return or parameter is marshaled by default as a 4-byte Win32 BOOL, and any
        /// nonzero value reads as true.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_initial", CharSet = CharSet.Ansi)]
        private static extern bool mdca_initial_32();

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_initial", CharSet = CharSet.Ansi)]
        private static extern bool mdca_initial_64();

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_terminal", CharSet = CharSet.Ansi)]
        private static extern bool mdca_terminal_32();

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_terminal", CharSet = CharSet.Ansi)]
        private static extern bool mdca_terminal_64();

        /// <summary>
        /// The listener argument is the address of an unmanaged copy of mdca_listener, built by the
        /// mdca_connection_create wrapper below.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_connection_create", CharSet = CharSet.Ansi)]
        private static extern Int32 mdca_connection_create_32(IntPtr listener, bool auto_reconnect, bool keep_subscribe);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_connection_create", CharSet = CharSet.Ansi)]
        private static extern Int32 mdca_connection_create_64(IntPtr listener, bool auto_reconnect, bool keep_subscribe);

        /// <summary>
        /// CharSet.Ansi turns each string argument into a null-terminated copy in the system ANSI
        /// code page that lasts only for the call. Characters that code page cannot represent may
        /// be replaced.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_connection_start", CharSet = CharSet.Ansi)]
        private static extern Result mdca_connection_start_32(Int32 handle, string domain, string id, string password);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_connection_start", CharSet = CharSet.Ansi)]
        private static extern Result mdca_connection_start_64(Int32 handle, string domain, string id, string password);

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_connection_close", CharSet = CharSet.Ansi)]
        private static extern Result mdca_connection_close_32(Int32 handle);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_connection_close", CharSet = CharSet.Ansi)]
        private static extern Result mdca_connection_close_64(Int32 handle);

        /// <summary>
        /// Declared as IntPtr rather than string, so the marshaler does not try to free the
        /// returned native text. The wrapper copies the text itself.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_get_last_errmsg")]
        private static extern IntPtr mdca_get_last_errmsg_32(Int32 handle);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_get_last_errmsg")]
        private static extern IntPtr mdca_get_last_errmsg_64(Int32 handle);

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_quotation_subscribe", CharSet = CharSet.Ansi)]
        private static extern Result mdca_quotation_subscribe_32(Int32 handle, string exchange, string commodity_list, QuotationType type_flag);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_quotation_subscribe", CharSet = CharSet.Ansi)]
        private static extern Result mdca_quotation_subscribe_64(Int32 handle, string exchange, string commodity_list, QuotationType type_flag);

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_quotation_unsubscribe", CharSet = CharSet.Ansi)]
        private static extern Result mdca_quotation_unsubscribe_32(Int32 handle, string exchange, string commodity_list, QuotationType type_flag);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_quotation_unsubscribe", CharSet = CharSet.Ansi)]
        private static extern Result mdca_quotation_unsubscribe_64(Int32 handle, string exchange, string commodity_list, QuotationType type_flag);

        /// <summary>
        /// request_argument points to an Mdcs_RequestArgument copy in unmanaged memory, laid out by
        /// the mdca_history_request wrapper below.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_history_request", CharSet = CharSet.Ansi)]
        private static extern Result mdca_history_request_32(Int32 handle, IntPtr request_argument);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_history_request", CharSet = CharSet.Ansi)]
        private static extern Result mdca_history_request_64(Int32 handle, IntPtr request_argument);

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_history_unsubscribe", CharSet = CharSet.Ansi)]
        private static extern Result mdca_history_unsubscribe_32(Int32 handle, UInt32 RequestId);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_history_unsubscribe", CharSet = CharSet.Ansi)]
        private static extern Result mdca_history_unsubscribe_64(Int32 handle, UInt32 RequestId);

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_quotation_request", CharSet = CharSet.Ansi)]
        private static extern Result mdca_quotation_request_32(Int32 handle, UInt32 RequestId, string exchange, string commodity_list);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_quotation_request", CharSet = CharSet.Ansi)]
        private static extern Result mdca_quotation_request_64(Int32 handle, UInt32 RequestId, string exchange, string commodity_list);

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_commodity_request", CharSet = CharSet.Ansi)]
        private static extern Result mdca_commodity_request_32(Int32 handle, UInt32 RequestId, string exchange, string commodity_root, string commodity);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_commodity_request", CharSet = CharSet.Ansi)]
        private static extern Result mdca_commodity_request_64(Int32 handle, UInt32 RequestId, string exchange, string commodity_root, string commodity);

        /// <summary>
        /// io_buffer is memory the caller supplies. out_size is passed by reference, so the native
        /// call can read and write the same size variable.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_price_string", CharSet = CharSet.Ansi)]
        private static extern Result mdca_price_string_32(IntPtr commodity_root, IntPtr commodity, double price, IntPtr io_buffer, ref Int32 out_size);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_price_string", CharSet = CharSet.Ansi)]
        private static extern Result mdca_price_string_64(IntPtr commodity_root, IntPtr commodity, double price, IntPtr io_buffer, ref Int32 out_size);

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_string_price", CharSet = CharSet.Ansi)]
        private static extern Result mdca_string_price_32(IntPtr commodity_root, IntPtr commodity, string in_price, ref double out_price);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_string_price", CharSet = CharSet.Ansi)]
        private static extern Result mdca_string_price_64(IntPtr commodity_root, IntPtr commodity, string in_price, ref double out_price);

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_pricescale_offset", CharSet = CharSet.Ansi)]
        private static extern Result mdca_pricescale_offset_32(IntPtr commodity_root, IntPtr commodity, ref double io_price, Int32 tick_offset);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_pricescale_offset", CharSet = CharSet.Ansi)]
        private static extern Result mdca_pricescale_offset_64(IntPtr commodity_root, IntPtr commodity, ref double io_price, Int32 tick_offset);

        /// <summary>
        /// out_count and out_point are by reference, so the native call writes back a count and a
        /// pointer to memory on its side. The garbage collector does not track that memory, and it
        /// has to be read through Marshal.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_pricescale_values", CharSet = CharSet.Ansi)]
        private static extern Result mdca_pricescale_values_32(double lower_limit_price, double upper_limit_price, IntPtr commodity_root, IntPtr commodity, ref Int32 out_count, ref IntPtr out_point);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_pricescale_values", CharSet = CharSet.Ansi)]
        private static extern Result mdca_pricescale_values_64(double lower_limit_price, double upper_limit_price, IntPtr commodity_root, IntPtr commodity, ref Int32 out_count, ref IntPtr out_point);

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_pricescale_strings", CharSet = CharSet.Ansi)]
        private static extern Result mdca_pricescale_strings_32(double lower_limit_price, double upper_limit_price, IntPtr commodity_root, IntPtr commodity, ref Int32 out_count, ref IntPtr out_strings);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_pricescale_strings", CharSet = CharSet.Ansi)]
        private static extern Result mdca_pricescale_strings_64(double lower_limit_price, double upper_limit_price, IntPtr commodity_root, IntPtr commodity, ref Int32 out_count, ref IntPtr out_strings);

        /// <summary>
        /// Five results come back through ref parameters. Their order and widths (double, float,
        /// float, Int32, Int32) must match the native signature exactly.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_pricescale_detail", CharSet = CharSet.Ansi)]
        private static extern Result mdca_pricescale_detail_32(IntPtr commodity_root, IntPtr commodity,
            double price, ref double out_integer, ref float out_numerator, ref float out_denominator, ref Int32 out_numerator_decimal_place, ref Int32 out_denominator_digit_place);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_pricescale_detail", CharSet = CharSet.Ansi)]
        private static extern Result mdca_pricescale_detail_64(IntPtr commodity_root, IntPtr commodity,
            double price, ref double out_integer, ref float out_numerator, ref float out_denominator, ref Int32 out_numerator_decimal_place, ref Int32 out_denominator_digit_place);

        
        /// <summary>
        /// Like every other wrapper, mdca_free is routed to the DLL of the process bitness, which
        /// is the same library that produced any pointer obtained through these wrappers.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_free", CharSet = CharSet.Ansi)]
        private static extern void mdca_free_32(IntPtr point);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_free", CharSet = CharSet.Ansi)]
        private static extern void mdca_free_64(IntPtr point);

        /// <summary>
        /// Returns a raw pointer for the same reason as mdca_get_last_errmsg: the text is copied by
        /// the wrapper, not freed by the marshaler.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_file_version", CharSet = CharSet.Ansi)]
        private static extern IntPtr mdca_file_version_32();

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_file_version", CharSet = CharSet.Ansi)]
        private static extern IntPtr mdca_file_version_64();

        /// <summary>
        /// Same as mdca_connection_start with one more ANSI string argument, subsys.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_connection_start2", CharSet = CharSet.Ansi)]
        private static extern Result mdca_connection_start2_32(Int32 handle, string domain, string id, string password, string subsys);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_connection_start2", CharSet = CharSet.Ansi)]
        private static extern Result mdca_connection_start2_64(Int32 handle, string domain, string id, string password, string subsys);

        /// <summary>
        /// Both outputs are by reference: the native call writes a pointer to its data and that
        /// data's length.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_get_account_info", CharSet = CharSet.Ansi)]
        private static extern Result mdca_get_account_info_32(Int32 handle, ref IntPtr out_info, ref UInt32 out_length);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_get_account_info", CharSet = CharSet.Ansi)]
        private static extern Result mdca_get_account_info_64(Int32 handle, ref IntPtr out_info, ref UInt32 out_length);

        /// <summary>
        /// Fills a native array pointer and its element count for the given connection handle.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_get_continuous", CharSet = CharSet.Ansi)]
        private static extern Result mdca_get_continuous_32(Int32 handle, ref IntPtr out_continuous_array, ref UInt32 out_length);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_get_continuous", CharSet = CharSet.Ansi)]
        private static extern Result mdca_get_continuous_64(Int32 handle, ref IntPtr out_continuous_array, ref UInt32 out_length);

        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_log_file", CharSet = CharSet.Ansi)]
        private static extern Result mdca_log_file_32(string file_path);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_log_file", CharSet = CharSet.Ansi)]
        private static extern Result mdca_log_file_64(string file_path);

        /// <summary>
        /// LogFlag crosses the boundary as its underlying integer value.
        /// </summary>
        [DllImport("libMDCApi32.dll", EntryPoint = "mdca_log_flag", CharSet = CharSet.Ansi)]
        private static extern Result mdca_log_flag_32(LogFlag flag);

        [DllImport("libMDCApi64.dll", EntryPoint = "mdca_log_flag", CharSet = CharSet.Ansi)]
        private static extern Result mdca_log_flag_64(LogFlag flag);

        #endregion

        #region Parameter

        /// <summary>
        /// IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one. This reports process
        /// bitness, not operating-system bitness, so a 32-bit process on 64-bit Windows gets false
        /// and uses libMDCApi32.dll.
        /// </summary>
        public static Boolean IsWin64()
        {
            if (IntPtr.Size == 8)
                return true;
            return false;
        }

        /// <summary>
        /// Has no catch, so a missing DLL or entry point during mdca_version propagates to the
        /// caller.
        /// </summary>
        public static Boolean IsCompatibility()
        {
            Int64 ver = mdca_version();
            // The mask clears the lowest byte, so only that byte may differ from Mdca_CurrVer. For
            // example, 0x00091407 masks to 0x00091400 and passes, while 0x00091500 masks to
            // itself, is not equal, and fails.
            if ((ver & Mdca_Compatibility) == Mdca_CurrVer && ver >= Mdca_CurrVer)
                return true;

            return false;
        }

        /// <summary>
        /// These are mutable public static fields, not constants, so code anywhere can change them
        /// at run time and alter what IsCompatibility accepts.
        /// </summary>
        public static long Mdca_Compatibility = 0xFFFFFF00; 
        public static long Mdca_CurrVer = 0x00091400;

        /// <summary>
        /// Compares the text version reported by the native DLL with ApiStatic.MineVersion using
        /// exact, case-sensitive string equality. Any exception from the native call, such as a
        /// missing DLL or entry point, is swallowed and treated as a mismatch.
        /// </summary>
        public static Boolean IsVersionEqual(Boolean throw_exception = false)
        {
            // This text appears only in the exception message. The branch below always replaces
            // it, because IsWin64 cannot throw.
            string name = "libMDCApi##.dll";

            // Stays null in the message when mdca_file_version throws before assigning it.
            string ver = null;

            try
            {
                if (IsWin64())
                    name = "libMDCApi64.dll";
                else
                    name = "libMDCApi32.dll";

                ver = mdca_file_version();

                if (ver == ApiStatic.MineVersion)
                    return true;
            }
            catch { }

            // With throw_exception set, a mismatch raises NotSupportedException. Its message
            // carries the wrapper version, the DLL name and the version read. Without it, the
            // method returns false.
            if (throw_exception)
                throw new NotSupportedException(String.Format("此版本 MdcCSApi ({0}) 與 {1} ({2}) 版本需一致", ApiStatic.MineVersion, name, ver));

            return false;
        }

        #endregion

        #region Calling

        /// <summary>
        /// Cuts a fixed-size byte buffer at its first zero byte. For example, [5, 7, 0, 9] yields a
        /// new 2-byte array [5, 7], and a buffer that starts with zero yields an empty array. A
        /// buffer with no zero is returned as the same instance, not a copy. A null argument throws
        /// NullReferenceException at arr.Length.
        /// </summary>
        public static byte[] FixNull(byte[] arr)
        {
            for (int i = 0; i < arr.Length; ++i)
            {
                if (arr[i] == 0x00)
                {
                    byte[] temp = new byte[i];
                    // When the zero is the first byte, i is 0, so the copy is skipped and a
                    // zero-length array is returned.
                    if (i > 0)
                        Array.Copy(arr, temp, i);
                    return temp;
                }
            }
            return arr;
        }

        /// <summary>
        /// Converts failure into DateTime.MinValue, so callers compare against MinValue instead of
        /// checking for null.
        /// </summary>
        public static DateTime ToDateTime(int yyyymmdd)
        {
            DateTime? dt = ToDateTimeNull(yyyymmdd);
            
            if (dt != null)
            {
                return dt.Value;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Splits a packed yyyymmdd integer by division: value / 10000 is the year, (value / 100) %
        /// 100 the month, and value % 100 the day. Values below 19000101, including 0 and
        /// negatives, return null immediately. A value that passes the check but names no real day,
        /// such as 19000230 (month 2, day 30), makes the DateTime constructor throw, and the catch
        /// turns that into null.
        /// </summary>
        public static DateTime? ToDateTimeNull(int yyyymmdd)
        {
            if (yyyymmdd >= 19000101)
            {
                try
                {
                    int yyyy = yyyymmdd / 10000;
                    int mm = (yyyymmdd / 100) % 100;
                    int dd = yyyymmdd % 100;

                    return new DateTime(yyyy, mm, dd);
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Same MinValue fallback as the date-only overload, applied to the combined date and time.
        /// </summary>
        public static DateTime ToDateTime(int yyyymmdd, int hhmmssfff)
        {
            DateTime? dt = ToDateTimeNull(yyyymmdd, hhmmssfff);

            if (dt != null)
            {
                return dt.Value;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Date digits follow the same rules as ToDateTimeNull(int). Any invalid date or time part
        /// makes the constructor throw, and the empty catch returns null.
        /// </summary>
        public static DateTime? ToDateTimeNull(int yyyymmdd, int hhmmssfff)
        {
            if (yyyymmdd >= 19000101)
            {
                try
                {
                    int yyyy = yyyymmdd / 10000;
                    int mm = (yyyymmdd / 100) % 100;
                    int dd = yyyymmdd % 100;

                    // hhmmssfff packs hours, minutes, seconds and milliseconds. For 93015250: hh =
                    // 93015250 / 10000000 = 9, mi = 930 % 100 = 30, ss = 93015 % 100 = 15, fff =
                    // 250. A part out of range, such as minute 75, throws and ends as null.
                    int hh = hhmmssfff / 10000000;
                    int mi = (hhmmssfff / 100000) % 100;
                    int ss = (hhmmssfff / 1000) % 100;
                    int fff = hhmmssfff % 1000;

                    return new DateTime(yyyy, mm, dd, hh, mi, ss, fff);
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// This wrapper and every one below re-check IsWin64 on each call and pass their arguments
        /// unchanged to the matching import.
        /// </summary>
        public static Int64 mdca_version()
        {
            if (IsWin64())
                return mdca_version_64();

            return mdca_version_32();
        }

        /// <summary>
        /// Returns the native Boolean as is; no error text is fetched on false.
        /// </summary>
        public static Boolean mdca_initial()
        {
            if (IsWin64())
                return mdca_initial_64();

            return mdca_initial_32();
        }

        public static Boolean mdca_terminal()
        {
            if (IsWin64())
                return mdca_terminal_64();

            return mdca_terminal_32();
        }

        /// <summary>
        /// Copies the listener into a block from Marshal.AllocHGlobal with StructureToPtr, which
        /// turns each delegate into a function pointer, and passes that address to the native call.
        /// The block is not freed in this method, so the address stays valid after it returns. The
        /// returned Int32 is the handle that every later connection call takes.
        /// </summary>
        public static Int32 mdca_connection_create(mdca_listener listener, Boolean auto_reconnect, Boolean keep_subscribe)
        {
            //Pinning
            {
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(listener));
                // fDeleteOld is false because the block is freshly allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(listener, ptr, false);

                if (IsWin64())
                    return mdca_connection_create_64(ptr, auto_reconnect, keep_subscribe);

                return mdca_connection_create_32(ptr, auto_reconnect, keep_subscribe);
            }
        }

        /// <summary>
        /// The three strings are passed as temporary ANSI copies. The native result comes back as a
        /// Result value with no further checks here.
        /// </summary>
        public static Result mdca_connection_start(Int32 handle, string domain, string id, string password)
        {
            if (IsWin64())
                return mdca_connection_start_64(handle, domain, id, password);

            return mdca_connection_start_32(handle, domain, id, password);
        }

        /// <summary>
        /// The handle is passed through; whatever the native side returns is the result.
        /// </summary>
        public static Result mdca_connection_close(Int32 handle)
        {
            if (IsWin64())
                return mdca_connection_close_64(handle);

            return mdca_connection_close_32(handle);
        }

        /// <summary>
        /// A null native pointer becomes an empty string, never null. Otherwise the text is copied
        /// into a managed string, so the result does not depend on the native buffer afterwards.
        /// </summary>
        public static String mdca_get_last_errmsg(Int32 handle)
        {
            IntPtr ptr = IntPtr.Zero;

            if (IsWin64())
                ptr = mdca_get_last_errmsg_64(handle);
            else
                ptr = mdca_get_last_errmsg_32(handle); 

            if (ptr == IntPtr.Zero)
                return "";

            return Marshal.PtrToStringAnsi(ptr);
        }

        /// <summary>
        /// exchange and commodity_list go over as ANSI strings, and type_flag as its integer value.
        /// </summary>
        public static Result mdca_quotation_subscribe(Int32 handle, string exchange, string commodity_list, QuotationType type_flag)
        {
            if (IsWin64())
                return mdca_quotation_subscribe_64(handle, exchange, commodity_list, type_flag);

            return mdca_quotation_subscribe_32(handle, exchange, commodity_list, type_flag);
        }

        public static Result mdca_quotation_unsubscribe(Int32 handle, string exchange, string commodity_list, QuotationType type_flag)
        {
            if (IsWin64())
                return mdca_quotation_unsubscribe_64(handle, exchange, commodity_list, type_flag);

            return mdca_quotation_unsubscribe_32(handle, exchange, commodity_list, type_flag);
        }

        /// <summary>
        /// Copies the argument into a temporary unmanaged block, makes the call, then frees the
        /// block. The pointer handed to native code is therefore valid only while the call runs.
        /// </summary>
        public static Result mdca_history_request(Int32 handle, Mdcs_RequestArgument argument)
        {
            Result res;

            //Pinning
            {
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(argument));
                Marshal.StructureToPtr(argument, ptr, false);

                if (IsWin64())
                    res = mdca_history_request_64(handle, ptr);
                else
                    res = mdca_history_request_32(handle, ptr);

                // Freed only after the native call has returned; freeing earlier would leave the
                // native side reading released memory.
                Marshal.FreeHGlobal(ptr);
            }

            return res;
        }

        /// <summary>
        /// RequestId is passed through unchanged to stop that history request.
        /// </summary>
        public static Result mdca_history_unsubscribe(Int32 handle, UInt32 RequestId)
        {
            if (IsWin64())
                return mdca_history_unsubscribe_64(handle, RequestId);

            return mdca_history_unsubscribe_32(handle, RequestId);
        }

        /// <summary>
        /// RequestId is a caller-chosen UInt32 passed through as given. It has the same type as the
        /// rid argument of the quotation and commodity response callbacks.
        /// </summary>
        public static Result mdca_quotation_request(Int32 handle, UInt32 RequestId, string exchange, string commodity_list)
        {
            if (IsWin64())
                return mdca_quotation_request_64(handle, RequestId, exchange, commodity_list);

            return mdca_quotation_request_32(handle, RequestId, exchange, commodity_list);
        }

        /// <summary>
        /// Passes three ANSI strings along with RequestId; no argument is checked here.
        /// </summary>
        public static Result mdca_commodity_request(Int32 handle, UInt32 RequestId, string exchange, string commodity_root, string commodity)
        {
            if (IsWin64())
                return mdca_commodity_request_64(handle, RequestId, exchange, commodity_root, commodity);

            return mdca_commodity_request_32(handle, RequestId, exchange, commodity_root, commodity);
        }

        /// <summary>
        /// commodity_root and commodity are raw native pointers passed as given. The parsed value
        /// is written into out_price.
        /// </summary>
        public static Result mdca_string_price(IntPtr commodity_root, IntPtr commodity, string in_price, ref Double out_price)
        {
            if (IsWin64())
                return mdca_string_price_64(commodity_root, commodity, in_price, ref out_price);

            return mdca_string_price_32(commodity_root, commodity, in_price, ref out_price);
        }

        /// <summary>
        /// The caller owns io_buffer and its size; this wrapper neither allocates nor frees it.
        /// </summary>
        public static Result mdca_price_string(IntPtr commodity_root, IntPtr commodity, Double price, IntPtr io_buffer, ref Int32 out_size)
        {
            if (IsWin64())
                return mdca_price_string_64(commodity_root, commodity, price, io_buffer, ref out_size);

            return mdca_price_string_32(commodity_root, commodity, price, io_buffer, ref out_size);
        }

        /// <summary>
        /// io_price is by reference, so the native call reads the price and overwrites the same
        /// variable.
        /// </summary>
        public static Result mdca_pricescale_offset(IntPtr commodity_root, IntPtr commodity, ref double io_price, int tick_offset)
        {
            if (IsWin64())
                return mdca_pricescale_offset_64(commodity_root, commodity, ref io_price, tick_offset);

            return mdca_pricescale_offset_32(commodity_root, commodity, ref io_price, tick_offset);
        }

        /// <summary>
        /// out_count and out_point are written by the native call; this wrapper does not read or
        /// release them.
        /// </summary>
        public static Result mdca_pricescale_values(double lower_limit_price, double upper_limit_price, IntPtr commodity_root, IntPtr commodity, ref int out_count, ref IntPtr out_point)
        {
            if (IsWin64())
                return mdca_pricescale_values_64(lower_limit_price, upper_limit_price, commodity_root, commodity, ref out_count, ref out_point);

            return mdca_pricescale_values_32(lower_limit_price, upper_limit_price, commodity_root, commodity, ref out_count, ref out_point);
        }

        /// <summary>
        /// Same shape as mdca_pricescale_values, but out_strings receives the native pointer
        /// instead of out_point.
        /// </summary>
        public static Result mdca_pricescale_strings(double lower_limit_price, double upper_limit_price, IntPtr commodity_root, IntPtr commodity, ref int out_count, ref IntPtr out_strings)
        {
            if (IsWin64())
                return mdca_pricescale_strings_64(lower_limit_price, upper_limit_price, commodity_root, commodity, ref out_count, ref out_strings);

            return mdca_pricescale_strings_32(lower_limit_price, upper_limit_price, commodity_root, commodity, ref out_count, ref out_strings);
        }

        public static Result mdca_pricescale_detail(IntPtr commodity_root, IntPtr commodity, double price, ref double out_integer, ref float out_numerator, ref float out_denominator, ref int out_numerator_decimal_place, ref int out_denominator_digit_place)
        {
            if (IsWin64())
                return mdca_pricescale_detail_64(commodity_root, commodity, price, ref out_integer, ref out_numerator, ref out_denominator, ref out_numerator_decimal_place, ref out_denominator_digit_place);

            return mdca_pricescale_detail_32(commodity_root, commodity, price, ref out_integer, ref out_numerator, ref out_denominator, ref out_numerator_decimal_place, ref out_denominator_digit_place);
        }

        /// <summary>
        /// Returns nothing, so a failure here cannot be seen by the caller.
        /// </summary>
        public static void mdca_free(IntPtr point)
        {
            if (IsWin64())
                mdca_free_64(point);
            else
                mdca_free_32(point);
        }

        /// <summary>
        /// PtrToStringAnsi copies the native text, and returns null for a null pointer.
        /// </summary>
        public static String mdca_file_version()
        {
            if (IsWin64())
                return Marshal.PtrToStringAnsi(mdca_file_version_64());

            return Marshal.PtrToStringAnsi(mdca_file_version_32());
        }

        /// <summary>
        /// Same as mdca_connection_start plus subsys, routed the same way.
        /// </summary>
        public static Result mdca_connection_start2(Int32 handle, string domain, string id, string password, string subsys)
        {
            if (IsWin64())
                return mdca_connection_start2_64(handle, domain, id, password, subsys);

            return mdca_connection_start2_32(handle, domain, id, password, subsys); 
        }

        /// <summary>
        /// out_info and out_length are written back by the native call.
        /// </summary>
        public static Result mdca_get_account_info(Int32 handle, ref IntPtr out_info, ref UInt32 out_length)
        {
            if (IsWin64())
                return mdca_get_account_info_64(handle, ref out_info, ref out_length);

            return mdca_get_account_info_32(handle, ref out_info, ref out_length);
        }

        /// <summary>
        /// Same output pattern as mdca_get_account_info: a native array pointer and its length.
        /// </summary>
        public static Result mdca_get_continuous(Int32 handle, ref IntPtr out_continuous_array, ref UInt32 out_length)
        {
            if (IsWin64())
                return mdca_get_continuous_64(handle, ref out_continuous_array, ref out_length);

            return mdca_get_continuous_32(handle, ref out_continuous_array, ref out_length);
        }

        /// <summary>
        /// Applies globally and takes no handle, so it can be called before any connection is
        /// created.
        /// </summary>
        public static Result mdca_log_file(string file_path)
        {
            if (IsWin64())
                return mdca_log_file_64(file_path);

            return mdca_log_file_32(file_path);
        }

        /// <summary>
        /// Like mdca_log_file, takes no handle and affects the library rather than one connection.
        /// </summary>
        public static Result mdca_log_flag(LogFlag flag)
        {
            if (IsWin64())
                return mdca_log_flag_64(flag);

            return mdca_log_flag_32(flag);
        }

        #endregion
    }
}
