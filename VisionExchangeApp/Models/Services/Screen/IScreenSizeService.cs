/*
 * Read-only screen height and width as doubles.
 */
namespace VisionExchangeApp.Models.Services.Screen
{
    public interface IScreenSizeService
    {
        double GetScreenHeight { get; }
        double GetScreenWidth { get; }
    }
}
