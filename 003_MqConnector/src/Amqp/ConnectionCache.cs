/*
 * Concurrent map from broker Address to IConnection, with address equality decided by the comparer
 * passed in. Disposing or finalizing disposes every cached connection but leaves the entries in
 * the map.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Amqp;

namespace MqConnector.Amqp
{
    public class ConnectionCache : ConcurrentDictionary<Address, IConnection>, IConnectionCache
    {
        public ConnectionCache(IEqualityComparer<Address> addressComparer) : base(addressComparer) {}
        
        private void ReleaseUnmanagedResources()
        {
            foreach (var connection in Values)
            {
                connection.Dispose();    
            }            
        }

        public void Dispose()
        {
            ReleaseUnmanagedResources();
            System.GC.SuppressFinalize(this);
        }

        ~ConnectionCache()
        {
            ReleaseUnmanagedResources();
        }
    }
}
