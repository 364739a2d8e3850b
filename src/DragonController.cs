/*
 * Runs a raiding dragon as a state machine that drives the Dragon component found on the same
 * object. Init sets up the dragon and enters HarmlessMoveAction. Each Update checks the leave
 * timer and health, which can force Leaving, Retreating or Dead, and then calls the update method
 * for the current state. Those methods call ChooseNextAction when a step ends, and ChangeToState
 * runs a state's entry step before recording it. Player is told of warnings, kills, escapes and
 * near-kills, and Update does nothing once complete is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class DragonController : MonoBehaviour
{
    public enum DragonState
    {
        HarmlessMoveAction,
        BurnMoveAction,
        GrabPersonAction,
        Retreating,
        Leaving,
        Dead
    }
    public enum DragonType
    {
        Dragon, BigDragon
    }

    public enum GrabPersonActionState
    {
        GettingReady,
        SwoopManeuver,
    }

    public enum DeadActionState
    {
        Waiting,
        Sinking,
    }

    /// <summary>
    /// Save snapshot of the controller: Pack reads a live controller and Unpack writes it back. The
    /// death timer and the grab and dead sub-states are not stored.
    /// </summary>
    [System.Serializable]
    public class DragonControllerSaveData : SaveClass<DragonController, DragonControllerSaveData>
    {
        public DragonType type;
        Dragon.DragonSaveData dragonSaveDate;
        DragonState state;
        int targetsToBurn;
        int targetsBurnt;
        float normalFlySpeed;
        float retreatFlySpeed;

        Timer timelyExitInsuranceTimer;
        Timer lookTimer;
        Timer hoverTimer;
        Timer roarTimer;
        
        public override DragonControllerSaveData Pack(DragonController d)
        {
            this.dragonSaveDate = new Dragon.DragonSaveData().Pack(d.dragon);
            this.state = d.state;
            this.targetsBurnt = d.targetsBurnt;
            this.targetsToBurn = d.targetsToBurn;
            this.normalFlySpeed = d.normalFlySpeed;
            this.retreatFlySpeed = d.retreatFlySpeed;

            this.timelyExitInsuranceTimer = d.timelyExitInsuranceTimer;
            this.lookTimer = d.lookTimer;
            this.hoverTimer = d.hoverTimer;
            this.roarTimer = d.roarTimer;
            this.type = d.dragonType;
            return this;
        }
        /// <summary>
        /// Fields are set back first, then the saved state is re-entered through ChangeToState, so
        /// that state's entry step runs again; for example, a moving state picks a fresh
        /// destination and resets the hover duration.
        /// </summary>
        public override DragonController Unpack(DragonController d)
        {
            d.dragonType = this.type;
            this.dragonSaveDate.Unpack(d.dragon);
            d.targetsBurnt = this.targetsBurnt;
            d.targetsToBurn = this.targetsToBurn;
            d.normalFlySpeed = this.normalFlySpeed;
            d.retreatFlySpeed = this.retreatFlySpeed;

            d.timelyExitInsuranceTimer = this.timelyExitInsuranceTimer;
            d.lookTimer = this.lookTimer;
            d.hoverTimer = this.hoverTimer;
            d.roarTimer = this.roarTimer;
            // The death timer is not saved, so a new one is made here before ChangeToState, whose
            // Dead branch sets its Duration.
            d.deathTimer = new Timer(0);

            d.ChangeToState(this.state);
            return d;
        }
    }

    public DragonType dragonType;
    bool testDrive = false;
    /// <summary>
    /// Fraction of max HP below which the dragon retreats: with MaxHP 200 it retreats once HP is
    /// under 40.
    /// </summary>
    const float retreatPercent = 0.2f;
    const float harmlessHoverDuration = 2.0f;
    const float burnHoverDuration = 4.0f;
    const float grabActionHoverDuration = 4.0f;
    /// <summary>
    /// Seconds spent dead before sinking starts; UpdateDeadAction also divides the sink speed by
    /// it.
    /// </summary>
    const float deathPreSinkWait = 10.0f;

    float deathSinkTime = 5.0f;

    Dragon dragon;

    DragonState state;
    GrabPersonActionState grabActionState;
    DeadActionState deadActionState;
    /// <summary>
    /// Set when the dragon has left, retreated or finished sinking; Update returns at once while it
    /// is true, and IsCompleted reports it.
    /// </summary>
    bool complete;


    int targetsToBurn;
    int targetsBurnt;
    float normalFlySpeed;
    float retreatFlySpeed;
    /// <summary>
    /// Grows by 0.25 each time ChooseNextAction picks another harmless move, making later harmless
    /// moves less likely.
    /// </summary>
    float extraLeavePressure = 0.0f;

    Timer timelyExitInsuranceTimer;
    Timer lookTimer;
    Timer hoverTimer;
    Timer roarTimer;
    Timer deathTimer;

    MonoBehaviour targetOfInterest;
    
    private void Awake()
    {
        dragon = GetComponent<Dragon>();
    }

    // create a dragon that leaves after burning burnTargets buildings or once timeTillLeave has passed
    public void Init(int burnTargets, float hp, float timeTillLeave, float fireBreathWaggle, float flySpeed, float retreatSpeed, float strengthScaler)
    {
        dragon.Create(hp, strengthScaler);
        this.normalFlySpeed = flySpeed;
        this.retreatFlySpeed = retreatSpeed;
        // start
        this.targetsBurnt = 0;
        this.targetsToBurn = burnTargets;
        this.complete = false;
        // When this expires in Update, the state is switched to Leaving.
        this.timelyExitInsuranceTimer = new Timer(timeTillLeave);
        // Look, hover and roar timers start with zero duration; ChangeLook, ChangeToState and
        // MaybeRoar set their real durations.
        this.lookTimer = new Timer(0);
        this.hoverTimer = new Timer(0);
        this.roarTimer = new Timer(0);
        this.deathTimer = new Timer(0);

        dragon.HeadWaggleIntensity(fireBreathWaggle);

        transform.position = NewEntryExitPoint();
        dragon.SetFlySpeed(flySpeed);

        ChangeToState(DragonState.HarmlessMoveAction);
    }

    private void Update()
    {
        if (complete)
        {
            return;
        }
        if (state != DragonState.Dead)
        {
            if (timelyExitInsuranceTimer.Update(Time.deltaTime))
            {
                timelyExitInsuranceTimer.Enabled = false;
                state = DragonState.Leaving;
            }
            // Example: HP 30 of MaxHP 200 gives 0.15, which is below 0.2, so the dragon retreats.
            if (dragon.HP() / dragon.MaxHP() < retreatPercent)
            {
                ChangeToState(DragonState.Retreating);
            }
        }
        // This runs after the retreat check, so a dragon reaching 0 HP ends the frame in Dead even
        // if it was just set to Retreating.
        if (dragon.HP() <= 0.0f && state != DragonState.Dead)
        {
            ChangeToState(DragonState.Dead);
        }
        // In test-drive mode player input controls the dragon and the state updates below are
        // skipped.
        if (TestDrive())
        {
            return;
        }
        
        switch (state)
        {
            case DragonState.BurnMoveAction:
                UpdateBurnMoveAction();
                break;
            case DragonState.HarmlessMoveAction:
                UpdateHarmlessMoveAction();
                break;
            case DragonState.GrabPersonAction:
                UpdateGrabPersonAction();
                break;
            case DragonState.Leaving:
                UpdateLeaving();
                break;
            case DragonState.Retreating:
                UpdateRetreating();
                break;
            case DragonState.Dead:
                UpdateDeadAction();
                break;
        }
    }


    /// <summary>
    /// Runs the entry step for newState and then records it. Hovering states get their hover
    /// duration here, and moving states get a new destination.
    /// </summary>
    private void ChangeToState(DragonState newState)
    {
        switch (newState)
        {
            case DragonState.HarmlessMoveAction:
                this.hoverTimer.Duration = harmlessHoverDuration;
                dragon.MoveTo(NewWorldPoint());
                break;
            case DragonState.BurnMoveAction:
                this.hoverTimer.Duration = burnHoverDuration;
                targetOfInterest = FindSomethingToBurn();
                if (targetOfInterest)
                {
                    // The destination is the building centre flattened by xz(), raised by 3 units.
                    dragon.MoveTo((targetOfInterest as Building).Center().xz() + new Vector3(0.0f, 3.0f, 0.0f));
                }
                else
                {
                    ChangeToState(DragonState.Leaving);
                }
                break;
            case DragonState.GrabPersonAction:
                this.hoverTimer.Duration = grabActionHoverDuration;
                SetupGrabPersonAction();
                break;
            case DragonState.Leaving:
                // A dragon with no burn quota warns the player when it starts to leave; one with a
                // quota instead reports an escape in UpdateLeaving when it reaches the exit.
                if (targetsToBurn == 0)
                {
                    Player.inst.DragonWarning();
                }
                dragon.MoveTo(NewEntryExitPoint());
                break;
            case DragonState.Retreating:
                dragon.MoveTo(NewEntryExitPoint());
                break;
            case DragonState.Dead:
                // Reports the kill, makes the dragon die, and begins the wait-then-sink sequence
                // with a 10 second wait.
                Player.inst.DragonKill();
                dragon.Die();
                SetupDeadAction();
                this.deathTimer.Duration = deathPreSinkWait;
                break;
        }
        state = newState;
    }

    #region External
    public DragonState GetState()
    {
        return state;
    }

    public bool IsCompleted()
    {
        return complete;
    }
    #endregion

    #region NotInterrupted
    // Choose next specific action to take
    private void ChooseNextAction()
    {
        // Once a positive quota is met, the dragon leaves. Otherwise a roll chooses between
        // another harmless move and the target state, which is BurnMoveAction with a quota and
        // Leaving without one.
        if ( targetsBurnt >= targetsToBurn && targetsToBurn > 0)
        {
            ChangeToState(DragonState.Leaving);
        }
        else
        {
            DragonState targetState = DragonState.Leaving;
            if (targetsToBurn > 0)
            {
                targetState = DragonState.BurnMoveAction;
            }
            float rng = UnityEngine.Random.Range(0, 1.0f);

            // A harmless move needs rng above 0.25 plus the pressure: a 75% chance at pressure 0,
            // 50% after one harmless move, 25% after two, and never after three, because rng is at
            // most 1.
            if (rng - extraLeavePressure > 0.25f)
            {
                extraLeavePressure += 0.25f;
                ChangeToState(DragonState.HarmlessMoveAction);
            }
            else
            {
                ChangeToState(targetState);
            }
        }
    }

    // Burn move action means flying to one building and burning it
    private void UpdateBurnMoveAction()
    {
        // While flying to the target, the dragon roars now and then. On each look change it picks,
        // with even odds, either a worker near PredictPosition(3.0f) or the target.
        if (dragon.IsMoving())
        {
            MaybeRoar();
            if (ChangeLook())
            {
                if (UnityEngine.Random.Range(0f, 1f) > 0.5)
                {
                    dragon.SetLookTarget(FindSomethingToLookAt(dragon.PredictPosition(3.0f)));
                }
                else
                {
                    dragon.SetLookTarget(targetOfInterest);
                }
            }
            
        }
        else
        {
            // Unity's overloaded null comparison makes a destroyed building count as null here, so
            // the dragon closes its jaw and moves on.
            if (!ValidTargetOfInterest())
            {
                ChooseNextAction();
                dragon.FireBreath(false);
            }
            else
            {
                dragon.SetLookTarget(targetOfInterest);
                // Each expiry of the hover timer toggles the breath. The first expiry opens the
                // jaw to breathe fire; a later one closes it, counts the building as burnt and
                // chooses the next action.
                if (hoverTimer.Update(Time.deltaTime))
                {
                    if (!dragon.JawOpen)
                    {
                        dragon.FireBreath(true);
                    }
                    else
                    {
                        dragon.FireBreath(false);
                        targetsBurnt++;
                        ChooseNextAction();
                    }
                }
            }
        }
    }

    // Move around + a look behavior
    private void UpdateHarmlessMoveAction()
    {
        // Glances at workers near its predicted path. Once it has arrived, it waits out the hover
        // timer before choosing again.
        MaybeRoar();
        if (ChangeLook())
        {
            dragon.SetLookTarget(FindSomethingToLookAt(dragon.PredictPosition(3.0f)));
        }
        if (!dragon.IsMoving())
        {
            if (hoverTimer.Update(Time.deltaTime))
            {
                ChooseNextAction();
            }
        }
    }

    private void SetupGrabPersonAction()
    {
        grabActionState = GrabPersonActionState.GettingReady;
    }
    private void UpdateGrabPersonAction()
    {
        switch (grabActionState)
        {
            case GrabPersonActionState.GettingReady:
                if (!dragon.IsMoving())
                {
                    if (hoverTimer.Update(Time.deltaTime))
                    {
                        grabActionState = GrabPersonActionState.SwoopManeuver;
                    }
                }
                break;
            case GrabPersonActionState.SwoopManeuver:

                break;
        }
    }
    #endregion

    #region Interrupted
    /// <summary>
    /// Leaving flies at normal speed. At the end point, a dragon with a burn quota reports an
    /// escape and the controller completes.
    /// </summary>
    private void UpdateLeaving()
    {
        MaybeRoar();
        dragon.SetFlySpeed(normalFlySpeed);
        if (dragon.NearEnd())
        {
            if (targetsToBurn > 0)
            {
                Player.inst.DragonEscape();
            }
            complete = true;
        }
    }
    /// <summary>
    /// Retreating flies at retreat speed. At the end point, a dragon with a quota is reported as
    /// almost killed.
    /// </summary>
    private void UpdateRetreating()
    {
        dragon.SetFlySpeed(retreatFlySpeed);
        if (dragon.NearEnd())
        {
            if (targetsToBurn > 0)
            {
                Player.inst.DragonAlmostKill();
            }
            complete = true;
        }
    }
    #endregion
    
    #region Dead
    private void SetupDeadAction()
    {
        deadActionState = DeadActionState.Waiting;
    }

    private void UpdateDeadAction()
    {
        // wait, then sink into the ground
        switch (deadActionState)
        {
            case DeadActionState.Waiting:
                // The wait uses unscaled time, so it counts down even when game time is slowed or
                // paused.
                if (deathTimer.Update(Time.unscaledDeltaTime))
                {
                    deadActionState = DeadActionState.Sinking;
                    deathTimer.Duration = deathSinkTime;                
                }
                break;

            case DeadActionState.Sinking:
                // Sinks at 1/deathPreSinkWait, or 0.1 units per unscaled second, which is about
                // 0.5 units over the 5 second sink at normal time scale.
                transform.position += (Vector3.down * Time.unscaledDeltaTime) / deathPreSinkWait;
                if (deathTimer.Update(Time.deltaTime))
                {
                    complete = true;
                }
                break;
        }
    }
    #endregion

    #region Actions
    // occasionally roars
    private bool MaybeRoar()
    {
        // Integer Random.Range excludes the upper bound, so the next roar is 5 to 8 seconds away.
        if (roarTimer.Update(Time.deltaTime))
        {
            roarTimer.Duration = UnityEngine.Random.Range(5, 9);
            dragon.Roar();
            return true;        
        }
        return false;
    }

    // look behavior
    private bool ChangeLook()
    {
        if (lookTimer.Update(Time.deltaTime))
        {
            lookTimer.Duration = UnityEngine.Random.Range(3, 5);
            return true;
        }
        return false;
    }

    // functions used to pick actions
    private object FindSomethingToLookAt(Vector3 pos)
    {
        Villager possibleTarget = Player.inst.GetNearestWorker(pos);
        if (possibleTarget)
        {
            return possibleTarget.gameObject;
        }
        return null;
    }

    private MonoBehaviour FindSomethingToBurn()
    {
        // scratch is static and shared by all dragons; it is cleared at the start of each call, so
        // it holds only this call's candidates.
        scratch.Clear();
        var buildings = Player.inst.Buildings;
        foreach (var building in buildings)
        {
            if (burnIgnoreList.Contains(building.UniqueName))
            {
                continue;
            }
            scratch.Add(building);
        }
        if (scratch.Count > 0)
        {
            // A uniform pick among the remaining buildings. With none left it returns null, and
            // BurnMoveAction's entry step then switches to Leaving.
            return scratch[UnityEngine.Random.Range(0, scratch.Count)];
        }
        return null;
    }

    private static List<Building> scratch = new List<Building>();

    private Vector3 NewWorldPoint()
    {
        if (Player.inst.Buildings.Count > 0)
        {
            Building randBuilding = Player.inst.Buildings[UnityEngine.Random.Range(0,Player.inst.Buildings.Count)];
            // A point offset by whole units from -10 to 9 in x and z from a random building's
            // centre, at height 3. With no buildings it is a random grid point instead.
            return randBuilding.Center().xz() + new Vector3(UnityEngine.Random.Range(-10, 10), 3.0f, UnityEngine.Random.Range(-10, 10));
        }
        return new Vector3(UnityEngine.Random.Range(0, World.inst.GridWidth), 3.0f, UnityEngine.Random.Range(0, World.inst.GridHeight));
    }

    List<string> burnIgnoreList = new List<string>(new string[]{ "rubble", "castleblock", "gate", "keep" });

    private Vector3 NewEntryExitPoint()
    {
        // A random angle on a circle of radius GridWidth around (GridWidth/2, GridHeight/2), at
        // height 3; angle 0 on a 100 by 100 grid gives (150, 3, 50).
        float rng = UnityEngine.Random.Range(0, Mathf.PI * 2.0f);
        return new Vector3(Mathf.Cos(rng) * World.inst.GridWidth + World.inst.GridWidth / 2, 3.0f, Mathf.Sin(rng) * World.inst.GridWidth + World.inst.GridHeight / 2);
    }

    private bool ValidTargetOfInterest()
    {
        return targetOfInterest != null;
    }
    #endregion

    #region TestDrive
    /// <summary>
    /// Returns true when testDrive is set, so that Update skips the AI. Holding F disables
    /// alphanumeric hotkeys, left click moves the dragon over the clicked ground point, right click
    /// kills it, Space holds fire breath and X cancels the move.
    /// </summary>
    public bool TestDrive()
    {
        if (!testDrive)
        {
            return false;
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            GameState.inst.AlphaNumericHotkeysEnabled = false;
        }
        else if (Input.GetKeyUp(KeyCode.F))
        {
            GameState.inst.AlphaNumericHotkeysEnabled = true;
        }
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Plane ground = new Plane(new Vector3(0.0f, 1.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f));

            float distance;

            ground.Raycast(ray, out distance);

            Vector3 hitPoint = ray.GetPoint(distance);

            dragon.MoveTo(hitPoint.xz() + new Vector3(0.0f, 3.0f, 0.0f));
        }
        if (Input.GetMouseButtonDown(1))
        {
            dragon.Die();
        }
        dragon.FireBreath(Input.GetKey(KeyCode.Space));
        if (Input.GetKeyDown(KeyCode.X))
        {
            dragon.CancelMove();
        }

        dragon.HeadWaggleIntensity(3.0f);

        return true;
    }
    #endregion
}
