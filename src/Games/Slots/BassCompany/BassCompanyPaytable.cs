/*
 * Holds the fixed rules for the Bass Company slot: ten payline shapes over five reels of three
 * rows, an asset id per symbol, line multipliers by symbol and run length, and two weighted rolls,
 * one for reel symbols and one for a fish multiplier. Everything is static and keeps no state
 * beyond UnityEngine.Random, so calls need no set order. The symbol roll shifts its weights when
 * the free-spin or ante flag is set.
 */
using UnityEngine;

namespace LethalCasinoExtended.Games.Slots.BassCompany;

public static class BassCompanyPaytable
{
    /// <summary>10 payline patterns: each int[5] maps a row (0=top, 1=mid, 2=bottom) per reel column 0-4.</summary>
    public static readonly int[][] Paylines = new int[][]
    {
        new[] { 1, 1, 1, 1, 1 },
        new[] { 0, 0, 0, 0, 0 },
        new[] { 2, 2, 2, 2, 2 },
        new[] { 0, 1, 2, 1, 0 },
        new[] { 2, 1, 0, 1, 2 },
        new[] { 0, 0, 1, 2, 2 },
        new[] { 2, 2, 1, 0, 0 },
        new[] { 1, 2, 2, 2, 1 },
        new[] { 1, 0, 0, 0, 1 },
        new[] { 0, 1, 1, 1, 2 }
    };

    /// <summary>
    /// Hard-coded to the number of rows in Paylines; nothing links the two, so adding or removing a
    /// pattern means updating this as well.
    /// </summary>
    public const int PaylineCount = 10;

    /// <summary>
    /// Maps each of the fourteen symbols to a lowercase asset id; a value outside the enum, such as
    /// a cast integer, falls back to card_10.
    /// </summary>
    public static string GetAssetId(BassSymbol symbol)
    {
        switch (symbol)
        {
            case BassSymbol.Card10: return "card_10";
            case BassSymbol.CardJ: return "card_j";
            case BassSymbol.CardQ: return "card_q";
            case BassSymbol.CardK: return "card_k";
            case BassSymbol.CardA: return "card_a";
            case BassSymbol.RubberBoot: return "rubber_boot";
            case BassSymbol.TackleBox: return "tackle_box";
            case BassSymbol.Bobber: return "bobber";
            case BassSymbol.FishingLure: return "fishing_lure";
            case BassSymbol.ScrapFishMoney: return "scrap_fish_money";
            case BassSymbol.FishermanWild: return "fisherman_wild";
            case BassSymbol.BobberScatter: return "bobber_scatter";
            case BassSymbol.FlareGun: return "flare_gun";
            case BassSymbol.DynamiteCrate: return "dynamite_crate";
            default: return "card_10"; // Fallback
        }
    }

    /// <summary>
    /// Looks up a multiplier from symbol and run length. Only Bobber and FishingLure pay on two
    /// matches. Counts below two or above five give 0, as do the wild, scatter, flare gun and
    /// dynamite crate. Example: TackleBox with 4 returns 15.
    /// </summary>
    public static float GetLinePayoutMultiplier(BassSymbol symbol, int matchCount)
    {
        // Fallback if match less than 3 and not Lure/Bobber
        if (matchCount < 3 && symbol != BassSymbol.FishingLure && symbol != BassSymbol.Bobber) return 0f;

        switch (symbol)
        {
            case BassSymbol.Card10:
            case BassSymbol.CardJ:
            case BassSymbol.CardQ:
                if (matchCount == 3) return 0.5f;
                if (matchCount == 4) return 2.5f;
                if (matchCount == 5) return 10f;
                break;
            case BassSymbol.CardK:
            case BassSymbol.CardA:
                if (matchCount == 3) return 1.0f;
                if (matchCount == 4) return 5f;
                if (matchCount == 5) return 25f;
                break;
            case BassSymbol.ScrapFishMoney:
                if (matchCount == 3) return 1.0f;
                if (matchCount == 4) return 5f;
                if (matchCount == 5) return 20f;
                break;
            case BassSymbol.RubberBoot:
                if (matchCount == 3) return 2.0f;
                if (matchCount == 4) return 10f;
                if (matchCount == 5) return 50f;
                break;
            case BassSymbol.TackleBox:
                if (matchCount == 3) return 2.5f;
                if (matchCount == 4) return 15f;
                if (matchCount == 5) return 75f;
                break;
            case BassSymbol.Bobber:
                if (matchCount == 2) return 0.5f;
                if (matchCount == 3) return 3f;
                if (matchCount == 4) return 20f;
                if (matchCount == 5) return 100f;
                break;
            case BassSymbol.FishingLure:
                if (matchCount == 2) return 0.5f;
                if (matchCount == 3) return 5f;
                if (matchCount == 4) return 30f;
                if (matchCount == 5) return 200f;
                break;
        }
        return 0f;
    }

    /// <summary>
    /// Draws from cumulative weights: 125 per card, 60 each for boot, tackle box, bobber and lure,
    /// and 100 for scrap fish money. The scatter then gets 18, or 36 with ante, and the wild gets
    /// 14 in free spins only. Example: ante plus free spins totals 1015, so a roll of 1005 passes
    /// 1001 and returns the wild.
    /// </summary>
    public static BassSymbol GenerateRandomSymbol(bool isFreeSpins = false, bool isAnteActive = false)
    {
        // Weights
        int ratComp = isAnteActive ? 36 : 18;
        int ratWild = isFreeSpins ? 14 : 0;
        
        int totalWeights = 965 + ratComp + ratWild; 
        
        int roll = UnityEngine.Random.Range(0, totalWeights);
        
        if (roll < 125) return BassSymbol.Card10;
        if (roll < 250) return BassSymbol.CardJ;
        if (roll < 375) return BassSymbol.CardQ;
        if (roll < 500) return BassSymbol.CardK;
        if (roll < 625) return BassSymbol.CardA;
        if (roll < 685) return BassSymbol.RubberBoot;
        if (roll < 745) return BassSymbol.TackleBox;
        if (roll < 805) return BassSymbol.Bobber;
        if (roll < 865) return BassSymbol.FishingLure;
        if (roll < 965) return BassSymbol.ScrapFishMoney;
        if (roll < 965 + ratComp) return BassSymbol.BobberScatter;
        if (isFreeSpins && roll < 965 + ratComp + ratWild) return BassSymbol.FishermanWild;
        
        return BassSymbol.Card10;
    }

    /// <summary>
    /// Rolls 0 to 999 for odds of 60% for 2, 25% for 5, 10% for 10, 3% for 15, 1.5% for 25 and 0.5%
    /// for 50, averaging about 4.5.
    /// </summary>
    public static int RollFishMultiplier()
    {
        int roll = UnityEngine.Random.Range(0, 1000);
        if (roll < 600) return 2;
        if (roll < 850) return 5;
        if (roll < 950) return 10;
        if (roll < 980) return 15;
        if (roll < 995) return 25;
        return 50;
    }
}
