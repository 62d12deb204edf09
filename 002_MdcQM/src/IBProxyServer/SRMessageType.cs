/*
 * Names the numeric ids of the messages this proxy sends. Some numbers, such as 49 and 96, also
 * appear in CRMessageType; keeping them in a separate enum stops the overlap from clashing.
 */
namespace IBProxyServer
{
    /// <summary>
    /// 伺服端送出的訊息編號 (TWS API EDecoder 讀取的 message id)
    /// </summary>
    public enum SRMessageType
    {
        TickPrice = 1,
        TickSize = 2,
        NextValidId = 9,
        ContractData = 10,
        MarketDepth = 12,
        ManagedAccounts = 15,
        HistoricalData = 17,
        TickString = 46,
        CurrentTime = 49,
        ContractDataEnd = 52,
        TickSnapshotEnd = 57,
        MarketDataType = 58,
        HistoricalTick = 96,
    }
}
