/*
 * Passes the app's dialog requests to the shared UserDialogs instance and returns the library's
 * IDisposable handle for each dialog.
 */
using System;
using Acr.UserDialogs;

namespace VisionExchangeApp.Services
{
    /// <summary>
    /// Dialogs through Acr.UserDialogs.
    /// </summary>
    public class DialogService : IDialogService
    {
        public IDisposable ShowLoading(string message)
        {
            return UserDialogs.Instance.Loading(message);
        }

        public IDisposable ShowToast(string message)
        {
            return UserDialogs.Instance.Toast(message);
        }

        public IDisposable ShowMessage(string title, string message, string okText)
        {
            // Alert takes the message before the title, the reverse of this method's parameter
            // order.
            return UserDialogs.Instance.Alert(message, title, okText);
        }

        public IDisposable ShowMessage(string title, string message, string okText, string cancelText, Action<bool> onAction)
        {
            // The call returns without waiting. The user's choice reaches onAction later, as true
            // for OK and false for Cancel.
            return UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Title = title,
                Message = message,
                OkText = okText,
                CancelText = cancelText,
                OnAction = onAction,
            });
        }
    }
}
