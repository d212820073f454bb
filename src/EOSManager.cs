/*
 * Wraps the Epic Online Services SDK for a Unity scene. Initialize decrypts the settings, creates
 * the platform and registers for custom-invite acceptance, and from then on Update ticks the
 * platform about every 0.1 s so that SDK callbacks run. LoginAuth signs in and, on success, passes
 * the copied auth token to LoginConnect to get a product user; it then caches the account's user
 * info in _data. An external-auth login that returns InvalidUser goes through LinkAccountAuth
 * first. Each SDK callback is moved to the main thread through the injected task processor before
 * it logs or completes the returned Async, and Shutdown on destroy or quit releases everything.
 */
using System;
using System.IO;
using System.Linq;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.CustomInvites;
using Epic.OnlineServices.Ecom;
using Epic.OnlineServices.Logging;
using Epic.OnlineServices.Platform;
using Epic.OnlineServices.UI;
using Epic.OnlineServices.UserInfo;
using JetBrains.Annotations;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;
using CreateUserOptions = Epic.OnlineServices.Connect.CreateUserOptions;
using LinkAccountOptions = Epic.OnlineServices.Auth.LinkAccountOptions;
using LoginOptions = Epic.OnlineServices.Connect.LoginOptions;

namespace Fennelia.SocialPlatforms.EGS
{
    public class EOSManager : MonoBehaviour
    {
        /// <summary>
        /// Raised on the main thread with the invite payload once an accepted custom invite has
        /// been finalized; may stay null.
        /// </summary>
        [CanBeNull] public Action<string> OnGameInviteAccepted { get; set; }
        /// <summary>
        /// Falls back to a new, invalid EpicAccountId when no valid user info is cached, so callers
        /// can test IsValid() instead of checking for null.
        /// </summary>
        public EpicAccountId UserId => _data != null && _data.UserId.IsValid() ? _data.UserId : new EpicAccountId();
        /// <summary>
        /// Returns the literal "NotInitialized" when no valid user info is cached, for example
        /// before login or after a successful Logout.
        /// </summary>
        public string DisplayName => _data != null && _data.UserId.IsValid() ? _data.DisplayName : "NotInitialized";

        /// <summary>
        /// Static, so one SDK platform handle is shared by every instance; Shutdown on any instance
        /// releases and clears it for all of them.
        /// </summary>
        private static PlatformInterface _platformInterface;

        /// <summary>
        /// Seconds accumulated since the last platform tick; Update resets it to zero on each tick.
        /// </summary>
        private float _platformTickTimer;
        private bool _librariesLoaded = false;
        /// <summary>
        /// Set only by Initialize once the platform exists; it guards LoginAuth, LoginConnect and
        /// QueryOwnership, and it makes a repeat Initialize call complete true at once.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// User info copied after a successful login; it is null before login and after a
        /// successful Logout, which makes UserId invalid.
        /// </summary>
        private UserInfoData _data;
        /// <summary>
        /// Because Update adds frame time, ticks happen at most once per frame; at 60 fps, about
        /// 0.0167 s per frame, the timer reaches 0.1 after roughly six frames.
        /// </summary>
        private float _platformTickInterval = 0.1f;
        /// <summary>
        /// Injected by Zenject; used to run each SDK callback body on Unity's main thread.
        /// </summary>
        [Inject] private IAsyncTaskProcessor _taskProcessor;

        /// <summary>
        /// Handle returned by AddNotifyCustomInviteAccepted; Shutdown needs it to remove the
        /// notification.
        /// </summary>
        private ulong _notifyCustomInviteAcceptedHandle;
        /// <summary>
        /// Connect-interface product user set by LoginConnect; SetAsJoinable uses it as the local
        /// user for custom invites.
        /// </summary>
        private ProductUserId _localProductUser;
        /// <summary>
        /// Kept so QueryOwnership can decrypt the settings again; elements 0 to 2 are passed to
        /// CryptoUtilities.DecryptFromBytes.
        /// </summary>
        private byte[][] _buildSettings;

