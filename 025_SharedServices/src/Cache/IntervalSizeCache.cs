using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Shared.Models;

namespace Shared.Services.Cache
{
    /// <summary>
    /// Caches the interval size by value for quick retrieval from memory and not database.
    /// </summary>
    public class IntervalSizeCache : IIntervalSizeCache
    {
        /// <summary>
        /// Static, so one lock is shared by every instance, although each instance has its own
        /// dictionary.
        /// </summary>
        private static readonly ReaderWriterLockSlim RepopulateLock = new ReaderWriterLockSlim();
        private readonly ConcurrentDictionary<long?, PointSize> _internalCache;

        public IntervalSizeCache()
        {
            _internalCache = new ConcurrentDictionary<long?, PointSize>();
        }

        public bool IsEmpty => _internalCache.IsEmpty;

        /// <summary>
        /// A null key is looked up as -1, the same key Populate uses for point sizes that have no
        /// Value.
        /// </summary>
        public bool TryGetValue(long? key, out PointSize value)
        {
            RepopulateLock.EnterReadLock();
            try
            {
                return _internalCache.TryGetValue(key ?? -1, out value); // Data sources in database use -1 to represent raw and -2 to represent average
                
            }
            finally
            {
                RepopulateLock.ExitReadLock();
            }
        }
        public IList<PointSize> GetAllPointSizes()
        {
            RepopulateLock.EnterReadLock();
            try
            {
                return _internalCache.Values.ToList();
            }
            finally
            {
                RepopulateLock.ExitReadLock();
            }
            
        }

        /// <summary>
        /// Clears and refills under the write lock, so readers never see a half-filled cache.
        /// Entries with the same Value overwrite each other, and the last one wins.
        /// </summary>
        public void Populate(IList<PointSize> values)
        {
            if (values == null) throw new System.ArgumentNullException(nameof(values));
            RepopulateLock.EnterWriteLock();
            try
            {
                _internalCache.Clear();
                foreach (var pointSize in values)
                {
                    _internalCache[pointSize.Value ?? -1] = pointSize; // Data sources in database use -1 to represent raw and -2 to represent average
                }
            }
            finally
            {
                RepopulateLock.ExitWriteLock();
            }
        }


    }
}
