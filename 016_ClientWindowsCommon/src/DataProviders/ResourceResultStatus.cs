namespace Client.Windows.Common.DataProviders
{
    public enum ResourceResultStatus
    {
        Ok,
        NotFound,
        Moved,
        NetError,
        UnknownError,
        AccessDenied
    }

    /// <summary>
    /// Put under "code" in the properties of a NetError result.
    /// </summary>
    public enum ResourceResultStatusErrorCode
    {
        NoInternet,
        Unknown
    }
}
