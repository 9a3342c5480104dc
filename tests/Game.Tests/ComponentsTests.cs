/*
 * Drives one long session through the splash screen, settings, a single-player game, game over and
 * the join search. After each stretch of simulated time it checks that an animated object's
 * position, scale, size, rotation, text or particle state has moved off its resting value. Every
 * lookup reads the live scene, so each check must come after the taps that open the panel holding
 * that object.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 18: the small animation components, the DOTween samples and the FPS readout, where the scene holds them.</summary>
public class ComponentsTests : PlayTest
{
    /// <summary>
    /// Only active objects are found, so a name is usable only while its panel is open.
    /// </summary>
    static Transform Find(string name) => Engine.FindActive(name).transform;

    [Fact]
    public void EachSmallComponentRunsWhereTheSceneHoldsIt()
    {
        // Unlock writes the saved bests before Start rebuilds the scene, so the fresh scene reads
        // them.
        Unlock();
        Start();
        // The readout is checked before any wait: 1000 / 60 ≈ 16.7, so both figures describe the
        // same frame time.
        Assert.Contains("16.7 ms (60 fps)", Screen());
        // Vector3 is a struct, so this copies the position before the 3.2-second wait and the
        // later comparison shows movement during it.
        Vector3 cube = Find("CubeA").position;
        Run("tap ContinueButton", "wait 3.2");
        Assert.NotEqual(cube, Find("CubeA").position);
        Assert.NotEqual(Vector3.one, Find("SequenceCube").localScale);
        // The wide range accepts any width the ripple may have reached, without pinning the exact
        // frame.
        Assert.InRange(((RectTransform)Find("StartRipple").GetChild(0)).sizeDelta.x, 101, 575);

        Run("tap SettingsButton", "wait 1", "tap BuyPremiumButton", "wait 1");
        Assert.True(((RectTransform)Find("DarkGreen")).anchoredPosition.x < -50);
        Run("tap PurchaseButton");
        Assert.True(Engine.FindActive("LoadingPanel") != null);
        Assert.NotEqual(new Vector2(0, 100), ((RectTransform)Find("Mover")).anchoredPosition);
        Run("wait 1", "tap ClosePremiumButton", "wait 1", "tap CloseSettingsButton", "wait 1");

        Run("tap StartButton", "wait 1", "tap PlayButton", "wait 1", "tap OkButton", "wait 2");
        // Compared to three decimal places, the mask must have settled at 1.6 by the end of the
        // two-second wait.
        Assert.Equal(1.6f, Game.bluePrint.transform.GetChild(0).Find("Mask").localScale.x, 3);
        Run("tap OkButton", "tap PlaceButton", "wait 3", "tap OkButton");
        Transform arena = Game.gameArena.transform;
        Run("walk 6", "wait 3");
        // The > 1 bounds accept whatever angle each decoration has turned through in three
        // seconds.
        Assert.True(arena.Find("Next").Find("DialAnimation").localRotation.eulerAngles.z > 1);
        Assert.True(arena.Find("StaticGameObjects").Find("OuterDots").localRotation.eulerAngles.y > 1);
        Assert.True(arena.Find("StaticGameObjects").Find("Confetti").GetComponent<ParticleSystem>().isPaused);
        Assert.NotEqual(Quaternion.identity.eulerAngles, arena.Find("StaticGameObjects").Find("Billboard").rotation.eulerAngles);
        Transform clock = arena.GetChild(0);
        Assert.InRange(clock.Find("Arrows").Find("6").GetChild(0).localPosition.y, 1.01f, 1.99f);
        Assert.InRange(clock.Find("Activators").Find("6").Find("Animation").GetChild(0).GetChild(0).localScale.x, 1.01f, 2f);
        Assert.InRange(clock.Find("Activators").Find("3").Find("Layer4").localScale.x, 0.5f, 0.99f);
        Assert.InRange(clock.Find("Ripples").childCount, 1, 3);
        Assert.NotEqual(Vector3.one, Find("InstructionText").localScale);

        Run("tap TapButton", "wait 4");
        var digit = arena.Find("Next").Find("GoToDigit");
        // The shadow must carry the same text as the digit, so it has to follow each new number.
        Assert.Equal(digit.GetComponent<TextMeshPro>().text, digit.Find("Shadow").GetComponent<TextMeshPro>().text);

        // The 61-second wait outlasts the one-minute game, so the game-over home button exists.
        Run("wait 61", "tap GameOverHomeButton", "wait 1", "swipe left", "tap StartButton", "wait 1", "tap JoinGameButton", "wait 1");
        string dots = Find("SearchingText").GetComponent<TextMeshProUGUI>().text;
        // The text is read twice, 0.3 s apart, to see the searching dots change.
        Run("wait 0.3");
        Assert.NotEqual(dots, Find("SearchingText").GetComponent<TextMeshProUGUI>().text);
    }
}
