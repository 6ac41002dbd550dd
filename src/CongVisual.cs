/*
 * Animates one enemy figure and runs its part in combat. Initialize picks an entry state.
 * LateUpdate then turns the figure toward the WalkControl object and moves it each frame from
 * finalPosition, based on _state and timer. ShotHit subtracts damage and switches to Hit or Dying,
 * and Dying hands off to a coroutine that raises OnDeath and then destroys the object. Attack
 * starts a coroutine that waits for Standing, asks GameManager to attack a random character and
 * calls the supplied callback when the shot pose ends.
 */
using System;
using System.Collections;
using Combat;
using Dungeon;
using UnityEngine;
using Random = UnityEngine.Random;

public class CongVisual : MonoBehaviour
{
    public SpriteRenderer congSprite;
    public Sprite congStanding;
    public Sprite congShooting;
    private float timer;

    private enum CongState
    {
        Standing, Shooting, JumpUp, JumpIn, Dying, Hit
    }
    /// <summary>
    /// Selects the motion in LateUpdate. JumpIn, JumpUp and Hit time out back to Standing, while
    /// Dying never leaves.
    /// </summary>
    private CongState _state;

    private int _hp;

    public event Action<CongVisual> OnHpChange;
    public int Hp
    {
        get { return _hp; }
        set
        {
            _hp = value;
            // Raised on every assignment, including the starting value set in Initialize, even
            // when the value is unchanged.
            OnHpChange?.Invoke(this);
        }
    }

    public event Action<CongVisual> OnDeath;

    public GameObject bloodEffect;
    public GameObject shootEffect;
    public GameObject deadEffect;

    private CongUnit _unit;
    private Vector3 startJump;
    private Vector3 finalPosition;
    private Transform tr;
    private Transform walkerTransform;

    private void OnEnable()
    {
        tr = transform;
        // Captures the placed position as the rest point, and a random timer puts the standing
        // sway of different figures out of step.
        finalPosition = tr.localPosition;
        timer = Random.Range(0.0f, 5.0f);
    }

    public void Initialize(int startingHp, CongUnit unit, bool jumpIn = false)
    {
        _unit = unit;

        // Flips the sprite horizontally at random, about half the time.
        congSprite.flipX = Random.Range(0.0f, 1.0f) > 0.5f;
        congSprite.sprite = congStanding;
        _state = CongState.Standing;

        Hp = startingHp;
       
        if (jumpIn)
        {
            _state = CongState.JumpIn;
            finalPosition = transform.localPosition;
            // The jump starts up to 5 units away on X and Z from the rest position, and LateUpdate
            // arcs the figure in from there over half a second.
            startJump = finalPosition - new Vector3(
                            Random.Range(-5.0f, 5.0f), 0.0f, Random.Range(-5.0f, 5.0f) 
                        );
        }
        else if (Mathf.Abs(transform.localPosition.y) < 0.01f)
        {
            // A figure already at ground height, within 0.01, skips any jump and just stands.
            _state = CongState.Standing;
            timer = Random.Range(0.0f, 5.0f);
        }
        else
        {
            // A raised figure drops straight down to y = 0 from where it was placed.
            finalPosition = transform.localPosition;
            startJump = finalPosition;
            finalPosition.y = 0.0f;
            _state = CongState.JumpUp;
        }

        // Zeroed after the branches so the chosen jump begins at the start of its interpolation.
        timer = 0.0f;
    }

