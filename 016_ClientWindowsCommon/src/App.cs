/*
 * Registers the application's services in the MvvmCross container and then sets the start object
 * that opens the first view model. Each registration maps an interface to its implementation as a
 * lazy singleton. The implementation is built only on first resolve, and that one instance is
 * handed out afterwards.
 */
using Client.Windows.Common.ContentService;
using Client.Windows.Common.Services;
using Client.Windows.Common.Services.ApplicationService;
using Client.Windows.Common.Services.BookmarkService;
using Client.Windows.Common.Services.ChatService;
using Client.Windows.Common.Services.EnvironmentService;
using Client.Windows.Common.Services.NoteService;
using Client.Windows.Common.Services.UpdateService;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Client.Windows.Common
{
	/// <summary>
	/// TCustomAppStart must derive from MvxNavigatingObject, implement IMvxAppStart and have a
	/// parameterless constructor, because Initialize creates it with new().
	/// </summary>
	public class App<TCustomAppStart>
		: MvxApplication
		where TCustomAppStart : MvxNavigatingObject, IMvxAppStart, new() {
		public App ()
		{
		}

		public override void Initialize ()
		{
			// create, construct and register as lazy singleton all services provided by this application you wish to publish
			Mvx.LazyConstructAndRegisterSingleton<IConnectionTestService, ConnectionTestService.ConnectionTestService> ();
			// Because construction is deferred to the first resolve, the order of these lines does
			// not decide the order in which the services are built.
			Mvx.LazyConstructAndRegisterSingleton<IContentClientService, ContentServiceClient> ();
			Mvx.LazyConstructAndRegisterSingleton<IKeysService, KeysService> ();
			Mvx.LazyConstructAndRegisterSingleton<IDataProviderService, DataProviderService> ();
			Mvx.LazyConstructAndRegisterSingleton<IEnvironmentService, EnvironmentService> ();
			Mvx.LazyConstructAndRegisterSingleton<IUpdateService, UpdateService> ();
			Mvx.LazyConstructAndRegisterSingleton<IApplicationService, ApplicationService> ();
			Mvx.LazyConstructAndRegisterSingleton<IBookmarkService, BookmarkService> ();
			Mvx.LazyConstructAndRegisterSingleton<INoteService, NoteService> ();
			Mvx.LazyConstructAndRegisterSingleton<IChatService, ChatService> ();

			// Register construction of default start for root viewmodel
			RegisterAppStart (new TCustomAppStart ());
		}
	}
}
