// Stand-in for the Epic Online Services C# SDK and Epic's online services: not the SDK. The ids,
// results and an in-memory account service for the process, shared by the stand-in's interfaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Epic.OnlineServices
{
    public enum Result
    {
        Success,
        InvalidParameters,
        InvalidAuth,
        InvalidUser,
        NotFound,
        OperationWillRetry
    }

    public static class Common
    {
        public static bool IsOperationComplete(Result result) => result != Result.OperationWillRetry;
    }

    public enum ExternalCredentialType
    {
        Epic,
        SteamSessionTicket
    }

    /// <summary>
    /// An id of the account service; the default one is invalid.
    /// </summary>
    public abstract class AccountServiceId
    {
        internal string Value;

        public bool IsValid() => !string.IsNullOrEmpty(Value);
        public override string ToString() => Value ?? "";
    }

    public sealed class EpicAccountId : AccountServiceId
    {
    }

    public sealed class ProductUserId : AccountServiceId
    {
    }

    /// <summary>
    /// Hands a failed login on: to LinkAccount for an unlinked external login, to CreateUser for an
    /// Epic account with no product user yet.
    /// </summary>
    public class ContinuanceToken
    {
        internal string ExternalLogin;
        internal string DisplayName;
        internal Account Account;
    }

    internal class Account
    {
        private static readonly List<Account> All = new List<Account>();

        public readonly EpicAccountId Id = new EpicAccountId { Value = Guid.NewGuid().ToString("N") };
        public string DisplayName;
        /// <summary>The Epic login token, or "type:token" of a linked external login.</summary>
        public string Login;
        public string AccessToken;
        public ProductUserId ProductUser;
        public readonly HashSet<string> OwnedItems = new HashSet<string>();
        public string Invite;

        public static Account Find(Func<Account, bool> match) => All.FirstOrDefault(match);

        public static Account FindById(string epicAccountId) =>
            string.IsNullOrEmpty(epicAccountId) ? null : Find(a => a.Id.Value == epicAccountId);

        public static Account Create(string login, string displayName)
        {
            var account = new Account { Login = login, DisplayName = displayName };
            All.Add(account);
            return account;
        }
    }
}
