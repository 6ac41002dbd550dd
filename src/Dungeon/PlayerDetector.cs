/*
 * Raises a scene-configured event when the player steps onto this object's tile. The tile is
 * computed once at Start and checked after each player move reported by the map; with
 * disableAfterUse the object deactivates after firing, and OnDisable then stops listening.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dungeon
{
    public class PlayerDetector : MonoBehaviour
    {
        public UnityEvent onEnter;
        public bool disableAfterUse = false;

        private Vector2Int Coords { get; set; }
        private DungeonMap _map;
        private WalkControl _playerControl;

        private void Start()
        {
            Coords = DungeonTile.GetCoords(transform.position, null, false);
            _map = FindObjectOfType<DungeonMap>();
            _playerControl = FindObjectOfType<WalkControl>();
            _map.OnPlayerMoved += MapOnOnPlayerMoved;
        }

        private void MapOnOnPlayerMoved()
        {
            if (_playerControl.Coords != Coords)
                return;

            onEnter.Invoke();
            if (disableAfterUse)
                gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            if (_map != null)
                _map.OnPlayerMoved -= MapOnOnPlayerMoved;
        }
    }
}
