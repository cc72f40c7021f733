/*
 * Exposes a read-only user name string.
 */
namespace VisionExchangeApp.Models.Infrastructures.Environment
{
    public interface IEnvironment
    {
        string UserName { get; }        
    }
}