        private void OnDestroy()
        {
            Shutdown();
        }

        private void OnApplicationQuit()
        {
            Shutdown();
        }

        /// <summary>
        /// Runs from both OnDestroy and OnApplicationQuit; the null check, together with nulling
        /// the field, keeps the second call from releasing the platform again.
        /// </summary>
        private void Shutdown()
        {
            if (!ReferenceEquals(_platformInterface, null))
            {
                _platformInterface.GetCustomInvitesInterface()
                    .RemoveNotifyCustomInviteAccepted(_notifyCustomInviteAcceptedHandle);

                _platformInterface.Release();
                _platformInterface = null;

                // The SDK is shut down only after the platform handle has been released and
                // cleared.
                PlatformInterface.Shutdown();
            }

            UnloadLibraries();
        }

        /// <summary>
        /// Build settings are stored before the already-initialized check, so a later call still
        /// replaces what QueryOwnership decrypts. The method works synchronously: the Async it
        /// returns is already complete with the outcome.
        /// </summary>
        public Async<bool> Initialize(byte[][] buildSettings)
        {
            _buildSettings = buildSettings;
            
            var initializeAsync = new Async<bool>();

            if (_isInitialized)
            {
                initializeAsync.Complete(true);
                return initializeAsync;
            }

            // buildSettings must hold at least three byte arrays; they are decrypted to JSON and
            // parsed into SerializedEpicSettings.
            var settings = JsonUtility.FromJson<SerializedEpicSettings>(
                CryptoUtilities.DecryptFromBytes(buildSettings[0], buildSettings[1], buildSettings[2]));

            LoadLibraries();

            var initOptions = new InitializeOptions
            {
                ProductName = settings.ProductName, ProductVersion = Application.version
            };

            // SDK-wide initialization must succeed before a platform is created; on failure the
            // method completes false and creates no platform.
            var initializeResult = PlatformInterface.Initialize(initOptions);

            if (initializeResult != Result.Success)
            {
                Debug.LogError($"Failed to initialize EGS platform: {initializeResult}");
                _isInitialized = false;
            }
            else
            {
                // The level comes from the settings asset and applies to all categories.
                LoggingInterface.SetLogLevel(LogCategory.AllCategories, settings.LogLevel);

                // Each SDK log message is moved to the main thread before it reaches Unity's
                // logger: Error and Fatal go to LogError, Warning goes to LogWarning, and every
                // other level goes to Log.
                LoggingInterface.SetCallback(logMessage =>
                {
                    _taskProcessor.WaitForMainThread().Wait(
                        () =>
                        {
                            var prefixed = $"EOS: {logMessage.Message}. Category: {logMessage.Category}";

                            switch (logMessage.Level)
                            {
                                case LogLevel.Error:
                                case LogLevel.Fatal:
                                    Debug.LogError(prefixed);
                                    break;
                                case LogLevel.Warning:
                                    Debug.LogWarning(prefixed);
                                    break;
                                case LogLevel.Info:
                                case LogLevel.Verbose:
                                case LogLevel.VeryVerbose:
                                default:
                                    Debug.Log(prefixed);
                                    break;
                            }
                        });
                    
                });

                // Product, sandbox, deployment and client credentials all come from the decrypted
                // settings.
                var options = new Options
                {
                    ProductId = settings.ProductId,
                    SandboxId = settings.SandboxId,
                    DeploymentId = settings.DeploymentId,
                    ClientCredentials = new ClientCredentials
                    {
                        ClientId = settings.ClientId,
                        ClientSecret = settings.ClientSecret
                    }
                };

                // A null result means creation failed, which leaves _isInitialized false and the
                // Async completing false.
                _platformInterface = PlatformInterface.Create(options);

                if (_platformInterface == null)
                {
                    Debug.LogError("Failed to create EGS platform");
                    _isInitialized = false;
                }
                else
                {
                    _isInitialized = true;

                    // Registered only once the platform exists; Shutdown removes it using the
                    // stored handle.
                    _notifyCustomInviteAcceptedHandle = _platformInterface.GetCustomInvitesInterface()
                        .AddNotifyCustomInviteAccepted(
                            new AddNotifyCustomInviteAcceptedOptions(),
                            null,
                            HandleCustomInviteAccepted);
                }
            }

            initializeAsync.Complete(_isInitialized);
            return initializeAsync;
        }

