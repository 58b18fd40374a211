/*
 * Lists the five coin kinds used by the Scrap Bandit slot.
 */
namespace LethalCasinoExtended.Games.Slots.ScrapBandit;

public enum CoinType 
{
    Bronze,
    Silver,
    Gold,
    Multiplier,
    Collector
}
