/*
 * Keeps leases and their license records in two entity tables and tells listeners about lease
 * changes through events. Reads load the whole lease table and filter it in memory. Store raises
 * LeaseChanged only when it overwrites an existing lease. ResetFrom replaces the whole table with
 * a new list and works out which leases were removed, changed and added. Offline availability is
 * the one lease field kept locally: ResetFrom carries it over from the old rows, and DenyAll
 * clears it on every lease.
 */
using DalraRex;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ContentService.Data
{
    internal class LeasesRepository : ILeasesRepository
    {
        private readonly IEntityTable<LeaseItem> _leases;
        private readonly IEntityTable<LeaseLicenseItem> _licenses;

        public event EventHandler<LeaseEventArgs> LeaseAdded;
        public event EventHandler<LeaseEventArgs> LeaseRemoved;
        public event EventHandler<LeaseChangedEventArgs> LeaseChanged;

        public LeasesRepository(IDataContext dataContext)
        {
            _leases = dataContext.GetLeasesTable();
            _licenses = dataContext.GetLicensesTable();
        }
        
        public async Task<IEnumerable<LeaseItem>> GetAll()
        {
            return await _leases.SelectAll();
        }
        
        /// <summary>
        /// Leases marked as available offline.
        /// </summary>
        public async Task<IEnumerable<LeaseItem>> FindGranted()
        {
            IEnumerable<LeaseItem> all = await _leases.SelectAll();

            return all.Where( lease => lease.AvailableOffline );
        }

        public async Task<LeaseItem> Find( string leaseId )
        {
            return await _leases.Select( leaseId );
        }

        public async Task<IEnumerable<LeaseItem>> FindLeasesOf(string catalogId)
        {
            IEnumerable<LeaseItem> all = await _leases.SelectAll();
            // Leases with no catalog are skipped instead of being dereferenced; string.Equals also
            // matches a null catalog id against a null argument.
            return all.Where(lease => lease.Catalog != null && string.Equals(lease.Catalog.Id, catalogId));
        }

        public async Task<LeaseItem> FindBinded(string catalogId, string keyNumber)
        {
            IEnumerable<LeaseItem> all = await _leases.SelectAll();
            // First lease of the catalog that BindedWith accepts for the key number, or null if
            // none does.
            return all.Where(lease => lease.Catalog != null && string.Equals(lease.Catalog.Id, catalogId) && lease.BindedWith(keyNumber)).FirstOrDefault();
        }

        public async Task Store( LeaseItem lease )
        {
            LeaseItem existing = await _leases.Select( lease.Id );

            // The existing row is read before this overwrite, because the old value is needed for
            // the change event.
            await _leases.Insert(lease, true);

            // A lease that did not exist before raises no event at all, not even LeaseAdded. An
            // overwrite raises LeaseChanged even when nothing in the lease differs.
            if (existing != null && LeaseChanged != null)
            {
                var changed = new[] { new LeaseChangedPair { Old = existing, New = lease } };
                LeaseChanged( this, new LeaseChangedEventArgs { AccountId = lease.AccountId, Changed = changed } );
            }
        }
        
        /// <summary>
        /// The source is materialised once with ToList, so the same objects are stored, compared
        /// and sent in the events.
        /// </summary>
        public async Task ResetFrom( string accountId, IEnumerable<LeaseItem> source)
        {
            var newLeases = source.ToList();

            var currentLeases = await _leases.SelectAll();

            Dictionary<string, bool> offlineStates = new Dictionary<string, bool>();
            foreach ( var old in currentLeases )
            {
                // Dictionary.Add throws if two stored leases share an Id.
                offlineStates.Add(old.Id, old.AvailableOffline);
            }
            foreach ( var newLease in newLeases )
            {
                // Only leases already known keep their offline flag. New ones keep whatever value
                // the source gave them.
                if ( offlineStates.ContainsKey(newLease.Id) )
                {
                    newLease.AvailableOffline = offlineStates[newLease.Id];
                }
            }

            // The table is replaced before the differences are worked out, so listeners that read
            // the repository see the new state.
            await _leases.ReplaceWith(newLeases);

            //test whether there are removed/added/changed leases:

            var added = newLeases.Except(currentLeases);
            // Except uses LeaseItem's own equality, while changed below matches old and new leases
            // by Id.
            var removed = currentLeases.Except(newLeases);

            // A lease counts as changed only if its key list or its catalog's platform support
            // differs in order or content. Other field changes raise no event.
            var changed =
                newLeases.Join(currentLeases, nl => nl.Id, cl => cl.Id, (nl, cl) => new { nl, cl })
                    .Where(
                        b =>
                            !b.nl.Keys.SequenceEqual(b.cl.Keys) ||
                            !b.nl.Catalog.PlatformSupport.SequenceEqual(b.cl.Catalog.PlatformSupport))
                    .Select(b => b.nl);

            // Events are raised in this order: removed, changed, added. Each is raised only when
            // it has a listener and a non-empty set.
            if ( LeaseRemoved != null && removed.Count() > 0 )
            {
                LeaseRemoved( this, new LeaseEventArgs{ AccountId = accountId, Leases = removed.ToArray() } );
            }

            var diffChanged = new List<LeaseChangedPair>();
            foreach ( var item in changed )
            {
                // Finds the old lease again by Id so the event carries both versions.
                LeaseItem oldLease = currentLeases.FirstOrDefault( l => l.Id == item.Id );
                diffChanged.Add( new LeaseChangedPair { New = item, Old = oldLease } );
            }

            if (LeaseChanged != null && diffChanged.Count() > 0)
            {
                LeaseChanged(this, new LeaseChangedEventArgs { AccountId = accountId, Changed = diffChanged.ToArray() });
            }

            if (LeaseAdded != null && added.Count() > 0)
            {
                LeaseAdded(this, new LeaseEventArgs { AccountId = accountId, Leases = added.ToArray() });
            }
        }

        public async Task<LeaseLicenseItem> GetLicenseItem( string leaseId, string keyNumber )
        {
            // License rows are keyed by an id built from the lease id and the key number.
            return await _licenses.Select( LeaseLicenseItem.MakeId( leaseId, keyNumber ) );
        }

        public async Task DenyAll()
        {
            var leases = await _leases.SelectAll();
            foreach ( LeaseItem lease in leases )
            {
                lease.AvailableOffline = false;
                // Each lease goes through Store, so every lease raises its own LeaseChanged event
                // instead of one batch.
                await Store(lease);
            }
        }
    }
}
