/*
 * Drives the combat HUD from GameManager events: one of three pages (character choice, action
 * choice, enemy turn) is shown at a time, and the player character whose action is chosen next is
 * tracked and highlighted on the party icons. Game-state and turn changes both lead into
 * UpdateState, which sets State. Setting State swaps the active page and clears the selection
 * outside the two player-input states. Selecting a character that can still act moves to action
 * selection, and after each player action the next character that has not yet acted is picked
 * automatically.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Ui
{
    public class CombatInterface : MonoBehaviour
    {
        public List<PlayerIcon> icons;

        public GameObject characterSelection;
        public GameObject actionSelection;
        public GameObject enemyAction;

        Dictionary<CombatStateEnum, GameObject> _combatPages;

        CombatStateEnum _state;

        CombatStateEnum State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                foreach (var kvp in _combatPages)
                {
                    if (kvp.Value != null)
                    {
                        bool v = kvp.Key == value;
                        // The matching page is switched off and on again so that its OnEnable runs
                        // even if the page was already shown; CombatActionInterface relies on this
                        // to rebuild its buttons when another character is picked.
                        if (v)
                        {
                            kvp.Value.SetActive(false);
                        }
                        kvp.Value.SetActive(v);
                    }
                }

                if (value != CombatStateEnum.CharacterSelection 
                    && value != CombatStateEnum.ActionSelection)
                {
                    // Assigning null through the property does not set State again, so this does
                    // not recurse.
                    SelectedCharacter = null;
                }
            }
        }

        IEnumerator Start()
        {
            // Waits frame by frame until the GameManager has registered its instance, since every
            // subscription below needs it.
            while (Dungeon.GameManager.Instance == null)
            {
                yield return null;
            }

            Dungeon.GameManager.Instance.OnStateChanged += OnStateChanged;
            Dungeon.GameManager.Instance.OnPlayersTurnChanged += OnPlayersTurnChanged;

            // Maps each combat state to its page; NoCombat and RoundStart have no page, so
            // entering either of them hides all three.
            _combatPages = new Dictionary<CombatStateEnum, GameObject>
            {
                { CombatStateEnum.CharacterSelection, characterSelection },
                { CombatStateEnum.ActionSelection, actionSelection },
                { CombatStateEnum.EnemyAction, enemyAction },
            };

            foreach (PlayerIcon icon in icons)
            {
                icon.OnClicked += IconOnOnClicked;
            }

            foreach (PlayerCharacter p in Dungeon.GameManager.Instance.players)
            {
                p.OnTurnAction += PlayerOnOnTurnAction;
            }
        }

        void PlayerOnOnTurnAction()
        {
            // any char left?
            foreach (PlayerCharacter livePlayer in Dungeon.GameManager.Instance.livePlayers)
            {
                if (livePlayer.Hp != 0 && !livePlayer.usedTurn)
                {
                    SelectedCharacter = livePlayer;
                    return;
                }
            }
        }

        void OnDestroy()
        {
            foreach (PlayerIcon icon in icons)
            {
                icon.OnClicked -= IconOnOnClicked;
            }

            // Icon handlers are removed first because they do not depend on the GameManager, which
            // may already be gone.
            if (Dungeon.GameManager.Instance == null)
            {
                return;
            }

            Dungeon.GameManager.Instance.OnStateChanged -= OnStateChanged;
            Dungeon.GameManager.Instance.OnPlayersTurnChanged -= OnPlayersTurnChanged;
            
            foreach (PlayerCharacter p in Dungeon.GameManager.Instance.players)
            {
                p.OnTurnAction -= PlayerOnOnTurnAction;
            }
        }

        void IconOnOnClicked(PlayerIcon obj)
        {
            // Clicks on party icons are ignored during the enemy turn and outside combat.
            if (State != CombatStateEnum.CharacterSelection && State != CombatStateEnum.ActionSelection)
            {
                return;
            }

            SelectedCharacter = obj.player;
        }

        void UpdateState()
        {
            if (Dungeon.GameManager.Instance.State == Dungeon.GameManager.GameState.InCombat)
            {
                if (Dungeon.GameManager.Instance.PlayersTurn)
                {
                    State = CombatStateEnum.CharacterSelection;
                    // Preselects the first living player, so livePlayers must not be empty; if
                    // that player cannot act, the setter ignores it and the state stays at
                    // CharacterSelection.
                    SelectedCharacter = Dungeon.GameManager.Instance.livePlayers[0];
                }
                else
                {
                    State = CombatStateEnum.EnemyAction;
                }
            }
            else
            {
                State = CombatStateEnum.NoCombat;
            }
        }

        void OnPlayersTurnChanged(bool obj)
        {
            UpdateState();
        }

        void OnStateChanged(Dungeon.GameManager.GameState obj)
        {
            UpdateState();
        }

        PlayerCharacter _selectedCharacter;

        public PlayerCharacter SelectedCharacter
        {
            get
            {
                return _selectedCharacter;
            }
            set
            {
                if (value != null)
                {
                    // Characters that already used their turn or have no hp left are rejected
                    // without touching the selection or the icons.
                    if (value.usedTurn || value.Hp <= 0)
                    {
                        return;
                    }
                    _selectedCharacter = value;
                    // ActionSelection is a selection state, so its setter keeps the selection; it
                    // also re-enables the action page, which refreshes the buttons for the new
                    // character.
                    State = CombatStateEnum.ActionSelection;
                }
                else
                {
                    _selectedCharacter = null;
                }

                foreach (PlayerIcon playerIcon in icons)
                {
                    // Only icons whose player matches are highlighted, and with no selection all
                    // highlights are cleared.
                    playerIcon.Selected = playerIcon.player == _selectedCharacter;
                }
            }
        }

        enum CombatStateEnum
        {
            NoCombat,
            RoundStart,

            CharacterSelection,
            ActionSelection,
            EnemyAction
        }

        void Update()
        {
            // Number keys pick party members only in CharacterSelection; in ActionSelection the
            // same keys are read by the action buttons instead.
            switch (_state)
            {
                case CombatStateEnum.CharacterSelection:
                    if (Input.GetKeyDown(KeyCode.Alpha1))
                    {
                        // Each key indexes players directly, so key 4 needs at least four entries;
                        // dead or finished characters are filtered out by the SelectedCharacter
                        // setter.
                        SelectedCharacter = Dungeon.GameManager.Instance.players[0];
                    }
                    if (Input.GetKeyDown(KeyCode.Alpha2))
                    {
                        SelectedCharacter = Dungeon.GameManager.Instance.players[1];
                    }
                    if (Input.GetKeyDown(KeyCode.Alpha3))
                    {
                        SelectedCharacter = Dungeon.GameManager.Instance.players[2];
                    }
                    if (Input.GetKeyDown(KeyCode.Alpha4))
                    {
                        SelectedCharacter = Dungeon.GameManager.Instance.players[3];
                    }
                    break;
            }
        }
    }
}
