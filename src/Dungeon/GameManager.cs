/*
 * Runs the mission: it holds the player team, the enemy groups and the game state, and drives
 * combat turns. Start wires events from players, enemy groups and the map, then plays the intro
 * radio in the Special state before switching to Free. When the player moves, any idle group that
 * can see them joins _combatCongs and combat starts. Turns go players first (enemies first on
 * ambush), then AiTurn runs each group in order and loops back to StartTurn until no groups remain
 * or the team is wiped. Story triggers call the public On* methods to grant resources and play
 * radio popups. The instance is reachable through the static Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Combat;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Dungeon
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Whole team, including dead members; livePlayers holds only those still above 0 HP.
        /// </summary>
        public List<PlayerCharacter> players;
        public List<PlayerCharacter> livePlayers;
        public WalkControl playerControl;
        public DungeonMap map;

        public GameObject ambushEffect;
        public GameObject contactEffect;
        public GameObject victoryEffect;

        public int CombatTurn { get; private set; }

        /// <summary>
        /// Every enemy group on the map that is still alive; _combatCongs is the subset currently
        /// fighting.
        /// </summary>
        private List<CongUnit> _congs;
        private List<CongUnit> _combatCongs;

        private bool foundExplosives;
        private int cachesFound;

        private void Start()
        {
            foundExplosives = false;

            CombatTurn = 0;
            _combatCongs = new List<CongUnit>();
            livePlayers = new List<PlayerCharacter>();
            foreach (var p in players)
            {
                p.StartGame();
                p.OnHpChanged += PlayerOnOnHpChanged;
                p.OnTurnAction += PlayerOnOnTurnAction;
                livePlayers.Add(p);
            }

            _congs = new List<CongUnit>();
            var congUnits = FindObjectsOfType<CongUnit>();
            _congs.AddRange(congUnits);
            foreach (var c in _congs)
            {
                c.StartGame();
                c.OnUnitDestroyed += OnUnitDestroyed;
            }

            map.OnPlayerMoved += MapOnOnPlayerMoved;

            // Special keeps the player from acting until IntroSequence sets Free.
            State = GameState.Special;
            PlayersTurn = false;

            currentObjective = "Objective: Find crashed helicopter and recover c4.";
            Ui.ConsoleWindow.Instance.Clear();
            Ui.ConsoleWindow.Instance.AddMessage(currentObjective);


            StartCoroutine(IntroSequence());
        }

        /// <summary>
        /// Shows each line as a popup, waiting for it to be closed before the next, with {0}
        /// replaced by the speaker. The speaker is the character named in the loop's check if
        /// alive, otherwise the last live player, or the default string if nobody is left.
        /// </summary>
        IEnumerator RadioCommunication(string[] comm, Action onEnd = null)
        {
            string radioMan = "Dreadford";
            foreach (var t in livePlayers)
            {
                radioMan = t.characterName;
                if (t.characterName == "Dreadford")
                    break;
            }

            foreach (var c in comm)
            {
                bool wait = true;
                Popup.Show("Radio communication", string.Format(c, radioMan), () => { wait = false; });
                while (wait)
                {
                    yield return null;
                }
            }

            onEnd?.Invoke();
        }

        IEnumerator IntroSequence()
        {
            yield return new WaitForSeconds(0.1f);

            yield return StartCoroutine(RadioCommunication(new[]
            {
                "{0}: Brothel Six, this is Gigolo one. Our chopper was shot down, we had to jump out in the jungle. Over.",
                "Brothel six: Roger. Can you finish the mission? Over.",
                "{0}: The bomb was in the chopper. We see a smoke from wreckage, going to check it. Over and out."
            }));

            State = GameState.Free;
        }

        /// <summary>
        /// With max true, the matching players are refilled to maxSpecialActions; otherwise they
        /// gain one more.
        /// </summary>
        void AddSpecialAction(PlayerCharacter.SpecialActionType type, bool max)
        {
            foreach (var p in livePlayers)
            {
                if (p.specialActionType == type)
                {
                    if (max)
                        p.SpecialActions = p.maxSpecialActions;
                    else
                        p.SpecialActions++;
                }
            }
        }

        void AddAirStrike()
        {
            AddSpecialAction(PlayerCharacter.SpecialActionType.Radio, false);
            Ui.ConsoleWindow.Instance.AddMessage("Gained airstrike");
        }

        void RefillGrenades()
        {
            AddSpecialAction(PlayerCharacter.SpecialActionType.Grenade, true);
            Ui.ConsoleWindow.Instance.AddMessage("Grenades refilled");
        }

        void RefillMedikits()
        {
            AddSpecialAction(PlayerCharacter.SpecialActionType.Medic, true);
            Ui.ConsoleWindow.Instance.AddMessage("Medikits refilled");
        }

        void PlayRadio(string[] comm, Action onEnd)
        {
            StartCoroutine(RadioCommunication(comm, onEnd));
        }

        /// <summary>
        /// Holds the game in Special while the popups play and returns it to Free when the last one
        /// closes.
        /// </summary>
        void SimpleComm(string[] comm)
        {
            State = GameState.Special;
            PlayRadio(comm, () => { State = GameState.Free; });
        }

        public void OnPoint1()
        {
            AddAirStrike();
            SimpleComm(new[]
            {
                "{0}: Brothel Six, lot of Charlie here, but we're moving towards the chopper wreckage. Over.",
                "Brothel six: Roger. There's a gunship ready for airstrike, use it if you'll need it. Out."
            });
        }

        /// <summary>
        /// Marks the explosives as found, which OnFoundEntrance requires before ending the mission.
        /// </summary>
        public void OnWreckage()
        {
            AddAirStrike();
            foundExplosives = true;
            SimpleComm(new[]
            {
                "{0}: Brothel Six, we found the wreckage and recovered the bomb. Over.",
                "Brothel six: Roger, find Charlie's hole and blow it. Sending you another gunship. Over and out."
            });
            currentObjective = "Objective: Find entrance to Charlie's tunnels.";
            Ui.ConsoleWindow.Instance.AddMessage(currentObjective);
        }

        public void OnHugeCongArmy()
        {
            AddAirStrike();
            SimpleComm(new[]
            {
                "{0}: Brothel Six, we see a lot of Charlie. Not sure if we can get over them. Over.",
                "Brothel six: Gigolo one, you must be close to tunnels. Sending you another gunship. Over and out."
            });
        }

        /// <summary>
        /// Loads the outro scene only after OnWreckage; before that it only plays a radio line.
        /// </summary>
        public void OnFoundEntrance()
        {
            if (foundExplosives)
            {
                Debug.Log("FINISHED!");
                UnityEngine.SceneManagement.SceneManager.LoadScene("Outro");
            }
            else
            {
                SimpleComm(new[]
                {
                    "{0} This is entrance to the tunnels. We must find the bomb first."
                });
            }
        }

        /// <summary>
        /// Every cache refills grenades and medikits; from the third cache on (cachesFound 3, 4,
        /// ...) it also grants an airstrike.
        /// </summary>
        public void OnCacheFound()
        {
            cachesFound++;

            RefillGrenades();
            RefillMedikits();

            if (cachesFound > 2)
            {
                AddAirStrike();

                SimpleComm(new[]
                {
                    "{0}: Brothel Six, this is Gigolo one. We found and looted Charlie's cache. Over.",
                    "Brothel six: Good job. Sending you another gunship. Over and out."
                });
            }
            else
            {
                SimpleComm(new[]
                {
                    "{0}: Brothel Six, this is Gigolo one. We found and looted Charlie's cache. Over.",
                    "Brothel six: Roger, Gigolo one. Over and out."
                });
            }
        }

        /// <summary>
        /// Called by a group as it destroys itself; removes it from both lists and ends combat when
        /// no fighting group is left.
        /// </summary>
        private void OnUnitDestroyed(CongUnit obj)
        {
            _combatCongs.Remove(obj);
            _congs.Remove(obj);
            obj.OnUnitDestroyed -= OnUnitDestroyed;

            if (_combatCongs.Count == 0)
            {
                FinishCombat();
            }
        }

        public enum GameState
        {
            Free,
            InCombat,
            GameOver,
            Special
        }

        public Action<GameState> OnStateChanged;
        public Action<bool> OnPlayersTurnChanged;

        private GameState _state;
        public string currentObjective;

        private bool _playersTurns;

        /// <summary>
        /// Every assignment raises OnStateChanged, even when the value is unchanged.
        /// </summary>
        public GameState State
        {
            get => _state;
            private set
            {
                _state = value;
                OnStateChanged?.Invoke(value);
            }
        }

        public bool PlayersTurn
        {
            get => _playersTurns;
            set
            {
                _playersTurns = value;
                OnPlayersTurnChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// A move is blocked when its target tile holds any living enemy group, whether or not it
        /// is in combat.
        /// </summary>
        public bool CanWalk(Vector2Int v, Vector2Int move)
        {
            var target = v + move;
            foreach (var c in _congs)
            {
                if (c.Coords == target)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each idle group that can see the player is started and joins combat. If the game is
        /// Free, combat begins, as an ambush if any joining group has reportAsAmbush. Otherwise
        /// groups that joined while others were already listed are reported as reinforcements.
        /// Within one pass, the first group added to an empty list is not counted, so two groups
        /// spotting the player at once give a count of 1.
        /// </summary>
        private void MapOnOnPlayerMoved()
        {
            bool ambushFlag = false;

            var pCoord = playerControl.Coords;
            int newEnemyCount = 0;
            foreach (var c in _congs)
            {
                if (!c.inCombat && c.CanSeePlayer(pCoord))
                {
                    if (c.reportAsAmbush)
                        ambushFlag = true;
                    c.StartUnit();
                    if (_combatCongs.Count > 0)
                        newEnemyCount++;
                    _combatCongs.Add(c);
                }
            }

            if (_combatCongs.Count > 0)
            {
                if (State == GameState.Free)
                {
                    StartCombat(ambushFlag);
                }
                else
                {
                    if (newEnemyCount > 0)
                    {
                        Ui.ConsoleWindow.Instance.AddMessage($"Enemy reinforcements: {newEnemyCount} units!");
                        contactEffect.SetActive(true);
                    }
                }
            }
        }

        PlayerCharacter GetRandomAliveCharacter()
        {
            if (livePlayers.Count == 0)
                return null;
            return livePlayers[Random.Range(0, livePlayers.Count)];
        }

        /// <summary>
        /// Lowest HP among live players; ties keep the earlier one, and an empty list gives null.
        /// </summary>
        public PlayerCharacter GetMostWoundedPlayer()
        {
            int hp = Int32.MaxValue;
            PlayerCharacter result = null;
            foreach (var lp in livePlayers)
            {
                if (lp.Hp < hp)
                {
                    result = lp;
                    hp = lp.Hp;
                }
            }

            return result;
        }

        public void AttackRandomCharacter(float toHit, Vector2Int damage)
        {
            var c = GetRandomAliveCharacter();
            c.AttackPlayer(toHit, damage);
        }

        /// <summary>
        /// Always targets the first group that joined combat.
        /// </summary>
        public CongUnit GetEnemyTarget()
        {
            if (_combatCongs.Count > 0)
                return _combatCongs[0];
            Debug.LogError("No enemies!");
            return null;
        }

        /// <summary>
        /// Resets the turn counter and notifies each live player before the first turn.
        /// </summary>
        void StartCombat(bool isAmbush = false)
        {
            CombatTurn = 0;
            State = GameState.InCombat;
            Ui.ConsoleWindow.Instance.Clear();
            Ui.ConsoleWindow.Instance.AddMessage("COMBAT STARTED!");

            foreach (var p in livePlayers)
            {
                p.OnStartCombat();
            }

            if (isAmbush)
                ambushEffect.SetActive(true);
            else
                contactEffect.SetActive(true);
            // An ambush makes the first turn an enemy turn.
            StartTurn(isAmbush);
        }

        /// <summary>
        /// Every team member gets StartTurn, dead ones included; CombatTurn counts from 1 in each
        /// combat.
        /// </summary>
        void StartTurn(bool isAmbush)
        {
            foreach (var p in players)
            {
                p.StartTurn();
            }

            CombatTurn++;
            Ui.ConsoleWindow.Instance.AddMessage($"Turn {CombatTurn} started.");

            if (isAmbush)
            {
                PlayersTurn = false;
                StartCoroutine(AiTurn());
            }
            else
            {
                PlayersTurn = true;
            }
        }

        /// <summary>
        /// Runs after any player action and hands over to the enemies only when every player with
        /// HP other than 0 has used their turn. With three players where one is dead, both living
        /// ones must act.
        /// </summary>
        void PlayerOnOnTurnAction()
        {
            foreach (var p in players)
            {
                if (p.Hp != 0 && !p.usedTurn)
                    return;
            }

            PlayersTurn = false;
            StartCoroutine(AiTurn());
        }

        /// <summary>
        /// Groups act one after another, each waiting for its DoTurn callback. Groups destroyed
        /// meanwhile leave _combatCongs through OnUnitDestroyed, which also ends combat when the
        /// list empties.
        /// </summary>
        IEnumerator AiTurn()
        {
            for (int i = 0; i < _combatCongs.Count; i++)
            {
                var c = _combatCongs[i];
                bool waiting = true;
                c.DoTurn(() => { waiting = false; });
                while (waiting)
                {
                    yield return null;
                }
            }

            // With groups remaining and the team alive, a new player turn begins.
            if (_combatCongs.Count > 0 && State != GameState.GameOver)
                StartTurn(false);
        }

        void FinishCombat()
        {
            victoryEffect.SetActive(true);
            State = GameState.Free;
            Ui.ConsoleWindow.Instance.AddMessage("VICTORY!");
            // Repeats the objective so the player sees what to do next after the combat console
            // clear.
            Ui.ConsoleWindow.Instance.AddMessage(currentObjective);
        }

        public static GameManager Instance { get; private set; }

        /// <summary>
        /// Singleton access: the latest enabled GameManager is Instance, and other components read
        /// it during their own OnEnable.
        /// </summary>
        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            foreach (var p in players)
            {
                p.OnHpChanged -= PlayerOnOnHpChanged;
                p.OnTurnAction -= PlayerOnOnTurnAction;
            }

            map.OnPlayerMoved -= MapOnOnPlayerMoved;

            foreach (var c in _congs)
            {
                c.OnUnitDestroyed -= OnUnitDestroyed;
            }

            Instance = null;
        }

        /// <summary>
        /// A member at 0 HP or below is removed from livePlayers once; Remove returns false
        /// afterward, so the KIA message appears only once. The game ends when no member has HP
        /// above 0.
        /// </summary>
        private void PlayerOnOnHpChanged()
        {
            bool team_wiped = true;
            foreach (var p in players)
            {
                if (p.Hp > 0)
                {
                    team_wiped = false;
                }
                else if (livePlayers.Remove(p))
                {
                    Ui.ConsoleWindow.Instance.AddMessage($"{p.characterName} KIA!");
                }
            }

            if (team_wiped)
            {
                State = GameState.GameOver;
                Ui.ConsoleWindow.Instance.AddMessage($"TEAM ANNIHILATED!");
            }
        }

        public static void RestartGame()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("Mission1");
        }
    }
}
