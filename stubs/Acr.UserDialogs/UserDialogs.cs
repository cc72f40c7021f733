// Stand-in for Acr.UserDialogs: loading, toast, alert and confirm dialogs printed to standard output and answered at once.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public Action OnAction { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null);
        void ShowLoading(string title = null);
        void HideLoading();
        IDisposable Toast(string title);
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        IDisposable Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        private static IUserDialogs _instance;

        /// <summary>Test queue: each confirm takes its answer from here (true = OK); when empty, OK.</summary>
        public static Queue<bool> ConfirmAnswers { get; } = new Queue<bool>();

        public static IUserDialogs Instance => _instance ?? throw new InvalidOperationException("Call UserDialogs.Init first");

        public static void Init(Func<Activity> topActivityFactory) => _instance = new UserDialogsImpl(topActivityFactory);

        private sealed class UserDialogsImpl : IUserDialogs
        {
            private readonly Func<Activity> _topActivity;
            private IProgressDialog _loading;

            public UserDialogsImpl(Func<Activity> topActivity) { _topActivity = topActivity; }

            private void Print(string line) => Console.WriteLine("[dialog] " + line);

            public IProgressDialog Loading(string title = null)
            {
                var dialog = new ProgressDialog(this) { Title = title };
                dialog.Show();
                return dialog;
            }

            public void ShowLoading(string title = null) => _loading = Loading(title);

            public void HideLoading() => _loading?.Hide();

            public IDisposable Toast(string title)
            {
                Print("toast: " + title);
                return new ProgressDialog(this);
            }

            public IDisposable Alert(string message, string title = null, string okText = null) =>
                Alert(new AlertConfig { Message = message, Title = title, OkText = okText ?? "OK" });

            public IDisposable Alert(AlertConfig config)
            {
                Print("alert: " + config.Title + " / " + config.Message);
                if (config.OnAction != null) Application.MainLoop.Post(config.OnAction);
                return new ProgressDialog(this);
            }

            public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
            {
                var done = new TaskCompletionSource<bool>();
                Alert(new AlertConfig { Message = message, Title = title, OnAction = () => done.TrySetResult(true) });
                return done.Task;
            }

            public IDisposable Confirm(ConfirmConfig config)
            {
                bool answer;
                lock (ConfirmAnswers) answer = ConfirmAnswers.Count == 0 || ConfirmAnswers.Dequeue();
                Print("confirm: " + config.Title + " / " + config.Message + " -> " + (answer ? config.OkText : config.CancelText));
                if (config.OnAction != null) Application.MainLoop.Post(() => config.OnAction(answer));
                return new ProgressDialog(this);
            }

            public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
                ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel" }, cancelToken);

            public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
            {
                var done = new TaskCompletionSource<bool>();
                var onAction = config.OnAction;
                config.OnAction = answer => { onAction?.Invoke(answer); done.TrySetResult(answer); };
                Confirm(config);
                return done.Task;
            }

            private sealed class ProgressDialog : IProgressDialog
            {
                private readonly UserDialogsImpl _owner;
                public ProgressDialog(UserDialogsImpl owner) { _owner = owner; }
                public string Title { get; set; }
                public bool IsShowing { get; private set; }

                public void Show()
                {
                    IsShowing = true;
                    _owner.Print("loading: " + Title);
                }

                public void Hide()
                {
                    if (!IsShowing) return;
                    IsShowing = false;
                    _owner.Print("loading hidden: " + Title);
                }

                public void Dispose() => Hide();
            }
        }
    }
}
