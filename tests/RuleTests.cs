/*
 * Checks rules directly, without the hub: how TerminalConfig parses its position and colour lists
 * and falls back for bad or missing entries, how CrashFlightCurve maps time to multiplier and
 * where its crash points fall under a fixed random draw, and that every Plinko table has one
 * symmetric entry per landing spot.
 */
using System;
using System.IO;
using BepInEx.Configuration;
using LethalCasinoExtended;
using LethalCasinoExtended.Games;
using UnityEngine;
using Xunit;

namespace ArcadeTests
{
    public class RuleTests
    {
        /// <summary>
        /// Only NextDouble is overridden, and it returns the same value on every call, so a
        /// generated crash point is fixed.
        /// </summary>
        private sealed class FixedRandom : System.Random
        {
            private readonly double value;
            public FixedRandom(double value) { this.value = value; }
            public override double NextDouble() => value;
        }

        [Fact]
        public void TerminalConfigFallsBackForMissingOrBrokenEntries()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cfg");
            // A fresh ConfigFile at a temp path, not saved on init, keeps this test off the shared
            // plugin config.
            TerminalConfig config = new TerminalConfig(new ConfigFile(path, false));
            config.TerminalPositions.Value = "1,2,3,45;bad;4,5,x,90";
            config.TerminalNeonColors.Value = "#112233;nonsense";

            Assert.Equal(new Vector3(1f, 2f, 3f), config.GetPosition(0));
            Assert.Equal(45f, config.GetRotation(0).eulerAngles.y, 2);
            // "bad" fails to parse, so index 1 falls back to (-5.964, -1.6, 6.901) facing 270.
            Assert.Equal(new Vector3(-5.964f, -1.600f, 6.901f), config.GetPosition(1));
            Assert.Equal(270f, config.GetRotation(1).eulerAngles.y, 2);
            // Index 9, past every entry, falls back too, here to (-5.964, -1.6, 13.171).
            Assert.Equal(new Vector3(-5.964f, -1.600f, 13.171f), config.GetPosition(9));

            Assert.Equal((Color)new Color32(0x11, 0x22, 0x33, 0xFF), config.GetNeonColor(0));
            // "nonsense" gives a fallback colour, and so does index 4, which has no entry.
            Assert.Equal(new Color(0.00f, 0.92f, 1.00f), config.GetNeonColor(1));
            Assert.Equal(new Color(1.00f, 0.15f, 0.58f), config.GetNeonColor(4));
            File.Delete(path);
        }

        [Fact]
        public void CrashCurveTimingMatchesItsMultipliersAndCrashPointsStayInBounds()
        {
            foreach (float multiplier in new[] { 1.5f, 2f, 10f, 250f })
            {
                Assert.Equal(multiplier, CrashFlightCurve.GetMultiplierAtTime(CrashFlightCurve.GetDurationForMultiplier(multiplier)), 2);
            }
            // A multiplier of 1 takes no time, so the curve starts at 1x.
            Assert.Equal(0f, CrashFlightCurve.GetDurationForMultiplier(1f));

            // The fixed draws check both bounds and a middle value: 0.039 gives 1x, 0.5 gives 1.92
            // and 0.99999 gives the 250x top.
            Assert.Equal(1f, CrashFlightCurve.GenerateCrashMultiplier(new FixedRandom(0.039)));
            Assert.Equal(1.92f, CrashFlightCurve.GenerateCrashMultiplier(new FixedRandom(0.5)));
            Assert.Equal(250f, CrashFlightCurve.GenerateCrashMultiplier(new FixedRandom(0.99999)));
        }

        [Fact]
        public void PlinkoTablesHaveABucketForEveryLandingSpot()
        {
            foreach (int rows in new[] { 8, 10, 12, 14, 16 })
            {
                for (int risk = 0; risk < 3; risk++)
                {
                    float[] table = PlinkoPaytable.GetMultipliers(rows, risk);
                    Assert.Equal(rows + 1, table.Length);
                    // Each table mirrors itself: entry i equals entry length - 1 - i.
                    for (int i = 0; i < table.Length; i++) Assert.Equal(table[i], table[table.Length - 1 - i]);
                }
            }
            // Nine rows return the very same array as ten rows, not just equal values.
            Assert.Same(PlinkoPaytable.GetMultipliers(10, 1), PlinkoPaytable.GetMultipliers(9, 1));
            // On 8 rows the last bucket is 8, and the out-of-range bucket 40 gives the same
            // multiplier.
            Assert.Equal(PlinkoPaytable.GetMultiplier(8, 2, 8), PlinkoPaytable.GetMultiplier(8, 2, 40));
        }
    }
}
