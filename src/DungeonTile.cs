/*
 * Holds one grid cell of the dungeon: it converts between world positions and integer grid
 * coordinates, two world units per cell, scatters random decoration objects under the tile, links
 * the tile to its four neighbours through the DungeonMap, and tracks whether the cell is revealed.
 * The map is expected to call Initialize on every tile first and PostMapInitialize afterwards,
 * because neighbour lookup needs all tiles registered. VisitByPlayer walks the neighbour array
 * that PostMapInitialize fills, so it only works after that second step.
 */
using System.Collections.Generic;
using Dungeon;
using UnityEngine;

public class DungeonTile : MonoBehaviour
{
    public bool walkable;
    /// <summary>
    /// Lower bound for the random vertical offset of each decoration; offsets are drawn between
    /// this value and 0.
    /// </summary>
    public float randomDepth = -1f;
    public bool visited;
    public Color mapColor;
    public DungeonTile defaultEmptyNeighbour;

    public List<GameObject> randomItems;
    public int randomItemsCount;
    /// <summary>
    /// Set by RandomInitialization and checked in Initialize, so decorations are rolled once rather
    /// than on every re-initialization.
    /// </summary>
    public bool wasRandomInitialized;

    public Transform randomRoot;
    public bool randomRotation;

    public List<GameObject> instancedRandomItems;

    public List<GameObject> disableWalls;
    
    /// <summary>
    /// Tiles sharing the same nonzero value open the wall between them in PostMapInitialize; the
    /// value 0 never opens a wall this way.
    /// </summary>
    public int disableConnectionIndex;

    private DungeonMap _map;
    private DungeonTile[] _neighbours;
    
    public Vector2Int Coords { get; private set; }
    
    public static Vector3 GetTilePosition(Vector2Int pos)
    {
        // Inverse of GetCoords: grid cell (3, 2) becomes world position (6, 1, 4).
        return new Vector3(pos.x * 2, 1, pos.y * 2);
    }
    
    public static Vector2Int GetCoords(Transform tr, bool checkError = false)
    {
        return GetCoords(tr.position, tr, checkError);
    }

    public static Vector2Int GetCoords(Vector3 pos, Transform tr = null, bool checkError = false)
    {
        float xDouble = pos.x / 2;
        float yDouble = pos.z / 2;
        int x = Mathf.RoundToInt(xDouble);
        int y = Mathf.RoundToInt(yDouble);

        if (checkError && tr != null)
        {
            // Warns when the position sits more than 0.1 cells off the grid, e.g. x = 4.3 gives
            // 2.15, which rounds to 2 with an error of 0.15.
            if (Mathf.Abs(x - xDouble) > 0.1f || Mathf.Abs(y - yDouble) > 0.1f)
            {
                Debug.LogWarning("Tile " + tr.name + " is not centered!", tr);
            }
        }

        return new Vector2Int(x, y);
    }

    public bool Initialize(DungeonMap map)
    {
        _map = map;
        // The neighbour array is rebuilt later by PostMapInitialize, and VisitByPlayer cannot
        // iterate it until then.
        _neighbours = null;
        visited = false;

        // calculate tile position
        Coords = GetCoords(transform, true);
        
        if (!wasRandomInitialized)
        {
            RandomInitialization();
        }

        return true;
    }

    public void RandomInitialization()
    {
        wasRandomInitialized = true;
        if (randomItems == null || randomItems.Count == 0)
        {
            return;
        }

        // destroy
        if (instancedRandomItems != null)
        {
            foreach (GameObject instancedRandomItem in instancedRandomItems)
            {
                if (Application.isPlaying)
                {
                    Destroy(instancedRandomItem);
                }
                else
                {
                    DestroyImmediate(instancedRandomItem);
                }
            }

            instancedRandomItems.Clear();
        }
        else
        {
            instancedRandomItems = new List<GameObject>();
        }

        // The integer overload excludes its upper bound, so with randomItemsCount 4 this yields 1,
        // 2 or 3 items.
        int count = Random.Range(1, randomItemsCount);

        for (int i = 0; i < count; i++)
        {
            GameObject obj = randomItems[Random.Range(0, randomItems.Count)];
            float range = 0.4f;
            // x and z lie within 0.4 of the tile centre and y lies between randomDepth and 0.
            Vector3 localPos = new Vector3(Random.Range(-range, range), Random.Range(randomDepth, 0), Random.Range(-range, range));

            Transform parent = randomRoot != null ? randomRoot : transform;

            GameObject go = null;

            // Decoration objects are only spawned in play mode.
            if (Application.isPlaying)
            {
                go = Instantiate(obj);
                go.transform.parent = parent;
                go.transform.localPosition = localPos;
                if (randomRotation)
                {
                    go.transform.localEulerAngles = new Vector3(0, Random.Range(0f, 360f), 0);
                }
            }
                
            instancedRandomItems.Add(go);
        }
    }


    // 0 = N, 1 = E, 2 = S, 3 = W
    private static Vector2Int GetNeighbourCoords(Vector2Int pos, int nei)
    {
        switch (nei)
        {
            case 0: return new Vector2Int(pos.x, pos.y + 1);
            case 1: return new Vector2Int(pos.x + 1, pos.y);
            case 2: return new Vector2Int(pos.x, pos.y - 1);
            case 3: return new Vector2Int(pos.x - 1, pos.y);
        }

        // Any index outside 0 to 3 logs an error and falls back to the tile's own position.
        Debug.LogError("Undefined neighbour index! " + nei);
        return pos;
    }

    public void PostMapInitialize()
    {

        // A fresh array each time, so links left from an earlier map setup are dropped.
        _neighbours = new DungeonTile[4];

        // restore!
        if (disableWalls != null)
        {
            // All walls are switched back on first, so a repeated call starts from a closed tile
            // and only the current neighbours reopen them.
            foreach (GameObject disableWall in disableWalls)
            {
                if (disableWall != null)
                {
                    disableWall.SetActive(true);
                }
            }
        }

        // get neighbour tiles
        for (int i = 0; i < 4; i++)
        {
            Vector2Int pos = GetNeighbourCoords(Coords, i);

            DungeonTile tile = _map.GetTile(pos);

            // An empty map cell gets a filler tile from defaultEmptyNeighbour through the map, so
            // the neighbour slot is not left null.
            if (tile == null && defaultEmptyNeighbour != null)
            {
                tile = _map.CreateTile(pos, defaultEmptyNeighbour, false);
            }

            // disableWalls is indexed by direction in the same order as the neighbours; a wall is
            // hidden when there is no neighbour or when both tiles share a nonzero
            // disableConnectionIndex, e.g. two adjacent tiles with index 3 lose the wall between
            // them.
            if (disableWalls != null && i < disableWalls.Count)
            {
                if (tile == null || (tile != null && 
                                   tile.disableConnectionIndex == disableConnectionIndex && disableConnectionIndex != 0))
                {
                    if (disableWalls[i] != null)
                    {
                        disableWalls[i].SetActive(false);
                    }
                }
            }

            _neighbours[i] = tile;
        }
    }

    // reveal neighbours
    public bool VisitByPlayer()
    {
        bool changedSomething = false;

        if (!visited)
        {
            visited = true;
            changedSomething = true;
        }

        // Null slots, left where no tile and no defaultEmptyNeighbour existed, are skipped, so one
        // visit reveals at most this tile and four others.
        foreach (DungeonTile tile in _neighbours)
        {
            if (tile != null && !tile.visited)
            {
                tile.visited = true;
                changedSomething = true;
            }
        }

        // need to update map. returns false if everything was already visited
        return changedSomething;
    }
}
