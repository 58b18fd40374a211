/*
 * Provides fixed Plinko payout tables keyed by row count and risk level, plus display helpers
 * derived from them. The lookups fall back to a default instead of failing on unsupported input.
 * GetMultiplier builds on GetMultipliers by clamping a bucket index into the chosen table. The
 * other methods turn a row count into a drop duration and a multiplier into bucket background and
 * text colors.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace LethalCasinoExtended.Games
{
    /// <summary>
    /// Plinko paytables. Multipliers are indexed from the LEFT edge
    /// of the bucket row to the RIGHT edge.
    /// </summary>
    public static class PlinkoPaytable
    {
        // Index 0 = far left, last index = far right (symmetric).
        private static readonly float[] R8_Low = { 5.6f, 2.1f, 1.1f, 1.0f, 0.5f, 1.0f, 1.1f, 2.1f, 5.6f };
        /// <summary>
        /// Each table has rows + 1 entries, one per bucket; at a given row count, higher risk
        /// raises the edge payouts and lowers the centre ones.
        /// </summary>
        private static readonly float[] R8_Med = { 13f, 3f, 1.3f, 0.7f, 0.4f, 0.7f, 1.3f, 3f, 13f };
        private static readonly float[] R8_High = { 29f, 4f, 1.5f, 0.3f, 0.2f, 0.3f, 1.5f, 4f, 29f };

        private static readonly float[] R10_Low = { 8.9f, 3.0f, 1.4f, 1.1f, 1.0f, 0.5f, 1.0f, 1.1f, 1.4f, 3.0f, 8.9f };
        private static readonly float[] R10_Med = { 22f, 5f, 2f, 1.4f, 0.6f, 0.4f, 0.6f, 1.4f, 2f, 5f, 22f };
        private static readonly float[] R10_High = { 76f, 10f, 3f, 0.9f, 0.3f, 0.2f, 0.3f, 0.9f, 3f, 10f, 76f };

        private static readonly float[] R12_Low = { 10f, 3.0f, 1.6f, 1.4f, 1.1f, 1.0f, 0.5f, 1.0f, 1.1f, 1.4f, 1.6f, 3.0f, 10f };
        private static readonly float[] R12_Med = { 33f, 11f, 4f, 2f, 1.1f, 0.6f, 0.3f, 0.6f, 1.1f, 2f, 4f, 11f, 33f };
        private static readonly float[] R12_High = { 170f, 24f, 8.1f, 2f, 0.7f, 0.2f, 0.2f, 0.2f, 0.7f, 2f, 8.1f, 24f, 170f };

        private static readonly float[] R14_Low = { 7.1f, 4f, 1.9f, 1.4f, 1.3f, 1.1f, 1.0f, 0.5f, 1.0f, 1.1f, 1.3f, 1.4f, 1.9f, 4f, 7.1f };
        private static readonly float[] R14_Med = { 58f, 15f, 7f, 4f, 1.9f, 1f, 0.5f, 0.2f, 0.5f, 1f, 1.9f, 4f, 7f, 15f, 58f };
        private static readonly float[] R14_High = { 420f, 56f, 18f, 5f, 1.9f, 0.3f, 0.2f, 0.2f, 0.2f, 0.3f, 1.9f, 5f, 18f, 56f, 420f };

        private static readonly float[] R16_Low = { 16f, 9f, 2f, 1.4f, 1.4f, 1.2f, 1.1f, 1f, 0.5f, 1f, 1.1f, 1.2f, 1.4f, 1.4f, 2f, 9f, 16f };
        private static readonly float[] R16_Med = { 110f, 41f, 10f, 5f, 3f, 1.5f, 1f, 0.5f, 0.3f, 0.5f, 1f, 1.5f, 3f, 5f, 10f, 41f, 110f };
        private static readonly float[] R16_High = { 1000f, 130f, 26f, 9f, 4f, 2f, 0.3f, 0.2f, 0.2f, 0.2f, 0.3f, 2f, 4f, 9f, 26f, 130f, 1000f };

        public static float[] GetMultipliers(int rows, int risk)
        {
            // Any risk value other than Medium or Low, including integers outside the enum,
            // selects the High table.
            PlinkoRisk r = (PlinkoRisk)risk;
            switch (rows)
            {
                case 8:
                    return r switch { PlinkoRisk.Medium => R8_Med, PlinkoRisk.Low => R8_Low, _ => R8_High };
                case 10:
                    return r switch { PlinkoRisk.Medium => R10_Med, PlinkoRisk.Low => R10_Low, _ => R10_High };
                case 12:
                    return r switch { PlinkoRisk.Medium => R12_Med, PlinkoRisk.Low => R12_Low, _ => R12_High };
                case 14:
                    return r switch { PlinkoRisk.Medium => R14_Med, PlinkoRisk.Low => R14_Low, _ => R14_High };
                case 16:
                    return r switch { PlinkoRisk.Medium => R16_Med, PlinkoRisk.Low => R16_Low, _ => R16_High };
                // Unsupported row counts, such as 9 or 20, fall back to the 10-row tables.
                default:
                    return r switch { PlinkoRisk.Medium => R10_Med, PlinkoRisk.Low => R10_Low, _ => R10_High };
            }
        }

        public static float GetMultiplier(int rows, int risk, int bucketIndex)
        {
            var arr = GetMultipliers(rows, risk);
            if (arr == null || arr.Length == 0) return 1f;
            // Out-of-range indexes pin to the nearest edge, so with 8 rows an index of 12 reads
            // entry 8 (5.6 on Low) and -3 reads entry 0.
            int idx = Mathf.Clamp(bucketIndex, 0, arr.Length - 1);
            return arr[idx];
        }

        /// <summary>
        /// For 8 to 16 rows the formula gives 1.73 to 3.01, inside the clamp, so the clamp only
        /// acts on other counts: 4 rows gives 1.09, raised to 1.6, and 20 rows gives 3.65, cut to
        /// 3.2.
        /// </summary>
        public static float GetDropDuration(int rows)
        {
            // Longer board = longer fall.
            return Mathf.Clamp(rows * 0.16f + 0.45f, 1.6f, 3.2f);
        }

        public static Color GetBucketColor(float multiplier)
        {
            // Bands are tested in ascending order and the first match wins, so 2.1 passes the 0.8
            // and 1.8 checks and takes the third color, while anything from 25 up gets the last.
            if (multiplier < 0.8f) return new Color(0.62f, 0.40f, 0.12f, 1f);
            if (multiplier < 1.8f) return new Color(0.92f, 0.68f, 0.20f, 1f);
            if (multiplier < 5f) return new Color(1.00f, 0.48f, 0.05f, 1f);
            if (multiplier < 25f) return new Color(0.96f, 0.24f, 0.18f, 1f);
            return new Color(1.00f, 0.10f, 0.45f, 1f);
        }

        public static Color GetBucketTextColor(float multiplier)
        {
            // Keep dark, high-contrast text on light and mid-tone buckets.
            if (multiplier >= 0.8f && multiplier < 5f) return new Color(0.08f, 0.07f, 0.11f, 1f);
            return new Color(1f, 0.96f, 0.90f, 1f);
        }
    }
}
