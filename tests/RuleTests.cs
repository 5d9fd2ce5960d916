/*
 * Checks single game rules apart from the full sessions: TimeClock counting, PlayerInfo saving and
 * loading through PlayerPrefs, unlocking by progress, which runs of bricks clear, when a shot is
 * refused, how the game-over message and the gold award are chosen, and the row timing and mode of
 * each level. Tests that need a scene use GameTest's Start and At. The first two build their
 * objects directly on the prefs that GameTest's constructor has emptied.
 */
using System.Linq;
using System.Reflection;
using BrickGame;
using UnityEngine;
using Xunit;

public class RuleTests : GameTest
{
    [Fact]
    public void TimeClockRollsOverAndTheCountdownStopsAtZero()
    {
        var clock = new TimeClock(2);
        // 3661 ticks are 1 h 1 min 1 s, and the countdown ends at 0 rather than going below it.
        for (int i = 0; i < 3661; i++)
            clock.OneSecond();
        Assert.Equal("1:1:1", clock.TimeInfo());
        Assert.Equal(3661, clock.TotalTime());
        Assert.Equal(0, clock.countdown);
    }

    [Fact]
    public void PlayerInfoReadsBackWhatItSaves()
    {
        var info = new PlayerInfo();
        // On emptied prefs, Load gives the defaults: Chinese, level 0 unlocked and every other
        // level locked.
        info.Load();
        Assert.True(info.isChinese);
        Assert.False(info.levelDatas[0].lockOn);
        Assert.All(info.levelDatas.Skip(1), level => Assert.True(level.lockOn));
        info.isChinese = false;
        info.gold = 321;
        info.levelDatas[2].lockOn = false;
        info.levelDatas[2].bestScore = 40;
        info.levelDatas[2].maxRealLevel = 7;
        info.levelDatas[2].maxTimeCount = 99;
        info.Save();
        var loaded = new PlayerInfo();
        loaded.Load();
        Assert.False(loaded.isChinese);
        Assert.Equal(321, loaded.gold);
        Assert.False(loaded.levelDatas[2].lockOn);
        Assert.True(loaded.levelDatas[1].lockOn);
        Assert.Equal((40, 7, 99), (loaded.levelDatas[2].bestScore, loaded.levelDatas[2].maxRealLevel, loaded.levelDatas[2].maxTimeCount));
    }

    [Fact]
    public void ALockedLevelOpensToClicksWhenTheLevelBeforeReachesNine()
    {
        // Level 0 at real level 9 opens level 1 to clicks, still priced at 300. Level 1 at 8 is
        // one short, so level 2 stays greyed.
        Start(("maxRealLevel0", 9), ("maxRealLevel1", 8));
        var screen = Run("press LevelSelect", "show");
        Assert.Contains("[LevelSet 0]\n    cost: L  9", screen);
        Assert.Contains("[LevelSet 1]\n    cost: $  300", screen);
        Assert.Contains("[LevelSet 2] greyed", screen);
    }

    [Fact]
    public void ClearingNeedsThreeUnmaskedBricksAndFreesItsNeighbours()
    {
        Start();
        Run("press LevelSelect", "press LevelSet 0", "wait 0.1");
        var bottom = new[] { BrickType.purple, BrickType.yellow, BrickType.blue, BrickType.blue, BrickType.blue, BrickType.green };
        var top = new[] { BrickType.red, BrickType.red, BrickType.red, BrickType.green, BrickType.green, BrickType.yellow };
        for (int x = 0; x < Host.width; x++)
        {
            At(x, 0).brickType = bottom[x];
            At(x, 9).brickType = top[x];
        }
        // The masks at (1, 9) and (1, 0) and the unmovable brick at (5, 0) test what blocks a
        // clear and what a clear frees.
        At(1, 9).mask = true;
        At(1, 0).mask = true;
        At(5, 0).move = false;
        var grid = host.brickGrid;
        Assert.Null(grid.BrickSelected(new Vector2(5, 0)));
        // The greens at 3 and 4 are only two, short of the 3 required. The masked red at (1, 9)
        // starts no clear, and from (0, 9) the mask at column 1 breaks the three reds, so nothing
        // is removed.
        Assert.Equal(0, grid.BrickRemove(At(3, 9).gameObject, BrickType.green, 3));
        Assert.Equal(0, grid.BrickRemove(At(1, 9).gameObject, BrickType.red, 3));
        Assert.Equal(0, grid.BrickRemove(At(0, 9).gameObject, BrickType.red, 3));
        Assert.True(At(0, 9) && At(1, 9) && At(2, 9) && At(3, 9) && At(4, 9));

        // The blues at 2, 3 and 4 make three and clear. Their neighbours change too: (1, 0) loses
        // its mask, and (5, 0) can move and be selected again.
        Assert.Equal(3, grid.BrickRemove(At(3, 0).gameObject, BrickType.blue, 3));
        Assert.Null(At(2, 0));
        Assert.Null(At(4, 0));
        Assert.False(At(1, 0).mask);
        Assert.True(At(5, 0).move);
        Assert.NotNull(grid.BrickSelected(new Vector2(5, 0)));
    }

