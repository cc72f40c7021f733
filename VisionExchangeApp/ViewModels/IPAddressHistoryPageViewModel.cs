/*
 * Shows the stored login history so the user can pick a past address. Each navigation to the page
 * reloads the list from configuration with the newest entry first, and closing the modal page
 * returns either the chosen entry's IP address or nothing on cancel.
 */
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Configuration;

namespace VisionExchangeApp.ViewModels
{
    public class IPAddressHistoryPageViewModel : INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly IConfigurationService _configurationService;

        public ReactiveCollection<LoginData> LoginDataList { get; } = new ReactiveCollection<LoginData>();
        public ReactiveCommand SelectedCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CanceledCommand { get; } = new ReactiveCommand();

        public IPAddressHistoryPageViewModel(INavigationService navigationService,
                                                IConfigurationService configurationService)
        {
            _navigationService = navigationService;
            _configurationService = configurationService;

            // The command parameter is cast to LoginData, so it must be bound to a LoginData item.
            SelectedCommand.Subscribe(e => OnSelected((LoginData)e));
            CanceledCommand.Subscribe(OnCanceled);
        }

        private void UpdateList()
        {
            // Items are removed one at a time from the front until the bound collection is empty,
            // and then the stored list is added again.
            while (LoginDataList.Count > 0)
            {
                LoginDataList.RemoveAt(0);
            }
            var loginHistory = _configurationService.Get<List<LoginData>>("LoginHistory");
            if (loginHistory != null)
            {
                // Reversed so the last stored entry shows at the top: a stored order of A, B, C is
                // listed as C, B, A.
                loginHistory.Reverse();
                foreach (var loginData in loginHistory)
                {
                    LoginDataList.Add(loginData);
                }
            }
        }

        public void NavigateTo(object param)
        {
            UpdateList();
        }

        public void NavigateFrom()
        {
        }

        private void OnSelected(LoginData data)
        {
            _navigationService.PopModalPage(data.IPAddress);
        }

        public void OnCanceled()
        {
            _navigationService.PopModalPage();
        }
    }
}
