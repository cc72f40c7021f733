/*
 * Provides the steps other tests reuse to reach the sign-in page, sign in and open settings, and
 * checks which menu buttons a sign-in grants. StartAtSignIn begins from a fresh install and agrees
 * to the licence. SignIn fills in the address and the device's passcode, and OpenSettings opens
 * settings from the sign-in page. Each step waits for its page before returning that page's view
 * model.
 */
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.ViewModels;
using VisionExchangeApp.Views.XF;
using Xunit;

namespace VisionExchangeApp.Tests
{
    [Collection("Phone")]
    public class SignInTests
    {
        readonly RoomDevice _device;

        public SignInTests(RoomDevice device)
        {
            _device = device;
        }

        /// <summary>A first start with the licence agreed: the sign-in page as the main page.</summary>
        public static SignInPageViewModel StartAtSignIn()
        {
            // A fresh start, so the licence page always comes first.
            Phone.Start(fresh: true);
            var licence = Phone.On<LicenseAgreementPage, LicenseAgreementPageViewModel>();
            Phone.Run(() => licence.AgreeCommand.Execute()).Wait();
            Phone.Until(() => Phone.IsMainPage<SignInPage>());
            return Phone.On<SignInPage, SignInPageViewModel>();
        }

        public static MenuPageViewModel SignIn(SignInPageViewModel signIn, string address = "127.0.0.1")
        {
            // The command must be enabled before the fields are filled and it is run.
            Phone.Until(() => signIn.SignInCommand.CanExecute(), what: "sign-in enabled");
            Phone.Run(() =>
            {
                // Address and passcode are set in the same call just before executing, so the
                // command sees both.
                signIn.IPAddress.Value = address;
                signIn.Passcode.Value = RoomDevice.Passcode;
                signIn.SignInCommand.Execute();
            }).Wait();
            Phone.Until(() => Phone.IsMainPage<MenuPage>(), what: "the menu");
            return Phone.On<MenuPage, MenuPageViewModel>();
        }

        public static SettingPageViewModel OpenSettings(SignInPageViewModel signIn)
        {
            Phone.Until(() => signIn.SettingCommand.CanExecute(), what: "settings enabled");
            Phone.Tap(() => signIn.SettingCommand.Execute());
            return Phone.On<SettingPage, SettingPageViewModel>();
        }

        [Fact]
        public void PasscodeSignInOpensTheMenuWithTheGrantedButtons()
        {
            var menu = SignIn(StartAtSignIn());

            Phone.Until(() => menu.StateInformation.Value != null);
            // The state line ends with "@" and the device name.
            Assert.EndsWith("@" + RoomDevice.Name, menu.StateInformation.Value);
            Assert.True(menu.CanMirroring.Value);
            Assert.True(menu.CanControl.Value);
            Assert.True(menu.CanDownload.Value);
            Phone.Stop();
        }

        [Fact]
        public void ADeviceBelow1_2GrantingControlOnlyShowsControlAndDownload()
        {
            // A second device on port 19445 that grants only Control and reports version 1.1.
            using (new RoomDevice("--urls=https://127.0.0.1:19445", "--Mdns=false", "--Permissions=Control", "--SoftwareVersion=1.1"))
            {
                var signIn = StartAtSignIn();
                ((IVisionExchangeService)Xamarin.Forms.Application.Current.Resources["VisionExchangeService"]).Port = 19445;
                var menu = SignIn(signIn);

                // Mirroring is hidden for this device, while download still shows even though only
                // Control was granted.
                Assert.False(menu.CanMirroring.Value);
                Assert.True(menu.CanControl.Value);
                Assert.True(menu.CanDownload.Value);
                Phone.Stop();
            }
        }
    }
}
