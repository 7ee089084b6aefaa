// Stands in for NGUI's UIDraggablePanel: the panel that scroll code moves.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
}
