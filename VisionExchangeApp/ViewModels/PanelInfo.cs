using Reactive.Bindings;

namespace VisionExchangeApp.ViewModels
{
    /// <summary>
    /// Information of a panel.
    /// </summary>
    public class PanelInfo
    {
        /// <summary>
        /// The panel ID.
        /// </summary>
        public ReactiveProperty<string> Id { get; set; } = new ReactiveProperty<string>("");
        /// <summary>
        /// The panel exists.
        /// </summary>
        public ReactiveProperty<bool> IsExist { get; set; } = new ReactiveProperty<bool>(false);
    }
}
