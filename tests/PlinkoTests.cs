/*
 * Drops Plinko balls for a $10 bet on HIGH risk with 12 rows and records each OnPlinkoBallLanded
 * call. No ball lands before the paytable's drop duration; each ball pays floor(bet x multiplier)
 * from the risk 2 table for its bucket and ends over that bucket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LethalCasinoExtended;
using LethalCasinoExtended.Games;
using UnityEngine;
using Xunit;

namespace ArcadeTests
{
    public class PlinkoTests
    {
        [Fact]
        public void PlinkoPaysEachBallItsBucketMultiplierWhenItLands()
        {
            Arcade.Fresh(200);
            Arcade.Run("interact 0", "click PLINKO", "click 10", "click HIGH", "click 12");
            List<(int bucket, float multiplier, int payout)> landed = new List<(int, float, int)>();
            Arcade.Terminal(0).OnPlinkoBallLanded += (dropId, bucket, multiplier, payout, balance) => landed.Add((bucket, multiplier, payout));

            Arcade.Run("click DROP");
            Assert.Equal(190, Arcade.Scrap);
            // Waiting 0.2 s less than the drop duration shows the payout is not made at the click.
            Arcade.Run($"wait {PlinkoPaytable.GetDropDuration(12) - 0.2f}");
            Assert.Empty(landed);
            Assert.True(Arcade.WaitUntil(() => landed.Count == 1, 0.5f));
            Assert.Equal(PlinkoPaytable.GetMultiplier(12, 2, landed[0].bucket), landed[0].multiplier);
            // The payout is floored: a 1.5x bucket on $10 pays 15 and a 0.25x bucket pays 2.
            Assert.Equal((int)Math.Floor(10 * landed[0].multiplier), landed[0].payout);
            Assert.Equal(190 + landed[0].payout, Arcade.Scrap);
            RectTransform ball = Arcade.Find("PlinkoRoot").GetComponentsInChildren<RectTransform>().First(t => t.name.StartsWith("Ball_"));
            // Once the landed ball starts fading, its x matches its bucket's x to three decimals.
            Assert.True(Arcade.WaitUntil(() => ball.GetComponent<CanvasGroup>().alpha < 1f, 0.2f));
            Assert.Equal(((RectTransform)Arcade.Find($"Bucket_{landed[0].bucket}").transform).anchoredPosition.x, ball.anchoredPosition.x, 3);

            // A drop count above one takes count x bet at once and pays each ball as it lands.
            Arcade.Run("key e");
            int before = Arcade.Scrap;
            Arcade.Run("click DROP");
            Assert.Equal(before - 50, Arcade.Scrap);
            Assert.True(Arcade.WaitUntil(() => landed.Count == 6, PlinkoPaytable.GetDropDuration(12) + 1f));
            int paid = 0;
            // Index 0 is the earlier single drop; the five new balls are entries 1 to 5.
            for (int i = 1; i < 6; i++)
            {
                Assert.Equal((int)Math.Floor(10 * PlinkoPaytable.GetMultiplier(12, 2, landed[i].bucket)), landed[i].payout);
                paid += landed[i].payout;
            }
            Assert.Equal(before - 50 + paid, Arcade.Scrap);
        }
    }
}
