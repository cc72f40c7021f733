/*
 * Checks room discovery and room-name sign-in from the sign-in page. Auto search must list the
 * room once and fill in its address, the room's name must sign in, and bad names must fail with
 * their error. Each test drives view models on the app thread through Phone.Run, waits on state or
 * printed lines with Phone.Until, and ends with Phone.Stop.
 */
using VisionExchangeApp.ViewModels;
using VisionExchangeApp.Views.XF;
using Xunit;

namespace VisionExchangeApp.Tests
{
    [Collection("Phone")]
    public class DiscoveryTests
    {
        readonly RoomDevice _device;

        public DiscoveryTests(RoomDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Counts the mDNS answers the device has logged so far; a test reads it before and after
        /// an action to see how many queries that action caused.
        /// </summary>
        int Queries => _device.Lines.Count(l => l.StartsWith("mdns: answered"));

        [Fact]
        public async Task AutoSearchListsTheRoomOnceAndPickingItFillsTheAddress()
        {
            var signIn = SignInTests.StartAtSignIn();
            var queries = Queries;
            await Phone.Run(() => signIn.SelectAutoResearchCommand.Execute());
            var list = Phone.On<AutoResearchPage, AutoResearchPageViewModel>();
            Phone.UntilPrinted("loading hidden");

            // The device answered three times for one search, yet the list holds a single entry,
            // so repeated answers are not listed twice.
            Assert.Equal(queries + 3, Queries);
            var room = Assert.Single(list.DiscoverDeviceList);
            Assert.Equal(RoomDevice.Name, room.DeviceName);
            await Phone.Run(() => list.SelectedCommand.Execute(room));
            Phone.Until(() => Phone.Page is SignInPage, what: "the list to close");
            Assert.Equal("127.0.0.1", signIn.IPAddress.Value);
            Assert.True(signIn.IsPageVisible.Value);
            Phone.Stop();
        }

        [Fact]
        public void RoomNameSignsIn()
        {
            SignInTests.SignIn(SignInTests.StartAtSignIn(), RoomDevice.Name);
            Phone.Stop();
        }

        [Fact]
        public void RoomNameErrors()
        {
            var signIn = SignInTests.StartAtSignIn();
            var queries = Queries;
            void Try(string name, SignInErrorState error)
            {
                Phone.Run(() =>
                {
                    signIn.IPAddress.Value = name;
                    signIn.Passcode.Value = RoomDevice.Passcode;
                    signIn.SignInCommand.Execute();
                }).Wait();
                // Waits for the expected error and for the sign-in button to be enabled again, so
                // the next Try does not tap while the previous sign-in is still running.
                Phone.Until(() => signIn.ErrorState.Value == error && signIn.IsEnabledLogin.Value, what: error.ToString());
                Assert.True(signIn.errorLabelVisible.Value);
            }

            Try(new string('R', 61), SignInErrorState.InvalidRoomNameLength);
            // The 61-character name fails before any lookup, so the answer count is unchanged.
            Assert.Equal(queries, Queries);
            Try("Room-2", SignInErrorState.InvalidIPAddress);
            Assert.True(Phone.IsMainPage<SignInPage>());
            Phone.Stop();
        }
    }
}
