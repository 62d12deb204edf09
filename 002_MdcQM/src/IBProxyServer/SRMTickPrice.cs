/*
 * Outgoing tick-price message that answers a market-data request by echoing its ReqId. It carries
 * the tick type, price, size and an integer attribute, and writes them in a fixed order.
 */
using System.Collections.Generic;

using System.Text;

namespace IBProxyServer
{
  public class SRMTickPrice : SRMBase
  {
    public TickType TickType;
    public double Price;
    public long Size;
    public int Attr;

    /// <summary>
    /// The bool overload stores canAutoExecute as 1 or 0 in Attr. The other overload takes Attr
    /// directly.
    /// </summary>
    public SRMTickPrice(CRMRequestMarketData Message, TickType tickType, double price, long size, bool canAutoExecute)
      : base(SRMessageType.TickPrice, 6)
    {
      this.ReqId = Message.ReqId;
      this.TickType = tickType;
      this.Price = price;
      this.Size = size;
      this.Attr = canAutoExecute ? 1 : 0;
    }

    public SRMTickPrice(CRMRequestMarketData Message, TickType tickType, double price, long size, int attr)
      : base(SRMessageType.TickPrice, 6)
    {
      this.ReqId = Message.ReqId;
      this.TickType = tickType;
      this.Price = price;
      this.Size = size;
      this.Attr = attr;
    }

    public int ReqId { get; private set; }

    /// <summary>
    /// Wire order is ReqId, then TickType as its int value, then Price, Size and Attr.
    /// </summary>
    protected override void onMakeByteArray(IBSession sess, List<byte> ret)
    {
      IBParamsList.AddParameter(ret, this.ReqId);
      IBParamsList.AddParameter(ret, (int)this.TickType);
      IBParamsList.AddParameter(ret, this.Price);
      IBParamsList.AddParameter(ret, this.Size);
      IBParamsList.AddParameter(ret, this.Attr);
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(base.ToString());
      sb.Append(", ReqId:");
      sb.Append(ReqId);
      sb.Append(", TickType:");
      sb.Append(TickType);
      sb.Append(", Price:");
      sb.Append(Price);
      sb.Append(", Size:");
      sb.Append(Size);
      sb.Append(", Attr:");
      sb.Append(Attr);
      return sb.ToString();
    }
  }
}
