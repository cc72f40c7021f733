// Stand-in for the Zeroconf package's IZeroconfHost: a host that answered a query.
namespace Zeroconf
{
    /// <summary>
    /// A host that answered a query.
    /// </summary>
    public interface IZeroconfHost
    {
        /// <summary>
        /// The service instance's name (its first label).
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The instance's address, from the A record of its SRV target.
        /// </summary>
        string IPAddress { get; }
    }

    /// <summary>
    /// Compares by value, so that Union drops a host seen by several queries.
    /// </summary>
    internal sealed record ZeroconfHost(string DisplayName, string IPAddress) : IZeroconfHost;
}
