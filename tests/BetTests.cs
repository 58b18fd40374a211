/*
 * Checks how each game treats a bet larger than the 15 scrap held, with a fresh round for each
 * case: Mines and Scrap Bandit take all 15, Crash and Plinko refuse the bet and keep the scrap,
 * and with nothing held neither Mines nor Bass Company starts.
 */
using LethalCasinoExtended;
using UnityEngine.UI;
using Xunit;

namespace ArcadeTests
{
    public class BetTests
    {
        /// <summary>
        /// Find returns null for a missing name, so this throws rather than returning false.
        /// </summary>
        private static bool Interactable(string name) => Arcade.Find(name).GetComponent<Button>().interactable;

        [Fact]
        public void BetsAboveTheHeldScrapAreClampedOrRefusedAndEmptyHandsStartNoRound()
        {
            // Mines and the slots clamp the bet to the held scrap.
            Arcade.Fresh(15);
            Arcade.Run("interact 0", "click MINES", "click $20", "click START");
            // The $20 asked for is more than the 15 held, so the round records 15 and the hand
            // drops to 0.
            Assert.Equal(15, Arcade.Terminal(0).ActiveMines[0].Bet);
            Assert.Equal(0, Arcade.Scrap);

            Arcade.Fresh(15);
            Arcade.Run("interact 0", "click SCRAP BANDIT", "click $50", "click SpinButton");
            Assert.Equal(0, Arcade.Scrap);

            // Crash and Plinko refuse a bet they cannot take.
            Arcade.Fresh(15);
            Arcade.Run("interact 0", "click CRASH", "click 25", "click LAUNCH");
            Assert.Contains("INSUFFICIENT SCRAP (HELD: $15)", Arcade.Screen());
            Assert.Empty(Arcade.Terminal(0).ActiveCrash);
            // Escape returns to the menu before Plinko is picked; neither refusal takes any of the
            // 15 held.
            Arcade.Run("key escape", "click PLINKO", "click 25", "click DROP");
            Assert.Contains("HOLD HIGHER SCRAP VALUE TO BET", Arcade.Screen());
            Assert.Equal(15, Arcade.Scrap);

            // With empty hands no round starts.
            Arcade.Fresh(0);
            Arcade.Run("interact 0", "click MINES", "click START");
            Assert.Empty(Arcade.Terminal(0).ActiveMines);
            Arcade.Run("key escape", "click BASS COMPANY", "click SpinButton");
            Assert.Contains("NOT ENOUGH SCRAP!", Arcade.Screen());
            Assert.True(Interactable("SpinButton"));
        }
    }
}