        /// <summary>
        /// Finalizes the invite right away in the SDK callback, reporting Success, and then hands
        /// the payload to OnGameInviteAccepted on the main thread. A finalize failure is only
        /// logged; the handler is still queued.
        /// </summary>
        private void HandleCustomInviteAccepted(OnCustomInviteAcceptedCallbackInfo data)
        {
            var payload = data.Payload;

            var result = _platformInterface.GetCustomInvitesInterface().FinalizeInvite(
                new FinalizeInviteOptions
                {
                    TargetUserId = data.TargetUserId,
                    LocalUserId = data.LocalUserId,
                    CustomInviteId = data.CustomInviteId,
                    ProcessingResult = Result.Success
                });

            _taskProcessor.WaitForMainThread().Wait(() =>
            {
                OnGameInviteAccepted.SafeInvoke(payload);
            });
            
            if (result != Result.Success)
            {
                Debug.LogError($"Failed to finalize the custom invite with result:{result}");
            }
        }

        /// <summary>
        /// Logs out the account in UserId. On success it clears the cached user info and product
        /// user, so UserId becomes invalid. A result code that Common.IsOperationComplete does not
        /// treat as complete leaves the Async uncompleted for that callback.
        /// </summary>
        public Async<bool> Logout()
        {
            var logoutAsync = new Async<bool>();
            _platformInterface.GetAuthInterface().Logout(
                new Epic.OnlineServices.Auth.LogoutOptions { LocalUserId = UserId },
                null,
                logoutCallbackInfo =>
                {
                    _taskProcessor.WaitForMainThread().Wait(() =>
                    {
                        if (logoutCallbackInfo.ResultCode == Result.Success)
                        {
                            _data = null;
                            _localProductUser = null;
                            logoutAsync.Complete(true);
                        }
                        else if (Common.IsOperationComplete(logoutCallbackInfo.ResultCode))
                        {
                            Debug.LogError("Logout EGS Account Failed. Result Code:" +
                                           logoutCallbackInfo.ResultCode);
                            logoutAsync.Complete(false);
                        }
                    });
                });

            return logoutAsync;
        }

        /// <summary>
        /// Used by LoginAuth when an external-auth login returns InvalidUser. It links the account
        /// with the continuance token and then takes the normal login path: a Connect login with
        /// the new auth token, then a user-info lookup that completes the caller's completionAsync.
        /// </summary>
        private void LinkAccountAuth(ContinuanceToken continuanceToken, Async<bool> completionAsync)
        {
            var linkAccountOptions = new LinkAccountOptions
                { ContinuanceToken = continuanceToken, LinkAccountFlags = Epic.OnlineServices.Auth.LinkAccountFlags.NoFlags };
            
            _platformInterface.GetAuthInterface().LinkAccount(linkAccountOptions, null,
                linkAccountCallbackInfo =>
                {
                    _taskProcessor.WaitForMainThread().Wait(() =>
                    {
                        if (linkAccountCallbackInfo.ResultCode == Result.Success)
                        {
                            // Copies the linked account's auth token so its access token can sign
                            // in to the Connect interface.
                            _platformInterface.GetAuthInterface().CopyUserAuthToken(
                                new CopyUserAuthTokenOptions {}, linkAccountCallbackInfo.LocalUserId,
                                out var token);

                            var cb = LoginConnect(new Epic.OnlineServices.Connect.Credentials
                            {
                                Token = token.AccessToken,
                                Type = ExternalCredentialType.Epic
                            });
                            // The Connect result is only logged; user info is fetched and the
                            // login completed in either case.
                            cb.Wait(successConnect =>
                            {
                                _taskProcessor.WaitForMainThread().Wait(() =>
                                {
                                    Debug.Log(
                                        $"Connect AUTH Complete and succeeded:{successConnect}. Continuing with normal auth.");
                                    // Continue with original authentication. If the Connect Login fails it is not a complete failure... 
                                    ExtractUserInformationAndCompleteLogin(linkAccountCallbackInfo.LocalUserId,
                                        linkAccountCallbackInfo.ClientData, completionAsync);
                                });
                            });
                        }
                        else if (Common.IsOperationComplete(linkAccountCallbackInfo.ResultCode))
                        {
                            Debug.LogError($"EGS Link Account failed: {linkAccountCallbackInfo.ResultCode}");
                            completionAsync.Complete(false);
                        }
                    });
                });
        }


