/*
 * Starts device discovery asynchronously and exposes the discovered devices as a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VisionExchangeApp.Models.Services.Discover
{
    public interface IDiscoverService
    {
        List<DiscoveredDevice> DeviceList { get; }

        Task StartDiscoverTaskAsync();        
    }
}
