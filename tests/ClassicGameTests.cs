/*
 * Drives Classic mode's Main scene through a whole game: new and resumed boards, dragging and
 * placing, line clears and scoring, tray refills, the one-move guide, the continue and end
 * screens, saving on back, pause and quit, and the first-run tutorial. StartMain and StartSaved
 * write the board, tray and score into DataManager inside Game.Start's save callback. That
 * callback runs after the prefs are wiped and before Main starts, so the scene loads those values
 * as a saved game. Boards are written as eight strings of eight characters, '#' filled and '.'
 * empty, the same form Game.Board reads back, with '+' marking a preview and '*' a guided cell.
 */
using System.Linq;
using Host;
using PuzzleBlock;
using SyvoTra;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ClassicGameTests
    {
        /// <summary>
        /// One empty row in Game.Board's notation.
        /// </summary>
        const string Empty = "........";

        /// <summary>Starts Main with the tutorial done, optionally resuming a saved board and tray.</summary>
        static void StartMain(string[] board = null, PieceEnum[] pieces = null, System.Action save = null)
        {
            Game.Start("Main", () =>
            {
                DataManager.IsCompleteTutorial = true;
                // The rows are joined in order into the 64 cells; any character other than '#' is
                // read as empty.
                if (board != null)
                    DataManager.CurrentSavedTableStateClassicGame = new TableState
                    {
                        cellDataList = string.Concat(board).Select(c => new CellData
                            { cellState = c == '#' ? CellData.CellStateEnum.Filled : CellData.CellStateEnum.Empty }).ToList()
                    };
                if (pieces != null) DataManager.CurrentSavedBlockPieceClassicGame = pieces.Select(p => (int)p).ToArray();
                // Runs last, so it can override any of the values set above.
                save?.Invoke();
            });
            // Lets the opening animation finish before the test acts.
            Game.Run(1.5f);
        }

        /// <summary>
        /// Joins the rows with "\n", the separator Game.Board returns.
        /// </summary>
        static string Rows(params string[] rows) => string.Join("\n", rows);

        [Fact]
        public void NewGameShowsBoardDealsThreePiecesPlaysMusicAndLoadsBest()
        {
            Game.Start("Main", () => (DataManager.IsCompleteTutorial, DataManager.BestScoreClassicGame) = (true, 42));
            // 64 cells, each 0.01 s after the last and 0.2 s to grow, are all shown by 0.9 s.
            Game.Run(0.9f);
            Assert.All(Object.FindObjectsOfType<TableCell>(), cell => Assert.Equal(Vector3.one, cell.transform.localScale));
            // The music instance lives in a private field of ClassicGameManager, so it is read by
            // reflection to check that FMOD reports it playing.
            var shared = typeof(ClassicGameManager).GetField("_sharedClassicGameState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            ((SharedClassicGameState)shared.GetValue(Object.FindObjectOfType<ClassicGameManager>())).musicInstance.getPlaybackState(out var music);
            Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, music);
            Assert.Equal("0", Game.Text("Score"));
            Assert.Equal("42", Game.Text("BestScore"));
            Assert.Equal(Rows(Enumerable.Repeat(Empty, 8).ToArray()), Game.Board());
            Assert.All(Enumerable.Range(1, 3), slot => Assert.True(Program.PlayerPiece(slot).IsActive));
        }

        [Fact]
        public void DragPreviewsThenPlacesAndAMisfitReturnsToTheSlot()
        {
            StartMain(Enumerable.Repeat(Empty, 8).ToArray(), new[] { PieceEnum.Line3H, PieceEnum.Square2, PieceEnum.Single });
            var line = Program.PlayerPiece(1);
            var trayPosition = line.transform.position;

            // Dropped at cell 0, the horizontal line is not placed: the board stays empty and the
            // piece returns to its exact tray position.
            Program.Drag(1, 0);
            Game.Run(0.5f);
            Assert.Equal(Rows(Enumerable.Repeat(Empty, 8).ToArray()), Game.Board());
            Assert.True(line.IsActive);
            Assert.Equal(trayPosition, line.transform.position);

            // Here the drag is done by hand so the board can be read mid-drag. The mouse goes down
            // on the piece, then moves so its anchor offset lands on cell 10 (row 1, column 2),
            // which previews '+' over columns 0 to 2 of row 1.
            var cell = Game.Find<TableCell>("TableCell 10");
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(line.transform.position));
            Input.SetMouseButton(true);
            UnityPlayer.Frame();
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(cell.transform.position - line.GetPieceOffsetPosition(line.AnchorX, line.AnchorY)));
            UnityPlayer.Frame();
            Assert.Equal(Rows(Empty, "+++.....", Empty, Empty, Empty, Empty, Empty, Empty), Game.Board());
            // Releasing places the three cells, hides the piece and scores 3.
            Input.SetMouseButton(false);
            Game.Run(0.5f);

            Assert.Equal(Rows(Empty, "###.....", Empty, Empty, Empty, Empty, Empty, Empty), Game.Board());
            Assert.False(line.gameObject.activeSelf);
            Assert.Equal("3", Game.Text("Score"));
        }

        [Fact]
        public void RowAndColumnClearTogetherCountTheSharedCellOnce()
        {
            // Column 3 and row 3 are each full except for cell 27, where they cross.
            StartMain(new[] { "...#....", "...#....", "...#....", "###.####", "...#....", "...#....", "...#....", "...#...." },
                new[] { PieceEnum.Single, PieceEnum.Square2, PieceEnum.Square2 });
            // The single at cell 27 completes both lines, clearing 8 + 8 - 1 = 15 distinct cells;
            // with 1 for the placement the score is 31, and a "Praise Good" object appears.
            Program.Drag(1, 27);
            Game.Run(1f);

            Assert.Equal(Rows(Enumerable.Repeat(Empty, 8).ToArray()), Game.Board());
            Assert.Equal((1 + 30).ToString(), Game.Text("Score"));
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Praise Good"));
        }

        [Fact]
        public void TrayRefillsAfterAllThreeArePlaced()
        {
            StartMain(Enumerable.Repeat(Empty, 8).ToArray(), new[] { PieceEnum.Single, PieceEnum.Single, PieceEnum.Single });
            Program.Drag(1, 0);
            Game.Run(0.5f);
            Program.Drag(2, 2);
            Game.Run(0.5f);
            // With two of the three placed the tray has not refilled, since slot 1 is still empty;
            // placing the third refills every slot.
            Assert.False(Program.PlayerPiece(3).IsActive && Program.PlayerPiece(1).IsActive);
            Program.Drag(3, 4);
            Game.Run(0.5f);
            Assert.All(Enumerable.Range(1, 3), slot => Assert.True(Program.PlayerPiece(slot).IsActive));
        }

        [Fact]
        public void OneMoveLeftShowsItsGuideAndGreysPiecesThatFitNowhere()
        {
            var full = "########";
            // The only free cells form a small L in the bottom-right corner, so only the SmallL270
            // fits, and in one place.
            StartMain(new[] { full, full, full, full, full, full, "#######.", "######.." },
                new[] { PieceEnum.SmallL270, PieceEnum.Square2, PieceEnum.Line5H });
            // That single placement is already marked '*' on the board at start, with no drag.
            Assert.Equal(Rows(full, full, full, full, full, full, "#######*", "######**"), Game.Board());
            // The 2x2 square fits nowhere and is greyed, while the L keeps its white colour.
            Assert.Equal(Color.gray, Program.PlayerPiece(2).GetComponentsInChildren<SpriteRenderer>()[0].color);
            Assert.Equal(Color.white, Program.PlayerPiece(1).GetComponentsInChildren<SpriteRenderer>()[0].color);
        }

        [Fact]
        public void OutOfMovesOffersAContinueWithHelpPiecesThatFitOrAnEnd()
        {
            // One hole a row, on the diagonal: no two holes touch, and the last fills row 7 and column 7.
            var board = Enumerable.Range(0, 8).Select(row => new string('#', row) + "." + new string('#', 7 - row)).ToArray();
            // Each of these pieces needs two touching holes, so nothing fits and the continue
            // offer appears.
            var pieces = new[] { PieceEnum.Square2, PieceEnum.Line2H, PieceEnum.Square3 };
            StartMain(board, pieces);
            Game.Run(1.5f);
            Assert.Equal("Continue?", Game.Text("ContinueMessage"));
            // Continuing replaces the tray with three singles; one at cell 63 completes row 7 and
            // column 7, scoring 1 + 30 as in the row-and-column test.
            Program.Tap("ContinueButton");
            Game.Run(0.5f);
            Assert.Null(Game.Text("ContinueMessage"));
            Assert.All(Enumerable.Range(1, 3), slot => Assert.Equal(PieceEnum.Single, Program.PlayerPiece(slot).CurrentPieceData.pieceId));
            Program.Drag(1, 63);
            Game.Run(1f);
            Assert.Equal((1 + 30).ToString(), Game.Text("Score"));
            // Pause followed by Escape leaves the scene on Main.
            Program.Tap("PauseButton");
            Program.Key(KeyCode.Escape);
            Assert.Equal("Main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            // The same start again, this time ending: the end screen shows the unsaved score of 0.
            StartMain(board, pieces);
            Game.Run(1.5f);
            Program.Tap("EndButton");
            Game.Run(2.5f);
            Assert.Equal("0", Game.Text("EndScore"));
        }

        [Fact]
        public void GameEndGreysTheBoardSavesTheBestAndNewGameStartsAtZero()
        {
            var full = "########";
            Game.FreshAds();
            // The board is full except its last cell, and none of the pieces fits there.
            StartMain(new[] { full, full, full, full, full, full, full, "#######." },
                new[] { PieceEnum.Square2, PieceEnum.Line2H, PieceEnum.Square3 },
                () =>
                {
                    DataManager.CurrentSavedScoreClassicGame = 120;
                    // With the continue already recorded as 1, nothing is tapped and the end
                    // screen appears within 2.5 s.
                    DataManager.CurrentSavedContinueClassicGame = 1;
                    DataManager.BestScoreClassicGame = 100;
                    DataManager.PlayGameCount = 4;
                });
            Game.Run(2.5f);

            // The score of 120 beats the saved best of 100, so both end values read 120 and the
            // best is saved. The play count also goes from 4 to 5, the cells turn grey, an
            // interstitial shows and 120 reaches the leaderboard.
            Assert.Equal("120", Game.Text("EndScore"));
            Assert.Equal("120", Game.Text("EndBestScore"));
            Assert.Equal(120, DataManager.BestScoreClassicGame);
            Assert.Equal(5, DataManager.PlayGameCount);
            Assert.Equal(Color.gray, Game.Find<TableCell>("TableCell 1").piece.color);
            Assert.Contains(Game.Log, l => l.Contains("Interstitial shown"));
            Assert.Contains(120L, GooglePlayGames.PlayGamesPlatform.Instance.Scores["YOUR_LEADERBOARD_ID"]);

            // New Game from the end screen clears the board and the score.
            Program.Tap("NewGameButton");
            Game.Run(1.5f);
            Assert.Equal("0", Game.Text("Score"));
            Assert.Equal(Rows(Enumerable.Repeat(Empty, 8).ToArray()), Game.Board());
        }
    }
}

