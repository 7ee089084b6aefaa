using UnityEngine;

/// <summary>
/// Told by the state machine of each state it enters.
/// </summary>
public abstract class HSMStateMachineListener : MonoBehaviour
{
    public abstract void OnStateEnter(HSMState state);
}
