using UnityEngine;

/// <summary>
/// A state: the prefab of its logic, and the copy made of it when the state is entered.
/// </summary>
public class HSMState
{
    public GameObject LogicRoot;
    public GameObject InstantiatedLogicRoot;
}
