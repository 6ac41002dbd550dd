/*
 * Plays combat through the Play helpers: each test calls Mission, feeds typed keys, clicks, hovers
 * and empty inputs to Lines, and asserts on the screen text Lines returns and on state such as
 * Game.PlayersTurn, soldiers' Hp and the selected character. ToContact is the input that brings
 * the squad into contact and starts combat, and Fight returns the text of a combat won. By the
 * traces below, soldiers act in the order Dreadford, Hayes, Kowalski, Ortiz. Each action passes
 * selection to the next soldier who has not acted, and three empty inputs after the last action
 * carry the enemy turn into the next turn.
 */
using System.Linq;
using Combat;
using Dungeon;
using Ui;
using UnityEngine;
using Xunit;
using static Play;

public class CombatTests
{
    static CombatInterface Combat => Named<CombatInterface>("Combat");

    static CongUnit Unit(string name) => Named<CongUnit>(name);

    [Fact]
    public void ContactWithAUnitStartsCombat()
    {
        Mission();
        var unit = Unit("Unit U (1, 4)");
        var spot = new GameObject("Spot").transform;
        // The extra spot sits under the unit at local (0.5, 0, -0.3) and is appended to
        // unit.positions before contact; after one empty input the first cong is expected at that
        // local z of -0.3, compared to 3 decimals.
        spot.SetParent(unit.transform);
        spot.localPosition = new Vector3(0.5f, 0, -0.3f);
        unit.positions.Add(spot);
        string screen = Lines(ToContact);
        Assert.Contains("(sound contact)", screen);
        Assert.Contains("[Console] COMBAT STARTED!\n    Turn 1 started.", screen);
        var congs = unit.GetComponentsInChildren<CongVisual>();
        Assert.Equal(3, congs.Length);
        Lines("");
        Assert.Equal(-0.3f, congs[0].transform.localPosition.z, 3);
        Assert.True(Game.PlayersTurn);
    }

    [Fact]
    public void AmbushGivesTheEnemyTheFirstTurn()
    {
        Mission();
        Lines(ToContact);
        Play.Fight();
        // Six W moves and a D after the first won combat walk into the ambush, so the enemy acts
        // first; after three empty inputs turn 2 starts with no soldier marked as having used a
        // turn.
        string screen = Lines("W", "W", "W", "W", "W", "W", "D");
        Assert.Contains("(sound ambush)", screen);
        Assert.Contains("[EnemyTurn]", screen);
        Assert.False(Game.PlayersTurn);
        Assert.Contains("Turn 2 started.", Lines("", "", ""));
        Assert.DoesNotContain(Game.players, p => p.usedTurn);
    }

    [Fact]
    public void HugeArmyRisesAndItsSecondUnitIsAnnouncedAsReinforcements()
    {
        Mission();
        Lines(ToContact);
        Play.Fight();
        // Seven W moves from the first won combat bring the announcement of one reinforcing unit,
        // and the big unit's disableOnStartUnit object is switched off.
        var big = Unit("Unit B (1, 11)");
        string screen = Lines("W", "W", "W", "W", "W", "W", "W");
        Assert.Contains("Enemy reinforcements: 1 units!", screen);
        Assert.False(big.disableOnStartUnit.activeSelf);
        // After two OK clicks and S, combat starts and the big unit holds five congs, all expected
        // at local y 0 to 2 decimals.
        Assert.Contains("COMBAT STARTED!", Lines("click OK", "click OK", "S"));
        var congs = big.GetComponentsInChildren<CongVisual>();
        Assert.Equal(5, congs.Length);
        Assert.All(congs, c => Assert.Equal(0f, c.transform.localPosition.y, 2));
    }

    [Fact]
    public void SoldiersAreChosenByKeysClicksAndIcons()
    {
        Mission();
        var hud = Combat.gameObject;
        // Switching the HUD off and on before contact means the action labels and icon highlight
        // below are checked on a HUD that went through one off-on cycle.
        hud.SetActive(false);
        hud.SetActive(true);
        string screen = Lines(ToContact);
        Assert.Contains("[Action1] (1) Shoot", screen);
        Assert.Contains("[Action4] (4) Airstrike", screen);
        Assert.Contains("[Icon1Selected]", screen);
        Assert.Contains("[Hint] Single aimed shot with good chance to hit", Lines("hover Action1"));
        Assert.Contains("[Hint] Select action or press key!", Lines("hover Status"));
        // Alpha3 makes the soldier selected at contact (Icon1) take cover, passing selection to
        // Hayes; clicking Icon1 afterwards is expected to leave Hayes selected, since that soldier
        // has acted.
        Lines("Alpha3");
        Assert.Same(Soldier("Hayes"), Combat.SelectedCharacter);
        Lines("click Icon1");
        Assert.Same(Soldier("Hayes"), Combat.SelectedCharacter);
        // Icon4 selects Ortiz, whose first action reads Burst; his cover via Action3 returns
        // selection to Hayes, and Kowalski's icon at 0 Hp does not take the selection.
        Assert.Contains("[Action1] (1) Burst", Lines("click Icon4"));
        Lines("click Action3");
        Assert.Same(Soldier("Hayes"), Combat.SelectedCharacter);
        Soldier("Kowalski").Hp = 0;
        Lines("click Icon3");
        Assert.Same(Soldier("Hayes"), Combat.SelectedCharacter);
    }

