/*
 * Backs an expired-version page whose single command asks the platform service to open a fixed web
 * address.
 */
using System;
using VisionExchangeApp.Models.Services.Platform;
using Reactive.Bindings;

namespace VisionExchangeApp.ViewModels
{
	public class ExpirePageViewModel
	{
		private readonly IPlatformService _platformService;

		public ReactiveCommand OpenStoreCommand { get; } = new ReactiveCommand();

		public ExpirePageViewModel(IPlatformService platformService)
		{
			_platformService = platformService;

			OpenStoreCommand.Subscribe(OnOpenStore);
		}

		private void OnOpenStore()
		{
			_platformService.OpenUrl("https://www.vendor.example/veapp");
		}
	}
}
