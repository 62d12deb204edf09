namespace NDde.Foundation.Advanced.Monitor
{
    /// <summary>
    /// What happened to a DDEML string in a DdemlStringActivityEventArgs: it was created.
    /// </summary>
    internal enum DdemlStringActivityType
    {
        Create
    }
}
