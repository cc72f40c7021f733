// Stand-in for Acr.UserDialogs: loading, toast, alert and confirm dialogs printed to standard output and answered at once.
using System;
using System.Collections.Generic;
using Android.App;

namespace Acr.UserDialogs
{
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
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null);
        IDisposable Toast(string title);
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Confirm(ConfirmConfig config);
    }

    public static class UserDialogs
    {
        private static IUserDialogs _instance;

        /// <summary>Test queue: each confirm takes its answer from here (true = OK); when empty, OK.</summary>
        public static Queue<bool> ConfirmAnswers { get; } = new Queue<bool>();

        public static IUserDialogs Instance => _instance ?? throw new InvalidOperationException("Call UserDialogs.Init first");

        /// <summary>
        /// The factory is ignored here, while the library on Android uses it to find the activity
        /// that hosts its dialogs.
        /// </summary>
        public static void Init(Func<Activity> topActivityFactory) => _instance = new UserDialogsImpl();

        private sealed class UserDialogsImpl : IUserDialogs
        {
            private void Print(string line) => Console.WriteLine("[dialog] " + line);

            public IProgressDialog Loading(string title = null)
            {
                var dialog = new ProgressDialog(this) { Title = title };
                dialog.Show();
                return dialog;
            }

            public IDisposable Toast(string title)
            {
                Print("toast: " + title);
                return new ProgressDialog(this);
            }

            public IDisposable Alert(string message, string title = null, string okText = null)
            {
                Print("alert: " + title + " / " + message);
                return new ProgressDialog(this);
            }

            public IDisposable Confirm(ConfirmConfig config)
            {
                bool answer;
                // Nothing is shown or awaited: the answer comes from the queue and OnAction is
                // posted to the main loop at once, while the library waits for the user's tap.
                lock (ConfirmAnswers) answer = ConfirmAnswers.Count == 0 || ConfirmAnswers.Dequeue();
                Print("confirm: " + config.Title + " / " + config.Message + " -> " + (answer ? config.OkText : config.CancelText));
                if (config.OnAction != null) Application.MainLoop.Post(() => config.OnAction(answer));
                return new ProgressDialog(this);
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
