namespace NDde.Foundation.Advanced.Monitor
{
    /// <summary>
    /// What happened to a DDEML string in a DdemlStringActivityEventArgs. Written here from that
    /// class, the only user in this repo: it names Create and nothing else.
    /// </summary>
    internal enum DdemlStringActivityType
    {
        Create
    }
}
