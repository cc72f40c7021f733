/*
 * Drives a page that lists snapshots from the exchange service, lets the user pick some, downloads
 * them, and reports progress and failures through reactive flags the view binds to. Navigating in
 * checks storage write permission and, while IsListReady is true, reloads the list.
 * RefreshDownloadList wraps each Snapshot in a SnapshotVM that mirrors its download state and
 * starts a background thumbnail fetch. OnDownload queues the selected items, watches their state
 * to update progress, and awaits one batch download call; OnOK sets IsListReady back, reloads the
 * list and leaves the page. A tri-state select-all flag and the items' IsSelected values keep each
 * other in step.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using VisionExchangeApp.Models.Services.Platform;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.Services.VisionExchangeAPI.Data;
using VisionExchangeApp.Models.Services.Mirroring;

namespace VisionExchangeApp.ViewModels
{
    public class DownloadPageViewModel : INavigationAware, IDisposable
    {
        private readonly IVisionExchangeService _veService;
        private readonly INavigationService _navigationService;
        private readonly IScreenMirroringService _mirroringService;
        private readonly IImageGalleryService _imageGalleryService;
        private readonly IDialogService _dialogService;
        private readonly IResourceService _resourceService;
        private readonly IPlatformService _platformService;
        private readonly ILogger _logger;
        /// <summary>
        /// Milliseconds the sign-out handler waits after showing its dialog; an
        /// AsyncReactiveCommand cannot run again until its handler finishes, so this keeps it busy
        /// for that long.
        /// </summary>
        private readonly int DELAY_TIME = 500;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        /// <summary>
        /// Holds the per-item state subscriptions made by OnDownload; it is cleared on each refresh
        /// so old items stop feeding progress.
        /// </summary>
        private readonly CompositeDisposable _downloadDisposable = new CompositeDisposable();

        public ReactiveProperty<bool> IsDownloadCompleted { get; } = new ReactiveProperty<bool>();
        /// <summary>
        /// Starts true so the first navigation loads the list; it is false from the start of a
        /// download until OK, so coming back to the page in between keeps the current list.
        /// </summary>
        public ReactiveProperty<bool> IsListReady { get; } = new ReactiveProperty<bool>(true);
        /// <summary>
        /// Null means some but not all items are selected; only true or false is pushed to every
        /// item.
        /// </summary>
        public ReactiveProperty<bool?> IsAllSnapshotsChecked { get; } = new ReactiveProperty<bool?>(false);
        public ReactiveProperty<bool> IsGetSnapshotFailed { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsSnapshotListEmpty { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsDownloadSnapshotFailed { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsDownloading { get; } = new ReactiveProperty<bool>();
        /// <summary>
        /// Fraction from 0 to 1 of the queued items that have completed.
        /// </summary>
        public ReactiveProperty<double> DownloadProgress { get; } = new ReactiveProperty<double>();
        public ReactiveCollection<SnapshotVM> SnapshotList { get; } = new ReactiveCollection<SnapshotVM>();
        public ReactiveCollection<SnapshotVM> DownloadList { get; } = new ReactiveCollection<SnapshotVM>();

        public ReactiveCommand DownloadCommand { get; } = new ReactiveCommand();
        public ReactiveCommand OKCommand { get; } = new ReactiveCommand();
        public AsyncReactiveCommand SignOutCommand { get; } = new AsyncReactiveCommand();
        public ReactiveCommand OpenFolderCommand { get; } = new ReactiveCommand();

        // MODEL
        public class SnapshotVM
        {
            public ReactiveProperty<byte[]> ThumbnailData { get; } = new ReactiveProperty<byte[]>();
            public ReactiveProperty<SnapshotDownloadState> State { get; } = new ReactiveProperty<SnapshotDownloadState>(SnapshotDownloadState.Waiting);
            public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>();

            /// <summary>
            /// Copies the name and thumbnail URI once, and relays each StateChanged event of the
            /// snapshot into State so that bindings and OnDownload see download progress.
            /// </summary>
            public SnapshotVM(Snapshot snapshot)
            {
                ThumbnailUri = snapshot.ThumbnailUri;
                Name = snapshot.Name;
                snapshot.StateChanged += (s, e) =>
                {
                    State.Value = snapshot.State;
                };
                Snapshot = snapshot;
            }

            public Snapshot Snapshot { get; }
            public string ThumbnailUri { get; set; }
            public string Name { get; set; }
        }

        public DownloadPageViewModel(
            INavigationService navigationService,
            IVisionExchangeService veRestService,
            IScreenMirroringService mirroringService,
            IImageGalleryService imageGalleryService,
            IDialogService dialogService,
            IResourceService resourceService,
            IPlatformService platformService,
            ILogger logger)
        {
            _navigationService = navigationService;
            _veService = veRestService;
            _mirroringService = mirroringService;
            _imageGalleryService = imageGalleryService;
            _dialogService = dialogService;
            _resourceService = resourceService;
            _platformService = platformService;
            _logger = logger;

            SignOutCommand.Subscribe(async _ =>
            {
                OnSignOut();
                await Task.Delay(DELAY_TIME);
            });

            OKCommand.Subscribe(OnOK);
            DownloadCommand.Subscribe(OnDownload);
            OpenFolderCommand.Subscribe(OnOpenPicturesFolder);

            IsAllSnapshotsChecked.Subscribe(OnIsAllSnapshotsChanged);
        }

        /// <summary>
        /// Write permission is asked for first; if it is still refused the page goes back and
        /// loads nothing.
        /// </summary>
        public async void NavigateTo(object param)
        {
            if (!_platformService.CheckPermission(PermissionType.StorageWrite))
            {
                await _platformService.RequestPermission(PermissionType.StorageWrite);
                if (!_platformService.CheckPermission(PermissionType.StorageWrite))
                {
                    _navigationService.Back();
                    return;
                }
            }
            if (IsListReady.Value)
            {
                await RefreshDownloadList();
            }
        }

        public void NavigateFrom()
        {
        }

        private void OnSignOut()
        {
            _dialogService.ShowMessage(
                _resourceService.GetString("LabelLogout"),
                _resourceService.GetString("LabelConfirmLogout"),
                _resourceService.GetString("LabelLogout"),
                _resourceService.GetString("ButtonCancel"),
                result =>
                {
                    // Only a confirmed dialog signs out: the service connection is closed,
                    // mirroring is told to stop without awaiting it, and the sign-in page is
                    // opened.
                    if (result)
                    {
                        _veService.Close();
                        _mirroringService.StopTaskAsync();  // スクリーンミラーリング停止
                        _navigationService.NavigateAsync("SignInPage", true);
                    }
                });
        }

        private void OnOpenPicturesFolder()
        {
            _imageGalleryService.ShowImageGallery();
        }

        private async void OnDownload()
        {
            // Captured by every state subscription below and read only after the batch download
            // returns.
            int downloadFailedCount = 0;
            foreach (var item in SnapshotList)
            {
                if (item.IsSelected.Value)
                {
                    DownloadList.Add(item);
                    // These subscriptions are released when the list is refreshed or the page is
                    // disposed.
                    item.State.Subscribe(state =>
                    {
                        if (state == SnapshotDownloadState.Completed || state == SnapshotDownloadState.Failed)
                        {
                            // Only completed items count, so with 4 queued items of which 3
                            // complete and 1 fails, progress ends at 3 / 4 = 0.75 rather than 1.
                            var count = DownloadList.Where(i => i.State.Value == SnapshotDownloadState.Completed).Count();
                            DownloadProgress.Value = count / (double)DownloadList.Count;
                        }
                        if (state == SnapshotDownloadState.Failed)
                        {
                            downloadFailedCount++;
                        }
                    })
                    .AddTo(_downloadDisposable);
                }
            }
            if (DownloadList.Count > 0)
            {
                IsListReady.Value = false;
                IsDownloading.Value = true;
                var downloadItems = new List<Snapshot>();
                foreach (var item in DownloadList)
                {
                    downloadItems.Add(item.Snapshot);
                }
                // Items finish one by one through their state subscriptions while this runs; the
                // flags below are set only after the whole batch call returns.
                await _veService.DownloadSnapshotList(downloadItems);

                IsDownloading.Value = false;
                IsDownloadCompleted.Value = true;
                IsDownloadSnapshotFailed.Value = downloadFailedCount > 0;
            }
        }

        private async void OnOK()
        {
            _imageGalleryService.ShowImageGallery();

            // IsListReady is set before the refresh so a later NavigateTo reloads again, and the
            // page is left only once the new list is in place.
            IsDownloadCompleted.Value = false;
            IsListReady.Value = true;
            await RefreshDownloadList();
            _navigationService.Back();
        }

        /// <summary>
        /// Pushes a definite select-all choice to every item; null is the partial state written by
        /// UpdateCheckedStatus and is ignored here.
        /// </summary>
        private void OnIsAllSnapshotsChanged(bool? state)
        {
            if (state != null)
            {
                foreach (var item in SnapshotList)
                {
                    item.IsSelected.Value = (bool)state;
                }
            }
        }

        /// <summary>
        /// Derives the select-all flag from the items and is called on every item change. Selecting
        /// all 3 items through the flag passes through null after the first and second items, then
        /// true after the third; those nulls are ignored by OnIsAllSnapshotsChanged, so its loop
        /// still reaches every item.
        /// </summary>
        private void UpdateCheckedStatus()
        {
            var count = SnapshotList.Count(i => i.IsSelected.Value);

            if (count == 0)
            {
                IsAllSnapshotsChecked.Value = false;
            }
            else if (count == SnapshotList.Count)
            {
                IsAllSnapshotsChecked.Value = true;
            }
            else
            {
                IsAllSnapshotsChecked.Value = null;
            }
        }

        private async Task RefreshDownloadList()
        {
            // The loading indicator stays up across the awaited fetch and is dismissed when the
            // block ends, even on an exception.
            using(_dialogService.ShowLoading(_resourceService.GetString("LabelLoading")))
            {
                IsAllSnapshotsChecked.Value = false;
                IsSnapshotListEmpty.Value = false;
                IsGetSnapshotFailed.Value = false;
                IsDownloadSnapshotFailed.Value = false;
                // The previous download queue and its state subscriptions are dropped so they no
                // longer write progress.
                DownloadList.Clear();
                _downloadDisposable.Clear();
                try
                {
                    var snapshotList = await _veService.GetSnapshotList();
                    // When the service returns null, the current list stays as it is and no
                    // failure flag is raised; only the log records it.
                    if (snapshotList != null)
                    {
                        // Disposing each old IsSelected ends its subscription to
                        // UpdateCheckedStatus before the items are dropped.
                        foreach (var item in SnapshotList)
                        {
                            item.IsSelected.Dispose();
                        }
                        SnapshotList.Clear();
                        if (snapshotList.Count > 0)
                        {
                            foreach (var snapshot in snapshotList)
                            {
                                var snapshotVM = new SnapshotVM(snapshot);

                                snapshotVM.IsSelected.Subscribe(_ => UpdateCheckedStatus());

                                #pragma warning disable CS4014    // この呼び出しは待たれていないため、現在のメソッドの実行は、呼び出しが完了する前に続行します。
                                // The thumbnail loads in the background after the item is already
                                // in the list; ThumbnailData is set on the continuation's thread
                                // once the stream has been copied.
                                _veService.GetStreamAsync(snapshotVM.ThumbnailUri).ContinueWith(t =>
                                {
                                    using (var stream = t.Result)
                                    using (var ms = new MemoryStream())
                                    {
                                        stream.CopyTo(ms);
                                        snapshotVM.ThumbnailData.Value = ms.ToArray();
                                    }
                                });

                                SnapshotList.Add(snapshotVM);
                            }
                        }
                        else
                        {
                            IsSnapshotListEmpty.Value = true;
                        }
                    }
                    else
                    {
                        _logger.Error("Failed to get snapshotList");
                    }
                }
                catch (Exception e)
                {
                    // Any exception from fetching or building the list marks the fetch as failed;
                    // items added before it stay in the list.
                    _logger.Error(e, "Failed to Refresh Download List");
                    IsGetSnapshotFailed.Value = true;
                }
            }
        }

        public void Dispose()
        {
            _disposable.Dispose();
            // Releases the download state subscriptions held for the current queue.
            _downloadDisposable.Dispose();
        }
    }
}
