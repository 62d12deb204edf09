/*
 * Turns a native continuous-month record into a managed ContinuousCode. Every field is copied at
 * construction, so the object does not depend on native memory afterwards. The native UTC date and
 * time integers are joined into one DateTime that is marked as UTC.
 */
using System;
using System.Runtime.InteropServices;

namespace MdcCSApi
{
    /// <summary>
    /// A continuous-month code and the contract it stands for now and after NextUtcDateTime.
    /// </summary>
    public class ContinuousCode
    {
        internal ContinuousCode(IntPtr pContinuous)
        {
            Mdcm_ContinuousCode cmm = (Mdcm_ContinuousCode)Marshal.PtrToStructure(pContinuous, typeof(Mdcm_ContinuousCode));
            this.ExchangeAbbr = cmm.ExchangeAbbr;
            this.CommodityCode = cmm.CommodityCode;
            // The name is decoded as UTF-8 from raw bytes, as Commodity.Name is, instead of
            // through the default marshalling charset.
            this.CommodityName = System.Text.Encoding.UTF8.GetString(ApiEntry.FixNull(cmm.CommodityName));
            this.NowRefCode = cmm.NowRefCode;
            this.NextRefCode = cmm.NextRefCode;
            // SpecifyKind only relabels the value as UTC without shifting its hours. The result
            // keeps the clock reading that ApiEntry.ToDateTime produced from the two integers.
            this.NextUtcDateTime = DateTime.SpecifyKind(ApiEntry.ToDateTime(cmm.NextUtcDate, cmm.NextUtcTime), DateTimeKind.Utc);
        }

        public string ExchangeAbbr
        {
            get;
            internal set;
        }
        public string CommodityCode
        {
            get;
            internal set;
        }
        public string CommodityName
        {
            get;
            internal set;
        }
        public string NowRefCode
        {
            get;
            internal set;
        }
        public string NextRefCode
        {
            get;
            internal set;
        }
        public DateTime NextUtcDateTime
        {
            get;
            internal set;
        }
    }

    /// <summary>
    /// Native continuous-month record; NextUtcDate is yyyymmdd and NextUtcTime hhmmssfff, in UTC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct Mdcm_ContinuousCode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string ExchangeAbbr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string CommodityCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] CommodityName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string NowRefCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string NextRefCode;
        /// <summary>
        /// Both encodings fit in an int: the largest time, 235959999, is well below Int32.MaxValue.
        /// </summary>
        public int NextUtcDate;
        public int NextUtcTime;
    }
}
