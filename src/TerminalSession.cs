/*
 * Per-client record of the terminal and game a client occupies.
 */
using UnityEngine;

namespace LethalCasinoExtended
{
    public class TerminalSession
    {
        public ulong ClientId;
        public Terminal Terminal;
        public string GameId = "";
        public bool Active;
    }
}
