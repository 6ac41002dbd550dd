/*
 * Holds one squad member's combat state: health, special-action charges, cover level, a turn flag
 * and a pending airstrike countdown. GetPossibleActions lists actions in the same slot order that
 * PerformAction dispatches on, and that layout depends on specialActionType. Each action acts on
 * GameManager's current enemy target, logs to the console window and ends in FinishAction, which
 * sets usedTurn and raises OnTurnAction. StartTurn clears usedTurn and maximum cover and advances
 * the airstrike countdown, while OnMovement and OnStartCombat clear cover between turns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerCharacter : MonoBehaviour
{
    public enum SpecialActionType
    {
        None, Medic, Grenade, Radio
    }

    public string characterName = "Soldier";

    public RandomAudioPlayer hitSounds;
    
    public int maxHp = 64;

    /// <summary>
    /// Kept within 0 to maxHp by the setter, and StartGame raises it to maxHp.
    /// </summary>
    private int _hp = 1;

    public event Action OnHpChanged;
    public int Hp
    {
        get { return _hp; }
        set
        {
            // Clamping absorbs overheal and overkill. Reaching 0 shows the man-down effect, and
            // OnHpChanged fires on every set.
            _hp = Mathf.Clamp(value, 0, maxHp);
            if (_hp == 0)
            {
                manDownEffect.SetActive(true);
            }
            OnHpChanged?.Invoke();
        }
    }

    public GameObject shotEffect;
    public GameObject burstEffect;
    public GameObject fullAutoEffect;
    public GameObject coverFireEffect;
    public GameObject medikitEffect;
    public GameObject grenadeEffect;
    public GameObject radioEffect;
    public GameObject airstrikeEffect;
    public GameObject manDownEffect;
    
    public event Action OnSpecialActionsChanged;
    public int SpecialActions
    {
        get { return _specialActions; }
        set
        {
            // Clamped to 0 to maxSpecialActions, so decrementing at 0 leaves 0.
            _specialActions = Mathf.Clamp(value, 0, maxSpecialActions);
            OnSpecialActionsChanged?.Invoke();
        }
    }

    public int startSpecialActions;
    public int maxSpecialActions = 3;
    private int _specialActions;

    /// <summary>
    /// Two cover levels: the first Take cover sets _inCover and the second sets _inMaxCover. A hit
    /// and StartTurn clear only the maximum level.
    /// </summary>
    private bool _inCover;
    private bool _inMaxCover;

    /// <summary>
    /// Airstrike state: the number of turns counted since the call, and whether a strike is
    /// pending.
    /// </summary>
    private int _countdown;
    private bool _waitingForCountdown;

    public void StartGame()
    {
        Hp = maxHp;
        SpecialActions = startSpecialActions;
        _inCover = false;
        _inMaxCover = false;
    }

    public void AttackPlayer(float chanceToHit, Vector2Int damage)
    {
        // Cover lowers the attacker's chance. With a base of 0.7, maximum cover leaves 0.2 and
        // normal cover leaves 0.5.
        if (_inMaxCover)
        {
            chanceToHit -= 0.5f;
        }
        else if (_inCover)
        {
            chanceToHit -= 0.2f;
        }

        // A roll in the 0 to 1 range that is above the reduced chance is a miss.
        if (UnityEngine.Random.Range(0.0f, 1.0f) > chanceToHit)
        {
            // miss
            return;
        }

        // Any hit knocks the character out of maximum cover, but normal cover stays.
        _inMaxCover = false;
        // Integer Random.Range excludes the upper bound, so damage (1, 8) deals 1 to 7.
        var hp = UnityEngine.Random.Range(damage.x, damage.y);
        Hp -= hp;
        Ui.ConsoleWindow.Instance.AddMessage($"{characterName} was hit for {hp}.");
        hitSounds.PlayRandom();
    }

    public event Action OnTurnAction;
    public SpecialActionType specialActionType;
    
    public bool usedTurn;

    /// <summary>
    /// Rolls AttackCong the given number of times against the current enemy target and sums the
    /// damage into one console line. With no target it returns null before FinishAction, so the
    /// turn is not marked as used.
    /// </summary>
    private Combat.CongUnit PerformAttack(int attacks, float toHit, Vector2Int damage)
    {
        var target = Dungeon.GameManager.Instance.GetEnemyTarget();
        if (target == null)
        {
            Debug.LogError("No target?!");
            return null;
        }

        int total = 0;
        for (int i = 0; i < attacks; ++i)
        {
            total += target.AttackCong(toHit, damage);
        }

        if (total > 0)
        {
            Ui.ConsoleWindow.Instance.AddMessage($"{characterName} hits Charlie for {total}");
        }
        else
        {
            Ui.ConsoleWindow.Instance.AddMessage($"{characterName} missed");
        }

        FinishAction();
        
        return target;
    }

    /// <summary>
    /// Attack profiles: a single shot is 1 × 0.8, burst is 3 × 0.6, full auto is 6 × 0.6 and
    /// covering fire is 6 × 0.2, all with a 1 to 8 damage range.
    /// </summary>
    private void ShootNormal()
    {
        shotEffect.SetActive(true);
        PerformAttack(1, 0.8f, new Vector2Int(1, 8));
    }
    private void ShootBurst()
    {
        burstEffect.SetActive(true);
        PerformAttack(3, 0.6f, new Vector2Int(1, 8));
    }

    private void ShootFullAuto()
    {
        fullAutoEffect.SetActive(true);
        PerformAttack(6, 0.6f, new Vector2Int(1, 8));
    }
    
    private void ShootCoverFire()
    {
        coverFireEffect.SetActive(true);
        var target = PerformAttack(6, 0.2f, new Vector2Int(1, 8));
        if (target != null)
        {
            // Flags the enemy unit, which makes CongVisual's shots use a 0.5 hit chance instead of
            // 0.7.
            target.underCoverFire = true;   
        }
    }

    private void UseGrenade()
    {
        --SpecialActions;
        grenadeEffect.SetActive(true);
        var target = Dungeon.GameManager.Instance.GetEnemyTarget();
        if (target == null)
        {
            Debug.LogError("No target");
            return;
        }

        // Explosion returns the total damage it dealt, and the log reports that total.
        var hp = target.Explosion(0.8f, new Vector2Int(5, 15));
        Ui.ConsoleWindow.Instance.AddMessage($"{characterName} threw grenade, causing {hp} total damage");

        FinishAction();
    }

    private void UseMedikit()
    {
        medikitEffect.SetActive(true);
        --SpecialActions;
        var healed = Dungeon.GameManager.Instance.GetMostWoundedPlayer();
        // The bandage roll is 10 to 19, and the logged amount is the real gain after clamping. For
        // example, 60 of 64 HP plus 15 is logged as 4.
        int toBandage = UnityEngine.Random.Range(10, 20);
        int oldHp = healed.Hp;
        healed.Hp += toBandage;
        toBandage = healed.Hp - oldHp;
        Ui.ConsoleWindow.Instance.AddMessage($"{characterName} bandaged {healed.characterName} for {toBandage} HP");
        FinishAction();
    }

    private void UseRadio()
    {
        radioEffect.SetActive(true);
        --SpecialActions;
        // Arms the countdown. StartTurn increments it and fires at 2, so the strike lands on the
        // second StartTurn after this call.
        _waitingForCountdown = true;
        _countdown = 0; 
        
        Ui.ConsoleWindow.Instance.AddMessage(
            $"{characterName} called airstrike. Enemy will be bombarded in 2 turns."
        );
        FinishAction();
    }

    private void TakeCover()
    {
        // A second Take cover while already in cover upgrades to maximum cover.
        if (_inCover)
        {
            _inMaxCover = true;
            Ui.ConsoleWindow.Instance.AddMessage($"{characterName} hunkers down for maximum cover.");
        }
        else
        {
            _inCover = true;
            Ui.ConsoleWindow.Instance.AddMessage($"{characterName} takes cover.");
        }

        FinishAction();
    }

    private void FinishAction()
    {
        // usedTurn is set before OnTurnAction is raised, so handlers see the turn as spent.
        usedTurn = true;
        OnTurnAction?.Invoke();
    }

    public void PerformAction(int idx)
    {
        // Characters without a special action map slot 0 to burst, slot 1 to full auto and slot 3
        // to covering fire. Slot 2 falls through to the shared switch below and takes cover.
        if (specialActionType == SpecialActionType.None)
        {
            switch (idx)
            {
                case 0:
                    ShootBurst();
                    return;
                case 1:
                    ShootFullAuto();
                    return;
                case 3:
                    ShootCoverFire();
                    return;
            }
        }

        switch (idx)
        {
            case 0:
                ShootNormal();
                break;
            case 1:
                ShootBurst();
                break;
            case 2:
                TakeCover();
                break;
            // Slot 3 runs the character's special action. GetPossibleActions shows that slot as a
            // null pair when no charge remains or an airstrike is pending.
            case 3: 
                switch (specialActionType)
                {                    
                    case SpecialActionType.Medic:
                        UseMedikit();
                        break;
                    case SpecialActionType.Grenade:
                        UseGrenade();
                        break;
                    case SpecialActionType.Radio:
                        UseRadio();
                        break;
                }

                break;
            default:
                Debug.LogError("Unknown action index");
                break;
        }
    }

    /// <summary>
    /// Reused between calls, so a list returned earlier changes on the next call to
    /// GetPossibleActions.
    /// </summary>
    private List<Tuple<string, string>> _actions;

    private string GetCoverHint()
    {
        if (_inCover)
        {
            return "Hunker down for maximum cover";
        }

        return "Take cover for the combat!";
    }

    /// <summary>
    /// Each entry is a label and a hint, in the slot order PerformAction uses. The null pair keeps
    /// slot 3 present so the indices stay aligned.
    /// </summary>
    public List<Tuple<string, string>> GetPossibleActions()
    {
        if (_actions == null)
        {
            _actions = new List<Tuple<string, string>>();
        }
        else
        {
            _actions.Clear();
        }
        switch (specialActionType)
        {
            case SpecialActionType.None:
                _actions.Add(new Tuple<string, string>("Burst", "Burst fire, more bullets with less chance to hit"));
                _actions.Add(new Tuple<string, string>("Full auto", "Full auto fire"));
                _actions.Add(new Tuple<string, string>("Take cover", GetCoverHint()));
                _actions.Add(new Tuple<string, string>("Covering fire", "Suppresses enemies"));
                break;
            case SpecialActionType.Medic:
            case SpecialActionType.Grenade:
            case SpecialActionType.Radio:
                _actions.Add(new Tuple<string, string>("Shoot", "Single aimed shot with good chance to hit"));
                _actions.Add(new Tuple<string, string>("Burst", "Burst fire, more bullets with less chance to hit"));
                _actions.Add(new Tuple<string, string>("Take cover", GetCoverHint()));
                if (SpecialActions == 0)
                {
                    _actions.Add(new Tuple<string, string>(null, null));
                }
                else
                {
                    switch (specialActionType)
                    {
                        case SpecialActionType.Medic:
                            _actions.Add(new Tuple<string, string>("Heal", "Bandages soldier with worst wounds"));
                            break;
                        case SpecialActionType.Grenade:
                            _actions.Add(new Tuple<string, string>("Grenade", "Throw grenade, damages all enemies"));
                            break;
                        case SpecialActionType.Radio:
                            if (_waitingForCountdown)
                            {
                                _actions.Add(new Tuple<string, string>(null, null));    
                            }
                            else
                            {
                                _actions.Add(new Tuple<string, string>("Airstrike", 
                                    "Call airstrike - enemy location will be bombed in two turns"));    
                            }
                            break;
                    }
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return _actions;
    }
    
    /// <summary>
    /// Entering combat drops all cover and cancels any pending airstrike.
    /// </summary>
    public void OnStartCombat()
    {
        _inCover = false;
        _inMaxCover = false;
        _countdown = 0;
        _waitingForCountdown = false;
    }
    
    /// <summary>
    /// Called by DungeonMap.PlayerMoved for every live character, so moving loses cover.
    /// </summary>
    public void OnMovement()
    {
        _inCover = false;
        _inMaxCover = false;
    }

    public void StartTurn()
    {
        usedTurn = false;
        // Maximum cover lasts only until this character's next turn, while ordinary cover carries
        // over.
        _inMaxCover = false;
        if (_waitingForCountdown)
        {
            _countdown++;
            // The strike uses a 0.9 chance and a 15 to 50 damage range against the current target.
            if (_countdown == 2)
            {
                airstrikeEffect.SetActive(true);
                _waitingForCountdown = false;
                var target = Dungeon.GameManager.Instance.GetEnemyTarget();
                if (target == null)
                {
                    Debug.LogError("No target");
                    return;
                }

                target.Explosion(0.9f, new Vector2Int(15, 50));
                Ui.ConsoleWindow.Instance.AddMessage("AIR STRIKE!");
            }
        }
    }
}
