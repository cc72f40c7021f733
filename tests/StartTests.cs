/*
 * Checks the first-start flow and a resource that depends on the culture. The first test agrees to
 * the licence once and confirms from today's log file that the licence page was shown. It then
 * restarts and expects the sign-in page straight away. The second test starts under a Simplified
 * Chinese culture and reads the default font resource.
 */
using VisionExchangeApp.ViewModels;
using VisionExchangeApp.Views.XF;
using Xunit;

namespace VisionExchangeApp.Tests
{
    [Collection("Phone")]
    public class StartTests
    {
        [Fact]
        public async Task FirstStartAsksForTheLicenceOnceThenOpensSignIn()
        {
            Phone.Start(fresh: true);
            var licence = Phone.On<LicenseAgreementPage, LicenseAgreementPageViewModel>();
            await Phone.Run(() => licence.AgreeCommand.Execute());
            Phone.Until(() => Phone.IsMainPage<SignInPage>(), what: "sign-in as main page");
            Phone.Stop();

            // Today's dated log file under the app's external files.
            var log = Path.Combine(Phone.Root, "external/files/Logs", DateTime.Now.ToString("yyyy-MM-dd"), "Log.txt");
            Assert.Contains("NavigateAsync \"LicenseAgreementPage\"", File.ReadAllText(log));

            Phone.Start();
            Assert.True(Phone.IsMainPage<SignInPage>());
            // The second start must print nothing about the licence page.
            Assert.DoesNotContain(Phone.Lines, l => l.Contains("LicenseAgreementPage"));
            Phone.Stop();
        }

        [Fact]
        public void APhoneInSimplifiedChineseGetsTheChineseFont()
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("zh-CN");
            try
            {
                Phone.Start();
                var font = Phone.Run(() => Xamarin.Forms.Application.Current.Resources["DefaultRegularFont"]).Result;
                Phone.Stop();
                Assert.Equal("DFHEI5-V-SONY.ttf#DFHeiW5-A-V-SONY", font);
            }
            finally
            {
                // Reset in finally, so later tests run under the usual culture even when an assert
                // fails.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }
    }
}
