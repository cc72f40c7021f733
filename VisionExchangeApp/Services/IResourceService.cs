/*
 * Declares string lookup by key; the view models use it for dialog labels and messages.
 */
namespace VisionExchangeApp.Services
{
	public interface IResourceService
	{
		string GetString(string key);
	}
}
