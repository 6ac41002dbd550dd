/*
 * Drives Mission1 through Play's typed lines and checks the dungeon grid. The tests cover how
 * keys, on-screen buttons and queued button input step and turn the squad, and how blocked steps
 * and an open popup stop movement. They also check how the map registers tiles, opens walls, fills
 * empty cells, marks visits and paints the minimap. Each test reloads its scene with a fixed seed,
 * so coordinates and random decorations come out the same on every run.
 */
using System.Linq;
using Dungeon;
using UnityEngine;
using Xunit;
using static Play;

public class DungeonTests
{
    static DungeonMap Map => Object.FindObjectOfType<DungeonMap>();

    /// <summary>
    /// Gives null for coords the map has not registered, which the check of (1, 13) relies on.
    /// </summary>
    static DungeonTile Tile(int x, int y) => Map.GetTile(new Vector2Int(x, y));

    [Fact]
    public void KeysAndButtonsStepAndTurnTheSquad()
    {
        Mission();
        Lines("W");
        // The squad starts at (1, 0) facing north, so W steps to (1, 1).
        Assert.Equal(new Vector2Int(1, 1), Walker.Coords);
        Lines("click Back");
        Assert.Equal(new Vector2Int(1, 0), Walker.Coords);
        Lines("E");
        Assert.Equal(90f, Walker.transform.eulerAngles.y, 2);
        Lines("click TurnLeft", "click Up");
        Assert.Equal(new Vector2Int(1, 1), Walker.Coords);

        // Queued commands take effect when the empty line runs a frame. Up reaches (1, 2), shown
        // in world space at (2, 0, 4) at two units per cell, and its neighbour (1, 3) is revealed.
        Walker.ButtonInput((int)WalkControl.CommandInputEnum.Up);
        Walker.ButtonInput((int)WalkControl.CommandInputEnum.RotateLeft);
        Lines("");
        Assert.Equal(new Vector3(2, 0, 4), Walker.transform.position);
        Assert.True(Tile(1, 3).visited);
    }

    /// <summary>
    /// Strafing follows facing. After E the squad faces east, so A moves north from (1, 1) to (1,
    /// 2). After Q it faces west and A moves south to (1, 0). After two turns it faces south and S
    /// backs north to (1, 2).
    /// </summary>
    [Theory]
    [InlineData("E", "A", 1, 2)]
    [InlineData("Q", "A", 1, 0)]
    [InlineData("E E", "S", 1, 2)]
    public void FacingTurnsInputIntoGridSteps(string turns, string step, int x, int y)
    {
        Mission();
        Lines("W");
        Lines(turns.Split(' '));
        Lines(step);
        Assert.Equal(new Vector2Int(x, y), Walker.Coords);
    }

    [Fact]
    public void BlockedStepsBumpBack()
    {
        Mission();
        // (0, 0) is not walkable, so the step fails and the squad is put back at world position
        // (2, 0, 0).
        Lines("A");
        Assert.Equal(new Vector2Int(1, 0), Walker.Coords);
        Assert.Equal(new Vector3(2, 0, 0), Walker.transform.position);
        Assert.False(Map.CanWalk(new Vector2Int(1, 12), new Vector2Int(0, 1)));

        Lines(ToContact);
        Play.Fight();
        Lines("W", "W", "W", "W", "W", "W", "W", "click OK", "click OK", "W", "Q", "W");
        Assert.Equal(new Vector2Int(1, 10), Walker.Coords);
        Assert.Equal(GameManager.GameState.Free, Game.State);
    }

    [Fact]
    public void NoStepWhileAPopupHoldsTheGameButTurning()
    {
        Start("Mission1");
        // The briefing popup is still open, so W and the Up button leave the squad at (1, 0) while
        // E still turns it.
        Lines("", "W", "click Up", "E");
        Assert.Equal(new Vector2Int(1, 0), Walker.Coords);
        Assert.Equal(90f, Walker.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void MapRegistersTilesOpensWallsAndFillsEmptyNeighbours()
    {
        Start("Mission1");
        Assert.True(Tile(1, 0).walkable);
        Assert.All(Tile(1, 6).disableWalls, w => Assert.False(w.activeSelf));
        Assert.All(Tile(1, 1).disableWalls, w => Assert.True(w.activeSelf));
        Assert.False(Tile(1, 12).disableWalls[0].activeSelf);
        Assert.True(Tile(1, 12).disableWalls[2].activeSelf);
        Assert.False(Tile(0, 0).walkable);
        // Empty cells next to the grid get non-walkable tiles whose names start with Jungle.
        Assert.StartsWith("Jungle", Tile(0, 0).name);
        Assert.Null(Tile(1, 13));
        Assert.All(Object.FindObjectsOfType<DungeonTile>().Where(t => t.walkable),
            t => Assert.InRange(t.instancedRandomItems.Count, 1, 2));
    }

    [Fact]
    public void DuplicateCellIsReported()
    {
        Start("Mission1");
        var copy = Object.Instantiate(Tile(1, 0));
        copy.name = "Copy";
        string screen = Lines("menu Update map");
        Assert.Contains("Error: Map already contains tile with coords (1, 0)", screen);
    }

    [Fact]
    public void ArrivalRevealsTheTileAndItsNeighboursOnTheMinimap()
    {
        Mission();
        Assert.True(Tile(1, 1).visited);
        Assert.False(Tile(1, 2).visited);
        var icon = Named<MinimapDrawer>("Minimap").playerIcon;
        float iconY = icon.localPosition.y;
        Lines("W");
        Assert.True(Tile(1, 2).visited);
        Assert.Equal(iconY + 20f / 16, icon.localPosition.y, 3);

        var texture = Map.miniMapTexture;
        Assert.Same(texture, Named<MinimapDrawer>("Minimap").image.texture);
        // Texture pixels sit one step up and right of grid coords: tile (1, 2) is pixel (2, 3),
        // and unvisited (1, 4) at pixel (2, 5) stays black.
        Assert.Equal(Tile(1, 2).mapColor, texture.GetPixel(2, 3));
        Assert.Equal(Tile(0, 1).mapColor, texture.GetPixel(1, 2));
        Assert.Equal(Color.black, texture.GetPixel(2, 5));
    }

    [Fact]
    public void ContextMenuRereadsTheMapAndRerollsDecorations()
    {
        Start("Mission1");
        var added = Object.Instantiate(Tile(1, 0), DungeonTile.GetTilePosition(new Vector2Int(3, 0)),
            Quaternion.identity, null);
        Lines("menu Update map");
        Assert.Same(added, Tile(3, 0));
        Assert.NotNull(Tile(4, 0));

        var items = Tile(1, 0).instancedRandomItems.ToList();
        Lines("menu Update map");
        // A plain reread keeps the existing decorations. Only Force update random destroys them,
        // which Unity's overloaded == reports as null, and spawns new ones.
        Assert.Equal(items, Tile(1, 0).instancedRandomItems);
        Lines("menu Force update random");
        Assert.All(items, i => Assert.True(i == null));
        Assert.NotEmpty(Tile(1, 0).instancedRandomItems);
    }
}
