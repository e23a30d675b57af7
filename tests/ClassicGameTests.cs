using System.Linq;
using Host;
using PuzzleBlock;
using SyvoTra;
using Xunit;

namespace Tests
{
    public class ClassicGameTests
    {
        static void StartMain(System.Action save = null) => Game.Start("Main", () =>
        {
            DataManager.IsCompleteTutorial = true;
            save?.Invoke();
        });

        [Fact]
        public void NewGameShowsBoardDealsThreePiecesAndLoadsBest()
        {
            StartMain(() => DataManager.BestScoreClassicGame = 42);
            Game.Run(1.5f);
            Assert.Equal("0", Game.Text("Score"));
            Assert.Equal("42", Game.Text("BestScore"));
            Assert.Equal(string.Join("\n", Enumerable.Repeat("........", 8)), Game.Board());
            Assert.All(Enumerable.Range(1, 3), slot => Assert.True(Program.PlayerPiece(slot).IsActive));
        }
    }
}
