// Stand-in for the CardsView package (namespace PanCardView, not served): CarouselView shows the view of its selected
// item (made from ItemTemplate with BindingContext = the item) and keeps SelectedItem and SelectedIndex in step;
// IndicatorsControl shows one Frame per carousel item, styled as selected or not, and a tap on one selects that item.
// The phone host swipes by setting SelectedIndex. The XmlnsDefinition lets the app's XAML
// (clr-namespace:PanCardView;assembly=PanCardView) find these types in this assembly.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

[assembly: XmlnsDefinition("clr-namespace:PanCardView;assembly=PanCardView", "PanCardView")]

namespace PanCardView
{
    public class CarouselView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView),
            propertyChanged: (b, o, n) => ((CarouselView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CarouselView),
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselView)b).OnSelectedItemChanged());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), -1,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselView)b).OnSelectedIndexChanged());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselView),
            propertyChanged: (b, o, n) => ((CarouselView)b).ShowSelectedItem(true));
        public static readonly BindableProperty IsCyclicalProperty = BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty IsViewReusingEnabledProperty = BindableProperty.Create(nameof(IsViewReusingEnabled), typeof(bool), typeof(CarouselView), true,
            propertyChanged: (b, o, n) => ((CarouselView)b).ShowSelectedItem(true));
        /// <summary>
        /// These four settings are only stored here. This stub has no pan gestures, unlike
        /// CardsView, where they steer swiping.
        /// </summary>
        public static readonly BindableProperty IsPanSwipeEnabledProperty = BindableProperty.Create(nameof(IsPanSwipeEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty IsPanInteractionEnabledProperty = BindableProperty.Create(nameof(IsPanInteractionEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty SwipeThresholdDistanceProperty = BindableProperty.Create(nameof(SwipeThresholdDistance), typeof(double), typeof(CarouselView), 50d);
        public static readonly BindableProperty IsVerticalSwipeEnabledProperty = BindableProperty.Create(nameof(IsVerticalSwipeEnabled), typeof(bool), typeof(CarouselView), true);

        private List<object> _items = new List<object>();
        // The views made so far: per item, or per template when views are reused.
        private readonly Dictionary<object, View> _views = new Dictionary<object, View>();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        /// <summary>Whether swiping past the last item goes on with the first (and back).</summary>
        public bool IsCyclical { get => (bool)GetValue(IsCyclicalProperty); set => SetValue(IsCyclicalProperty, value); }
        /// <summary>Whether items share one view per template instead of keeping one view each.</summary>
        public bool IsViewReusingEnabled { get => (bool)GetValue(IsViewReusingEnabledProperty); set => SetValue(IsViewReusingEnabledProperty, value); }
        public bool IsPanSwipeEnabled { get => (bool)GetValue(IsPanSwipeEnabledProperty); set => SetValue(IsPanSwipeEnabledProperty, value); }
        public bool IsPanInteractionEnabled { get => (bool)GetValue(IsPanInteractionEnabledProperty); set => SetValue(IsPanInteractionEnabledProperty, value); }
        public double SwipeThresholdDistance { get => (double)GetValue(SwipeThresholdDistanceProperty); set => SetValue(SwipeThresholdDistanceProperty, value); }
        public bool IsVerticalSwipeEnabled { get => (bool)GetValue(IsVerticalSwipeEnabledProperty); set => SetValue(IsVerticalSwipeEnabledProperty, value); }

        public int ItemsCount => _items.Count;

        private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnItemsCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnItemsCollectionChanged;
            OnItemsCollectionChanged(null, null);
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var gone in _views.Keys.Where(k => !(k is DataTemplate) && !_items.Contains(k)).ToList())
                _views.Remove(gone);
            OnPropertyChanged(nameof(ItemsCount));

            if (_items.Contains(SelectedItem))
                SelectedIndex = _items.IndexOf(SelectedItem);
            else if (_items.Count > 0)
                // The selected item left: the one now at its place (or the last) is selected.
                SelectedItem = _items[System.Math.Min(System.Math.Max(SelectedIndex, 0), _items.Count - 1)];
        }

        private void OnSelectedItemChanged()
        {
            if (_items.Contains(SelectedItem))
                SelectedIndex = _items.IndexOf(SelectedItem);
            ShowSelectedItem(false);
        }

        private void OnSelectedIndexChanged()
        {
            var index = SelectedIndex;
            if (IsCyclical && _items.Count > 0 && (index < 0 || index >= _items.Count))
                SelectedIndex = (index % _items.Count + _items.Count) % _items.Count;
            else if (index >= 0 && index < _items.Count)
                SelectedItem = _items[index];
        }

        private void ShowSelectedItem(bool remake)
        {
            if (remake)
                _views.Clear();
            var item = SelectedItem;
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            if (item == null || template == null)
            {
                Content = null;
                return;
            }
            var key = IsViewReusingEnabled ? template : item;
            if (!_views.TryGetValue(key, out var view))
                _views[key] = view = template.CreateContent() as View ?? new ContentView();
            view.BindingContext = item;
            // The view is swapped at once, with no animation, unlike CardsView, which animates the
            // change.
            Content = view;
        }
    }
}

