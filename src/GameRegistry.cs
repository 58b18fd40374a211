using System.Collections.Generic;
using System.Linq;

namespace LethalCasinoExtended;

/// <summary>
/// Centralized registry for Arcade mini-games. Mods can register custom games here.
/// </summary>
public static class GameRegistry
{
    private static readonly List<IArcadeGame> games = new List<IArcadeGame>();

    /// <summary>
    /// A live view of the list, so later registrations show up.
    /// </summary>
    public static IReadOnlyList<IArcadeGame> All => games;

    public static void Register(IArcadeGame game)
    {
        // Null and an already registered instance, by Equals, are ignored.
        if (game != null && !games.Contains(game))
        {
            games.Add(game);
        }
    }

    public static IArcadeGame Get(string id)
    {
        // Returns null when no game matches; with duplicate ids the earliest registration wins.
        return games.FirstOrDefault(g => g.Id == id);
    }
}
