/*
 * Looks up a localized string by key from this assembly's embedded resources in the current
 * culture, building a new ResourceManager per call; a null key yields an empty string.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace VisionExchangeApp.Services
{
	public class ResourceService : IResourceService
	{
        const string ResourceId = "VisionExchangeApp.Properties.Resources";
		
		public string GetString(string key)
		{
			if (key != null)
            {
                var resourceManager = new ResourceManager(ResourceId, typeof(ResourceService).GetTypeInfo().Assembly);
                return resourceManager.GetString(key, CultureInfo.CurrentCulture);
			}
			return "";

		}
	}
}
