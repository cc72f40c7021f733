/*
 * Declares page registration and navigation, modal push and pop with an optional parameter, and a
 * store for last-login data. The sign-in page writes that store when it is left and reads it back
 * for automatic login.
 */
using System;
using System.Collections.Generic;

namespace VisionExchangeApp.Services
{
	public interface INavigationService
	{
		void RegisterPage(Type view, Type viewModel);
		void SetMainPage(string name);
		void NavigateAsync(string name, bool isMainPage = false, object parameter = null);
		void DeleteAllPageInstances();
		void PushModalPage(string pageKey, object parameter = null);
		void PopModalPage(object parameter = null);
        void SetLastLoginParam(Dictionary<string, string> loginParam);
        Dictionary<string, string> GetLastLoginParam();
		void Back();
	}
}
