/*
 * Checks how a session begins and ends from the phone's side, using the device's log and the
 * phone's printed lines as evidence. Helpers resolve app services from the Autofac container of
 * the running App, count printed lines, and drive the Android activity lifecycle through
 * Instrumentation on the app thread. Device hooks and static Android switches are restored in
 * finally blocks, so later tests in the collection see the default setup.
 */
using Android.App;
using Autofac;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.ViewModels;
using VisionExchangeApp.Views.XF;
using VisionExchangeApp.Views.XF.Droid;
using Xunit;

namespace VisionExchangeApp.Tests
{
    /// <summary>The session's ways in and out: errors, user token, history, links, sign-out, the device, back and power save.</summary>
    [Collection("Phone")]
    public class SessionTests
    {
        readonly RoomDevice _device;

        public SessionTests(RoomDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Resolves from the running App's container, so it works only once the app has started.
        /// </summary>
        static T Resolve<T>() => ((App)Xamarin.Forms.Application.Current).Container.Resolve<T>();

        /// <summary>
        /// Looks up localized text the same way the app does, so checks compare against the exact
        /// dialog text it prints.
        /// </summary>
        static string Text(string key) => Resolve<IResourceService>().GetString(key);

        /// <summary>
        /// Counts every printed line containing the text, so a wait can require a second occurrence
        /// and an assertion can require exactly one.
        /// </summary>
        static int Count(string text) => Phone.Lines.Count(l => l.Contains(text));

        /// <summary>Waits until the sign-in page takes taps again, then taps its sign-in button.</summary>
        static void TapSignIn(SignInPageViewModel signIn, string address)
        {
            Phone.Until(() => signIn.SignInCommand.CanExecute(), what: "sign-in enabled");
            Phone.Tap(() => { signIn.IPAddress.Value = address; signIn.SignInCommand.Execute(); });
        }

        /// <summary>
        /// Runs the steps in order within one tap on the app thread, each with a new
        /// Instrumentation acting on the host activity.
        /// </summary>
        static void Lifecycle(params Action<Instrumentation, Activity>[] steps) =>
            Phone.Tap(() => Array.ForEach(steps, s => s(new Instrumentation(), Host.Program.Activity)));

        /// <summary>
        /// Pause then stop, the order Android uses when an activity leaves the screen; ToForeground
        /// follows it with start then resume.
        /// </summary>
        static void ToBackground() => Lifecycle((i, a) => i.CallActivityOnPause(a), (i, a) => i.CallActivityOnStop(a));

        static void ToForeground() => Lifecycle((i, a) => i.CallActivityOnStart(a), (i, a) => i.CallActivityOnResume(a));

        static SignInPageViewModel SignOut(MenuPageViewModel menu)
        {
            Phone.Until(() => menu.SignOutCommand.CanExecute(), what: "sign-out enabled");
            Phone.Tap(() => menu.SignOutCommand.Execute());
            Phone.Until(() => Phone.IsMainPage<SignInPage>(), what: "sign-in as main page");
            return Phone.On<SignInPage, SignInPageViewModel>();
        }

        [Fact]
        public void SignInErrorsShowTheirLabelsAndADeadPortFallsBack()
        {
            var signIn = SignInTests.StartAtSignIn();
            // A wrong passcode must show only the passcode label, and an empty address only the
            // general error label.
            Phone.Tap(() => signIn.Passcode.Value = "0000");
            TapSignIn(signIn, "127.0.0.1");
            Phone.Until(() => signIn.ErrorState.Value == SignInErrorState.InvalidPasscode, what: "passcode error");
            Assert.True(signIn.passCodeErrorLabelVisible.Value);
            Assert.False(signIn.errorLabelVisible.Value);

            TapSignIn(signIn, "");
            Phone.Until(() => signIn.ErrorState.Value == SignInErrorState.InvalidIPAddress, what: "address error");
            Assert.True(signIn.errorLabelVisible.Value);
            Assert.False(signIn.passCodeErrorLabelVisible.Value);

            var service = Resolve<IVisionExchangeService>();
            // Sign-in still succeeds from this port, and the service is then left on port 19443.
            service.Port = 19444; // nothing answers there
            SignInTests.SignIn(signIn);
            Assert.Equal(19443u, service.Port);
            Phone.Stop();
        }

        [Fact]
        public void UserTokenSignInTakesTheTokenFromSettings()
        {
            var signIn = SignInTests.StartAtSignIn();
            var settings = SignInTests.OpenSettings(signIn);
            Phone.Tap(() => settings.EnableUserTokenAuthentication.Value = true);
            Phone.Back();
            Phone.On<SignInPage, SignInPageViewModel>();
            // With user-token authentication on, the page leaves passcode mode, and with no token
            // set yet the sign-in fails with InvalidUserToken.
            Assert.False(signIn.IsPasscodeAuthentication.Value);
            TapSignIn(signIn, "127.0.0.1");
            Phone.Until(() => signIn.ErrorState.Value == SignInErrorState.InvalidUserToken, what: "token error");
            Assert.True(signIn.errorLabelVisible.Value);

            settings = SignInTests.OpenSettings(signIn);
            // Once the token is set in settings, the same sign-in reaches the menu and the device
            // logs a sign-in by user token.
            Phone.Tap(() => settings.UserToken.Value = RoomDevice.UserToken);
            Phone.Back();
            TapSignIn(signIn, "127.0.0.1");
            Phone.Until(() => Phone.IsMainPage<MenuPage>(), what: "the menu");
            Assert.Contains(_device.Lines, l => l.Contains("by user token"));
            Phone.Stop();
        }

        [Fact]
        public void HistoryListsSignInsNewestFirstAndFillsThePickedAddress()
        {
            var signIn = SignOut(SignInTests.SignIn(SignInTests.StartAtSignIn()));
            var settings = SignInTests.OpenSettings(signIn);
            Phone.Tap(() => settings.EnableDomainLogin.Value = true);
            Phone.Back();
            signIn = SignOut(SignInTests.SignIn(Phone.On<SignInPage, SignInPageViewModel>(), "localhost"));

            Phone.Until(() => signIn.SelectHistoryCommand.CanExecute());
            Phone.Tap(() => signIn.SelectHistoryCommand.Execute());
            var history = Phone.On<IPAddressHistoryPage, IPAddressHistoryPageViewModel>();
            Phone.Until(() => history.LoginDataList.Count == 2, what: "two entries");
            Assert.Equal(new[] { "localhost", "127.0.0.1" }, history.LoginDataList.Select(d => d.IPAddress));
            Phone.Tap(() => history.SelectedCommand.Execute(history.LoginDataList[1]));
            signIn = Phone.On<SignInPage, SignInPageViewModel>();
            Phone.Until(() => signIn.IPAddress.Value == "127.0.0.1", what: "the picked address");
            Phone.Stop();
        }

        [Fact]
        public void VeappLinkSignsInWhileRunningAndAtStart()
        {
            // The link host is read from MainActivity's intent filter, so the link matches the
            // host the activity is registered for.
            var filter = (IntentFilterAttribute)typeof(MainActivity).GetCustomAttributes(typeof(IntentFilterAttribute), false)[0];
            var link = $"veapp://{filter.DataHost}?loginType=passcode&loginTarget=127.0.0.1&loginCredential={RoomDevice.Passcode}";
            SignInTests.StartAtSignIn();
            for (var i = 1; i <= 2; i++) // from the sign-in page, then while signed in
            {
                Phone.Tap(() => new Instrumentation().CallActivityOnNewIntent(Host.Program.Activity,
                    new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(link))));
                // The i-th link makes the i-th service start. The second link, sent while signed
                // in, also stops the running session, so the stop count below is exactly one.
                Phone.Until(() => Count("[service] start") == i && Phone.IsMainPage<MenuPage>(), what: "the menu by the running link");
            }
            Assert.Equal(1, Count("[service] stop"));
            Phone.Stop();

            // A cold start with the same link must then reach the menu directly.
            Phone.Start(false, link);
            Phone.Until(() => Phone.IsMainPage<MenuPage>(), what: "the menu by the start link");
            Phone.Stop();
        }

