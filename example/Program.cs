using System;
using System.IO;
using Fennelia.SocialPlatforms.EGS;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace Fennelia.Example
{
    /// <summary>
    /// The start: does the host's part, as Unity and a Zenject container do in the game. Log in with
    /// "-AUTH_TYPE=exchangecode -AUTH_PASSWORD=abc" on the command line.
    /// </summary>
    public static class Program
    {
        private const int MaxFrames = 100;

        public static void Main()
        {
            var buildSettings = ScriptableObject.CreateInstance<UnityEpicBuildSettings>();
            buildSettings.Settings = JsonUtility.FromJson<SerializedEpicSettings>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "EpicBuildSettings.json")));

            var taskProcessor = new MainThreadTaskProcessor();
            var container = new DiContainer();
            container.BindInstance<IAsyncTaskProcessor>(taskProcessor);
            var epicWrapper = new UnityEpicWrapper(buildSettings.GetEncryptedSettings(), container, true, taskProcessor);
            var socialManager = new EpicSocialManager(epicWrapper);
            var linkManager = new EpicLinkManager(socialManager);

            epicWrapper.Initialize();
            linkManager.Initialize();

            // One host frame: Unity's Update, then each ITickable's Tick, until logged in.
            for (var frame = 0; frame < MaxFrames && !socialManager.IsLoggedIn; frame++)
            {
                MonoBehaviour.PlayFrame(0.1f);
                epicWrapper.Tick();
                taskProcessor.Tick();
            }

            Console.WriteLine($"{socialManager.PlatformName}: logged in: {socialManager.IsLoggedIn}, " +
                              $"user id: {socialManager.userId}, nickname: {socialManager.GetNickname()}");

            linkManager.Dispose();
            epicWrapper.Dispose();
        }
    }
}
