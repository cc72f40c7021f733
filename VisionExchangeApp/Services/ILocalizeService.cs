/*
 * Declares a contract that returns the CultureInfo the app currently uses.
 */
using System.Globalization;
using Reactive.Bindings;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace VisionExchangeApp.Services
{
	public interface ILocalizeService
	{
		CultureInfo GetCurrentCultureInfo();
	}
}
