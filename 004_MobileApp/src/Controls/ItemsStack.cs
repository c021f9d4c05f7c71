/*
 * Renders a bindable Items sequence as a plain StackLayout. It creates one ContentControl per item
 * from ItemTemplate and, when ItemTapCommand is set, adds a tap gesture that passes the item as
 * the command parameter. Assigning Items moves the collection-changed subscription from the old
 * sequence to the new one and rebuilds every child. After that, Add and Remove notifications
 * update children one by one, while any other action triggers a rebuild. Removed children go
 * through DisposeChildView, which drops their template, content and item reference. Orientation
 * and ItemSpacing are copied straight to the inner stack.
 */
using System.Collections.Generic;
using System.Linq;
using MobileApp.Threading;
using Xamarin.Forms;
using System.Collections.Specialized;
using System.Windows.Input;

namespace MobileApp.Controls
{
    public class ItemsStack : ContentView
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(ItemsStack),
                defaultValue: StackOrientation.Vertical, propertyChanged: OnOrientationChanged);

        /// <summary>
        /// No change callback: existing children keep the template they were built with, and a new
        /// template only reaches items added later or a rebuild.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsStack),
                defaultValue: null);

        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(IEnumerable<object>), typeof(ItemsStack), null,
                propertyChanged: OnItemsChanged);

        /// <summary>
        /// Read only in AddItem, so a changed command only reaches children created afterwards.
        /// </summary>
        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create(nameof(ItemTapCommand), typeof(ICommand), typeof(ItemsStack),
                defaultValue: null);

        /// <summary>
        /// Default 0.0 matches the Spacing of 0 the constructor gives the inner stack, so the two
        /// agree before any change callback fires.
        /// </summary>
        public static readonly BindableProperty ItemSpacingProperty =
            BindableProperty.Create(nameof(ItemSpacing), typeof(double), typeof(ItemsStack),
                defaultValue: 0.0, propertyChanged: OnItemSpacingChanged);


        internal StackLayout ContentStack { get; }

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public IEnumerable<object> Items
        {
            get => (IEnumerable<object>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public ICommand ItemTapCommand
        {
            get => (ICommand)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        public double ItemSpacing
        {
            get => (double)GetValue(ItemSpacingProperty);
            set => SetValue(ItemSpacingProperty, value);
        }

        public ItemsStack()
        {
            ContentStack = new StackLayout
            {
                Spacing = 0
            };
            Content = ContentStack;
        }


        static void OnOrientationChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var itemsStack = (ItemsStack)bindable;
            itemsStack.ContentStack.Orientation = (StackOrientation)newvalue;
        }

        static void OnItemsChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((ItemsStack)bindable).OnItemsChanged((IEnumerable<object>)oldvalue, (IEnumerable<object>)newvalue);
        }

        static void OnItemSpacingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var itemsStack = (ItemsStack)bindable;
            itemsStack.ContentStack.Spacing = itemsStack.ItemSpacing;
        }


        void OnItemsChanged(IEnumerable<object> oldValue, IEnumerable<object> newValue)
        {
            // Unsubscribing from the old collection stops its later changes from editing this
            // stack.
            if (oldValue is INotifyCollectionChanged oldValueINotifyCollectionChanged)
            {
                oldValueINotifyCollectionChanged.CollectionChanged -= OnItemsCollectionChanged;
            }

            if (newValue is INotifyCollectionChanged newValueINotifyCollectionChanged)
            {
                newValueINotifyCollectionChanged.CollectionChanged += OnItemsCollectionChanged;
            }

            CreateContent();
        }

        void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // New items are appended to the end of the stack, whatever their index in the
                // collection.
                foreach (var newItem in e.NewItems)
                {
                    AddItem(newItem);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var oldItem in e.OldItems)
                {
                    // Finds the child whose BindingContext is the removed item by reference; when
                    // the same item appears more than once, the first such child is removed.
                    var view = ContentStack.Children.FirstOrDefault(
                        v => v.BindingContext == oldItem);
                    ContentStack.Children.Remove(view);
                    DisposeChildView((ContentControl)view);
                }
            }
            else
            {
                // Replace, Move and Reset are not patched one by one; the whole stack is rebuilt
                // from Items.
                CreateContent();
            }
        }

        void CreateContent()
        {
            // The stack is detached while its children are rebuilt and reattached at the end; when
            // Items is null it stays detached, so nothing shows until a non-null Items is set.
            Content = null;

            // Copies the children to a list before Clear so they can still be disposed afterwards.
            var controls = ContentStack.Children.OfType<ContentControl>().ToList();
            ContentStack.Children.Clear();
            foreach (var contentControl in controls)
            {
                DisposeChildView(contentControl);
            }

            // ToList takes a snapshot, so the loop below does not enumerate the live collection
            // while children are added.
            var items = Items?.ToList();
            if (items == null)
                return;

            foreach (var item in items)
            {
                AddItem(item);
            }

            Content = ContentStack;
        }

        static void DisposeChildView(ContentControl view)
        {
            // Clearing the template first makes OnContentTemplateChanged drop the content view;
            // clearing BindingContext releases the item.
            view.ContentTemplate = null;
            view.Content = null;
            view.BindingContext = null;
        }

        void AddItem(object item)
        {
            // BindingContext is set before ContentTemplate in this initializer, so the template
            // callback already sees the item when a DataTemplateSelector picks a template.
            var contentControl = new ContentControl
            {
                BindingContext = item,
                ContentTemplate = ItemTemplate,
            };
            if (ItemTapCommand != null)
            {
                var tapGesture = new TapGestureRecognizer
                {
                    Command = ItemTapCommand,
                    CommandParameter = item
                };

                contentControl.GestureRecognizers.Add(tapGesture);
            }

            ContentStack.Children.Add(contentControl);
        }


        /// <summary>
        /// Hosts one item: whenever ContentTemplate changes, it builds the view from it, resolving
        /// a DataTemplateSelector against the current BindingContext.
        /// </summary>
        public class ContentControl : ContentView
        {
            public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(
                nameof(ContentTemplate),
                typeof(DataTemplate),
                typeof(ContentControl),
                default(DataTemplate),
                BindingMode.OneWay,
                null,
                OnContentTemplateChanged
            );

            public DataTemplate ContentTemplate
            {
                get
                {
                    return (DataTemplate)this.GetValue(ContentTemplateProperty);
                }
                set
                {
                    this.SetValue(ContentTemplateProperty, value);
                }
            }

            private static void OnContentTemplateChanged(
                BindableObject bindable,
                object oldvalue,
                object newvalue
            )
            {
                var self = (ContentControl)bindable;

                var contentTemplate = self.ContentTemplate;
                if (contentTemplate != null)
                {
                    try
                    {
                        if (contentTemplate is DataTemplateSelector selector)
                        {
                            contentTemplate = selector.SelectTemplate(self.BindingContext, self);
                        }

                        // Content that is not a View becomes null through the as cast.
                        var view = contentTemplate.CreateContent() as Xamarin.Forms.View;
                        self.Content = view;

                    }
                    catch (System.Exception e)
                    {
                        // A failure while choosing or building the template shows the exception
                        // text in place of the item's view instead of throwing.
                        self.Content = new Label
                        {
                            Text = e.ToString()
                        };
                    }
                }
                else
                {
                    self.Content = null;
                }
            }
        }

    }
}
