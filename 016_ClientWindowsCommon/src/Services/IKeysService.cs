/*
 * Describes a keys service that can be started and stopped. It refreshes keys, returns raw key
 * data by number, selects an acceptable software key and raises events when keys are added or
 * removed.
 */
using DalraRex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Windows.Common.Services
{
    public interface IKeysService
    {
        #region public methods

        Task UpdateKeys();
        /// <summary>
        /// leaseKeys defaults to null, so callers may omit it.
        /// </summary>
        Task<SoftwareKey> FindAcceptableKey(IEnumerable<SoftwareKey> leaseKeys = null);

        Task<byte[]> GetKeyData(string number);

        void Start();

        void Stop();

        #endregion

        #region public events

        event EventHandler<KeyAddedEventArgs> KeyAdded;

        event EventHandler<KeyRemovedEventArgs> KeyRemoved;

        #endregion
    }
}
