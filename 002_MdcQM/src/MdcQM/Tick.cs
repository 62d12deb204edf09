using System;

namespace MdcQM {
  /// <summary>
  /// 成交訊息
  /// </summary>
  public class Tick {
    /// <summary>
    /// 時間
    /// </summary>
    public DateTime Time;
    /// <summary>
    /// 成交價格
    /// </summary>
    public double Price;
    /// <summary>
    /// 成交量
    /// </summary>
    public ulong Volume;
    /// <summary>
    /// 轉換為字串
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      // Writes Time, Price and Volume separated by commas. Price always uses a decimal point, so a
      // comma decimal separator from the current culture cannot split it in two.
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}",
        this.Time.ToString("yyyy/MM/dd HH:mm:ss.fff"),
        Price,
        Volume
      );
    }
  }
}
