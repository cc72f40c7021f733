/*
 * Drives screen mirroring from the mirroring page and checks both the phone's service states and
 * what the device reports about the session. MirroringOn signs in, records every StateChanged,
 * switches mirroring on and stores the session id. Session, Frames, Size and Closed use that id to
 * find this start's entries in the device state and log. The tests cover frame rate and switching
 * off, panel placement and sign-out, the software codec, port 443, a screen size change and a
 * refused screen capture.
 */
using System.Text.Json.Nodes;
using VisionExchangeApp.Infrastructures.Codec;
using VisionExchangeApp.Models.Services.Mirroring;
using VisionExchangeApp.ViewModels;
using VisionExchangeApp.Views.XF;
using Xunit;
using static VisionExchangeApp.Models.Services.Mirroring.ScreenMirroringServiceState;

namespace VisionExchangeApp.Tests
{
    /// <summary>
    /// Mirroring from the mirroring page: the app's encoder, RTP module and mirroring WebSocket
    /// against the device stand-in.
    /// </summary>
    [Collection("Phone")]
    public class MirroringTests
    {
        readonly RoomDevice _device;
        /// <summary>
        /// States in the order StateChanged reported them; entries are added under a lock while the
        /// test thread also reads the list.
        /// </summary>
        readonly List<ScreenMirroringServiceState> _states = new List<ScreenMirroringServiceState>();
        string _id;

