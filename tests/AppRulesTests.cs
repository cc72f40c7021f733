using VisionExchangeApp.Views.XF;
using Xunit;

namespace VisionExchangeApp.Tests
{
    /// <summary>
    /// Rules of the app's own code that the sign-in link and the mirroring session rest on.
    /// </summary>
    public class AppRulesTests
    {
        [Fact]
        public void LinkQueryIsDecodedAndBareKeysAreKept()
        {
            var query = App.ParseQueryString("?loginType=passcode&loginTarget=127.0.0.1&&loginCredential=a%20b%26c&flag&=&x=");

            Assert.Equal("passcode", query["loginType"]);
            Assert.Equal("127.0.0.1", query["loginTarget"]);
            Assert.Equal("a b&c", query["loginCredential"]);
            Assert.Equal("", query["flag"]);
            Assert.Equal("", query["x"]);
            Assert.Equal(5, query.Count);
        }
    }
}
