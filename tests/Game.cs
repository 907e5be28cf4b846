using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run of the game for one test: its own prefs and scoreboard files, the host's scene and
/// commands, and the printed log.
/// </summary>
public abstract class Game : IDisposable {
    protected Scene S;
    protected Commands C;
    /// <summary>
    /// The errors the test expects the game to log; any other fails it.
    /// </summary>
    protected int Errors;
    readonly string dir = Directory.CreateTempSubdirectory("sphere-").FullName;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected Game() {
        Console.SetOut(log);
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(dir, "prefs.json"));
        Environment.SetEnvironmentVariable("APP42_SCOREBOARD", ScoresFile);
    }

    public void Dispose() {
        Console.SetOut(console);
        Directory.Delete(dir, true);
        Assert.True(Regex.Matches(Log, "(?m)^Error:").Count == Errors, Log);
    }

    protected string ScoresFile => Path.Combine(dir, "scores.json");
    protected string Log => log.ToString();
    protected Sphere Sp => S.SphereSwitcher.CurrentSphere;
    protected static int P(string key) => PlayerPrefs.GetInt(key, 0);
    protected bool On(string name) => S.Find(name).activeInHierarchy;
    protected string Text(string name) => S.Find(name).GetComponent<UnityEngine.UI.Text>().text;

    /// <summary>
    /// Starts the game as a new run does, after saving the given "Key=value" prefs (a point: float).
    /// </summary>
    protected void Start(string prefs = "") {
        Engine.Reset();
        foreach (string[] kv in prefs.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('='))) {
            if (kv[1].Contains('.'))
                PlayerPrefs.SetFloat(kv[0], float.Parse(kv[1], CultureInfo.InvariantCulture));
            else
                PlayerPrefs.SetInt(kv[0], int.Parse(kv[1]));
        }
        UnityEngine.Random.InitState(7);
        S = SceneBuilder.Build();
        C = new Commands(S);
        Commands.Frames(5);
    }

    /// <summary>
    /// Runs host command lines; each must reach its control.
    /// </summary>
    protected string Run(params string[] lines) {
        int from = Log.Length;
        foreach (string line in lines) {
            int at = Log.Length;
            C.Execute(line);
            string said = Log.Substring(at);
            string[] a = line.Split(' ');
            Assert.False(a.Length > 1 && said.Contains(a[1] + " is ") || Regex.IsMatch(said, "(?m)^(no button|no toggle|commands:)"), line + ": " + said + C.Show());
        }
        return Log.Substring(from);
    }

    /// <summary>
    /// Plays a level from the menu, scrambled by its intro or not.
    /// </summary>
    protected void PlayLevel(int level, string prefs, bool scramble = true) {
        Start(prefs);
        S.SphereSwitcher.Scramble = scramble;
        if (On("Welcome"))
            Run("click Start");
        Run("click Level" + level, "click Play", "wait 0.1");
        Intro();
    }

    /// <summary>
    /// Lets the intro run out (its last spin may take another lap): frames until the sphere takes input.
    /// </summary>
    protected void Intro() {
        for (int i = 0; i < 300 && Sp.Animating; i++)
            Commands.Frames(1);
        Assert.False(Sp.Animating);
    }

    /// <summary>
    /// Drags the segment nearest the camera that lies in both groups (in a tutorial, an unlocked one
    /// unless locked is asked for) along the first group's
    /// forward direction by px pixels (negative: back) over the given seconds, and lets it snap.
    /// </summary>
    protected string Turn(int group, float px, float seconds = 1, int also = -1, bool locked = false) {
        int from = Log.Length;
        Vector3 eye = S.Camera.transform.position;
        SphereSegment s = Sp.segments.Where(x => x.ContainsID(group) && x.ContainsID(also < 0 ? group : also))
            .OrderBy(x => Tutorial.UnlockedSegments.Contains(x) == locked).ThenBy(x => (x.Center - eye).sqrMagnitude).First();
        Vector3 p = S.Camera.WorldToScreenPoint(s.Center);
        Vector3 d = Quaternion.Inverse(S.Camera.transform.rotation) * s.GetDirections(group)[0];
        C.Drag(new Vector2(p.x, p.y), new Vector2(d.x, d.y).normalized * px, seconds);
        Commands.Frames(40);
        return Log.Substring(from);
    }

    protected float Angle(int group) => Sp.SegmentGroups.Find(g => g.ID == group).Angle;
}
