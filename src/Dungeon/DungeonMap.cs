/*
 * Indexes the scene's DungeonTile objects by grid coordinates and tracks their bounding box, which
 * it uses to draw a point-filtered minimap texture of visited tiles. Awake builds the index from
 * every tile found in the scene and registers them all before calling PostMapInitialize on each.
 * CreateTile adds one tile at runtime through the same AddTile path. PlayerMoved marks the entered
 * tile as visited, redraws the minimap when asked to, places the player marker relative to the
 * texture, and then notifies live player characters and OnPlayerMoved listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class DungeonMap : MonoBehaviour
    {
        public Transform tilesParent;
        
        /// <summary>
        /// _map answers coordinate lookups, while _tiles keeps registration order for the post-init
        /// pass.
        /// </summary>
        private Dictionary<Vector2Int, DungeonTile> _map;

        private List<DungeonTile> _tiles;
        
        /// <summary>
        /// Return null if there is no such tile
        /// </summary>
        public DungeonTile GetTile(Vector2Int coords)
        {
            return _map.TryGetValue(coords, out var tile) ? tile : null;
        }

        public Texture2D miniMapTexture;
        
        /// <summary>
        /// Returns null and logs an error when the coordinates are already taken. Outside play mode
        /// it returns null without creating anything.
        /// </summary>
        public DungeonTile CreateTile(Vector2Int coords, DungeonTile prefab, bool performPostInit)
        {
            if (_map.ContainsKey(coords))
            {
                Debug.LogError("TIle already occupied");
                return null;
            }
            
            GameObject instance = null;
            if (Application.isPlaying)
            {
                instance = Instantiate(prefab.gameObject, DungeonTile.GetTilePosition(coords), 
                    Quaternion.identity, tilesParent);
            }
            else
            {
                return null;
            }
            
            var newTile = instance.GetComponent<DungeonTile>();
            newTile.Initialize(this);
            AddTile(newTile, coords);
            // Passing false defers PostMapInitialize to the caller.
            if (performPostInit)
            {
                newTile.PostMapInitialize();
            }
            return newTile;
        }

        public bool CanSee(Vector2Int unit1, Vector2Int unit2)
        {
            // sqrMagnitude <= 1 accepts the same cell and its four orthogonal neighbours. A
            // diagonal neighbour has sqrMagnitude 2 and is rejected.
            var diff = unit1 - unit2;
            return diff.sqrMagnitude <= 1;
        }
        
        public bool CanWalk(Vector2Int start, Vector2Int moveVector)
        {
            // Returns false for coordinates with no tile as well as for unwalkable tiles.
            var targetTile = GetTile(start + moveVector);
            if (targetTile == null)
            {
                return false;
            }
            return targetTile.walkable;
        }

        /// <summary>
        /// Bounding box of the registered tile coordinates. UpdateMap resets it to inverted
        /// extremes so the first AddTile sets all four values.
        /// </summary>
        private int minX;
        private int maxX;
        private int minY;
        private int maxY;

        private Color GetTileColor(int x, int y)
        {
            var tile = GetTile(new Vector2Int(x, y));
            // Unknown and unvisited cells both draw black.
            if (tile == null || !tile.visited)
            {
                return Color.black;
            }
            return tile.mapColor;
        }


        private void UpdateMinimap()
        {
            // The texture is square, with a side of max(width, height) and at least 16. For
            // example, x from -3 to 10 and y from 0 to 20 gives 14 by 21, so the texture is 21
            // pixels on a side.
            var w = maxX - minX + 1;
            var h = maxY - minY + 1;
            var size = Mathf.Max(w, h);
            if (size < 16)
            {
                size = 16;
            }

            // The texture is rebuilt only when its side length changes, and the old one is
            // destroyed first to release it.
            if (miniMapTexture == null || miniMapTexture.height != size)
            {
                if (miniMapTexture != null)
                {
                    Destroy(miniMapTexture);
                }
                
                miniMapTexture = new Texture2D(size, size, TextureFormat.RGB24, false);
                miniMapTexture.wrapMode = TextureWrapMode.Clamp;
                miniMapTexture.filterMode = FilterMode.Point;
            }
            var colors = new Color[size * size];
            int j = 0;
            // Pixels fill row by row, from minY upward and from minX rightward, which matches
            // SetPixels order. Cells past the bounds on the shorter axis come out black.
            for (int y = 0; y < size; ++y)
            {
                for (int x = 0; x < size; ++x)
                {
                    colors[j] = GetTileColor(minX + x, minY + y);
                    ++j;
                }
            }
            miniMapTexture.SetPixels(colors);
            miniMapTexture.Apply(true);
        }

        public event Action OnPlayerMoved;
        
        public void PlayerMoved(Vector2Int coords, WalkControl player)
        {
            var tile = GetTile(coords);
            if (tile == null)
            {
                return;
            }

            // Redraws only when VisitByPlayer returns true.
            if (tile.VisitByPlayer())
            {
                UpdateMinimap();
            }

            // The marker runs from -0.5 at the minimum edge. Both axes divide by width because the
            // texture is square. With minX 0 and a 16-pixel texture, x = 8 gives 0.
            player.normalizedPosition = new Vector2(
                (coords.x - minX) / (float)miniMapTexture.width - 0.5f,
                (coords.y - minY) / (float)miniMapTexture.width - 0.5f);
            
            // Each live character's OnMovement drops its cover before listeners hear of the move.
            foreach (var playerCharacter in GameManager.Instance.livePlayers)
            {
                playerCharacter.OnMovement();
            }
            
            OnPlayerMoved?.Invoke();
        }

        private void Awake()
        {
            UpdateMap();
        }

        private void AddTile(DungeonTile tile, Vector2Int coords)
        {
            _tiles.Add(tile);
            _map[coords] = tile;
            minX = Mathf.Min(minX, coords.x);
            minY = Mathf.Min(minY, coords.y);
            maxX = Mathf.Max(maxX, coords.x);
            maxY = Mathf.Max(maxY, coords.y);
        }
        
        [ContextMenu("Force update random")]
        private void ForceUpdateRandoms()
        {
            // Editor context action that reruns RandomInitialization on every DungeonTile in the
            // scene.
            var tiles = FindObjectsOfType<DungeonTile>();
            foreach (var dungeonTile in tiles)
            {
                dungeonTile.RandomInitialization();
            }
        }

        [ContextMenu("Update map")]
        private void UpdateMap()
        {
            // Inverted extremes make the first Mathf.Min and Mathf.Max calls in AddTile take the
            // tile's own coordinates.
            minX = minY = int.MaxValue;
            maxX = maxY = int.MinValue;
            
            if (_map == null)
            {
                _map = new Dictionary<Vector2Int, DungeonTile>();
            }
            else
            {
                _map.Clear();
            }

            if (_tiles == null)
            {
                _tiles = new List<DungeonTile>();
            }
            else
            {
                _tiles.Clear();
            }
            var tiles = FindObjectsOfType<DungeonTile>();
            for (var i = 0; i < tiles.Length; i++)
            {
                var tile = tiles[i];
                // Only tiles whose Initialize returns true are registered. A second tile at taken
                // coordinates is logged and left out.
                if (tile.Initialize(this))
                {
                    var coords = tile.Coords;
                    if (_map.ContainsKey(coords))
                    {                    
                        Debug.LogError($"Map already contains tile with coords {coords} {tile.name}", tile);
                        Debug.LogError("Previous tile " + _map[coords].name + ": ", _map[coords]);
                        continue;
                    }

                    AddTile(tile, coords);
                }
            }

            // Post-init runs only after every tile is registered, so it can look up neighbours
            // through GetTile.
            for (int i = 0; i < _tiles.Count; ++i)
            {
                _tiles[i].PostMapInitialize();    
            }
        }
    }
}
