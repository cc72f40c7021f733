namespace VisionExchangeApp.Services
{
    /// <summary>
    /// Marks a page on which back sends the app to the background instead of closing the page.
    /// </summary>
    public interface IPreventBackPress
    {
    }
}