        [Fact]
        public void SignOutConfirmsEndsTheSessionAndStopsTheService()
        {
            var menu = SignInTests.SignIn(SignInTests.StartAtSignIn());
            Phone.UntilPrinted("[service] start");
            var deletes = _device.Lines.Count(l => l == "DELETE /api/v1/rest/users 200");
            // The first confirm is answered no, so half a second later the menu must still be
            // shown. The confirm inside SignOut goes through, giving two confirms in all.
            Acr.UserDialogs.UserDialogs.ConfirmAnswers.Enqueue(false);
            Phone.Tap(() => menu.SignOutCommand.Execute());
            Phone.UntilPrinted("[dialog] confirm");
            Thread.Sleep(500);
            Assert.True(Phone.IsMainPage<MenuPage>());

            var signIn = SignOut(menu);
            Assert.Equal(2, Count("[dialog] confirm"));
            Phone.UntilPrinted("[service] stop");
            // The device must log exactly one more successful DELETE of users, and signing in
            // again starts the service a second time.
            Phone.Until(() => _device.Lines.Count(l => l == "DELETE /api/v1/rest/users 200") == deletes + 1, what: "DELETE users");
            SignInTests.SignIn(signIn);
            Phone.Until(() => Count("[service] start") == 2, what: "the service again");
            Phone.Stop();
        }

