using System;
using System.IO;
using System.Linq;
using ArcadeHost;
using GameNetcodeStuff;
using LethalCasinoExtended;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArcadeTests
{
    /// <summary>
    /// One game process for the whole run: the plugin boots once through the example's boot, as
    /// BepInEx loads it once. Each test starts a fresh round at the Company.
    /// </summary>
    public static class Arcade
    {
        /// <summary>
        /// Every test shares this log and the one game, which is why the assembly runs tests one at
        /// a time.
        /// </summary>
        private static readonly StringWriter log = new StringWriter();
        public static readonly string ConfigFile = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", "bralenor.LethalCasinoExtended.cfg");
        public static readonly string PluginDir = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
        public static readonly Game Game;

        static Arcade()
        {
            // The boot starts from defaults, not from a file left by an earlier run.
            if (File.Exists(ConfigFile)) File.Delete(ConfigFile);

            // A PNG installed beside the plugin replaces the Scrap Bandit pickle jar placeholder.
            string art = Path.Combine(PluginDir, "Assets", "scrap_bandit");
            Directory.CreateDirectory(art);
            // At 64x48, tests can tell it from the placeholder by its width of 64.
            File.WriteAllBytes(Path.Combine(art, "pickle_jar.png"), new Texture2D(64, 48, TextureFormat.RGBA32, false).EncodeToPNG());

            // A WAV in the plain sounds folder, with an odd-sized chunk before its data, replaces the cash-out chime.
            string sounds = Path.Combine(PluginDir, "sounds");
            Directory.CreateDirectory(sounds);
            using (BinaryWriter wav = new BinaryWriter(File.Create(Path.Combine(sounds, "cashout_chime.wav"))))
            {
                // The RIFF size of 56 is the 64 file bytes minus 8: fmt chunk 24, LIST 8 + 3 + 1
                // pad byte, data 8 + 8.
                wav.Write("RIFF".ToCharArray()); wav.Write(56); wav.Write("WAVE".ToCharArray());
                // PCM, mono, 44100 Hz, byte rate 44100 x 2 = 88200, block align 2, 16 bits.
                wav.Write("fmt ".ToCharArray()); wav.Write(16); wav.Write((short)1); wav.Write((short)1); wav.Write(44100); wav.Write(88200); wav.Write((short)2); wav.Write((short)16);
                // Declared size 3 but 4 bytes written. RIFF pads odd chunks to even, so a reader
                // that skips only 3 bytes misses the data chunk.
                wav.Write("LIST".ToCharArray()); wav.Write(3); wav.Write(new byte[4]);
                // Eight bytes are four silent 16-bit samples.
                wav.Write("data".ToCharArray()); wav.Write(8); wav.Write(new byte[8]);
            }

            // Redirected before Boot, so the boot's log lines land in the captured log too.
            Console.SetOut(log);
            Game = Game.Boot(200);
        }

        /// <summary>Ends any session and round, restores the config, holds the scrap and starts a round.</summary>
        public static void Fresh(int scrap = 200)
        {
            // A test may leave the hub open, so the session is closed before the round ends.
            if (TerminalUIManager.Instance.IsOpen) TerminalUIManager.Instance.CloseSessionInternal();
            Game.Run("endround");
            TerminalConfig config = Plugin.TerminalConfig;
            // Every config value a test may change is reset here.
            config.TerminalCount.Value = 4;
            config.TerminalPositions.Value = "";
            config.TerminalNeonColors.Value = "";
            config.MinBet.Value = 5;
            config.MaxBet.Value = 500;
            config.DumpSlotAssets.Value = false;
            Game.Hold(scrap);
            Game.Round.LoadNewLevelWait(0);
            // One frame lets the new round settle before the log is emptied.
            Engine.Step(Game.FrameTime);
            TakeLog();
        }

        public static void Run(params string[] lines)
        {
            foreach (string line in lines) Game.Run(line);
        }

        public static string TakeLog()
        {
            string text = log.ToString();
            log.GetStringBuilder().Clear();
            return text;
        }

        public static string Screen() => Game.Screen();

        public static int Scrap => Game.HeldScrap != null ? Game.HeldScrap.scrapValue : 0;

        public static PlayerControllerB Player => Game.LocalPlayer;

        public static Terminal Terminal(int index) => GameObject.Find($"ArcadeTerminal{index}")?.GetComponent<Terminal>();

        public static Terminal[] Terminals => UnityEngine.Object.FindObjectsOfType<Terminal>();

        /// <summary>Lets frames pass until the condition holds; false if it never did.</summary>
        public static bool WaitUntil(Func<bool> condition, float maxSeconds)
        {
            for (float t = 0f; t < maxSeconds; t += Game.FrameTime)
            {
                if (condition()) return true;
                Engine.Step(Game.FrameTime);
            }
            // Checked once more after the last frame.
            return condition();
        }

        /// <summary>The object with that name under the hub, active or not, or null.</summary>
        public static GameObject Find(string name) =>
            TerminalUIManager.Instance.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name)?.gameObject;
    }
}
