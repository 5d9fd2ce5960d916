/*
 * Drives the whole game end to end. Each test starts a Host on saved prefs and feeds it text
 * commands such as a button press, a click or touch on a cell, a mouse move, a wait of some
 * seconds, or a screen dump. It then checks screen titles, UI texts, sounds and the bricks that
 * physics finds at grid cells. GameTest holds the shared steps: its constructor wipes PlayerPrefs
 * and seeds Random, and Start writes the wanted prefs and builds the host, so Start must come
 * before any helper that touches host. At turns a cell into the Brick there, and PlayAndClearSeven
 * scripts a shot that clears a row so that a test can reach a state with points.
 */
using System.Linq;
using System.Reflection;
using BrickGame;
using Hellmade.Sound;
using UnityEngine;
using Xunit;

// The engine stand-in holds one scene per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the start's scene on emptied PlayerPrefs and drives it with the start's commands.
/// </summary>
public class GameTest
{
    /// <summary>
    /// Set only by Start, and rebuilt by hand in QuitSavesProgressForTheNextRun, so every helper
    /// below needs Start to have run first.
    /// </summary>
    protected Host host;

    protected GameTest()
    {
        // xUnit builds a fresh instance for each test, so this runs before every one of them.
        // Prefs saved by an earlier test, such as the Quit test, are gone, and the fixed seed
        // makes Random's draws repeat the same way on every run.
        PlayerPrefs.DeleteAll();
        Random.InitState(1);
    }

    /// <summary>
    /// Saves the given prefs, as an earlier run would have, then starts the game.
    /// </summary>
    protected void Start(params (string key, int value)[] prefs)
    {
        foreach (var (key, value) in prefs)
            PlayerPrefs.SetInt(key, value);
        // Written before the host is built because the game reads them while starting:
        // StartLoadsPrefsBuildsWallsAndPlaysMusic sees gold 500 with no command in between.
        PlayerPrefs.Save();
        host = new Host();
    }

    protected string Run(params string[] lines)
    {
        // Each line goes to host.Run in order and the outputs are joined into one string for the
        // asserts to search; a closing "show" adds the screen dump.
        return string.Concat(lines.Select(host.Run));
    }

    protected bool Seen(string screen)
    {
        // Screens are told apart by the "== name ==" marker in host.Show's output, for example "==
        // game over ==".
        return host.Show().Contains("== " + screen + " ==");
    }

    protected static Brick At(int x, int y)
    {
        // An empty cell gives null through the ?., and so does a collider without a Brick, such as
        // a wall's. Callers use the result as a bool or compare it with Assert.Same.
        return Physics2D.OverlapPoint(new Vector2(x, y))?.GetComponent<Brick>();
    }

    protected Audio Sound(string clipField)
    {
        // Reads GameManager's private AudioClip field by name, for example "bgmAudio" or
        // "coinAudio", and asks EazySoundManager for the Audio it keeps for that clip, so that
        // IsPlaying can be checked.
        var clip = typeof(GameManager).GetField(clipField, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.gameManager);
        return EazySoundManager.GetAudio((AudioClip)clip);
    }

    /// <summary>
    /// Level 0 with a red bottom row, and a red top brick in column 2 shot onto it: 7 bricks clear.
    /// The commands given run between the shot and the wait.
    /// </summary>
    protected void PlayAndClearSeven(params string[] afterShot)
    {
        // The 0.1 s wait lets level 0 put out its first bottom and top rows, which the loop below
        // recolours.
        Run("press LevelSelect", "press LevelSet 0", "wait 0.1");
        for (int x = 0; x < Host.width; x++)
        {
            // The whole bottom row becomes red, and so does column 2 of the top row. With the shot
            // brick that makes the seven red bricks of the summary.
            At(x, 0).brickType = BrickType.red;
            At(x, Host.height - 1).brickType = x == 2 ? BrickType.red : BrickType.yellow;
        }
        // The first click picks up the top brick of column 2. The second, on the cell below, lets
        // it go, and the brick is shot down onto the bottom stack, landing at (2, 1) as
        // ATouchClicksAsTheMouseDoes checks.
        Run("click 2 9", "click 2 8");
        // Commands given here act while the shot may still be under way, before the last wait lets
        // the clear finish.
        Run(afterShot);
        Run("wait 0.1");
    }
}

