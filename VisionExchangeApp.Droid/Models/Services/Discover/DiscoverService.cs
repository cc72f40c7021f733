/*
 * Finds devices on the local network that advertise the _vpmirror._tcp mDNS service and fills
 * DeviceList with their address and display name. The Wi-Fi multicast lock is held only while the
 * three lookups run.
 */
namespace VisionExchangeApp.Models.Services.Discover
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Net.Wifi;
    using Zeroconf;

    /// <summary>
    /// Discover Service: Platform specific.
    /// </summary>
    public class DiscoverService : IDiscoverService
    {
        /// <summary>
        /// Find VisionExchange Service.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the discovery.</returns>
        public async Task StartDiscoverTaskAsync()
        {
            // The Wi-Fi manager comes from the application context, so it does not depend on any
            // activity being alive.
            WifiManager wifiManager = (WifiManager)Android.App.Application.Context.ApplicationContext.GetSystemService(Context.WifiService);
            // On Android, incoming multicast packets can be filtered out unless a multicast lock
            // is held, and mDNS replies arrive by multicast.
            var multicastLock = wifiManager.CreateMulticastLock("Zeroconf lock");
            IReadOnlyList<IZeroconfHost> firstList;
            IReadOnlyList<IZeroconfHost> secondList;
            IReadOnlyList<IZeroconfHost> thirdList;
            try
            {
                // Each lookup waits 1.5 seconds, so holding the lock through all three lookups
                // takes about 4.5 seconds.
                multicastLock.Acquire();
                firstList = await ZeroconfResolver.ResolveAsync("_vpmirror._tcp.local.", TimeSpan.FromSeconds(1.5));
                secondList = await ZeroconfResolver.ResolveAsync("_vpmirror._tcp.local.", TimeSpan.FromSeconds(1.5));
                thirdList = await ZeroconfResolver.ResolveAsync("_vpmirror._tcp.local.", TimeSpan.FromSeconds(1.5));
            }
            finally
            {
                // Releasing in finally frees the lock even when a lookup throws, and the exception
                // still reaches the caller.
                multicastLock.Release();
            }

            // The three rounds are merged so that a host answering in any one round is kept, and
            // Union drops entries that IZeroconfHost's equality treats as the same.
            IReadOnlyList<IZeroconfHost> devices = firstList.Union(secondList).Union(thirdList).ToList();
            // Clearing only happens after every lookup has succeeded, so a failed discovery leaves
            // the previous list as it was. The same list object is refilled, so callers holding a
            // reference to it see the new results.
            this.DeviceList.Clear();
            foreach (IZeroconfHost device in devices)
            {
                this.DeviceList.Add(
                    new DiscoveredDevice
                    {
                        IPAddress = device.IPAddress,
                        DeviceName = device.DisplayName,
                    });
            }
        }

        /// <summary>
        /// Get Device List.
        /// </summary>
        public List<DiscoveredDevice> DeviceList { get; private set; } = new List<DiscoveredDevice>();
    }
}
