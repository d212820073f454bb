/*
 * Names of the preference keys under which an editor login credential id, type and token are
 * stored.
 */
namespace Fennelia.SocialPlatforms.EGS
{
    public static class EpicPreferenceKeys
    {
        public static string EditorLoginCredentialId = "EpicEditorLoginCredentialId";
        public static string EditorLoginCredentialType = "EpicEditorLoginCredentialType";
        public static string EditorLoginCredentialToken = "EpicEditorLoginCredentialToken";
    }
}
