/*
 * Keeps the local identity in PlayerPrefs. userId makes and stores a new GUID when the stored id
 * reads as empty, then returns the stored value; the nickname is stored and read back as given.
 */
using System;
using UnityEngine;

namespace Fennelia.SocialPlatforms
{
    /// <summary>
    /// The local identity, kept in PlayerPrefs: an id made once and a nickname.
    /// </summary>
    public class BasicSocialManager
    {
        private const string UserIdKey = "BasicSocialManager_UserId";
        private const string NicknameKey = "BasicSocialManager_Nickname";

        public string userId
        {
            get
            {
                if (PlayerPrefs.GetString(UserIdKey) == "")
                {
                    PlayerPrefs.SetString(UserIdKey, Guid.NewGuid().ToString());
                }

                return PlayerPrefs.GetString(UserIdKey);
            }
        }

        /// <summary>
        /// Empty until SetNickname has stored a value.
        /// </summary>
        public string GetNickname() => PlayerPrefs.GetString(NicknameKey);

        public void SetNickname(string nickname) => PlayerPrefs.SetString(NicknameKey, nickname);
    }
}