public class JobTests : GameTest
{
    [Fact]
    public void StartLoadsPrefsBuildsWallsAndPlaysMusic()
    {
        // A stored -1 reads as false for these flags: isChinese -1 gives English texts, and
        // lockOn3 -1 shows LevelSet 3 unlocked at "L  0".
        Start(("gold", 500), ("isChinese", -1), ("lockOn3", -1));
        Assert.True(Seen("start"));
        Assert.Equal("Main Menu", host.canvasManager.languageInfos[0].infoText.text);
        Assert.Equal("500", host.canvasManager.gold[0].text);
        Assert.Contains("[LevelSet 3]\n    cost: L  0", Run("press LevelSelect", "show"));
        // Walls are checked at two corners outside the grid of cells, one below-left of it and one
        // above-right.
        Assert.True(Physics2D.OverlapPoint(new Vector2(-1, -1)).CompareTag("wall"));
        Assert.True(Physics2D.OverlapPoint(new Vector2(Host.width, Host.height)).CompareTag("wall"));
        Assert.True(Sound("bgmAudio").IsPlaying);
    }

    [Fact]
    public void LevelSelectShowsCostsAndGreysLockedLevels()
    {
        Start();
        var screen = Run("press LevelSelect", "show");
        Assert.Contains("gold: 0", screen);
        // "L" marks an unlocked level and shows the best real level reached there; RuleTests shows
        // L 9 once maxRealLevel0 is 9. "$" marks a locked level and shows its price.
        Assert.Contains("[LevelSet 0]\n    cost: L  0", screen);
        Assert.Contains("[LevelSet 3]\n    cost: $  600", screen);
        // The price is 150 + 150 × level, for example 300 for level 1 and 1350 for level 8. Levels
        // 3 and 6 are skipped because they are priced but not greyed, as LevelSet 3 at 600 shows
        // above.
        foreach (var level in new[] { 1, 2, 4, 5, 7, 8 })
            Assert.Contains($"[LevelSet {level}] greyed\n    cost: $  {150 + 150 * level}", screen);
        // Pressing a greyed button changes nothing and only prints this line.
        Assert.Equal("LevelSet 1 is greyed out\n", Run("press LevelSet 1"));
    }

    [Fact]
    public void UnlockSpendsGoldOnlyWhenThereIsEnough()
    {
        Start(("gold", 700));
        // 700 - 600 for LevelSet 3 leaves 100, and the game stays on the level select screen
        // instead of starting a level.
        Run("press LevelSelect", "press LevelSet 3");
        Assert.True(Seen("level select"));
        Assert.Equal("100", host.canvasManager.gold[0].text);
        Assert.Contains("[LevelSet 3]\n    cost: L  0", host.Show());
        Assert.True(Sound("coinAudio").IsPlaying);
        // LevelSet 6 costs 150 + 150 × 6 = 1050, more than the 100 left, so the gold stays and the
        // level remains locked.
        Run("press LevelSet 6");
        Assert.Equal("100", host.canvasManager.gold[0].text);
        Assert.Contains("[LevelSet 6]\n    cost: $  1050", host.Show());
    }

    [Fact]
    public void PlayingALevelBringsOneRowAtTopAndBottom()
    {
        Start();
        Run("press LevelSelect", "press LevelSet 0", "wait 0.1");
        Assert.True(Seen("game"));
        Assert.Equal("0", host.canvasManager.goal.text);
        Assert.Equal("0:0:0", host.canvasManager.totalTime.text);
        for (int x = 0; x < Host.width; x++)
        {
            // At the start only y = 0 and y = Host.height - 1 are filled; rows 1 and Host.height -
            // 2 stay empty.
            Assert.True(At(x, 0) && At(x, Host.height - 1));
            Assert.Null(At(x, 1));
            Assert.Null(At(x, Host.height - 2));
        }
    }

    [Fact]
    public void ClockTicksAndTheCountdownQueuesARow()
    {
        Start();
        // Level 0 shows 11 on nextWave after one second (see RuleTests), so a row is due every 12
        // s, and 12.1 s lets the first one in. It lands at the bottom, where y = 1 is now filled,
        // while the top stays one row deep.
        Run("press LevelSelect", "press LevelSet 0", "wait 12.1");
        Assert.Equal("0:0:12", host.canvasManager.totalTime.text);
        Assert.Equal("4", host.canvasManager.waveCount.text);
        Assert.Equal("1", host.canvasManager.realLevel.text);
        Assert.True(At(0, 1) && At(0, 0));
        Assert.Null(At(0, Host.height - 2));
    }

    [Fact]
    public void ASelectedBrickFollowsTheMouseAndTheArrowShowsItsLanding()
    {
        Start();
        Run("press LevelSelect", "press LevelSet 0", "wait 0.1");
        var brick = At(0, 9);
        // The selected brick follows the mouse to (3, 5). The arrow marks where it would land: on
        // the bottom stack at (3, 1), just above the row at y = 0.
        Run("click 0 9", "mouse 3 5");
        Assert.Same(brick, At(3, 5));
        Assert.Equal(BrickState.selected, brick.state);
        Assert.Contains("arrow at 3 1, pointing down", host.Show());
    }

