// Stand-in for the EOS SDK's UI interface and the Epic overlay: not the SDK. It draws nothing.
using System;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.UI
{
    public class ShowFriendsOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public class ShowFriendsCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public class UIInterface
    {
        private readonly PlatformInterface _platform;

        internal UIInterface(PlatformInterface platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// clientData is ignored and ShowFriendsCallbackInfo carries none, unlike the SDK's, which
        /// hands it back.
        /// </summary>
        public void ShowFriends(ShowFriendsOptions options, object clientData, Action<ShowFriendsCallbackInfo> completionDelegate)
        {
            var info = new ShowFriendsCallbackInfo
            {
                ResultCode = _platform.LoggedInAccount(options.LocalUserId) == null ? Result.InvalidUser : Result.Success
            };
            _platform.Deliver("UI", "ShowFriends", info.ResultCode, () => completionDelegate(info));
        }
    }
}
