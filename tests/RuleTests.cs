/*
 * Checks the rules beneath the features, mostly as theories whose cases sit on either side of a
 * limit. They cover how far or fast a drag must go for a turn to snap on, and when undo, saving,
 * tutorial input and level switches are refused. They also check which scores reach the scoreboard
 * and how the share message is worded. Each case starts its own run through the Game base, plays
 * to the state it needs, then reads angles, counts, prefs, the scoreboard file or the log.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the features rest on, with the cases where they could go wrong.
/// </summary>
public class RuleTests : Game {

    /// <summary>
    /// The case notes give 0.33 degrees per pixel, for example 150 px making 49.5. A turn settles
    /// on the nearest quarter: 132 is 42 past 90 and stays there, while 148.5 is 58.5 past and goes
    /// on to 180, still as one move. A 0.1 s swipe of only 10 degrees goes on all the same.
    /// </summary>
    [Theory]
    [InlineData(30, 0.1f, 0, 90, 1)]      // 10 degrees, but a quick swipe: on to the next quarter
    [InlineData(150, 1, 0, 90, 1)]        // 49.5 degrees
    [InlineData(-150, 1, 0, -90, 1)]
    [InlineData(100, 1, 0, 0, 0)]         // 33 degrees: falls back, no move
    [InlineData(400, 1.5f, 0, 90, 1)]     // 132 degrees: back to 90
    [InlineData(450, 1.5f, 0, 180, 1)]    // 148.5 degrees: on to 180, one move
    [InlineData(150, 1, 9999, 90, 9999)]  // the count stops at 9999
    public void ATurnSnapsOnFromAQuickSwipeOrPast45AndElseFallsBack(float px, float seconds, int moves, float angle, int counted) {
        PlayLevel(3, "LastAssembledType=3");
        // A preset count tests the cap: 9999 plus one turn stays 9999.
        Sp.Rotations = moves;
        float start = Angle(0);
        string said = Turn(0, px, seconds);
        Assert.Equal(start + angle, Angle(0));
        Assert.Equal(counted, Sp.Rotations);
        // The sound tells a turn that snapped on from one that fell back.
        Assert.Contains(angle == 0 ? "Sound: RotationCanceled" : "Sound: RotationStopped", said);
    }

    [Fact]
    public void UndoIsRefusedWithNothingToUndoMidDragMidUndoAndAfterTheWin() {
        // Unscrambled, so angles start at 0 and every undone turn shows in them.
        PlayLevel(3, "LastAssembledType=3", false);
        // With nothing to undo this is refused, and the Cancels count checked below stays 0.
        Sp.Revert();
        Turn(0, 150);
        Turn(2, 150);
        Engine.TouchDown(new Vector2(518, 798)); // a segment of group 0 at rest, as the host shows it
        Commands.Frames(2);
        // A 32 px move held for 30 frames, so the drag is still in progress when Revert is called
        // and refused.
        Engine.TouchMove(new Vector2(518, 830));
        Commands.Frames(30);
        Sp.Revert();
        // The short drag falls back on release, leaving both groups at 90.
        Engine.TouchUp();
        Commands.Frames(40);
        Assert.Equal((0, 90f, 90f), (Sp.Cancels, Angle(0), Angle(2)));
        // Two undos back to back: the second comes while the first is running and is refused, so
        // only group 2's turn is undone.
        Sp.Revert();
        Sp.Revert();
        Commands.Frames(20);
        Assert.Equal((1, 90f, 0f), (Sp.Cancels, Angle(0), Angle(2)));
        // Turning group 0 back solves the sphere and starts the win animation; an undo then is
        // refused, so the angle stays 0.
        Turn(0, -150);
        Assert.True(Sp.Animating);
        Sp.Revert();
        Commands.Frames(20);
        Assert.Equal((1, 0f), (Sp.Cancels, Angle(0)));
    }

    [Theory]
    [InlineData(3, "LastAssembledType=3", "wait 0.5", false)]                                // in the intro
    [InlineData(2, "LastAssembledType=1 Tutorial0=1", "wait 0.5", false)]                   // its tutorial pending
    [InlineData(3, "LastAssembledType=3", "wait 4.5", true)]
    [InlineData(2, "LastAssembledType=2 Tutorial0=1 Tutorial1=1", "wait 4.5", true)]
    public void OnlyAGameInPlayIsSaved(int level, string prefs, string commands, bool saved) {
        // Saving happens on focus loss, but only once the game is in play: not within the 0.5 s of
        // intro, and not while the level's tutorial is pending.
        Start(prefs);
        Run("click Level" + level, "click Play");
        Run(commands.Split(';'));
        Run("focus off");
        // Each level saves under its own key; an empty string means nothing was saved.
        Assert.Equal(saved, PlayerPrefs.GetString("SavedSphere" + level, "") != "");
    }

    [Theory]
    [InlineData("{corrupt")]
    [InlineData("{}")]
    public void ACorruptSaveIsLoggedAndTheLevelStartsScrambled(string save) {
        Start("LastAssembledType=3");
        PlayerPrefs.SetString("SavedSphere3", save);
        // Dispose then accepts exactly one logged error, the one the bad save causes; "{corrupt"
        // does not parse and "{}" holds no game.
        Errors = 1;
        Assert.Matches("(?m)^Error: ", Run("click Level3", "click Play"));
        Intro();
        // The bad save is dropped: the level scrambles afresh with a zero count, and turns count
        // as usual.
        Assert.False(Sp.SphereAssembled());
        Assert.Equal(0, Sp.Rotations);
        Turn(0, 150);
        Assert.Equal(1, Sp.Rotations);
    }

    [Theory]
    [InlineData(false, 0, -200, -1, false)] // the right turn, but in the camera step
    [InlineData(true, 0, -200, -1, false, true)] // the right turn on a locked segment
    [InlineData(true, 2, -200, 0, false)]   // an unlocked segment turning another group
    [InlineData(true, 0, 200, -1, true)]    // the wrong way: it turns, then falls back
    [InlineData(true, 0, -100, -1, true)]   // the right way, but slow and short of 45 degrees
    [InlineData(true, -1, 0, -1, false)]    // the camera, in a sphere step
    public void TheTutorialRefusesAllButItsStep(bool cameraDone, int group, float px, int also, bool turns, bool locked = false) {
        // A fresh run, whose first Play starts the first tutorial; after its camera step the only
        // move allowed is turning group 0 back a quarter.
        Start();
        Run("click Start", "click Play", "wait 0.5");
        if (cameraDone)
            Run("drag 60 100 150 0 0.5");
        // The view after the camera step; any later orbit would change it.
        Quaternion view = S.CameraBehaviour.transform.rotation;
        string said = group < 0 ? Run("drag 60 100 150 0 0.5") : Turn(group, px, 1, also, locked);
        // Only the last two cases move the half at all, and in every case it ends where it began.
        Assert.Equal(turns, said.Contains("Sound: Rotation\n"));
        // Group 0 stays at 90 and the others at 0, no move is counted, the tutorial goes on
        // unfinished, and the sphere is enabled only where the camera step was done.
        Assert.Equal(new[] { 90f, 0, 0, 0, 0, 0 }, Enumerable.Range(0, 6).Select(Angle));
        Assert.Equal((0, true, cameraDone, 0), (Sp.Rotations, Tutorial.Playing, Tutorial.SphereControlsEnabled, P("Tutorial0")));
        Assert.Equal(view, S.CameraBehaviour.transform.rotation);
    }

    /// <summary>
    /// Scores go to the scoreboard file as 600000 minus the time and 10000 minus the moves, so a 20
    /// s time is written as 599980. Short times and counts under 20 are dropped, and when any part
    /// of a send is dropped the callback never comes, though the other part is still written.
    /// </summary>
    [Theory]
    [InlineData("both", 20, 30, true)]
    [InlineData("both", 10, 30, false)] // a time under 10.43 s is dropped
    [InlineData("both", 20, 19, false)] // so are fewer than 20 moves
    [InlineData("time", 20, 0, true)]
    [InlineData("moves", 0, 30, true)]
    public void TheSentCallbackWaitsForEveryAnswerAndDroppedSendsNeverAnswer(string send, float time, int moves, bool answered) {
        Start();
        int calls = 0;
        string user = App42.I.userID;
        if (send == "both")
            App42.I.SendUserTimeAndMoves(user, time, moves, () => calls++);
        else if (send == "time")
            App42.I.SendUserTime(user, time, () => calls++);
        else
            App42.I.SendUserMoves(user, moves, () => calls++);
        // The callback never comes at once; it waits for the answers in the next frames.
        Assert.Equal(0, calls);
        Commands.Frames(3);
        Assert.Equal(answered ? 1 : 0, calls);
        string scores = File.ReadAllText(ScoresFile);
        // 10.5 lies between the case times, so only the 20 s times are found.
        Assert.Equal(time > 10.5f, scores.Contains(": " + (600000 - time)));
        Assert.Equal(moves >= 20, scores.Contains(": " + (10000 - moves)));
    }

    [Theory]
    [InlineData("", 1)]
    [InlineData("LastAssembledType=1 Tutorial0=1", 2)]
    [InlineData("LastAssembledType=2 Tutorial0=1 Tutorial1=1", 1)]
    [InlineData("LastAssembledType=2 Tutorial0=1 Tutorial1=1 Regular0=1", 2)]
    [InlineData("LastAssembledType=2 Tutorial0=1 Tutorial1=1 Regular1=1", 3)]
    [InlineData("LastAssembledType=3 Tutorial0=1 Tutorial1=1 Regular0=1 Regular2=1", 3)]
    public void TheMenuSelectsTheLevelTheSavedFlagsPointTo(string prefs, int level) {
        Start(prefs);
        // Exactly one level may be marked selected; with LastAssembledType=3, Regular0 and
        // Regular2 it is still level 3, not the unwon level 2.
        Assert.Equal(new[] { level }, Enumerable.Range(1, 3).Where(i => S.Find("Level" + i + "Selected").activeSelf));
    }

    /// <summary>
    /// A pause level button asks only while a game is in play: a locked level asks to skip, an open
    /// one to switch, and a pending tutorial to restart. During the intro or after a win it
    /// switches at once.
    /// </summary>
    [Theory]
    [InlineData("LastAssembledType=1 Tutorial0=1 Tutorial1=1", "click Level1;click Play;wait 4.5", 3, "PauseSkipPopUp")]
    [InlineData("LastAssembledType=1 Tutorial0=1 Tutorial1=1", "click Level1;click Play;wait 4.5", 2, "SwitchPopUp")]
    [InlineData("LastAssembledType=1 Tutorial0=1 Tutorial1=1", "click Level1;click Play;wait 0.5", 2, "Sphere4Colors")]
    [InlineData("LastAssembledType=1 Tutorial0=1 Tutorial1=1", "click Level1;click Play;wait 4.5;click SimulateWin;wait 0.5", 2, "Sphere4Colors")]
    [InlineData("LastAssembledType=1 Tutorial0=1", "click Play;wait 0.5", 1, "RestartPopUp")]
    [InlineData("", "click Start;click Level3;click MenuSkipYes;wait 0.4;click Play;wait 4.5", 2, "SwitchPopUp")]
    public void APauseLevelButtonAsksWhatTheGameNeeds(string prefs, string commands, int level, string shown) {
        Start(prefs);
        Run(commands.Split(';'));
        // The 0.1 s wait lets the pop-up or the new sphere show.
        Run("click Pause", "click PauseLevel" + level, "wait 0.1");
        Assert.True(On(shown));
    }

    /// <summary>
    /// A best of -1 sets no BestTime pref and gives no share sheet, and moves of -1 set no
    /// BestMoves. Milliseconds and moves appear only in pro mode with a count saved, and minutes
    /// are not carried into hours: 90081 s is 1501 minutes and 21 seconds.
    /// </summary>
    [Theory]
    [InlineData(61f, 0, -1, "1 minute and 1 second")]
    [InlineData(125f, 0, -1, "2 minutes and 5 seconds")]
    [InlineData(90081f, 0, -1, "1501 minutes and 21 seconds")]
    [InlineData(125f, 1, -1, "2 minutes and 5 seconds")]
    [InlineData(61.5f, 1, 1, "1 minute 1 second 500 milliseconds and 1 move")]
    [InlineData(125f, 0, 2, "2 minutes and 5 seconds")]
    [InlineData(125f, 1, 2, "2 minutes 5 seconds 0 milliseconds and 2 moves")]
    [InlineData(-1f, 1, 2, null)]
    public void ShareSaysSingularOrPluralAndInProModeTheMoves(float best, int proMode, int moves, string text) {
        Start("ProModeOn=" + proMode);
        if (best >= 0)
            PlayerPrefs.SetFloat("BestTime", best);
        if (moves >= 0)
            PlayerPrefs.SetInt("BestMoves", moves);
        // Calls the share directly, with no win before it, so only the saved prefs decide the
        // message.
        S.Find("Share").GetComponent<Share>().ShareScore();
        if (text == null)
            Assert.DoesNotContain("Share sheet", Log);
        else
            Assert.Contains("Share sheet: I just solved Lion's Sphere, a unique complicated puzzle, in " + text + "!\n", Log);
    }
}
