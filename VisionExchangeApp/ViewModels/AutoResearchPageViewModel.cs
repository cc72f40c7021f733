/*
 * Backs a modal list of discovered devices. Arriving on the page starts a discovery run and fills
 * the list. Choosing a device closes the modal and passes that device's IP address as the
 * parameter. Cancelling closes it with null, so the page underneath can tell the two outcomes
 * apart.
 */
using System;
using System.Text;
using VisionExchangeApp.Models.Services.Discover;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Configuration;
using Reactive.Bindings;

namespace VisionExchangeApp.ViewModels
{
    public class AutoResearchPageViewModel : INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly IDiscoverService _discoverService;
        private readonly IDialogService _dialogService;
        private readonly IResourceService _resourceService;
        public ReactiveCommand SelectedCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CanceledCommand { get; } = new ReactiveCommand();

        public ReactiveCollection<DiscoveredDevice> DiscoverDeviceList { get; } = new ReactiveCollection<DiscoveredDevice>();

        public AutoResearchPageViewModel(INavigationService navigationService, IDiscoverService discoverService, IDialogService dialogService, IResourceService resourceService)
        {
            _navigationService = navigationService;
            _discoverService = discoverService;
            _dialogService = dialogService;
            _resourceService = resourceService;

            SelectedCommand.Subscribe((e) => { OnSelected((DiscoveredDevice)e); });
            CanceledCommand.Subscribe(OnCanceled);
        }

        /// <summary>
        /// Declared async void, so NavigateTo returns at once while discovery keeps running.
        /// </summary>
        private async void UpdateList()
        {
            // The loading dialog stays up through the clear, the awaited discovery and the copy,
            // and it closes when the using block ends.
            using (_dialogService.ShowLoading(_resourceService.GetString("LabelLoading")))
            {
                // Cleared first, so a repeat visit does not keep entries from an earlier run.
                DiscoverDeviceList.Clear();
                await _discoverService.StartDiscoverTaskAsync();

                var deviceList = _discoverService.DeviceList;
                if (deviceList != null)
                {
                    deviceList.Reverse();
                    foreach (DiscoveredDevice device in deviceList)
                    {
                        DiscoverDeviceList.Add(device);
                    }
                }
            }
            return;
        }

        private void OnSelected(DiscoveredDevice device)
        {
            // Only the IP address goes back to the page that pushed the modal, not the whole
            // device.
            _navigationService.PopModalPage(device.IPAddress);
        }

        public void OnCanceled()
        {
            _navigationService.PopModalPage(null);
        }
        public void NavigateTo(object param)
        {
            UpdateList();
        }

        public void NavigateFrom()
        {
        }
    }
}
