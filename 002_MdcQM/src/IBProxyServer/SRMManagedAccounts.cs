/*
 * Builds a managed-accounts message at version 1 whose body is a single string field holding the
 * account list.
 */
using System;
using System.Collections.Generic;

namespace IBProxyServer
{
    public class SRMManagedAccounts : SRMBase
    {
        public SRMManagedAccounts(string accounts)
            : base(SRMessageType.ManagedAccounts, 1)
        {
            Accounts = accounts;
        }

        /// <summary>
        /// 帳號清單, 多個帳號以逗號分隔
        /// </summary>
        public string Accounts { get; private set; }

        protected override void onMakeByteArray(IBSession sess, List<byte> ret)
        {
            // The whole comma-separated list goes out as one field, so "A1,A2" is written once and
            // is not split per account.
            ret.AddParameter(Accounts);
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(base.ToString());
            sb.Append(", Accounts:");
            sb.Append(Accounts);
            return sb.ToString();
        }
    }
}
