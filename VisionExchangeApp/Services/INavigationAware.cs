/*
 * Lets a view model react when navigation enters its page, with a parameter, and when navigation
 * leaves it.
 */
namespace VisionExchangeApp.Services
{
	public interface INavigationAware
	{
		void NavigateTo(object param);
		void NavigateFrom();
	}
}
