/*
 * Checks that cabinet claims go through the server: client 0 claims terminal 0, client 1's claim
 * on it is refused, and client 0's try at terminal 1 is refused while its session is open; EXIT or
 * a leaving client releases the cabinet and its session.
 */
using LethalCasinoExtended;
using Xunit;

namespace ArcadeTests
{
    public class NetworkTests
    {
        [Fact]
        public void ClaimRefusalAndReleaseRunThroughTheServer()
        {
            Arcade.Fresh();

            Arcade.Run("interact 0");
            Assert.Contains("Client 0 claimed terminal 0", Arcade.TakeLog());
            Assert.Equal(0L, Arcade.Terminal(0).occupiedByClientId.Value);
            Assert.Same(Arcade.Terminal(0), TerminalManager.GetSession(0).Terminal);
            Assert.True(TerminalUIManager.Instance.IsOpen);

            // The second number is the client id: client 1 gets no session, since terminal 0 is
            // taken.
            Arcade.Run("interact 0 1");
            Assert.Contains("Terminal occupied", Arcade.TakeLog());
            Assert.Null(TerminalManager.GetSession(1));

            Arcade.Run("interact 1");
            Assert.Contains("Cannot open terminal", Arcade.TakeLog());
            Assert.False(Arcade.Terminal(1).IsOccupied);

            Arcade.Run("click EXIT");
            Assert.False(Arcade.Terminal(0).IsOccupied);
            Assert.Null(TerminalManager.GetSession(0));
            Assert.False(TerminalUIManager.Instance.IsOpen);
        }

        [Fact]
        public void ADisconnectingClientFreesItsCabinet()
        {
            Arcade.Fresh();

            // Client 1 claims from afar, so the local hub UI stays closed.
            Arcade.Run("interact 1 1");
            Assert.Equal(1L, Arcade.Terminal(1).occupiedByClientId.Value);
            Assert.False(TerminalUIManager.Instance.IsOpen);

            Arcade.Run("leave 1");
            Assert.False(Arcade.Terminal(1).IsOccupied);
            Assert.Null(TerminalManager.GetSession(1));

            // The client joins again, claims the cabinet and leaves once more.
            Arcade.Run("interact 1 1", "leave 1");
            Assert.False(Arcade.Terminal(1).IsOccupied);
        }
    }
}
