/*
 * Runs Challenger mode end to end against the loopback PlayFab server. It covers matchmaking from
 * Home, the opponent's recorded replay driving the opponent board, the two-minute round,
 * reconnection, pause and surrender. Replay, Deal and Move build the opponent's replay JSON.
 * StartChallenger stores that JSON in the server data of player Ana before tapping the Challenger
 * button, and matchmaking hands it to the round. The times given to Game.Run are matched to the
 * step delays in each replay.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using PlayFab.Internal;
using PuzzleBlock;
using SyvoTra;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class ChallengerTests
    {
        /// <summary>
        /// Player id whose server data receives the replay in StartChallenger; the first test
        /// checks that matchmaking picked this player as the opponent.
        /// </summary>
        const string Ana = "5F1A0C2B7D3E9A41";

        /// <summary>
        /// Serialises each step with JsonUtility into a ReplayJsonWrap tagged with its type,
        /// keeping the given order, and returns the whole list as one JSON string, the form stored
        /// under the player's "MyReplay" key.
        /// </summary>
        static string Replay(params (string type, object step)[] steps)
        {
            var wrap = new GameReplayJsonWrap();
            foreach (var (type, step) in steps) wrap.warpList.Add(new ReplayJsonWrap { type = type, data = JsonUtility.ToJson(step) });
            return wrap.ToJson();
        }

        /// <summary>
        /// A "GenBlock" step dealing these pieces to the opponent's tray, with their enum values
        /// stored as ints.
        /// </summary>
        static (string, object) Deal(params PieceEnum[] ids) => ("GenBlock", new ReplayGenBlockStep { ids = ids.Select(i => (int)i).ToArray() });
        /// <summary>
        /// A "Move" step putting piece id on board cell index, row * 8 + column: index 9 shows in
        /// row 1, column 1. The tests' timings read time as milliseconds after the previous step,
        /// so delays of 6000 then 1000 put the second move 7 s after the deal.
        /// </summary>
        static (string, object) Move(PieceEnum id, int index, int time) => ("Move", new ReplayMoveStep { id = (int)id, index = index, time = time });

        /// <summary>Starts Home, gives the opponent that recorded replay and plays Challenger through matchmaking.</summary>
        static void StartChallenger(string replay, System.Action save = null)
        {
            // Game.Start runs save before the scene starts, but it also resets the server, so the
            // replay is written only afterwards.
            Game.Start("Home", save);
            PlayFabServer.Find(Ana).Data["MyReplay"] = replay;
            Program.Tap("PlayChallengerButton");
            // Steps single frames until the scene leaves Home. The 600-frame cap stops a stalled
            // matchmaking from hanging the run, and the 1.5 s that follow let the round open.
            for (var frame = 0; frame < 600 && SceneManager.GetActiveScene().name == "Home"; frame++) UnityPlayer.Frame();
            Game.Run(1.5f);
        }

        /// <summary>
        /// Returns the name only when an active object of that name exists, since FindObjectsOfType
        /// skips inactive ones, so Assert.NotNull and Assert.Null read as shown and hidden.
        /// </summary>
        static string Visible(string name) => Game.Find<Transform>(name) != null ? name : null;

        /// <summary>Drags the piece in that slot onto the first cell, in a scattered order, where it is placed.</summary>
        static void Place(int slot)
        {
            var piece = Program.PlayerPiece(slot);
            // 37 and 64 share no factor, so the keys c * 37 % 64 are a permutation of 0..63 and
            // each cell is tried once. The order runs 0, 45, 26, 7, ...; key 1 belongs to 45
            // because 45 * 37 = 1665 = 26 * 64 + 1.
            foreach (var cell in Enumerable.Range(0, 64).OrderBy(c => c * 37 % 64))
            {
                Program.Drag(slot, cell);
                Game.Run(0.7f);
                // A piece that has left the tray was placed; if no cell takes it, the loop ends
                // and the method returns without failing.
                if (!piece.IsActive) return;
            }
        }

        [Fact]
        public void MatchmakingLogsInLoadsTheCompetitorCountsDownAndOpensTheRound()
        {
            Game.Start("Home");
            Program.Tap("PlayChallengerButton");
            var messages = new List<string>();
            for (var frame = 0; frame < 600 && SceneManager.GetActiveScene().name == "Home"; frame++)
            {
                var message = Game.Text("ReplayMessage");
                // A text is added only when it differs from the last one recorded, so a message
                // held over many frames appears once.
                if (message != null && messages.LastOrDefault() != message) messages.Add(message);
                UnityPlayer.Frame();
            }
            Assert.Equal(new[] { "Connecting to server...", "Connecting to other player...", "Starting game...", "3", "2", "1", "Begin" }, messages);
            Assert.Equal("Challenger", SceneManager.GetActiveScene().name);
            // The round keeps the matched profile and the exact replay JSON the server held for
            // it.
            Assert.Equal(Ana, Context.opponentPlayerProfile.PlayerId);
            Assert.Equal(PlayFabServer.Find(Ana).Data["MyReplay"], Context.replayJSON);
        }

        [Fact]
        public void CancelClosesThePanelAndAFailedConnectionReturnsToThePlainHome()
        {
            Game.Start("Home");
            Program.Tap("PlayChallengerButton");
            Game.Run(0.5f);
            // Cancelling half a second in stops matchmaking: ten seconds later the panel is gone
            // and the scene is still Home.
            Program.Tap("CancelButton");
            Game.Run(10f);
            Assert.Null(Game.Text("ReplayMessage"));
            Assert.Equal("Home", SceneManager.GetActiveScene().name);

            // With credentials forgotten, the next tap must log in again, which meets the stopped
            // connection and ends in the error box; Yes then closes it and the replay panel.
            PlayFab.PlayFabClientAPI.ForgetAllCredentials();
            Game.Internet.Stop();
            Program.Tap("PlayChallengerButton");
            Game.Run(1f);
            Assert.Equal("Internet connection error!", Game.Text("ConfirmMessage"));
            Program.Tap("YesButton");
            Assert.Null(Game.Text("ReplayMessage"));
            Assert.Equal("Home", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheOpponentReplaysAtItsPaceSkippingUnknownStepsAndTimeUpLocksTheBoardAndWaits()
        {
            // The unknown "Hint" step between the deal and the moves is passed over, and the
            // Line3H delay of 140000 ms lies beyond the two-minute round.
            StartChallenger(Replay(Deal(PieceEnum.Single, PieceEnum.Square2, PieceEnum.Line3H), ("Hint", new ReplayMoveStep()),
                Move(PieceEnum.Square2, 0, 3000), Move(PieceEnum.Line3H, 61, 140000)));
            Assert.Equal("02:00", Game.Text("Time"));
            Game.Run(2f);
            // The Square2 step waits 3000 ms: at this point the opponent board is still empty, and
            // 2 s later the piece fills the top-left 2x2 and the opponent has 4 points.
            Assert.DoesNotContain("#", Game.Board("OpponentTable"));
            Game.Run(2f);
            Assert.StartsWith("##......\n##......", Game.Board("OpponentTable"));
            Assert.Equal("4", Game.Text("OpponentScore"));
            Program.Drag(1, 27);
            Game.Run(1f);
            Assert.NotEqual("0", Game.Text("PlayerScore"));
            Assert.Equal("01:55", Game.Text("Time"));

            // Clearing the log first means the count covers the rest of the round, in which
            // exactly four tick sounds play before 00:00.
            Game.Log.Clear();
            Game.Run(120f);
            Assert.Equal("00:00", Game.Text("Time"));
            Assert.Equal(4, Game.Log.Count(l => l == "FMOD one-shot: event:/SFX/Tick"));
            Assert.NotNull(Visible("WaitPanel"));
            // After time up the wait panel shows, and a drag leaves the player's board unchanged.
            var board = Game.Board();
            Program.Drag(2, 36);
            Game.Run(1f);
            Assert.Equal(board, Game.Board());

            // The extra 25 s carry the run past the opponent's last step, after which the wait
            // ends and a result appears.
            Game.Run(25f);
            Assert.Null(Visible("WaitPanel"));
            Assert.NotNull(Game.Text("Result"));
        }

        [Fact]
        public void OutOfMovesWhileAheadWaitsUntilTheOpponentOvertakesAndAShortGameIsNotUploaded()
        {
            StartChallenger(Replay(Deal(PieceEnum.Single, PieceEnum.Single, PieceEnum.Single),
                Move(PieceEnum.Single, 0, 6000), Move(PieceEnum.Single, 1, 1000), Move(PieceEnum.Single, 2, 30000)));
            // Two holes in every row and column: a single placed in one clears nothing, and no 3x3 fits.
            var board = Enumerable.Range(0, 64).Select(i => new CellData
                { cellState = i % 8 == i / 8 || i % 8 == (i / 8 + 1) % 8 ? CellData.CellStateEnum.Empty : CellData.CellStateEnum.Filled });
            // Replaces the dealt board with the holed one and the tray with a single and two 3x3
            // squares, so only the single can ever be placed.
            Game.Find<TableManager>("Table").InitTableCell(new TableState { cellDataList = board.ToList() });
            Game.Find<BlockPiecesManager>("Tray").GenerateNewBlocks(new[] { (int)PieceEnum.Single, (int)PieceEnum.Square3, (int)PieceEnum.Square3 });
            // Cell 0 is a hole (row 0, column 0), so the single lands and scores 1, leaving the
            // player out of moves.
            Program.Drag(1, 0);
            Game.Run(1f);
            Assert.Equal("1", Game.Text("PlayerScore"));
            Assert.NotNull(Visible("OutOfMoveWaitPanel"));
            // After 1.5 + 1 + 4.5 = 7 s the 6000 ms step has played and the scores tie at 1 with
            // no result yet. Two seconds later the 1000 ms step gives the opponent 2 and the round
            // ends as a loss.
            Game.Run(4.5f);
            Assert.Equal("1", Game.Text("OpponentScore"));
            Assert.Null(Game.Text("Result"));
            Game.Run(2f);
            Assert.Equal("You lose!", Game.Text("Result"));
            Assert.NotNull(Visible("OpponentCrown"));
            // Neither an upload log line nor an UpdateUserData call appears for this short round.
            Assert.DoesNotContain(Game.Log, l => l.Contains("Replay uploaded") || l.Contains("UpdateUserData"));
        }

        [Fact]
        public void RoundEndCrownsTheWinnerUploadsTheReplayForTheNextPlayerAndPlayAgainReturnsToMatchmaking()
        {
            Game.FreshAds();
            // A fresh ad wrapper and a play count of 5 mean the round end raises the count to 6,
            // where an interstitial is expected.
            Game.Start("Home", () => DataManager.PlayGameCount = 5);
            Program.Tap("PlayChallengerButton");
            Game.Run(10f);
            Game.Run(1f);
            // Two passes over the tray: once all three pieces of the first deal are placed the
            // tray refills, so the second pass places three more.
            for (var slot = 1; slot <= 3; slot++) Place(slot);
            for (var slot = 1; slot <= 3; slot++) Place(slot);
            Game.Run(125f);

            // Crowns are checked for whichever side scored more; a tie counts as not won.
            var won = int.Parse(Game.Text("PlayerScore")) > int.Parse(Game.Text("OpponentScore"));
            Assert.NotNull(Visible(won ? "PlayerCrown" : "OpponentCrown"));
            Assert.Null(Visible(won ? "OpponentCrown" : "PlayerCrown"));
            Assert.Equal(6, DataManager.PlayGameCount);
            Assert.Contains(Game.Log, l => l.StartsWith("Interstitial shown"));
            var mine = PlayFabServer.Players.Single(p => p.DeviceId == SystemInfo.deviceUniqueIdentifier).Data["MyReplay"];
            // Two deals plus six moves give eight steps; the check is a minimum because more steps
            // may follow.
            Assert.True(JsonUtility.FromJson<GameReplayJsonWrap>(mine).warpList.Count >= 8);

            // Removing Ana's replay and logging in under another device id makes the second device
            // get matched to this device's upload, as the last assertion checks. The id variable
            // is cleared before the assertions so later runs use the default.
            PlayFabServer.Find(Ana).Data.Remove("MyReplay");
            PlayFab.PlayFabClientAPI.ForgetAllCredentials();
            System.Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", "second-device");
            Program.Tap("PlayAgainButton");
            Game.Run(10f);
            System.Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", null);
            Assert.Equal("Challenger", SceneManager.GetActiveScene().name);
            Assert.Equal(mine, Context.replayJSON);
        }

        [Fact]
        public void LostConnectionPausesTheReplayUntilItReturnsAndTenFailedRetriesEndTheRound()
        {
            StartChallenger(Replay(Deal(PieceEnum.Single, PieceEnum.Single, PieceEnum.Single),
                Move(PieceEnum.Single, 0, 5000), Move(PieceEnum.Single, 9, 1000)));
            // With the connection stopped, the reconnect panel shows and the opponent board holds
            // only the first single; the second step waits.
            Game.Internet.Stop();
            Game.Run(8f);
            Assert.NotNull(Visible("ReconnectPanel"));
            Assert.StartsWith("#.......\n........", Game.Board("OpponentTable"));
            // Once the connection returns the panel closes and the held step plays, filling row 1,
            // column 1.
            Game.Internet.Start();
            Game.Run(5f);
            Assert.Null(Visible("ReconnectPanel"));
            Assert.StartsWith("#.......\n.#......", Game.Board("OpponentTable"));

            // Keeping the connection down for 40 s ends the round with the connection error, and
            // Yes goes back to Home.
            Game.Internet.Stop();
            Game.Run(40f);
            Assert.Equal("Internet connection error!", Game.Text("ConfirmMessage"));
            Program.Tap("YesButton");
            UnityPlayer.Frame();
            Assert.Equal("Home", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void PauseStopsDraggingAndSurrenderGoesHome()
        {
            // The play count starts at 2, so the last check shows that a surrender counts as a
            // played game.
            StartChallenger(Replay(Deal(PieceEnum.Single, PieceEnum.Single, PieceEnum.Single)), () => DataManager.PlayGameCount = 2);
            Program.Tap("PauseButton");
            // In this scene the pause button opens the volume box, and dragging is blocked until
            // it closes.
            Assert.IsType<VolumeBox>(BaseBox.currentBaseBox);
            Assert.False(DraggingInput.CanDrag.Value);
            Program.Tap("CloseButton");
            Assert.True(DraggingInput.CanDrag.Value);

            // Escape asks to surrender; Yes returns to Home on the next frame and the play count
            // rises to 3.
            Program.Key(KeyCode.Escape);
            Assert.Equal("Do you want to surrender?", Game.Text("ConfirmMessage"));
            Program.Tap("YesButton");
            UnityPlayer.Frame();
            Assert.Equal("Home", SceneManager.GetActiveScene().name);
            Assert.Equal(3, DataManager.PlayGameCount);
        }
    }
}
