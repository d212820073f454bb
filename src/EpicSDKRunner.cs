/*
 * Wraps an EOSManager component for Epic Online Services: the constructor builds a persistent
 * GameObject holding the manager, Initialize starts the SDK and, on the main platform, logs in
 * with command-line credentials, and the other methods forward login, logout, presence, overlay
 * and ownership calls. Login state lives in the IsLoggedIn field and the _isInitialized flag, both
 * set from async callbacks. The identity getters read both of them, and each successful login or
 * logout raises OnAuthenticationChanged.
 */
using System;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using UnityEngine;
using Zenject;
using Fennelia.Utilities;
using Debug = UnityEngine.Debug;

namespace Fennelia.SocialPlatforms.EGS
{
    public class EpicSDKRunner
    {
        /// <summary>
        /// Set only from login and logout callbacks; a failed LoginExternal leaves it unchanged,
        /// while a failed default login in Initialize forces it to false.
        /// </summary>
        public bool IsLoggedIn = false;
        /// <summary>
        /// Holds the manager's initialization result and stays false until that callback runs, so
        /// the identity getters return the sentinel before then.
        /// </summary>
        private bool _isInitialized = false;

        #region Member Variables
        private byte[][] _buildSettings;
        private DiContainer _container;
        private EOSManager _eosManager;
        /// <summary>
        /// When true, Initialize also logs in with command-line credentials; otherwise login waits
        /// for a LoginExternal call.
        /// </summary>
        private bool _isMainPlatform;
        /// <summary>
        /// LoginExternal uses this to get back onto the main thread before it changes state.
        /// </summary>
        private IAsyncTaskProcessor _taskProcessor;
        #endregion

        #region Properties and Events

        public Action<string> OnGameInviteAccepted { get; set; }