        [Fact]
        public void DeviceEndingTheMeetingReturnsToSignInWithADialogThatWaitsForResume()
        {
            SignInTests.SignIn(SignInTests.StartAtSignIn());
            var closed = Text("TextBlockSessionClosed");
            try
            {
                // When the device ends the meeting, the app returns to sign-in and prints the
                // session-closed text; start-meeting restores the meeting for the next part.
                _device.Hook("end-meeting");
                Phone.Until(() => Phone.IsMainPage<SignInPage>(), what: "sign-in after the meeting ended");
                Phone.UntilPrinted(closed);
                _device.Hook("start-meeting");

                SignInTests.SignIn(Phone.On<SignInPage, SignInPageViewModel>());
                // In the background the app still returns to sign-in, but the dialog is held. The
                // count stays at 1 after half a second and reaches 2 only once the activity
                // resumes.
                ToBackground();
                _device.Hook("end-meeting");
                Phone.Until(() => Phone.IsMainPage<SignInPage>(), what: "sign-in while paused");
                Thread.Sleep(500);
                Assert.Equal(1, Count(closed));
                ToForeground();
                Phone.Until(() => Count(closed) == 2, what: "the dialog on resume");
            }
            finally
            {
                // Restored even if a wait fails, so later tests find a running meeting.
                _device.Hook("start-meeting");
            }
            Phone.Stop();
        }

        [Fact]
        public void BackSendsTheAppAwayAndPowerSaveSignsOutOnStopOnce()
        {
            var signIn = SignInTests.StartAtSignIn();
            // Back on the sign-in page must log moving the task to the back.
            Phone.Back();
            Phone.UntilPrinted("[activity] move task to back");
            ToForeground();
            SignInTests.SignIn(signIn);
            var message = Text("TextPowerSavedSessionClosed");
            // With power save on, Back on the menu also moves the task away, and the app signs out
            // with the power-save message.
            Android.OS.PowerManager.PowerSaveMode = true;
            try
            {
                Phone.Back();
                Phone.Until(() => Count("[activity] move task to back") == 2, what: "back on the menu");
                Phone.Until(() => Phone.IsMainPage<SignInPage>(), what: "signed out");
                Phone.UntilPrinted(message);
                // Returning to the foreground afterwards must not show the message again, so the
                // count stays at one.
                ToForeground();
                Thread.Sleep(500);
                Assert.Equal(1, Count(message));
            }
            finally
            {
                // Reset so later tests run with power save off.
                Android.OS.PowerManager.PowerSaveMode = false;
            }
            Phone.Stop();
        }
    }
}
