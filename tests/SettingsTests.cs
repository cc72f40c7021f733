/*
 * Drives the app through its settings page and checks what those settings change. The first test
 * stores settings and confirms that they reshape the sign-in page and are not kept as plain text.
 * It then restarts the phone to see the settings read back, signs in to the RoomDevice and reads
 * the device's log to see the stored name and the user-token method used. The second test walks
 * from the licence page and from settings to the EULA and OSS pages, and to the outside links,
 * which it counts as view intents the phone prints.
 */
using Reactive.Bindings;
using VisionExchangeApp.ViewModels;
using VisionExchangeApp.Views.XF;
using Xunit;

namespace VisionExchangeApp.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one after another, which these need because each one
    /// starts and stops the same static Phone.
    /// </summary>
    [Collection("Phone")]
    public class SettingsTests
    {
        /// <summary>
        /// The device the app signs in to; its Lines are read to see what the app did there.
        /// </summary>
        readonly RoomDevice _device;

        public SettingsTests(RoomDevice device)
        {
            _device = device;
        }

        static void Tap(AsyncReactiveCommand command)
        {
            // Waits until the command is enabled so it is never executed while unavailable, then
            // runs it through Phone.Run and blocks until that finishes.
            Phone.Until(() => command.CanExecute());
            Phone.Run(() => command.Execute()).Wait();
        }

        [Fact]
        public void SettingsAreKeptEncryptedOverARestartAndSignInFollowsThem()
        {
            var signIn = SignInTests.StartAtSignIn();
            var settings = SignInTests.OpenSettings(signIn);
            Phone.Run(() =>
            {
                settings.DeviceName.Value = "Phone-A";
                // The chained assignment turns both domain login and user-token authentication on.
                settings.EnableDomainLogin.Value = settings.EnableUserTokenAuthentication.Value = true;
                settings.UserToken.Value = RoomDevice.UserToken;
                settings.EnableHardwareCodec.Value = false;
            }).Wait();
            // The sign-in page follows the settings at once: domain login is on, while auto-search
            // and passcode authentication are off.
            Assert.True(signIn.IsDomainLoginMode.Value && !signIn.IsEnableAutoSearch.Value && !signIn.IsPasscodeAuthentication.Value);
            // The device name must not appear when the stored config file is read as plain text.
            Assert.DoesNotContain("Phone-A", File.ReadAllText(Path.Combine(Phone.Root, "files", "config.dat")));
            Phone.Back();
            Phone.Stop();

            // Started without fresh, so the config file written above is kept and read back.
            Phone.Start();
            signIn = Phone.On<SignInPage, SignInPageViewModel>();
            Assert.True(signIn.IsDomainLoginMode.Value && !signIn.IsPasscodeAuthentication.Value);
            settings = SignInTests.OpenSettings(signIn);
            Assert.Equal(("Phone-A", true, true, RoomDevice.UserToken, false), (settings.DeviceName.Value, settings.EnableDomainLogin.Value,
                settings.EnableUserTokenAuthentication.Value, settings.UserToken.Value, settings.EnableHardwareCodec.Value));
            Phone.Back();
            Phone.Run(() => signIn.IPAddress.Value = "localhost").Wait();
            Tap(signIn.SignInCommand);
            Phone.Until(() => Phone.IsMainPage<MenuPage>(), what: "the menu");
            // The device's log shows that the sign-in carried the stored name and used the user
            // token rather than a passcode.
            Phone.Until(() => _device.Lines.Contains("signed in 'Phone-A' by user token"));
            Phone.Stop();
        }

        [Fact]
        public void LicenceAndSettingsOpenTheirPagesAndLinks()
        {
            Phone.Start(fresh: true);
            var licence = Phone.On<LicenseAgreementPage, LicenseAgreementPageViewModel>();
            Phone.Run(() => licence.OpenEulaCommand.Execute()).Wait();
            // Only the page type is checked here; the view model is not needed.
            Phone.On<EulaPage, object>();
            Phone.Back();
            Phone.On<LicenseAgreementPage, object>();
            Phone.Run(() => licence.OpenPrivacyPolicyCommand.Execute()).Wait();
            // Waits until the privacy-policy link from the licence page has been printed before
            // agreeing.
            Phone.UntilPrinted("privacy-policy/ }");
            Phone.Run(() => licence.AgreeCommand.Execute()).Wait();

            var signIn = Phone.On<SignInPage, SignInPageViewModel>();
            Tap(SignInTests.OpenSettings(signIn).NavigateOSSCommand);
            Phone.On<OSSPage, object>();
            Phone.Back();
            Tap(SignInTests.OpenSettings(signIn).NavigateEulaCommand);
            Phone.On<EulaPage, object>();
            Phone.Back();
            var settings = SignInTests.OpenSettings(signIn);
            Tap(settings.NavigateUserManualCommand);
            Tap(settings.NavigatePrivacyPolicyCommand);
            Tap(settings.NavigateAccesibilityConformityReportCommand);
            // Exactly four https view intents are expected: the privacy policy opened from the
            // licence page, plus the manual, privacy policy and accessibility report opened from
            // settings.
            Phone.Until(() => Phone.Lines.Count(l => l.StartsWith("[activity] start Intent { act=android.intent.action.VIEW dat=https://")) == 4);
            Assert.Contains(Phone.Lines, l => l.Contains("/manual/"));
            Assert.Contains(Phone.Lines, l => l.Contains("/accessibility/"));
            Phone.Stop();
        }
    }
}
