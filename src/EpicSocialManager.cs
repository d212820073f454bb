/*
 * Adapts an IEpicWrapper to ISocialManager. While the wrapper reports a login, identity, nickname,
 * invites and DLC checks come from it; otherwise user id and nickname fall back to a
 * BasicSocialManager. Authentication and invite callbacks are stored on the wrapper, and the
 * linking and logout methods here always report false.
 */
using System;
using JetBrains.Annotations;
using Fennelia.Utilities;
using UnityEngine;

namespace Fennelia.SocialPlatforms.EGS
{
    public class EpicSocialManager : ISocialManager
    {
        public EpicSocialManager(IEpicWrapper epicWrapper)
        {
            _epicWrapper = epicWrapper;
            _basicSocialManager = new BasicSocialManager();
        }

        public bool IsLoggedIn => _epicWrapper.IsLoggedIn;
        /// <summary>
        /// The source depends on login state, so the id changes once a login completes.
        /// </summary>
        public string userId => IsLoggedIn ? _epicWrapper.UserId : _basicSocialManager.userId;
        public string GetNickname() => IsLoggedIn ? _epicWrapper.Nickname : _basicSocialManager.GetNickname();

        public void SetNickname(string nickname)
        {
            // Nicknames are read-only while logged in, so this throws; CanSetNickname reports when
            // setting is allowed.
            if (IsLoggedIn)
                throw new InvalidOperationException(
                    "You cannot set the nickname of a EGS user. Check CanSetNickname first.");
            _basicSocialManager.SetNickname(nickname);
        }

        public bool CanSetNickname() => !IsLoggedIn;

        public string PlatformName => "EpicOnlineServices";
        /// <summary>
        /// Also requires that the player is not running on macOS.
        /// </summary>
        public bool CanInviteFriends => IsLoggedIn && Application.platform != RuntimePlatform.OSXPlayer;
        public bool CanSetAsJoinable => IsLoggedIn;

        public void InviteFriendWithOverlay(string connectString)
        {
            _epicWrapper.InviteFriendWithOverlay(connectString);
        }

        public void SetAsJoinable(string connectString)
        {
            _epicWrapper.SetAsJoinable(connectString);
        }

        public void SetAsNotJoinable()
        {
            _epicWrapper.SetAsNotJoinable();
        }

        public string[] CommandLineArguments => Environment.GetCommandLineArgs();
        public string EpicUserName => GetNickname();

        public Async<bool> IsDLCInstalledAsync(string addonIdentifier)
        {
            return _epicWrapper.QueryOwnership(addonIdentifier);
        }

        public Async<string> GetAllInstalledDLC()
        {
            // Completes with a fixed message rather than a list of installed DLC.
            return Async<string>.MakePrecompleted("Not implemented for epic");
        }

        public Action OnAuthenticationChanged
        {
            get => _epicWrapper.OnAuthenticationChanged;
            set => _epicWrapper.OnAuthenticationChanged = value;
        }

        [CanBeNull] public Action<string> OnGameInviteAccepted
        {
            get => _epicWrapper.OnGameInviteAccepted;
            set => _epicWrapper.OnGameInviteAccepted = value;
        }

        public bool IsLoggedIntoEpicOnlineServices()
        {
            return _epicWrapper.IsLoggedIn;
        }

        /// <summary>
        /// Always false, so EpicLinkManager.Refresh returns early and never links through this
        /// manager.
        /// </summary>
        public bool CanLinkWithEpicOnlineServices()
        {
            return false;
        }

        public Async<bool> LinkWithEpicOnlineServices()
        {
            return Async<bool>.MakePrecompleted(false);
        }

        public Async<bool> LogoutFromEpicOnlineServices()
        {
            return Async<bool>.MakePrecompleted(false);
        }

        private readonly IEpicWrapper _epicWrapper;
        private readonly BasicSocialManager _basicSocialManager;
    }
}
