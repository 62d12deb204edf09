/*
 * Captures the body of a message this proxy does not interpret as a list of strings, whatever the
 * fields' real types are.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IBProxyServer
{
    /// <summary>
    /// 不處理的客戶端訊息: 讀入版本後再讀入指定數量的欄位, 讓資料流保持同步
    /// </summary>
    public class CRMVariant : CRMBase
    {
        internal CRMVariant(IBSession parent, CRMessageType messageType, int supportVersion, int fieldCount)
            : base(parent, messageType, supportVersion)
        {
            // Fields is always a list. A fieldCount of zero or less reads nothing and leaves it
            // empty.
            Fields = new List<string>();
            for (int i = 0; i < fieldCount; i++)
            {
                Fields.Add(parent.ReadString());
            }
        }

        public List<string> Fields { get; private set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.Append(", Fields:[");
            // Fields are joined with ", " inside brackets, for example [a, b].
            sb.Append(String.Join(", ", Fields));
            sb.Append("]");
            return sb.ToString();
        }
    }
}
