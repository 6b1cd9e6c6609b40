using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Evvovik.Diagnostics;

namespace Evvovik.SivisionConnect.Server.Shared
{
    /// <summary>
    /// Represents a first-in, first-out collection of objects. If an item is in the preferedItems then the order of the contained items
    /// will be the same as the one in the preferedItems and the itemsNotInPrefered will be ordered as inserted event as the itemsInPrefered.
    /// </summary>
    /// <typeparam name="T">Specifies the type of items in the queue.</typeparam>
    public class MountQueue<T> : IEnumerable<T>, System.Collections.ICollection
    {
        /// <summary>
        /// Items[0] is the active item. The list object doubles as the lock target and SyncRoot, so
        /// Sort and NeglectedItem update its contents in place instead of replacing it.
        /// </summary>
        private List<T> _Items = null;
        private T _neglectedItem = default(T);

        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="MountQueue{T}"/> class.
        /// </summary>
        public MountQueue()
        {
            // Adding to PreferredItems re-sorts the queue at once; removals and clears fire too
            // but do not trigger a re-sort.
            var preferredItems = new ObservableCollection<T>();
            preferredItems.CollectionChanged += PreferredItemsCollectionChanged;
            PreferredItems = preferredItems;
            Items = new List<T>();
        }

        /// <summary>
        /// Gets the queued items
        /// </summary>
        /// <value>
        /// The queued items
        /// </value>
        protected virtual List<T> Items
        {
            get { return _Items; }
            set
            {
                // Logs only when a different list instance is assigned; in-place edits are logged
                // by the callers themselves.
                if (!ReferenceEquals(value, _Items))
                {
                    _Items = value;
                    AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => ItemsAsString);
                }
            }
        }

        /// <summary>
        /// Gets the list of the queue's items as string
        /// </summary>
        /// <value>
        /// The items as string
        /// </value>
        protected virtual string ItemsAsString
        {
            get { return "(" + AppLogHelper.ToString(Items, ", ") + ")"; }
        }

