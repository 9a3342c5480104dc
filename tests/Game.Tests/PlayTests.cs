/*
 * Checks single-player play mode by mode. Most Facts call Unlock, then Start, then StartGame,
 * which places the clock and starts play, before scoring with Hit and advancing simulated time to
 * reach the timers and game over. Without Unlock, the first play runs the tutorial, as the second
 * Fact shows. The assertions read both the printed screen and fields such as ScoreText and
 * nextDigit, so Hit is only meaningful while a game is running. Mode indices are the number of
 * swipes on mode selection.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Job 4: the single-player game in each mode, and the rules it rests on.</summary>
public class PlayTests : PlayTest
{
    /// <summary>
    /// Mode 4 is missing from this list because it ends after ten numbers rather than on a timer;
    /// it has its own Fact below.
    /// </summary>
    [Theory]
    [InlineData(0, "TIK TOK MINUTE")]
    [InlineData(1, "PICK KWIK")]
    [InlineData(2, "DEFUSE RUN")]
    [InlineData(3, "FOUR GO")]
    [InlineData(5, "KRAZY KLOK")]
    public void EachModeScoresThenEndsWithScoreAndBest(int mode, string name)
    {
        Unlock();
        Start();
        StartGame(mode);
        Assert.Contains(name, Screen());
        Hit();
        Hit();
        // Hit reads nextDigit before walking, so each call scores exactly one point.
        Assert.Equal("2", Game.ScoreText.text);
        // Seventy seconds outlasts each listed mode's timer; BEST stays 25 because Unlock stored
        // 25 and 2 is lower.
        string over = Run("wait 70", "show");
        Assert.Contains("[GameOverPanel] GO PREMIUM FOR YOUR RUN'S DETAILS | PLAY AGAIN | SCORE | 2 | BEST 25 | HOME", over);
        Assert.Contains("[analytics] design SinglePlayer:", over);
    }

    [Fact]
    public void FirstPlayRunsTheTutorialThenTheCountdown()
    {
        // No Unlock here, so with no saved best the first placement leads into the tutorial.
        PlaceClock(0);
        string start = Run("walk 6", "show");
        Assert.Contains("[TapButton] START", start);
        Assert.Contains("Look at the clock center and rush to clock point | OK", Run("tap TapButton", "wait 1", "show"));
        Run("tap OkButton");
        // Hit's output and the screen are joined, so the second instruction may appear in either.
        Assert.Contains("New number will be shown at the clock center. Rush to clock point | OK", Hit() + Screen());
        Run("tap OkButton");
        Hit();
        Assert.Contains("GAME STARTS IN 3", Screen());
        // After 3.5 s the countdown is over and the minute timer shows 58 or 59.
        Assert.Matches(@"\] 5[89]:\d\d \| TIK TOK MINUTE", Run("wait 3.5", "show"));
        // The two tutorial points count, so 2 is both the score and the first best.
        Assert.Contains("SCORE | 2 | BEST 2", Run("wait 61", "show"));
    }

    [Fact]
    public void AWrongTileScoresNothingAndPlayAgainAndHomeWork()
    {
        Unlock();
        Start();
        StartGame(0);
        // Takes the lowest tile from 1 to 12 that is neither the target nor tile 6, where the
        // player stands, so the walk is a miss.
        string wrong = Enumerable.Range(1, 12).Select(i => i.ToString()).First(d => d != Game.nextDigit && d != "6");
        Run("walk " + wrong);
        Assert.Equal("0", Game.ScoreText.text);
        Hit();
        Assert.Equal("1", Game.ScoreText.text);
        Run("wait 61");
        string again = Run("tap PlayAgain", "wait 1", "show");
        Assert.Contains("[ads] interstitial showing", again);
        Assert.Contains("[InstructionUI] Go to the highlighted point | OK", again);
        // Walking to 12 and back to 6 steps off the start point and onto it again before the tap.
        Run("tap OkButton", "walk 12", "walk 6", "tap TapButton", "wait 4");
        Assert.True(Game.isPlaying);
        Run("wait 61", "tap GameOverHomeButton", "wait 1");
        Assert.Contains("[HomePanel]", Screen());
        // Going home must leave no arena reference.
        Assert.True(Game.gameArena == null);
    }

    [Fact]
    public void PickKwikScoresOnlyAfterThePickUp()
    {
        Unlock();
        Start();
        StartGame(1);
        // The target scores nothing until the number has been picked up at the center.
        Run("walk " + Game.nextDigit);
        Assert.Equal("0", Game.ScoreText.text);
        Assert.Contains("[PickUpObject] " + Game.nextDigit, Run("walk center", "show"));
        Run("walk " + Game.nextDigit);
        Assert.Equal("1", Game.ScoreText.text);
    }

    [Fact]
    public void DefuseRunAndFourGoEndWhenTheNumbersTimerRunsOut()
    {
        Unlock();
        Start();
        StartGame(2);
        // The number's timer starts at 04:, so the game is still on after 4 s and over after 5.
        Assert.Contains("ticking at " + Game.nextDigit + " 04:", Screen());
        Assert.DoesNotContain("[GameOverPanel]", Run("wait 4", "show"));
        Assert.Contains("[GameOverPanel]", Run("wait 1", "show"));

        Start();
        StartGame(3);
        // FOUR GO shows a 02: timer; after one hit, 3 s does not end the game but 4.5 s in total
        // does.
        Assert.Contains("[SinglePlayerGamePanel] 02:", Screen());
        Hit();
        Assert.DoesNotContain("[GameOverPanel]", Run("wait 3", "show"));
        Assert.Contains("[GameOverPanel]", Run("wait 1.5", "show"));
    }

    [Fact]
    public void RescueTimeEndsAfterTenNumbersAndKeepsTheShortestTime()
    {
        Unlock();
        Start();
        StartGame(4);
        // Nine hits leave the game running; the tenth ends it.
        for (int i = 0; i < 9; i++) Hit();
        Assert.DoesNotContain("[GameOverPanel]", Screen());
        Hit();
        var over = Regex.Match(Run("wait 1", "show"), @"DURATION \| (\d+)s \| BEST (\d+)s");
        Assert.True(over.Success);
        // Unlock stored 30 s, so a shorter run becomes the new best and DURATION equals BEST.
        Assert.Equal(over.Groups[1].Value, over.Groups[2].Value);
        // The stored best falls between 10 and 12 s, below Unlock's 30.
        Assert.InRange(FitnessHandler.instance.GetRestoreTimeDuration(), 10, 12);
    }

    [Fact]
    public void KrazyKlokNeverTurnsTheNextNumberUnderThePlayer()
    {
        Unlock();
        Start();
        StartGame(5);
        var activators = Game.gameArena.transform.GetChild(0).Find("Activators");
        string start = string.Join(",", activators.Cast<Transform>().Select(t => t.name));
        for (int i = 0; i < 15; i++)
        {
            // The slot is read before each hit; half a second later the new number must sit in a
            // different slot.
            int slot = activators.Find(Game.nextDigit).GetSiblingIndex();
            Hit();
            Run("wait 0.5");
            Assert.NotEqual(slot, activators.Find(Game.nextDigit).GetSiblingIndex());
        }
        Assert.Equal("15", Game.ScoreText.text);
        // The activator names in sibling order must differ from the start, showing the clock was
        // reshuffled.
        Assert.NotEqual(start, string.Join(",", activators.Cast<Transform>().Select(t => t.name)));
    }

    [Fact]
    public void RedoDetectionFindsTheFloorAgain()
    {
        Run("tap ContinueButton", "wait 3", "tap StartButton", "wait 1", "tap PlayButton", "wait 1", "tap OkButton", "wait 2", "tap OkButton");
        Run("tap RedoDetectionButton");
        Camera.main.transform.position = new Vector3(30, 0, 30); // games later, the player has run far from the start
        Assert.Contains("[InstructionUI] DETECTING GROUND | Point at the ground to find the surface", Screen());
        Assert.Contains("Drag to move the area", Run("wait 3", "show"));
        Run("tap OkButton", "drag 700 1000", "tap PlaceButton", "wait 3");
        // The placed arena follows the moved camera and the drag rather than staying at the
        // origin.
        Assert.True(Game.gameArena.transform.position.x > 0.1f);
    }
}