namespace PanCardView.Controls
{
    /// <summary>
    /// One indicator per item of the carousel that is its BindingContext (or its parent with UseParentAsBindingContext).
    /// Subclasses may override ApplyIndicatorStyle to mark single indicators (e.g. through ClassId).
    /// </summary>
    public class IndicatorsControl : StackLayout
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(IndicatorsControl), -1,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((IndicatorsControl)b).ApplyStyles());
        public static readonly BindableProperty ItemsCountProperty = BindableProperty.Create(nameof(ItemsCount), typeof(int), typeof(IndicatorsControl), 0,
            propertyChanged: (b, o, n) => ((IndicatorsControl)b).BuildIndicators());
        public static readonly BindableProperty SelectedIndicatorStyleProperty = BindableProperty.Create(nameof(SelectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl),
            propertyChanged: (b, o, n) => ((IndicatorsControl)b).ApplyStyles());
        public static readonly BindableProperty UnselectedIndicatorStyleProperty = BindableProperty.Create(nameof(UnselectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl),
            propertyChanged: (b, o, n) => ((IndicatorsControl)b).ApplyStyles());
        public static readonly BindableProperty UseParentAsBindingContextProperty = BindableProperty.Create(nameof(UseParentAsBindingContext), typeof(bool), typeof(IndicatorsControl), true);

        public IndicatorsControl()
        {
            Orientation = StackOrientation.Horizontal;
            SetBinding(SelectedIndexProperty, new Binding(nameof(CarouselView.SelectedIndex), BindingMode.TwoWay));
            SetBinding(ItemsCountProperty, new Binding(nameof(CarouselView.ItemsCount)));
        }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public int ItemsCount { get => (int)GetValue(ItemsCountProperty); set => SetValue(ItemsCountProperty, value); }
        public Style SelectedIndicatorStyle { get => (Style)GetValue(SelectedIndicatorStyleProperty); set => SetValue(SelectedIndicatorStyleProperty, value); }
        public Style UnselectedIndicatorStyle { get => (Style)GetValue(UnselectedIndicatorStyleProperty); set => SetValue(UnselectedIndicatorStyleProperty, value); }
        public bool UseParentAsBindingContext { get => (bool)GetValue(UseParentAsBindingContextProperty); set => SetValue(UseParentAsBindingContextProperty, value); }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (UseParentAsBindingContext && Parent != null)
                BindingContext = Parent;
        }

        /// <summary>Styles one indicator; index is its item's position in the carousel.</summary>
        protected virtual void ApplyIndicatorStyle(Frame indicator, int index, bool isSelected)
        {
            indicator.Style = isSelected ? SelectedIndicatorStyle : UnselectedIndicatorStyle;
        }

        private void BuildIndicators()
        {
            Children.Clear();
            for (var i = 0; i < ItemsCount; i++)
            {
                var index = i;
                var indicator = new Frame();
                indicator.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedIndex = index) });
                Children.Add(indicator);
            }
            ApplyStyles();
        }

        private void ApplyStyles()
        {
            for (var i = 0; i < Children.Count; i++)
                ApplyIndicatorStyle((Frame)Children[i], i, i == SelectedIndex);
        }
    }
}
