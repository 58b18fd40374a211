using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace LethalCasinoExtended;

/// <summary>
/// Represents the state of a player's currently active round.
/// </summary>
public class TerminalRound
{
    public int Bet;
    public string GameId = "";
}

/// <summary>
/// Provides the active environment, player, and session state for a game mode.
/// </summary>
public class TerminalContext
{
    /// <summary>
    /// Current terminal session.
    /// </summary>
    public TerminalSession Session;
    public Transform ContentRoot;
    public PlayerControllerB Player;
    public ulong ClientId;

    /// <summary>
    /// Callback to navigate back to the Continue/Game Menu.
    /// </summary>
    public System.Action OnBackToMenu;

    /// <summary>
    /// Callback to exit the casino fully.
    /// </summary>
    public System.Action OnExit;

    /// <summary>
    /// The current held item in the player inventory.
    /// </summary>
    public GrabbableObject HeldScrap
    {
        get
        {
            // Null for no player, no slots, an out-of-range slot or an empty slot.
            if (Player == null || Player.ItemSlots == null) return null;
            int slot = Player.currentItemSlot;
            if (slot < 0 || slot >= Player.ItemSlots.Length) return null;
            return Player.ItemSlots[slot];
        }
    }

    /// <summary>
    /// True held item balance.
    /// </summary>
    public int Balance
    {
        get
        {
            // The balance is the held item's scrapValue, 0 when nothing is held, and is re-read on
            // every access.
            if (HeldScrap == null) return 0;
            return HeldScrap.scrapValue;
        }
    }
}
