/*
 * Converts between a list of tag/value pairs and a single string in which each pair is written as
 * tag=value followed by a semicolon. ArrToString builds that string, and StringToArr splits it
 * back, keeping only pieces that form exactly one tag and one value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IBProxyServer
{
    public class TagValue
    {
        public string Tag;
        public string Value;

        public TagValue(string tag, string value)
        {
            Tag = tag;
            Value = value;
        }

        public static string ArrToString(List<TagValue> tagValues)
        {
            StringBuilder ret = new StringBuilder();
            // A null list is treated as empty and yields an empty string.
            int count = tagValues == null ? 0 : tagValues.Count;

            for (int i = 0; i < count; ++i)
            {
                TagValue item = tagValues[i];
                ret.Append(item.Tag).Append("=").Append(item.Value).Append(";");
            }
            return ret.ToString();
        }

        public static List<TagValue> StringToArr(string s)
        {
            List<TagValue> ret = null;

            // Null or empty input returns null rather than an empty list.
            if(string.IsNullOrEmpty(s))
                return ret;
            
            string[] arr = s.Split(';');
            if(arr.Count() > 0)
            {
                for (int i = 0; i < arr.Count(); ++i )
                {
                    // Empty parts are removed, so "a=" and "=b" leave one part and "a=b=c" leaves
                    // three, and all of these are skipped. For example, "x=1;y;z=2;" yields x/1
                    // and z/2.
                    var t = arr[i].Split(new string[] { "=" }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (t.Count() == 2)
                    {
                        // The list is created only at the first valid pair, so input with no valid
                        // pair also returns null.
                        if (ret == null)
                            ret = new List<TagValue>();

                        ret.Add(new TagValue(t[0], t[1]));
                    }
                }    
            }

            return ret;
        }
    }
}
