// Stand-in for the DLToolkit.Forms.Controls.FlowListView package (not served): a ListView that lays out
// FlowItemsSource in rows of N columns, N = max(1, floor(width / FlowColumnMinWidth)), width = the view's Width or,
// before layout, 360 (a phone's width). Each row is a Grid whose cells come from FlowColumnTemplate (a DataTemplate
// or DataTemplateSelector) with BindingContext = the item; tapping a cell (or a row of one cell) sets
// FlowLastTappedItem and runs FlowItemTappedCommand with the item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    /// <summary>How the cells of a row that is not full use the free columns.</summary>
    public enum FlowColumnExpand
    {
        /// <summary>Cells keep one column each.</summary>
        None,
        /// <summary>The first cell spans the free columns.</summary>
        First,
        /// <summary>The last cell spans the free columns.</summary>
        Last,
        /// <summary>The row is split evenly among its cells.</summary>
        Proportional
    }

    public class FlowListView : ListView
    {
        private const double DefaultWidth = 360;

        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IEnumerable), typeof(FlowListView),
            propertyChanged: (b, o, n) => ((FlowListView)b).OnFlowItemsSourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty FlowColumnMinWidthProperty = BindableProperty.Create(nameof(FlowColumnMinWidth), typeof(double), typeof(FlowListView), 50d,
            propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());
        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView),
            propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());
        public static readonly BindableProperty FlowLastTappedItemProperty = BindableProperty.Create(nameof(FlowLastTappedItem), typeof(object), typeof(FlowListView),
            defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty FlowItemTappedCommandProperty = BindableProperty.Create(nameof(FlowItemTappedCommand), typeof(ICommand), typeof(FlowListView));
        public static readonly BindableProperty FlowColumnExpandProperty = BindableProperty.Create(nameof(FlowColumnExpand), typeof(FlowColumnExpand), typeof(FlowListView), FlowColumnExpand.None,
            propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());
        public static readonly BindableProperty FlowRowBackgroundColorProperty = BindableProperty.Create(nameof(FlowRowBackgroundColor), typeof(Color), typeof(FlowListView), Color.Transparent,
            propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());

        private int _columnCount;

        public FlowListView() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        public FlowListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            ItemTemplate = new DataTemplate(() => new FlowRowCell(this));
            // A row of one cell is that cell: a tap on the row is a tap on its item.
            ItemTapped += (sender, e) => { if (e.Item is IList<object> row && row.Count == 1) OnItemTapped(row[0]); };
        }

        public IEnumerable FlowItemsSource
        {
            get => (IEnumerable)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public double FlowColumnMinWidth
        {
            get => (double)GetValue(FlowColumnMinWidthProperty);
            set => SetValue(FlowColumnMinWidthProperty, value);
        }

        /// <summary>A DataTemplate or DataTemplateSelector giving each item's view.</summary>
        public DataTemplate FlowColumnTemplate
        {
            get => (DataTemplate)GetValue(FlowColumnTemplateProperty);
            set => SetValue(FlowColumnTemplateProperty, value);
        }

        public object FlowLastTappedItem
        {
            get => GetValue(FlowLastTappedItemProperty);
            set => SetValue(FlowLastTappedItemProperty, value);
        }

        public ICommand FlowItemTappedCommand
        {
            get => (ICommand)GetValue(FlowItemTappedCommandProperty);
            set => SetValue(FlowItemTappedCommandProperty, value);
        }

        public FlowColumnExpand FlowColumnExpand
        {
            get => (FlowColumnExpand)GetValue(FlowColumnExpandProperty);
            set => SetValue(FlowColumnExpandProperty, value);
        }

        public Color FlowRowBackgroundColor
        {
            get => (Color)GetValue(FlowRowBackgroundColorProperty);
            set => SetValue(FlowRowBackgroundColorProperty, value);
        }

        private int ColumnCount => Math.Max(1, (int)Math.Floor((Width > 0 ? Width : DefaultWidth) / FlowColumnMinWidth));

        private void OnFlowItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnFlowItemsCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnFlowItemsCollectionChanged;
            BuildRows();
        }

        private void OnFlowItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildRows();

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (ColumnCount != _columnCount)
                BuildRows();
        }

        /// <summary>Sets the base ItemsSource to the rows: lists of up to ColumnCount items.</summary>
        private void BuildRows()
        {
            _columnCount = ColumnCount;
            var items = FlowItemsSource?.Cast<object>().ToList() ?? new List<object>();
            ItemsSource = Enumerable.Range(0, (items.Count + _columnCount - 1) / _columnCount)
                .Select(row => items.Skip(row * _columnCount).Take(_columnCount).ToList())
                .ToList();
        }

        private View CreateItemView(object item)
        {
            var template = FlowColumnTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : FlowColumnTemplate;
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new ContentView();
            view.BindingContext = item;
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnItemTapped(item)) });
            return view;
        }

        private void OnItemTapped(object item)
        {
            FlowLastTappedItem = item;
            if (FlowItemTappedCommand?.CanExecute(item) == true)
                FlowItemTappedCommand.Execute(item);
        }

        /// <summary>One row; builds its Grid whenever the cell is given a row (cells are reused).</summary>
        private class FlowRowCell : ViewCell
        {
            private readonly FlowListView _owner;

            public FlowRowCell(FlowListView owner) => _owner = owner;

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                var items = BindingContext as IList<object> ?? new List<object>();
                var columns = _owner._columnCount;
                var expand = _owner.FlowColumnExpand;
                var grid = new Grid { BackgroundColor = _owner.FlowRowBackgroundColor, ColumnSpacing = 0 };
                var gridColumns = expand == FlowColumnExpand.Proportional ? Math.Max(1, items.Count) : columns;
                for (var i = 0; i < gridColumns; i++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                var free = gridColumns - items.Count;
                var column = 0;
                for (var i = 0; i < items.Count; i++)
                {
                    var span = (expand == FlowColumnExpand.First && i == 0) || (expand == FlowColumnExpand.Last && i == items.Count - 1) ? 1 + free : 1;
                    var view = _owner.CreateItemView(items[i]);
                    Grid.SetColumn(view, column);
                    Grid.SetColumnSpan(view, span);
                    grid.Children.Add(view);
                    column += span;
                }
                View = grid;
            }
        }
    }
}
