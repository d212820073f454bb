// Stand-in for the EOS SDK's Connect interface and Epic's product users: not the SDK. An Epic
// access token logs in its account's product user, which CreateUser makes on first use.
using System;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.Connect
{
    public class Credentials
    {
        public string Token { get; set; }
        public ExternalCredentialType Type { get; set; }
    }

    public class LoginOptions
    {
        public Credentials Credentials { get; set; }
    }

    public class CreateUserOptions
    {
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public class LoginCallbackInfo
    {
        public Result ResultCode { get; set; }
        public ProductUserId LocalUserId { get; set; }
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public class CreateUserCallbackInfo
    {
        public Result ResultCode { get; set; }
        public ProductUserId LocalUserId { get; set; }
    }

    public class ConnectInterface
    {
        private readonly PlatformInterface _platform;

        internal ConnectInterface(PlatformInterface platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// clientData is ignored here and in CreateUser, and neither callback info hands it back,
        /// unlike the SDK's.
        /// </summary>
        public void Login(LoginOptions options, object clientData, Action<LoginCallbackInfo> completionDelegate)
        {
            var credentials = options.Credentials;
            // Only Epic credentials are looked up: any other type, such as SteamSessionTicket,
            // gives InvalidAuth here, where the SDK accepts it.
            var account = credentials.Type == ExternalCredentialType.Epic && !string.IsNullOrEmpty(credentials.Token)
                ? Account.Find(a => a.AccessToken == credentials.Token)
                : null;
            var info = new LoginCallbackInfo { ResultCode = Result.InvalidAuth };
            if (account?.ProductUser != null)
            {
                info.ResultCode = Result.Success;
                info.LocalUserId = _platform.ConnectUser = account.ProductUser;
            }
            else if (account != null)
            {
                info.ResultCode = Result.InvalidUser;
                info.ContinuanceToken = new ContinuanceToken { Account = account };
            }

            _platform.Deliver("Connect", "Login", info.ResultCode, () => completionDelegate(info));
        }

        public void CreateUser(CreateUserOptions options, object clientData, Action<CreateUserCallbackInfo> completionDelegate)
        {
            var account = options.ContinuanceToken?.Account;
            var info = new CreateUserCallbackInfo { ResultCode = Result.InvalidParameters };
            if (account != null)
            {
                account.ProductUser ??= new ProductUserId { Value = Guid.NewGuid().ToString("N") };
                info.ResultCode = Result.Success;
                info.LocalUserId = _platform.ConnectUser = account.ProductUser;
            }

            _platform.Deliver("Connect", "CreateUser", info.ResultCode, () => completionDelegate(info));
        }
    }
}
