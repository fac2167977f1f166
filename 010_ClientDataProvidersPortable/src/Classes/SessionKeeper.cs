/*
 * Makes sure the user is signed in: when the authorization provider reports no session, it loads
 * stored credentials for the app's current user name and authorizes with them. Any failure is
 * wrapped in SessionRefreshException, except ProtocolViolationException, which is swallowed.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Client.Core.Portable.Interfaces;
using Client.DataProviders.Portable.Exceptions;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Exceptions;
using Portable.Core.Models;

namespace Client.DataProviders.Portable.Classes
{
	public class SessionKeeper : ISessionKeeper
	{
		private readonly IAuthorizationProvider _authorization;
		private readonly IUserCredentialsProvider _userCredentialsProvider;
		private readonly IAppState _appState;

		public SessionKeeper(IAppState appState, IAuthorizationProvider authorization, IUserCredentialsProvider userCredentialsProvider)
		{
			_appState = appState;
			_authorization = authorization;
			_userCredentialsProvider = userCredentialsProvider;
		}

		public async Task TryAuthorize()
		{
			try
			{
				// When a session already exists, nothing is done and Authorize is not called.
				if (!_authorization.IsAuthorized)
				{
					var creds = _userCredentialsProvider.GetCredentials(_appState.CurrentUserName);

				    if (creds == null)
				    {
						// Missing credentials are thrown here so that the catch below wraps them
						// in SessionRefreshException like any other failure.
						throw new NotFoundClientRestException(string.Format("Instance of {0} not found.", typeof(Client.Core.Portable.Models.UserCredentials).Name));
					}

                    await _authorization.Authorize(new PostAuthorizationRequest { AccountId = creds.UserName, Password = creds.Password });
				}
			}
			catch (Exception ex)
			{
				if (!(ex is ProtocolViolationException))
				{
					throw new SessionRefreshException(ex);
				}
			}
		}
	}
}
