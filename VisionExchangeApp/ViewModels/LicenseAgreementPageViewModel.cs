/*
 * Backs the license agreement page with three commands. Two open material: the EULA as a page, and
 * the privacy policy web address through the platform service. The third, agreeing, stores license
 * version 3 in configuration and then makes the sign-in page the main page.
 */
using System;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Configuration;
using Reactive.Bindings;
using VisionExchangeApp.Models.Services.Platform;

namespace VisionExchangeApp.ViewModels
{
	public class LicenseAgreementPageViewModel
	{
		private readonly IConfigurationService _configurationService;
		private readonly INavigationService _navigationService;
        private readonly IPlatformService _platformService;

		public LicenseAgreementPageViewModel(IConfigurationService configurationService, INavigationService navigationService, IPlatformService platformService)
		{
			_configurationService = configurationService;
			_navigationService = navigationService;
            _platformService = platformService;

			OpenEulaCommand.Subscribe(OnOpenEula);
			OpenPrivacyPolicyCommand.Subscribe(OnOpenPrivacyPolicy);
			AgreeCommand.Subscribe(OnAgree);
		}

		public ReactiveCommand OpenEulaCommand { get; } = new ReactiveCommand();
		public ReactiveCommand OpenPrivacyPolicyCommand { get; } = new ReactiveCommand();
		public ReactiveCommand AgreeCommand { get; } = new ReactiveCommand();

		private void OnOpenPrivacyPolicy()
		{
            _platformService.OpenUrl("https://www.vendor.example/privacy-policy/");
		}

		private void OnOpenEula()
		{
            _navigationService.NavigateAsync("EulaPage", false);
		}
		private void OnAgree()
		{
			// The version is written before navigating, so it is already stored when the sign-in
			// page starts.
			_configurationService.Set("LicenseVersion", 3);
			_navigationService.NavigateAsync("SignInPage", true);
		}
	}
}
