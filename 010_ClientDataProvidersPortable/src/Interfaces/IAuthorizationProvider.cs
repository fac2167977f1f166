/*
 * Declares the authorization contract. Callers authorize with a full request or with a token, and
 * follow changes through the changing and changed events. They read Profile, IsAuthorized and the
 * signed user info, which UpdateSignedUserInfoAsync refreshes.
 */
using System;
using System.Threading.Tasks;
using Portable.Core.Models;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface IAuthorizationProvider
    {
        string SignedUserInfo { get; }

        event EventHandler<AuthChangingEventArgs> OnStateChanging;

        event EventHandler<AuthChangeEventArgs> OnStateChanged;

        Task<AuthorizationResult> Authorize(PostAuthorizationRequest request);

        Task Authorize(string token);

        void Logout();

        Profile Profile { get; }

        bool IsAuthorized { get; }

        Task<string> UpdateSignedUserInfoAsync();
    }
}
