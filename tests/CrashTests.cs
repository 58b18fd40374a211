using System;
using System.Linq;
using LethalCasinoExtended;
using LethalCasinoExtended.Games;
using Xunit;

namespace ArcadeTests
{
    public class CrashTests
    {
        private sealed class Flight
        {
            public float CashOutMultiplier;
            /// <summary>
            /// -1 means no cash-out was reported.
            /// </summary>
            public int Payout = -1;
            public bool Exploded;
            public Terminal.CrashHostState Round;
        }

        // Opens Crash at a fresh cabinet and launches until the server rolls a crash point that fits.
        private static Flight Launch(string auto, Func<float, bool> fits)
        {
            // The crash point is rolled by the server, so up to 40 fresh rounds are tried.
            for (int attempt = 0; attempt < 40; attempt++)
            {
                Arcade.Fresh(200);
                Arcade.Run("interact 0", "click CRASH", "click 25", $"click {auto}", "wait 0.3");
                Flight flight = new Flight();
                Terminal terminal = Arcade.Terminal(0);
                // Handlers are attached before LAUNCH so no outcome is missed.
                terminal.OnCrashCashedOut += (multiplier, payout, balance) => { flight.CashOutMultiplier = multiplier; flight.Payout = payout; };
                terminal.OnCrashExploded += _ => flight.Exploded = true;
                Arcade.Run("click LAUNCH");
                // 200 held minus the 25 bet.
                Assert.Equal(175, Arcade.Scrap);
                flight.Round = terminal.ActiveCrash[0];
                if (fits(flight.Round.CrashMultiplier)) return flight;
            }
            throw new InvalidOperationException("no fitting crash point");
        }

        [Fact]
        public void CrashPaysTheExitOrAutoMultiplierLosesOnExplosionAndEscapeCashesOut()
        {
            // Manual cash-out pays bet x the exit multiplier.
            Flight manual = Launch("OFF", crash => crash >= 1.3f);
            Arcade.Run("wait 2", "click CASH OUT");
            Assert.InRange(manual.CashOutMultiplier, 1.01f, 1.3f);
            // Payouts round down: 25 x 1.25 = 31.25 pays 31.
            Assert.Equal((int)Math.Floor(25 * manual.CashOutMultiplier), manual.Payout);
            Assert.Equal(175 + manual.Payout, Arcade.Scrap);

            // Auto cash-out pays bet x the target once the curve reaches it.
            Flight auto = Launch("1.5x", crash => crash >= 1.5f);
            // Waits as long as the curve takes to reach 1.5x, plus half a second.
            Assert.True(Arcade.WaitUntil(() => auto.Payout >= 0, CrashFlightCurve.GetDurationForMultiplier(1.5f) + 0.5f));
            Assert.Equal(1.5f, auto.CashOutMultiplier);
            // 25 x 1.5 = 37.5, paid as 37, and 175 + 37 = 212.
            Assert.Equal(37, auto.Payout);
            Assert.Equal(212, Arcade.Scrap);

            // A crash before the target loses the bet.
            Flight lost = Launch("5.0x", crash => crash < 5f);
            Assert.True(Arcade.WaitUntil(() => lost.Exploded, CrashFlightCurve.GetDurationForMultiplier(5f) + 0.5f));
            // Still -1, because a lost bet reports no cash-out.
            Assert.Equal(-1, lost.Payout);
            Assert.Equal(175, Arcade.Scrap);
            Assert.Contains("BET LOST", Arcade.Screen());

            // [ESC] during a flight cashes the round out through the server and returns to the menu.
            Flight escaped = Launch("OFF", crash => crash >= 1.3f);
            Arcade.Run("wait 1", "key escape");
            Assert.Null(Arcade.Find("CrashRoot"));
            Assert.Contains("PICK A GAME", Arcade.Screen().ToUpperInvariant());
            Assert.True(escaped.Payout >= 25);
            Assert.Equal(175 + escaped.Payout, Arcade.Scrap);

            // Reopened, the bet is back at the minimum, and so is its amount pill.
            Arcade.Run("click CRASH");
            string[] screen = Arcade.Screen().Split('\n').Select(line => line.Trim()).ToArray();
            // $5 is the MinBet that Fresh sets.
            Assert.Contains("LAUNCH ROCKET ($5)", screen);
            Assert.Equal("$5", screen[Array.IndexOf(screen, "BET AMOUNT") + 2]);
        }
    }
}
