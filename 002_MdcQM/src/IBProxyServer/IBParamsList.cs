/*
 * Extension methods that append fields to an outgoing byte list, each written as Big5-encoded text
 * followed by a zero byte. Numbers use the invariant culture, enums are written as their integer
 * value, and booleans as "true"/"false" or "1"/"0". The Max variants write an empty field when
 * given the type's maximum value.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace IBProxyServer
{
    static class IBParamsList
    {
        static Encoding Big5 = Encoding.GetEncoding(950);

        public static void AddParameter(this List<byte> source, SRMessageType msgId)
        {
            AddParameter(source, (int)msgId);
        }

        public static void AddParameter(this List<byte> source, SRMMarketDataType.DataType dataType)
        {
            AddParameter(source, (int)dataType);
        }

        public static void AddParameter(this List<byte> source, int value)
        {
            AddParameter(source, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AddParameter(this List<byte> source, long value)
        {
            AddParameter(source, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AddParameter(this List<byte> source, double value)
        {
            // The invariant culture keeps a decimal point whatever the machine locale, so 1.5 is
            // written as "1.5" and never as "1,5".
            AddParameter(source, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AddParameter(this List<byte> source, bool value, bool IsString)
        {
            if (IsString)
            {
                if (value == true)
                {
                    AddParameter(source, "true");
                }
                else
                {
                    AddParameter(source, "false");
                }
            }
            else
            {
                if (value == true)
                {
                    AddParameter(source, "1");
                }
                else
                {
                    AddParameter(source, "0");
                }
            }
        }

        public static void AddParameter(this List<byte> source, string value)
        {
            // A null string still gets its terminator, so it becomes an empty field instead of
            // vanishing and shifting every later field.
            if (value != null)
            {
                source.AddRange(Big5.GetBytes(value));
            }
            source.Add(0);
        }

        public static void AddParameterMax(this List<byte> source, double value)
        {
            // double.MaxValue becomes a lone zero byte, which is the same bytes an empty string
            // produces.
            if (value == double.MaxValue)
            {
                source.Add(0);
            }
            else
            {
                AddParameter(source, value);
            }
        }

        public static void AddParameterMax(this List<byte> source, int value)
        {
            // The same rule applies to int: 5 gives "5" plus a zero byte, while int.MaxValue gives
            // only the zero byte.
            if (value == int.MaxValue)
            {
                source.Add(0);
            }
            else
            {
                AddParameter(source, value);
            }
        }


    }
}