    [Fact]
    public void EachSoldierTypeUsesItsSpecialAction()
    {
        Mission();
        Lines(ToContact);
        // Ortiz at 40 is lower than Kowalski at 50, so Hayes's bandage goes to Ortiz and lifts him
        // to 50 to 59, leaving Hayes one special action, while the airstrike leaves Dreadford
        // none.
        Soldier("Ortiz").Hp = 40;
        Soldier("Kowalski").Hp = 50;
        Assert.Contains("Dreadford called airstrike. Enemy will be bombarded in 2 turns.", Lines("Alpha4"));
        Assert.Equal(0, Soldier("Dreadford").SpecialActions);
        Assert.Contains("Hayes bandaged Ortiz for", Lines("Alpha4"));
        Assert.InRange(Soldier("Ortiz").Hp, 50, 59);
        Assert.Equal(1, Soldier("Hayes").SpecialActions);
        // Clicking Icon4 lets Ortiz act before Kowalski, so the next Alpha4 falls to Kowalski and
        // throws the grenade.
        Assert.Matches("Ortiz (hits Charlie|missed)", Lines("click Icon4", "Alpha4"));
        Assert.Contains("Kowalski threw grenade, causing", Lines("Alpha4"));
    }

    [Fact]
    public void ShootBurstFullAutoAndCover()
    {
        Mission();
        Lines(ToContact);
        Assert.Contains("(sound shot)", Lines("Alpha1"));
        Assert.Contains("(sound burst)", Lines("Alpha2"));
        Assert.Contains("Kowalski takes cover.", Lines("Alpha3"));
        Assert.Contains("(sound full auto)", Lines("Alpha2"));
    }

    [Fact]
    public void CoverThenHunkeringDownLowersTheEnemysChance()
    {
        Mission();
        Lines(ToContact);
        var dreadford = Soldier("Dreadford");
        Assert.Contains("[Hint] Take cover for the combat!", Lines("hover Action3"));
        Lines("Alpha3");
        int hp = dreadford.Hp;
        // Under cover an attack value of 0.19 leaves Hp unchanged and 1.2 takes exactly 5 off;
        // after hunkering down 0.49 leaves Hp unchanged and 1.5 takes 5 off.
        dreadford.AttackPlayer(0.19f, new Vector2Int(5, 6));
        Assert.Equal(hp, dreadford.Hp);
        dreadford.AttackPlayer(1.2f, new Vector2Int(5, 6));
        Assert.Equal(hp - 5, dreadford.Hp);

        // Hayes, Kowalski and Ortiz take cover and three empty inputs pass the enemy turn, so in
        // turn 2 Dreadford is selected again and Action3's hint now offers hunkering down.
        Lines("Alpha3", "Alpha3", "Alpha3", "", "", "");
        Assert.Same(dreadford, Combat.SelectedCharacter);
        Assert.Contains("[Hint] Hunker down for maximum cover", Lines("hover Action2", "hover Action3"));
        Assert.Contains("Dreadford hunkers down for maximum cover.", Lines("Alpha3"));
        hp = dreadford.Hp;
        dreadford.AttackPlayer(0.49f, new Vector2Int(5, 6));
        Assert.Equal(hp, dreadford.Hp);
        dreadford.AttackPlayer(1.5f, new Vector2Int(5, 6));
        Assert.Equal(hp - 5, dreadford.Hp);
    }

    [Fact]
    public void CoveringFireHoldsForOneEnemyTurn()
    {
        Mission();
        Lines(ToContact);
        var unit = Unit("Unit U (1, 4)");
        // The first three soldiers take cover, then Ortiz's Alpha4 sets underCoverFire on the
        // unit, which is expected to be cleared once the enemy turn has passed and turn 2 starts.
        Lines("Alpha3", "Alpha3", "Alpha3");
        Assert.False(unit.underCoverFire);
        Lines("Alpha4");
        Assert.True(unit.underCoverFire);
        Assert.Contains("Turn 2 started.", Lines("", "", ""));
        Assert.False(unit.underCoverFire);
    }

    [Fact]
    public void HealGoesToTheMostWoundedAndStopsAtMaxHp()
    {
        Mission();
        Lines(ToContact);
        // Kowalski at 63 is the only wounded soldier, and the bandage adds just 1 HP, stopping him
        // at 64, the full health the test assumes.
        Soldier("Kowalski").Hp = 63;
        Assert.Contains("Hayes bandaged Kowalski for 1 HP", Lines("Alpha1", "Alpha4"));
        Assert.Equal(64, Soldier("Kowalski").Hp);
    }

