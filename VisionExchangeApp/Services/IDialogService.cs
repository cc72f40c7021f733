/*
 * Declares loading, toast and message dialogs, each returning an IDisposable; the view models here
 * wrap loading dialogs in using blocks so that the dialog is disposed when the awaited work ends.
 */
using System;

namespace VisionExchangeApp.Services
{
	public interface IDialogService
	{
		IDisposable ShowLoading(string message);
		IDisposable ShowToast(string message);
		IDisposable ShowMessage(string title, string message, string okText);
		IDisposable ShowMessage(string title, string message, string okText, string cancelText, Action<bool> onAction);
	}
}