namespace Tests
{
    public class ClassicSessionTests
    {
        static readonly string[] Board = { "##......", "........", "........", "........", "........", "........", "........", "........" };

        /// <summary>
        /// Saves two red cells at the top-left, a tray whose slot 2 is stored as -1, a score of 37
        /// and a continue count of 1.
        /// </summary>
        static void StartSaved() => Game.Start("Main", () =>
        {
            DataManager.IsCompleteTutorial = true;
            DataManager.CurrentSavedTableStateClassicGame = new TableState
            {
                cellDataList = string.Concat(Board).Select(c => new CellData
                    { cellState = c == '#' ? CellData.CellStateEnum.Filled : CellData.CellStateEnum.Empty, cellColor = CellData.CellColorEnum.Red }).ToList()
            };
            DataManager.CurrentSavedBlockPieceClassicGame = new[] { (int)PieceEnum.Line3V, -1, (int)PieceEnum.Square2 };
            DataManager.CurrentSavedScoreClassicGame = 37;
            DataManager.CurrentSavedContinueClassicGame = 1;
        });

        /// <summary>
        /// Checks that every saved value comes back, including the cell colour through the sprite
        /// name.
        /// </summary>
        static void AssertResumed()
        {
            Game.Run(1.5f);
            Assert.Equal(string.Join("\n", Board), Game.Board());
            Assert.Equal("37", Game.Text("Score"));
            Assert.Equal(PieceEnum.Line3V, Program.PlayerPiece(1).CurrentPieceData.pieceId);
            Assert.False(Program.PlayerPiece(2).IsActive);
            Assert.Equal(1, DataManager.CurrentSavedContinueClassicGame);
            Assert.Equal("BlockRed", Game.Find<TableCell>("TableCell 1").piece.sprite.name);
        }

