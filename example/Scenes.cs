/*
 * The game's four scenes, built in code the way the Unity scenes would hold them: the game's own
 * components on plain objects, their fields wired as the editor would. Texts and art that the code
 * never sets are blank placeholders; a button carries a blank text, so that it shows by its name.
 */
using System.Collections.Generic;
using Combat;
using Dungeon;
using Effects;
using TMPro;
using Ui;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Each builder runs inside Engine.Build, which holds back Awake and OnEnable until the builder
/// returns. Because of that, every field set right after AddComponent is already in place when the
/// components wake.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Mission1, north up, one character a cell:
    /// . floor, r room (its walls open to each other), S start, 1 first radio, C cache,
    /// W helicopter wreckage, H huge army radio, E tunnel entrance, U enemy unit, A ambush unit,
    /// B huge army unit with prepared congs, b second huge army unit, # no tile.
    /// </summary>
    public static readonly string[] Level =
    {
        "#E###",
        "#B###",
        "bH###",
        "#..AW",
        "#.###",
        "Crr##",
        "rrC##",
        "Crr##",
        "#U###",
        "#.###",
        "#1###",
        "#.###",
        "#S###",
    };

    /// <summary>
    /// These names are the keys that Engine.Start and later scene loads look up. Registering a name
    /// again replaces its earlier builder, because AddScene assigns into a dictionary.
    /// </summary>
    public static void Register()
    {
        Engine.AddScene("Intro", Intro);
        Engine.AddScene("Mission1", Mission1);
        Engine.AddScene("Outro", Outro);
        Engine.AddScene("Credits", Credits);
    }

    /// <summary>
    /// Only Screen1, the logo and the typewriter text start active. The subtitle, the Comrade line
    /// and the two later screens are built inactive: Text gets false, and Picture defaults to
    /// false.
    /// </summary>
    static void Intro()
    {
        var intro = Node("Intro").AddComponent<IntroAnimation>();
        var screen1 = Node("Screen1", intro.transform);
        intro.screen1 = screen1;
        intro.dietcong = Node("Logo", screen1.transform).AddComponent<Image>();
        intro.firstSubtitle = Text("Subtitle", screen1.transform, false);
        intro.typeWriter = Text("TypeWriter", screen1.transform);
        intro.t1 = Text("Comrade", screen1.transform, false);
        intro.screen2 = Picture("Screen2", intro.transform);
        intro.screen3 = Picture("Screen3", intro.transform);
    }

    static void Outro()
    {
        // The music sits on its own root node, not under Outro, and its clip is set on the
        // AudioSource before the scene wakes.
        var outro = Node("Outro").AddComponent<OutroAnimation>();
        var music = Node("Music");
        music.AddComponent<AudioSource>().clip = Clip("outro music");
        outro.music = music;
        var screen1 = Node("Screen1", outro.transform);
        outro.screen1 = screen1;
        // The three cong pictures pass true and so start visible inside Screen1, while Screen2 and
        // Screen3 take Picture's inactive default.
        outro.cong1 = Picture("Cong1", screen1.transform, true);
        outro.cong2 = Picture("Cong2", screen1.transform, true);
        outro.cong3 = Picture("Cong3", screen1.transform, true);
        outro.t1 = Text("Cong1Says", screen1.transform);
        outro.t2 = Text("Cong2Says", screen1.transform);
        outro.t3 = Text("Cong3Says", screen1.transform);
        outro.screen2 = Picture("Screen2", outro.transform);
        outro.screen3 = Picture("Screen3", outro.transform);
    }

    static void Credits()
    {
        var credits = Node("CreditsScene").AddComponent<CreditsScene>();
        var roll = Node("Credits", credits.transform);
        roll.AddComponent<TextMeshProUGUI>();
        credits.credits = roll.AddComponent<RectTransform>();
        // Restart and Quit are wired straight to CreditsScene's handlers through ButtonNode, so a
        // click on either name reaches the component with no extra listener code.
        ButtonNode("Restart", credits.transform, credits.OnRestartButton);
        ButtonNode("Quit", credits.transform, credits.OnQuitButton);
    }

    /// <summary>
    /// The order of steps is: tile templates first, then the walker and map, the level cells, the
    /// manager and its trigger listeners, the effects and soldiers, and finally the HUD, which
    /// needs the full player list.
    /// </summary>
    static void Mission1()
    {
        // Templates kept out of the scene: inactive, never found, copied by Instantiate.
        var filler = TilePrefab("Jungle", new Color(0.1f, 0.3f, 0.1f), false, 0, null, false);
        // The same three decoration templates are shared by the floor and room tiles.
        var decorations = new List<GameObject> { Decoration("Rock"), Decoration("Bones"), Decoration("Roots") };
        // Floor and room differ only in colour and disableConnectionIndex (0 against 1); both
        // walk, decorate and carry walls, and both use the jungle filler as their empty neighbour.
        var floor = TilePrefab("Floor", new Color(0.5f, 0.4f, 0.3f), true, 0, decorations, true);
        floor.defaultEmptyNeighbour = filler;
        var room = TilePrefab("Room", new Color(0.6f, 0.5f, 0.3f), true, 1, decorations, true);
        room.defaultEmptyNeighbour = filler;
        var cong = CongPrefab();

        // The camera sits on the Eyes child, so it follows the walker, and it carries both pixel
        // filters.
        var walker = Node("Walker").AddComponent<WalkControl>();
        var eyes = Node("Eyes", walker.transform);
        eyes.AddComponent<Camera>();
        eyes.AddComponent<PixelArtFilter>();
        eyes.AddComponent<AutoPixelize>();

        var map = Node("Map").AddComponent<DungeonMap>();
        map.tilesParent = Node("Tiles").transform;
        walker.map = map;

        // Triggers and units first, so that a trigger's radio sets the state before the game
        // manager looks for contact on the same step.
        var triggers = new List<(PlayerDetector, char)>();
        // Rows are read from the top string down, while cell y counts from the bottom. For
        // example, "#S###" is row 12 of 13 and gives cell (1, 0); "#E###" is row 0 and gives cell
        // (1, 12).
        for (int row = 0; row < Level.Length; row++)
        {
            for (int x = 0; x < Level[row].Length; x++)
            {
                char c = Level[row][x];
                var cell = new Vector2Int(x, Level.Length - 1 - row);
                // World position is two units a cell, so the start cell (1, 0) puts the walker at
                // (2, 0, 0).
                var pos = new Vector3(2 * cell.x, 0, 2 * cell.y);
                if (c == '#')
                    continue;
                // Only 'r' and 'C' get the room template. Every other non-'#' character, including
                // S, U, 1 and the letters of the other units, stands on a floor tile.
                var tile = Object.Instantiate(c == 'r' || c == 'C' ? room : floor, DungeonTile.GetTilePosition(cell),
                    Quaternion.identity, map.tilesParent);
                tile.name = "Tile " + cell;
                // The entrance tile alone drops its filler neighbour.
                if (c == 'E')
                    tile.defaultEmptyNeighbour = null;
                if (c == 'S')
                    walker.transform.position = pos;
                // Five characters make triggers. Only the entrance trigger keeps disableAfterUse
                // false, so it can fire more than once.
                if ("1CWHE".IndexOf(c) >= 0)
                {
                    var detector = Node("Trigger " + c + " " + cell).AddComponent<PlayerDetector>();
                    detector.transform.position = pos;
                    detector.disableAfterUse = c != 'E';
                    triggers.Add((detector, c));
                }

                // Units share their cell with a floor tile and stand at the same world position as
                // a trigger would.
                if ("UABb".IndexOf(c) >= 0)
                    Unit("Unit " + c + " " + cell, pos, c, cong);
            }
        }

        var manager = Node("GameManager").AddComponent<GameManager>();
        manager.map = map;
        manager.playerControl = walker;
        walker.manager = manager;
        foreach (var (detector, c) in triggers)
        {
            // The conditional chain picks a handler by character, and 'E' falls through to
            // OnFoundEntrance. The cast on the last branch gives the whole chain its UnityAction
            // type, which method groups lack on their own.
            UnityAction call = c == '1' ? manager.OnPoint1 : c == 'C' ? manager.OnCacheFound :
                c == 'W' ? manager.OnWreckage : c == 'H' ? manager.OnHugeCongArmy : (UnityAction)manager.OnFoundEntrance;
            detector.onEnter.AddListener(call);
        }

        var effects = Node("Effects").transform;
        manager.ambushEffect = Effect("Ambush", effects, "ambush");
        manager.contactEffect = Effect("Contact", effects, "contact");
        manager.victoryEffect = Effect("Victory", effects, "victory");
        // The order of this list sets the order of the HUD icons. Only the medic and the grenadier
        // start with special uses (2 each).
        manager.players.Add(Soldier("Dreadford", PlayerCharacter.SpecialActionType.Radio, 0, effects));
        manager.players.Add(Soldier("Hayes", PlayerCharacter.SpecialActionType.Medic, 2, effects));
        manager.players.Add(Soldier("Kowalski", PlayerCharacter.SpecialActionType.Grenade, 2, effects));
        manager.players.Add(Soldier("Ortiz", PlayerCharacter.SpecialActionType.None, 0, effects));

        // Hud comes last because it makes one icon per entry already in manager.players.
        Hud(manager, walker, map);
    }

    static void Hud(GameManager manager, WalkControl walker, DungeonMap map)
    {
        var canvas = Node("Canvas").transform;
        var status = Text("Status", canvas);
        // The StatusLine component lives on the Status text's own object and points back at it.
        status.gameObject.AddComponent<StatusLine>().statusLine = status;
        var console = Node("ConsoleWindow", canvas).AddComponent<ConsoleWindow>();
        console.console = Text("Console", console.transform);

        var popup = Node("PopupWindow", canvas).AddComponent<Popup>();
        // The popup body starts inactive, and its header, message and OK button live under it, so
        // they show only when it does.
        popup.popup = Node("Popup", popup.transform, false);
        popup.header = Text("Header", popup.popup.transform);
        popup.text = Text("Message", popup.popup.transform);
        ButtonNode("OK", popup.popup.transform, popup.OnOkButton);

        var minimap = Node("Minimap", canvas).AddComponent<MinimapDrawer>();
        minimap.image = minimap.gameObject.AddComponent<RawImage>();
        minimap.playerIcon = Node("PlayerIcon", minimap.transform).transform;
        minimap.player = walker;
        minimap.map = map;

        // The six move buttons are named by direction.
        string[] moves = { "Left", "Right", "Up", "Back", "TurnLeft", "TurnRight" };
        for (int i = 0; i < moves.Length; i++)
        {
            // The loop index is copied into command so each lambda keeps its own value. Capturing
            // i directly would hand every button the final value 6.
            int command = i;
            ButtonNode(moves[i], canvas, () => walker.ButtonInput(command));
        }

        var combat = Node("Combat", canvas).AddComponent<CombatInterface>();
        combat.characterSelection = Picture("ChooseSoldier", combat.transform);
        combat.enemyAction = Picture("EnemyTurn", combat.transform);
        // Action selection starts hidden, and both pictures above take Picture's inactive default.
        combat.actionSelection = Node("ActionSelection", combat.transform, false);
        var actions = combat.actionSelection.AddComponent<CombatActionInterface>();
        actions.combatControl = combat;
        // A single hint window is shared by all four action buttons.
        var hint = Node("HintWindow", combat.actionSelection.transform).AddComponent<HintWindow>();
        hint.textMesh = Text("Hint", hint.transform);
        for (int i = 0; i < 4; i++)
        {
            // The button is built with no click action because OnPressed belongs to the
            // CombatActionButton added on the next step. The listener is attached once that
            // component exists.
            var button = ButtonNode("Action" + (i + 1), combat.actionSelection.transform, null)
                .AddComponent<CombatActionButton>();
            button.GetComponent<Button>().onClick.AddListener(button.OnPressed);
            button.index = i;
            button.text = button.GetComponent<TextMeshProUGUI>();
            button.hintWindow = hint;
            actions.buttons.Add(button);
        }

        // These three sprites are shared by every player icon.
        var sprites = new[] { new Sprite { name = "medikit" }, new Sprite { name = "grenade" }, new Sprite { name = "radio" } };
        for (int i = 0; i < manager.players.Count; i++)
        {
            // Icons hang on the canvas, not under Combat, yet are listed in combat.icons in the
            // same order as manager.players.
            var icon = ButtonNode("Icon" + (i + 1), canvas, null).AddComponent<PlayerIcon>();
            icon.GetComponent<Button>().onClick.AddListener(icon.OnIconClicked);
            icon.player = manager.players[i];
            icon.hpSlider = icon.gameObject.AddComponent<Slider>();
            icon.playerIcon = icon.gameObject.AddComponent<Image>();
            icon.kiaImage = Picture(icon.name + "KIA", icon.transform);
            icon.specialActionImage = Node(icon.name + "Special", icon.transform).AddComponent<Image>();
            icon.specialActionCount = Text(icon.name + "Count", icon.transform);
            icon.medikit = sprites[0];
            icon.grenade = sprites[1];
            icon.radio = sprites[2];
            icon.selectedIcon = Picture(icon.name + "Selected", icon.transform);
            combat.icons.Add(icon);
        }

        var menu = Node("GameMenu", canvas).AddComponent<GameMenuScreen>();
        // The Menu button stays on the canvas while MenuScreen starts inactive, and its Continue,
        // Restart and Quit buttons appear only with it.
        ButtonNode("Menu", canvas, menu.ShowMenu);
        menu.screen = Node("MenuScreen", menu.transform, false);
        ButtonNode("Continue", menu.screen.transform, menu.OnContinueButton);
        ButtonNode("Restart", menu.screen.transform, menu.OnRestartButton);
        ButtonNode("Quit", menu.screen.transform, menu.OnQuitButton);

        var gameOver = Node("GameOver", canvas).AddComponent<GameOverScreen>();
        gameOver.screen = Picture("GameOverScreen", gameOver.transform);
        ButtonNode("Restart", gameOver.screen.transform, gameOver.OnRestartButton);
        // Of the two game-over buttons, only Quit is kept in a field.
        gameOver.quitButton = ButtonNode("Quit", gameOver.screen.transform, gameOver.OnQuitButton);
    }

    static PlayerCharacter Soldier(string name, PlayerCharacter.SpecialActionType type, int specials, Transform effects)
    {
        var soldier = Node(name).AddComponent<PlayerCharacter>();
        soldier.characterName = name;
        soldier.specialActionType = type;
        soldier.startSpecialActions = specials;
        // Hit sounds do not play when enabled; they pick between the hit and scream clips.
        var hits = soldier.gameObject.AddComponent<RandomAudioPlayer>();
        hits.playOnEnable = false;
        hits.source = soldier.gameObject.AddComponent<AudioSource>();
        hits.clips.AddRange(new[] { Clip("hit"), Clip("scream") });
        soldier.hitSounds = hits;
        // Every effect goes under the shared Effects node and is named after the soldier, so the
        // four soldiers' effects stay distinct. Grenade and airstrike sounds wait 0.5 s and 1.5 s.
        soldier.shotEffect = Effect(name + " shot", effects, "shot");
        soldier.burstEffect = Effect(name + " burst", effects, "burst");
        soldier.fullAutoEffect = Effect(name + " full auto", effects, "full auto");
        soldier.coverFireEffect = Effect(name + " covering fire", effects, "covering fire");
        soldier.medikitEffect = Effect(name + " medikit", effects, "bandage");
        soldier.grenadeEffect = Effect(name + " grenade", effects, "grenade", 0.5f);
        soldier.radioEffect = Effect(name + " radio", effects, "radio");
        soldier.airstrikeEffect = Effect(name + " airstrike", effects, "airstrike", 1.5f);
        soldier.manDownEffect = Effect(name + " down", effects, "man down");
        return soldier;
    }

    static void Unit(string name, Vector3 pos, char kind, CongVisual cong)
    {
        var unit = Node(name).AddComponent<CongUnit>();
        unit.transform.position = pos;
        unit.congPrefab = cong;
        unit.reportAsAmbush = kind == 'A';
        // U gets 3 enemies, A and b get 2, and B is raised to 5 below.
        unit.startEnemyCount = kind == 'U' ? 3 : 2;
        if (kind == 'B')
        {
            unit.startEnemyCount = 5;
            unit.disableOnStartUnit = Picture("Bushes", unit.transform, true);
            unit.preparedCongs = Node("Hidden congs", unit.transform);
            for (int i = 0; i < 4; i++)
            {
                // The four hidden congs sit at x offsets -0.6, -0.2, 0.2 and 0.6, half a unit
                // below the unit and 0.3 forward. Engine.Instantiate activates each copy of the
                // inactive template.
                Object.Instantiate(cong, pos + new Vector3(0.4f * i - 0.6f, -0.5f, 0.3f), Quaternion.identity,
                    unit.preparedCongs.transform).name = "Hidden cong";
            }
        }
    }

    static CongVisual CongPrefab()
    {
        // The template root is inactive and has no parent, so it stays out of the scene and only
        // its copies act.
        var cong = Node("Cong", null, false).AddComponent<CongVisual>();
        cong.congSprite = Node("Sprite", cong.transform).AddComponent<SpriteRenderer>();
        cong.congStanding = new Sprite { name = "cong standing" };
        cong.congShooting = new Sprite { name = "cong shooting" };
        // Blood and muzzle flash start inactive inside the template and are copied along with it.
        cong.bloodEffect = Node("Blood", cong.transform, false);
        cong.shootEffect = Node("Muzzle flash", cong.transform, false);
        var shots = cong.shootEffect.AddComponent<RandomAudioPlayer>();
        shots.source = cong.shootEffect.AddComponent<AudioSource>();
        shots.clips.AddRange(new[] { Clip("ak47"), Clip("ak47 burst") });
        cong.deadEffect = Effect("Death", cong.transform, "cong death");
        return cong;
    }

    static DungeonTile TilePrefab(string name, Color color, bool walkable, int connection, List<GameObject> items,
        bool walls)
    {
        // Tile templates start inactive for the same reason as the cong template.
        var tile = Node(name, null, false).AddComponent<DungeonTile>();
        tile.mapColor = color;
        tile.walkable = walkable;
        tile.disableConnectionIndex = connection;
        // Decoration settings are set only when a list is given, so the jungle filler gets none.
        // The Decorations root is still made for every tile.
        if (items != null)
        {
            tile.randomItems.AddRange(items);
            tile.randomItemsCount = 3;
            tile.randomRotation = true;
        }

        tile.randomRoot = Node("Decorations", tile.transform).transform;
        if (walls)
        {
            // Walls are added in N, E, S, W order, and their position in disableWalls follows that
            // order.
            foreach (var side in new[] { "Wall N", "Wall E", "Wall S", "Wall W" })
                tile.disableWalls.Add(Node(side, tile.transform));
        }

        return tile;
    }

    static GameObject Decoration(string name)
    {
        // Decorations are inactive templates carrying a sprite named after them and a Billboarder.
        var go = Node(name, null, false);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
        go.AddComponent<Billboarder>();
        return go;
    }

    static GameObject Effect(string name, Transform parent, string clip, float delay = 0f)
    {
        // Each effect starts inactive, has a DisableAfter time of 2 s, and has a DelayedSoundPlay
        // whose time is the given delay, 0 unless set.
        var go = Node(name, parent, false);
        go.AddComponent<DisableAfter>().time = 2f;
        var sound = go.AddComponent<DelayedSoundPlay>();
        sound.source = go.AddComponent<AudioSource>();
        sound.source.clip = Clip(clip);
        sound.time = delay;
        return go;
    }

    static GameObject Node(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // Passing false keeps local coordinates, and a null parent makes the object a root. Active
        // state is set last, after parenting.
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static TextMeshProUGUI Text(string name, Transform parent, bool active = true)
    {
        return Node(name, parent, active).AddComponent<TextMeshProUGUI>();
    }

    /// <summary>A picture or screen: a blank text shows it by its name.</summary>
    static GameObject Picture(string name, Transform parent, bool active = false)
    {
        return Text(name, parent, active).gameObject;
    }

    static GameObject ButtonNode(string name, Transform parent, UnityAction onClick)
    {
        // Every button is a text named after itself, so it shows by its name. A null onClick is
        // allowed for callers that attach their own listener afterwards.
        var go = Text(name, parent).gameObject;
        var button = go.AddComponent<Button>();
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return go;
    }

    static AudioClip Clip(string name)
    {
        // The clips are empty and carry only a name, for the printed output.
        return new AudioClip { name = name };
    }
}
