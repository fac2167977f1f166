/*
 * Holds one process-wide AppDataClass, built lazily from a factory delegate. SetInstance registers
 * the delegate and drops any cached object. The first later read of Current then invokes the
 * delegate under the shared lock and caches the result.
 */
namespace Client.Wpf.Helpers
{
	public class AppDataStatic
	{
		// объект синхронизации доступа к экземпляру
		private static readonly object InstanceLocker;

		static AppDataStatic()
		{
			InstanceLocker = new object();
		}

		public static AppDataClass Current
		{
			get
			{
				lock (InstanceLocker)
				{
					// Returns null until a delegate has been registered.
					if (_instance == null)
					{
						if (_instanceDelegate != null)
							_instance = _instanceDelegate();
					}
					return _instance;
				}
			}

		}


		public static void SetInstance(AppDataClassDelegate ctorDelegate)
		{
			lock (InstanceLocker)
			{
				_instance = null;
				_instanceDelegate = ctorDelegate;
			}
		}

		private static AppDataClass _instance;
		private static AppDataClassDelegate _instanceDelegate;

	}


	public  class AppDataClass
	{
		/// <summary>
		/// These flags and icon strings are fixed values.
		/// </summary>
		public bool StoreButtonVisible => false;
		public bool CollectionButtonContainsTitle => false;
		public bool StoreCenterButtonVisible => false;
		public string StoreIconText => "\uf07a";
		public string CollectionIconText => "\uf0f2";
	}
}
