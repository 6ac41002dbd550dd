/*
 * Manages one group of enemy figures on a map tile: it spawns or collects the figures, applies
 * player attacks to them, and runs their attacks during the enemy phase. GameManager calls
 * StartGame once to record the tile, then StartUnit when the group joins combat, which fills
 * _congs and hooks each figure's OnDeath. DoTurn runs each living figure's Attack in sequence and
 * calls back when all are done. When the last figure dies, the group raises OnUnitDestroyed and
 * destroys its own GameObject, so callers must drop their references on that event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dungeon;
using UnityEngine;

namespace Combat
{
    public class CongUnit : MonoBehaviour
    {
        public CongVisual congPrefab;
        public GameObject disableOnStartUnit;
        public GameObject preparedCongs;

        /// <summary>
        /// Preferred spawn offsets; only their local x and z are used, as a flat point.
        /// </summary>
        public List<Transform> positions;

        public int startEnemyCount = 3;
        public int congHp = 10;

        /// <summary>
        /// Figures still alive in this group; filled by StartUnit and shrunk by CongOnOnDeath.
        /// </summary>
        private List<CongVisual> _congs;

        public bool inCombat = false;
        public bool reportAsAmbush = false;

        /// <summary>
        /// Tile coordinates fixed in StartGame; GameManager uses them for blocking movement and for
        /// line of sight.
        /// </summary>
        public Vector2Int Coords { get; private set; }
        public bool underCoverFire;

        /// <summary>
        /// Picks a spawn offset that is not within 0.3 units of any existing figure, making up to
        /// 10 tries. Slots in positions are tried first from index onward, then random points in a
        /// unit circle shifted by 0.5. For example, a candidate (0.1, 0.6) next to a figure at
        /// (0.2, 0.5) differs by (0.1, -0.1), squared length 0.02 &lt; 0.09, so it is rejected.
        /// After 10 rejections it returns the group's origin.
        /// </summary>
        Vector3 GetPosition(int index, int totalCount)
        {
            int idx = index;
            for (int i = 0; i < 10; ++i)
            {
                Vector2 pos;
                if (idx < positions.Count)
                {
                    pos = new Vector2(positions[idx].localPosition.x, positions[idx].localPosition.z);
                    // Advancing here means a rejected slot is not retried; the next try uses the
                    // following slot.
                    idx++;
                }
                else
                {
                    pos = 1f * UnityEngine.Random.insideUnitCircle;
                    // The shift is along local z, since the 2D y becomes z in the returned vector.
                    pos.y += 0.5f;
                }

                bool invalid = false;
                foreach (var c in _congs)
                {
                    var v = c.transform.localPosition;
                    var v2 = new Vector2(v.x, v.z);
                    if ((v2 - pos).sqrMagnitude < 0.09f)
                    {
                        invalid = true;
                        break;
                    }
                }

                if (invalid)
                    continue;

                return new Vector3(pos.x, 0, pos.y);
            }

            return Vector3.zero;
        }

        void ClearCongs()
        {
            foreach (var c in _congs)
            {
                Destroy(c.gameObject);
            }

            _congs.Clear();
        }

        private DungeonMap _map;
        public Action<CongUnit> OnUnitDestroyed;

        DungeonMap Map
        {
            get
            {
                if (_map == null)
                    _map = FindObjectOfType<DungeonMap>();
                return _map;
            }
        }

        public bool CanSeePlayer(Vector2Int p)
        {
            return Map.CanSee(Coords, p);
        }

        /// <summary>
        /// Rolls to hit separately for every figure and returns the summed damage. Unity's integer
        /// Random.Range excludes the upper bound, so damage rolls run from damage.x to damage.y -
        /// 1.
        /// </summary>
        public int Explosion(float hit, Vector2Int damage)
        {
            int dmg = 0;
            foreach (var c in _congs)
            {
                if (UnityEngine.Random.Range(0f, 1f) <= hit)
                {
                    int damageDealt = UnityEngine.Random.Range(damage.x, damage.y);
                    c.ShotHit(damageDealt);
                    dmg += damageDealt;
                }
            }

            return dmg;
        }

        /// <summary>
        /// One hit roll; on success a single random figure takes damage from damage.x to damage.y -
        /// 1, otherwise 0 is returned.
        /// </summary>
        public int AttackCong(float hit, Vector2Int damage)
        {
            if (UnityEngine.Random.Range(0f, 1f) > hit)
                return 0;
            var randomCong = _congs[UnityEngine.Random.Range(0, _congs.Count)];
            int damageDealt = UnityEngine.Random.Range(damage.x, damage.y);
            randomCong.ShotHit(damageDealt);
            return damageDealt;
        }

        /// <summary>
        /// Faces the group opposite to the player's rotation before the figures attack.
        /// </summary>
        public void DoTurn(Action onFinished)
        {
            transform.rotation =
                Quaternion.Inverse(GameManager.Instance.playerControl.transform.rotation);
            StartCoroutine(CombatTurn(onFinished));
        }

        /// <summary>
        /// Each figure attacks only after the previous one signals completion through its callback,
        /// one frame check at a time. Dead figures are skipped, and attacks stop once the game is
        /// over.
        /// </summary>
        IEnumerator CombatTurn(Action onFinished)
        {
            for (int i = 0; i < _congs.Count; i++)
            {
                var c = _congs[i];
                if (c.Hp > 0 && GameManager.Instance.State != GameManager.GameState.GameOver)
                {
                    bool waiting = true;
                    c.Attack(() => { waiting = false; });

                    while (waiting)
                    {
                        yield return null;
                    }
                }
            }

            // Cover fire lasts only until the end of this group's attack phase.
            underCoverFire = false;

            // GameManager's AiTurn waits on this callback before moving to the next group.
            onFinished();
        }

        public void StartGame()
        {
            inCombat = false;

            Coords = DungeonTile.GetCoords(transform.position, null, false);
        }

        /// <summary>
        /// Calling StartUnit again destroys the current figures before building a fresh set.
        /// </summary>
        public void StartUnit()
        {
            if (_congs == null)
                _congs = new List<CongVisual>();
            else
                ClearCongs();

            // Hides the placeholder shown before contact, if one is assigned.
            if (disableOnStartUnit != null)
                disableOnStartUnit.SetActive(false);

            if (preparedCongs != null)
            {
                var congList = preparedCongs.GetComponentsInChildren<CongVisual>();
                foreach (var c in congList)
                {
                    _congs.Add(c);
                    c.Initialize(congHp, this, false);
                    c.OnDeath += CongOnOnDeath;
                }
            }

            // Prepared figures count toward the total: with 2 prepared and startEnemyCount 3, one
            // figure is spawned; with 5 prepared, none are and startEnemyCount becomes 5.
            startEnemyCount = Mathf.Max(startEnemyCount, _congs.Count);
            var parent = transform;
            while (_congs.Count < startEnemyCount)
            {
                var p = GetPosition(_congs.Count, startEnemyCount);
                // The offset is added to the unit's world position and the figure is parented to
                // this unit.
                var cong = Instantiate(congPrefab.gameObject, p + parent.position,
                    Quaternion.identity, parent).GetComponent<CongVisual>();
                _congs.Add(cong);

                cong.Initialize(congHp, this, true);

                cong.OnDeath += CongOnOnDeath;
            }

            inCombat = true;
            underCoverFire = false;
        }

        /// <summary>
        /// Removing the last figure ends the group: listeners are told first, then this GameObject
        /// is destroyed.
        /// </summary>
        private void CongOnOnDeath(CongVisual obj)
        {
            _congs.Remove(obj);

            if (_congs.Count <= 0)
            {
                OnUnitDestroyed?.Invoke(this);
                Destroy(gameObject);
            }
        }
    }
}
