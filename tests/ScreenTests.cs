/*
 * Checks what Mission1's screens show and how they hold play: the pause menu, restart and quit,
 * the HUD icons, the console, timed effects, sprites that face the squad and the pixel filter that
 * scales with screen width. Each test starts a fresh scene and reads results from object state or
 * the printed screen text.
 */
using System.IO;
using System.Linq;
using Combat;
using Dungeon;
using TMPro;
using Ui;
using UnityEngine;
using Xunit;
using static Play;

public class ScreenTests
{
    [Fact]
    public void MenuHoldsWalkingUntilContinue()
    {
        Mission();
        Assert.Contains("[Continue]", Lines("click Menu"));
        Lines("W");
        Assert.Equal(new Vector2Int(1, 0), Walker.Coords);
        Lines("click Continue", "W");
        Assert.Equal(new Vector2Int(1, 1), Walker.Coords);
    }

    [Fact]
    public void MenuRestartReloadsMissionAndQuitEnds()
    {
        Mission();
        var first = Game;
        Lines("W", "click Menu", "click Restart");
        Assert.NotSame(first, Game);
        Assert.Equal(new Vector2Int(1, 0), Walker.Coords);
        Assert.False(GameMenuScreen.MenuActive);
        var restarted = Game;
        // Run stops reading at Quit, so the later Restart is never handled and the same
        // GameManager remains.
        Engine.Run(new StringReader("click Menu\nclick Quit\nclick Restart\n"));
        Assert.Same(restarted, Game);
    }

    [Fact]
    public void HudShowsStateHpAndSpecials()
    {
        Start("Mission1");
        Lines("");
        Assert.Equal("0", Named<TextMeshProUGUI>("Icon1Count").text);
        Assert.Equal("2/3", Named<TextMeshProUGUI>("Icon2Count").text);
        Assert.DoesNotContain(Object.FindObjectsOfType<TextMeshProUGUI>(), t => t.name == "Icon4Count");
        // Hp 32 moves the slider to 0.5, which puts full health at 64.
        Soldier("Hayes").Hp = 32;
        Assert.Equal(0.5f, Named<PlayerIcon>("Icon2").hpSlider.value);
        Assert.Contains("[Status] COMBAT!", Lines("click OK", "click OK", "click OK", "W", "W", "click OK", "click OK", "W"));
        Assert.Contains("[Status] Danger close...", Play.Fight());
    }

    [Fact]
    public void ConsoleKeepsTheLastFourMessages()
    {
        Mission();
        Lines(ToContact);
        Lines("Alpha3", "Alpha3", "Alpha3");
        string console = Named<TextMeshProUGUI>("Console").text;
        // The three shots write more than four messages, yet only the last four remain, beginning
        // with the turn start.
        Assert.Equal(4, console.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.StartsWith("Turn 1 started.", console);
    }

    [Fact]
    public void EffectsHideAfterTheirTimeAndDelayedSoundsWait()
    {
        Mission();
        var airstrike = Soldier("Dreadford").airstrikeEffect;
        airstrike.SetActive(true);
        // The airstrike sound plays one frame after the effect is shown, and the effect hides one
        // frame after that.
        Assert.DoesNotContain("(sound airstrike)", Lines(""));
        Assert.Contains("(sound airstrike)", Lines(""));
        Assert.True(airstrike.activeSelf);
        Lines("");
        Assert.False(airstrike.activeSelf);
    }

    [Fact]
    public void SpritesAndCongsFaceTheWalker()
    {
        Mission();
        Lines(ToContact);
        Lines("E");
        var faces = Object.FindObjectsOfType<Billboarder>().Select(b => b.transform)
            .Concat(Object.FindObjectsOfType<CongVisual>().Select(c => c.transform)).ToList();
        Assert.NotEmpty(faces);
        foreach (var t in faces)
        {
            var to = Walker.transform.position - t.position;
            var forward = t.rotation * new Vector3(0, 0, 1);
            // Compares unit vectors, so the check holds however far each sprite is from the squad.
            Assert.True((to * (1 / to.magnitude) - forward).magnitude < 0.05f);
        }
    }

    [Theory]
    [InlineData(400, 0)]
    [InlineData(1280, 1)]
    [InlineData(1920, 2)]
    [InlineData(1921, 3)]
    public void PixelationFollowsTheScreenWidth(int width, int downSamples)
    {
        Start("Mission1");
        Lines("");
        Screen.SetResolution(width, 720, false);
        Lines("");
        Assert.Equal(downSamples, Named<PixelArtFilter>("Eyes").downSamples);
        // Image width is the screen width shifted right by the down-sample count. For example,
        // 1280 >> 1 = 640 and 1921 >> 3 = 240.
        Assert.Equal(width >> downSamples, Engine.LastImage.imageWidth);
    }
}
