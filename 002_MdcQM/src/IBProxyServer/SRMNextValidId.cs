/*
 * Builds a next-valid-id message at version 1 whose body is the single integer OrderId.
 */
using System;
using System.Collections.Generic;

namespace IBProxyServer
{
    public class SRMNextValidId : SRMBase
    {
        public SRMNextValidId(int orderId)
            : base(SRMessageType.NextValidId, 1)
        {
            OrderId = orderId;
        }

        /// <summary>
        /// 下一個可用的委託編號
        /// </summary>
        public int OrderId { get; private set; }

        protected override void onMakeByteArray(IBSession sess, List<byte> ret)
        {
            // OrderId is the whole body. It is given at construction and cannot change afterward,
            // since its setter is private.
            ret.AddParameter(OrderId);
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(base.ToString());
            sb.Append(", OrderId:");
            sb.Append(OrderId);
            return sb.ToString();
        }
    }
}
