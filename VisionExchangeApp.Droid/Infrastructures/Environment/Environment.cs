using VisionExchangeApp.Models.Infrastructures.Environment;

namespace VisionExchangeApp.Infrastructures.Environment
{
    /// <summary>
    /// The name of the user the app runs as.
    /// </summary>
    public class Environment : IEnvironment
    {
        public string UserName => System.Environment.UserName;
    }
}
