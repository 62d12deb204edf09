using System;

namespace IBProxyServer
{
    /// <summary>
    /// 合約組合
    /// </summary>
    public class ComboLeg {

        internal ComboLeg(IBSession parent) {
            // Read order is fixed by the stream: conId, ratio, action, exchange; reordering would
            // misread every later field.
            ConId = parent.ReadInt();
            Ratio = parent.ReadInt();
            Action = parent.ReadString();
            Exchange = parent.ReadString();
        }

        /// <summary>
        /// us 商品代碼 conId (如果有用到)
        /// </summary>
        public int ConId {
            get;
            private set;
        }

        /// <summary>
        /// 合約比率
        /// </summary>
        public int Ratio {
            get;
            private set;
        }

        /// <summary>
        /// 動作 
        /// </summary>
        public string Action {
            get;
            private set;
        }

        /// <summary>
        /// 執行交易所
        /// SMART 是最佳化交易所，它會分析合約和市場來安排匹配交易指令的交易所
        /// </summary>
        public string Exchange {
            get;
            private set;
        }

        /// <summary>
        /// 相同 = 0
        /// 開倉 = 1 
        /// 平倉 = 2 
        /// 未知 = 3 
        /// </summary>
        public int OpenClose {
            // Not read by the constructor, so it stays 0 unless set elsewhere in this class.
            get;
            private set;
        }

        /// <summary>
        /// 賣空槽
        /// </summary>
        public int ShortSaleSlot {
            get;
            private set;
        }

        /// <summary>
        /// 指定位置
        /// </summary>
        public string DesignatedLocation {
            get;
            private set;
        }

        /// <summary>
        /// 豁免碼
        /// </summary>
        public int ExemptCode {
            get;
            private set;
        }

        /// <summary>
        /// 0：相同 
        /// 1： 開倉
        /// 2：平倉 
        /// 3：未知 
        /// </summary>
        public static int SAME = 0;
        public static int OPEN = 1;
        public static int CLOSE = 2;
        public static int UNKNOWN = 3;


        /// <summary>
        /// 摘要輸出
        /// </summary>
        public override string ToString() {
            return string.Format(
                "[ConId:{0}, Ratio:{1}, Action:{2}, Exchange:{3}]",
                ConId, Ratio, Action, Exchange
            );
        }
    }
}
