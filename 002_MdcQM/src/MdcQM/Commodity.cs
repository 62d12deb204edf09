/*
 * Holds the description of one tradable instrument and converts it to and from a single
 * tab-separated line. The string constructor reads the same nine fields, in the same order, that
 * ToString writes. Text produced by ToString can therefore be parsed back into an equal Commodity,
 * as long as no field contains a tab and the same culture is used both ways.
 */
using System;

namespace MdcQM {
    /// <summary>
    /// 商品
    /// </summary>
    public class Commodity {
        /// <summary>
        /// 商品
        /// </summary>
        /// <param name="exchange">交易所</param>
        /// <param name="root">商品種類</param>
        /// <param name="code">商品代碼</param>
        /// <param name="name">商品名稱</param>
        /// <param name="side">CALL/PUT</param>
        /// <param name="strike">履約價</param>
        /// <param name="expiry">到期日</param>
        /// <param name="currency">幣別</param>
        /// <param name="category">交易標的類別</param>
        public Commodity(string exchange, string root, string code, string name,
            string side, double strike, int expiry, string currency, CommodityCategory category) {
            //
            Exchange = exchange;
            Root = root;
            Code = code;
            Name = name;
            //
            Side = side;
            Strike = strike;
            Expiry = expiry;
            //
            Currency = currency;
            Category = category;
        }

        /// <summary>
        /// Splits the line on tabs and reads fields by position 0 to 8. A line with fewer than nine
        /// fields throws IndexOutOfRangeException, and a tab inside any text field shifts every
        /// later field.
        /// </summary>
        public Commodity(string initial) {
            //
            string[] items = initial.Split('\t');
            Exchange = items[0];
            Root = items[1];
            Code = items[2];
            Name = items[3];
            //
            Side = items[4];
            // Strike and Expiry are parsed with the current culture, which matches how ToString
            // formats them. For example, "201508" becomes 201508.
            Strike = double.Parse(items[5]);
            Expiry = int.Parse(items[6]);
            //
            Currency = items[7];
            // Enum.Parse accepts the member name that ToString writes for Category, and throws on
            // a name that is not a member.
            Category = (CommodityCategory)Enum.Parse(typeof(CommodityCategory), items[8]);
        }
        /// <summary>
        /// 交易所
        /// </summary>
        public string Exchange { get; private set; }
        /// <summary>
        /// 商品種類
        /// </summary>
        public string Root { get; private set; }
        /// <summary>
        /// 商品代碼
        /// </summary>
        public string Code { get; private set; }
        /// <summary>
        /// 商品名稱
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// CALL/PUT
        /// </summary>
        public string Side { get; private set; }
        /// <summary>
        /// 履約價
        /// </summary>
        public double Strike { get; private set; }
        /// <summary>
        /// 到期時間(ex:201508)
        /// </summary>
        public int Expiry { get; private set; }
        /// <summary>
        /// 交易幣別
        /// </summary>
        public string Currency { get; private set; }
        /// <summary>
        /// 交易標的
        /// </summary>
        public CommodityCategory Category { get; private set; }

        /// <summary>
        /// The field order here must stay in step with the string constructor's indices 0 to 8.
        /// </summary>
        public override string ToString() {
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}", Exchange, Root, Code, Name, Side,
                Strike, Expiry, Currency, Category);
        }
    }
}
