/*
 * Patches RoundManager with Harmony. On Awake it attaches a TerminalManager component to the
 * RoundManager's object. Before LoadNewLevelWait it spawns terminals, and after
 * DespawnPropsAtEndOfRound it despawns them. Spawning and despawning happen only on the server and
 * only when the current level's levelID is 3. Each hook catches and logs its own exceptions, so a
 * failure inside a hook does not propagate into the game's method.
 */
using HarmonyLib;
using GameNetcodeStuff;

namespace LethalCasinoExtended.Patches
{
    [HarmonyPatch(typeof(RoundManager))]
    internal class RoundManagerPatch
    {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        public static void AwakePatch(RoundManager __instance)
        {
            try
            {
                // The GetComponent check keeps at most one TerminalManager on this object, even if
                // one is already attached.
                if (__instance != null && __instance.gameObject.GetComponent<TerminalManager>() == null)
                {
                    __instance.gameObject.AddComponent<TerminalManager>();
                }
            }
            catch (System.Exception e)
            {
                Plugin.Logger?.LogError($"RoundManagerPatch.AwakePatch exception: {e}");
            }
        }

        [HarmonyPatch("LoadNewLevelWait")]
        [HarmonyPrefix]
        public static void LoadNewLevelWaitPatch(RoundManager __instance)
        {
            try
            {
                // This is a prefix, so spawning happens before the game's own LoadNewLevelWait
                // body runs. Clients skip it because the spawn is left to the server.
                if (__instance != null && __instance.currentLevel != null && __instance.currentLevel.levelID == 3 && __instance.IsServer)
                {
                    TerminalManager.SpawnTerminals();
                }
            }
            catch (System.Exception e)
            {
                Plugin.Logger?.LogError($"RoundManagerPatch.LoadNewLevelWaitPatch exception: {e}");
            }
        }

        [HarmonyPatch("DespawnPropsAtEndOfRound")]
        [HarmonyPostfix]
        public static void DespawnPropsAtEndOfRoundPatch(RoundManager __instance)
        {
            try
            {
                // This mirrors the spawn condition, so terminals are despawned only on the same
                // level and only by the server that spawned them.
                if (__instance != null && __instance.currentLevel != null && __instance.currentLevel.levelID == 3 && __instance.IsServer)
                {
                    TerminalManager.DespawnTerminals();
                }
            }
            catch (System.Exception e)
            {
                Plugin.Logger?.LogError($"RoundManagerPatch.DespawnPropsAtEndOfRoundPatch exception: {e}");
            }
        }
    }
}
