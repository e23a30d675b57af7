/*
 * Checks the rules under play through the game's own data: how many placements a piece has on the
 * Main board, which pieces each score level offers, and on which play counts an end-game
 * interstitial shows.
 */
using System.Linq;
using PuzzleBlock;
using SyvoTra;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The rules the jobs rest on, through the Main scene's own board and data.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Loads the piece database from Resources and looks up the id.
        /// </summary>
        static PieceData Piece(PieceEnum id) =>
            Resources.Load<AllPiecesDatabase>(AllPiecesDatabase.ResourcePath).GetPieceDataById((int)id);

        [Fact]
        public void PiecesFitOnlyInsideTheBoardAndNeverWrapIntoTheNextRow()
        {
            Game.Start("Main", () => DataManager.IsCompleteTutorial = true);
            Game.Run(0.5f);
            var table = Game.Find<TableManager>("Table");
            // On the empty board, Line3H fits 6 x 8 = 48 ways, Line5V 8 x 4 = 32 and LargeL270 6 x
            // 6 = 36, counted without wrapping across rows.
            Assert.Equal(6 * 8, table.CheckForAvailableMove(Piece(PieceEnum.Line3H)));
            Assert.Equal(8 * 4, table.CheckForAvailableMove(Piece(PieceEnum.Line5V)));
            Assert.Equal(6 * 6, table.CheckForAvailableMove(Piece(PieceEnum.LargeL270)));

            // Only the right-hand column is free: a vertical pair fits 7 ways, a flat one not at all.
            table.InitTableCell(new TableState
            {
                cellDataList = Enumerable.Range(0, 64).Select(i => new CellData
                    { cellState = i % 8 == 7 ? CellData.CellStateEnum.Empty : CellData.CellStateEnum.Filled }).ToList()
            });
            Assert.Equal(7, table.CheckForAvailableMove(Piece(PieceEnum.Line2V)));
            Assert.Equal(0, table.CheckForAvailableMove(Piece(PieceEnum.Line2H)));
        }

        [Fact]
        public void TheLevelIsTheHighestWhoseThresholdTheScoreReached()
        {
            var levels = Resources.Load<LevelDatabase>("Databases/LevelDatabase");
            // A score below every threshold has no level; 99 offers 10 pieces, 100 offers 15 and
            // 5000 offers 19, and the first piece at score 0 is the very Single asset.
            Assert.Null(levels.GetCurrentLevelDataBase(-1));
            Assert.Equal(10, levels.GetCurrentLevelDataBase(99).Length);
            Assert.Equal(15, levels.GetCurrentLevelDataBase(100).Length);
            Assert.Equal(19, levels.GetCurrentLevelDataBase(5000).Length);
            Assert.Same(Piece(PieceEnum.Single), levels.GetCurrentLevelDataBase(0)[0]);
        }

        [Fact]
        public void EndGameAdsWaitForThePlayCountThenShowEveryAdsNumberGames()
        {
            Game.Start("Home");
            Game.FreshAds();
            var shown = new System.Collections.Generic.List<bool>();
            // From a fresh wrapper, play counts 2 to 7 show an ad at 3 and 6 only.
            foreach (var playCount in new[] { 2, 3, 4, 5, 6, 7 })
            {
                Game.Log.Clear();
                DataManager.PlayGameCount = playCount;
                AdmobAds.Instance.ShowEndGame();
                shown.Add(Game.Log.Any(l => l.StartsWith("Interstitial shown")));
                Game.Run(0.1f);
            }
            Assert.Equal(new[] { false, true, false, false, true, false }, shown);
        }
    }
}
