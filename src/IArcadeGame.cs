using UnityEngine;

namespace LethalCasinoExtended
{
    /// <summary>
    /// Contract every arcade minigame implements so the Terminal hub can launch it
    /// without knowing its specifics.
    /// </summary>
    public interface IArcadeGame
    {
        /// <summary>Stable id, e.g. "slots", "blackjack".</summary>
        string Id { get; }

        /// <summary>Display name shown on the hub button.</summary>
        string DisplayName { get; }

        /// <summary>Short description under the name.</summary>
        string Description { get; }

        /// <summary>Hub icon.</summary>
        Sprite? Icon { get; }

        /// <summary>False if the game is still a placeholder.</summary>
        bool IsImplemented { get; }

        /// <summary>
        /// Called when the player clicks the hub button.
        /// </summary>
        void Open(TerminalContext ctx);

        /// <summary>
        /// Called by Terminal when the player leaves the game.
        /// </summary>
        void Close();

        /// <summary>
        /// Called by Terminal every frame while this game is the active panel.
        /// </summary>
        void Tick();

        /// <summary>
        /// Called by Terminal once per round with the finalized TerminalRound.
        /// </summary>
        void ResolveRound(TerminalRound round);
    }
}