    [Fact]
    public void AShotLandsOnTheOtherStackAndClearsItsColour()
    {
        Start();
        PlayAndClearSeven();
        Assert.Equal("11", host.canvasManager.goal.text);
        Assert.All(Enumerable.Range(0, Host.width), x => Assert.Null(At(x, 0)));
        Assert.Null(At(2, 1));
        Assert.Null(At(2, 9));
    }

    [Fact]
    public void AShotStopsAGlideBackStillUnderWay()
    {
        Start();
        Run("press LevelSelect", "press LevelSet 0", "wait 0.1", "click 2 9");
        var brick = At(2, 9);
        // A fast machine's frames, so that each glide takes many of them.
        void Frame(float y, bool click)
        {
            Input.mousePosition = new Vector2(2, y);
            Input.mouseButtonUp = click;
            Engine.Frame(0.0002f);
        }
        // Next to the bottom row there is no landing point: the brick glides back to the top.
        Frame(1, true);
        // At most 1000 frames of 0.0002 s each; the loop stops at the first frame that finds the
        // brick in standby.
        for (int i = 0; i < 1000 && brick.state != BrickState.standby; i++)
            Frame(1, false);
        Frame(1, false);
        // Clicking at the brick's current y, not at row 9, picks it up wherever the glide has left
        // it. The release at y = 5 then shoots it, and the 500 short frames let it land at (2, 1).
        Frame(brick.transform.position.y, true);
        Frame(5, true);
        for (int i = 0; i < 500; i++)
            Frame(5, false);
        Assert.Same(brick, At(2, 1));
    }

    [Fact]
    public void ATouchClicksAsTheMouseDoes()
    {
        Start();
        Run("press LevelSelect", "press LevelSet 0", "wait 0.1");
        var brick = At(2, 9);
        // Touches go through the same select-and-shoot path as clicks; upSide turns false once the
        // brick has landed on the bottom stack.
        Run("touch 2 9", "touch 2 8", "wait 0.1");
        Assert.Same(brick, At(2, 1));
        Assert.False(brick.upSide);
    }

    [Fact]
    public void AFullColumnAfterAMoveEndsTheGame()
    {
        Start();
        Run("press LevelSelect", "press LevelSet 0", "wait 100");
        // After 100 s of rows, the column chosen is one whose top brick can move and is not
        // masked, since only such a brick can be picked up.
        var x = Enumerable.Range(0, Host.width).First(i => At(i, 9).move && !At(i, 9).mask);
        // Two clicks on the same cell pick the brick up and let it go in place; after that move, a
        // full column ends the game.
        Run($"click {x} 9", $"click {x} 9", "wait 0.2");
        Assert.True(Seen("game over"));
        Assert.Equal("Best Time!", host.canvasManager.finalResult.text);
        // 0:1:40 is the 100 s waited. With no earlier record this counts as Best Time!, and the
        // score screen then lists real level 2 and score 0 for level 0.
        Assert.Equal("0:1:40", host.canvasManager.finalTime.text);
        Assert.Contains("level 0\n    real level: 2\n    score: 0\n    time: 0:1:40", Run("press BackToManu", "press Score", "show"));
    }

    [Fact]
    public void PauseStopsClockAndRowsPlayResumesRestartBeginsAfresh()
    {
        Start();
        Run("press LevelSelect", "press LevelSet 0", "wait 2", "press Pause", "wait 20");
        Assert.True(Seen("pause"));
        // The clock stayed at 2 s and no bottom row came in during the 20 s paused, though level 0
        // is due a row every 12 s.
        Assert.Equal("0:0:2", host.canvasManager.totalTime.text);
        Assert.Null(At(0, 1));
        Run("press Play", "wait 1");
        Assert.True(Seen("game"));
        Assert.Equal("0:0:3", host.canvasManager.totalTime.text);
        // Pause and Play between the shot and its landing do not lose the clear: the goal still
        // reaches 11.
        PlayAndClearSeven("press Pause", "press Play");
        Assert.Equal("11", host.canvasManager.goal.text);
        Run("press Pause", "press ReStart", "wait 0.1");
        Assert.True(Seen("game"));
        Assert.Equal("0", host.canvasManager.goal.text);
        Assert.Equal("0:0:0", host.canvasManager.totalTime.text);
        // Restart rebuilds level 0 from nothing: goal and clock reset, and the bottom row is back
        // after the 0.1 s wait.
        Assert.True(At(0, 0) && At(2, 0));
    }

