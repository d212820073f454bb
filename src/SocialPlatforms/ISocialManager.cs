/*
 * A social platform's name, user id and auth-change callback, and whether and how it links with
 * Epic Online Services.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.SocialPlatforms
{
    public interface ISocialManager
    {
        string PlatformName { get; }
        string userId { get; }
        Action OnAuthenticationChanged { get; set; }
        bool IsLoggedIntoEpicOnlineServices();
        bool CanLinkWithEpicOnlineServices();
        Async<bool> LinkWithEpicOnlineServices();
    }
}
