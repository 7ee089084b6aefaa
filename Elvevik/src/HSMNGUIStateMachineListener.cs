/*
 * On each state entry, broadcasts Refresh through that state's instantiated logic root, if it has
 * one, and ignores objects without a receiver.
 */
using UnityEngine;

public class HSMNGUIStateMachineListener : HSMStateMachineListener
{
    #region HSMStateMachineListener
    public override void OnStateEnter(HSMState state)
    {
        if (state.InstantiatedLogicRoot != null)
        {
            state.InstantiatedLogicRoot.BroadcastMessage("Refresh", SendMessageOptions.DontRequireReceiver);
        }
    }
    #endregion
}