        /// <summary>
        /// Gets or sets the item to treat as neglected. If in the queue, the neglected item gets the lowest priority, even if it's the stored active item.
        /// </summary>
        /// <remarks>The use of locks is in conjunction with the use of <see cref="Items"/> with the appropriate <see cref="Monitor" /> lock.</remarks>
        public virtual T NeglectedItem
        {
            get { return _neglectedItem; }
            set
            {
                lock (Items)
                {
                    _neglectedItem = value;
                    // The reordering is built on a copy so that listeners to ActiveItemChanging
                    // still see the old order.
                    var newCollection = Items.ToList();
                    // A neglected item that is not queued only gets stored; it is moved to the end
                    // by a later Enqueue.
                    if (!newCollection.Contains(NeglectedItem)) return;
                    var neglectedItem = NeglectedItem;
                    newCollection.Remove(neglectedItem);
                    newCollection.Add(neglectedItem);
                    // Example: with (A, B) and A set as neglected, the order becomes (B, A), the
                    // active item changes from A to B, and both events fire.
                    var oldActiveItem = Items.Select(item => item).FirstOrDefault();
                    var newActiveItem = newCollection.Select(item => item).FirstOrDefault();
                    if (!AreEqual(oldActiveItem, newActiveItem))
                    {
                        var changeArgs = new ActiveItemChangeEventArgs<T>(oldActiveItem, newActiveItem);
                        OnActiveItemChanging(changeArgs);
                        ReplaceItems(newCollection);
                        OnActiveItemChanged(changeArgs);
                    }
                    else
                    {
                        ReplaceItems(newCollection);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a collection of preferred items
        /// </summary>
        /// <value>
        /// The preferred items.
        /// </value>
        public virtual IList<T> PreferredItems { get; private set; }

        /// <summary>
        /// Determines whether the spcified objects are equal
        /// </summary>
        protected virtual bool AreEqual(T a, T b)
        {
            // Two nulls count as equal; when only one side is null, Equals is called on the
            // non-null side.
            if (!ReferenceEquals(a, null) || !ReferenceEquals(b, null))
            {
                if ((!ReferenceEquals(a, null) && a.Equals(b)) || (!ReferenceEquals(b, null) && b.Equals(a)))
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves the neglected item to the end of the given list, if present.
        /// </summary>
        private void MoveNeglectedItemToEnd(List<T> items)
        {
            if (items.Contains(NeglectedItem))
            {
                var neglectedItem = NeglectedItem;
                items.Remove(neglectedItem);
                items.Add(neglectedItem);
            }
        }

        private void ReplaceItems(List<T> newCollection)
        {
            Items.Clear();
            Items.AddRange(newCollection);
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => ItemsAsString);
        }

        /// <summary>
        /// Sorts the items based on the preferedItems.
        /// </summary>
        protected virtual void Sort()
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Sorting");
            lock (Items)
            {
                var newCollection = Items.ToList();
                var preferedItems = PreferredItems.ToList();

                // Items missing from PreferredItems share the rank int.MaxValue, so they follow
                // all preferred items and keep their current relative order. Example: with
                // preferred (C, A) and items (A, B, C), the result is (C, A, B).
                newCollection.Sort((T a, T b) =>
                {
                    var result = 0;

                    if (!AreEqual(a, b))
                    {
                        var indexOfPreferedItemA = preferedItems.IndexOf(a);
                        indexOfPreferedItemA = (indexOfPreferedItemA < 0) ? int.MaxValue : indexOfPreferedItemA;
                        var indexOfPreferedItemB = preferedItems.IndexOf(b);
                        indexOfPreferedItemB = (indexOfPreferedItemB < 0) ? int.MaxValue : indexOfPreferedItemB;

                        if (indexOfPreferedItemA < indexOfPreferedItemB)
                        {
                            result = -1; // item1 should end up before item2
                        }
                        else if ((indexOfPreferedItemB < indexOfPreferedItemA))
                        {
                            result = 1; // item2 should end up before item1
                        }
                        else
                        {
                            // The index is looked up in Items, the unsorted original, because
                            // newCollection is being reordered in place while the comparison runs.
                            var indexOfItemA = Items.IndexOf(a);
                            var indexOfItemB = Items.IndexOf(b);

                            if (indexOfItemA < indexOfItemB)
                            {
                                return -1;
                            }
                            if (indexOfItemB < indexOfItemA)
                            {
                                return 1;       
                            }
                        }
                    }

                    return result;
                });

                MoveNeglectedItemToEnd(newCollection);

                // The change events fire only when the head actually differs. The new order is
                // copied in between Changing and Changed so that each handler sees the matching
                // state.
                var oldActiveItem = Items.Select(item => item).FirstOrDefault();
                var newActiveItem = newCollection.Select(item => item).FirstOrDefault();
                if (!AreEqual(oldActiveItem, newActiveItem))
                {
                    var changeArgs = new ActiveItemChangeEventArgs<T>(oldActiveItem, newActiveItem);
                    OnActiveItemChanging(changeArgs);
                    ReplaceItems(newCollection);
                    OnActiveItemChanged(changeArgs);
                }
                else
                {
                    ReplaceItems(newCollection);
                }
            }
        }

        private void PreferredItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Notifications without new items, such as Remove or Reset, leave the current order
            // alone.
            if (e.NewItems == null || e.NewItems.Count == 0)
            {
                return;
            }
            Sort();
        }
        /// <summary>
        /// Gets the 'Top' item in the queue or default(T) if the queue is empty
        /// </summary>
        /// <value>
        /// The item
        /// </value>
        public virtual T ActiveItem
        {
            get
            {
                // Returns default(T) on an empty queue instead of the exception Peek would throw.
                return Count == 0 ? default(T) : Peek();
            }
        }

        /// <summary>
        /// Occurs when [active item changing]
        /// </summary>
        public event EventHandler<ActiveItemChangeEventArgs<T>> ActiveItemChanging;

        /// <summary>
        /// Called when [active item changing].
        /// </summary>
        /// <param name="e">The <see cref="ActiveItemChangeEventArgs{T}"/> instance containing the event data.</param>
        protected virtual void OnActiveItemChanging(ActiveItemChangeEventArgs<T> e)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Active item changing " + e);
            if (ActiveItemChanging != null)
            {
                ActiveItemChanging(this, e);
            }
        }

        /// <summary>
        /// Occurs when [active item changed]
        /// </summary>
        public event EventHandler<ActiveItemChangeEventArgs<T>> ActiveItemChanged;

        /// <summary>
        /// Called when [active item changed].
        /// </summary>
        /// <param name="e">The <see cref="ActiveItemChangeEventArgs{T}"/> instance containing the event data.</param>
        protected virtual void OnActiveItemChanged(ActiveItemChangeEventArgs<T> e)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Active item changed " + e);
            if (ActiveItemChanged != null)
            {
                ActiveItemChanged(this, e);
            }
        }

        /// <summary>
        /// Gets the number of <see cref="T"/> contained in the  class.
        /// </summary>
        /// <returns>
        /// Returns the number of elements contained in the  class.
        /// </returns>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Determines whether an element is in the  class.
        /// </summary>
        /// <param name="item">The <see cref="T"/> to locate in the queue.</param>
        /// <returns>
        /// true if item is found in the queue; otherwise, false.
        /// </returns>
        public bool Contains(T item)
        {
            lock (Items)
            {
                return Items.Contains(item);
            }
        }

        /// <summary>
        /// Adds the specified item to the queue.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <returns>The instance the item was added to.</returns>
        public virtual MountQueue<T> Enqueue(T item)
        {
            // parameter validation
            if (item == null) throw new ArgumentNullException("item");
            lock (Items)
            {
                if (!Items.Contains(item))
                {
                    // prepend item only if there are less items or another item has less or equal preference when already present
                    var oldItemIndex = (ActiveItem == null) ? -1 : PreferredItems.IndexOf(ActiveItem);
                    var newItemIndex = PreferredItems.IndexOf(item);
                    // A new item takes the front only if the queue is empty, or it is not the
                    // neglected item and either the head is the neglected item or it is preferred and
                    // ranks ahead of the current head; otherwise it is appended at the end.
                    if (Items.Count == 0 || (!AreEqual(item, NeglectedItem) && (AreEqual(Items[0], NeglectedItem) || (newItemIndex >= 0 && (oldItemIndex < 0 || newItemIndex < oldItemIndex)))))
                    {
                        // insert new item at front (fires changed events)
                        var oldActiveItem = (Items.Count <= 0) ? default(T) : Items[0];
                        var newActiveItem = item;
                        var changeArgs = new ActiveItemChangeEventArgs<T>(oldActiveItem, newActiveItem);
                        OnActiveItemChanging(changeArgs);
                        // Insert happens between Changing and Changed so that Changing handlers
                        // still see the old head.
                        Items.Insert(0, item);
                        OnActiveItemChanged(changeArgs);
                    }
                    else
                    {
                        // append item
                        Items.Add(item);
                    }
                    MoveNeglectedItemToEnd(Items);
                    AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => ItemsAsString);
                }
                else
                {
                    // Duplicates are rejected so that each item holds exactly one position in the
                    // queue.
                    throw new InvalidOperationException("Queue already contains the specified item: " + item);
                }
            }
            return this;
        }