    [Fact]
    public void NoShotWhenTheLandingCellIsTaken()
    {
        Start();
        Run("press LevelSelect", "press LevelSet 0", "wait 0.1");
        var brick = At(2, 9);
        // With column 2's landing cell (2, 1) taken by the brick moved there, OpposingPoint
        // returns the brick's own cell and Shot refuses, so the brick stays on the top stack.
        At(3, 9).GetComponent<Rigidbody2D>().MovePosition(new Vector2(2, 1));
        Assert.Equal(new Vector2(2, 9), brick.OpposingPoint());
        Assert.False(brick.Shot());
        Assert.True(brick.upSide);
    }

    [Theory]
    [InlineData(1, 0, 0, "Best Time!")]
    [InlineData(0, 0, 0, "Best Level!")]
    [InlineData(0, 1, 0, "Best Score!")]
    [InlineData(0, 1, 11, "Keep trying...")]
    public void OverNamesTheRecordThatWasBeaten(float extraSeconds, int levelRecord, int scoreRecord, string message)
    {
        // PlayAndClearSeven scores 11, and leaving ends the game. Time is checked first, then real
        // level, then score. One extra second beats the zero time record even though the level
        // record is also beaten. A level record of 1 is not beaten, so the score decides. A score
        // record of 11 is only equalled, which gives Keep trying.
        Start(("maxRealLevel0", levelRecord), ("bestScore0", scoreRecord));
        PlayAndClearSeven();
        Run($"wait {extraSeconds}", "press Pause", "press BackToManu");
        Assert.Equal(message, host.canvasManager.finalResult.text);
    }

    [Fact]
    public void TheGoldAwardGrowsWithLevelAndRealLevel()
    {
        Start(("lockOn2", -1));
        Run("press LevelSelect", "press LevelSet 2", "wait 0.1");
        // The goal is written straight into GameManager's private field as 500; for level 2 the
        // award comes to 500 × 14 / 100 = 70 in integer arithmetic.
        typeof(GameManager).GetField("goal", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(host.gameManager, 500);
        Assert.Equal(500 * 14 / 100, host.gameManager.AwardGold());
    }

    [Theory]
    [InlineData(0, "11", GameMode.easy)]
    [InlineData(1, "8", GameMode.easy)]
    [InlineData(2, "5", GameMode.easy)]
    [InlineData(3, "11", GameMode.normal)]
    [InlineData(8, "5", GameMode.hard)]
    public void TheLevelSetsSecondsBetweenRowsAndColours(int level, string countdownAfterOneSecond, GameMode mode)
    {
        // lockOn set to -1 unlocks the level under test. After one second nextWave shows 11, 8 and
        // 5 for levels 0, 1 and 2, 11 again for level 3 and 5 for level 8, while the mode goes
        // from easy to normal to hard.
        Start(("lockOn" + level, -1));
        Run("press LevelSelect", "press LevelSet " + level, "wait 1");
        Assert.Equal(countdownAfterOneSecond, host.canvasManager.nextWave.text);
        Assert.Equal(mode, host.brickGrid.gameMode);
    }
}
