// Stand-in for the EOS SDK's UserInfo interface: not the SDK. A logged-in user may query an
// account, and then copy its id and display name.
using System;
using System.Collections.Generic;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.UserInfo
{
    public class QueryUserInfoOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public EpicAccountId TargetUserId { get; set; }
    }

    public class QueryUserInfoCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public class CopyUserInfoOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public EpicAccountId TargetUserId { get; set; }
    }

    public class UserInfoData
    {
        public EpicAccountId UserId { get; set; }
        public string DisplayName { get; set; }
    }

    public class UserInfoInterface
    {
        private readonly PlatformInterface _platform;
        private readonly HashSet<Account> _queried = new HashSet<Account>();

        internal UserInfoInterface(PlatformInterface platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// This stub ignores clientData, and its callback info carries only ResultCode; in the EOS
        /// SDK the callback info also returns ClientData and the local and target user ids.
        /// </summary>
        public void QueryUserInfo(QueryUserInfoOptions options, object clientData,
            Action<QueryUserInfoCallbackInfo> completionDelegate)
        {
            var target = Account.FindById(options.TargetUserId?.Value);
            var result = _platform.LoggedInAccount(options.LocalUserId) == null ? Result.InvalidUser
                : target == null ? Result.NotFound
                : Result.Success;
            if (result == Result.Success)
            {
                _queried.Add(target);
            }

            var info = new QueryUserInfoCallbackInfo { ResultCode = result };
            _platform.Deliver("UserInfo", "QueryUserInfo", result, () => completionDelegate(info));
        }

        public Result CopyUserInfo(CopyUserInfoOptions options, out UserInfoData outUserInfo)
        {
            var target = Account.FindById(options.TargetUserId?.Value);
            outUserInfo = target != null && _queried.Contains(target)
                ? new UserInfoData { UserId = target.Id, DisplayName = target.DisplayName }
                : null;
            return outUserInfo == null ? Result.NotFound : Result.Success;
        }
    }
}
