using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AlleRo
{
    /// <summary>
    /// This is a <see cref="ObservableCollection{T}"/> that allows bulk operations
    /// such as adding multiple items at a time via <see cref="AddRange"/>. All
    /// the Add methods are ovewritten to raise <see cref="NotifyCollectionChangedAction.Reset"/> event.
    /// This has the benefit of being easily usable with the <see cref="INotifyCollectionChanged"/>
    /// interface which allows objects to subscribe to the <see cref="CollectionChanged"/> event that the
    /// collection raises. Without this, the client needs to subscribe to the <see cref="CollectionChanged"/>
    /// event and then iterate over the <see cref="NotifyCollectionChangedEventArgs.NewItems"/> property.
    /// </summary>
    public class AddRangeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// While true, OnCollectionChanged drops every event. Only CollectionChanged is filtered;
        /// the PropertyChanged events from each Add still fire.
        /// </summary>
        private bool _suppressNotification;

        public AddRangeObservableCollection()
        {
        }

        public AddRangeObservableCollection(IEnumerable<T> items)
        {
            AddRange(items);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            AddRangeInternal(items);
        }

        public void AddRange(List<T> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // An empty list returns before any event is raised, while the IEnumerable overload
            // still raises Reset for empty input.
            if (items.Count == 0)
                return;

            AddRangeInternal(items);
        }

        public void AddRange(params T[] items)
        {     
            AddRange(items.ToList());
        }

        public void SetRange(IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            SetRange(items.ToList());
        }

        public void SetRange(List<T> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // Suppression starts before Clear so that the clear's own Reset is dropped and
            // subscribers see only the single Reset at the end.
            _suppressNotification = true;

            Clear();

            AddRangeInternal(items);
        }

        private void AddRangeInternal(IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            _suppressNotification = true;

            foreach (T item in items)
            {
                // Each Add still changes the list; only its CollectionChanged event is swallowed.
                Add(item);
            }

            // Notification has to be re-enabled before the summary events, otherwise the final
            // Reset would be dropped too.
            _suppressNotification = false;

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

            // Trigger our event instead of the default one so that clients can 
            // take advantage of AddRange.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