        /// <summary>
        /// The manager is built here, so it exists before Initialize runs; DontDestroyOnLoad keeps
        /// it across scene loads until Dispose destroys it.
        /// </summary>
        public EpicSDKRunner(byte[][] buildSettings, DiContainer container, bool isMainPlatform, IAsyncTaskProcessor taskProcessor)
        {
            _buildSettings = buildSettings;
            _container = container;
            _isMainPlatform = isMainPlatform;
            _taskProcessor = taskProcessor;

            var go = new GameObject("Epic Online Services Manager");
            _eosManager = go.AddComponent<EOSManager>();
            // AddComponent does not fill Zenject dependencies, so the container injects them into
            // the new component explicitly.
            _container.Inject(_eosManager);
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        public string UserId
        {
            get
            {
                // Unity's bool check on _eosManager is false for a null or destroyed component, so
                // this also returns the sentinel after Dispose; a real id needs all three
                // conditions to hold.
                if (!_eosManager || !this.IsLoggedIn || !_isInitialized)
                {
                    return "EpicNotInitialized";
                }
                return _eosManager.UserId.ToString();
            }
        }

        public string DisplayName
        {
            get
            {
                if (!_eosManager || !this.IsLoggedIn || !_isInitialized)
                {
                    return "EpicNotInitialized";
                }

                return _eosManager.DisplayName.ToString();
            }
        }

        #endregion

        #region Public API

        public Action OnAuthenticationChanged { get; set; }
        #endregion

        #region Init and Login

        public void Initialize()
        {
            // Subscribed before the SDK starts so that invites arriving during start-up reach
            // HandleGameInviteAccepted.
            _eosManager.OnGameInviteAccepted += HandleGameInviteAccepted;
            // The continuations nest: the initialization result comes first, and on the main
            // platform the default login starts only if initialization succeeded.
            this._eosManager.Initialize(_buildSettings).Wait((result) =>
           {
               this._isInitialized = result;

               if (this._isMainPlatform)
               {
                   if (!result)
                   {
                       UnityEngine.Debug.LogError("Failed to Initialize Epic Online Services.");
                       this.IsLoggedIn = false;
                   }
                   else
                   {
                       _eosManager.LoginAuth(GetDefaultCredentials()).Wait((loginResult) =>
                    {
                        if (!loginResult)
                        {
                            UnityEngine.Debug.LogError("Failed to Login to Epic Online Services.");
                            this.IsLoggedIn = false;
                        }
                        else
                        {
                            this.IsLoggedIn = true;
                            UnityEngine.Debug.Log("Successfully logged in to Epic Online Services.");
                            this.OnAuthenticationChanged.SafeInvoke();
                        }
                    });
                   }
               }
           });
        }

        public Async<bool> LoginExternal(LoginCredentialType credentialType, ExternalCredentialType externalCredentialType, string externalToken)
        {
            // loginAsync completes only inside the main-thread callback, after IsLoggedIn and the
            // event have been handled.
            var loginAsync = new Async<bool>();
            this._eosManager.LoginAuth(new Credentials()
            {
                Type = credentialType,
                ExternalType = externalCredentialType,
                Token = externalToken
            }).Wait((loginResult) =>
            {
                // Switches to the main thread before touching IsLoggedIn, raising
                // OnAuthenticationChanged or completing loginAsync, so listeners run there.
                _taskProcessor.WaitForMainThread().Wait(() =>
                {
                    if (!loginResult)
                    {
                        UnityEngine.Debug.LogError("Failed to Login to Epic Online Services through external token with the AUTHENTICATION interface.");
                    }
                    else
                    {
                        this.IsLoggedIn = true;
                        UnityEngine.Debug.Log("Successfully logged in to Epic Online Services through external token with the AUTHENTICATION interface.");
                        this.OnAuthenticationChanged.SafeInvoke();
                    }

                    loginAsync.Complete(loginResult);
                });
            });

            return loginAsync;
        }

        /// <summary>
        /// Reads the OnGameInviteAccepted property at call time, so a delegate assigned after
        /// Initialize still receives payloads.
        /// </summary>
        private void HandleGameInviteAccepted(string payload)
        {
            OnGameInviteAccepted.SafeInvoke(payload);
        }

        public void Dispose()
        {
            // A second Dispose finds _eosManager null and does nothing.
            if (this._eosManager != null)
            {
                _eosManager.OnGameInviteAccepted -= HandleGameInviteAccepted;
                UnityEngine.Object.Destroy(this._eosManager.gameObject);
                this._eosManager = null;
            }
        }

        private Epic.OnlineServices.Auth.Credentials GetDefaultCredentials()
        {
            var args = System.Environment.GetCommandLineArgs();

            var password = "";
            string authType = "";
            var loginType = LoginCredentialType.Developer;
            foreach (string arg in args)
            {
                // The prefix test is case-insensitive because the argument is upper-cased, but the
                // value is cut from the original, so it keeps its case: "-auth_password=Abc" gives
                // the token "Abc". A later duplicate overrides an earlier one.
                if (arg.ToUpper().StartsWith("-AUTH_PASSWORD="))
                    password = arg.Substring("-AUTH_PASSWORD=".Length);
                else if (arg.ToUpper().StartsWith("-AUTH_TYPE="))
                    authType = arg.Substring("-AUTH_TYPE=".Length);
            }

            // "-AUTH_TYPE=ExchangeCode" becomes "exchangecode" after lower-casing and selects
            // ExchangeCode; any other value, or no flag at all, keeps Developer.
            if (authType.ToLower().Trim() == "exchangecode")
            {
                loginType = LoginCredentialType.ExchangeCode;
            }

            return new Epic.OnlineServices.Auth.Credentials()
            {
                Id = string.Empty,
                Token = password,
                Type = loginType
            };
        }

        #endregion

        #region Update

        /// <summary>
        /// No per-frame work happens here, though the wrapper still calls it on every tick.
        /// </summary>
        public void Tick()
        {
        }

        #endregion

        #region Social Overlay and Sessions

        public void InviteFriendWithOverlay(string connectString)
        {
            _eosManager.InviteFriendWithOverlay(connectString);
        }

        public void SetAsJoinable(string connectString)
        {
            _eosManager.SetAsJoinable(connectString);
        }

        public void SetAsNotJoinable()
        {
            _eosManager.SetAsNotJoinable();
        }

        public Async<bool> QueryOwnership(string addonIdentifier)
        {
            return _eosManager.QueryOwnership(addonIdentifier);
        }

        public Async<bool> Logout()
        {
            var returnAsync = new Async<bool>();
            // A failed logout leaves IsLoggedIn and the event untouched, but it still completes
            // returnAsync with false.
            _eosManager.Logout().Wait(success =>
          {
              // IsLoggedIn changes before the caller's Async completes, so a continuation sees the
              // user as logged out.
              if (success)
              {
                  IsLoggedIn = false;
                  OnAuthenticationChanged.SafeInvoke();
              }
              returnAsync.Complete(success);
          });

            return returnAsync;
        }
        #endregion
    }
}
