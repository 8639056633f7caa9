using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Hal
{
    /// <summary>
    ///     Represents a collection resource.
    /// </summary>
    /// <typeparam name="T">The type of resource the collection holds.</typeparam>
    public class ResourceCollection<T> : Resource, IResourceCollection, ICollection<T>
    {
        /// <summary>
        ///     Creates a new instance of the <see cref="ResourceCollection{T}" /> class.
        /// </summary>
        /// <param name="resourceName">
        ///     The name of the collection.
        /// </param>
        /// <param name="resources">The collection of items to include in this resource.</param>
        protected internal ResourceCollection(string resourceName,
            IEnumerable<T> resources)
        {
            // The name replaces the Resources property name when the converter writes the items,
            // so it may not be null or empty.
            if (string.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            Name = resourceName;

            // An IList is kept as is, not copied. Changes to the caller's list show up here, and
            // Add or Remove here change the caller's list. Any other sequence is enumerated once
            // into a new list, and null gives an empty list.
            Resources = resources as IList<T> ?? resources?.ToList() ?? new List<T>();
        }

        /// <summary>
        /// Internal, so users go through the ICollection members. The converter finds it by name.
        /// </summary>
        internal IList<T> Resources { get; }

        /// <summary>
        ///     The name of the collection.
        /// </summary>
        [IgnoreDataMember]
        public string Name { get; }

        /// <summary>
        ///     Returns an enumerator to iterate over the collection.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates the wrapped list directly, so changing the collection while enumerating
            // follows that list's rules; List<T> throws.
            return Resources.GetEnumerator();
        }

        /// <summary>
        ///     Returns an enumerator to iterate over the collection.
        /// </summary>
        /// <returns>The enumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        ///     Add an item to the collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(T item)
        {
            // Add, Clear and Remove throw NotSupportedException when the wrapped list is
            // read-only, for example an array passed in. IsReadOnly reports this.
            Resources.Add(item);
        }

        /// <summary>
        ///     Clears out all items in the list.
        /// </summary>
        public void Clear()
        {
            Resources.Clear();
        }

        /// <summary>
        ///     Determines if the item is contained within this collection.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <returns><see langword="true" /> if the item is in the list, otherwise <see langword="false" />.</returns>
        public bool Contains(T item)
        {
            return Resources.Contains(item);
        }

        /// <summary>
        ///     Copies the collection to an array.
        /// </summary>
        /// <param name="array">The array in which to copy items to.</param>
        /// <param name="arrayIndex">The starting index in the array in which to start putting items into.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            Resources.CopyTo(array, arrayIndex);
        }

        /// <summary>
        ///     Removes an item from this collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>
        ///     <see langword="true" /> if the item was successfully removed; <see langword="false" /> if the item wasn't there to
        ///     remove.
        /// </returns>
        public bool Remove(T item)
        {
            return Resources.Remove(item);
        }

        /// <summary>
        ///     The number of items in the collection.
        /// </summary>
        public int Count => Resources.Count;

        /// <summary>
        ///     Determines if this collection is read-only.
        /// </summary>
        [IgnoreDataMember]
        public bool IsReadOnly => Resources.IsReadOnly;
    }
}
