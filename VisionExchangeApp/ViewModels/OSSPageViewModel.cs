/*
 * An empty view model; its page binds no commands or state.
 */
namespace VisionExchangeApp.ViewModels
{
	public class OSSPageViewModel
	{
		public OSSPageViewModel()
		{
		}
	}
}
