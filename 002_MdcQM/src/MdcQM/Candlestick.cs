using System;

namespace MdcQM {
  /// <summary>
  /// 成交訊息
  /// </summary>
  public class Candlestick {
    /// <summary>
    /// 時間
    /// </summary>
    public DateTime Time;
    /// <summary>
    /// 開盤價
    /// </summary>
    public double Open;
    /// <summary>
    /// 最高價
    /// </summary>
    public double High;
    /// <summary>
    /// 最低價
    /// </summary>
    public double Low;
    /// <summary>
    /// 收盤價
    /// </summary>
    public double Close;
    /// <summary>
    /// 成交量
    /// </summary>
    public ulong Volume;
    /// <summary>
    /// 轉換為字串
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      // Writes Time, Open, High, Low, Close and Volume separated by commas. Under a culture whose
      // decimal separator is a comma, the price fields cannot be split apart again.
      return string.Format("{0},{1},{2},{3},{4},{5}",
        Time.ToString("yyyy/MM/dd HH:mm:ss.fff"),
        Open,
        High,
        Low,
        Close,
        Volume
      );
    }
  }
}
