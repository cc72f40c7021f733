using System.Reflection;
using VisionExchangeApp.Controls;
using VisionExchangeApp.Services.Configuration;
using VisionExchangeApp.ViewModels;
using VisionExchangeApp.Views.XF;
using Xunit;
using AWebView = Android.Webkit.WebView;

namespace VisionExchangeApp.Tests
{
    [Collection("Phone")]
    public class ControllerTests
    {
        readonly RoomDevice _device;

        public ControllerTests(RoomDevice device)
        {
            _device = device;
        }

        /// <summary>Signs in, opens the controller page from the menu and waits until it is loaded.</summary>
        static (ControlPageViewModel, AWebView) OpenController(MenuPageViewModel menu = null)
        {
            menu ??= SignInTests.SignIn(SignInTests.StartAtSignIn());
            Phone.Until(() => menu.NavigateControlCommand.CanExecute());
            Phone.Run(() => menu.NavigateControlCommand.Execute("ControlPage")).Wait();
            var vm = Phone.On<ControlPage, ControlPageViewModel>();
            Phone.Until(() => vm.IsLoaded.Value, what: "the controller page");
            var page = (ControlPage)Phone.Page;
            return (vm, Phone.Run(() => (AWebView)((Xamarin.Forms.ContentPage)page.Detail).Content.LogicalChildren.OfType<CustomWebView>().First().NativeWebView).Result);
        }

        /// <summary>Calls the bridge the way the page's script would: by its exported name, off the main thread.</summary>
        static void Js(AWebView web, string name, params object[] args)
        {
            var bridge = web.JavascriptInterfaces["JSBridge"];
            var method = bridge.GetType().GetMethods().Single(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == name);
            Task.Run(() => method.Invoke(bridge, args)).Wait();
        }

        static string[] Scripts(AWebView web)
        {
            Thread.Sleep(300);
            lock (web.EvaluatedScripts) return web.EvaluatedScripts.ToArray();
        }

        [Fact]
        public void ControllerPageLoadsWithTheSessionTokenAndPreloadsTheIcons()
        {
            var (vm, web) = OpenController();

            Assert.Contains(_device.Lines, l => l == "GET /controller/controllerwebapp/ 200");
            Assert.Contains("token=" + ((Services.VisionExchangeAPI.IVisionExchangeService)Xamarin.Forms.Application.Current.Resources["VisionExchangeService"]).AccessToken, web.Url);
            Phone.UntilPrinted("[dialog] loading hidden: Loading");
            Assert.Equal(ControllerPageState.Meeting, vm.PageState.Value);
            var scripts = Scripts(web);
            Assert.Contains(scripts, s => s.Contains("window['VEApp'].onPageTransition=function(page){window.JSBridge.onPageTransition(page);}"));
            Assert.Contains(scripts, s => s.Contains("icon_delete_snapshot.png"));

            Phone.Run(() => vm.SignOutCommand.Execute()).Wait();
            Phone.UntilPrinted("[dialog] confirm: Sign out / Do you want to sign out?");
            Phone.Until(() => Phone.IsMainPage<SignInPage>() && (int)_device.State["SignedIn"] == 0, what: "signed out");
            Phone.Stop();
        }

        [Fact]
        public void PageStateAndSettingsFollowTheBridgeCalls()
        {
            var (vm, web) = OpenController();
            var config = (IConfigurationService)Xamarin.Forms.Application.Current.Resources["ConfigurationService"];

            Js(web, "onPageTransition", "Whiteboard");
            Assert.Equal(ControllerPageState.Whiteboard, vm.PageState.Value);
            var before = Scripts(web).Length;
            Phone.Run(() => vm.CallSideMenuFunctionCommand.Execute("onClickWhiteboard()")).Wait();
            Assert.Equal(new[] { "javascript:window['VEApp'].sidemenu.transitionToMeetingPage();", "javascript:window['VEApp'].sidemenu.onClickWhiteboard();" }, Scripts(web).Skip(before));

            Js(web, "onPageTransition", "Meeting");
            Thread.Sleep(600);
            before = Scripts(web).Length;
            Phone.Run(() => vm.CallSideMenuFunctionCommand.Execute("transitionToMeetingPage()")).Wait();
            Assert.Empty(Scripts(web).Skip(before));

            Js(web, "setShowMirroringWarn", "false");
            Js(web, "setLyncWarnAgain", "true");
            Assert.Equal("false", config.Get<string>("ShowMirroringWran"));
            Assert.Equal("true", config.Get<string>("DoNotShowAgainLyncWarn"));
            Js(web, "mightShowMirroringWarn");
            Js(web, "requestMirroringSessionId");
            Js(web, "setShowMirroringWarn", "true");
            Js(web, "mightShowMirroringWarn");
            Assert.Equal(new[] { "javascript:window['VEApp'].setMirroringSessionId('');", "javascript:window['VEApp'].showMirroringWarn();" }, Scripts(web).Skip(before));
            Phone.Stop();
        }
    

        [Fact]
        public void ErrorWhileMirroringStopsItAndClosesTheSession()
        {
            var menu = SignInTests.SignIn(SignInTests.StartAtSignIn());
            Phone.Run(() => menu.NavigateMirroringCommand.Execute("MirroringPage")).Wait();
            var mirroring = Phone.On<MirroringPage, MirroringPageViewModel>();
            Phone.Run(() => mirroring.IsMirroring.Value = true).Wait();
            Phone.Until(() => _device.State["Sessions"].AsArray().Count == 1, what: "mirroring");
            Phone.Run(() => Host.Program.Activity.OnBackPressed()).Wait();
            var (vm, web) = OpenController(Phone.On<MenuPage, MenuPageViewModel>());

            Js(web, "requestMirroringSessionId");
            Assert.Contains($"javascript:window['VEApp'].setMirroringSessionId('{_device.State["Sessions"][0]["SessionId"]}');", Scripts(web));
            Js(web, "onPageTransition", "Error");
            Phone.UntilPrinted("[dialog] alert: Error / The connection to the device was lost.");
            Phone.Until(() => Phone.IsMainPage<SignInPage>() && (int)_device.State["SignedIn"] == 0 && _device.State["Sessions"].AsArray().Count == 0, what: "closed");
            Phone.Stop();
        }
    }
}
