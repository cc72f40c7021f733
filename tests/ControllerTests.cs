/*
 * End-to-end tests that drive the phone app's controller, mirroring, sign-in and settings pages
 * against a running device process. Each test checks both the view models and the Android views
 * their renderers build. A test signs in through SignInTests, opens a page through a menu command,
 * and acts through Phone.Run or through the web view's JavaScript bridge. It then reads the
 * outcome from the view model, from the scripts the web view evaluated, from the device's printed
 * request lines, or from the device's state snapshot. Every test ends with Phone.Stop.
 */
using System.Reflection;
using Android.Views;
using Android.Widget;
using VisionExchangeApp.Controls;
using VisionExchangeApp.Renderers;
using VisionExchangeApp.Services.Configuration;
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.ViewModels;
using VisionExchangeApp.Views.XF;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AWebView = Android.Webkit.WebView;
using XF = Xamarin.Forms;

namespace VisionExchangeApp.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so these tests take turns on the single
    /// phone app and share the RoomDevice given to the constructor.
    /// </summary>
    [Collection("Phone")]
    public class ControllerTests
    {
        readonly RoomDevice _device;

        public ControllerTests(RoomDevice device)
        {
            _device = device;
        }

        /// <summary>Opens the controller page from the menu and waits until it is loaded.</summary>
        static (ControlPageViewModel, AWebView) OpenController(MenuPageViewModel menu)
        {
            // Waits until the menu command can run, so Execute is never called while the command
            // is still disabled.
            Phone.Until(() => menu.NavigateControlCommand.CanExecute());
            // Wait blocks until the navigation task from Phone.Run has finished, so the new page
            // exists before Phone.On looks it up.
            Phone.Run(() => menu.NavigateControlCommand.Execute("ControlPage")).Wait();
            var vm = Phone.On<ControlPage, ControlPageViewModel>();
            Phone.Until(() => vm.IsLoaded.Value, what: "the controller page");
            // Single throws unless the page holds exactly one CustomWebView; its native view is
            // cast to the Android WebView that Js and Scripts inspect.
            return (vm, (AWebView)Controls<CustomWebView>(Phone.Page).Single().NativeWebView);
        }

        /// <summary>
        /// Reads the token held by the app's service at the moment of the call; each sign-in gets a
        /// fresh random token from the device, so the value changes after signing in again.
        /// </summary>
        static string Token => ((IVisionExchangeService)XF.Application.Current.Resources["VisionExchangeService"]).AccessToken;

        /// <summary>
        /// Depth-first with the parent first: yields e and then every logical descendant, so
        /// Controls finds a control however deeply it is nested.
        /// </summary>
        static IEnumerable<XF.Element> Tree(XF.Element e) => e.LogicalChildren.SelectMany(Tree).Prepend(e);

        static IEnumerable<T> Controls<T>(XF.Element page) => Tree(page).OfType<T>();

        /// <summary>
        /// The cast throws InvalidCastException when Xamarin.Forms attached a different renderer
        /// type, which is how the tests check which renderer an element got.
        /// </summary>
        static T Renderer<T>(XF.VisualElement e) => (T)Platform.GetRenderer(e);

        /// <summary>Calls the bridge the way the page's script would: by its exported name, off the main thread.</summary>
        static void Js(AWebView web, string name, params object[] args)
        {
            var bridge = web.JavascriptInterfaces["JSBridge"];
            // Matches on the name in the Export attribute, not the C# method name; Single throws
            // if no method or several methods carry that name.
            var method = bridge.GetType().GetMethods().Single(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == name);
            // Blocks until the bridge method returns, so its effects can be asserted on the next
            // line.
            Task.Run(() => method.Invoke(bridge, args)).Wait();
        }

        static string[] Scripts(AWebView web)
        {
            // Gives scripts evaluated after the last call time to be recorded before the list is
            // copied.
            Thread.Sleep(300);
            // Copies the list under its own lock, so the returned array does not change while more
            // scripts are appended.
            lock (web.EvaluatedScripts) return web.EvaluatedScripts.ToArray();
        }

        [Fact]
        public async Task ControllerPageLoadsWithTheSessionTokenAndAgainInTheNextSession()
        {
            var (vm, web) = OpenController(SignInTests.SignIn(SignInTests.StartAtSignIn()));

            // The device prints each request as method, path and status, so this line shows that
            // the controller page was fetched and accepted.
            Assert.Contains(_device.Lines, l => l == "GET /controller/controllerwebapp/ 200");
            // The device answers the controller page with 401 unless the token query parameter
            // belongs to a signed-in user, so the URL must carry the current token.
            Assert.Contains("token=" + Token, web.Url);
            Phone.UntilPrinted("[dialog] loading hidden: Loading");
            // The device starts in the Meeting state, so the page opens on the meeting view.
            Assert.Equal(ControllerPageState.Meeting, vm.PageState.Value);
            var scripts = Scripts(web);
            Assert.Contains("javascript:window['VEApp'].onPageTransition=function(page){window.JSBridge.onPageTransition(page);}", scripts);
            Assert.Contains(scripts, s => s.Contains("icon_delete_snapshot.png"));

            var page = (ControlPage)Phone.Page;
            var drawer = Renderer<ExtendedMasterDetailPageRenderer>(page);
            var master = (AndroidX.DrawerLayout.Widget.DrawerLayout.LayoutParams)drawer.GetChildAt(0).LayoutParameters;
            // The drawer's first child is the master pane; it must be 864 wide and open from the
            // right edge.
            Assert.Equal((864, (int)GravityFlags.Right), (master.Width, master.Gravity));
            Assert.Same(web, Renderer<CustomWebViewRenderer>(Controls<CustomWebView>(page).Single()).Control);
            var signOut = Controls<TransparentButton>(page.Master).Single(b => b.Command == vm.SignOutCommand);
            // A touch-down sent to the native button must reach the Forms button and set its
            // Opacity to 0.5.
            Renderer<IconButtonRenderer>(signOut).Control.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down));
            Assert.Equal(0.5, signOut.Opacity);

            // Signing out must end exactly this session on the device, so the sign-in count taken
            // here must later drop by one.
            var signedIn = (int)_device.State["SignedIn"];
            await Phone.Run(() => vm.SignOutCommand.Execute());
            Phone.UntilPrinted("[dialog] confirm: Sign out / Do you want to sign out?");
            Phone.Until(() => Phone.IsMainPage<SignInPage>() && (int)_device.State["SignedIn"] == signedIn - 1, what: "signed out");
            Phone.UntilPrinted("[service] stop");
            (vm, web) = OpenController(SignInTests.SignIn(Phone.On<SignInPage, SignInPageViewModel>()));
            Assert.Contains("token=" + Token, web.Url);
            await Phone.Run(() => vm.SignOutCommand.Execute());
            Phone.Until(() => Phone.IsMainPage<SignInPage>(), what: "signed out again");
            var signIn = Phone.On<SignInPage, SignInPageViewModel>();
            Phone.Until(() => signIn.SelectHistoryCommand.CanExecute());
            await Phone.Run(() => signIn.SelectHistoryCommand.Execute());
            Phone.On<IPAddressHistoryPage, IPAddressHistoryPageViewModel>();
            var list = Renderer<CustomListViewRenderer>(Controls<XF.ListView>(Phone.Page).Single()).Control;
            // The history list itself is excluded from accessibility services.
            Assert.Equal(ImportantForAccessibility.No, list.ImportantForAccessibility);
            Phone.Until(() => list.ChildCount == 1, what: "the history row");
            // No row is selected, so the row keeps the background the platform gave it.
            Assert.Null(list.GetChildAt(0).Background);
            Phone.Stop();
        }

        [Fact]
        public async Task PageStateAndSettingsFollowTheBridgeCalls()
        {
            var (vm, web) = OpenController(SignInTests.SignIn(SignInTests.StartAtSignIn()));
            var config = (IConfigurationService)XF.Application.Current.Resources["ConfigurationService"];

            // A page transition reported by the page's script sets the view model's page state.
            Js(web, "onPageTransition", "Whiteboard");
            Assert.Equal(ControllerPageState.Whiteboard, vm.PageState.Value);
            var before = Scripts(web).Length;
            await Phone.Run(() => vm.CallSideMenuFunctionCommand.Execute("onClickWhiteboard()"));
            // From the whiteboard page, a side-menu function first sends the page back to the
            // meeting page and then calls the function, in that order.
            Assert.Equal(new[] { "javascript:window['VEApp'].sidemenu.transitionToMeetingPage();", "javascript:window['VEApp'].sidemenu.onClickWhiteboard();" }, Scripts(web).Skip(before));

            Js(web, "onPageTransition", "Meeting");
            Phone.Until(() => vm.CallSideMenuFunctionCommand.CanExecute());
            before = Scripts(web).Length;
            await Phone.Run(() => vm.CallSideMenuFunctionCommand.Execute("transitionToMeetingPage()"));
            // On the meeting page, asking for the meeting page again evaluates no script at all.
            Assert.Empty(Scripts(web).Skip(before));

            Js(web, "setShowMirroringWarn", "false");
            Js(web, "setLyncWarnAgain", "true");
            // The bridge setters store the strings exactly as given, under the configuration keys
            // shown.
            Assert.Equal("false", config.Get<string>("ShowMirroringWran"));
            Assert.Equal("true", config.Get<string>("DoNotShowAgainLyncWarn"));
            Js(web, "mightShowMirroringWarn");
            Js(web, "setShowMirroringWarn", "true");
            Js(web, "mightShowMirroringWarn");
            // Only one script is added since the count was taken. The first
            // mightShowMirroringWarn, made while the setting is "false", adds nothing; the second
            // runs after it is set back to "true" and shows the warning.
            Assert.Equal(new[] { "javascript:window['VEApp'].showMirroringWarn();" }, Scripts(web).Skip(before));
            Phone.Stop();
        }

        [Fact]
        public async Task ASideMenuFunctionRunsOnADeviceOfUnreadableVersion()
        {
            // A second device on its own port, without mDNS and reporting SoftwareVersion "dev";
            // the using block disposes it when the test ends.
            using (new RoomDevice("--urls=https://127.0.0.1:19445", "--Mdns=false", "--SoftwareVersion=dev"))
            {
                var signIn = SignInTests.StartAtSignIn();
                ((IVisionExchangeService)XF.Application.Current.Resources["VisionExchangeService"]).Port = 19445;
                var (vm, web) = OpenController(SignInTests.SignIn(signIn));

                var before = Scripts(web).Length;
                await Phone.Run(() => vm.CallSideMenuFunctionCommand.Execute("onClickCall()"));
                // Contains rather than an exact match, so other scripts evaluated alongside the
                // call do not fail the test.
                Assert.Contains("javascript:window['VEApp'].sidemenu.onClickCall();", Scripts(web).Skip(before));
                Phone.Stop();
            }
        }

        /// <summary>
        /// Session ids from the device's state snapshot, used to tell a newly opened mirroring
        /// session apart from existing ones.
        /// </summary>
        string[] Sessions() => _device.State["Sessions"].AsArray().Select(s => (string)s["SessionId"]).ToArray();

        [Fact]
        public async Task ErrorWhileMirroringStopsItAndClosesTheSession()
        {
            var menu = SignInTests.SignIn(SignInTests.StartAtSignIn());
            await Phone.Run(() => menu.NavigateMirroringCommand.Execute("MirroringPage"));
            var mirroring = Phone.On<MirroringPage, MirroringPageViewModel>();
            var radio = Renderer<RadioCellButtonRenderer>(Controls<RadioCellButton>(Phone.Page).First()).Control;
            // The first radio button's native view must centre its content vertically and align it
            // to the left.
            Assert.Equal(GravityFlags.CenterVertical | GravityFlags.Left, radio.Gravity);
            await Phone.Run(() => mirroring.IsMirroring.Value = true);
            var signedIn = (int)_device.State["SignedIn"];
            var earlier = Sessions();
            // Sessions that already existed are subtracted, so exactly one new session must appear
            // once mirroring starts.
            Phone.Until(() => Sessions().Except(earlier).Any(), what: "mirroring");
            var session = Sessions().Except(earlier).Single();
            Phone.Back();
            // The closed page's renderer no longer follows its button.
            var spoken = radio.ContentDescription;
            await Phone.Run(() => mirroring.SelectScreenCommand.Execute("Secondary"));
            Assert.Equal(spoken, radio.ContentDescription);
            var (vm, web) = OpenController(Phone.On<MenuPage, MenuPageViewModel>());

            // The script asks for the mirroring session id, and the app must answer with the
            // session that stayed open after leaving the mirroring page.
            Js(web, "requestMirroringSessionId");
            Assert.Contains($"javascript:window['VEApp'].setMirroringSessionId('{session}');", Scripts(web));
            // Reporting the Error page must raise the alert, sign the user out and close the
            // mirroring session; all three are checked against the device state.
            Js(web, "onPageTransition", "Error");
            Phone.UntilPrinted("[dialog] alert: Error / The connection to the device was lost.");
            Phone.Until(() => Phone.IsMainPage<SignInPage>() && (int)_device.State["SignedIn"] == signedIn - 1 && !Sessions().Contains(session), what: "closed");
            Phone.Stop();
        }

        [Fact]
        public async Task SignInAndSettingsPagesGetTheirRenderers()
        {
            var signIn = SignInTests.StartAtSignIn();
            var page = Phone.Page;
            // The first Entry and the first plain Button, excluding subclasses, must each have
            // their custom renderer's native control.
            Assert.NotNull(Renderer<ExtendedEntryRenderer>(Controls<XF.Entry>(page).First()).Control);
            Assert.NotNull(Renderer<CustomButtonRenderer>(Controls<XF.Button>(page).First(b => b.GetType() == typeof(XF.Button))).Control);

            await Phone.Run(() => signIn.SettingCommand.Execute());
            Phone.On<SettingPage, SettingPageViewModel>();
            var rows = Renderer<ExtendedTableViewRenderer>(Controls<XF.TableView>(Phone.Page).Single()).Control;
            // Each table row is a ViewGroup whose first child is the cell's own view.
            View Cell(int row) => ((ViewGroup)rows.GetChildAt(row)).GetChildAt(0);
            Assert.Equal(13, ((TextView)((ViewGroup)((ViewGroup)Cell(0)).GetChildAt(1)).GetChildAt(0)).TextSize);
            var entry = ((EntryCellView)Cell(1)).EditText;
            // The second row's edit text is identified to accessibility as DeviceName and uses
            // text size 17.
            Assert.Equal(("DeviceName", 17f), (entry.ContentDescription, entry.TextSize));
            Assert.Equal("EnableDomainLogin", ((SwitchCellView)Cell(2)).AccessoryView.ContentDescription);
            // The ninth row's background must be opaque white.
            Assert.Equal("#FFFFFFFF", ((Android.Graphics.Drawables.ColorDrawable)Cell(8).Background).Color.ToString());
            Phone.Stop();
        }
    }
}
