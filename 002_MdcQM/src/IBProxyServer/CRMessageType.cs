/*
 * Gives names to the numeric ids of the client messages this proxy recognizes. Each number must
 * equal the id on the wire, so members can be added but must not be renumbered.
 */
namespace IBProxyServer
{
    /// <summary>
    /// 客戶端送來的訊息編號 (TWS API EClient 送出的 message id)
    /// </summary>
    public enum CRMessageType
    {
        NotValid = -1,
        RequestMarketData = 1,
        CancelMarketData = 2,
        RequestOpenOrders = 5,
        RequestAccountData = 6,
        RequestExecutions = 7,
        RequestIds = 8,
        RequestContractData = 9,
        RequestMarketDepth = 10,
        CancelMarketDepth = 11,
        RequestAutoOpenOrders = 15,
        RequestAllOpenOrders = 16,
        RequestManagedAccounts = 17,
        RequestHistoricalData = 20,
        RequestCurrentTime = 49,
        RequestMarketDataType = 59,
        StartApi = 71,
        ReqHistoricalTicks = 96,
    }
}
