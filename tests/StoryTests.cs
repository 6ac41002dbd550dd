/*
 * Plays the story scenes: the intro, the Mission1 briefing and its radio triggers up to the
 * finish, the outro and the credits. The tests search the printed screen text for given messages
 * and their order. They read soldier special-action counts and scene objects to confirm each
 * trigger's effect. Seed 2 sets the random state for the long mission run.
 */
using System.Linq;
using Dungeon;
using UnityEngine;
using Xunit;
using static Play;

public class StoryTests
{
    [Fact]
    public void IntroPlaysThroughAndLoadsMission1()
    {
        Start("Intro");
        // Thirty-six empty frames let the intro finish and load Mission1, which creates the
        // GameManager.
        string screen = Lines(Repeat("", 36));
        Assert.Contains("[Subtitle]", screen);
        Assert.Contains("[TypeWriter] Vietnam, 1967\n    Vietcong tunnels", screen);
        Assert.True(screen.IndexOf("[Comrade] Don't worry, comrade.") < screen.IndexOf("[Comrade] American airplanes"));
        Assert.True(screen.IndexOf("[Screen2]") < screen.IndexOf("[Screen3]"));
        Assert.NotNull(Game);
    }

    [Fact]
    public void EscapeOrClickSkipsEachIntroStep()
    {
        Start("Intro");
        // Escape and a bare click both skip an intro step, so far fewer frames reach Mission1.
        Lines("", "", "Escape", "click", "Escape", "Escape", "click", "Escape");
        Assert.NotNull(Game);
    }

    [Fact]
    public void BriefingRadiosThreeMessagesThenFreesTheSquad()
    {
        Start("Mission1");
        string screen = Lines("");
        Assert.Contains("[Console] Objective: Find crashed helicopter and recover c4.", screen);
        Assert.Contains("[Header] Radio communication", screen);
        Assert.Contains("[Message] Dreadford: Brothel Six, this is Gigolo one.", screen);
        screen = Lines("click OK", "click OK");
        Assert.Contains("[Message] Brothel six: Roger. Can you finish the mission? Over.", screen);
        Assert.Contains("[Message] Dreadford: The bomb was in the chopper.", screen);
        // The state stays Special until the third OK closes the last message.
        Assert.Equal(GameManager.GameState.Special, Game.State);
        Lines("click OK");
        Assert.Equal(GameManager.GameState.Free, Game.State);
    }

    [Fact]
    public void RadioFallsToAnotherSoldierWhenDreadfordIsDown()
    {
        Mission();
        // With Dreadford at zero hp, Ortiz speaks the radio message instead.
        Soldier("Dreadford").Hp = 0;
        string screen = Lines("W", "W");
        Assert.Contains("[Message] Ortiz: Brothel Six, lot of Charlie here", screen);
    }

    [Fact]
    public void StoryTriggersLeadFromTheRadioToTheTunnels()
    {
        // The first airstrike trigger leaves Dreadford with one special action. Later ones each
        // add one, counted from the value read after the refill.
        Mission(2);
        string screen = Lines("W", "W", "click OK", "click OK");
        Assert.Contains("Gained airstrike", screen);
        Assert.Equal(1, Soldier("Dreadford").SpecialActions);
        Lines("W");
        Fight();

        Lines("W", "W");
        // Zeroing Hayes first makes the refill to three visible in his count.
        Soldier("Hayes").SpecialActions = 0;
        screen = Lines("A", "click OK", "click OK", "D", "W", "D", "click OK", "click OK");
        Assert.Contains("Grenades refilled", screen);
        Assert.Contains("Medikits refilled", screen);
        Assert.Equal(3, Soldier("Hayes").SpecialActions);
        Assert.DoesNotContain("Gained airstrike", screen);
        int airstrikes = Soldier("Dreadford").SpecialActions;
        screen = Lines("A", "W", "A");
        Assert.Contains("Gained airstrike", screen);
        Assert.Contains("Good job. Sending you another gunship.", Lines("click OK", "click OK"));
        Assert.Equal(airstrikes + 1, Soldier("Dreadford").SpecialActions);

        screen = Lines("D", "W", "W", "W", "click OK", "click OK", "S");
        Assert.Contains("we see a lot of Charlie", screen);
        Assert.Contains("Gained airstrike", screen);
        Assert.Equal(airstrikes + 2, Soldier("Dreadford").SpecialActions);
        Fight();
        screen = Lines("W", "W", "W");
        Assert.Contains("This is entrance to the tunnels. We must find the bomb first.", screen);

        Lines("click OK", "S", "S", "S", "D");
        Fight();
        screen = Lines("D", "D");
        Assert.Contains("we found the wreckage and recovered the bomb", screen);
        Assert.Contains("Objective: Find entrance to Charlie's tunnels.", screen);
        screen = Lines("click OK", "click OK", "A", "A", "A", "W", "W", "W", "");
        Assert.Contains("FINISHED!", screen);
        Assert.NotNull(Object.FindObjectOfType<OutroAnimation>());
    }

    [Fact]
    public void TriggerWithDisableAfterUseFiresOnce()
    {
        Mission();
        Lines("W", "W", "click OK", "click OK");
        // Stepping back onto the trigger tile after its first use brings no radio popup and no
        // second airstrike.
        string screen = Lines("S", "W");
        Assert.DoesNotContain("Radio communication", screen);
        Assert.Equal(1, Soldier("Dreadford").SpecialActions);
    }

    [Fact]
    public void OutroTellsTheDialogueKeepsTheMusicAndLoadsCredits()
    {
        Start("Outro");
        string screen = Lines(Repeat("", 62));
        string[] said = { "[Cong1Says] Pho bo!", "[Cong2Says] Gui cuon!", "[Cong3]", "[Cong3Says] Comrades! Comrades!",
            "[Cong3Says] Comrades! Someone set up us a bomb!", "[Screen2]", "[Screen3]", "[Credits]" };
        var at = said.Select(s => screen.IndexOf(s)).ToList();
        Assert.DoesNotContain(-1, at);
        // Compares the found positions with their sorted copy, so the lines must appear in exactly
        // this order.
        Assert.Equal(at.OrderBy(i => i), at);
        Assert.Equal("outro music", Object.FindObjectOfType<AudioSource>().clip.name);
    }

    [Fact]
    public void SkippedOutroLeadsToCreditsThatRollAndRestartWithoutTheMusic()
    {
        Start("Outro");
        Lines(Repeat("Escape", 14));
        Assert.NotNull(Object.FindObjectOfType<CreditsScene>());
        var roll = Named<RectTransform>("Credits");
        float y = roll.anchoredPosition.y;
        Lines("");
        // The credits roll rises by ten units per frame.
        Assert.Equal(y + 10f, roll.anchoredPosition.y, 3);
        Lines("click Restart");
        // Restarting from the credits leaves no music source and goes back to the intro.
        Assert.Null(Object.FindObjectOfType<AudioSource>());
        Assert.NotNull(Object.FindObjectOfType<IntroAnimation>());
    }

    [Fact]
    public void CreditsQuitEndsThePlay()
    {
        Start("Credits");
        // Quit ends the run, so Restart is never handled and the credits scene stays loaded.
        Engine.Run(new System.IO.StringReader("click Quit\nclick Restart\n"));
        Assert.NotNull(Object.FindObjectOfType<CreditsScene>());
    }
}