        /// <summary>
        /// Checks whether the logged-in account owns the catalog item mapped to addonIdentifier. It
        /// returns precompleted false when the manager is not initialized, when no mapping exists,
        /// or when no valid user is cached.
        /// </summary>
        public Async<bool> QueryOwnership(string addonIdentifier)
        {
            if (!_isInitialized)
            {
                return Async<bool>.MakePrecompleted(false);
            }

            // The settings are decrypted again from the stored bytes on every call.
            var content = JsonUtility.FromJson<SerializedEpicSettings>(
                CryptoUtilities.DecryptFromBytes(_buildSettings[0], _buildSettings[1], _buildSettings[2]));
            
            // Look up the dlc mapping and return if null:
            var mapping = content.GetDLCInfo(addonIdentifier);

            if (mapping == null || !UserId.IsValid())
            {
                return Async<bool>.MakePrecompleted(false);
            }

            var returnAsync = new Async<bool>();

            var ecom = _platformInterface.GetEcomInterface();
            // Only one catalog item is queried, so the first ownership entry decides the answer:
            // status Owned completes true, any other status completes false, and an empty list
            // also completes false.
            ecom.QueryOwnership(
                new QueryOwnershipOptions
                {
                    LocalUserId = UserId,
                    CatalogItemIds = new[] { mapping.CatalogItemId }
                }, null, (data) =>
                {
                    _taskProcessor.WaitForMainThread().Wait(() =>
                    {
                        if (data.ResultCode == Result.Success)
                        {
                            var ownership = data.ItemOwnership.FirstOrDefault();
                            if (ownership == null)
                            {
                                Debug.LogError("EGS QueryOwnership failed - it's nothing in the data!");
                                returnAsync.Complete(false);
                                return;
                            }

                            returnAsync.Complete(ownership.OwnershipStatus == OwnershipStatus.Owned);
                        }
                        else if (Common.IsOperationComplete(data.ResultCode))
                        {
                            Debug.LogError($"EGS QueryOwnership failed: {data.ResultCode}");
                            returnAsync.Complete(false);
                        }
                    });
                });
            return returnAsync;
        }

        /// <summary>
        /// Signs in to the Connect interface and stores the resulting product user. An InvalidUser
        /// result means no product user exists yet, so one is created from the continuance token
        /// and the Async completes with the result of that creation.
        /// </summary>
        public Async<bool> LoginConnect(Epic.OnlineServices.Connect.Credentials credentials)
        {
            if (!_isInitialized)
            {
                return Async<bool>.MakePrecompleted(false);
            }

            var returnAsync = new Async<bool>();

            var options = new LoginOptions { Credentials = credentials };
            _platformInterface.GetConnectInterface().Login(options, null,
                loginCallbackInfo =>
                {
                    _taskProcessor.WaitForMainThread().Wait(() =>
                    {
                        if (loginCallbackInfo.ResultCode == Result.InvalidUser)
                        {
                            var cb = CreateNewUser(loginCallbackInfo.ContinuanceToken);
                            cb.Wait(successTuple =>
                            {
                                Debug.Log(
                                    $"Could not find a connected connect product user. So we created a new one and got success: {successTuple.success}");
                                // When creation fails this stores null, which clears any earlier
                                // product user.
                                _localProductUser = successTuple.productId;
                                returnAsync.Complete(successTuple.success);
                            });
                        }
                        else if (loginCallbackInfo.ResultCode == Result.Success)
                        {
                            _localProductUser = loginCallbackInfo.LocalUserId;
                            returnAsync.Complete(true);
                        }
                        else if (Common.IsOperationComplete(loginCallbackInfo.ResultCode))
                        {
                            Debug.LogError($"EGS Connect Login failed: {loginCallbackInfo.ResultCode}");
                            returnAsync.Complete(false);
                        }
                    });
                });
            return returnAsync;
        }