    [Fact]
    public void AirstrikeFallsTwoTurnsLaterAndItsButtonHides()
    {
        Mission();
        Lines(ToContact);
        // Dreadford calls the airstrike in turn 1 and turn 2 begins with the fourth action button
        // hidden; Alpha4 then does nothing, leaving Dreadford free to act, and the strike lands
        // only after the enemy turn that follows turn 2.
        string screen = Lines("Alpha4", "Alpha3", "Alpha3", "Alpha3", "", "", "");
        Assert.Contains("Turn 2 started.", screen);
        Assert.False(Named<CombatActionInterface>("ActionSelection").buttons[3].gameObject.activeSelf);
        Lines("Alpha4");
        Assert.False(Soldier("Dreadford").usedTurn);
        Assert.Equal(0, Soldier("Dreadford").SpecialActions);
        screen = Lines("Alpha3", "Alpha3", "Alpha3", "Alpha3");
        Assert.DoesNotContain("AIR STRIKE!", screen);
        Assert.Contains("AIR STRIKE!", Lines("", "", ""));
    }

    [Fact]
    public void EnemyTurnFollowsWhenEveryLivingSoldierHasActed()
    {
        Mission();
        Lines(ToContact);
        // With Kowalski at 0 Hp, the actions of the three living soldiers are enough to end the
        // player's turn.
        Soldier("Kowalski").Hp = 0;
        Lines("Alpha3", "Alpha3");
        Assert.True(Game.PlayersTurn);
        Lines("Alpha3");
        Assert.False(Game.PlayersTurn);
    }

    [Fact]
    public void EnemyTurnShootsTheSquad()
    {
        Mission();
        Lines(ToContact);
        string screen = Lines("Alpha3", "Alpha3", "Alpha3", "Alpha3", "", "");
        Assert.Contains("[EnemyTurn]", screen);
        Assert.Matches(@"\(sound (ak47|ak47 burst)\)", screen);
        Assert.Matches(@"(Dreadford|Hayes|Kowalski|Ortiz) was hit for \d\.", screen);
        Assert.Matches(@"\(sound (hit|scream)\)", screen);
        Assert.Contains("Turn 2 started.", screen);
        // Four soldiers at 64 Hp make 256 at full health, so any enemy hit brings the sum below
        // it.
        Assert.True(Game.players.Sum(p => p.Hp) < 4 * 64);
    }

    [Fact]
    public void LastCongDownWinsAndFreesTheUnitsCell()
    {
        Mission();
        Lines(ToContact);
        var unit = Unit("Unit U (1, 4)");
        string screen = Play.Fight();
        Assert.Contains("(sound cong death)", screen);
        Assert.Contains("VICTORY!\n    Objective: Find crashed helicopter and recover c4.", screen);
        // The destroyed unit compares equal to null through Object's == operator; the next W then
        // moves the walker onto (1, 4), the coordinates in the unit's name.
        Assert.True(unit == null);
        Lines("W");
        Assert.Equal(new Vector2Int(1, 4), Walker.Coords);
    }

    [Fact]
    public void HitCongBleedsThenStandsAgain()
    {
        Mission();
        Lines(ToContact);
        var cong = Unit("Unit U (1, 4)").GetComponentsInChildren<CongVisual>()[0];
        // A hit of 1 damage brings the cong to 9 Hp and shows its blood effect, which one empty
        // input hides again.
        cong.ShotHit(1);
        Assert.True(cong.bloodEffect.activeSelf);
        Lines("");
        Assert.False(cong.bloodEffect.activeSelf);
        Assert.Equal(9, cong.Hp);
    }

    [Fact]
    public void WipedSquadEndsTheGame()
    {
        Mission();
        var gameOver = Named<GameOverScreen>("GameOver").gameObject;
        gameOver.SetActive(false);
        gameOver.SetActive(true);
        Lines(ToContact);
        // With every soldier at 1 Hp, rounds of four covers and two empty inputs repeat, at most
        // 30 times, until the state becomes GameOver.
        foreach (var p in Game.players)
            p.Hp = 1;
        string screen = "";
        for (int i = 0; i < 30 && Game.State != GameManager.GameState.GameOver; i++)
            screen += Lines("Alpha3", "Alpha3", "Alpha3", "Alpha3", "", "");
        Assert.Contains("KIA!", screen);
        Assert.Contains("[Icon4KIA]", screen);
        Assert.Contains("TEAM ANNIHILATED!", screen);
        Assert.Contains("[GameOverScreen]", screen);
        Assert.DoesNotContain("Error:", screen);
        // No text after the annihilation message may report a turn start, and the first icon's Hp
        // slider is expected to read 0.
        Assert.DoesNotContain("started.", screen.Substring(screen.IndexOf("TEAM ANNIHILATED!")));
        Assert.Equal(0f, Named<PlayerIcon>("Icon1").hpSlider.value);

        // Restart is expected to replace Game with a new instance whose state is Special.
        var ended = Game;
        Lines("click Restart");
        Assert.NotSame(ended, Game);
        Assert.Equal(GameManager.GameState.Special, Game.State);
    }
}
