// Stand-in for Xamarin.Forms' Android renderers: the bases part 005 derives from, each making a plain native view for its element.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Xamarin.Forms.Internals;
using AButton = Android.Widget.Button;
using AListView = Android.Widget.ListView;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null) oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null) Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null) Element.PropertyChanged -= OnElementPropertyChanged;
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        /// <summary>When true, disposing the renderer disposes its native control too.</summary>
        protected virtual bool ManageNativeControlLifetime => true;

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null && ManageNativeControlLifetime) Control.Dispose();
            base.Dispose(disposing);
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (Control == null && e.NewElement != null) SetNativeControl(new AButton(Context));
            // Text is copied only when the element is set, and later changes to the Button's Text
            // never reach the native button, unlike Xamarin.Forms' ButtonRenderer, which follows
            // property changes.
            if (e.NewElement != null) Control.Text = e.NewElement.Text;
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (Control == null && e.NewElement != null) SetNativeControl(new global::Android.Widget.EditText(Context));
            // Text is copied one way and only when the element is set, whereas Xamarin.Forms'
            // EntryRenderer also writes typed text back to the Entry and follows its later
            // changes.
            if (e.NewElement != null) Control.Text = e.NewElement.Text;
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (Control != null || e.NewElement == null) return;
            // The native view never loads the WebView's Source here, unlike Xamarin.Forms'
            // WebViewRenderer, which loads it and reports navigation.
            var webView = new AWebView(Context);
            SetNativeControl(webView);
        }
    }

    /// <summary>Makes a native view for each of the list's cells, again whenever its items change.</summary>
    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        private readonly List<IDisposable> _cells = new List<IDisposable>();
        private INotifyCollectionChanged _items;

        public ListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            if (_items != null) _items.CollectionChanged -= OnItemsChanged;
            _items = null;
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new AListView(Context));
            var templatedItems = ((ITemplatedItemsView<Cell>)e.NewElement).TemplatedItems;
            _items = templatedItems;
            _items.CollectionChanged += OnItemsChanged;
            MakeCells();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => MakeCells();

        private void MakeCells()
        {
            CellFactory.DisposeAll(_cells);
            Control.RemoveAllViews();
            // Every cell's view is made at once and all of them are remade on any change to the
            // items, whereas Xamarin.Forms creates rows through an adapter as they scroll into
            // view.
            foreach (Cell cell in ((ITemplatedItemsView<Cell>)Element).TemplatedItems)
                Control.AddView(CellFactory.GetCell(cell, Control, Context, _cells));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_items != null) _items.CollectionChanged -= OnItemsChanged;
                CellFactory.DisposeAll(_cells);
            }
            base.Dispose(disposing);
        }
    }

    public class TableViewRenderer : ViewRenderer<TableView, AListView>
    {
        private readonly List<IDisposable> _cells = new List<IDisposable>();

        public TableViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new AListView(Context));
            var model = GetModelRenderer(Control, e.NewElement);
            model.OwnedRenderers = _cells;
            // Each row's view is added straight to the native list here, where Xamarin.Forms hands
            // the model renderer to the list as its adapter.
            for (int i = 0; i < model.Count; i++)
                Control.AddView(model.GetView(i, null, Control));
        }

        protected virtual TableViewModelRenderer GetModelRenderer(AListView listView, TableView view) => new TableViewModelRenderer(Context, listView, view);

        protected override void Dispose(bool disposing)
        {
            if (disposing) CellFactory.DisposeAll(_cells);
            base.Dispose(disposing);
        }
    }

    /// <summary>The table's rows: for each section a header (a TextCell with the section's title), then its cells.</summary>
    public class TableViewModelRenderer : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly List<Cell> _rows = new List<Cell>();

        public TableViewModelRenderer(Context context, AListView listView, TableView view)
        {
            _context = context;
            foreach (var section in view.Root)
            {
                _rows.Add(new TextCell { Text = section.Title });
                _rows.AddRange(section);
            }
        }

        internal List<IDisposable> OwnedRenderers { get; set; } = new List<IDisposable>();

        public int Count => _rows.Count;

        protected Cell GetCellForPosition(int position) => _rows[position];

        /// <summary>A row: the cell's view and a divider under it.</summary>
        public virtual AView GetView(int position, AView convertView, ViewGroup parent)
        {
            var row = new global::Android.Widget.LinearLayout(_context);
            row.AddView(CellFactory.GetCell(GetCellForPosition(position), parent, _context, OwnedRenderers));
            row.AddView(new AView(_context));
            return row;
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>A drawer: the master page in its own layout beside the detail.</summary>
    public class MasterDetailPageRenderer : global::AndroidX.DrawerLayout.Widget.DrawerLayout, IVisualElementRenderer
    {
        private readonly ViewGroup _masterLayout;

        public MasterDetailPageRenderer(Context context) : base(context)
        {
            _masterLayout = new ViewGroup(context) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) };
            AddView(_masterLayout);
        }

        public VisualElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = element;
            // Neither the master nor the detail page is put into the layout in this stub, whereas
            // Xamarin.Forms' renderer adds both pages' views and opens and closes the drawer.
            OnElementChanged(oldElement, element);
        }

        protected virtual void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
        }
    }
}