        public MirroringTests(RoomDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Fetched from the application resources on the app thread through Phone.Run each time it
        /// is read.
        /// </summary>
        static IScreenMirroringService Service => Phone.Run(() => (IScreenMirroringService)Xamarin.Forms.Application.Current.Resources["MirroringService"]).Result;

        /// <summary>This start's session on the device (an earlier app's may still be closing).</summary>
        JsonNode Session => _device.State["Sessions"].AsArray().SingleOrDefault(s => (string)s["SessionId"] == _id);

        /// <summary>
        /// The frame count the device reports for this session, or 0 while the session is missing,
        /// so a wait on Frames &gt; 0 also waits for the session to appear.
        /// </summary>
        long Frames => (long?)Session?["Frames"] ?? 0;

        /// <summary>Signs in, opens the mirroring page and switches mirroring on.</summary>
        MirroringPageViewModel MirroringOn(SignInPageViewModel signIn = null, string address = "127.0.0.1")
        {
            var menu = SignInTests.SignIn(signIn ?? SignInTests.StartAtSignIn(), address);
            var service = Service;
            // The handler records service.State at the moment it runs, not a value from the event
            // arguments.
            service.StateChanged += (s, e) => { lock (_states) _states.Add(service.State); };
            Phone.Tap(() => menu.NavigateMirroringCommand.Execute("MirroringPage"));
            var page = Phone.On<MirroringPage, MirroringPageViewModel>();
            Phone.Tap(() => page.IsMirroring.Value = true);
            // Stopped alone cannot end the wait, because the service is already Stopped before the
            // tap. A recorded Stopped marks a start that ended, such as a refused capture.
            Phone.Until(() => service.State != Starting && service.State != Stopped || _states.Contains(Stopped), what: "mirroring started");
            _id = service.GetSessionId();
            return page;
        }


        /// <summary>
        /// Matches the device's log line for a close request that names this session.
        /// </summary>
        bool Closed(string deviceLine) => deviceLine.StartsWith("mirroring request close") && deviceLine.Contains(_id);

        /// <summary>
        /// False while there is no session, because the null-conditional reads then give null.
        /// </summary>
        bool Size(int width, int height) => (int?)Session?["Width"] == width && (int?)Session?["Height"] == height;

        [Fact]
        public void MirroringOnSendsFramesAtTheEncoderRateAndOffClosesTheSession()
        {
            var page = MirroringOn();
            Phone.Until(() => Frames > 0, what: "frames");
            var first = Frames;
            Thread.Sleep(2000);
            // Frames counted over two seconds, halved: for example, 60 new frames give 30 per
            // second, inside the 20 to 36 range asserted below.
            var rate = (Frames - first) / 2.0;

            // Exactly Starting then Started, so the start neither stopped nor repeated.
            Assert.Equal(new[] { Starting, Started }, _states);
            Assert.True(page.IsMirroring.Value);
            Assert.InRange(rate, 20, 36);
            Phone.Until(() => page._mainScreen.IsExist.Value && page._subScreen.IsExist.Value, what: "panels");
            Phone.Until(() => _device.Lines.Any(l => l.StartsWith($"rtp session {_id}:")), what: "rtp log");

            Phone.Tap(() => page.IsMirroring.Value = false);
            Phone.Until(() => Service.State == Stopped, what: "stopped");
            // After switching off, the device no longer lists the session and has logged its
            // close, and the state list has gained Stopping then Stopped.
            Assert.Null(Session);
            Assert.Contains(_device.Lines, Closed);
            Assert.Equal(new[] { Starting, Started, Stopping, Stopped }, _states);
            Phone.Stop();
        }

        [Fact]
        public void EitherPanelShowsTheMirroringInMainViewOrFullScreenAndSignOutEndsIt()
        {
            var page = MirroringOn();
            Phone.Until(() => page._subScreen.IsExist.Value, what: "panels");
            // Primary maps to device panel 0 and Secondary to panel 1. Each is tried with the main
            // view, where IsFullScreen is false, and with full screen, where it is true.
            foreach (var (screen, panel) in new[] { ("Primary", 0), ("Secondary", 1) })
            {
                foreach (var (command, full) in new[] { (page.ShowInMainViewCommand, false), (page.ShowInFullScreenCommand, true) })
                {
                    // Selecting the screen and running the command in one tap means the command
                    // always acts on the screen just chosen.
                    Phone.Tap(() => { page.SelectScreenCommand.Execute(screen); command.Execute(); });
                    Phone.Until(() => _device.State["Panels"][panel]["Content"]?["SessionId"]?.ToString() == _id
                        && (bool)_device.State["Panels"][panel]["IsFullScreen"] == full, what: $"{screen} full={full}");
                }
            }
            // With no meeting listed, nothing is shown and nothing fails.
            _device.Hook("meeting-list/empty");
            try
            {
                // Counting meeting-list requests before the tap lets the wait confirm that this
                // tap made a new request.
                var lists = _device.Lines.Count(l => l.StartsWith("GET /api/v1/rest/meetings"));
                Phone.Tap(() => page.ShowInMainViewCommand.Execute());
                Phone.Until(() => _device.Lines.Count(l => l.StartsWith("GET /api/v1/rest/meetings")) > lists, what: "meeting list");
            }
            finally
            {
                _device.Hook("meeting-list/full");
            }

            Phone.Tap(() => page.SignOutCommand.Execute());
            // Sign-out must stop the service as well as return to sign-in, and the device must
            // then drop the session and log its close.
            Phone.Until(() => Phone.IsMainPage<SignInPage>() && Service.State == Stopped, what: "signed out");
            Phone.Until(() => Session == null && _device.Lines.Any(Closed), what: "session closed");
            Phone.Stop();
        }

        [Fact]
        public void HardwareCodecOffInSettingsMakesTheEncoderUseTheSoftwareCodec()
        {
            var signIn = SignInTests.StartAtSignIn();
            Phone.Tap(() => signIn.SettingCommand.Execute());
            var settings = Phone.On<SettingPage, SettingPageViewModel>();
            // The hardware codec is switched off before sign-in. The encoder must then be created
            // by the software codec name and never by type.
            Phone.Tap(() => settings.EnableHardwareCodec.Value = false);
            Phone.Back();
            Phone.Until(() => Phone.Page is SignInPage && signIn.SignInCommand.CanExecute(), what: "sign-in page");
            MirroringOn(signIn);

            Phone.Until(() => Frames > 0, what: "frames");
            Assert.Contains(Phone.Lines, l => l.Contains("CreateByCodecName: " + ScreenEncoderSetting.SwCodecName));
            Assert.DoesNotContain(Phone.Lines, l => l.Contains("CreateEncoderByType"));
            Phone.Stop();
        }

        [Fact]
        public void ASessionSignedInOn443MirrorsOver443()
        {
            var signIn = SignInTests.StartAtSignIn();
            var settings = SignInTests.OpenSettings(signIn);
            Phone.Tap(() => settings.EnableDomainLogin.Value = true);
            Phone.Back();
            // Counted before the domain-login sign-in to localhost, so the check can require
            // exactly one new mirroring socket on port 443 for this session.
            var sockets = _device.Lines.Count(l => l == "mirroring socket on port 443");
            MirroringOn(signIn, "localhost");

            Phone.Until(() => Frames > 0, what: "frames");
            Assert.Equal(sockets + 1, _device.Lines.Count(l => l == "mirroring socket on port 443"));
            Phone.Stop();
        }

        [Fact]
        public void ScreenSizeChangeRebuildsTheEncoderAndUpdatesTheDevice()
        {
            MirroringOn();
            // The first size reported is portrait, 1080 by 1920.
            Phone.Until(() => Frames > 0 && Size(1080, 1920), what: "frames and the first size");
            var metrics = Host.Program.Activity.Resources.DisplayMetrics;
            try
            {
                (metrics.WidthPixels, metrics.HeightPixels) = (1920, 1080);
                Host.Program.Activity.SendBroadcast(new Android.Content.Intent(Android.Content.Intent.ActionConfigurationChanged));
                Phone.Until(() => Size(1920, 1080), what: "update");
            }
            finally
            {
                (metrics.WidthPixels, metrics.HeightPixels) = (1080, 1920);
            }
            // More than ten new frames show that mirroring kept sending after the rebuild.
            var frames = Frames;
            Phone.Until(() => Frames > frames + 10, what: "frames after the change");
            // Two encoder creations: the first start and the rebuild after the size change.
            Assert.Equal(2, Phone.Lines.Count(l => l.Contains("CreateEncoderByType")));
            Phone.Stop();
        }

        [Fact]
        public void RefusedScreenCaptureCancelsWithNothingSent()
        {
            var offers = _device.Lines.Count(l => l.StartsWith("mirroring request offer"));
            // Every activity result is cancelled, so the screen-capture request is refused.
            Android.App.Activity.CancelActivityResults = true;
            try
            {
                var page = MirroringOn();
                // The service goes from Starting straight to Stopped, and the switch turns back
                // off.
                Assert.Equal(new[] { Starting, Stopped }, _states);
                Assert.False(page.IsMirroring.Value);
            }
            finally
            {
                Android.App.Activity.CancelActivityResults = false;
            }
            Assert.Contains(Phone.Lines, l => l.Contains("Screen capture permission was refused"));
            // No offer reached the device and no alert was shown; the refusal is only written to
            // the log.
            Assert.Equal(offers, _device.Lines.Count(l => l.StartsWith("mirroring request offer")));
            Assert.DoesNotContain(Phone.Lines, l => l.StartsWith("[dialog] alert"));
            Phone.Stop();
        }
    }
}
