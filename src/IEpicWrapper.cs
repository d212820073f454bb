/*
 * Defines the Epic Online Services surface used by the rest of the game: login state and identity,
 * authentication and invite callbacks, joinability, overlay invites, external login, logout and
 * ownership queries, with deferred results returned as Async<bool>.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using System;
using Fennelia.Utilities;

namespace Fennelia.SocialPlatforms.EGS
{
    public interface IEpicWrapper
    {
        Action OnAuthenticationChanged { get; set; }
        string UserId { get; }
        string Nickname { get; }
        bool IsLoggedIn { get; }
        void InviteFriendWithOverlay(string connectString);
        Action<string> OnGameInviteAccepted { get; set; }
        void SetAsJoinable(string connectString);
        void SetAsNotJoinable();
        Async<bool> LoginExternal(
            LoginCredentialType credentialType,
            ExternalCredentialType externalCredentialType,
            string externalToken
        );
        Async<bool> Logout();
        Async<bool> QueryOwnership(string addonIdentifier);
    }
}
