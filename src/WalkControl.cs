/*
 * Moves the first-person player one grid cell at a time and turns in 90-degree steps, driven by
 * keyboard polling in Update or by UI buttons through ButtonInput. A small state machine lets only
 * one animation run at a time, and each animation is advanced by a shared timer from 0 to 1. Move
 * asks both the DungeonMap and the GameManager before committing a step. A blocked step plays a
 * short bump and returns to the start, while a free step updates Coords at once and reports the
 * arrival to the map when the walk animation ends.
 */
using System;
using Dungeon;
using UnityEngine;

public class WalkControl : MonoBehaviour
{
    private enum StateEnum
    {
        Idle,
        Rotating,
        Walking,
        WrongWalk
    }

    public DungeonMap map;
    public GameManager manager;

    /// <summary>
    /// Yaw rotations for facings 1, 2 and 3; facing 0 needs none, so its input offsets are used
    /// unchanged.
    /// </summary>
    private Quaternion r1 = Quaternion.Euler(0, 90f, 0);
    private Quaternion r2 = Quaternion.Euler(0, 180f, 0);
    private Quaternion r3 = Quaternion.Euler(0, -90f, 0);

    /// <summary>
    /// Facing index kept in the range 0 to 3, following the tile neighbour order N, E, S, W.
    /// </summary>
    private int currentRot;

    /// <summary>
    /// Read by MinimapDrawer to place the player icon.
    /// </summary>
    public Vector2 normalizedPosition;

    public Vector2Int Coords { get; private set; }

    private StateEnum state;
    
    public float walkSpeed = 2f;
    public float rotSpeed = 10f;
    
    /// <summary>
    /// Animation progress from 0 to 1, shared by all three animated states and reset to 0 whenever
    /// one starts.
    /// </summary>
    private float timer;

    private float startRot;
    private float targetRot;
    
    private Vector3 start;
    private Vector3 target;

    Transform mTrans;

    private void DoRotation()
    {
        // With rotSpeed 10 a quarter turn takes about 0.1 s; clamping to 1 makes the last frame
        // land exactly on targetRot.
        timer += Time.deltaTime * rotSpeed;

        if (timer > 1f)
        {
            timer = 1f;
            state = StateEnum.Idle;
        }

        // LerpAngle takes the short way across the 0/360 boundary, e.g. from 0 to -90.
        float r = Mathf.LerpAngle(startRot, targetRot, timer);

        mTrans.eulerAngles = new Vector3(0, r, 0);
    }

    private void DoWrongWalk()
    {
        timer += Time.deltaTime * walkSpeed;

        // The bump runs out to target during the first half of the timer and back to start in the
        // second half, e.g. timer 0.75 puts the player halfway back.
        if (timer < 0.5f)
        {
            mTrans.position = Vector3.Lerp(start, target, timer * 2);
            return;
        }
        else if (timer > 1f)
        {
            timer = 1f;
            state = StateEnum.Idle;
        }

        mTrans.position = Vector3.Lerp(target, start, 2f * (timer - 0.5f));
    }

    private void DoMovement()
    {
        timer += Time.deltaTime * walkSpeed;

        // Coords were already advanced in Move, so the map learns about the destination cell only
        // once the animation has finished.
        if (timer > 1f)
        {
            timer = 1f;
            state = StateEnum.Idle;

            map.PlayerMoved(Coords, this);
        }

        mTrans.position = Vector3.Lerp(start, target, timer);
    }

    private void Rotate(int dir)
    {
        // Starting from the current yaw rather than a stored angle keeps each turn relative to
        // where the transform actually points.
        startRot = mTrans.eulerAngles.y;
        targetRot = startRot;

        if (dir > 0)
        {
            targetRot += 90f;
        }
        else
        {
            targetRot -= 90f;
        }

        timer = 0;
        state = StateEnum.Rotating;

        // The facing index wraps, so turning left from 0 gives 3 and turning right from 3 gives 0.
        currentRot += dir;

        if (currentRot < 0)
            currentRot = 3;
        if (currentRot > 3)
            currentRot = 0;
    }

