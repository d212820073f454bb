// Stand-in for the EOS SDK's Ecom interface and Epic's store: not the SDK. It answers unpaid:
// nothing is owned unless a test's own GrantOwnership call says so.
using System;
using System.Linq;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.Ecom
{
    public enum OwnershipStatus
    {
        NotOwned,
        Owned
    }

    public class ItemOwnership
    {
        public OwnershipStatus OwnershipStatus { get; set; }
    }

    public class QueryOwnershipOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public string[] CatalogItemIds { get; set; }
    }

    public class QueryOwnershipCallbackInfo
    {
        public Result ResultCode { get; set; }
        public ItemOwnership[] ItemOwnership { get; set; }
    }

    public class EcomInterface
    {
        private readonly PlatformInterface _platform;

        internal EcomInterface(PlatformInterface platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// Stand-in only: marks the catalog item owned by the Epic account, as a purchase would.
        /// </summary>
        public static void GrantOwnership(string epicAccountId, string catalogItemId)
        {
            Account.FindById(epicAccountId).OwnedItems.Add(catalogItemId);
        }

        public void QueryOwnership(QueryOwnershipOptions options, object clientData,
            Action<QueryOwnershipCallbackInfo> completionDelegate)
        {
            var account = _platform.LoggedInAccount(options.LocalUserId);
            var info = new QueryOwnershipCallbackInfo
            {
                ResultCode = account == null ? Result.InvalidUser : Result.Success,
                ItemOwnership = account == null
                    ? new ItemOwnership[0]
                    : options.CatalogItemIds.Select(id => new ItemOwnership
                    {
                        OwnershipStatus = account.OwnedItems.Contains(id) ? OwnershipStatus.Owned : OwnershipStatus.NotOwned
                    }).ToArray()
            };
            _platform.Deliver("Ecom", "QueryOwnership", info.ResultCode, () => completionDelegate(info));
        }
    }
}
