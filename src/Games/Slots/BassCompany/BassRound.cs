/*
 * Defines the fourteen Bass Company symbols and LineWin, which records one winning payline: its
 * index, symbol, match count, payout and grid cells.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LethalCasinoExtended.Games.Slots.BassCompany;

public enum BassSymbol
{
    Card10,
    CardJ,
    CardQ,
    CardK,
    CardA,
    RubberBoot,
    TackleBox,
    Bobber,
    FishingLure,
    ScrapFishMoney,
    FishermanWild,
    BobberScatter,
    FlareGun,
    DynamiteCrate
}

public struct LineWin
{
    public int LineIndex;
    public BassSymbol Symbol;
    public int Count;
    public int Payout;
    public List<Vector2Int> Positions;
}
