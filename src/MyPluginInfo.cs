/*
 * Holds the plugin's fixed identifier, display name and version string as compile-time constants.
 */
namespace LethalCasinoExtended
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "bralenor.LethalCasinoExtended";
        public const string PLUGIN_NAME = "LethalCasino Extended";
        public const string PLUGIN_VERSION = "1.0.2";
    }
}
