/// <summary>
/// Defines the numeric state ids, the base class for unit behaviour states, and the per-unit
/// machine that holds one state object per id and switches between them. A state asks for a change
/// through its owner's machine. SetState calls OnEnd on the outgoing state with the new id, records
/// the new id, then calls OnStart on the incoming state with the old id. Update forwards each tick
/// to the current state only, and because many OnStart methods call SetState again, one request can
/// chain through several states.
/// </summary>
public class StateId
{
    public const int Idle = 0;

    public const int Idle_WithDelay = 1;

    public const int IdleSheltered = 2;

    public const int Attack = 3;

    public const int EffectiveAttack = 4;

    public const int Pursue = 5;

    public const int Pursue_Position = 6;

    public const int TakeCover = 7;

    public const int IdleMove = 8;

    public const int Dead = 9;

    public const int Deploy = 10;

    public const int Build = 11;

    public const int Defeated = 12;

    public const int Victorious = 13;

    public const int Retreat = 14;

    public const int Retreat_Attack = 15;

    public const int Retreat_Pursue = 16;

    public const int Knockback = 17;

    public const int Jailed = 18;

    public const int JailedMove = 19;

    public const int ClubDeploy = 20;

    public const int MAX = 21;
}
public class UnitState
{
    /// <summary>
    /// These aliases map behaviour names onto shared ids, so several names land in the same slot
    /// (Attack_Melee and DistanceAttackFormation are both 3), and a unit can hold only one state
    /// object per slot.
    /// </summary>
    public const int Idle = StateId.Idle, IdleWithDelay = StateId.Idle_WithDelay, IdleSheltered = StateId.IdleSheltered, IdleMove = StateId.IdleMove, Knockback = StateId.Knockback;
    public const int Attack_Melee = StateId.Attack, DistanceAttackFormation = StateId.Attack, Attack_Distance = StateId.EffectiveAttack, Pursue_Melee = StateId.Pursue, Pursue_Distance = StateId.Pursue, Pursue_Position = StateId.Pursue_Position;
    public const int Die = StateId.Dead, Dying = StateId.Dead, DyingTransport = StateId.Knockback, Vehicle_Deploy = StateId.Deploy, Defeated = StateId.Defeated, Victorious = StateId.Victorious;
    public const int Retreat = StateId.Retreat, RetreatAttack = StateId.Retreat_Attack, RetreatPursue = StateId.Retreat_Pursue, Jailed = StateId.Jailed, JailedMove = StateId.JailedMove;

    protected DEObject_Unit owner;

    public UnitState(DEObject_Unit owner)
    {
        this.owner = owner;
        if (owner == null)
        {
            DEDebug.LogError("owner is null");
        }
    }

    /// <summary>
    /// Goes through the owner's machine, so it returns false and changes nothing when no state is
    /// registered for the requested id.
    /// </summary>
    protected virtual bool SetState(int stateId)
    {
        return owner.stateMachine.SetState(stateId);
    }
    public virtual void Update()
    {
    }
    public virtual void OnEnd(int nextStateId)
    {
    }
    public virtual void OnStart(int previousStateId)
    {
    }
}
public class UnitStateMachine
{
    public const int Idle = StateId.Idle, Stand = StateId.IdleSheltered, IdleMove = StateId.IdleMove, Die = StateId.Dead, SpecialIdle = StateId.ClubDeploy;

    private UnitState[] states = new UnitState[StateId.MAX];

    private int _currentStateId = -1;
    public int currentStateId
    {
        get
        {
            return _currentStateId;
        }
    }
    /// <summary>
    /// stateId must be 0 to MAX-1 or the array index throws; registering over an occupied slot
    /// replaces it without calling OnEnd.
    /// </summary>
    public void RegisterState(UnitState state, int stateId)
    {
        states[stateId] = state;
    }

    /// <summary>
    /// The current id is left as it is, so removing the active state makes each later Update log an
    /// error until another state is set.
    /// </summary>
    public bool RemoveState(int stateId)
    {
        if (states[stateId] != null)
        {
            states[stateId] = null;
            return true;
        }
        return false;
    }

    public void RemoveAllStates()
    {
        for (int i = 0; i < states.Length; i++)
        {
            states[i] = null;
        }
        _currentStateId = -1;
    }
    public void Update()
    {
        if (_currentStateId >= 0 && states[_currentStateId] != null)
        {
            states[_currentStateId].Update();
        }
        else
        {
            DEDebug.LogError("Invalid state!");
        }
    }

    /// <summary>
    /// Returns false with no callbacks when the slot is empty, which lets callers such as
    /// UnitState_Idle test for optional states.
    /// </summary>
    public bool SetState(int nextStateId)
    {
        if (nextStateId >= StateId.MAX || nextStateId < 0)
        {
            DEDebug.LogError("Invalid stateId");
            return false;
        }
        UnitState unitState = states[nextStateId];
        if (unitState != null)
        {
            if (_currentStateId >= 0 && states[_currentStateId] != null)
            {
                states[_currentStateId].OnEnd(nextStateId);
            }
            int previousStateId = _currentStateId;
            // The id is updated before OnStart runs, so a SetState call made inside OnStart ends
            // the new state rather than the old one.
            _currentStateId = nextStateId;
            states[_currentStateId].OnStart(previousStateId);
            return true;
        }
        return false;
    }
    public virtual UnitState GetState(int stateId)
    {
        if (stateId >= 0 && stateId < StateId.MAX)
        {
            return states[stateId];
        }
        DEDebug.LogError("Invalid stateId");
        return null;
    }
}
