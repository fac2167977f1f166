/*
 * Keeps an in-memory set of software keys in step with a keys provider and raises added and
 * removed events on a given SynchronizationContext. UpdateKeys does a full refresh; it runs from a
 * background thread every 10 seconds after Start and whenever authorization is gained. Single-key
 * changes arrive from the content service event monitor. Every change to the set takes the writer
 * side of an async reader-writer lock, and lookups take the reader side. Dispose detaches the
 * event subscriptions and stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DalraRex;
using Portable.Logger;
using System.Threading.Tasks;
using Pelteno.ContainerManager.V2;
using Nito.AsyncEx;
using Client.DataProviders.Portable.Interfaces;
using Client.Windows.Common.ContentService;

namespace Client.Windows.Common
{
	internal class KeysManager : IDisposable
	{
		public KeysManager(IKeysProvider keysProvider, IContentServiceEventMonitor contentServiceEventMonitor, IAuthorizationProvider authorizationProvider, 
			SynchronizationContext context)
		{
			_keysProvider = keysProvider;
			_contentServiceEventMonitor = contentServiceEventMonitor;
			_authorizationProvider = authorizationProvider;
			_context = context;

			SingletonLock = new object();

			// FindAcceptableKey selects keys whose DeviceId equals this string.
			_deviceId = Convert.ToBase64String(SkV2Api.GetDeviceInfoBytes());

			contentServiceEventMonitor.KeyAdded += EventMonitor_KeyAdded;
			contentServiceEventMonitor.KeyRemoved += EventMonitor_KeyRemoved;
			authorizationProvider.OnStateChanged += _authorizationProvider_OnStateChanged;
		}

		async void EventMonitor_KeyRemoved(object sender, KeyChangedEventArgs e)
		{
			using(await _rwlock.WriterLockAsync())
			{
				// The removal event is posted even when no key with this number was held.
				_availableKeys.RemoveWhere(k => string.Equals(k.Number, e.Number));

				NotifyKeyRemoved(e.Number);
			}
		}

		async void EventMonitor_KeyAdded(object sender, KeyChangedEventArgs e)
		{
			// The duplicate check and the insert happen under one writer lock, so two notices for
			// the same number cannot both add it.
			using (await _rwlock.WriterLockAsync()) {
				// it got added already
				if (
					_availableKeys.Any(k => string.Equals(k.Number, e.Number)))
					return;
				
				SoftwareKey key;
				try
				{
					// If the provider fails, the error is logged and the key is neither added nor
					// announced.
					key = await _keysProvider.Get (e.Number).ConfigureAwait(true);
				}
				catch (Exception ex)
				{
					Log.Error("KeysManager.EventMonitor_KeyAdded error {0}", ex.Message);
					return;
				}

				_availableKeys.Add (key);

				NotifyKeyAdded (e.Number);
			}
		}

		public void Dispose()
		{
			_authorizationProvider.OnStateChanged -= _authorizationProvider_OnStateChanged;
			_contentServiceEventMonitor.KeyAdded -= EventMonitor_KeyAdded;
			_contentServiceEventMonitor.KeyRemoved -= EventMonitor_KeyRemoved;

			Stop();
		}

		/// <summary>
		/// Start and restart monitoring service.
		/// </summary>
		public void Start()
		{
			lock (SingletonLock)
			{
				// already started.
				if (_monitorThread != null)
					return;

				// Clearing the signal lets a Start after Stop run the loop again.
				_stopSignal.Reset();

				_monitorThread = new Thread(ThreadLoop);
				_monitorThread.Start();
			}
		}

		/// <summary>
		/// Stop monitoring service.
		/// </summary>
		public void Stop()
		{
			lock (SingletonLock)
			{
				// already stopeed.
				if (_monitorThread == null)
					return;

				// Setting the signal wakes the loop's WaitOne, and Join then waits for the thread
				// to leave ThreadLoop.
				_stopSignal.Set();

				_monitorThread.Join();
				_monitorThread = null;
			}
		}

		void ThreadLoop()
		{
			// WaitOne returns true when the stop signal is set, ending the loop, and false after
			// the 10 second timeout, which starts another pass. UpdateKeys is not awaited here, so
			// the wait starts once the refresh reaches its first pending await.
			do
			{
				UpdateKeys();
			} while (!_stopSignal.WaitOne(10 * 1000));
		}

		public async Task UpdateKeys()
		{
			using (await _rwlock.WriterLockAsync())
			{
				try
				{
					if (!_authorizationProvider.IsAuthorized)
					{
						// Keys dropped because authorization is missing are cleared without
						// removed events.
						_availableKeys.Clear();
						return;
					}

					var serverKeys = await _keysProvider.Get();

					// The differences use the key type's equality; for local {A, B} and server {B,
					// C}, toRemove is {A}, toAdd is {C}, the set becomes {B, C}, and C's added
					// event is posted before A's removed event.
					var toRemove = _availableKeys.Except (serverKeys).ToList ();
					var toAdd = serverKeys.Except (_availableKeys).ToList ();

					_availableKeys.Clear ();
					_availableKeys.UnionWith(serverKeys);

					foreach(var k in toAdd)
						NotifyKeyAdded (k.Number);

					foreach(var k in toRemove)
						NotifyKeyRemoved (k.Number);
				}
				catch (Exception ex)
				{
					Log.Error("KeysManager.UpdateKeys error {0}", ex.Message);
				}
			}
		}

		private void NotifyKeyAdded(string keyNumber)
		{
			// Post queues the handler on the context rather than running it here, so subscribers
			// run on that context after the lock is released.
			_context.Post((state) => OnKeyAdded((KeyAddedEventArgs)state), new KeyAddedEventArgs(keyNumber));
		}

		private void NotifyKeyRemoved(string keyNumber)
		{
			_context.Post((state) => OnKeyRemoved((KeyRemovedEventArgs)state), new KeyRemovedEventArgs(keyNumber));
		}

		public event EventHandler<KeyAddedEventArgs> KeyAdded;

		protected virtual void OnKeyAdded(KeyAddedEventArgs e)
		{
			// Copying the delegate first means an unsubscribe between the null check and the call
			// cannot cause a null invocation.
			var handler = KeyAdded;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler<KeyRemovedEventArgs> KeyRemoved;

		protected virtual void OnKeyRemoved(KeyRemovedEventArgs e)
		{
			var handler = KeyRemoved;
			if (handler != null)
				handler(this, e);
		}

		public async Task<bool> IsKeyLoaded(string number)
		{
			// Readers can run together but wait while a refresh or single-key change holds the
			// writer lock.
			using (await _rwlock.ReaderLockAsync()) {
				return
					_availableKeys.Any(ak => Equals(ak, number));				
			}
		}

		public async Task<byte[]> GetKeyData(string number)
		{
			try
			{
				// This call reads from the provider directly without the lock; on failure it logs
				// and returns null.
				var data = await _keysProvider.GetData(number);
				return data;
			}
			catch (Exception ex)
			{
				Log.Error("KeysManager.GetKeyData error {0}", ex.Message);
			}

			return null;
		}

		public async Task<SoftwareKey> FindAcceptableKey(IEnumerable<SoftwareKey> leaseKeys = null)
		{
			using (await _rwlock.ReaderLockAsync()) {
				return
					(leaseKeys ?? _availableKeys)
							.FirstOrDefault (k => string.Equals (k.DeviceId, _deviceId));
			}
		}

		private async void _authorizationProvider_OnStateChanged(object sender, AuthChangeEventArgs e)
		{
			// Only gaining authorization triggers a refresh; losing it is handled by the next
			// UpdateKeys, which clears the set.
			if (e.Authorized)
				await UpdateKeys();
		}

		readonly AsyncReaderWriterLock _rwlock = new AsyncReaderWriterLock();
		readonly IKeysProvider _keysProvider;
		readonly IContentServiceEventMonitor _contentServiceEventMonitor;
		readonly IAuthorizationProvider _authorizationProvider;
		readonly SynchronizationContext _context;
		Thread _monitorThread;
		readonly string _deviceId;
		HashSet<SoftwareKey> _availableKeys = new HashSet<SoftwareKey> ();
		ManualResetEvent _stopSignal = new ManualResetEvent(false);
		object SingletonLock;
	}

	/// <summary>
	/// Carries the number of the key that joined the set; KeyRemovedEventArgs plays the same role
	/// for removals.
	/// </summary>
	public class KeyAddedEventArgs : EventArgs
	{
		public KeyAddedEventArgs(string number)
		{
			Number = number;
		}

		public string Number { get; protected set; }
	}

	public class KeyRemovedEventArgs : EventArgs
	{
		public KeyRemovedEventArgs(string number)
		{
			Number = number;
		}

		public string Number { get; protected set; }
	}
}