        /// <summary>
        /// Removes and returns the highest priority item in the queue.
        /// </summary>
        public virtual T Dequeue()
        {
            lock (Items)
            {
                // Throws InvalidOperationException on an empty queue.
                AssertNotEmpty(true);
                var oldActiveItem = Items[0];
                // With one item left, the change is reported as going to default(T).
                var newActiveItem = (Items.Count <= 1) ? default(T) : Items[1];
                var changeArgs = new ActiveItemChangeEventArgs<T>(oldActiveItem, newActiveItem);
                OnActiveItemChanging(changeArgs);
                Items.RemoveAt(0);      // removes the active item
                OnActiveItemChanged(changeArgs);
                AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => ItemsAsString);
                return oldActiveItem;
            }
        }

        /// <summary>
        /// Asserts the queue is not empty.
        /// </summary>
        /// <param name="throwException">if set to <c>true</c> and the stack is empty, throws an Exception.</param>
        protected virtual bool AssertNotEmpty(bool throwException)
        {
            var result = Count == 0;
            if (result)
            {
                if (throwException)
                {
                    throw new InvalidOperationException("The queue is empty");
                }
            }
            return !result;
        }

        /// <summary>
        /// Removes the specified item from the queue.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        /// <remarks>This method has no effect if item is not in the queue.</remarks>
        public MountQueue<T> Remove(T item)
        {
            lock (Items)
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Removing " + item);
                var index = Items.IndexOf(item);
                // Removing the head goes through Dequeue so the change events fire; removing any
                // other item changes nothing visible and fires no events. An absent item (index
                // -1) is ignored.
                if (index == 0)
                {
                    Dequeue();
                }
                else if (index > 0)
                {
                    Items.RemoveAt(index);
                    AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => ItemsAsString);
                }
            }
            return this;
        }

        /// <summary>
        /// Returns the highest priority item in the queue but does not remove it.
        /// </summary>
        /// <returns>The highest priority item in the queue.</returns>
        public T Peek()
        {
            lock (Items)
            {
                AssertNotEmpty(true);
                return Items[0];
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            // The enumerator is taken without the lock, so changes to the queue made during
            // enumeration can make it throw.
            return Items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            // The cast throws InvalidCastException unless the array is actually a T[].
            CopyTo((T[]) array, index);
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            // Reported as true although enumeration and CopyTo do not lock; callers that need
            // consistency should lock SyncRoot.
            get { return true; }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get { return Items; }
        }

        /// <summary>
        /// Copies the elements of the queue to the specified array, starting at the specified index.
        /// </summary>
        public virtual void CopyTo(T[] array, int index)
        {
            Items.CopyTo(array, index);
        }
    }

    /// <summary>
    /// Describes a change of the head item. Either side is default(T) when the queue is or becomes
    /// empty.
    /// </summary>
    public class ActiveItemChangeEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveItemChangeEventArgs{T}"/> class.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        public ActiveItemChangeEventArgs(T from, T to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public T From { get; protected set; }

        /// <summary>
        /// Gets the target.
        /// </summary>
        /// <value>
        /// The target.
        /// </value>
        public T To { get; protected set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "From={0}, To={1}", From, To);
        }
    }
}
