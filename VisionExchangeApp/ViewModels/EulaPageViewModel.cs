/*
 * Declares a view model with no state or behavior beyond an empty constructor.
 */
namespace VisionExchangeApp.ViewModels
{
    public class EulaPageViewModel
    {
        public EulaPageViewModel()
        {
        }
    }
}
