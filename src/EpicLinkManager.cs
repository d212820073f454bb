/*
 * Re-links to Epic Online Services automatically when linking is possible, the user is not logged
 * in there yet, and PlayerPrefs records this user as linked. It checks on Initialize and again on
 * each authentication change. Initialize subscribes and Dispose unsubscribes, so both must run for
 * the handler to be released.
 */
#nullable enable

using System;
using UnityEngine;
using Zenject;

namespace Fennelia.SocialPlatforms.EGS
{
    public class EpicLinkManager : IInitializable, IDisposable
    {
        public EpicLinkManager(ISocialManager socialManager)
        {
            _socialManager = socialManager;
        }

        public void Initialize()
        {
            _socialManager.OnAuthenticationChanged += Refresh;
            Refresh();
        }

        public void Dispose()
        {
            _socialManager.OnAuthenticationChanged -= Refresh;
        }

        private void Refresh()
        {
            if(!_socialManager.CanLinkWithEpicOnlineServices())
            {
                return;
            }

            if (!_socialManager.IsLoggedIntoEpicOnlineServices() && IsUserLinkedToEpic())
            {
                _socialManager.LinkWithEpicOnlineServices();
            }
        }

        private bool IsUserLinkedToEpic()
        {
            if(!_socialManager.CanLinkWithEpicOnlineServices())
            {
                return false;
            }

            var key = GetPlayerPrefsKey(_socialManager);
            // Only a stored 1 counts as linked; a missing key reads as 0.
            var linked = PlayerPrefs.GetInt(key, 0) == 1;
            return linked;
        }

        public static string GetPlayerPrefsKey(ISocialManager socialManager)
        {
            // The key is scoped by platform name and user id; for example, platform X and user 42
            // give "EpicLinkManager_X_42".
            return $"EpicLinkManager_{socialManager.PlatformName}_{socialManager.userId}";
        }
        
        private ISocialManager _socialManager;
    }
}
