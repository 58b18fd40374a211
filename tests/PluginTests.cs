/*
 * Checks what the plugin sets up at boot: the five built-in games first in GameRegistry, exactly
 * five Harmony patches owned by its id, a TerminalManager on the RoundManager and its config
 * entries in the config file. It also checks the cabinets each round: four at the fallback places
 * with per-index neon colours, despawned on endround along with their screen material, and placed
 * from TerminalPositions or, with no overrides, relative to a CasinoBuilding(Clone) object.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using LethalCasinoExtended;
using UnityEngine;
using Xunit;

namespace ArcadeTests
{
    public class PluginTests
    {
        [Fact]
        public void PluginLoadsItsGamesPatchesAndConfig()
        {
            Arcade.Fresh();

            Assert.Equal(new[] { "mines", "crash", "plinko", "slots", "bass_company" }, GameRegistry.All.Take(5).Select(g => g.Id));
            // Only patches whose owners include the plugin's Harmony id count, sorted by
            // Type.Method name so that patch order does not matter.
            string[] patched = Harmony.GetAllPatchedMethods()
                .Where(m => Harmony.GetPatchInfo(m).Owners.Contains("bralenor.LethalCasinoExtended"))
                .Select(m => $"{m.DeclaringType.Name}.{m.Name}").OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "GameNetworkManager.Start", "PlayerControllerB.KillPlayer", "RoundManager.Awake", "RoundManager.DespawnPropsAtEndOfRound", "RoundManager.LoadNewLevelWait" }, patched);
            Assert.NotNull(Arcade.Game.Round.GetComponent<TerminalManager>());

            // Arcade deletes this file before boot, so its contents come from the plugin's own
            // config binding.
            string config = File.ReadAllText(Arcade.ConfigFile);
            foreach (string line in new[] { "TerminalCount = 4", "TerminalPositions = ", "MinBet = 5", "MaxBet = 500", "DumpSlotAssets = false", "TerminalNeonColors = " })
            {
                Assert.Contains(line, config);
            }
        }

        [Fact]
        public void RoundSpawnsTheCabinetsAtTheFallbackPositionsAndEndRoundDespawnsThem()
        {
            Arcade.Fresh();
            Arcade.Run("endround");
            // The log is cleared between endround and the reload, so only this spawn's message is
            // checked.
            Arcade.TakeLog();
            Arcade.Game.Round.LoadNewLevelWait(0);

            Assert.Contains("Spawned 4 arcade terminals at the Casino building.", Arcade.TakeLog());
            Assert.Equal(4, Arcade.Terminals.Length);
            Terminal first = Arcade.Terminal(0);
            Assert.True(first.NetworkObject.IsSpawned);
            Assert.Equal(new Vector3(-5.964f, -1.600f, 13.171f), first.transform.position);
            Assert.Equal(270f, first.transform.rotation.eulerAngles.y, 2);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(i, Arcade.Terminal(i).TerminalIndex);
                Assert.Equal(Plugin.TerminalConfig.GetNeonColor(i), Arcade.Terminal(i).GetComponent<ArcadeCabinetVisuals>().CurrentNeonColor);
            }

            Material screen = first.GetComponent<ArcadeCabinetVisuals>().ScreenRenderer.sharedMaterial;
            Arcade.Run("endround");
            Assert.Empty(Arcade.Terminals);
            // Unity's overloaded == reports a destroyed object as null, so the screen material was
            // destroyed along with the cabinet.
            Assert.True(screen == null);
        }

        [Fact]
        public void ConfigAndTheCasinoBuildingPlaceAndColourTheCabinets()
        {
            Arcade.Fresh();
            Arcade.Run("endround");
            Plugin.TerminalConfig.TerminalCount.Value = 2;
            // Entries are x,y,z,yaw separated by semicolons; the second entry puts cabinet 1 at
            // (4,5,6) facing 180.
            Plugin.TerminalConfig.TerminalPositions.Value = "1,2,3,90;4,5,6,180";
            // #0000FF for cabinet 1 becomes Color (0,0,1,1).
            Plugin.TerminalConfig.TerminalNeonColors.Value = "#00FF00;#0000FF";
            Arcade.Game.Round.LoadNewLevelWait(0);
            Engine.Step(0.02f);

            Assert.Equal(2, Arcade.Terminals.Length);
            Assert.Equal(new Vector3(4f, 5f, 6f), Arcade.Terminal(1).transform.position);
            Assert.Equal(180f, Arcade.Terminal(1).transform.rotation.eulerAngles.y, 2);
            Assert.Equal(new Color(0f, 0f, 1f, 1f), Arcade.Terminal(1).GetComponent<ArcadeCabinetVisuals>().CurrentNeonColor);

            // Without position overrides the cabinets stand relative to LethalCasino's building.
            Arcade.Run("endround");
            Plugin.TerminalConfig.TerminalPositions.Value = "";
            GameObject building = new GameObject("CasinoBuilding(Clone)");
            building.transform.position = new Vector3(10f, 0f, 20f);
            building.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Arcade.Game.Round.LoadNewLevelWait(0);
            // The building is destroyed right after the load; the cabinets keep the places
            // computed from it during the load.
            Object.Destroy(building);
            Engine.Step(0.02f);

            Vector3 p = Arcade.Terminal(0).transform.position;
            // With the building at (10,0,20) turned 90 degrees, cabinet 0 stands at x 7.148, z
            // 26.374 and faces 180.
            Assert.Equal(7.148f, p.x, 3);
            Assert.Equal(26.374f, p.z, 3);
            Assert.Equal(180f, Arcade.Terminal(0).transform.rotation.eulerAngles.y, 2);
        }
    }
}
