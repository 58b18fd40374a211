/*
 * Tests that the replacement files which Arcade's static setup writes are picked up: the pickle
 * jar PNG and the chime WAV count as loaded in the manifest dump and in the debug panel, while
 * every other entry stays a placeholder. A second test checks that the cabinet screenshot export
 * writes its PNG files.
 */
using System.IO;
using System.Linq;
using LethalCasinoExtended;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ArcadeTests
{
    public class AssetTests
    {
        [Fact]
        public void ManifestDumpAndDebugPanelReportTheInstalledArt()
        {
            Arcade.Fresh();

            SlotAssets.DumpManifestStatus();
            string log = Arcade.TakeLog();
            Assert.Contains("Asset 'scrap_bandit/pickle_jar' [symbol]: LOADED via Loose Image", log);
            Assert.Contains("Asset 'sounds/spin_loop' [sound]: PLACEHOLDER (Missing)", log);
            Assert.Contains("Asset 'sounds/cashout_chime' [sound]: LOADED via Loose WAV", log);
            // Two loaded entries are the PNG and WAV written by Arcade's setup; the other 67 of
            // the 69 manifest entries have no file.
            Assert.Contains("Dump complete: 2 Loaded, 67 Placeholders (69 Total)", log);

            // The SLOT ASSETS entry is clicked only after DumpSlotAssets is switched on;
            // Arcade.Fresh sets it back to false for the next test.
            Plugin.TerminalConfig.DumpSlotAssets.Value = true;
            Arcade.Run("interact 0", "click SLOT ASSETS");
            GameObject card = Arcade.Find("Card_pickle_jar");
            // A width of 64 matches the 64x48 texture that Arcade encodes, so the card shows the
            // installed image rather than a placeholder.
            Assert.Equal(64, card.transform.GetChild(0).GetComponent<Image>().sprite.texture.width);
            Assert.Contains("[LOADED]", Arcade.Screen());

            Arcade.Run("key 4");
            Assert.Contains("cashout_chime / [WAV]", Arcade.Screen());
            // A card clicked twice in a row flashes and goes back to its own colour.
            Arcade.Run("click AudioCard_cashout_chime", "click AudioCard_cashout_chime", "wait 0.3");
            // After the 0.3 s wait the card is back at its resting colour, whatever the double
            // click flashed.
            Assert.Equal(new Color(0.18f, 0.15f, 0.24f, 1f), Arcade.Find("AudioCard_cashout_chime").GetComponent<Image>().color);
            Arcade.Run("key 2");
            Assert.Contains("fisherman_wild", Arcade.Screen());

            // Escape closes only the debug panel: the hub session stays open and the panel object
            // is destroyed, not hidden, since Find also searches inactive children.
            Arcade.Run("key escape");
            Assert.True(TerminalUIManager.Instance.IsOpen);
            Assert.Contains("SLOT ASSETS", Arcade.Screen());
            Assert.Null(Arcade.Find("SlotAssetDebugPanel"));
        }

        [Fact]
        public void CabinetScreenshotExportsWriteTheirPngFiles()
        {
            Arcade.Fresh();
            string dir = Path.Combine(Path.GetTempPath(), "arcade-export-" + System.Guid.NewGuid().ToString("N"));

            Arcade.Run($"export {dir}");

            string[] files = Directory.GetFiles(dir).Select(Path.GetFileName).ToArray();
            // Counts per kind are 6, 8 and 6, and the file names carry the terminal, its neon
            // colour and the camera view.
            Assert.Equal(6, files.Count(f => f.StartsWith("marquee_")));
            Assert.Equal(8, files.Count(f => f.StartsWith("sidetrim_")));
            Assert.Equal(6, files.Count(f => f.StartsWith("joystick_")));
            Assert.Contains("marquee_term1_cyan_front_5m.png", files);
            byte[] png = File.ReadAllBytes(Path.Combine(dir, "joystick_term0_pink_front_closeup.png"));
            // The first four bytes are the PNG signature: 137 followed by the letters P, N and G.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
            // Bytes 16 to 19 hold the IHDR width as a big-endian integer, so this close-up is 1920
            // pixels wide.
            Assert.Equal(1920, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            Directory.Delete(dir, true);
        }
    }
}
