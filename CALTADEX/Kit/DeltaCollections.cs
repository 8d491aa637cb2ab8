/*
 * Keeps an observable list of row wrappers in step with a plain sequence of values, reusing
 * existing rows instead of rebuilding them. Each wrapper is a TLDict holding its value under the
 * key "item", so assigning a new value raises PropertyChanged("item") on that row. The collection
 * itself raises add or remove only when the length changes. sync trims surplus rows from the
 * front, then overwrites or appends row by row and stamps each row with its position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CALTADEX.Kit
{
    public class DeltaItem<T> : TLDict where T : struct
    {
        public T item
        {
            // Throws until a value has been assigned; tryGetItem is the form that does not throw.
            get { return contains("item") ? valueForKey<T>("item").Value : throw new ApplicationException("no item in container"); }
            set { this["item"] = value; }
        }

        public int index { get; private set; }

        public bool tryGetItem(out T item)
        {
            if (contains("item"))
            {
                item = this.item;
                return true;
            }

            item = default(T);
            return false;
        }

        internal void setIndex(int index)
        {
            this.index = index;
        }
    }

    public class DeltaCollection<T> : ObservableCollection<DeltaItem<T>> where T : struct
    {
        public DeltaCollection()
        {
        }
        public DeltaCollection(IEnumerable<T> items)
        {
            sync(items);
        }

        public void sync(IEnumerable<T> items)
        {
            var itemsLength = items?.Count() ?? 0;

            // Surplus rows go from the front: with five rows and three values, rows 0 and 1 are
            // removed and the remaining three are overwritten with the new values at indexes 0 to
            // 2.
            while (Count > itemsLength)
                RemoveAt(0);

            if (items != null)
            {
                var i = 0;
                foreach (var v in items)
                {
                    if (i >= Count)
                    {
                        // add
                        Add(new DeltaItem<T> { item = v });
                    }
                    else
                    {
                        // mutate as needed
                        this[i].item = v;
                    }

                    // Re-stamped on every pass because removals from the front shift each
                    // surviving row's position.
                    this[i].setIndex(i);
                    ++i;
                }
            }
        }
    }

    public class DeltaObject<T> : TLDict where T : class
    {
        public T item
        {
            // Returns null when no value has been assigned.
            get { return objectForKey<T>("item"); }
            set { this["item"] = value; }
        }

        public int index { get; private set; }
        internal void setIndex(int index)
        {
            this.index = index;
        }
    }
    
    public class DeltaObjectCollection<T> : ObservableCollection<DeltaObject<T>>  where T : class
    {
        public DeltaObjectCollection()
        {
        }
        public DeltaObjectCollection(IEnumerable<T> items)
        {
            sync(items);
        }

        public void sync(IEnumerable<T> items)
        {
            var itemsLength = items.Count();

            while (Count > itemsLength)
                RemoveAt(0);

            var i = 0;
            foreach (var v in items)
            {
                if (i >= Count)
                {
                    // add
                    Add(new DeltaObject<T> { item = v });
                }
                else
                {
                    // mutate as needed
                    this[i].item = v;
                }

                this[i].setIndex(i);
                ++i;
            }
        }
    }
}
