/*
 * Plain settable data holder grouping a target, a string payload map, a type and a credential.
 */
namespace VisionExchangeApp.ViewModels
{
    public class SignInPageParam
    {
        public string Target { get; set; }
        public System.Collections.Generic.Dictionary<string, string> Payload { get; set; }
        public string Type { get; set; }
        public string Credential { get; set; }
    }
}
