/*
 * Keeps a process-wide list of account and connection id pairs, so the connections for an account
 * can be looked up. Map adds a pair, Unmap drops pairs by connection id, and GetClientConnections
 * reads them; all three hold the same mutex, so the list is never used by two threads at once.
 */
using Portable.Logger;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ContentService.WebApplication.Events
{
    internal class ConnectionsMapper
    {
        private readonly Mutex _guard = new Mutex();

        public static ConnectionsMapper Instance = new ConnectionsMapper();

        private readonly List<AccountConnectionPair> _users = new List<AccountConnectionPair>();

        private ConnectionsMapper()
        {
        }

        public IList<string> GetClientConnections(string accountId)
        {
            _guard.WaitOne();
            try
            {
                // ToList builds a new list while the lock is held, so callers get a snapshot and
                // not the shared list.
                return _users.Where(p => p.AccountId == accountId).Select(p => p.ConnectionId).ToList();
            }
            finally
            {
                _guard.ReleaseMutex();
            }
        }

        internal void Map(string accountId, string connectionId)
        {
            _guard.WaitOne();
            try
            {
                // The early return still runs finally, so the mutex is released.
                if (null == accountId) return;

                Log.Instance.Debug(string.Format("ConnectionsMapper.Map. Account {0} Connection id {1}", accountId, connectionId));
                // Pairs are not checked for duplicates: mapping the same pair twice returns its
                // connection id twice.
                _users.Add(new AccountConnectionPair { AccountId = accountId, ConnectionId = connectionId });
            }
            finally
            {
                _guard.ReleaseMutex();
            }
        }

        internal void Unmap(string connectionId)
        {
            _guard.WaitOne();
            try
            {
                // Removes every pair with this connection id, whatever the account; an unknown id
                // removes nothing.
                _users.RemoveAll(u => u.ConnectionId == connectionId);
                Log.Instance.Debug(string.Format("ConnectionsMapper.Unmap Connection id {0}", connectionId));
            }
            finally
            {
                _guard.ReleaseMutex();
            }
        }

        private class AccountConnectionPair
        {
            public string AccountId { get; set; }

            public string ConnectionId { get; set; }
        }
    }
}