    private void Move(int x, int y)
    {
        // Input offsets are relative to the view, and rotating them by the facing turns them into
        // grid offsets, e.g. forward (0, 1) while facing 1 becomes (1, 0), one cell east.
        Vector3 offset = new Vector3(x, 0, y);

        switch (currentRot)
        {
            case 1:
                offset = r1 * offset;
                break;
            case 2:
                offset = r2 * offset;
                break;
            case 3:
                offset = r3 * offset;
                break;
        }
        
        // Rounding removes the floating-point error of the quaternion rotation, so the offset is
        // an exact unit step.
        int tx = Mathf.RoundToInt(offset.x);
        int ty = Mathf.RoundToInt(offset.z);

        Vector2Int moveVector = new Vector2Int(tx, ty);

        timer = 0;
        // Grid cells are two world units apart, matching DungeonTile.GetTilePosition.
        start = new Vector3(2 * Coords.x, 0, 2 * Coords.y);
        
        // collision
        if (!map.CanWalk(Coords, moveVector) || !manager.CanWalk(Coords, moveVector))
        {
            // A blocked step moves only a quarter cell, 0.5 of the 2-unit spacing, toward the wall
            // and leaves Coords unchanged.
            state = StateEnum.WrongWalk;
            
            target = start + 0.5f * offset;
        }
        else
        {
            target = start + 2f * offset;
            state = StateEnum.Walking;

            Coords += moveVector;
        }
    }

    public enum CommandInputEnum
    {
        Left,
        Right,
        Up,
        Back,
        
        RotateLeft,
        RotateRight,
    }
    
    private void MoveInput()
    {
        if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
        {
            Move(-1, 0);
        }
        else if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            Move(1, 0);
        }
        else if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow))
        {
            Move(0, 1);
        }
        else if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))
        {
            Move(0, -1);
        }
        else if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.Delete))
        {
            Rotate(-1);
        }
        else if (Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.End))
        {
            Rotate(1);
        }
    }

    void Awake()
    {
        mTrans = transform;
    }

    void Start()
    {
        // calculate tile position
        Coords = DungeonTile.GetCoords(mTrans.position);

        map.PlayerMoved(Coords, this);
    }

    public void ButtonInput(int command)
    {
        // Command numbers follow the CommandInputEnum order: 0 Left, 1 Right, 2 Up, 3 Back, 4
        // RotateLeft, 5 RotateRight.
        CommandInputEnum c = (CommandInputEnum)command;
        // Turning is handled before the CanInput check, so buttons can rotate an idle walker even
        // outside Free or while the menu is open.
        if (state != StateEnum.Idle)
        {
            return;
        }
        switch (c)
        {
                case CommandInputEnum.RotateLeft: 
                    Rotate(-1);
                    return;
                case CommandInputEnum.RotateRight: 
                    Rotate(1);
                    return;
        }

        if (!CanInput)
        {
            return;
        }
        
        switch (c)
        {
            case CommandInputEnum.Left:
                Move(-1, 0);
                break;
            case CommandInputEnum.Right:
                Move(1, 0);
                break;
            case CommandInputEnum.Up:
                Move(0, 1);
                break;
            case CommandInputEnum.Back:
                Move(0, -1);
                break;
            default:
                Debug.LogError("Unknown command " + command);
                break;
        }
    }

    bool CanInput
    {
        get
        {
            // Walking needs an idle walker, the Free state and a closed pause menu.
            return state == StateEnum.Idle && manager.State == GameManager.GameState.Free && !GameMenuScreen.MenuActive;
        }
    }

    void Update()
    {
        switch (state)
        {
            case StateEnum.Idle:
                // When walking is blocked, Q/Delete and E/End still rotate an idle walker, so the
                // player can look around during combat or while the menu is open.
                if (CanInput)
                {
                    MoveInput();
                }
                else 
                {
                    if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.Delete))
                    {
                        Rotate(-1);
                    }
                    else if(Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.End))
                    {
                        Rotate(1);
                    }
                    break;
                }

                break;
            case StateEnum.Rotating:
                DoRotation();
                break;
            case StateEnum.Walking:
                DoMovement();
                break;
            case StateEnum.WrongWalk:
                DoWrongWalk();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

    }
}
