/*
 * Backs the disclaimer page. Its one command records disclaimer version 1 in configuration and
 * then makes the license agreement page the main page. The command is wired in the constructor, so
 * each tap writes the value and navigates again.
 */
using System;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Configuration;
using Reactive.Bindings;
using VisionExchangeApp.Models.Services.Platform;

namespace VisionExchangeApp.ViewModels
{
	public class DisclaimerPageViewModel
	{
        private readonly IConfigurationService _configurationService;
        private readonly INavigationService _navigationService;

        public DisclaimerPageViewModel(IConfigurationService configurationService, INavigationService navigationService)
		{
			_configurationService = configurationService;
			_navigationService = navigationService;

			AgreeCommand.Subscribe(OnAgree);
		}
            
        public ReactiveCommand AgreeCommand { get; } = new ReactiveCommand();

		private void OnAgree()
        {
            _configurationService.Set("DisclaimerVersion", 1);
            _navigationService.NavigateAsync("LicenseAgreementPage", true);
        }
	}
}
