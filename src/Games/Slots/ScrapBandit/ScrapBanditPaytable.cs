/*
 * Maps reel symbols to asset ids, sorts them into tiers, prices clusters by tier and size, and
 * draws random symbols and coin values with Unity's Random. The class keeps no state, so its
 * methods can be called in any order. Tier checks compare enum values with <= and so depend on the
 * declaration order of BanditSymbol. For coins, a caller first picks a tier with RollCoinType and
 * then passes it to GetCoinMultiplier for the value.
 */
using UnityEngine;

namespace LethalCasinoExtended.Games.Slots.ScrapBandit
{
    public static class ScrapBanditPaytable
    {
        public static string GetAssetId(BanditSymbol symbol)
        {
            switch (symbol)
            {
                case BanditSymbol.PickleJar: return "pickle_jar";
                case BanditSymbol.AirHorn: return "air_horn";
                case BanditSymbol.Flashlight: return "flashlight";
                case BanditSymbol.WalkieTalkie: return "walkie_talkie";
                case BanditSymbol.RubberDuck: return "rubber_duck";
                case BanditSymbol.BrassBell: return "brass_bell";
                case BanditSymbol.StopSign: return "stop_sign";
                case BanditSymbol.CashRegister: return "cash_register";
                case BanditSymbol.GoldBars: return "gold_bars";
                case BanditSymbol.MaskedScavenger: return "masked_scavenger";
                case BanditSymbol.ScatterCrate: return "scatter_crate";
                case BanditSymbol.CompanyCredit: return "company_credit";
                // Any symbol not listed here falls back to the pickle jar asset id.
                default: return "pickle_jar";
            }
        }
        
        public static bool IsRegularSymbol(BanditSymbol symbol)
        {
            // Because this is an ordering comparison, any symbol declared after MaskedScavenger
            // counts as non-regular.
            return symbol <= BanditSymbol.MaskedScavenger;
        }
        
        // Cluster ranges: 5-6, 7-8, 9-11, 12-14, 15+
        public static float GetClusterPayoutMultiplier(BanditSymbol symbol, int count)
        {
            // Clusters smaller than five pay nothing, whatever the symbol.
            if (count < 5) return 0f;

            // LOWESTS (Pickle Jar: First 5 in GenerateRandomSymbol)
            if (symbol <= BanditSymbol.RubberDuck)
            {
                if (count <= 6) return 0.2f;      // 5-6 = 0.2x
                if (count <= 8) return 0.4f;      // 7-8 = 0.4x
                if (count <= 11) return 1.0f;     // 9-11 = 1x
                if (count <= 14) return 2.5f;     // 12-14 = 2.5x
                return 8.0f;                      // 15+ = 8x
            }
            
            // MIDDLES (Brass Bell, Stop Sign, Cash Register)
            if (symbol <= BanditSymbol.CashRegister)
            {
                if (count <= 6) return 0.5f;      // 5-6 = 0.5x
                if (count <= 8) return 1.2f;      // 7-8 = 1.2x
                if (count <= 11) return 3.0f;     // 9-11 = 3x
                if (count <= 14) return 8.0f;     // 12-14 = 8x
                return 25.0f;                     // 15+ = 25x
            }

            // HIGHS and everything after
            if (count <= 6) return 1.0f;
            if (count <= 8) return 2.5f;
            if (count <= 11) return 8.0f;
            if (count <= 14) return 20.0f;
            return 50.0f;
        }

        public static BanditSymbol GenerateRandomSymbol(bool anteActive = false, bool isFreeSpins = false)
        {
            // Free spins use fixed weights of 8 and 8, the ante raises the weights from 12 and 5
            // to 24 and 10, and free spins take precedence when both flags are set.
            int scatterChance = isFreeSpins ? 8 : (anteActive ? 24 : 12);
            int coinChance = isFreeSpins ? 8 : (anteActive ? 10 : 5);
            // The base game total is 965 + 12 + 5 = 982. The integer Random.Range excludes its
            // upper bound, so rolls run from 0 to 981.
            int totalWeight = 965 + scatterChance + coinChance;
            int weightedRoll = Random.Range(0, totalWeight);

            // LOWESTS
            if (weightedRoll < 140) return BanditSymbol.PickleJar;
            // Each low symbol owns a band of 140, each middle symbol 65, and GoldBars and
            // MaskedScavenger 35 each, for 965 in all.
            if (weightedRoll < 280) return BanditSymbol.AirHorn;
            if (weightedRoll < 420) return BanditSymbol.Flashlight;
            if (weightedRoll < 560) return BanditSymbol.WalkieTalkie;
            if (weightedRoll < 700) return BanditSymbol.RubberDuck;

            // MIDDLES
            if (weightedRoll < 765) return BanditSymbol.BrassBell;
            if (weightedRoll < 830) return BanditSymbol.StopSign;
            if (weightedRoll < 895) return BanditSymbol.CashRegister;

            // MID-HIGHS
            if (weightedRoll < 930) return BanditSymbol.GoldBars;

            // HIGHS & BONUS
            if (weightedRoll < 965) return BanditSymbol.MaskedScavenger;
            // With the base weights, rolls 965 to 976 give a scatter and rolls 977 to 981 give a
            // coin.
            if (weightedRoll < 965 + scatterChance) return BanditSymbol.ScatterCrate;
            
            // Rest of the space is Coins
            return BanditSymbol.CompanyCredit;
        }

        public static CoinType RollCoinType()
        {
            // Integer rolls from 0 to 99 make each threshold below one percent per value.
            int roll = Random.Range(0, 100);
            // 75% Bronze -> 1-3x
            if (roll < 75) return CoinType.Bronze;
            // 18% Silver -> 4-8x
            if (roll < 93) return CoinType.Silver;
            // 5% Gold -> 10-25x
            if (roll < 98) return CoinType.Gold;
            // 1% Multiplier -> x2, x3
            if (roll < 99) return CoinType.Multiplier;
            // 1% Collector
            return CoinType.Collector;
        }

        public static int GetCoinMultiplier(CoinType type)
        {
            switch (type)
            {
                case CoinType.Bronze: 
                    int[] bronze = new int[] {1, 2, 3}; 
                    // Each listed value in a tier has an equal chance of being picked.
                    return bronze[Random.Range(0, bronze.Length)];
                case CoinType.Silver: 
                    int[] silver = new int[] {4, 5, 8}; 
                    return silver[Random.Range(0, silver.Length)];
                case CoinType.Gold:   
                    int[] gold = new int[] {10, 15, 25}; 
                    return gold[Random.Range(0, gold.Length)];
                case CoinType.Multiplier: 
                    int[] mults = new int[] {2, 3}; 
                    return mults[Random.Range(0, mults.Length)];
                // Collector and any other unlisted type return 1.
                default: return 1;
            }
        }
    }
}
