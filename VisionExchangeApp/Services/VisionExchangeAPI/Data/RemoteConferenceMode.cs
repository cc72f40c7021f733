/*
 * None is 0 and the default; Auto is last, at 4.
 */
namespace VisionExchangeApp.Services.VisionExchangeAPI.Data
{
    public enum RemoteConferenceMode : int
    {
        None = 0,
        H323,
        SkypeForBusiness,
        VideoConference,
        Auto
    }
}
