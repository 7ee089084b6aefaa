using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Enters states: instantiates the state's logic root, then tells the listeners.
/// </summary>
public class HSMStateMachine
{
    public List<HSMStateMachineListener> Listeners = new List<HSMStateMachineListener>();

    public void EnterState(HSMState state)
    {
        state.InstantiatedLogicRoot = Object.Instantiate(state.LogicRoot);
        foreach (HSMStateMachineListener listener in Listeners)
        {
            listener.OnStateEnter(state);
        }
    }
}