    [Fact]
    public void BackToMenuEndsAGameWithPointsFirst()
    {
        Start();
        // With no points scored, leaving from pause goes straight to the start screen.
        Run("press LevelSelect", "press LevelSet 0", "press Pause", "press BackToManu");
        Assert.True(Seen("start"));
        PlayAndClearSeven();
        Run("press Pause", "press BackToManu");
        Assert.True(Seen("game over"));
        // With points, leaving shows game over with an award of 1 gold, which the start screen's
        // gold then includes.
        Assert.Equal("1", host.canvasManager.awardGold.text);
        Run("press BackToManu");
        Assert.True(Seen("start"));
        Assert.Equal("1", host.canvasManager.gold[0].text);
    }

    [Fact]
    public void RuleTipOpensFromPauseAndGoesBack()
    {
        Start();
        Run("press LevelSelect", "press LevelSet 0", "press Pause", "press RuleTip");
        Assert.True(Seen("rule tip"));
        Run("press BackToPause");
        Assert.True(Seen("pause"));
    }

    [Fact]
    public void SettingAboutAndScoreOpen()
    {
        // 3725 s prints as 1:2:5 (3600 + 2 × 60 + 5). The prefs keys end with the level number, 4
        // here.
        Start(("bestScore4", 42), ("maxRealLevel4", 5), ("maxTimeCount4", 3725));
        Run("press Setting");
        Assert.True(Seen("setting"));
        Run("press BackToManu", "press About");
        Assert.True(Seen("about"));
        Assert.Contains("level 4\n    real level: 5\n    score: 42\n    time: 1:2:5", Run("press BackToManu", "press Score", "show"));
    }

    [Fact]
    public void LanguageSwitchesEveryText()
    {
        Start();
        Run("press Setting", "press LanguageTrans");
        // A fresh start is Chinese, since PlayerInfo loads isChinese true on empty prefs, so one
        // press switches to English and the button then offers 中文.
        Assert.Equal("中文", host.canvasManager.languageButton.text);
        Assert.All(host.canvasManager.languageInfos, info => Assert.Equal(info.english, info.infoText.text));
        Run("press LanguageTrans");
        Assert.Equal("English", host.canvasManager.languageButton.text);
        Assert.All(host.canvasManager.languageInfos, info => Assert.Equal(info.chinese, info.infoText.text));
    }

    [Fact]
    public void SoundSwitchTogglesVolumeAndSprites()
    {
        Start();
        // Set to 1 first, so that the second press shows the sound coming back at 0.5 rather than
        // at the earlier volume.
        EazySoundManager.GlobalVolume = 1;
        Run("press Setting", "press SoundSwitch");
        Assert.Equal(0, EazySoundManager.GlobalVolume);
        Assert.All(host.canvasManager.sound, button => Assert.Equal("soundOff", button.image.sprite.name));
        Run("press SoundSwitch");
        Assert.Equal(0.5f, EazySoundManager.GlobalVolume);
        Assert.All(host.canvasManager.sound, button => Assert.Equal("soundOn", button.image.sprite.name));
    }

    [Fact]
    public void QuitSavesProgressForTheNextRun()
    {
        Start(("gold", 700));
        // LevelSet 3 is unlocked (700 - 600 leaves 100) and the language is switched to English
        // before Quit. The second Host is built without clearing prefs, so it starts from what
        // Quit saved.
        Run("press LevelSelect", "press LevelSet 3", "press BackToManu", "press Setting", "press LanguageTrans", "press BackToManu", "press Quit");
        Assert.True(Application.quitRequested);
        host = new Host();
        Assert.Equal("Main Menu", host.canvasManager.languageInfos[0].infoText.text);
        Assert.Equal("100", host.canvasManager.gold[0].text);
        Assert.Contains("[LevelSet 3]\n    cost: L  0", Run("press LevelSelect", "show"));
    }

    [Fact]
    public void BlueLightFlickersForFiveSecondsThenKeepsItsLastValue()
    {
        Start();
        Run("wait 0.1");
        // Within 0.1 s the flicker has already moved the intensity away from 1. After 5 more
        // seconds its component is gone and the value stays where the flicker left it.
        Assert.NotEqual(1, host.blueLight.intensity);
        Run("wait 5");
        Assert.Null(host.blueLight.GetComponent<BlueLightFlicker>());
        var last = host.blueLight.intensity;
        Run("wait 1");
        Assert.Equal(last, host.blueLight.intensity);
    }

    [Fact]
    public void RedLightChangesAtItsTimersRate()
    {
        Start();
        Run("wait 0.1");
        var first = host.redLight.intensity;
        Assert.NotEqual(1, first);
        // Still the same value 0.04 s later but changed 0.06 s after that, so the value holds
        // between the steps of its timer.
        Run("wait 0.04");
        Assert.Equal(first, host.redLight.intensity);
        Run("wait 0.06");
        Assert.NotEqual(first, host.redLight.intensity);
    }
}
