// Stands in for NGUI's UIWidget: the base of everything NGUI draws.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
}
