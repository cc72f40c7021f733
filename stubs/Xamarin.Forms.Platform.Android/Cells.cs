// Stand-in for Xamarin.Forms' Android cell renderers: each builds the plain view layout of its cell.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class CellRenderer : IRegisterable, IDisposable
    {
        public Cell Cell { get; private set; }

        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            if (Cell != null) Cell.PropertyChanged -= OnCellPropertyChanged;
            Cell = item;
            Cell.PropertyChanged += OnCellPropertyChanged;
            return GetCellCore(item, convertView, parent, context);
        }

        /// <summary>
        /// The convertView is never reused here, so each call builds a new view, where
        /// Xamarin.Forms reuses a matching one.
        /// </summary>
        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => new BaseCellView(context, null, null);

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public virtual void Dispose()
        {
            if (Cell != null) Cell.PropertyChanged -= OnCellPropertyChanged;
        }
    }

    /// <summary>Image slot, then a layout of the main and detail texts.</summary>
    public class BaseCellView : LinearLayout
    {
        public BaseCellView(Context context, string mainText, string detailText) : base(context)
        {
            AddView(new AView(context));
            var texts = new LinearLayout(context);
            texts.AddView(new TextView(context) { Text = mainText ?? string.Empty });
            texts.AddView(new TextView(context) { Text = detailText ?? string.Empty });
            AddView(texts);
        }
    }

    public class SwitchCellView : BaseCellView
    {
        public SwitchCellView(Context context, SwitchCell cell) : base(context, cell.Text, null)
        {
            AccessoryView = new global::Android.Widget.Switch(context);
            AddView(AccessoryView);
        }

        public AView AccessoryView { get; }
    }

    /// <summary>The label, then the text field.</summary>
    public class EntryCellView : LinearLayout
    {
        public EntryCellView(Context context, EntryCell cell) : base(context)
        {
            AddView(new TextView(context) { Text = cell.Label ?? string.Empty });
            EditText = new EditText(context) { Text = cell.Text ?? string.Empty };
            AddView(EditText);
        }

        public EditText EditText { get; }
    }

    /// <summary>
    /// Property changes are not handled here, so later edits to Text or Detail don't reach the
    /// built view, unlike Xamarin.Forms.
    /// </summary>
    public class TextCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) =>
            new BaseCellView(context, ((TextCell)item).Text, ((TextCell)item).Detail);
    }

    public class SwitchCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => new SwitchCellView(context, (SwitchCell)item);
    }

    public class EntryCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => new EntryCellView(context, (EntryCell)item);
    }

    /// <summary>A container for the cell's view, whose elements get their renderers.</summary>
    public class ViewCellRenderer : CellRenderer
    {
        private readonly List<IDisposable> _renderers = new List<IDisposable>();

        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            CellFactory.DisposeAll(_renderers);
            var view = ((ViewCell)item).View;
            if (view != null) Platform.Render(view, context, _renderers, null);
            // The returned layout stays empty. The element's renderers are made only to be
            // disposed later, while Xamarin.Forms shows the rendered view inside the cell.
            return new LinearLayout(context);
        }

        public override void Dispose()
        {
            CellFactory.DisposeAll(_renderers);
            base.Dispose();
        }
    }

    internal static class CellFactory
    {
        /// <summary>The cell's view from its registered renderer (the app's, else the platform's).</summary>
        public static AView GetCell(Cell cell, ViewGroup parent, Context context, List<IDisposable> owned)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(cell) ?? typeof(CellRenderer);
            var renderer = (CellRenderer)Activator.CreateInstance(type);
            owned.Add(renderer);
            return renderer.GetCell(cell, null, parent, context);
        }

        public static void DisposeAll(List<IDisposable> owned)
        {
            foreach (var item in owned) item.Dispose();
            owned.Clear();
        }
    }
}
