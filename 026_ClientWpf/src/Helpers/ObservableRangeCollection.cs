using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;


namespace Client.Wpf.Helpers
{

    /// <summary>
    /// Provides an option for working with ObservableCollections where needed to add a range of items to the collection
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {

        #region AddRange
        /// <summary>
        /// Extends the underlying Observable Collection with the range function
        /// </summary>
        public void AddRange(IEnumerable<T> collection, bool replace = false)
        {
            // simple parameter checking
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            // if the collection is empty and nothing is being replaced return immediately
            if (!replace && !(collection as IList<T> ?? collection.ToList()).Any())
            {
                // The input is materialized only to test for emptiness. An empty sequence added
                // without replace raises no events and returns early.
                return;
            }

            // check for reentrancy only once per set instead of on each individual update
            CheckReentrancy();

            // perform the add/set operation
            if (replace)
            {
                // Writing to Items bypasses the per-item notifications of ObservableCollection, so
                // listeners hear nothing until the events below.
                Items.Clear();
            }
            foreach (var i in collection)
            {
                Items.Add(i);
            }

            // notify the underlying structure that things have been changed
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // A single Reset stands in for all the per-item events, and bound views re-read the
            // whole list. The two property notifications come first so Count and indexer bindings
            // refresh too.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Extends the underlying Observable Collection with the range function
        /// </summary>
        public void Replace(IEnumerable<T> collection)
        {
            // Replace clears the list and refills it, leaving it empty when the new sequence is
            // empty.
            AddRange(collection, true);
        }
        #endregion

        #region Constructors
        // Mimic constructors from so other can quickly set up a backing list if desired

        /// <summary>
        /// Constructor with the collection to hold the items.
        /// </summary>
        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ObservableRangeCollection()
        {
        }
        #endregion
    }
}
