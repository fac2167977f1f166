/*
 * Serves as the static entry point for the API: a static constructor builds one shared routing
 * object before any member is used, and the request classes read their URLs from it. Each Get
 * method returns a new instance per call; only the client and chat factories take an auth
 * provider. The Header overloads wrap a session, account or token in the header objects that
 * request chains pass to With.
 */
using DalraRex;
using PelmeMex.Headers;
using PelmeMex.Interfaces;
using Client.REST;

namespace PelmeMex
{
    public class ObbetroApi
    {
        static ObbetroApi()
        {
            Router = new ObbetroApiRouting();
        }

        public static ObbetroApiRouting Router { get; private set; }
        
        public static IObbetroClientApi GetClientApi(IAuthDataProvider adp)
        {
            return new ObbetroClientApi(adp);
        }

        public static IObbetroChatApi GetChatApi(IAuthDataProvider adp)
        {
            return new ObbetroChatApi(adp);
        }
        
        public static IObbetroAuthApi GetAuthApi()
        {
            return new ObbetroAuthApi();
        }

        public static IObbetroPublicApi GetPublicApi()
        {
            return new ObbetroPublicApi();
        }
        
        public static IObbetroApplicationsApi GetApplicationsApi()
        {
            return new ObbetroApplicationsApi();
        }

        public static SessionHeader Header(SessionRef session)
        {
            return new SessionHeader(session);
        }

        public static AccountHeader Header(Account account)
        {
            return new AccountHeader(account);
        }

        public static AccessTokenHeader Header(AccessToken token)
        {
            return new AccessTokenHeader(token);
        }
    }
}
