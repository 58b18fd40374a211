/*
 * Plays Mines through the hub while reading the server's host state to choose safe tiles and
 * mines. It checks the multipliers and cash-out amounts, the loss on a mine and a perfect clear
 * with 24 mines. It also checks that tiles and cash-out do nothing outside a round or before the
 * first gem, that Escape is held back mid-round, and that the win lands on the item that was bet
 * even after a slot switch.
 */
using System.Linq;
using LethalCasinoExtended;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ArcadeTests
{
    public class MinesTests
    {
        [Fact]
        public void MinesPaysTheTerminalsMultiplierOnCashOutAndLosesTheBetOnAMine()
        {
            Arcade.Fresh(200);
            Arcade.Run("interact 0", "click MINES", "click $20", "click START");
            Assert.Equal(180, Arcade.Scrap);

            Terminal.MinesHostState round = Arcade.Terminal(0).ActiveMines[0];
            Assert.Equal(3, round.MineCount);
            // MineGrid has 25 entries, true where a mine lies; reading the server's layout keeps
            // the test from hitting a mine by chance.
            int[] safe = Enumerable.Range(0, 25).Where(i => !round.MineGrid[i]).ToArray();

            // 0.96 * 25/22 = 1.09x, then 0.96 * 25/22 * 24/21 = 1.25x
            Arcade.Run($"click Tile_{safe[0]}");
            Assert.Contains("1.09x", Arcade.Screen());
            // The amounts match the shown two-place multipliers times the $20 bet, floored: 21.8
            // gives $21, and 25.0 after the second gem gives $25.
            Assert.Contains("CASH OUT ($21)", Arcade.Screen());
            Arcade.Run($"click Tile_{safe[1]}");
            Assert.Contains("CASH OUT ($25)", Arcade.Screen());

            Arcade.Run("click CASH OUT");
            // 180 held plus the 25 paid gives 205.
            Assert.Equal(205, Arcade.Scrap);
            Assert.Contains("CASHED OUT +$25", Arcade.Screen());

            // The $20 bet is kept, so START takes it from 205, leaving 185.
            Arcade.Run("click START");
            Assert.Equal(185, Arcade.Scrap);
            round = Arcade.Terminal(0).ActiveMines[0];
            int[] mines = Enumerable.Range(0, 25).Where(i => round.MineGrid[i]).ToArray();
            // One safe tile comes first, so the loss happens after a gem was already found.
            Arcade.Run($"click Tile_{Enumerable.Range(0, 25).First(i => !round.MineGrid[i])}", $"click Tile_{mines[0]}");

            // The lost round's cash-out value is gone with it.
            Assert.Equal(185, Arcade.Scrap);
            string screen = Arcade.Screen();
            Assert.Contains("BOOM! BET LOST", screen);
            Assert.Contains("CASH OUT VALUE:\n  $0\n", screen);
            Assert.DoesNotContain("CASH OUT (", screen);
            foreach (int mine in mines)
            {
                Image icon = Arcade.Find($"Tile_{mine}").transform.GetChild(0).GetComponent<Image>();
                Assert.True(icon.gameObject.activeSelf);
                // Every mine's tile shows its first child Image, made active and set to the shared
                // bomb sprite.
                Assert.Same(ArcadeUISprites.GetBombSprite(), icon.sprite);
            }

            // A perfect clear counts its last gem and shows what it paid.
            Arcade.Run(new[] { "click $5" }.Concat(Enumerable.Repeat("click MinesInc", 21)).Append("click START").ToArray());
            round = Arcade.Terminal(0).ActiveMines[0];
            Assert.Equal(24, round.MineCount);
            Arcade.Run($"click Tile_{Enumerable.Range(0, 25).First(i => !round.MineGrid[i])}");

            // Finding the only gem ends the round at once: 180 after the $5 bet plus 5 x 24.00 =
            // 120 gives 300.
            Assert.Equal(300, Arcade.Scrap);
            screen = Arcade.Screen();
            Assert.Contains("CASHED OUT +$120 (24.00x)", screen);
            Assert.Contains("GEMS FOUND:\n  1 / 1\n", screen);
            Assert.Contains("CASH OUT VALUE:\n  $120\n", screen);
        }

        [Fact]
        public void MinesTilesAndCashOutOnlyWorkInARoundAndAfterAGem()
        {
            Arcade.Fresh(200);
            Arcade.Run("interact 0", "click MINES", "click Tile_0", "click CASH OUT");
            // Before START no round exists, so the tile and cash-out clicks create none.
            Assert.Empty(Arcade.Terminal(0).ActiveMines);

            // The mine count stays as the last player set it, from 1 to 24.
            Arcade.Run(Enumerable.Repeat("click MinesDec", 24).Concat(new[] { "click MinesInc", "click START", "click CASH OUT" }).ToArray());
            Assert.Equal(2, Arcade.Terminal(0).ActiveMines[0].MineCount);
            Assert.Equal(195, Arcade.Scrap);
            Assert.True(Arcade.Terminal(0).ActiveMines[0].Active);

            // Esc only leaves Mines while no round runs.
            Arcade.Run("key escape");
            Assert.NotNull(Arcade.Find("MinesRoot"));

            // The cash-out goes to the scrap that was bet, whichever slot the player holds now.
            Terminal.MinesHostState round = Arcade.Terminal(0).ActiveMines[0];
            // The player switches to slot 1 and holds a 50-scrap item there; the cash-out leaves
            // that item at 50.
            Arcade.Run("slot 1", "hold 50", $"click Tile_{Enumerable.Range(0, 25).First(i => !round.MineGrid[i])}", "click CASH OUT");
            Assert.Equal(50, Arcade.Scrap);
            Arcade.Run("hold 0", "slot 0");
            // Back on slot 0, the bet item has grown from 195 to 200 with the cash-out.
            Assert.Equal(200, Arcade.Scrap);
        }
    }
}
