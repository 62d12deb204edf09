namespace IBProxyServer
{
    /// <summary>
    /// Tick 種類, 數值即送上線路的 tickType, 不可重新編號
    /// </summary>
    public enum TickType
    {
        BID = 1,
        ASK = 2,
        LAST = 4,
        HIGH = 6,
        LOW = 7,
        VOLUME = 8,
        CLOSE = 9,
        OPEN = 14,
        LAST_TIMESTAMP = 45,
        RT_VOLUME = 48,
    }
}
