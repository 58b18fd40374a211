using System.Linq;
using LethalCasinoExtended;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace ArcadeTests
{
    public class SlotTests
    {
        /// <summary>
        /// True once the spin button is clickable again, which the tests read as the round having
        /// finished.
        /// </summary>
        private static bool Idle => Arcade.Find("SpinButton").GetComponent<Button>().interactable;

        /// <summary>
        /// Reads the second text under the given card and parses it as a whole number after
        /// stripping leading '$' signs, so "$40" gives 40.
        /// </summary>
        private static int RoundWin(string card) => int.Parse(Arcade.Find(card).GetComponentsInChildren<TMP_Text>()[1].text.TrimStart('$'));

        // Spins until a round ends without free spins, checking that it took the cost and credited its win.
        private static void SpinAndCheckCredit(string freeSpinsObject, string winCard, int cost)
        {
            // A round that enters free spins goes on paying after the button returns, so its
            // credit can't be checked this way and another spin is tried.
            for (int attempt = 0; attempt < 10; attempt++)
            {
                int before = Arcade.Scrap;
                Arcade.Run("click SpinButton");
                // The cost must be gone right after the click, before the reels settle.
                Assert.Equal(before - cost, Arcade.Scrap);
                bool bonus = false;
                Assert.True(Arcade.WaitUntil(() =>
                {
                    // The flag is OR-ed on every poll, so a bonus object seen even once marks the
                    // round.
                    bonus |= Arcade.Find(freeSpinsObject).activeSelf;
                    return Idle;
                }, 120f));
                if (bonus) continue;
                Assert.Equal(before - cost + RoundWin(winCard), Arcade.Scrap);
                return;
            }
            Assert.Fail("every spin triggered free spins");
        }

        [Fact]
        public void ScrapBanditSpinsTakeTheBetCreditTheWinAndSwitchToBassCompany()
        {
            Arcade.Fresh(1500);
            Arcade.Run("interact 0", "click SCRAP BANDIT");
            SpinAndCheckCredit("FreeSpinsBadge", "WinCard", 10);

            Arcade.Run("key a");
            // After "key a", the screen must show a cost of $13 with "(ANTE)".
            Assert.Contains("$13 (ANTE)", Arcade.Screen());
            SpinAndCheckCredit("FreeSpinsBadge", "WinCard", 13);
            Arcade.Run("key a");

            int before = Arcade.Scrap;
            Arcade.Run("click BUY SCRAP HEIST");
            Assert.Equal(before - 1000, Arcade.Scrap);
            Assert.True(Arcade.WaitUntil(() => Arcade.Find("FreeSpinsBadge").activeSelf, 10f));
            // First the badge must appear, then the round must end with the button idle and the
            // badge hidden again.
            Assert.True(Arcade.WaitUntil(() => Idle && !Arcade.Find("FreeSpinsBadge").activeSelf, 300f));
            // Winnings may be zero, so the balance only has to stay at or above the amount left
            // after the purchase.
            Assert.True(Arcade.Scrap >= before - 1000);

            Arcade.Run("key tab");
            Assert.NotNull(Arcade.Find("BassCompanyRoot"));
            Assert.Null(Arcade.Find("ScrapBanditRoot"));
            Assert.Equal("bass_company", TerminalManager.GetSession(0).GameId);
        }

        [Fact]
        public void BassCompanySpinTakesTheBetCreditsTheLineWinsAndSwitchesBack()
        {
            Arcade.Fresh(500);
            Arcade.Run("interact 0", "click BASS COMPANY", "click $25");
            // The buy price is 100 times the selected bet: 25 × 100 = 2500.
            Assert.Contains("Cost: $2500 (100x Bet)", Arcade.Screen());
            SpinAndCheckCredit("LevelMeter", "WinCard", 25);

            Arcade.Run("key tab");
            Assert.NotNull(Arcade.Find("ScrapBanditRoot"));
            Assert.Null(Arcade.Find("BassCompanyRoot"));

            // A bought bonus board tags each fish with a value rolled at the current bet.
            string[] fishValues = new[] { 2, 5, 10, 15, 25, 50 }.Select(multiplier => $"${multiplier * 50}").ToArray();
            // A bought board may hold no fish, so each attempt starts a fresh arcade and checks
            // again.
            for (int attempt = 0; attempt < 20; attempt++)
            {
                Arcade.Fresh(5000);
                Arcade.Run("interact 0", "click BASS COMPANY", "click $50", "click BUY FREE SPINS", "wait 1.3");
                // Only texts whose parent is named CashTag count as fish values; at a $50 bet
                // these must be one of $100 to $2500.
                string[] tags = Arcade.Find("BassCompanyRoot").GetComponentsInChildren<TMP_Text>().Where(t => t.transform.parent.name == "CashTag").Select(t => t.text).ToArray();
                if (tags.Length == 0) continue;
                Assert.All(tags, tag => Assert.Contains(tag, fishValues));
                return;
            }
            Assert.Fail("no bought board held a fish");
        }
    }
}
