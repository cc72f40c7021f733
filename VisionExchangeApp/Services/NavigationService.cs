/*
 * Shows registered pages either as the app's root or as modals. RegisterPage records view and
 * view-model types. On the first use of a key, the view type whose Name matches is resolved from
 * the Autofac container, given its resolved view model as BindingContext and cached. Later calls
 * reuse both until DeleteAllPageInstances disposes and clears them. View models that implement
 * INavigationAware receive the caller's parameter through NavigateTo.
 */
using Serilog;
using System;
using Autofac;
using VisionExchangeApp.ViewModels;
using VisionExchangeApp.Models;
using VisionExchangeApp.Controls;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;

namespace VisionExchangeApp.Services
{
	public class NavigationService : INavigationService
	{
		const int MINIMUM_NAVIGATION_DIFF = 500;

		readonly IComponentContext _context;
        readonly ILogger _logger;

        /// <summary>
        /// A page key is the view type's Name, e.g. a view class named HomePage is reached with the
        /// key "HomePage".
        /// </summary>
        readonly IDictionary<Type, Type> _pages = new Dictionary<Type, Type>();
		readonly IDictionary<string, Page> _pageInstances = new Dictionary<string, Page>();
		DateTime _lastNavigatedTime = DateTime.Now;

        /// <summary>
        /// ログイン直前に入力したログイン情報
        /// パスコードやユーザートークンは含まれない場合があるので注意！
        /// </summary>
        Dictionary<string, string> LoginInfo = new Dictionary<string, string>() { };

        /// <summary>
        /// Stores the caller's dictionary itself, not a copy, so later edits by the caller show
        /// through GetLastLoginParam.
        /// </summary>
        public void SetLastLoginParam(Dictionary<string, string> loginParam) {
            this.LoginInfo = loginParam;
        }
        public Dictionary<string, string> GetLastLoginParam() {
            return this.LoginInfo;
        }

        public NavigationService(IComponentContext context)
        {
            _context = context;
            _logger = context.Resolve<ILogger>();
        }

        /// <summary>
        /// Disposes each cached view model that implements IDisposable and unhooks its OnAppear
        /// handler before clearing, so the next navigation to any key builds a fresh page and view
        /// model.
        /// </summary>
        public void DeleteAllPageInstances() {
            foreach(string key in new List<string>(_pageInstances.Keys)) {
                (_pageInstances[key].BindingContext as IDisposable)?.Dispose();
                if(_pageInstances[key].BindingContext is IPageAppearing appearing) {
                    _pageInstances[key].Appearing -= appearing.OnAppear;
                }
            }

            _pageInstances.Clear();
        }

        /// <summary>
        /// Only an uncached key builds a page and makes it the root, as a plain page without a
        /// NavigationPage. A cached key leaves MainPage unchanged, and an unregistered key makes
        /// First throw InvalidOperationException.
        /// </summary>
        public void SetMainPage(string pageKey)
        {
            if (_pageInstances.FirstOrDefault(e => e.Key == pageKey).Value == null)
            {
                var page = _pages.First(e => e.Key.Name == pageKey);
                var instance = _context.Resolve(page.Key) as Page;
                var viewModel = _context.Resolve(page.Value);
                instance.BindingContext = viewModel;

                _pageInstances.Add(pageKey, instance);

                Application.Current.MainPage = instance;
            }
        }

        async public void NavigateAsync(string pageKey, bool isMainPage = false, object parameter = null)
        {
            // Closes the top modal first so the target replaces it rather than stacking; only one
            // modal is popped even if more are open.
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0) await Application.Current.MainPage.Navigation.PopModalAsync();

            if (_pageInstances.FirstOrDefault(e => e.Key == pageKey).Value == null)
            {
                var page = _pages.First(e => e.Key.Name == pageKey);
                var instance = _context.Resolve(page.Key) as Page;
                var viewModel = _context.Resolve(page.Value);
                instance.BindingContext = viewModel;

                _pageInstances.Add(pageKey, instance);
                // DeleteAllPageInstances takes this handler off again.
                if (viewModel is IPageAppearing appearing) instance.Appearing += appearing.OnAppear;

                _logger.Information("NavigateAsync {pageKey}", pageKey);
            }


            // Only a NavigationPage as the main page has a bar; a plain page set by SetMainPage
            // has none.
            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = Color.White;
            }
            var pageInstance = _pageInstances.FirstOrDefault(e => e.Key == pageKey).Value;

            if (isMainPage)
            {
                // Wrapped in a NavigationPage, so that the casts above and the modals pushed over
                // it keep working.
                Application.Current.MainPage = new NavigationPage(pageInstance);
                (pageInstance.BindingContext as INavigationAware)?.NavigateTo(parameter);
            }
            else
            {
                // NavigateTo runs after the push completes, for cached pages too, so the view
                // model gets the new parameter on each visit.
                await Application.Current.MainPage.Navigation.PushModalAsync(pageInstance);

                var navigationAware = pageInstance.BindingContext as INavigationAware;
                navigationAware?.NavigateTo(parameter);
            }
        }

        public void PushModalPage(string pageKey, object parameter = null)
        {
            // Any open modal makes the call do nothing, so this method never stacks a second
            // modal.
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                return;
            }

            if (_pageInstances.FirstOrDefault(e => e.Key == pageKey).Value == null)
            {
                var page = _pages.First(e => e.Key.Name == pageKey);
                var instance = _context.Resolve(page.Key) as Page;
                var viewModel = _context.Resolve(page.Value);
                instance.BindingContext = viewModel;

                _pageInstances.Add(pageKey, instance);
            }

            var pageInstance = _pageInstances.FirstOrDefault(e => e.Key == pageKey).Value;

            // The push is not awaited; NavigateTo runs in a continuation once the push task
            // finishes, after this method has returned.
            Application.Current.MainPage.Navigation.PushModalAsync(pageInstance).ContinueWith((e) =>
            {
                var navigationAware = pageInstance.BindingContext as INavigationAware;
                navigationAware?.NavigateTo(parameter);
            });
        }

        public void PopModalPage(object parameter = null)
        {
            // The pop is started without awaiting; NavigateTo then goes to the first page of the
            // navigation stack, the root beneath the modals.
            Application.Current.MainPage.Navigation.PopModalAsync();
            if (Application.Current.MainPage.Navigation.NavigationStack.Count() > 0)
            {
                var navigationAware = Application.Current.MainPage.Navigation.NavigationStack.First().BindingContext as INavigationAware;
                navigationAware?.NavigateTo(parameter);
            }
        }

        public void RegisterPage(Type view, Type viewModel)
        {
            // Dictionary.Add throws ArgumentException when the same view type is registered twice.
            _pages.Add(view, viewModel);
        }

        public void Back()
        {
            // Pops the top modal without calling NavigateTo on the page beneath, unlike
            // PopModalPage.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
