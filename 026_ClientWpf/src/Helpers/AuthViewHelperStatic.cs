/*
 * Keeps one IAuthViewHelper per process, created on the first read of Current from the delegate
 * last passed to SetInstance. Both members share one lock, and re-registering discards the cached
 * helper so the next read rebuilds it.
 */
namespace Client.Wpf.Helpers
{
	public static class AuthViewHelperStatic
	{
		// объект синхронизации доступа к экземпляру
		private static readonly object InstanceLocker;

		static AuthViewHelperStatic()
		{
			InstanceLocker = new object();
		}

		public static IAuthViewHelper Current
		{
			get
			{
				lock (InstanceLocker)
				{
					if (_instance == null)
					{
						if (_instanceDelegate != null)
							_instance = _instanceDelegate();
					}
					return _instance;
				}
			}
			
		}


		public static void SetInstance(AuthViewHelperDelegate authViewHelperDelegate)
		{
			lock (InstanceLocker)
			{
				_instance = null;
				_instanceDelegate = authViewHelperDelegate;
			}
		}

		private static IAuthViewHelper _instance;
		private static AuthViewHelperDelegate _instanceDelegate;
	}
}
