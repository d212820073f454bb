// Stand-in for the EOS SDK's Auth interface and Epic's sign-in service: not the SDK. An Epic
// login token names its account (made on first use); an external login must be linked once.
using System;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.Auth
{
    /// <summary>
    /// The SDK's type has more members, such as Password, AccountPortal and PersistentAuth; this
    /// stub keeps three.
    /// </summary>
    public enum LoginCredentialType
    {
        Developer,
        ExchangeCode,
        ExternalAuth
    }

    public enum LinkAccountFlags
    {
        NoFlags
    }

    public class Credentials
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public LoginCredentialType Type { get; set; }
        public ExternalCredentialType ExternalType { get; set; }
    }

    public class LoginOptions
    {
        public Credentials Credentials { get; set; }
    }

    public class LogoutOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public class LinkAccountOptions
    {
        public ContinuanceToken ContinuanceToken { get; set; }
        public LinkAccountFlags LinkAccountFlags { get; set; }
    }

    public class CopyUserAuthTokenOptions
    {
    }

    public class Token
    {
        public string AccessToken { get; set; }
    }

    public class LoginCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
        public EpicAccountId LocalUserId { get; set; }
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public class LogoutCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public class LinkAccountCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
        public EpicAccountId LocalUserId { get; set; }
    }

    public class AuthInterface
    {
        private readonly PlatformInterface _platform;

        internal AuthInterface(PlatformInterface platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// Unlike the SDK, which checks credentials with Epic's servers, any non-empty Developer or
        /// ExchangeCode token succeeds here and makes an account on its first use, with the token
        /// as its login and display name; an empty token gives InvalidAuth.
        /// </summary>
        public void Login(LoginOptions options, object clientData, Action<LoginCallbackInfo> completionDelegate)
        {
            var credentials = options.Credentials;
            var info = new LoginCallbackInfo { ClientData = clientData, ResultCode = Result.InvalidAuth };
            Account account = null;
            if (credentials.Type == LoginCredentialType.ExternalAuth)
            {
                var login = $"{credentials.ExternalType}:{credentials.Token}";
                account = Account.Find(a => a.Login == login);
                if (account == null)
                {
                    info.ResultCode = Result.InvalidUser;
                    info.ContinuanceToken = new ContinuanceToken { ExternalLogin = login, DisplayName = credentials.Token };
                }
            }
            else if (!string.IsNullOrEmpty(credentials.Token))
            {
                // Credentials.Id is ignored, though the SDK reads it for Developer logins as the
                // host of the developer authentication tool.
                account = Account.Find(a => a.Login == credentials.Token) ??
                          Account.Create(credentials.Token, credentials.Token);
            }

            if (account != null)
            {
                info.ResultCode = Result.Success;
                info.LocalUserId = LogIn(account);
            }

            _platform.Deliver("Auth", "Login", info.ResultCode, () => completionDelegate(info));
        }

        /// <summary>
        /// Makes an account for the external login that the token holds, links it and logs it in.
        /// </summary>
        public void LinkAccount(LinkAccountOptions options, object clientData,
            Action<LinkAccountCallbackInfo> completionDelegate)
        {
            var info = new LinkAccountCallbackInfo { ClientData = clientData, ResultCode = Result.InvalidParameters };
            var token = options.ContinuanceToken;
            if (token?.ExternalLogin != null)
            {
                var account = Account.Find(a => a.Login == token.ExternalLogin) ??
                              Account.Create(token.ExternalLogin, token.DisplayName);
                info.ResultCode = Result.Success;
                info.LocalUserId = LogIn(account);
            }

            _platform.Deliver("Auth", "LinkAccount", info.ResultCode, () => completionDelegate(info));
        }

        public Result CopyUserAuthToken(CopyUserAuthTokenOptions options, EpicAccountId localUserId, out Token outUserAuthToken)
        {
            var account = _platform.LoggedInAccount(localUserId);
            outUserAuthToken = account == null ? null : new Token { AccessToken = account.AccessToken };
            return account == null ? Result.NotFound : Result.Success;
        }

        /// <summary>
        /// clientData is ignored and LogoutCallbackInfo carries none, while the SDK hands it back.
        /// </summary>
        public void Logout(LogoutOptions options, object clientData, Action<LogoutCallbackInfo> completionDelegate)
        {
            var account = _platform.LoggedInAccount(options.LocalUserId);
            var info = new LogoutCallbackInfo
            {
                ResultCode = account != null && _platform.LoggedIn.Remove(account) ? Result.Success : Result.NotFound
            };
            _platform.Deliver("Auth", "Logout", info.ResultCode, () => completionDelegate(info));
        }

        private EpicAccountId LogIn(Account account)
        {
            account.AccessToken = Guid.NewGuid().ToString("N");
            _platform.LoggedIn.Add(account);
            return account.Id;
        }
    }
}
