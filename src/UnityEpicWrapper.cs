/*
 * Adapts EpicSDKRunner to IEpicWrapper and to Zenject's IInitializable, ITickable and IDisposable,
 * so the container drives its start-up, per-frame tick and teardown. Every member forwards to a
 * single runner created in the constructor. The login and logout entry points check the login
 * state first.
 */
using System;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using Fennelia.Utilities;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Fennelia.SocialPlatforms.EGS
{
    public class UnityEpicWrapper : IEpicWrapper, IInitializable, ITickable, IDisposable
    {
        private EpicSDKRunner _sdkRunner;

        /// <summary>
        /// Both callback properties store their delegates on the runner, so the handlers assigned
        /// here are the ones the runner invokes.
        /// </summary>
        public Action OnAuthenticationChanged
        {
            get => _sdkRunner.OnAuthenticationChanged;
            set => _sdkRunner.OnAuthenticationChanged = value;
        }

        public Action<string> OnGameInviteAccepted
        {
            get => _sdkRunner.OnGameInviteAccepted;
            set => _sdkRunner.OnGameInviteAccepted = value;
        }

        public UnityEpicWrapper(byte[][] buildSettings, DiContainer container, bool isMainPlatform, IAsyncTaskProcessor taskProcessor)
        {
            // Creating the runner already builds its manager GameObject, before Zenject calls
            // Initialize.
            _sdkRunner = new EpicSDKRunner(buildSettings, container, isMainPlatform, taskProcessor);
        }

        public void Initialize()
        {
            // Exceptions thrown synchronously by the runner's Initialize are logged instead of
            // escaping the container's initialization; failures reported later through the async
            // callbacks are handled inside the runner.
            try
            {
                _sdkRunner.Initialize();
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to initialize epic sdk runner: {e}");
            }
        }

        public void Tick()
        {
            _sdkRunner.Tick();
        }

        public void Dispose()
        {
            _sdkRunner.Dispose();
        }

        public string UserId => _sdkRunner.UserId;
        public string Nickname => _sdkRunner.DisplayName;
        public bool IsLoggedIn => _sdkRunner.IsLoggedIn;

        public void InviteFriendWithOverlay(string connectString)
        {
            _sdkRunner.InviteFriendWithOverlay(connectString);
        }

        public void SetAsJoinable(string connectString)
        {
            _sdkRunner.SetAsJoinable(connectString);
        }

        public void SetAsNotJoinable()
        {
            _sdkRunner.SetAsNotJoinable();
        }

        public Async<bool> LoginExternal(LoginCredentialType credentialType, ExternalCredentialType externalCredentialType, string externalToken)
        {
            // A login while a user is already logged in throws instead of returning a failed
            // Async.
            if (IsLoggedIn)
            {
                throw new System.InvalidOperationException("Trying to login to epic online services. User is already logged in!");
            }

            return _sdkRunner.LoginExternal(credentialType, externalCredentialType, externalToken);
        }

        public Async<bool> Logout()
        {
            // Likewise throws when no user is logged in, so callers must check IsLoggedIn before
            // logging out.
            if (!IsLoggedIn)
            {
                throw new System.InvalidOperationException("Trying to logout an account from epic online services. User is not logged in!");
            }

            return _sdkRunner.Logout();
        }

        public Async<bool> QueryOwnership(string addonIdentifier)
        {
            return _sdkRunner.QueryOwnership(addonIdentifier);
        }
    }
}
