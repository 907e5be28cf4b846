/*
 * Plays whole features of the game end to end through the Game base class. Start or PlayLevel
 * builds a fresh scene from the given prefs, Run sends host commands and returns what they
 * printed, Turn drags a segment half and waits for it to snap, and Intro waits for the scramble to
 * end. Checks then read which named objects are active, label texts, saved prefs and the current
 * sphere's angles, counts and flags. Prefs saved in one Start stay in the run's file, so a later
 * Start in the same test sees them. Many steps wait a set time before checking because screens and
 * turns are animated.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a feature of the game, each played through the host's scene and commands.
/// </summary>
public class FeatureTests : Game {
    /// <summary>
    /// Prefs for a run that has reached the 8-colour level and finished both tutorials, so no
    /// welcome screen or tutorial gets in the way.
    /// </summary>
    const string AllUnlocked = "LastAssembledType=3 Tutorial0=1 Tutorial1=1";

    /// <summary>
    /// Snapshot of every segment's local rotation in segment order; comparing two snapshots tells
    /// whether the arrangement came back.
    /// </summary>
    Quaternion[] Rots() => Sp.segments.Select(s => s.LocalRotation).ToArray();
    /// <summary>
    /// Pairs the snapshots element by element and allows up to half a degree per segment, so
    /// rotations that end on the same quarter turn match even when not bit-identical.
    /// </summary>
    static bool Same(Quaternion[] a, Quaternion[] b) => a.Zip(b).All(q => Quaternion.Angle(q.First, q.Second) < 0.5f);

    [Fact]
    public void MenuWelcomesTheFirstRunLocksLevelsAndMarksWins() {
        // A first run with no prefs shows the welcome screen instead of the play button.
        Start();
        Assert.True(On("Welcome"));
        Assert.False(On("Play"));
        // Level 2 is still locked, so its click opens the skip pop-up instead of selecting or
        // unlocking it.
        Run("click Start", "click Level2");
        Assert.True(On("Play") && On("Level1Unlocked") && On("MenuSkipPopUp"));
        Assert.False(On("Welcome") || On("Level2Unlocked") || On("Level2Selected"));

        // Saved regular win flags show as won marks on levels 1 and 2, and with
        // LastAssembledType=2 they open level 3.
        Start("LastAssembledType=2 Tutorial0=1 Tutorial1=1 Regular0=1 Regular1=1");
        Assert.False(On("Welcome"));
        Assert.True(On("Play") && On("Level3Unlocked") && On("Level1Won") && On("Level2Won"));
        Assert.False(On("Level3Won"));
    }

    [Fact]
    public void PlayShowsTheSphereScrambledByTheIntroWithHudAndTimer() {
        Start("LastAssembledType=3");
        Run("click Level3", "click Play", "wait 0.1");
        // At 0.1 s the intro scramble is still animating and the timer label is not yet shown.
        Assert.True(On("Sphere8Colors") && On("HUD") && Sp.Animating);
        Assert.False(On("MainMenu") || On("Time"));
        Intro();
        Assert.False(Sp.SphereAssembled());
        Assert.True(On("Time"));
        // The timer starts once the intro ends: 2.1 s of play reads as 00:02.
        Run("wait 2.1");
        Assert.Equal("00:02", Text("Time"));
    }

    [Fact]
    public void ADragTurnsAHalfThatSnapsAndCountsAndADragBesideOrbits() {
        // Pro mode is on so that the move counter label is shown.
        PlayLevel(3, "LastAssembledType=3 ProModeOn=1");
        float angle = Angle(0);
        // 150 px over the default 1 s passes 45 degrees, so group 0 snaps on a full quarter turn
        // and one move is counted.
        string said = Turn(0, 150);
        Assert.Equal(angle + 90, Angle(0));
        Assert.Equal("Moves: 1", Text("ProMoves"));
        Assert.Contains("Sound: Rotation\n", said);
        Assert.Contains("Sound: RotationStopped\n", said);
        // This drag moves the camera rather than a half: the view rotates and the move count stays
        // at 1.
        Run("drag 60 100 120 0 0.5");
        Assert.NotEqual(Quaternion.identity, S.CameraBehaviour.transform.rotation);
        Assert.Equal(1, Sp.Rotations);
        // A drag that turns aside goes circular; its ray then meets a collider that is no segment.
        Vector3 eye = S.Camera.transform.position;
        // Builds a drag on the nearest group-2 segment that starts along the group's direction on
        // screen and then bends a right angle aside.
        SphereSegment s = Sp.segments.Where(x => x.ContainsID(2)).OrderBy(x => (x.Center - eye).sqrMagnitude).First();
        Vector3 p = S.Camera.WorldToScreenPoint(s.Center), d = Quaternion.Inverse(S.Camera.transform.rotation) * s.GetDirections(2)[0];
        Vector2 at = new Vector2(p.x, p.y), along = new Vector2(d.x, d.y).normalized, aside = new Vector2(-along.y, along.x);
        // The drag's end point matches the loop below: 5 steps of 6 px along make 30 px, and 35
        // steps of 6 px aside make 210 px.
        Vector2 end = at + along * 30 + aside * 210;
        // A plain sphere collider placed 2 units in front of the camera under the end point, so
        // the ray at the drag's end meets it instead of a segment.
        SphereCollider post = new GameObject("Post").AddComponent<SphereCollider>();
        post.transform.position = S.Camera.ScreenToWorldPoint(new Vector3(end.x, end.y, 2));
        post.radius = 0.2f;
        // Only log output from this drag is checked.
        int from = Log.Length;
        Engine.TouchDown(at);
        // Two frames let the press register before the first move.
        Commands.Frames(2);
        for (int i = 0; i < 40; i++) {
            at += i < 5 ? along * 6 : aside * 6;
            Engine.TouchMove(at);
            Commands.Frames(1);
        }
        Engine.TouchUp();
        // Forty frames let the cancelled turn fall back.
        Commands.Frames(40);
        // The drag must log no error, and it ends with the cancel sound rather than a turn.
        Assert.DoesNotContain("Error:", Log.Substring(from));
        Assert.Contains("Sound: RotationCanceled", Log.Substring(from));
    }

    [Fact]
    public void UndoTurnsTheLastTurnBack() {
        PlayLevel(3, "LastAssembledType=3");
        // The arrangement and angle before the turn are what Undo must restore.
        Quaternion[] before = Rots();
        float angle = Angle(0);
        // With nothing to undo the undo button stays closed, and it must close again once the only
        // turn is undone.
        Assert.False(S.UICancelButton.Tween.IsObjectOpened());
        Turn(0, 150);
        Run("wait 0.4", "click Undo", "wait 0.5");
        Assert.Equal(angle, Angle(0));
        Assert.True(Same(before, Rots()));
        Assert.False(S.UICancelButton.Tween.IsObjectOpened());
    }

    [Fact]
    public void AWinUnlocksSavesFlagsAndOffersContinueOrRetryInProMode() {
        Start();
        // A fresh run's first level ends with a simulated win; the 3 s wait covers the win
        // effects.
        string said = Run("click Start", "click Play", "wait 0.5", "click SimulateWin", "wait 3");
        Assert.Contains("Sound: Win", said);
        Assert.True(S.CameraBehaviour.Bloom.enabled && On("LightFX") && On("Congratulations") && On("Continue"));
        Assert.False(On("Retry"));
        Assert.Equal("The 4-colour sphere is unlocked!", Text("UnlockLabel"));
        Assert.True(On("UnlockLabel") && S.Find("Level2Unlocked").activeSelf);
        // This win was a tutorial: it sets LastAssembledType to 1 and Tutorial0, but not the
        // regular win flag Regular0.
        Assert.Equal((1, 1, 0), (P("LastAssembledType"), P("Tutorial0"), P("Regular0")));
        Run("click Continue");
        // Continue moves on to the 4-colour sphere and starts its tutorial.
        Assert.Same(S.Sphere4Colors, Sp);
        Assert.Same(S.Tutorial4Colors, Tutorial.CurrentTutorial);

        // On the last level a win offers Retry instead of Continue and sets Regular2.
        PlayLevel(3, AllUnlocked);
        Run("click SimulateWin", "wait 3");
        Assert.True(On("Retry") && S.Find("Level3Won").activeSelf);
        Assert.False(On("Continue"));
        Assert.Equal(1, P("Regular2"));
        Run("click Retry");
        // Retry replays the level in pro mode, scrambled again, with the move counter shown.
        Intro();
        Assert.Equal(1, P("ProModeOn"));
        Assert.True(On("ProMoves"));
        Assert.False(On("Congratulations") || Sp.SphereAssembled());
        // Continue after the pro-mode win leaves for the main menu and hides the HUD and the
        // sphere.
        Run("click SimulateWin", "wait 3", "click Continue");
        Assert.True(On("MainMenu") && UIMainMenu.InMenu);
        Assert.False(On("HUD") || On("Sphere8Colors"));
    }

    [Fact]
    public void PauseResumesRestartsAndSwitchesLevelWithConfirmation() {
        // Level 1 with both tutorials done, so this is a regular game, and one turn is made before
        // pausing.
        PlayLevel(1, "LastAssembledType=1 Tutorial0=1 Tutorial1=1");
        Turn(0, 150);
        Run("click Pause");
        Assert.True(PauseController.Paused && On("PauseMenu"));
        Assert.Equal(0, Time.timeScale);
        // The pause button of the level being played is disabled.
        Assert.False(S.Buttons["PauseLevel1"].enabled);
        // Level 3 is still locked under LastAssembledType=1, so its button asks to skip.
        Run("click PauseLevel3");
        Assert.True(On("PauseSkipPopUp"));
        // Declining the skip and resuming keeps the game: time runs again and the one move stays
        // counted.
        Run("click PauseSkipNo", "wait 0.4", "click Resume", "wait 0.5");
        Assert.False(PauseController.Paused || On("PauseMenu") || On("PauseSkipPopUp"));
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(1, Sp.Rotations);
        // A confirmed restart replays the intro and resets the move count.
        Run("click Pause", "click Restart", "click RestartYes", "wait 0.5");
        Assert.False(PauseController.Paused);
        Assert.True(Sp.Animating);
        Assert.Equal(0, Sp.Rotations);
        Intro();
        // Switching level during a game in play needs confirmation; SwitchYes loads the 4-colour
        // sphere.
        Run("click Pause", "click PauseLevel2", "click SwitchYes", "wait 0.5");
        Assert.Same(S.Sphere4Colors, Sp);
        Assert.False(PauseController.Paused || On("Sphere2Colors"));
        // Pausing again 0.1 s after Resume, while the menu is still closing, must still leave the
        // game paused with the menu shown and time stopped.
        Run("click Pause", "wait 0.5", "click Resume", "wait 0.1", "click Pause", "wait 1");
        Assert.True(PauseController.Paused && On("PauseMenu"));
        Assert.Equal(0, Time.timeScale);
        Run("click Resume", "wait 1");
        Assert.False(PauseController.Paused || On("PauseMenu"));
    }

    [Fact]
    public void HelpShowsItsAnimationWhilePausedAndHides() {
        PlayLevel(3, "LastAssembledType=3");
        // Help stops time and, once open, shows its own sphere at the local origin while hiding
        // the game's sphere.
        Run("click Help", "wait 0.1");
        Assert.True(UIHelpButton.HelpActive && On("HelpPanel"));
        Assert.Equal(0, Time.timeScale);
        Run("wait 0.5");
        Assert.True(On("HelpSphere8Colors"));
        Assert.Equal(Vector3.zero, S.Find("HelpSphere8Colors").transform.localPosition);
        Assert.False(On("Sphere8Colors"));
        Run("click CloseHelp", "wait 0.5");
        Assert.False(UIHelpButton.HelpActive || On("HelpPanel") || On("HelpSphere8Colors"));
        Assert.True(On("Sphere8Colors"));
        Assert.Equal(1, Time.timeScale);
        // Closing help straight after opening it must still end with the help sphere hidden and
        // the game's sphere shown.
        Run("click Help", "click CloseHelp", "wait 1");
        Assert.False(On("HelpSphere8Colors"));
        Assert.True(On("Sphere8Colors"));
        // Reopening help 0.1 s after a close must not leave the help sphere on after the last
        // close.
        Run("click Help", "wait 1", "click CloseHelp", "wait 0.1", "click Help", "wait 1", "click CloseHelp", "wait 1");
        Assert.False(UIHelpButton.HelpActive || On("HelpSphere8Colors"));
        Assert.True(On("Sphere8Colors"));
    }

    [Fact]
    public void SoundMusicAndProModeTogglesAreSavedAndProModeIsLockedUntilTheLastWin() {
        // Under LastAssembledType=2 pro mode is not yet available.
        PlayLevel(1, "LastAssembledType=2 Tutorial0=1 Tutorial1=1");
        // Switching these toggles on mutes: both sources go off, and SoundOn and MusicOn are saved
        // as 0.
        Run("click Pause", "toggle SoundToggle on", "toggle MusicToggle on");
        Assert.False(On("Sound") || On("Music"));
        Assert.Equal((0, 0), (PlayerPrefs.GetInt("SoundOn", 1), PlayerPrefs.GetInt("MusicOn", 1)));
        // The pro-mode toggle refuses the change, so SetToggle returns false.
        Assert.False(C.SetToggle("ProModeToggle", true));
        // With sound muted, the Resume click plays no click sound.
        Assert.DoesNotContain("Sound: Click", Run("click Resume"));

        // This Start keeps the prefs saved above, so sound and music stay off and the sound toggle
        // still reads on.
        PlayLevel(1, "LastAssembledType=3");
        Assert.False(On("Sound") || On("Music"));
        Run("click Pause");
        Assert.True(S.Toggles["SoundToggle"].isOn);
        // Even with LastAssembledType=3 the toggle is refused on level 1; after switching to level
        // 3 it is accepted and saves ProModeOn.
        Assert.False(C.SetToggle("ProModeToggle", true));
        Run("click PauseLevel3", "click SwitchYes", "wait 0.5");
        Intro();
        Run("click Pause", "toggle ProModeToggle on");
        Assert.Equal(1, P("ProModeOn"));
        Assert.True(On("ProModeLabel"));
    }

    [Fact]
    public void AGameIsSavedOnSwitchFocusLossAndQuitAndRestoredWhenPlayedAgain() {
        PlayLevel(3, AllUnlocked);
        // After a turn on level 3, switching to level 1 and back must restore that game from its
        // save, with no intro.
        Turn(0, 150);
        Quaternion[] turned = Rots();
        Run("click Pause", "click PauseLevel1", "click SwitchYes", "wait 0.5");
        Assert.Same(S.Sphere2Colors, Sp);
        Intro();
        Run("click Pause", "click PauseLevel3", "click SwitchYes", "wait 0.5");
        Assert.False(Sp.Animating);
        Assert.Equal(1, Sp.Rotations);
        Assert.True(Same(turned, Rots()));
        Turn(2, 150);
        // Losing focus pauses and saves the game with its second move.
        Run("focus off");
        Assert.True(PauseController.Paused);
        Assert.Contains("\"Rotations\":2", PlayerPrefs.GetString("SavedSphere3"));
        Run("click Resume", "wait 0.5");
        Turn(4, 150);
        turned = Rots();
        // Quitting saves as well, and Execute returns false for it; the new Start below plays
        // level 3 again and gets all three moves and their arrangement back.
        Assert.False(C.Execute("quit"));

        Start();
        Run("click Level3", "click Play", "wait 0.1");
        Assert.Equal(3, Sp.Rotations);
        Assert.True(Same(turned, Rots()));
    }

    [Fact]
    public void ATutorialLeadsThroughTheCameraAndEachGivenTurn() {
        // With Tutorial0 done and LastAssembledType=1, Play opens the 4-colour tutorial, which
        // begins with a camera step and groups 0 and 2 set 90 degrees off.
        Start("LastAssembledType=1 Tutorial0=1");
        Run("click Play", "wait 0.5");
        Assert.Same(S.Tutorial4Colors, Tutorial.CurrentTutorial);
        Assert.True(Tutorial.CameraControlsEnabled && On("CameraHint"));
        Assert.Equal((90f, 90f), (Angle(0), Angle(2)));
        // Orbiting the camera ends that step, enables the sphere and points at group 2.
        Run("drag 60 100 150 0 0.5");
        Assert.False(On("CameraHint"));
        Assert.Equal((true, 2), (Tutorial.SphereControlsEnabled, Tutorial.GroupID));
        // Turning group 2 back a quarter completes its step and points at group 0; turning that
        // back too solves the sphere and wins.
        Turn(2, -200);
        Run("wait 1");
        Assert.Equal((0f, 0), (Angle(2), Tutorial.GroupID));
        string said = Turn(0, -200);
        Assert.False(Tutorial.Playing);
        Assert.Equal(0, Angle(0));
        Assert.Contains("Sound: Win", said);
        // The tutorial win records the 4-colour sphere as assembled and sets Tutorial1.
        Assert.Equal((2, 1), (P("LastAssembledType"), P("Tutorial1")));
    }

    /// <summary>
    /// A solved 8-colour game of the given time and moves: one turn made, then undone by a drag.
    /// </summary>
    void Win8(string prefs, float time, int moves) {
        // Unscrambled, so turning group 0 forward and then back leaves the sphere solved.
        PlayLevel(3, prefs, false);
        Turn(0, 150);
        // Time and count are set between the two turns, so the solving turn ends with these
        // figures.
        Sp.TimeElapsed = time;
        // One less, since the solving turn is counted too: for 40 moves, 39 plus that turn.
        Sp.Rotations = moves - 1;
        Turn(0, -150);
    }

    [Fact]
    public void StatisticsAfterTheLastWinShowTheScoreboardsFiguresWhileTheMusicDips() {
        // Scoreboards written before the win. Values follow the encoding that RuleTests checks,
        // 600000 minus the time and 10000 minus the moves, so the times are 100 s and 300 s and
        // the counts 30 and 50.
        File.WriteAllText(ScoresFile, @"{""Lions Sphere Players"": {""bottomplayer"": 0, ""a"": 1, ""b"": 1, ""c"": 1},
            ""Lions Sphere"": {""bottomplayer"": 0, ""a"": 599900, ""b"": 599700}, ""Lions Sphere Moves"": {""a"": 9970, ""b"": 9950}}");
        // The player's 200 s and 40 moves each fall between the two stored scores, so both places
        // read 2, and the best time of 100 s reads 01:40:000.
        Win8("LastAssembledType=3 ProModeOn=1", 200, 40);
        // Waits at most 200 frames for the statistics panel to appear.
        for (int i = 0; i < 200 && !On("StatsPanel"); i++)
            Commands.Frames(1);
        Assert.True(On("StatsLoadingText") && On("StatsSpinner"));
        Run("wait 1.5");
        Assert.False(On("StatsLoadingText") || On("StatsSpinner"));
        Assert.Equal(new[] { "4", "3", "01:40:000", "2", "2" },
            new[] { "StatsPlayers", "StatsWinners", "StatsWorldBest", "StatsPlace", "StatsMovesPlace" }.Select(Text));
        // The music plays at half volume while the panel is open and returns to full after it
        // closes.
        Assert.Equal(0.5f, S.MusicSource.volume, 0.01f);
        Run("click Continue", "wait 1.5");
        Assert.False(On("StatsPanel"));
        Assert.Equal(1f, S.MusicSource.volume, 0.01f);
    }

    [Fact]
    public void ShareSendsTheBestTime() {
        // BestTime holds a point, so Start saves it as a float; the message gives this saved 125 s
        // as 2 minutes and 5 seconds, not the 300 s of the win.
        Win8("LastAssembledType=3 BestTime=125.0", 300, 30);
        string said = Run("wait 2.5", "click Share");
        Assert.Contains("Share sheet: I just solved Lion's Sphere, a unique complicated puzzle, in 2 minutes and 5 seconds!\n"
            + "https://play.google.com/store/apps/details?id=com.pelvotro.lionssphere", said);
    }

    [Fact]
    public void AdsShowByLevelOffsetTheUiAndStopOnceRemoved() {
        Start("LastAssembledType=2 Tutorial0=1");
        // A banner offset that is created and destroyed before play; Dispose still expects no
        // error in the log.
        UnityEngine.Object.Destroy(new GameObject("Gone").AddComponent<UIBannerOffset>().gameObject);
        // Level 2 with its tutorial pending: the banner is hidden and no ad shows.
        string said = Run("click Play", "wait 0.5");
        Assert.Contains("Ad hidden: banner", said);
        Assert.DoesNotContain("Ad shown", said);
        // During a tutorial the pause level button asks through the restart pop-up, hence
        // RestartYes; level 3 then shows a video and a banner, and the bottom bar rises by 100 to
        // clear it.
        said = Run("click Pause", "click PauseLevel3", "click RestartYes", "wait 0.5");
        Assert.Contains("Ad shown: video", said);
        Assert.Contains("Ad shown: banner", said);
        Assert.Equal(100, S.Find("BottomBar").transform.localPosition.y);
        Intro();
        // Removing ads hides the banner, saves AdsRemoved and lowers the bar again, and later
        // level switches show no ad.
        said = Run("click Pause", "click PauseRemoveAds", "click ConfirmRemoveAds");
        Assert.Contains("Ad hidden: banner", said);
        Assert.Equal(1, P("AdsRemoved"));
        Assert.Equal(0, S.Find("BottomBar").transform.localPosition.y);
        Assert.DoesNotContain("Ad shown", Run("wait 0.5", "click PauseLevel1", "click SwitchYes", "wait 0.5"));
    }

    [Fact]
    public void TheBackKeyClosesTheNewestScreen() {
        PlayLevel(3, "LastAssembledType=3");
        // The first Escape opens the pause menu.
        Run("key Escape");
        Assert.True(PauseController.Paused);
        // With the restart pop-up open, Escape closes only the pop-up and the game stays paused;
        // the next Escape resumes.
        Run("click Restart", "key Escape", "wait 0.4");
        Assert.False(On("RestartPopUp"));
        Assert.True(PauseController.Paused);
        Run("key Escape", "wait 0.5");
        Assert.False(PauseController.Paused || On("PauseMenu"));
    }

    [Fact]
    public void TheMusicFadesIn() {
        Start();
        // The music starts near silence, is about half loud at 1.4 s and full by 3.4 s.
        Assert.InRange(S.MusicSource.volume, 0, 0.05f);
        Run("wait 1.4");
        Assert.Equal(0.5f, S.MusicSource.volume, 0.03f);
        Run("wait 2");
        Assert.Equal(1, S.MusicSource.volume);
    }

    [Fact]
    public void TheFpsTextFollowsTheFrameTime() {
        Start("LastAssembledType=3");
        Run("click Play");
        // The label shows the frame time in milliseconds and the rate 1000 divided by it: 2 ms
        // gives 500 fps and 20 ms gives 50.
        Assert.Equal("2.0 ms (500 fps)", Text("FPS"));
        Run("wait 3");
        Assert.Equal("20.0 ms (50 fps)", Text("FPS"));
    }

    [Fact]
    public void PoolHandsOutItsObjectsAndRefillsADestroyedOne() {
        // A reset with no Start, so the pool runs alone in an empty scene.
        Engine.Reset();
        Pool pool = new GameObject("Pool").AddComponent<Pool>();
        pool.CreatePool(new GameObject("Bullet"), 2);
        GameObject a = pool.GetObject(), b = pool.GetObject();
        Assert.True(a.activeSelf && b.activeSelf && a != b);
        // A pool of two returns null on a third request rather than growing.
        Assert.True(pool.GetObject() == null);
        UnityEngine.Object.Destroy(a);
        Commands.Frames(1);
        // Destroying a handed-out object refills the pool, but the first request after it still
        // returns null; the next returns a new clone that is not b.
        Assert.True(pool.GetObject() == null);
        GameObject c = pool.GetObject();
        Assert.True(c != null && c.activeSelf && c != b);
        Assert.Equal("Bullet(Clone)", c.name);
    }
}
