/*
 * Wraps a KeysManager built from the content client's keys, event, and authorization providers. It
 * forwards each call to that manager and re-raises the manager's key added and removed events with
 * this service as the sender. The manager receives SynchronizationContext.Current at construction,
 * which is null on a thread without one, so the thread that creates the service decides which
 * context is handed over. Start and Stop control the manager, and Dispose disposes it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalraRex;

namespace Client.Windows.Common.Services
{
    internal class KeysService : IKeysService, IDisposable
    {
        private readonly KeysManager _keysManager;

        public KeysService(IContentClientService contentClientService)
        {
            _keysManager = new KeysManager(contentClientService.KeysProvider, contentClientService.EventMonitor, contentClientService.AuthorizationProvider, SynchronizationContext.Current);
            _keysManager.KeyAdded += _keysManager_KeyAdded;
            _keysManager.KeyRemoved += _keysManager_KeyRemoved;
        }
        public event EventHandler<KeyAddedEventArgs> KeyAdded;
        public event EventHandler<KeyRemovedEventArgs> KeyRemoved;

        public Task UpdateKeys()
        {
            return _keysManager.UpdateKeys();
        }

        public void Dispose()
        {
            _keysManager.Dispose();
        }

        /// <summary>
        /// A null leaseKeys, the default, is passed on to the manager unchanged.
        /// </summary>
        public Task<SoftwareKey> FindAcceptableKey(IEnumerable<SoftwareKey> leaseKeys = null)
        {
            return _keysManager.FindAcceptableKey(leaseKeys);
        }

        public Task<byte[]> GetKeyData(string number)
        {
            return _keysManager.GetKeyData(number);
        }

        public void Start()
        {
            _keysManager.Start();
        }

        public void Stop()
        {
            _keysManager.Stop();
        }

        /// <summary>
        /// Handlers see this service as the sender rather than the manager, and the event args
        /// object is passed through unchanged.
        /// </summary>
        protected virtual void OnKeyAdded(KeyAddedEventArgs e)
        {
            KeyAdded?.Invoke(this, e);
        }

        protected virtual void OnKeyRemoved(KeyRemovedEventArgs e)
        {
            KeyRemoved?.Invoke(this, e);
        }

        private void _keysManager_KeyAdded(object sender, KeyAddedEventArgs e)
        {
            OnKeyAdded(e);
        }

        private void _keysManager_KeyRemoved(object sender, KeyRemovedEventArgs e)
        {
            OnKeyRemoved(e);
        }
    }
}
