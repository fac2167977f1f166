namespace DalraRex
{
    /// <summary>
    /// A bundle's availability: the cloud's offline/online states, and the service's own
    /// Available/Unavailable for its local copy (Unknown until the first check).
    /// </summary>
    public enum BundleAvailableStatus
    {
        Unknown,
        Available,
        Unavailable,
        AvailableOffline,
        AvailableOnline,
        NotAvailable
    }
}
