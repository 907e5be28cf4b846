using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.game;

public class App42 : MonoBehaviour {

    /// <summary>
    /// Set in Awake, and every nested callback reads and writes this instance's fields through it,
    /// so a second App42 component replaces the one they touch.
    /// </summary>
    public static App42 I;
    internal string userID;

    protected ScoreBoardService scoreBoardService;
    protected Statistics statistics;

    /// <summary>
    /// Shared by every send, so a newer request overwrites the callback and flags of one that is
    /// still waiting for answers.
    /// </summary>
    protected System.Action sentCallback;
    protected bool timeSent;
    protected bool movesSent;

    void Awake() {
        I = this;
        App42API.Initialize("YOUR_APP42_API_KEY", "YOUR_APP42_SECRET_KEY");
        scoreBoardService = App42API.BuildScoreBoardService();
    }

    #region SendData

    /// <summary>
    /// Registers the user on the players board with a score of 1, and the result is only logged.
    /// </summary>
    public void SendNewUser(string userID) {
        if (scoreBoardService == null)
            return;
        scoreBoardService.SaveUserScore(PlayersGameName, userID, 1, new ScoreSavedCallBack());
    }

    /// <summary>
    /// The callback runs only after both saves succeed. If either value is under its minimum, or a
    /// save fails, that flag stays false and the callback is not called.
    /// </summary>
    public void SendUserTimeAndMoves(string userID, float time, int moves, System.Action callback) {
        if (scoreBoardService == null)
            return;
        sentCallback = callback;
        timeSent = false;
        movesSent = false;
        SendUserTime(userID, time);
        SendUserMoves(userID, moves);
    }

    /// <summary>
    /// Marks moves as already sent, so the time save alone completes the pair.
    /// </summary>
    public void SendUserTime(string userID, float time, System.Action callback) {
        if (scoreBoardService == null)
            return;
        sentCallback = callback;
        timeSent = false;
        movesSent = true;
        SendUserTime(userID, time);
    }

    /// <summary>
    /// Marks time as already sent, so the moves save alone completes the pair.
    /// </summary>
    public void SendUserMoves(string userID, int moves, System.Action callback) {
        if (scoreBoardService == null)
            return;
        sentCallback = callback;
        timeSent = true;
        movesSent = false;
        SendUserMoves(userID, moves);

    }

    /// <summary>
    /// Stores TimeMod minus the time, so shorter times get higher scores: a time of 90 is saved as
    /// 600000 - 90 = 599910. Times below MinTime are not sent.
    /// </summary>
    private void SendUserTime(string userID, float time) {
        if (time < MinTime)
            return;
        
        scoreBoardService.SaveUserScore(TimeGameName, userID, TimeMod - time, new SentTimeCallBack());
    }

    /// <summary>
    /// Moves are saved as MovesMod minus the count, so 50 moves becomes 9950. Counts under MinMoves
    /// (20) are not sent.
    /// </summary>
    private void SendUserMoves(string userID, int moves) {
        if (moves < MinMoves)
            return;

        scoreBoardService.SaveUserScore(MovesGameName, userID, MovesMod - moves, new SentMovesCallBack());
    }

    public class ScoreSavedCallBack : App42CallBack {
        public void OnSuccess(object response) {
            App42Log.Console("Score saved");
        }

        public void OnException(Exception e) {
            App42Log.Console("Exception : " + e);
        }
    }

    /// <summary>
    /// Sets its own flag and fires the pending callback only if the moves flag is also set. Both
    /// flags are cleared first, so the callback runs once per pair.
    /// </summary>
    public class SentTimeCallBack : App42CallBack {
        public void OnSuccess(object response) {
            I.timeSent = true;
            if (I.timeSent && I.movesSent) {
                I.timeSent = I.movesSent = false;
                if (I.sentCallback != null)
                    I.sentCallback();
            }
        }

        public void OnException(Exception e) {
            App42Log.Console("Exception : " + e);
        }
    }

    /// <summary>
    /// Mirror of SentTimeCallBack for the moves board, and whichever of the two succeeds second
    /// fires the callback.
    /// </summary>
    public class SentMovesCallBack : App42CallBack {
        public void OnSuccess(object response) {
            I.movesSent = true;
            if (I.timeSent && I.movesSent) {
                I.timeSent = I.movesSent = false;
                if (I.sentCallback != null)
                    I.sentCallback();
            }
        }

        public void OnException(Exception e) {
            App42Log.Console("Exception : " + e);
        }
    }
    #endregion

    /// <summary>
    /// Creating the Statistics object issues the queries at once. It replaces I.statistics, which
    /// every pending statistics callback writes into.
    /// </summary>
    public void RequestStatistics(string userID, bool proMode, Action<Statistics.StatisticsContainer> callback) {
        if (scoreBoardService == null)
            return;
        statistics = new Statistics(userID, proMode, callback);
    }

    #region Statistics
    public class Statistics {

        public StatisticsContainer Container;

        public struct StatisticsContainer {
            public int Players;
            public int Winners;
            public float WorldBestTime;
            public int TimePlace;
            public int MovesPlace;
        }

        protected bool playersReceived;
        protected bool winnersReceived;
        protected bool worldTimeReceived;
        protected bool slowerReceived;
        protected bool placeReceived;

        protected Action<StatisticsContainer> successCallback;

