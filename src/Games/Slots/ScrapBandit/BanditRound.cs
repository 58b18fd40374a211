/*
 * Defines the twelve Scrap Bandit symbols and ClusterWin, which records one cluster win: its
 * symbol, size, base and total multipliers, payout and grid cells.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LethalCasinoExtended.Games.Slots.ScrapBandit;

public enum BanditSymbol
{
    PickleJar,
    AirHorn,
    Flashlight,
    WalkieTalkie,
    RubberDuck,
    BrassBell,
    StopSign,
    CashRegister,
    GoldBars,
    MaskedScavenger,
    ScatterCrate,
    CompanyCredit
}

public struct ClusterWin
{
    public BanditSymbol Symbol;
    public int Count;
    public float BaseMultiplier;
    public float TotalMultiplier;
    public int Payout;
    public List<Vector2Int> Positions;
}
