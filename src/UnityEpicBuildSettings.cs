/*
 * Defines the Unity asset that holds the Epic settings and the serializable settings shape that
 * EOSManager parses after decryption. The asset passes Settings to its encrypted base class
 * through SettingsObject. GetDLCInfo maps a game add-on identifier to an Epic catalog item id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Epic.OnlineServices.Logging;
using Fennelia.Utilities;
using UnityEngine;

namespace Fennelia.SocialPlatforms.EGS
{
    [CreateAssetMenu(fileName = "EpicBuildSettings", menuName = "SocialPlatforms/EpicBuildSettings")]
    public class UnityEpicBuildSettings : AbstractEncryptedScriptableObject
    {
        public SerializedEpicSettings Settings;

        protected override object SettingsObject => Settings;
    }

    [Serializable]
    public class SerializedEpicSettings
    {
        public string ProductName = "MyUnityApplication";

        public string ProductId = "";

        public string SandboxId = "";

        public string DeploymentId = "";

        public string ClientId = "";

        public string ClientSecret = "";

        /// <summary>
        /// Applied by EOSManager to all SDK log categories after initialization.
        /// </summary>
        public LogLevel LogLevel = LogLevel.VeryVerbose;
        
        [Serializable]
        public class DLCMapping
        {
            public string AddonIdentifier;
            public string CatalogItemId;
        }

        public List<DLCMapping> DLCMappings = new List<DLCMapping>();

        /// <summary>
        /// Returns the first mapping with an exactly matching identifier, or null when none
        /// matches, which QueryOwnership reports as not owned.
        /// </summary>
        public DLCMapping GetDLCInfo(string addonIdentifier) =>
            DLCMappings.FirstOrDefault(x => x.AddonIdentifier == addonIdentifier);
    }
}
