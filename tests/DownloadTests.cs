/*
 * Exercises the snapshot download page after sign-in. It covers selecting snapshots, saving them
 * to the phone's Pictures folder beside a file already there, and marking a failed download. It
 * also covers the page's result when storage permission is refused, when the device lists nothing
 * and when the device does not answer. Device behaviour is switched with _device.Hook before each
 * case and put back in a finally block, so a failing assertion does not leave later tests facing a
 * changed device.
 */
using System.Net.Http;
using VisionExchangeApp.Services.VisionExchangeAPI.Data;
using VisionExchangeApp.ViewModels;
using VisionExchangeApp.Views.XF;
using Xunit;

namespace VisionExchangeApp.Tests
{
    [Collection("Phone")]
    public class DownloadTests
    {
        readonly RoomDevice _device;

        public DownloadTests(RoomDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Waits until the menu's download command can run before tapping it, then returns the view
        /// model of the page that opened.
        /// </summary>
        static DownloadPageViewModel Open(MenuPageViewModel menu)
        {
            Phone.Until(() => menu.NavigateDownloadCommand.CanExecute());
            Phone.Run(() => menu.NavigateDownloadCommand.Execute("DownloadPage")).Wait();
            return Phone.On<DownloadPage, DownloadPageViewModel>();
        }

        [Fact]
        public void ChosenSnapshotsAreSavedBesideExistingFilesAndAFailedOneIsMarked()
        {
            var page = Open(SignInTests.SignIn(SignInTests.StartAtSignIn()));
            Phone.UntilPrinted("[activity] request permissions android.permission.WRITE_EXTERNAL_STORAGE");
            // Three snapshots with loaded thumbnails must be present before the select-all box is
            // used.
            Phone.Until(() => page.SnapshotList.Count == 3 && page.SnapshotList.All(s => s.ThumbnailData.Value?.Length > 0), what: "thumbnails");
            // Select-all is tri-state: true checks every snapshot, unchecking one makes it null,
            // and false clears them all.
            var all = page.IsAllSnapshotsChecked;
            Phone.Run(() => all.Value = true).Wait();
            Assert.All(page.SnapshotList, s => Assert.True(s.IsSelected.Value));
            Phone.Run(() => page.SnapshotList[2].IsSelected.Value = false).Wait();
            Assert.Null(all.Value);
            Phone.Run(() => all.Value = false).Wait();
            Assert.All(page.SnapshotList, s => Assert.False(s.IsSelected.Value));

            var pictures = Path.Combine(Phone.Root, "external", "Pictures");
            // A file already carries the first snapshot's name, so the download must save under a
            // new name and leave this file untouched.
            File.WriteAllText(Path.Combine(pictures, "Snapshot1.jpg"), "kept");
            // The hook makes the second of the two chosen downloads fail, as the state list below
            // expects. The finally block removes the hook over HTTP even if the wait times out.
            _device.Hook("fail-snapshot/2");
            try
            {
                Phone.Run(() =>
                {
                    page.SnapshotList[0].IsSelected.Value = page.SnapshotList[1].IsSelected.Value = true;
                    page.DownloadCommand.Execute();
                }).Wait();
                Phone.Until(() => page.IsDownloadCompleted.Value, what: "the download");
            }
            finally
            {
                new HttpClient().DeleteAsync("http://127.0.0.1/device/fail-snapshot/2").Result.EnsureSuccessStatusCode();
            }
            Assert.Equal(new[] { SnapshotDownloadState.Completed, SnapshotDownloadState.Failed }, page.DownloadList.Select(s => s.State.Value));
            // One of the two chosen snapshots completed, so progress is 1 / 2 = 0.5 even though
            // the run ended with a failure.
            Assert.Equal(0.5, page.DownloadProgress.Value);
            Assert.True(page.IsDownloadSnapshotFailed.Value);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(pictures, "Snapshot1.jpg")));
            // The new copy is saved as Snapshot1(1).jpg and starts with the two bytes a JPEG file
            // begins with. Only two files exist, so the failed snapshot wrote nothing.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(pictures, "Snapshot1(1).jpg")).Take(2));
            Assert.Equal(2, Directory.GetFiles(pictures).Length);

            // OK returns to the menu and resets the page: the list is ready, the failure flag is
            // cleared and nothing stays selected.
            Phone.Run(() => page.OKCommand.Execute()).Wait();
            Phone.UntilPrinted("[activity] start for result 11");
            Phone.On<MenuPage, MenuPageViewModel>();
            Assert.True(page.IsListReady.Value && !page.IsDownloadSnapshotFailed.Value && page.SnapshotList.All(s => !s.IsSelected.Value));
            Phone.Stop();
        }

        [Fact]
        public void ARefusedPermissionAnEmptyListAndASilentDeviceEachShowTheirResult()
        {
            var menu = SignInTests.SignIn(SignInTests.StartAtSignIn());
            try
            {
                // With permissions refused, opening the page requests write permission and then
                // closes back to the menu, which the last page line confirms.
                Android.App.Activity.RefusePermissions = true;
                Phone.Run(() => menu.NavigateDownloadCommand.Execute("DownloadPage")).Wait();
                Phone.Until(() => Phone.Lines.Any(l => l.StartsWith("[activity] request permissions"))
                    && Phone.Lines.Last(l => l.StartsWith("[page]")) == "[page] MenuPage \"Home\"", what: "the page closed");
                Android.App.Activity.RefusePermissions = false;
                _device.Hook("snapshot-list/empty");
                var page = Open(menu);
                Phone.Until(() => page.IsSnapshotListEmpty.Value, what: "the empty message");
                Assert.Empty(page.SnapshotList);
                Phone.Back();
                _device.Hook("snapshot-list/silent");
                page = Open(Phone.On<MenuPage, MenuPageViewModel>());
                // A device that does not answer sets the list error and not the empty message, so
                // the two results stay distinct.
                Phone.Until(() => page.IsGetSnapshotFailed.Value, what: "the list error");
                Assert.False(page.IsSnapshotListEmpty.Value);
            }
            finally
            {
                // Restores permissions and the full list so later tests see the normal device.
                Android.App.Activity.RefusePermissions = false;
                _device.Hook("snapshot-list/full");
            }
            Phone.Stop();
        }
    }
}
