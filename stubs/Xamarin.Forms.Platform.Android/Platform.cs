// Stand-in for Xamarin.Forms' Android platform: modal and page navigation for the main page, with renderers for what is shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Shows the main page and the modal pages over it. Showing a page prints it, creates the
    /// registered renderers of its elements and sends Appearing; hiding it sends Disappearing and
    /// disposes them. A later main page starts with no modal pages.
    /// </summary>
    public sealed class Platform : INavigation
    {
        private static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        private readonly object _gate = new object();
        private readonly Context _context;
        private readonly List<Page> _modals = new List<Page>();
        private readonly Dictionary<Page, List<IDisposable>> _renderers = new Dictionary<Page, List<IDisposable>>();
        private readonly HashSet<NavigationPage> _navigationPages = new HashSet<NavigationPage>();
        private Page _root;

        internal Platform(Context context, Application application)
        {
            _context = context;
            application.NavigationProxy.Inner = this;
        }

        public IReadOnlyList<Page> ModalStack
        {
            get { lock (_gate) return _modals.ToList(); }
        }

        public IReadOnlyList<Page> NavigationStack
        {
            get { lock (_gate) return new[] { _modals.Count > 0 ? _modals[_modals.Count - 1] : _root }; }
        }

        /// <summary>The renderer made for the element when its page was last shown.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element.GetValue(RendererProperty);

        private Page Top => _modals.Count > 0 ? _modals[_modals.Count - 1] : _root;

        public void SetPage(Page page)
        {
            lock (_gate)
            {
                // The first main page keeps the modals that the app pushed before it was shown.
                if (_root != null)
                {
                    foreach (var modal in _modals) Hide(modal);
                    _modals.Clear();
                    Hide(_root);
                }
                _root = page;
                if (page != null) Show(page);
            }
        }

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

        /// <summary>
        /// The animated flag is ignored and the returned task is already complete, whereas
        /// Xamarin.Forms animates the modal page in when animated is true and completes the task
        /// after that.
        /// </summary>
        public Task PushModalAsync(Page modal, bool animated)
        {
            lock (_gate)
            {
                Top?.SendDisappearing();
                _modals.Add(modal);
                Show(modal);
            }
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        /// <summary>
        /// Here too animated is ignored, so the popped page is returned at once, without the exit
        /// animation Xamarin.Forms plays.
        /// </summary>
        public Task<Page> PopModalAsync(bool animated)
        {
            lock (_gate)
            {
                if (_modals.Count == 0) throw new InvalidOperationException("PopModalAsync called with no modal page");
                var modal = _modals[_modals.Count - 1];
                _modals.RemoveAt(_modals.Count - 1);
                Hide(modal);
                if (Top != null) Reappear(Top);
                return Task.FromResult(modal);
            }
        }

        public bool SendBackButtonPressed()
        {
            Page modal;
            lock (_gate) modal = _modals.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) Application.Current.NavigationProxy.PopModalAsync();
                return true;
            }
            return _root?.SendBackButtonPressed() ?? false;
        }

        private static Page Visible(Page page) => page is NavigationPage navigationPage && navigationPage.CurrentPage != null ? Visible(navigationPage.CurrentPage) : page;

        /// <summary>
        /// Writes the shown page's type name and title to the console, which Xamarin.Forms does not
        /// do.
        /// </summary>
        private static void Print(Page page) => Console.WriteLine($"[page] {Visible(page).GetType().Name} \"{Visible(page).Title}\"");

        private void Show(Page page)
        {
            Print(page);
            Render(page, _context, null, this);
            page.SendAppearing();
        }

        private void Reappear(Page page)
        {
            Print(page);
            page.SendAppearing();
        }

        private void Hide(Page page)
        {
            page.SendDisappearing();
            Dispose(page);
        }

        private void Dispose(Page page)
        {
            if (_renderers.Remove(page, out var owned)) CellFactory.DisposeAll(owned);
            if (page is NavigationPage navigationPage && _navigationPages.Remove(navigationPage))
            {
                navigationPage.Pushed -= OnPushed;
                navigationPage.Popped -= OnPopped;
                navigationPage.PoppedToRoot -= OnPopped;
            }
            foreach (var child in page.LogicalChildren.OfType<Page>()) Dispose(child);
        }

        /// <summary>
        /// Creates the renderer registered for the element and for each element under it; a page gets
        /// its own list, and a NavigationPage shows only its current page.
        /// </summary>
        internal static void Render(Element element, Context context, List<IDisposable> owned, Platform platform)
        {
            if (element is Page page && platform != null)
            {
                if (platform._renderers.ContainsKey(page)) return;
                owned = platform._renderers[page] = new List<IDisposable>();
            }
            // Only elements whose registered handler is an IVisualElementRenderer get a renderer
            // here, and all others get none, whereas Xamarin.Forms falls back to a default
            // renderer for elements with no registration.
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            if (element is VisualElement visual && type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
            {
                var renderer = (IVisualElementRenderer)(type.GetConstructor(new[] { typeof(Context) }) != null
                    ? Activator.CreateInstance(type, context)
                    : Activator.CreateInstance(type));
                owned.Add(renderer);
                visual.SetValue(RendererProperty, renderer);
                renderer.SetElement(visual);
            }
            if (element is ListView || element is TableView) return;
            if (element is NavigationPage navigationPage)
            {
                if (platform != null && platform._navigationPages.Add(navigationPage))
                {
                    navigationPage.Pushed += platform.OnPushed;
                    navigationPage.Popped += platform.OnPopped;
                    navigationPage.PoppedToRoot += platform.OnPopped;
                }
                if (navigationPage.CurrentPage != null) Render(navigationPage.CurrentPage, context, owned, platform);
                return;
            }
            foreach (var child in element.LogicalChildren.ToList()) Render(child, context, owned, platform);
        }

        private void OnPushed(object sender, NavigationEventArgs e)
        {
            lock (_gate)
            {
                var navigationPage = (NavigationPage)sender;
                var stack = navigationPage.Navigation.NavigationStack;
                if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                Print(e.Page);
                Render(e.Page, _context, null, this);
                e.Page.SendAppearing();
            }
        }

        private void OnPopped(object sender, NavigationEventArgs e)
        {
            lock (_gate)
            {
                if (e is PoppedToRootEventArgs toRoot)
                {
                    foreach (var popped in toRoot.PoppedPages) Hide(popped);
                }
                else
                {
                    Hide(e.Page);
                }
                var current = ((NavigationPage)sender).CurrentPage;
                Render(current, _context, null, this);
                Reappear(current);
            }
        }

        public void InsertPageBefore(Page page, Page before) => throw NotGlobal();
        public Task<Page> PopAsync() => throw NotGlobal();
        public Task<Page> PopAsync(bool animated) => throw NotGlobal();
        public Task PopToRootAsync() => throw NotGlobal();
        public Task PopToRootAsync(bool animated) => throw NotGlobal();
        public Task PushAsync(Page page) => throw NotGlobal();
        public Task PushAsync(Page page, bool animated) => throw NotGlobal();
        public void RemovePage(Page page) => throw NotGlobal();

        private static InvalidOperationException NotGlobal() =>
            new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
    }
}
