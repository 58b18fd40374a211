/*
 * Drives the hub from end to end. Opening a cabinet lists the built-in games; each one opens with
 * its name on the first line, shows no EXIT and returns to the menu on Escape. EXIT, Escape in the
 * menu and the player's death each close the session and free the cabinet. A game that another mod
 * registers through GameRegistry appears in the menu, opens and is ticked, unless its
 * IsImplemented is false; then the menu shows COMING SOON and clicking it opens nothing.
 */
using System.Linq;
using LethalCasinoExtended;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ArcadeTests
{
    public class HubTests
    {
        [Fact]
        public void HubListsTheGamesOpensThemAndClosesOnExitOrDeath()
        {
            Arcade.Fresh();

            Arcade.Run("interact 0");
            Assert.True(TerminalUIManager.Instance.IsOpen);
            Assert.True(Arcade.Player.inTerminalMenu);
            string menu = Arcade.Screen();
            foreach (string game in new[] { "MINES", "CRASH", "PLINKO", "SCRAP BANDIT", "BASS COMPANY" }) Assert.Contains(game, menu);

            // EXIT stands only on the menu: an open game shows its name and [ESC] Back, and Esc returns.
            foreach (string game in new[] { "MINES", "CRASH", "PLINKO", "SCRAP BANDIT", "BASS COMPANY" })
            {
                Arcade.Run($"click {game}");
                string[] screen = Lines();
                // Lines trims every line, so the first line equals the game name exactly.
                Assert.Equal(game, screen[0]);
                Assert.DoesNotContain("EXIT", screen);
                Assert.Contains(screen, line => line.Contains("[ESC] Back"));
                if (game == "CRASH") Assert.Contains("LAUNCH ROCKET ($5)", screen);

                Arcade.Run("key escape");
                Assert.Contains("EXIT", Lines());
                Assert.Contains("PICK A GAME", Arcade.Screen().ToUpperInvariant());
            }
            // Find searches inactive objects too, so Scrap Bandit's root is destroyed on Escape,
            // not merely hidden.
            Assert.Null(Arcade.Find("ScrapBanditRoot"));

            Arcade.Run("click EXIT");
            Assert.False(TerminalUIManager.Instance.IsOpen);
            Assert.False(Arcade.Player.inTerminalMenu);
            Assert.False(Arcade.Terminal(0).IsOccupied);

            // The cabinet is free for the next player.
            Arcade.Run("interact 0");
            Assert.True(TerminalUIManager.Instance.IsOpen);
            // Death closes the open session and frees the cabinet without EXIT being clicked.
            Arcade.Run("die");
            Assert.False(TerminalUIManager.Instance.IsOpen);
            Assert.False(Arcade.Terminal(0).IsOccupied);
        }

        [Fact]
        public void EscInTheMenuLeavesTheHub()
        {
            Arcade.Fresh();

            Arcade.Run("interact 2", "key escape");

            Assert.False(TerminalUIManager.Instance.IsOpen);
            Assert.False(Arcade.Terminal(2).IsOccupied);
        }

        [Fact]
        public void AGameAnotherModRegistersOpensLikeTheBuiltInOnesUnlessItIsAPlaceholder()
        {
            Arcade.Fresh();
            ModGame blackjack = new ModGame("blackjack", "BLACKJACK", true);
            GameRegistry.Register(blackjack);
            // Only roulette is registered with IsImplemented false, and it is the one clicked
            // below to check that nothing opens.
            GameRegistry.Register(new ModGame("roulette", "ROULETTE", false));

            Arcade.Run("interact 0");
            string menu = Arcade.Screen();
            Assert.Contains("BLACKJACK", menu);
            Assert.Contains("COMING SOON", menu);

            Arcade.Run("click ROULETTE");
            // No object named by its Id exists, so Open was never called for the placeholder.
            Assert.Null(Arcade.Find("roulette"));

            Arcade.Run("click BLACKJACK");
            Assert.NotNull(Arcade.Find("blackjack"));
            Assert.Equal("blackjack", TerminalManager.GetSession(0).GameId);
            // By the time the click returns, the hub has ticked the open mod game exactly once.
            Assert.Equal(1, blackjack.Ticks);

            Arcade.Run("die");
            // Death also closes the mod game: its Close destroys the root that Open created.
            Assert.Null(Arcade.Find("blackjack"));
        }

        /// <summary>
        /// Splits the screen text on newlines and trims each line, so assertions can compare whole
        /// lines.
        /// </summary>
        private static string[] Lines() => Arcade.Screen().Split('\n').Select(line => line.Trim()).ToArray();

        /// <summary>
        /// Minimal IArcadeGame: Open puts an empty RectTransform object, named by Id, under
        /// ctx.ContentRoot so that Find can detect it; Close destroys that object, Tick counts
        /// calls, and rounds are ignored.
        /// </summary>
        private sealed class ModGame : IArcadeGame
        {
            private GameObject root;
            public int Ticks;

            public ModGame(string id, string name, bool implemented)
            {
                Id = id;
                DisplayName = name;
                IsImplemented = implemented;
            }

            public string Id { get; }
            public string DisplayName { get; }
            public string Description => "A game from another mod.";
            public Sprite Icon => null;
            public bool IsImplemented { get; }

            public void Open(TerminalContext ctx)
            {
                root = new GameObject(Id, typeof(RectTransform));
                root.transform.SetParent(ctx.ContentRoot, false);
            }

            public void Close() => Object.Destroy(root);
            public void Tick() => Ticks++;
            public void ResolveRound(TerminalRound round) { }
        }
    }
}