        /// <summary>
        /// Creates a product user from a continuance token. Every non-success result, including one
        /// that IsOperationComplete would treat as pending, completes with (false, null).
        /// </summary>
        private Async<(bool success, ProductUserId productId)> CreateNewUser(ContinuanceToken token)
        {
            var createUserAsync = new Async<(bool, ProductUserId)>();
            _platformInterface.GetConnectInterface().CreateUser(new CreateUserOptions { ContinuanceToken = token },
                null,
                data =>
                {
                    _taskProcessor.WaitForMainThread().Wait(() =>
                    {
                        if (data.ResultCode == Result.Success)
                        {
                            Debug.Log($"Successfully created new user with continuance token: {data.ResultCode}");
                            createUserAsync.Complete((true, data.LocalUserId));
                        }
                        else
                        {
                            Debug.LogError($"Failed to create new user with continuance token: {data.ResultCode}");
                            createUserAsync.Complete((false, null));
                        }
                    });
                });
            return createUserAsync;
        }

        /// <summary>
        /// Final step of both login paths. It queries the account's own user info (local and target
        /// id are the same), copies it into _data and completes returnAsync with true.
        /// </summary>
        private void ExtractUserInformationAndCompleteLogin(EpicAccountId userId, object clientData, Async<bool> returnAsync)
        {
            _platformInterface.GetUserInfoInterface().QueryUserInfo(
                new QueryUserInfoOptions { LocalUserId = userId, TargetUserId = userId }, clientData,
                (data) =>
                {
                    _taskProcessor.WaitForMainThread().Wait(() =>
                    {
                        if (data.ResultCode == Result.Success)
                        {
                            _data = null;
                            _platformInterface.GetUserInfoInterface().CopyUserInfo(
                                new CopyUserInfoOptions { LocalUserId = userId, TargetUserId = userId }, out _data);

                            returnAsync.Complete(true);
                        }
                        else if (Common.IsOperationComplete(data.ResultCode))
                        {
                            Debug.LogError($"EGS Login failed: {data.ResultCode}");
                            returnAsync.Complete(false);
                        }
                    });
                });
        }

