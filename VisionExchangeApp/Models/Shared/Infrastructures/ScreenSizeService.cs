namespace VisionExchangeApp.Models.Shared.Infrastructures
{
    using VisionExchangeApp.Models.Services.Screen;

    /// <summary>
    /// Stub ScreenSizeService.
    /// Definition is in platform specific library.
    /// </summary>
    public class ScreenSizeService : IScreenSizeService
    {
        /// <inheritdoc/>
        public double GetScreenHeight { get; } = double.NaN;

        /// <inheritdoc/>
        public double GetScreenWidth { get; } = double.NaN;
    }
}