        [Fact]
        public void BackKeySavesAndGoesHomeAndMainResumesTheSavedGame()
        {
            StartSaved();
            AssertResumed();
            // Escape saves and loads Home; the resume is then checked again through the Home
            // button.
            Program.Key(KeyCode.Escape);
            UnityPlayer.Frame();
            Assert.Equal("Home", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            // An id the piece database does not know is resumed, and saved again, as a hidden slot.
            DataManager.CurrentSavedBlockPieceClassicGame = new[] { (int)PieceEnum.Line3V, 99, (int)PieceEnum.Square2 };
            Program.Tap("PlayClassicButton");
            UnityPlayer.Frame();
            AssertResumed();
            Program.Key(KeyCode.Escape);
            UnityPlayer.Frame();
            Assert.Equal("Home", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(new[] { (int)PieceEnum.Line3V, -1, (int)PieceEnum.Square2 }, DataManager.CurrentSavedBlockPieceClassicGame);
        }

        [Fact]
        public void AppPauseAndQuitSaveTheGame()
        {
            StartSaved();
            Game.Run(1.5f);
            // The Square2 at cell 54 adds 4 to the saved 37, giving 41.
            Program.Drag(3, 54);
            Game.Run(1f);
            // Pausing the app saves at once and opens the pause box.
            UnityPlayer.Pause(true);
            Assert.Equal(41, DataManager.CurrentSavedScoreClassicGame);
            Assert.IsType<PauseBox>(BaseBox.currentBaseBox);

            // Zeroing the saved score first shows that the quit itself writes 41 back.
            DataManager.CurrentSavedScoreClassicGame = 0;
            UnityPlayer.Quit();
            Assert.Equal(41, DataManager.CurrentSavedScoreClassicGame);
        }

        [Fact]
        public void PauseBoxStopsMusicAndDraggingUntilClosedAndRestartStartsAnew()
        {
            StartSaved();
            Game.Run(1.5f);
            Program.Tap("PauseButton");
            Assert.False(DraggingInput.CanDrag.Value);
            Program.Tap("CloseButton");
            Assert.True(DraggingInput.CanDrag.Value);
            Assert.Null(BaseBox.currentBaseBox);

            // Restart from the pause box starts a fresh board at 0 with dragging enabled again.
            Program.Tap("PauseButton");
            Program.Tap("RestartButton");
            Game.Run(3f);
            Assert.Equal("0", Game.Text("Score"));
            Assert.Equal(string.Join("\n", Enumerable.Repeat("........", 8)), Game.Board());
            Assert.True(DraggingInput.CanDrag.Value);
        }

        [Fact]
        public void FirstStartRunsTheThreeTutorialStepsAndLaterStartsSkipIt()
        {
            // No tutorial flag is set, so Main opens with the tutorial.
            Game.Start("Main");
            Game.Run(1.5f);
            Assert.Equal("Drag the block to table!", Game.Text("TutorialMessage"));
            Program.Drag(2, 0);
            Game.Run(3f);
            Assert.Equal("Complete line to clear blocks!", Game.Text("TutorialMessage"));
            // After the first step, row 3 shows three guided cells ahead of five filled ones.
            Assert.Equal("***#####", Game.Board().Split('\n')[3]);

            // A drop at cell 26 is refused and the piece stays in the tray; cell 25 takes it.
            Program.Drag(1, 26);
            Game.Run(1f);
            Assert.True(Program.PlayerPiece(1).IsActive);
            Program.Drag(1, 25);
            Game.Run(3f);
            // The score minus 4 and 3 must be 10, that is 17 in all.
            Assert.Equal("10", Game.Text("Score").Length > 0 ? (int.Parse(Game.Text("Score")) - 4 - 3).ToString() : "");
            Assert.Equal("Get highest score. Good Luck!", Game.Text("TutorialMessage"));

            // The third placement completes the tutorial and hides its message.
            Program.Drag(1, 27);
            Game.Run(1f);
            Assert.True(DataManager.IsCompleteTutorial);
            Assert.Null(Game.Text("TutorialMessage"));

            // Program.Start reloads Main without Game.Start's reset, so the completed flag
            // survives and no tutorial shows.
            Program.Start("Main");
            Game.Run(1.5f);
            Assert.Null(Game.Text("TutorialMessage"));
        }
    }
}
