// Stand-in for the EOS SDK's platform: not the SDK. Every asynchronous call of its interfaces
// queues its callback, and Tick delivers what was queued before it.
using System;
using System.Collections.Generic;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.CustomInvites;
using Epic.OnlineServices.Ecom;
using Epic.OnlineServices.Logging;
using Epic.OnlineServices.UI;
using Epic.OnlineServices.UserInfo;

namespace Epic.OnlineServices.Platform
{
    public class InitializeOptions
    {
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
    }

    public class ClientCredentials
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }

    public class Options
    {
        public string ProductId { get; set; }
        public string SandboxId { get; set; }
        public string DeploymentId { get; set; }
        public ClientCredentials ClientCredentials { get; set; }
    }

    public class PlatformInterface
    {
        internal static readonly List<PlatformInterface> Live = new List<PlatformInterface>();

        private List<Action> _queue = new List<Action>();
        private readonly AuthInterface _auth;
        private readonly ConnectInterface _connect;
        private readonly CustomInvitesInterface _customInvites;
        private readonly EcomInterface _ecom;
        private readonly UIInterface _ui;
        private readonly UserInfoInterface _userInfo;

        /// <summary>The Epic accounts logged in on this platform.</summary>
        internal readonly HashSet<Account> LoggedIn = new HashSet<Account>();
        /// <summary>The product user of the Connect login, null before one.</summary>
        internal ProductUserId ConnectUser;

        private PlatformInterface()
        {
            _auth = new AuthInterface(this);
            _connect = new ConnectInterface(this);
            _customInvites = new CustomInvitesInterface();
            _ecom = new EcomInterface(this);
            _ui = new UIInterface(this);
            _userInfo = new UserInfoInterface(this);
        }

        /// <summary>
        /// Keeps no state, so a repeated call gives the same result, where the SDK's second
        /// Initialize gives AlreadyConfigured.
        /// </summary>
        public static Result Initialize(InitializeOptions options)
        {
            return string.IsNullOrEmpty(options.ProductName) || string.IsNullOrEmpty(options.ProductVersion)
                ? Result.InvalidParameters
                : Result.Success;
        }

        /// <summary>
        /// Null unless ProductId, SandboxId and DeploymentId are all set.
        /// </summary>
        public static PlatformInterface Create(Options options)
        {
            var result = string.IsNullOrEmpty(options.ProductId) || string.IsNullOrEmpty(options.SandboxId) ||
                         string.IsNullOrEmpty(options.DeploymentId)
                ? Result.InvalidParameters
                : Result.Success;
            LoggingInterface.Report("Platform", "Create", result);
            if (result != Result.Success)
            {
                return null;
            }

            var platform = new PlatformInterface();
            Live.Add(platform);
            return platform;
        }

        /// <summary>
        /// Only clears the stub's log level and callback, and live platforms stay usable, unlike
        /// the SDK's Shutdown, which ends use of the SDK.
        /// </summary>
        public static void Shutdown()
        {
            LoggingInterface.Reset();
        }

        public void Release()
        {
            Live.Remove(this);
            _queue.Clear();
        }

        public void Tick()
        {
            var due = _queue;
            _queue = new List<Action>();
            foreach (var deliver in due)
            {
                deliver();
            }
        }

        /// <summary>
        /// Reports the call to the log and queues its callback for the next Tick.
        /// </summary>
        internal void Deliver(string category, string call, Result result, Action callback)
        {
            LoggingInterface.Report(category, call, result);
            _queue.Add(callback);
        }

        internal Account LoggedInAccount(EpicAccountId id)
        {
            var account = Account.FindById(id?.Value);
            return account != null && LoggedIn.Contains(account) ? account : null;
        }

        public AuthInterface GetAuthInterface() => _auth;
        public ConnectInterface GetConnectInterface() => _connect;
        public CustomInvitesInterface GetCustomInvitesInterface() => _customInvites;
        public EcomInterface GetEcomInterface() => _ecom;
        public UIInterface GetUIInterface() => _ui;
        public UserInfoInterface GetUserInfoInterface() => _userInfo;
    }
}
