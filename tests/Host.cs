/*
 * Builds the module the way a game would and then drives it by hand. The constructor captures
 * console messages, prepares encrypted build settings with test ids and an "expansion" DLC
 * mapping, and initializes the wrapper. Frames and Await then push SDK callbacks and queued tasks
 * along. The stubs keep static state (the log event, PlayerPrefs, live behaviours), so the
 * assembly attribute below runs tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using Fennelia.SocialPlatforms.EGS;
using Fennelia.Utilities;
using UnityEngine;
using Xunit;
using Zenject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fennelia.Tests
{
    /// <summary>
    /// Joins the module as the game does (see example/Program.cs) and plays its frames. The test
    /// process has no -AUTH_PASSWORD, so the default login fails and each test starts logged out.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// Holds every console message raised while this host is subscribed, in order. Tests clear
        /// it to inspect only what follows a given step.
        /// </summary>
        public readonly List<(string Message, LogType Type)> Logs = new List<(string, LogType)>();
        public readonly UnityEpicWrapper Wrapper;
        public readonly EpicSocialManager Social;
        private readonly MainThreadTaskProcessor _taskProcessor = new MainThreadTaskProcessor();

        public Host(Action<SerializedEpicSettings> configure = null)
        {
            // Subscribes before anything else, so errors raised during construction are captured,
            // such as a platform that fails to be created.
            Application.logMessageReceived += OnLog;
            var asset = ScriptableObject.CreateInstance<UnityEpicBuildSettings>();
            asset.Settings = new SerializedEpicSettings
            {
                ProductId = "product", SandboxId = "sandbox", DeploymentId = "deployment",
                DLCMappings = { new SerializedEpicSettings.DLCMapping { AddonIdentifier = "expansion", CatalogItemId = "item-expansion" } }
            };
            // Runs after the defaults are set, so a test can override any of them, for example by
            // emptying ProductId.
            configure?.Invoke(asset.Settings);
            var container = new DiContainer();
            container.BindInstance<IAsyncTaskProcessor>(_taskProcessor);
            Wrapper = new UnityEpicWrapper(asset.GetEncryptedSettings(), container, true, _taskProcessor);
            Social = new EpicSocialManager(Wrapper);
            Wrapper.Initialize();
        }

        /// <summary>
        /// Each frame runs Unity Update, then the wrapper's Tick, then queued main-thread tasks.
        /// The defaults add up to one simulated second: 10 frames × 0.1 s.
        /// </summary>
        public void Frames(int count = 10, float deltaTime = 0.1f)
        {
            for (var frame = 0; frame < count; frame++)
            {
                MonoBehaviour.PlayFrame(deltaTime);
                Wrapper.Tick();
                _taskProcessor.Tick();
            }
        }

        /// <summary>
        /// Pumps one frame at a time until the callback fires, for at most 50 frames (5 s at 0.1 s
        /// each). If it has not fired by then, Assert.True(done) fails the test.
        /// </summary>
        public T Await<T>(Async<T> async)
        {
            var done = false;
            T result = default;
            async.Wait(value => (result, done) = (value, true));
            for (var frame = 0; frame < 50 && !done; frame++)
            {
                Frames(1);
            }

            Assert.True(done);
            return result;
        }

        public string LogIn(string token = null)
        {
            // Uses a fresh random token unless one is given, and returns it so a test can compare
            // it with the nickname.
            token ??= Guid.NewGuid().ToString("N");
            Assert.True(Await(Wrapper.LoginExternal(LoginCredentialType.ExchangeCode, ExternalCredentialType.Epic, token)));
            return token;
        }

        /// <summary>
        /// Matches messages by prefix. With no type given, it only looks at errors.
        /// </summary>
        public bool Logged(string message, LogType type = LogType.Error) =>
            Logs.Any(log => log.Type == type && log.Message.StartsWith(message));

        private void OnLog(string condition, string stackTrace, LogType type) => Logs.Add((condition, type));

        public void Dispose()
        {
            // The wrapper is disposed before the handler is removed, so messages logged during
            // shutdown still land in Logs.
            Wrapper.Dispose();
            Application.logMessageReceived -= OnLog;
        }
    }
}
