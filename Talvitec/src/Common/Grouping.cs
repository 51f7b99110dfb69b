using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Talvitec.Common
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            // Adding through Items bypasses CollectionChanged, so filling a group raises no
            // events.
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
