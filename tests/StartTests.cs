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

            var log = Path.Combine(Phone.Root, "external/files/Logs", DateTime.Now.ToString("yyyy-MM-dd"), "Log.txt");
            Assert.Contains("NavigateAsync \"LicenseAgreementPage\"", File.ReadAllText(log));

            Phone.Start();
            Assert.True(Phone.IsMainPage<SignInPage>());
            Assert.DoesNotContain(Phone.Lines, l => l.Contains("LicenseAgreementPage"));
            Phone.Stop();
        }
    }
}
