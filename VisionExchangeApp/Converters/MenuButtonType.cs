/*
 * Lists the kinds of menu button; None is the default zero value.
 */
namespace VisionExchangeApp.Converters
{
    public enum MenuButtonType
    {
        None,
        Basic,
        Meeting,
        ShutDown,
        VC,
        VCEdit
    }
}
