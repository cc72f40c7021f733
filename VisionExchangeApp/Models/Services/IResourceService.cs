/*
 * Returns the string stored under a given key.
 */
namespace VisionExchangeApp.Models.Services
{
    public interface IResourceService
    {
        string GetString(string key);
    }
}
