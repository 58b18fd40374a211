/*
 * Bootstraps the mod when BepInEx loads it: Awake publishes the plugin, its logger and its
 * configuration as statics, then runs setup in a fixed order. Static methods marked for runtime
 * initialisation are invoked by reflection, RPC handlers are registered and Harmony patches are
 * applied. Then the five built-in games go into GameRegistry and a persistent TerminalUIManager
 * object is created. Logger and TerminalConfig are assigned first because the later steps read
 * them.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalCasinoExtended.Games;
using LethalCasinoExtended.Games.Slots.BassCompany;
using LethalCasinoExtended.Games.Slots.ScrapBandit;
using System;
using System.Reflection;
using Unity.Netcode;
using Unity.Collections;
using UnityEngine;

namespace LethalCasinoExtended
{
    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    [BepInDependency("mrgrm7.LethalCasino", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public static Plugin Instance { get; private set; }
        /// <summary>
        /// Hides the base instance Logger with a static one so code without a plugin reference can
        /// log; it stays null until Awake runs.
        /// </summary>
        public new static ManualLogSource Logger { get; private set; }
        public static TerminalConfig TerminalConfig { get; private set; }
        internal static Harmony Harmony { get; set; }

        private void Awake()
        {
            Instance = this;
            Logger = base.Logger;
            TerminalConfig = new TerminalConfig(Config);

            if (TerminalConfig.DumpSlotAssets.Value)
            {
                SlotAssets.DumpManifestStatus();
            }

            NetcodePatcher();
            Terminal.RegisterRpcHandlers();
            Patch();

            // Register all default built-in games.
            GameRegistry.Register(new MinesGame());
            GameRegistry.Register(new CrashGame());
            GameRegistry.Register(new PlinkoGame());
            GameRegistry.Register(new ScrapBanditGame());
            GameRegistry.Register(new BassCompanyGame());

            // Instantiate the UI Manager singleton
            GameObject uiMgr = new GameObject("TerminalUIManager");
            // Keeps the manager object alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(uiMgr);
            uiMgr.AddComponent<TerminalUIManager>();

            Logger.LogInfo($"{MyPluginInfo.PLUGIN_GUID} v{MyPluginInfo.PLUGIN_VERSION} has loaded!");
        }

        internal static void Patch()
        {
            // Reuses one Harmony instance across calls; PatchAll applies the patch classes found
            // in this assembly.
            Harmony ??= new Harmony(MyPluginInfo.PLUGIN_GUID);

            Logger.LogDebug("Patching...");

            Harmony.PatchAll();

            Logger.LogDebug("Finished patching!");
        }

        private void NetcodePatcher()
        {
            var types = Assembly.GetExecutingAssembly().GetTypes();
            foreach (var type in types)
            {
                var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
                foreach (var method in methods)
                {
                    var attributes = method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false);
                    if (attributes.Length > 0)
                    {
                        // Invoked with no instance and no arguments, so each marked method must be
                        // static and parameterless or the call throws.
                        method.Invoke(null, null);
                    }
                }
            }
        }
    }
}
