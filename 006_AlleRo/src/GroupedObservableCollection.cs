/*
 * Observable collection carrying a group key; the constructor fills it through Items, so no change
 * notifications are raised while filling.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AlleRo
{
    public class GroupedObservableCollection<TK, T> : ObservableCollection<T>
    {
        public TK Key { get; private set; }

        public GroupedObservableCollection(TK key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
            {
                Items.Add(item);
            }
        }
    }
}
