using UnityEngine;

/// <summary>
/// Sits on each car; the car camera follows the car through it.
/// </summary>
public class CarLap : MonoBehaviour
{
}
