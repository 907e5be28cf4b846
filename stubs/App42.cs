// Stand-in for the App42 game server and its C# SDK (ShepHertz): an in-process scoreboard kept in a JSON
// file (path from env APP42_SCOREBOARD, else App42Scores.json in the working folder, first copied from the
// App42Scores.json data file next to this assembly). Each user's best score counts; rank 1 is the highest.
// Answers reach the callbacks on a later frame, never inside the call, as a network reply would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using com.shephertz.app42.paas.sdk.csharp.game;

namespace com.shephertz.app42.paas.sdk.csharp {
    public interface App42CallBack {
        void OnSuccess(object response);
        void OnException(Exception e);
    }

    public static class App42Log {
        public static void Console(string message) {
            Debug.Log(message);
        }
    }

    public static class App42API {
        static string apiKey;

        /// <summary>
        /// Only the API key is kept and the secret key is ignored; the real SDK uses both to sign
        /// its requests.
        /// </summary>
        public static void Initialize(string apiKey, string secretKey) {
            App42API.apiKey = apiKey;
        }

        public static ScoreBoardService BuildScoreBoardService() {
            if (apiKey == null)
                throw new InvalidOperationException("App42API.Initialize was not called");
            return new ScoreBoardService();
        }
    }
}

namespace com.shephertz.app42.paas.sdk.csharp.game {
    public class Game {
        readonly IList<Score> scores;

        public Game(IList<Score> scores) {
            this.scores = scores;
        }

        public IList<Score> GetScoreList() { return scores; }

        /// <summary>
        /// Holds only a value and a rank; the real Game.Score also carries the user name and other
        /// fields.
        /// </summary>
        public class Score {
            readonly string rank;
            readonly double value;

            public Score(double value, int rank) {
                this.value = value;
                this.rank = rank.ToString();
            }

            public double GetValue() { return value; }
            public string GetRank() { return rank; }
        }
    }

    public class ScoreBoardService {
        public void SaveUserScore(string gameName, string userName, double score, App42CallBack callBack) {
            Answer(callBack, () => {
                var all = Load();
                if (!all.TryGetValue(gameName, out var game))
                    all[gameName] = game = new Dictionary<string, double>();
                double best = game[userName] = game.TryGetValue(userName, out double old) ? Math.Max(old, score) : score;
                File.WriteAllText(StorePath, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
                return new Game(new List<Game.Score> { new Game.Score(best, Rank(game, best)) });
            });
        }

        public void GetUserRanking(string gameName, string userName, App42CallBack callBack) {
            Answer(callBack, () => {
                var game = Find(gameName);
                // A plain Exception whose message names App42NotFoundException reaches OnException
                // here; the real SDK passes an App42NotFoundException object.
                if (!game.TryGetValue(userName, out double best))
                    throw new Exception("App42NotFoundException: no score of user '" + userName + "' in game '" + gameName + "'");
                return new Game(new List<Game.Score> { new Game.Score(best, Rank(game, best)) });
            });
        }

        public void GetTopNRankers(string gameName, int max, App42CallBack callBack) {
            Answer(callBack, () => {
                var game = Find(gameName);
                return new Game(game.OrderByDescending(e => e.Value).ThenBy(e => e.Key, StringComparer.Ordinal).Take(max)
                    .Select(e => new Game.Score(e.Value, Rank(game, e.Value))).ToList());
            });
        }

        static int Rank(Dictionary<string, double> game, double score) {
            return 1 + game.Values.Count(v => v > score);
        }

        static Dictionary<string, double> Find(string gameName) {
            if (!Load().TryGetValue(gameName, out var game) || game.Count == 0)
                throw new Exception("App42NotFoundException: no scores in game '" + gameName + "'");
            return game;
        }

        static string StorePath {
            get { return Environment.GetEnvironmentVariable("APP42_SCOREBOARD") is string p && p != "" ? p : "App42Scores.json"; }
        }

        // Read at every call: another process may have written the file meanwhile.
        static Dictionary<string, Dictionary<string, double>> Load() {
            string path = StorePath;
            if (!File.Exists(path)) {
                string dir = Path.GetDirectoryName(typeof(ScoreBoardService).Assembly.Location);
                string data = Path.Combine(string.IsNullOrEmpty(dir) ? AppContext.BaseDirectory : dir, "App42Scores.json");
                if (!File.Exists(data))
                    data = Path.Combine(AppContext.BaseDirectory, "App42Scores.json");
                if (!File.Exists(data))
                    return new Dictionary<string, Dictionary<string, double>>();
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(folder);
                File.Copy(data, path);
            }
            return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, double>>>(File.ReadAllText(path))
                ?? new Dictionary<string, Dictionary<string, double>>();
        }

        // Does the work now; the answer (or the failure) reaches the callback on a later frame.
        static void Answer(App42CallBack callBack, Func<Game> request) {
            Action reply;
            try {
                Game result = request();
                reply = () => callBack.OnSuccess(result);
            } catch (Exception e) {
                reply = () => callBack.OnException(e);
            }
            App42Runner.Queue(reply);
        }
    }

    internal class App42Runner : MonoBehaviour {
        static App42Runner runner;
        static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

        internal static void Queue(Action reply) {
            if (runner == null) {
                pending.Clear(); // the old runner is gone (e.g. Engine.Reset): so are the callers it answered
                runner = new GameObject("[App42]").AddComponent<App42Runner>();
            }
            pending.Add(new KeyValuePair<int, Action>(Time.frameCount, reply));
        }

        void Update() {
            var due = pending.Where(p => Time.frameCount > p.Key).ToList();
            pending.RemoveAll(due.Contains);
            foreach (var p in due)
                p.Value();
        }
    }
}
