// Stand-in for the EOS SDK's CustomInvites interface and Epic's invite service: not the SDK. A
// product user's payload is its current invite; AcceptInvite stands for the local player
// accepting a friend's invite.
using System;
using System.Collections.Generic;
using Epic.OnlineServices.Logging;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.CustomInvites
{
    public class AddNotifyCustomInviteAcceptedOptions
    {
    }

    public class OnCustomInviteAcceptedCallbackInfo
    {
        public ProductUserId TargetUserId { get; set; }
        public ProductUserId LocalUserId { get; set; }
        public string CustomInviteId { get; set; }
        public string Payload { get; set; }
    }

    public class FinalizeInviteOptions
    {
        public ProductUserId TargetUserId { get; set; }
        public ProductUserId LocalUserId { get; set; }
        public string CustomInviteId { get; set; }
        public Result ProcessingResult { get; set; }
    }

    public class SetCustomInviteOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public string Payload { get; set; }
    }

    public class CustomInvitesInterface
    {
        private readonly Dictionary<ulong, Action<OnCustomInviteAcceptedCallbackInfo>> _handlers =
            new Dictionary<ulong, Action<OnCustomInviteAcceptedCallbackInfo>>();
        private readonly HashSet<string> _accepted = new HashSet<string>();
        private ulong _lastHandle;

        /// <summary>
        /// Stand-in only: the local player accepts a friend's invite. Every handler of a live platform
        /// gets the payload on that platform's next Tick; returns how many handlers will.
        /// </summary>
        public static int AcceptInvite(string payload)
        {
            var reached = 0;
            foreach (var platform in PlatformInterface.Live)
            {
                var invites = platform.GetCustomInvitesInterface();
                foreach (var notify in invites._handlers.Values)
                {
                    var info = new OnCustomInviteAcceptedCallbackInfo
                    {
                        LocalUserId = platform.ConnectUser,
                        CustomInviteId = Guid.NewGuid().ToString("N"), Payload = payload
                    };
                    invites._accepted.Add(info.CustomInviteId);
                    platform.Deliver("CustomInvites", "InviteAccepted", Result.Success, () => notify(info));
                    reached++;
                }
            }

            return reached;
        }

        /// <summary>
        /// Stand-in only: the current invite payload of the Epic account's product user.
        /// </summary>
        public static string CurrentInvite(string epicAccountId)
        {
            return Account.FindById(epicAccountId)?.Invite;
        }

        public ulong AddNotifyCustomInviteAccepted(AddNotifyCustomInviteAcceptedOptions options, object clientData,
            Action<OnCustomInviteAcceptedCallbackInfo> notificationFn)
        {
            _handlers[++_lastHandle] = notificationFn;
            return _lastHandle;
        }

        public void RemoveNotifyCustomInviteAccepted(ulong inId)
        {
            _handlers.Remove(inId);
        }

        /// <summary>
        /// Succeeds once for an accepted invite, and only for a local product user.
        /// </summary>
        public Result FinalizeInvite(FinalizeInviteOptions options)
        {
            var result = options.LocalUserId != null && options.LocalUserId.IsValid() &&
                         _accepted.Remove(options.CustomInviteId)
                ? Result.Success
                : Result.InvalidUser;
            LoggingInterface.Report("CustomInvites", "FinalizeInvite", result);
            return result;
        }

        public Result SetCustomInvite(SetCustomInviteOptions options)
        {
            var account = Account.Find(a => a.ProductUser != null && a.ProductUser.Value == options.LocalUserId?.Value);
            if (account != null)
            {
                account.Invite = options.Payload;
            }

            var result = account == null ? Result.InvalidUser : Result.Success;
            LoggingInterface.Report("CustomInvites", "SetCustomInvite", result);
            return result;
        }
    }
}