        /// <summary>
        /// Returns precompleted false unless Initialize succeeded. The success branch runs directly
        /// in the SDK callback and moves to the main thread only after the Connect login completes;
        /// the failure branch moves to the main thread first.
        /// </summary>
        public Async<bool> LoginAuth(Epic.OnlineServices.Auth.Credentials credentials)
        {
            if (!_isInitialized)
            {
                return Async<bool>.MakePrecompleted(false);
            }

            var returnAsync = new Async<bool>();

            var options = new Epic.OnlineServices.Auth.LoginOptions { Credentials = credentials };
            _platformInterface.GetAuthInterface().Login(options, null, loginCallbackInfo =>
            {
                if (loginCallbackInfo.ResultCode == Result.Success)
                {
                    _platformInterface.GetAuthInterface().CopyUserAuthToken(
                        new CopyUserAuthTokenOptions { }, loginCallbackInfo.LocalUserId, out var token);

                    var cb = LoginConnect(new Epic.OnlineServices.Connect.Credentials
                        { Token = token.AccessToken, Type = ExternalCredentialType.Epic });
                    cb.Wait(successConnect =>
                    {
                        _taskProcessor.WaitForMainThread().Wait(() =>
                        {
                            Debug.Log(
                                $"Connect AUTH Complete and succeeded:{successConnect}. Continuing with normal auth.");
                            // Continue with original authentication. If the Connect Login fails it is not a complete failure... 
                            ExtractUserInformationAndCompleteLogin(loginCallbackInfo.LocalUserId,
                                loginCallbackInfo.ClientData, returnAsync);
                        });
                    });
                }
                else if (Common.IsOperationComplete(loginCallbackInfo.ResultCode))
                {
                    _taskProcessor.WaitForMainThread().Wait(() =>
                    {
                        // Only an ExternalAuth login that returns InvalidUser is treated as an
                        // unlinked account; it goes to LinkAccountAuth, which then completes
                        // returnAsync. Every other completed failure completes false.
                        if (credentials.Type == LoginCredentialType.ExternalAuth &&
                            loginCallbackInfo.ResultCode == Result.InvalidUser)
                        {
                            Debug.LogError(
                                "Did not find a connected account. Proceeding to link accounts with the continuance token");
                            LinkAccountAuth(loginCallbackInfo.ContinuanceToken, returnAsync);
                        }
                        else
                        {
                            Debug.LogError($"EGS AUTH Login failed: {loginCallbackInfo.ResultCode}");
                            returnAsync.Complete(false);
                        }
                    });
                }
            });
            return returnAsync;
        }

        /// <summary>
        /// Sets connectString as the invite payload before the friends overlay opens for UserId.
        /// When there is no platform, both calls are skipped through the null-conditional
        /// operators.
        /// </summary>
        public void InviteFriendWithOverlay(string connectString)
        {
            SetAsJoinable(connectString);

            _platformInterface?.GetUIInterface().ShowFriends(new ShowFriendsOptions { LocalUserId = UserId }, null,
                (ShowFriendsCallbackInfo data) =>
                {
                    _taskProcessor.WaitForMainThread().Wait(() =>
                    {
                        if (data.ResultCode == Result.Success)
                        {
                            Debug.Log("Successfully opened the Epic overlay with friends list");
                        }
                        else if (Common.IsOperationComplete(data.ResultCode))
                        {
                            Debug.LogError("Failed to open the Epic overlay with friends list. Result Code:" +
                                           data.ResultCode);
                        }
                    });
                });
        }


        /// <summary>
        /// A null connectString is sent as an empty string. When there is no platform, result stays
        /// null, and the error log is skipped.
        /// </summary>
        public void SetAsJoinable(string connectString)
        {
            var result = _platformInterface?.GetCustomInvitesInterface().SetCustomInvite(
                new SetCustomInviteOptions()
                {
                    LocalUserId = _localProductUser, Payload = connectString ?? String.Empty
                });

            if (result != null && result != Result.Success)
            {
                Debug.LogError($"Error setting custom invite as joinable. Result:{result}");
            }
        }

        /// <summary>
        /// Clears joinability by setting an empty invite payload.
        /// </summary>
        public void SetAsNotJoinable()
        {
            SetAsJoinable(string.Empty);
        }

        /// <summary>
        /// Ticking the platform is what lets the asynchronous SDK callbacks in this class run.
        /// </summary>
        private void Update()
        {
            // Tick the EOS platform
            if (!ReferenceEquals(_platformInterface, null))
            {
                // Frame time accumulates until the interval is reached; the timer then resets to
                // zero, so any overshoot past 0.1 s is dropped.
                _platformTickTimer += Time.deltaTime;

                if (_platformTickTimer >= _platformTickInterval)
                {
                    _platformTickTimer = 0.0f;
                    _platformInterface.Tick();
                }
            }
        }

        private void LoadLibraries()
        {
        }

        private void UnloadLibraries()
        {
        }
    }
}
