/*
 * Each test builds its own Host, or the objects it needs directly, drives it with frames, and
 * checks the outcome through captured console messages, wrapper and social-manager state, and the
 * static state of the stub SDK such as CustomInvitesInterface and EcomInterface. Host-based tests
 * start logged out and log in through Host.LogIn where they need an account. Because that stub
 * state outlives a single login, several tests capture ids beforehand or clear Logs to look only
 * at what follows a given step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.CustomInvites;
using Epic.OnlineServices.Ecom;
using Epic.OnlineServices.Logging;
using Fennelia.SocialPlatforms;
using Fennelia.SocialPlatforms.EGS;
using Fennelia.Utilities;
using UnityEngine;
using Xunit;

namespace Fennelia.Tests
{
    /// <summary>
    /// One test a job of the module, each with the mistakes its code checks.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void DefaultLoginTakesTheCommandLine()
        {
            // The command-line login is checked in a separate process running Example.dll, since
            // only that process gets the -AUTH_TYPE and -AUTH_PASSWORD arguments.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "-AUTH_TYPE=exchangecode", "-AUTH_PASSWORD=tester" })
            {
                start.ArgumentList.Add(argument);
            }

            using var example = Process.Start(start);
            // Standard output is read to the end before WaitForExit, so a full redirected output
            // pipe cannot block the child process.
            var lines = example.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            example.WaitForExit();

            // Only the last printed line is checked: it must report a successful login and the
            // password "tester" as the nickname.
            Assert.StartsWith("EpicOnlineServices: logged in: True", lines.Last());
            Assert.EndsWith("nickname: tester", lines.Last());
        }

        [Fact]
        public void NoPasswordOrNoProductIdLeavesItLoggedOut()
        {
            using (var host = new Host())
            {
                // Frames are needed here, because the failed default login is only reported once
                // the platform has ticked.
                host.Frames();
                Assert.True(host.Logged("Failed to Login to Epic Online Services."));
                Assert.False(host.Wrapper.IsLoggedIn);
                Assert.Equal("EpicNotInitialized", host.Wrapper.UserId);
            }

            // With an empty ProductId, platform creation already fails inside the Host
            // constructor, so no frames are needed before checking. LoginExternal still completes,
            // with false.
            using (var host = new Host(settings => settings.ProductId = ""))
            {
                Assert.True(host.Logged("Failed to create EGS platform"));
                Assert.True(host.Logged("Failed to Initialize Epic Online Services."));
                Assert.False(host.Await(host.Wrapper.LoginExternal(LoginCredentialType.ExchangeCode, ExternalCredentialType.Epic, "token")));
            }
        }

        [Fact]
        public void ExternalLoginLinksOnceThenLogsIn()
        {
            using var host = new Host();
            var token = Guid.NewGuid().ToString("N");
            var changes = 0;
            host.Wrapper.OnAuthenticationChanged += () => changes++;
            // A local function, so each call starts a new login with the same token.
            Async<bool> LoginExternal() => host.Wrapper.LoginExternal(LoginCredentialType.ExternalAuth, ExternalCredentialType.SteamSessionTicket, token);

            // The first external login finds no connected account, links one and logs in. The
            // token becomes the nickname, and OnAuthenticationChanged fires exactly once.
            Assert.True(host.Await(LoginExternal()));
            Assert.True(host.Logged("Did not find a connected account. Proceeding to link accounts"));
            Assert.Equal(token, host.Wrapper.Nickname);
            Assert.Equal(1, changes);
            // Starting a second login while already logged in throws at once.
            Assert.Throws<InvalidOperationException>(() => LoginExternal());

            var linkedId = host.Wrapper.UserId;
            host.Await(host.Wrapper.Logout());
            // Logs are cleared so the check below sees only the second login.
            host.Logs.Clear();
            Assert.True(host.Await(LoginExternal()));
            Assert.False(host.Logged("Did not find a connected account."));
            // The second login with the same token skips linking and yields the same UserId, so
            // the link made above persists in the stub.
            Assert.Equal(linkedId, host.Wrapper.UserId);
        }

        [Fact]
        public void LogoutLogsOutAndThrowsWhenLoggedOut()
        {
            using var host = new Host();
            host.LogIn();
            var changes = 0;
            host.Wrapper.OnAuthenticationChanged += () => changes++;

            var userId = host.Wrapper.UserId;
            var loggedInWhenDone = true;
            var logout = host.Wrapper.Logout();
            // Registered before Await adds its own callback, this one records IsLoggedIn at the
            // moment the logout completes, which must already be false.
            logout.Wait(_ => loggedInWhenDone = host.Wrapper.IsLoggedIn);

            Assert.True(host.Await(logout));
            Assert.False(loggedInWhenDone);
            Assert.Equal(1, changes);
            Assert.Throws<InvalidOperationException>(() => host.Wrapper.Logout());

            host.Social.SetAsJoinable("after-logout");
            Assert.True(host.Logged("Error setting custom invite as joinable."));
            // userId was captured before logout, so this checks that the old user's invite was
            // left untouched.
            Assert.NotEqual("after-logout", CustomInvitesInterface.CurrentInvite(userId));
        }

        [Fact]
        public void DlcIsInstalledWhenTheMappedItemIsOwned()
        {
            using var host = new Host();
            host.LogIn();

            // "expansion" maps to "item-expansion" in Host's settings. It reads false until that
            // catalog item is granted, then true.
            Assert.False(host.Await(host.Social.IsDLCInstalledAsync("expansion")));
            EcomInterface.GrantOwnership(host.Wrapper.UserId, "item-expansion");
            Assert.True(host.Await(host.Social.IsDLCInstalledAsync("expansion")));

            var unmapped = false;
            var answered = false;
            // "soundtrack" has no mapping. The answer must come back synchronously, before any
            // frame, and be false.
            host.Social.IsDLCInstalledAsync("soundtrack").Wait(owned => (unmapped, answered) = (owned, true));
            Assert.True(answered, "an addon with no mapping is answered without asking the SDK");
            Assert.False(unmapped);
        }

        [Fact]
        public void JoinableAndOverlaySetTheInviteOfTheConnectUser()
        {
            using var host = new Host();
            host.Social.SetAsJoinable("too-early");
            Assert.True(host.Logged("Error setting custom invite as joinable."));

            host.LogIn();
            host.Social.SetAsJoinable("server-1");
            Assert.Equal("server-1", CustomInvitesInterface.CurrentInvite(host.Wrapper.UserId));
            host.Social.SetAsNotJoinable();
            // Leaving the joinable state sets the invite to an empty string rather than removing
            // it.
            Assert.Equal("", CustomInvitesInterface.CurrentInvite(host.Wrapper.UserId));

            host.Social.InviteFriendWithOverlay("server-2");
            // Unlike SetAsJoinable, the overlay path needs frames before the invite is set.
            host.Frames();
            Assert.Equal("server-2", CustomInvitesInterface.CurrentInvite(host.Wrapper.UserId));
            Assert.True(host.Logged("Successfully opened the Epic overlay with friends list", LogType.Log));
        }

        [Fact]
        public void AcceptedInviteReachesTheGameEvenWhenFinalizeFails()
        {
            using var host = new Host();
            string accepted = null;
            host.Social.OnGameInviteAccepted += payload => accepted = payload;

            // The invite is accepted while logged out. After frames, the payload still reaches
            // OnGameInviteAccepted, while the finalize error is logged.
            Assert.Equal(1, CustomInvitesInterface.AcceptInvite("before-login"));
            host.Frames();
            Assert.Equal("before-login", accepted);
            Assert.True(host.Logged("Failed to finalize the custom invite"));

            host.LogIn();
            // Logs are cleared so the finalize check covers only the invite accepted while logged
            // in.
            host.Logs.Clear();
            CustomInvitesInterface.AcceptInvite("server-3");
            host.Frames();
            Assert.Equal("server-3", accepted);
            Assert.False(host.Logged("Failed to finalize the custom invite"));
        }

        [Fact]
        public void SocialIdentityComesFromEpicOnlyWhenLoggedIn()
        {
            using var host = new Host();
            var social = host.Social;
            // While logged out, userId falls back to BasicSocialManager's, a local nickname can be
            // set, and invites are off.
            Assert.Equal(new BasicSocialManager().userId, social.userId);
            Assert.True(social.CanSetNickname());
            social.SetNickname("Local");
            Assert.Equal("Local", social.GetNickname());
            Assert.False(social.CanInviteFriends);

            // Once logged in, the identity comes from Epic: the UserId, and the token as nickname.
            // Setting a nickname then throws.
            var token = host.LogIn();
            Assert.Equal(host.Wrapper.UserId, social.userId);
            Assert.Equal(token, social.GetNickname());
            Assert.False(social.CanSetNickname());
            Assert.Throws<InvalidOperationException>(() => social.SetNickname("Other"));
            Assert.True(social.CanInviteFriends);
            try
            {
                // Application.platform is static, so it is restored in finally to keep other tests
                // on LinuxPlayer.
                Application.platform = RuntimePlatform.OSXPlayer;
                Assert.False(social.CanInviteFriends);
            }
            finally
            {
                Application.platform = RuntimePlatform.LinuxPlayer;
            }
        }

        [Fact]
        public void LinkManagerLinksOnlyWithAStoredLink()
        {
            var social = new LinkableSocialManager();
            var linkManager = new EpicLinkManager(social);
            // With nothing stored under the key, Initialize does not link.
            linkManager.Initialize();
            Assert.Equal(0, social.Links);

            // After a 1 is stored under this manager's key, raising the authentication change
            // links exactly once.
            PlayerPrefs.SetInt(EpicLinkManager.GetPlayerPrefsKey(social), 1);
            social.OnAuthenticationChanged();
            Assert.Equal(1, social.Links);

            linkManager.Dispose();
            // A null delegate shows Dispose removed the link manager's handler, the only
            // subscriber.
            Assert.Null(social.OnAuthenticationChanged);
        }

        [Fact]
        public void BuildSettingsAreEncryptedAndTheFirstMappingWins()
        {
            var asset = ScriptableObject.CreateInstance<UnityEpicBuildSettings>();
            asset.Settings = new SerializedEpicSettings
            {
                ProductName = "Secret Product",
                DLCMappings =
                {
                    new SerializedEpicSettings.DLCMapping { AddonIdentifier = "expansion", CatalogItemId = "first" },
                    new SerializedEpicSettings.DLCMapping { AddonIdentifier = "expansion", CatalogItemId = "second" }
                }
            };
            var stored = asset.GetEncryptedSettings();
            // The first stored part, read as UTF-8, must not reveal the product name. All three
            // parts are needed to decrypt.
            Assert.DoesNotContain("Secret Product", System.Text.Encoding.UTF8.GetString(stored[0]));

            var settings = JsonUtility.FromJson<SerializedEpicSettings>(CryptoUtilities.DecryptFromBytes(stored[0], stored[1], stored[2]));
            // Both mappings name "expansion"; GetDLCInfo returns the first. An unmapped addon
            // gives null.
            Assert.Equal("first", settings.GetDLCInfo("expansion").CatalogItemId);
            Assert.Null(settings.GetDLCInfo("soundtrack"));
        }

        [Fact]
        public void SdkLogReachesTheConsoleAtTheSetLevel()
        {
            using (var host = new Host(settings => settings.LogLevel = LogLevel.Warning))
            {
                host.Frames();
                // At Warning level, the failed default login reaches the console as a warning, and
                // no Log-level SDK message gets through.
                Assert.True(host.Logged("EOS: Login: InvalidAuth. Category: Auth", LogType.Warning));
                Assert.False(host.Logged("EOS:", LogType.Log));
            }

            using (var host = new Host())
            {
                host.Frames();
                // At the default level, even the Log-level platform creation message gets through.
                Assert.True(host.Logged("EOS: Create: Success. Category: Platform", LogType.Log));
            }
        }

        [Fact]
        public void PlatformTicksEveryTenthOfASecondAndShutsDownOnce()
        {
            // The host is not wrapped in using, because Dispose is called twice at the end. The
            // test passes only if the second call does not throw.
            var host = new Host();
            // After one frame of 0.06 s, less than 0.1 s has passed, so the platform has not
            // ticked and no login failure is logged. The second frame brings the total to 0.12 s,
            // the platform ticks, and the failure appears.
            host.Frames(1, 0.06f);
            Assert.False(host.Logged("EGS AUTH Login failed"));
            host.Frames(1, 0.06f);
            Assert.True(host.Logged("EGS AUTH Login failed"));

            Assert.Equal(1, CustomInvitesInterface.AcceptInvite("payload"));
            Application.Quit();
            // Before Quit, AcceptInvite returns 1; once Quit has sent OnApplicationQuit, the same
            // call returns 0.
            Assert.Equal(0, CustomInvitesInterface.AcceptInvite("payload"));
            host.Dispose();
            host.Dispose();
        }

        /// <summary>
        /// Reports not being logged in but able to link, and counts each LinkWithEpicOnlineServices
        /// call, each answered with an already completed true.
        /// </summary>
        private class LinkableSocialManager : ISocialManager
        {
            public int Links;
            public string PlatformName => "Linkable";
            public string userId => "user";
            public Action OnAuthenticationChanged { get; set; }
            public bool IsLoggedIntoEpicOnlineServices() => false;
            public bool CanLinkWithEpicOnlineServices() => true;

            public Async<bool> LinkWithEpicOnlineServices()
            {
                Links++;
                return Async<bool>.MakePrecompleted(true);
            }
        }
    }
}