        /// <summary>
        /// Without pro mode the moves query is skipped, and placeReceived starts true so
        /// CheckSuccess does not wait for it.
        /// </summary>
        public Statistics(string userID, bool proMode, Action<StatisticsContainer> callback) {
            successCallback = callback;
            playersReceived = false;
            winnersReceived = false;
            worldTimeReceived = false;
            slowerReceived = false;
            placeReceived = !proMode;
            GetPlayers();
            GetWinners();
            GetWorldTime();
            GetSlowerPlayers(userID);
            if (proMode)
                GetPlace(userID);
        }

        public void GetPlayers() {
            I.scoreBoardService.GetUserRanking(PlayersGameName, BottomPlayerName, new PlayersCallBack());
        }

        public void GetWinners() {
            I.scoreBoardService.GetUserRanking(TimeGameName, BottomPlayerName, new WinnersCallBack());
        }

        public void GetWorldTime() {
            I.scoreBoardService.GetTopNRankers(TimeGameName, 1, new WorldTimeCallBack());
        }

        public void GetSlowerPlayers(string userID) {
            I.scoreBoardService.GetUserRanking(TimeGameName, userID, new SlowerPlayersCallBack());
        }

        public void GetPlace(string userID) {
            I.scoreBoardService.GetUserRanking(MovesGameName, userID, new MovesPlaceCallBack());
        }

        /// <summary>
        /// Called after each answer. It fires only when all five flags are set, then clears them so
        /// a late duplicate answer cannot fire it again.
        /// </summary>
        public void CheckSuccess() {
            if (playersReceived && winnersReceived && worldTimeReceived && slowerReceived && placeReceived) {
                playersReceived = false;
                winnersReceived = false;
                worldTimeReceived = false;
                slowerReceived = false;
                placeReceived = false;
                if (successCallback != null)
                    successCallback(Container);
            }
        }

        /// <summary>
        /// Players is the rank returned for the BottomPlayerName entry minus one, so rank 120 gives
        /// 119. A null score list or an exception leaves the flag unset, so the container is never
        /// delivered.
        /// </summary>
        public class PlayersCallBack : App42CallBack {
            public void OnSuccess(object response) {
                IList<Game.Score> scoreList = ((Game)response).GetScoreList();
                if (scoreList != null) {
                    I.statistics.Container.Players = int.Parse(scoreList.First().GetRank()) - 1;
                    I.statistics.playersReceived = true;
                    I.statistics.CheckSuccess();
                }
            }

            public void OnException(Exception e) {
                App42Log.Console("Exception : " + e);
            }
        }

        /// <summary>
        /// Winners is computed the same way, but on the time board.
        /// </summary>
        public class WinnersCallBack : App42CallBack {
            public void OnSuccess(object response) {
                IList<Game.Score> scoreList = ((Game)response).GetScoreList();
                if (scoreList != null) {
                    I.statistics.Container.Winners = int.Parse(scoreList.First().GetRank()) - 1;
                    I.statistics.winnersReceived = true;
                    I.statistics.CheckSuccess();
                }
            }

            public void OnException(Exception e) {
                App42Log.Console("Exception : " + e);
            }
        }

        /// <summary>
        /// Undoes the time encoding of the top score: a stored 599910 gives 600000 - 599910 = 90.
        /// </summary>
        public class WorldTimeCallBack : App42CallBack {
            public void OnSuccess(object response) {
                IList<Game.Score> scoreList = ((Game)response).GetScoreList();
                if (scoreList != null) {
                    I.statistics.Container.WorldBestTime = TimeMod - (float) scoreList.First().GetValue();
                    I.statistics.worldTimeReceived = true;
                    I.statistics.CheckSuccess();
                }
            }

            public void OnException(Exception e) {
                App42Log.Console("Exception : " + e);
            }
        }

        /// <summary>
        /// TimePlace is the user's own rank on the time board, without adjustment.
        /// </summary>
        public class SlowerPlayersCallBack : App42CallBack {
            public void OnSuccess(object response) {
                IList<Game.Score> scoreList = ((Game)response).GetScoreList();
                if (scoreList != null) {
                    I.statistics.Container.TimePlace = int.Parse(scoreList.First().GetRank());
                    I.statistics.slowerReceived = true;
                    I.statistics.CheckSuccess();
                }
            }

            public void OnException(Exception e) {
                App42Log.Console("Exception : " + e);
            }
        }

        public class MovesPlaceCallBack : App42CallBack {
            public void OnSuccess(object response) {
                IList<Game.Score> scoreList = ((Game)response).GetScoreList();
                if (scoreList != null) {
                    I.statistics.Container.MovesPlace = int.Parse(scoreList.First().GetRank());
                    I.statistics.placeReceived = true;
                    I.statistics.CheckSuccess();
                }
            }

            public void OnException(Exception e) {
                App42Log.Console("Exception : " + e);
            }
        }

    }
    #endregion

    private const string BottomPlayerName = "bottomplayer";

    private const string PlayersGameName = "Lions Sphere Players";
    private const string TimeGameName = "Lions Sphere";
    private const string MovesGameName = "Lions Sphere Moves";

    /// <summary>
    /// Equals 600000. Both Mod constants turn raw values into scores where a smaller raw value
    /// ranks higher.
    /// </summary>
    private const float TimeMod = (5f + 5f) * 60000;
    private const int MovesMod = 10000;

    private const float MinTime = 10.4323f;
    private const int MinMoves = (7 + 13);

}