    private void LateUpdate()
    {
        // The WalkControl is looked up once and cached, and LookAt keeps the figure facing it
        // every frame.
        if (walkerTransform == null)
        {
            var walker = FindObjectOfType<WalkControl>();
            walkerTransform = walker.transform;
        }
        tr.LookAt(walkerTransform);

        timer += Time.deltaTime;
        switch (_state)
        {
            case CongState.Standing:
                // A slow sway of 0.02 units with a period of about 3.1 s. Shooting uses a faster,
                // wider jitter.
                tr.localPosition = finalPosition + new Vector3(0.02f * Mathf.Sin(timer * 2.0f), 0.0f, 0.0f);
                break;
            case CongState.Shooting:
                tr.localPosition = finalPosition + new Vector3(0.05f * Mathf.Sin(timer * 30.0f), 0.0f, 0.0f);
                break;
            case CongState.JumpIn:
            {
                // The jump lasts 0.5 s: timer * 2 runs the lerp from 0 to 1, and sin(2πt) adds a
                // hop that peaks 1 unit high at t = 0.25 and returns to 0 at t = 0.5.
                if (timer > 0.5f)
                {
                    tr.localPosition = finalPosition;
                    _state = CongState.Standing;
                    timer = Random.Range(0.0f, 5.0f);
                }
                else
                {
                    var pos = Vector3.Lerp(startJump, finalPosition, timer * 2.0f);
                    pos.y += Mathf.Sin(2.0f * timer * Mathf.PI);
                    tr.localPosition = pos;
                }
                break;
            }
            case CongState.JumpUp:
                // The drop takes 0.25 s, so the lerp factor is timer * 4.
                if (timer > 0.25f)
                {
                    tr.localPosition = finalPosition;
                    _state = CongState.Standing;
                    timer = Random.Range(0.0f, 5.0f);
                }
                else
                {
                    tr.localPosition = Vector3.Lerp(startJump, finalPosition, timer * 4.0f);
                }
                break;
            case CongState.Hit:
                tr.localPosition = finalPosition + new Vector3(0.0f, 0.0f, 0.05f * Mathf.Sin(timer * 30.0f));
                // After 0.5 s of shaking along Z the figure returns to Standing and the blood
                // effect is hidden.
                if (timer > 0.5f)
                {
                    _state = CongState.Standing;
                    bloodEffect.SetActive(false);
                }
                break;
            case CongState.Dying:
                // Shakes for 0.5 s, then sinks 2 units per second. By the time DeathAnimation
                // destroys the object at 1.0 s, the figure has sunk 1 unit.
                var yOff = timer > 0.5f ? -2.0f * (timer - 0.5f): 0.0f;
                tr.localPosition = finalPosition + new Vector3(0.05f * Mathf.Sin(timer * 30.0f), yOff, 0.0f);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    public void Attack(Action onFinish)
    {
        StartCoroutine(AttackAnimation(onFinish));
    }

    public void ShotHit(int hit)
    {
        // Goes through the Hp setter, so OnHpChange fires before the outcome is chosen.
        Hp -= hit;
        if (Hp <= 0)
        {
            deadEffect.SetActive(true);
            // The timer restarts at 0 so the Dying motion and DeathAnimation's waits line up.
            timer = 0.0f;
            _state = CongState.Dying;
            StartCoroutine(DeathAnimation());
        }
        else
        {
            bloodEffect.SetActive(true);
            _state = CongState.Hit;
            timer = 0.0f;    
        }
    }

    private IEnumerator DeathAnimation()
    {
        // OnDeath is raised halfway through, as the figure starts sinking, and destruction follows
        // half a second later.
        yield return new WaitForSeconds(0.5f);
        OnDeath?.Invoke(this);
        yield return new WaitForSeconds(0.5f);
        Destroy(gameObject);
    }

    private IEnumerator AttackAnimation(Action onFinish)
    {
        // Polls once per frame until the figure is back in Standing, so an attack ordered mid-jump
        // or mid-hit waits for that to finish.
        while (_state != CongState.Standing)
        {
            yield return null;
        }
        shootEffect.SetActive(true);
        // The base hit chance of 0.7 drops to 0.5 while the unit is flagged as under covering
        // fire, which PlayerCharacter's covering fire sets.
        float chanceToHit = 0.7f;
        if (_unit.underCoverFire)
        {
            chanceToHit = 0.5f;
        }
        GameManager.Instance.AttackRandomCharacter(chanceToHit, new Vector2Int(1, 8));
        _state = CongState.Shooting;
        congSprite.sprite = congShooting;
        // Holds the shooting pose for 0.5 s of frame time before restoring Standing and calling
        // onFinish.
        for (float time = 0.0f; time < 0.5f; time += Time.deltaTime)
        {
            yield return null;
        }
        shootEffect.SetActive(false);
        congSprite.sprite = congStanding;
        _state = CongState.Standing;
        onFinish();
    }
}
